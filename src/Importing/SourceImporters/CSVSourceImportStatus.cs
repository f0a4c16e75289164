/*
 * Holds the record count that the CSV import passes with each progress report.
 */
namespace ADBulkContacts.Common.Importing.SourceImporters;

public class CSVSourceImportStatus
{
    public int CurrentRecordNumber { get; set; }
}
