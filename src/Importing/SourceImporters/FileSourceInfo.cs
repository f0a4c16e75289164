/*
 * Shared settings for file sources: the path, plus an optional domain, user and encrypted password
 * used to connect when the path is on the network.
 */
using System.Xml.Serialization;

namespace ADBulkContacts.Common.Importing.SourceImporters;

[Serializable]
[XmlInclude(typeof (CSVSourceInfo))]
[XmlInclude(typeof (ExcelSourceInfo))]
public class FileSourceInfo : SourceInfo
{
    [XmlAttribute]
    public string? FilePath { get; set; }
    [XmlAttribute]
    public string? Domain { get; set; }
    [XmlAttribute]
    public string? Username { get; set; }
    [XmlAttribute]
    public string? Password { get; set; }
}
