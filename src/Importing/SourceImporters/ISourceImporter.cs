using System.Data;

namespace ADBulkContacts.Common.Importing.SourceImporters
{
    /// <summary>
    /// Implemented once per source kind; Import returns the whole source as one DataTable.
    /// </summary>
    public interface ISourceImporter
    {
        /// <summary>
        /// Imports the data from source.
        /// </summary>
        /// <returns></returns>
        DataTable Import();
    }
}
