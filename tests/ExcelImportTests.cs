/*
 * Reads the .xls and .xlsx forms of the contacts sheet through both the importer and
 * FileReader.ParseExcel. Also checks the errors for a wrong extension and for a missing file.
 */
using System.Data;
using ADBulkContacts.Common.Importing.SourceImporters;
using Xunit;

namespace ADBulkContacts.Common.Tests;

public class ExcelImportTests
{
    private static string DataPath(string fileName) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", fileName);

    [Theory]
    [InlineData("contacts.xls")]
    [InlineData("contacts.xlsx")]
    public void ImportAndParseExcelReadTheContacts(string fileName)
    {
        var path = DataPath(fileName);
        // Both tables are built before either is checked, so each assertion runs for both readers.
        foreach (var table in new[] { SourceImporterFactory.Create(new ExcelSourceInfo { FilePath = path })!.Import(), FileReader.ParseExcel(path) })
        {
            Assert.Equal(new[] { "name", "mail" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Ann Lee", table.Rows[0]["name"]);
            Assert.Equal("bob@example.org", table.Rows[1]["mail"]);
        }
    }

    [Fact]
    public void AnotherExtensionIsNotSupported()
    {
        // Borrows the CSV path from CsvImportTests; the plain Exception must name the extension it
        // refused.
        var error = Assert.Throws<Exception>(() => SourceImporterFactory.Create(new ExcelSourceInfo { FilePath = CsvImportTests.CsvPath })!.Import());

        Assert.Contains(".csv", error.Message);
    }

    [Fact]
    public void AMissingFileFailsBeforeTheFormatCheck()
    {
        // missing.txt also has an unsupported extension, so a FileNotFoundException shows that the
        // file's existence is checked first.
        Assert.Throws<FileNotFoundException>(() => FileReader.ParseExcel(DataPath("missing.txt")));
    }
}
