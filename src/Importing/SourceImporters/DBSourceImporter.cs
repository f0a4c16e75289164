/*
 * Defines the stored settings for a database source and loads a whole table into a DataTable
 * through the MicrosoftSql, Oracle or MySql provider. Import requires a connection string and a
 * table name and checks the name against an identifier pattern. RetrieveData then builds a SELECT
 * * statement for the chosen provider and fills the table with that provider's adapter. In
 * serialized settings the connection string is kept only in encrypted form.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ADBulkContacts.Common.Security;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;

namespace ADBulkContacts.Common.Importing.SourceImporters
{
    [Serializable]
    public class DBSourceInfo : SourceInfo
    {
        public Dbms DatabaseServer { get; set; }
        [XmlIgnore]
        public string? ConnectionString { get; set; }
        /// <summary>
        /// XmlSerializer writes and reads this property instead of ConnectionString. Reading it
        /// encrypts the current string, assigning it decrypts into ConnectionString, and an empty
        /// value maps to null either way.
        /// </summary>
        public string? EncryptedConString { get => string.IsNullOrEmpty(ConnectionString) ? null : SecurityUtils.EncryptString(ConnectionString); set => ConnectionString = !string.IsNullOrEmpty(value) ? SecurityUtils.DecryptString(value) : null; }
        public string? TableName { get; set; }
    }

    internal class DBSourceImporter : ISourceImporter
    {
        private const string SelectCommandFormat = "SELECT * FROM {0}";
        private const string TableNamePart = @"(?:[\w$#@]+|\[[^\]]+\]|""[^""]+""|`[^`]+`)";
        /// <summary>
        /// Accepts one to three parts separated by dots. Each part is either word characters with
        /// $, # or @, or text wrapped in square brackets, double quotes or backticks. For example,
        /// dbo.Contacts and [My Table] match, while Contacts x fails on the space.
        /// </summary>
        private static readonly Regex TableNamePattern = new Regex("^" + TableNamePart + @"(?:\." + TableNamePart + "){0,2}$");
        public DBSourceInfo? SourceInfo { get; set; }

        public DBSourceImporter(DBSourceInfo sourceInfo) => SourceInfo = sourceInfo;
        public static void TestConnection(Dbms dbms, string conString) => DBUtilities.TestConnection(dbms, conString);
        public DataTable Import()
        {
            if (SourceInfo == null)
                throw new ArgumentNullException(nameof(SourceInfo));
            if (string.IsNullOrEmpty(SourceInfo.ConnectionString))
                throw new ArgumentNullException(nameof(SourceInfo.ConnectionString));
            if (string.IsNullOrEmpty(SourceInfo.TableName))
                throw new ArgumentNullException(nameof(SourceInfo.TableName));
            // The name is inserted into the SELECT text with string.Format, so it must pass the
            // pattern before RetrieveData runs.
            if (!TableNamePattern.IsMatch(SourceInfo.TableName))
                throw new ArgumentException("The table name is not a valid identifier.", nameof(SourceInfo.TableName));
            return RetrieveData(SourceInfo.DatabaseServer, SourceInfo.ConnectionString);
        }
        private DataTable RetrieveData(Dbms dbms, string conString)
        {
            var table = new DataTable();
            // A Dbms value not listed here leaves the table empty and returns it without
            // connecting.
            switch (dbms)
            {
                case Dbms.MicrosoftSql:
                    using (var sqlConnection = new SqlConnection(conString))
                    {
                        var sqlDataAdapter = new SqlDataAdapter(string.Format(SelectCommandFormat, SourceInfo!.TableName), sqlConnection);
                        sqlConnection.Open();
                        sqlDataAdapter.Fill(table);
                    }
                    break;
                case Dbms.Oracle:
                    using (var oracleConnection = new OracleConnection(conString))
                    {
                        var oracleDataAdapter = new OracleDataAdapter(string.Format(SelectCommandFormat, SourceInfo!.TableName), oracleConnection);
                        oracleConnection.Open();
                        oracleDataAdapter.Fill(table);
                    }
                    break;
                case Dbms.MySql:
                    using (var mySqlConnection = new MySqlConnection(conString))
                    {
                        var mySqlDataAdapter = new MySqlDataAdapter(string.Format(SelectCommandFormat, SourceInfo!.TableName), mySqlConnection);
                        mySqlConnection.Open();
                        mySqlDataAdapter.Fill(table);
                    }
                    break;
            }
            return table;
        }
    }
}
