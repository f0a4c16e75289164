// A small replacement for the LumenWorks CSV reader, which no package registry here serves. It is
// written from its two callers (CsvSourceImporter and FileReader.ParseCsv) and has only the
// members that they use.
using System.Text;

namespace LumenWorks.Framework.IO.Csv;

/// <summary>
/// Unquoted values are trimmed, quoted values are kept as they are.
/// </summary>
public enum ValueTrimmingOptions
{
    UnquotedOnly
}

/// <summary>
/// A record with fewer fields than the header gives null for the missing ones.
/// </summary>
public enum MissingFieldAction
{
    ReplaceByNull
}

/// <summary>
/// Reads a CSV text whose first line holds the headers. Fields are parsed when they are first read,
/// in order, so a change of Escape applies to the next field read and to all later ones.
/// </summary>
public class CsvReader : IDisposable
{
    private readonly TextReader _reader;
    private readonly string _text;
    private readonly char _delimiter;
    private readonly char _quote;
    private readonly char _comment;
    private readonly string[] _headers;
    private readonly List<string> _fields = new();
    private int _position;
    private bool _recordEnded = true;

    public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, ValueTrimmingOptions trimmingOptions)
    {
        _reader = reader;
        _text = reader.ReadToEnd();
        _delimiter = delimiter;
        _quote = quote;
        Escape = escape;
        _comment = comment;
        _headers = hasHeaders && ReadNextRecord() ? ReadRestOfRecord() : new string[0];
    }

    public MissingFieldAction MissingFieldAction { get; set; }
    public bool SkipEmptyLines { get; set; }
    public bool SupportsMultiline { get; set; } = true;
    public char Escape { get; set; }
    public int FieldCount => _headers.Length;

    public string[] GetFieldHeaders() => _headers;

    /// <summary>
    /// Null for a field that the current record lacks.
    /// </summary>
    public string? this[int field]
    {
        get
        {
            if (field < 0 || field >= FieldCount)
                throw new ArgumentOutOfRangeException(nameof(field));
            while (_fields.Count <= field && !_recordEnded)
                _fields.Add(ParseField());
            return field < _fields.Count ? _fields[field] : null;
        }
    }

    /// <summary>
    /// Skips what is left of the current record, then comment lines and, with SkipEmptyLines, blank
    /// lines. False at the end of the text.
    /// </summary>
    public bool ReadNextRecord()
    {
        ReadRestOfRecord();
        while (_position < _text.Length)
        {
            if (_text[_position] == _comment)
                SkipLine();
            else if (SkipEmptyLines && IsLineBreak(_text[_position]))
                SkipLineBreak();
            else
                break;
        }
        _fields.Clear();
        _recordEnded = _position >= _text.Length;
        return !_recordEnded;
    }

    public void Dispose() => _reader.Dispose();

    private string[] ReadRestOfRecord()
    {
        while (!_recordEnded)
            _fields.Add(ParseField());
        return _fields.ToArray();
    }

    private string ParseField()
    {
        var value = new StringBuilder();
        while (_position < _text.Length && (_text[_position] == ' ' || _text[_position] == '\t'))
            _position++;
        var quoted = _position < _text.Length && _text[_position] == _quote;
        if (quoted)
        {
            _position++;
            while (_position < _text.Length)
            {
                var c = _text[_position++];
                if (c == _quote)
                {
                    if (Escape != _quote || _position >= _text.Length || _text[_position] != _quote)
                        break;
                    _position++;
                }
                else if (c == Escape && _position < _text.Length)
                {
                    c = _text[_position++];
                }
                else if (!SupportsMultiline && IsLineBreak(c))
                {
                    _position--;
                    break;
                }
                value.Append(c);
            }
        }
        while (_position < _text.Length && _text[_position] != _delimiter && !IsLineBreak(_text[_position]))
            value.Append(_text[_position++]);
        if (_position < _text.Length && _text[_position] == _delimiter)
            _position++;
        else
        {
            SkipLineBreak();
            _recordEnded = true;
        }
        return quoted ? value.ToString() : value.ToString().Trim();
    }

    private void SkipLine()
    {
        while (_position < _text.Length && !IsLineBreak(_text[_position]))
            _position++;
        SkipLineBreak();
    }

    private void SkipLineBreak()
    {
        if (_position < _text.Length && _text[_position] == '\r')
            _position++;
        if (_position < _text.Length && _text[_position] == '\n')
            _position++;
    }

    private static bool IsLineBreak(char c) => c == '\r' || c == '\n';
}
