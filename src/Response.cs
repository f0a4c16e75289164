using System;

namespace ADBulkContacts.Common
{
    // ReSharper disable All
    class Response
    {
        /// <summary>
        /// Property names are kept lowercase with underscores to match the reply fields, so
        /// renaming them would break the mapping of the reply.
        /// </summary>
        public String first_name { get; set; }
        public String last_name { get; set; }

        /// <summary>
        /// gets or sets the date this tool was purchased
        /// </summary>
        public DateTime date_purchased { get; set; }

        /// <summary>
        /// gets or sets the expiry date of the maintenance for this tool
        /// </summary>
        public DateTime date_maintenance_expiry { get; set; }

        /// <summary>
        /// Result and message text of the licence-check reply.
        /// </summary>
        public String result { get; set; }
        public String message { get; set; }
    }
    // ReSharper enable All
}
