/*
 * Checks CsvSourceImporter and FileReader.ParseCsv against the same contacts.csv copied beside the
 * test assembly. The tests cover header names, a value with embedded quotes, a field spanning two
 * lines, a backslash kept inside a value, a missing last field that becomes DBNull, and progress
 * reports.
 */
using System.ComponentModel;
using System.Data;
using ADBulkContacts.Common.Importing.SourceImporters;
using Xunit;

namespace ADBulkContacts.Common.Tests;

public class CsvImportTests
{
    internal static readonly string CsvPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "contacts.csv");

    [Fact]
    public void ImportReadsTheContactsAndReportsTheRecordCount()
    {
        var reported = new List<int>();
        var worker = new BackgroundWorker { WorkerReportsProgress = true };
        // ProgressChanged can be raised on a pool thread while the test thread reads the list, so
        // every access takes the lock.
        worker.ProgressChanged += (_, e) => { lock (reported) reported.Add(((CSVSourceImportStatus)e.UserState).CurrentRecordNumber); };
        var importer = (CsvSourceImporter)SourceImporterFactory.Create(new CSVSourceInfo { FilePath = CsvPath })!;
        importer.BackgroundWorker = worker;

        var table = importer.Import();

        Assert.Equal(new[] { "name", "mail", "notes", "manager" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("Ann \"Annie\" Lee", table.Rows[0]["name"]);
        Assert.Equal("Line one\nline two", table.Rows[0]["notes"]);
        Assert.Equal(@"CN=Lee\, Bob,OU=Staff,DC=example,DC=org", table.Rows[0]["manager"]);
        Assert.Equal("Bob Lee", table.Rows[1]["name"]);
        Assert.Equal("bob@example.org", table.Rows[1]["mail"]);
        Assert.Equal("Says \"hi\"", table.Rows[1]["notes"]);
        Assert.Equal(DBNull.Value, table.Rows[1]["manager"]);
        // Reports arrive asynchronously, so the test waits up to five seconds for one report per
        // record; the highest record number then equals the row count.
        Assert.True(SpinWait.SpinUntil(() => { lock (reported) return reported.Count == 2; }, 5000));
        Assert.Equal(2, reported.Max());
    }

    [Fact]
    public void ParseCsvReadsTheSameFile()
    {
        // Code page 65001 is UTF-8; the characters comma, double quote, backslash and hash follow.
        var table = FileReader.ParseCsv(CsvPath, 65001, ',', '"', '\\', '#');

        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("Ann \"Annie\" Lee", table.Rows[0]["name"]);
        Assert.Equal("Line one\nline two", table.Rows[0]["notes"]);
        Assert.Equal(DBNull.Value, table.Rows[1]["manager"]);
    }

    [Fact]
    public void ImportWithoutFilePathThrows()
    {
        // A CSVSourceInfo with no FilePath must fail with ArgumentNullException rather than import
        // nothing.
        Assert.Throws<ArgumentNullException>(() => SourceImporterFactory.Create(new CSVSourceInfo())!.Import());
    }
}
