/*
 * Settings for reading a delimited text file. The parameterless constructor sets the defaults:
 * comma, double quote, backslash escape, hash comment and the UTF-8 code page. XML deserialization
 * therefore starts from these and overrides only the values it reads.
 */
using System.Text;
using System.Xml.Serialization;

namespace ADBulkContacts.Common.Importing.SourceImporters;

[Serializable]
public class CSVSourceInfo : FileSourceInfo
{
    private const char DefaultDelimiter = ',';
    private const char DefaultQuote = '"';
    private const char DefaultEscape = '\\';
    private const char DefaultComment = '#';
    public char Delimiter { get; set; }
    public char Quote { get; set; }
    public char Escape { get; set; }
    public char Comment { get; set; }
    public int CodePage { get; set; }

    public CSVSourceInfo()
    {
        Delimiter = DefaultDelimiter;
        Quote = DefaultQuote;
        Escape = DefaultEscape;
        Comment = DefaultComment;
        CodePage = Encoding.UTF8.CodePage; // UTF-8 as default
    }
}
