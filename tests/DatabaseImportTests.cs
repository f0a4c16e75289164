using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ADBulkContacts.Common.Importing;
using ADBulkContacts.Common.Importing.SourceImporters;
using Xunit;

namespace ADBulkContacts.Common.Tests;

/// <summary>
/// The test command starts MariaDB and names its connection strings in ADBC_MYSQL and, in the
/// Oracle style, ADBC_ORACLE.
/// </summary>
public class DatabaseImportTests
{
    /// <summary>
    /// Fails with a message pointing to run-tests.sh when the variable is unset, instead of passing
    /// on a null connection string.
    /// </summary>
    private static string ConnectionString(Dbms dbms) =>
        Environment.GetEnvironmentVariable(dbms == Dbms.Oracle ? "ADBC_ORACLE" : "ADBC_MYSQL") ?? throw new InvalidOperationException("Run the tests through run-tests.sh.");

    /// <summary>
    /// The same import runs once per provider; the Oracle case qualifies the table with its schema.
    /// </summary>
    [Theory]
    [InlineData(Dbms.MySql, "contacts")]
    [InlineData(Dbms.Oracle, "adbc_test.contacts")]
    public void ImportReturnsTheTableRows(Dbms dbms, string tableName)
    {
        var sourceInfo = new DBSourceInfo { DatabaseServer = dbms, ConnectionString = ConnectionString(dbms), TableName = tableName };

        var table = SourceImporterFactory.Create(sourceInfo)!.Import();

        // Rows are expected in this order, and Ann's missing manager comes back as DBNull.
        Assert.Equal(new[] { "Ann Lee", "Bob Lee" }, table.Rows.Cast<DataRow>().Select(row => row["name"]));
        Assert.Equal(DBNull.Value, table.Rows[0]["manager"]);
    }

    [Theory]
    [InlineData(Dbms.MySql)]
    [InlineData(Dbms.Oracle)]
    public void TestConnectionChecksThePassword(Dbms dbms)
    {
        DBUtilities.TestConnection(dbms, ConnectionString(dbms));

        // DbConnectionStringBuilder parses the string whatever its key style, so only Password
        // changes and the rest still reaches the same server.
        var wrongPassword = new DbConnectionStringBuilder { ConnectionString = ConnectionString(dbms) };
        wrongPassword["Password"] = "wrong";
        // ThrowsAny also accepts subclasses, such as the provider's own exception.
        Assert.ThrowsAny<DbException>(() => DBUtilities.TestConnection(dbms, wrongPassword.ConnectionString));
    }

    [Fact]
    public void ATableNameOutsideThePatternIsRefusedBeforeConnecting()
    {
        // Nothing listens on port 1, so a connection attempt would throw MySqlException instead.
        var sourceInfo = new DBSourceInfo { DatabaseServer = Dbms.MySql, ConnectionString = "Server=127.0.0.1;Port=1", TableName = "contacts; DROP TABLE x" };

        Assert.Throws<ArgumentException>(() => SourceImporterFactory.Create(sourceInfo)!.Import());
    }

    [Fact]
    public void MicrosoftSqlTestConnectionToAClosedPortThrowsSqlException()
    {
        // Port 1 is closed, and Connect Timeout bounds the wait to five seconds.
        Assert.Throws<SqlException>(() => DBUtilities.TestConnection(Dbms.MicrosoftSql, "Server=tcp:127.0.0.1,1;User Id=sa;Password=wrong;Connect Timeout=5"));
    }
}
