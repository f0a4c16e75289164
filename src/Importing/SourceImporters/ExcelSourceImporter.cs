/*
 * Loads the first sheet of an .xls or .xlsx workbook into a DataTable, taking column names from
 * the first row. Import validates the path. For a network path it reads while holding open a
 * NetworkConnection built from the stored domain, user and decrypted password. The format is
 * chosen by file extension alone, compared case-insensitively.
 */
using System.Data;
using ADBulkContacts.Common.Helpers;
using ADBulkContacts.Common.Properties;
using ADImport.Security;
using Excel;
using static ADBulkContacts.Common.Security.SecurityUtils;

namespace ADBulkContacts.Common.Importing.SourceImporters;

public class ExcelSourceImporter : ISourceImporter
{
    public ExcelSourceInfo? SourceInfo { get; set; }
    public ExcelSourceImporter(ExcelSourceInfo sourceInfo) => SourceInfo = sourceInfo;
    public DataTable Import()
    {
        if (SourceInfo == null) 
            throw new ArgumentNullException(nameof(SourceInfo));
        if (string.IsNullOrEmpty(SourceInfo.FilePath))
            throw new ArgumentNullException(nameof(SourceInfo.FilePath));
        if (!Utilities.IsNetworkPath(SourceInfo.FilePath))
            return ParseExcel();
        using (new NetworkConnection(SourceInfo.Domain!, SourceInfo.Username!, !string.IsNullOrEmpty(SourceInfo.Password) ? DecryptString(SourceInfo.Password) : null))
            return ParseExcel();
    }

    private DataTable ParseExcel()
    {
        // The file is opened before the extension is checked, so a missing file fails with the
        // open error even when its extension is unsupported.
        using (var stream = File.Open(SourceInfo!.FilePath!, FileMode.Open, FileAccess.Read))
        {
            var extension = Path.GetExtension(SourceInfo.FilePath);
            if (extension.Equals(".xls", StringComparison.OrdinalIgnoreCase))
            {
                using var excelReader = ExcelReaderFactory.CreateBinaryReader(stream);
                excelReader.IsFirstRowAsColumnNames = true;
                // The binary reader handles the older .xls format, and table 0 holds the first
                // sheet.
                var dataTable = (excelReader.AsDataSet().Tables[0] ?? throw new Exception(Resources.ErrorExcelDoesNotContainTables));
                excelReader.Close();
                return dataTable;
            }
            if (extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                using var excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
                excelReader.IsFirstRowAsColumnNames = true;
                var dataTable = (excelReader.AsDataSet().Tables[0] ?? throw new Exception(Resources.ErrorExcelDoesNotContainTables));
                excelReader.Close();
                return dataTable;
            }
            // Any other extension, for example .csv, raises an error whose message includes that
            // extension.
            throw new Exception(string.Format(Resources.ErrorNotSupportedExcelFormat, extension));
        }
    }
}
