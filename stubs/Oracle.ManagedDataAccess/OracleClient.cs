// A plain stand-in for the Oracle data provider for .NET Framework, which no package registry here
// serves, and no Oracle server can be had. It has only the members that the library calls, and
// hands the connection string and the SELECT on to MySql.Data, so that a MariaDB server plays the
// Oracle server (MySql.Data takes the Oracle-style keys Data Source, User Id and Password).
using System.Data;
using MySql.Data.MySqlClient;

namespace Oracle.ManagedDataAccess.Client;

public sealed class OracleConnection : IDisposable
{
    internal readonly MySqlConnection Connection;

    public OracleConnection(string connectionString) => Connection = new MySqlConnection(connectionString);

    public void Open() => Connection.Open();

    public void Close() => Connection.Close();

    public void Dispose() => Connection.Dispose();
}

public sealed class OracleDataAdapter
{
    private readonly MySqlDataAdapter _adapter;

    public OracleDataAdapter(string selectCommandText, OracleConnection connection) => _adapter = new MySqlDataAdapter(selectCommandText, connection.Connection);

    public int Fill(DataTable dataTable) => _adapter.Fill(dataTable);
}
