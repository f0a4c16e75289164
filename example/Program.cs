// Imports a .csv, .xls or .xlsx file, or a database table, and prints its columns and rows.
// Usage: Example FILE | Example DBMS CONNECTION-STRING TABLE (DBMS: MicrosoftSql, Oracle or MySql)
using System.Data;
using ADBulkContacts.Common.Importing;
using ADBulkContacts.Common.Importing.SourceImporters;

if (args.Length != 1 && args.Length != 3)
{
    Console.Error.WriteLine("Usage: Example FILE | Example DBMS CONNECTION-STRING TABLE");
    return 1;
}
SourceInfo sourceInfo = args.Length == 3
    ? new DBSourceInfo { DatabaseServer = (Dbms)Enum.Parse(typeof(Dbms), args[0]), ConnectionString = args[1], TableName = args[2] }
    : Path.GetExtension(args[0]).Equals(".csv", StringComparison.OrdinalIgnoreCase)
        ? new CSVSourceInfo { FilePath = args[0] }
        : new ExcelSourceInfo { FilePath = args[0] };
var table = SourceImporterFactory.Create(sourceInfo)!.Import();
Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
foreach (DataRow row in table.Rows)
    Console.WriteLine(string.Join(" | ", row.ItemArray));
return 0;
