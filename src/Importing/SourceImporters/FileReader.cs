/*
 * Static parsers that turn either a CSV file with a header row or the first sheet of an .xls or
 * .xlsx workbook into a DataTable. They take explicit arguments rather than a settings object.
 * They open no network connection and report no progress. Unlike the CSV importer, every CSV field
 * here is read with the same escape character, including a manager column.
 */
using System.Data;
using System.Text;
using ADBulkContacts.Common.Properties;
using Excel;
using LumenWorks.Framework.IO.Csv;

namespace ADBulkContacts.Common.Importing.SourceImporters;

public static class FileReader
{
    public static DataTable ParseCsv(string filePath, int codePage, char delimiter, char quote, char escape, char comment)
    {
        // create the result DataTable first   
        var csvDataTable = new DataTable();
        // open the file which is a CSV file with headers
        using (var sr = new StreamReader(filePath, Encoding.GetEncoding(codePage)))
        using (var csv = new CsvReader(sr, true, delimiter, quote, escape, comment, ValueTrimmingOptions.UnquotedOnly))
        {
            csv.MissingFieldAction = MissingFieldAction.ReplaceByNull;
            csv.SkipEmptyLines = true;
            // I put missing column to Null values but you can choose between ReplaceByNull, ReplaceByEmpty and ThrowException
            csv.SupportsMultiline = true;
            // The header count fixes how many fields each row reads. Short records give null,
            // which is stored as DBNull.
            var fieldCount = csv.FieldCount;
            var headers = csv.GetFieldHeaders();
            foreach (var headerLabel in headers)
            {
                // Column names are the trimmed headers, so two headers that trim alike make
                // Columns.Add throw.
                var c = new DataColumn { Caption = headerLabel.Trim(), ColumnName = headerLabel.Trim() };
                csvDataTable.Columns.Add(c);
            }

            while (csv.ReadNextRecord())
            {
                var row = csvDataTable.NewRow();
                csvDataTable.Rows.Add(row);
                for (var i = 0; i < fieldCount; i++)
                {
                    // Looking up by the trimmed header keeps the indexer in step with the column
                    // names created above.
                    var h = headers[i].Trim();
                    var val = csv[i];
                    if (string.IsNullOrEmpty(val))
                        row[h] = DBNull.Value;
                    else
                        row[h] = val;
                }
            }
            return csvDataTable;
        }
    }

    public static DataTable ParseExcel(string filePath)
    {
        // The file is opened before the extension check, so an absent file fails first. The
        // extension is matched case-insensitively, so .XLSX is read the same way as .xlsx.
        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            var extension = Path.GetExtension(filePath);
            if (extension.Equals(".xls", StringComparison.OrdinalIgnoreCase))
            {
                using var excelReader = ExcelReaderFactory.CreateBinaryReader(stream);
                excelReader.IsFirstRowAsColumnNames = true;
                // The first row becomes the column names, and only table 0, the first sheet, is
                // returned.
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
            // Any other extension throws, with that extension in the message.
            throw new Exception(string.Format(Resources.ErrorNotSupportedExcelFormat, extension));
        }
    }
}
