/*
 * File source settings that mark a workbook source; the class adds nothing to FileSourceInfo.
 */
namespace ADBulkContacts.Common.Importing.SourceImporters;

[Serializable]
public class ExcelSourceInfo : FileSourceInfo
{
}
