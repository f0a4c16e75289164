/*
 * Picks the importer that matches the runtime type of the settings object. A plain SourceInfo, a
 * plain FileSourceInfo or any unhandled subtype yields null, so callers must check the result.
 */
namespace ADBulkContacts.Common.Importing.SourceImporters;

public static class SourceImporterFactory
{
    public static ISourceImporter? Create(SourceInfo sourceInfo)
    {
        ISourceImporter? importer = null;
        if (sourceInfo is CSVSourceInfo csvSourceInfo)
            importer = new CsvSourceImporter(csvSourceInfo);
        else if (sourceInfo is ExcelSourceInfo excelSourceInfo)
            importer = new ExcelSourceImporter(excelSourceInfo);
        else if (sourceInfo is DBSourceInfo dbSourceInfo)
            importer = new DBSourceImporter(dbSourceInfo);
        return importer;
    }
}
