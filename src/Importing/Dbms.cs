/*
 * Names the three database systems the importing code distinguishes.
 */
namespace ADBulkContacts.Common.Importing
{
    public enum Dbms
    {
        MicrosoftSql,
        Oracle,
        MySql
    }
}
