/*
 * Checks that a database connection string works by opening a connection of the matching provider
 * type and then closing it. It also pairs a Dbms value with display text. Any failure to open
 * reaches the caller as that provider's exception. A Dbms value outside the three handled cases
 * returns without opening anything.
 */
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;

namespace ADBulkContacts.Common.Importing;

public class DbmsItem
{
    public readonly Dbms Dbms;
    private readonly string? _description;

    public DbmsItem(Dbms dbms, string? description)
    {
        Dbms = dbms;
        _description = description;
    }
    /// <summary>
    /// Returns the description given to the constructor, which may be null, so the item shows as
    /// that text wherever it is turned into a string.
    /// </summary>
    public override string? ToString() => _description;
}

public sealed class DBUtilities
{
    public static void TestConnection(Dbms serverType, string connectionString)
    {
        switch (serverType)
        {
            case Dbms.MicrosoftSql:
                using (var sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    sqlConnection.Close();
                }
                break;
            case Dbms.Oracle:
                using (var oracleConnection = new OracleConnection(connectionString))
                {
                    oracleConnection.Open();
                    oracleConnection.Close();
                }
                break;
            case Dbms.MySql:
                using (var mySqlConnection = new MySqlConnection(connectionString))
                {
                    mySqlConnection.Open();
                    mySqlConnection.Close();
                }
                break;
        }
    }
}
