/*
 * Base of all source settings. The XmlInclude list lets XmlSerializer read and write every listed
 * subtype.
 */
using System.Xml.Serialization;

namespace ADBulkContacts.Common.Importing.SourceImporters;

[Serializable]
[XmlInclude(typeof (FileSourceInfo))]
[XmlInclude(typeof (CSVSourceInfo))]
[XmlInclude(typeof (ExcelSourceInfo))]
[XmlInclude(typeof (DBSourceInfo))]
public class SourceInfo
{
    public bool SetModifyTrue { get; set; }
}
