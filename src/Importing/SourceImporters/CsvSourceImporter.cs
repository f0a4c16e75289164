/*
 * Reads a CSV file with a header row into a DataTable whose columns are the trimmed header names,
 * and reports the running row count to an optional BackgroundWorker. Import first checks the path.
 * For a local path it parses directly; for a network path it parses inside a NetworkConnection
 * opened with the stored domain, user and decrypted password, and that connection is disposed once
 * parsing returns. Empty or missing fields become DBNull.
 */
using System.ComponentModel;
using System.Data;
using System.Text;
using ADBulkContacts.Common.Helpers;
using ADImport.Security;
using LumenWorks.Framework.IO.Csv;
using static ADBulkContacts.Common.Security.SecurityUtils;

namespace ADBulkContacts.Common.Importing.SourceImporters
{
    public class CsvSourceImporter : ISourceImporter
    {
        /// <summary>
        /// One status object is reused for every progress report, so each listener receives the
        /// same instance with its record number overwritten.
        /// </summary>
        private readonly CSVSourceImportStatus _csvSourceImportStatus;
        private CSVSourceInfo SourceInfo { get; }
        public BackgroundWorker? BackgroundWorker { get; set; }

        public CsvSourceImporter(CSVSourceInfo sourceInfo)
        {
            _csvSourceImportStatus = new CSVSourceImportStatus();
            SourceInfo = sourceInfo;
        }
        public DataTable Import()
        {
            if (SourceInfo == null)
                throw new ArgumentNullException(nameof(SourceInfo));
            if (string.IsNullOrEmpty(SourceInfo.FilePath))
                throw new ArgumentNullException(nameof(SourceInfo.FilePath));
            if (!Utilities.IsNetworkPath(SourceInfo.FilePath))
                return ParseCsv();
            using (new NetworkConnection(SourceInfo.Domain!, SourceInfo.Username!, !string.IsNullOrEmpty(SourceInfo.Password) ? DecryptString(SourceInfo.Password) : null))
                return ParseCsv();
        }

        private DataTable ParseCsv()
        {
            // create the result DataTable first   
            var csvDataTable = new DataTable();
            // open the file which is a CSV file with headers
            using (var sr = new StreamReader(SourceInfo.FilePath!, Encoding.GetEncoding(SourceInfo.CodePage)))
            using (var csv = new CsvReader(sr, true, SourceInfo.Delimiter, SourceInfo.Quote, SourceInfo.Escape, SourceInfo.Comment, ValueTrimmingOptions.UnquotedOnly))
            {
                csv.MissingFieldAction = MissingFieldAction.ReplaceByNull;
                csv.SkipEmptyLines = true;
                // I put missing column to Null values but you can choose between ReplaceByNull, ReplaceByEmpty and ThrowException
                csv.SupportsMultiline = true;
                // The field count comes from the header row and is read only once. A record with
                // fewer fields yields null for the rest, which the loop below stores as DBNull.
                var fieldCount = csv.FieldCount;
                var headers = csv.GetFieldHeaders();
                foreach (var headerLabel in headers)
                {
                    // Two headers that trim to the same text make Columns.Add throw, because
                    // column names in a DataTable must be unique.
                    var c = new DataColumn { Caption = headerLabel.Trim(), ColumnName = headerLabel.Trim() };
                    csvDataTable.Columns.Add(c);
                }

                while (csv.ReadNextRecord())
                {
                    var row = csvDataTable.NewRow();
                    // The row is added before its fields are set, so the count passed to
                    // ReportProgress already includes it: the first record reports 1.
                    csvDataTable.Rows.Add(row);
                    ReportProgress(csvDataTable.Rows.Count);
                    for (var i = 0; i < fieldCount; i++)
                    {
                        var h = headers[i].Trim();
                        // A field under a "manager" header is read without escape ('\0'), so the
                        // backslashes of a distinguished name stay; other fields use SourceInfo.Escape.
                        csv.Escape = h.Equals("manager", StringComparison.OrdinalIgnoreCase) ? '\0' : SourceInfo.Escape;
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
        private void ReportProgress(int currentRecordNumber)
        {
            _csvSourceImportStatus.CurrentRecordNumber = currentRecordNumber;
            // The percent argument is always 0, so listeners must read CurrentRecordNumber from
            // the state object. When no worker is set, nothing is reported.
            BackgroundWorker?.ReportProgress(0, _csvSourceImportStatus);
        }
    }
}
