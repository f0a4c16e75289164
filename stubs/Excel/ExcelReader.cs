// A small replacement for the 2.x API of ExcelDataReader (namespace Excel), which no package
// registry here serves. It has only the members that ExcelSourceImporter and FileReader.ParseExcel
// call, and hands the reading of both formats on to ExcelDataReader 3.6.0.
using System.Data;

namespace Excel;

public static class ExcelReaderFactory
{
    /// <summary>
    /// For .xls workbooks.
    /// </summary>
    public static ExcelReader CreateBinaryReader(Stream stream) => new(ExcelDataReader.ExcelReaderFactory.CreateBinaryReader(stream));

    /// <summary>
    /// For .xlsx workbooks.
    /// </summary>
    public static ExcelReader CreateOpenXmlReader(Stream stream) => new(ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(stream));
}

public class ExcelReader : IDisposable
{
    private readonly ExcelDataReader.IExcelDataReader _reader;

    internal ExcelReader(ExcelDataReader.IExcelDataReader reader) => _reader = reader;

    public bool IsFirstRowAsColumnNames { get; set; }

    /// <summary>
    /// One table per worksheet, in order. Empty cells become DBNull.
    /// </summary>
    public DataSet AsDataSet()
    {
        var dataSet = new DataSet();
        do
        {
            var table = dataSet.Tables.Add(_reader.Name);
            var isHeaderRow = IsFirstRowAsColumnNames;
            while (_reader.Read())
            {
                var values = new object[_reader.FieldCount];
                for (var i = 0; i < values.Length; i++)
                    values[i] = _reader.GetValue(i) ?? DBNull.Value;
                while (table.Columns.Count < values.Length)
                    table.Columns.Add(isHeaderRow ? Convert.ToString(values[table.Columns.Count]) : null, typeof(object));
                if (!isHeaderRow)
                    table.Rows.Add(values);
                isHeaderRow = false;
            }
        } while (_reader.NextResult());
        return dataSet;
    }

    public void Close() => _reader.Close();

    public void Dispose() => _reader.Dispose();
}
