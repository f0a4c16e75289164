/*
 * Keeps the application's settings as an XML-serialized object and holds one deserialized copy in
 * the process-wide MemoryCache. Load returns the cached instance when there is one. Otherwise it
 * reads the settings file, caches the result and ties the entry to a file change monitor, so any
 * write to the file, including one made by Save, drops the entry and the next Load reads the file
 * again. Save writes the current instance back to the same path with XmlSerializer, so every
 * public read/write property is part of the file format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;
using ADBulkContacts.Common.Exchange;
using ADBulkContacts.Common.Tracing;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using ADBulkContacts.Common.Helpers;

namespace ADBulkContacts.Common.Configuration
{
    [Serializable]
    public class ApplicationSettings
    {
        /// <summary>
        /// Key of the single MemoryCache entry that Load reads and fills; assigning a new value at
        /// run time makes Load miss the existing entry and read the file again.
        /// </summary>
        public static string CacheKey = "ADBC_Config_ApplicationSettings_Xml";
        /// <summary>
        /// Resolved once, on first use of the type, from the ApplicationSettingsFilePath setting
        /// relative to the assembly folder; Load and Save both use this path.
        /// </summary>
        private static readonly string FilePath = Helpers.Utilities.GetFullPathRelativeToAssembly(Properties.Settings.Default.ApplicationSettingsFilePath);

        #region Properties

        public string AdminUsername
        { get; set; }

        public string AdminPassword
        { get; set; }

        public string HomeMdb
        { get; set; }

        public string Container
        { get; set; }

        public string Server
        { get; set; }

        public string ExchangeVersion
        { get; set; }

        public string BeforeScript
        { get; set; }

        public string AfterScript
        { get; set; }

        public bool MoveUsers
        { get; set; }

        public bool CreateIfNotExist
        { get; set; }

        public bool CreateIfNotExistModify
        { get; set; }

        public List<ExchangeStore> ExchangeStores
        { get; set; }

        public bool CreateGroupsIfNotExist
        { get; set; }

        public bool CreateOUsIfNotExist
        { get; set; }

        public string DbUsername
        { get; set; }

        public bool SaveDbPassword
        { get; set; }

        public bool UseConnectionString
        { get; set; }

        public bool BlankPassword
        { get; set; }

        public string DbPassword
        { get; set; }

        public string ConnectionString
        { get; set; }

        public string DataSource
        { get; set; }

        public string Database
        { get; set; }

        public string Table
        { get; set; }

        public string QueryTimeout
        { get; set; }

        public bool HideLogOnStart
        { get; set; }

        public bool CreateInsteadOfDelete
        { get; set; }

        public bool CreateUserWhenModify
        { get; set; }

        public bool NoDestinationOuNoMove
        { get; set; }

        public bool AddUsersToGrop
        { get; set; }

        public List<string> Domains
        { get; set; }

        #endregion

        /// <summary>
        /// Load Config
        /// </summary>
        /// <returns></returns>
        public static ApplicationSettings Load()
        {
            ObjectCache cache = MemoryCache.Default;
            // The as cast yields null on a first call and after the file monitor has evicted the
            // entry, and either case sends control into the reload branch.
            var applicationSettings = cache[CacheKey] as ApplicationSettings;

            if (applicationSettings == null)
            {
                var filePaths = new List<String> { FilePath };
                var policy = new CacheItemPolicy();
                policy.ChangeMonitors.Add(new HostFileChangeMonitor(filePaths));
                // If the file is missing or its XML does not fit this type, an exception
                // propagates from here and nothing is cached.
                using (var fileReader = XmlReader.Create(FilePath))
                {
                    var serializer = new XmlSerializer(typeof(ApplicationSettings));
                    applicationSettings = (ApplicationSettings)serializer.Deserialize(fileReader);
                    fileReader.Close();
                }
                cache.Set(CacheKey, applicationSettings, policy);
            }
            // Every caller gets the same cached object, so changes made to it are seen by all
            // other callers until the entry is evicted.
            return applicationSettings;
        }

        /// <summary>
        /// Save Configuration
        /// </summary>
        public void Save()
        {
            // Entitize writes line breaks inside string values as character references, so they
            // are kept when the file is read back; Indent only affects layout.
            var settings = new XmlWriterSettings
            {
                NewLineHandling = NewLineHandling.Entitize,
                Indent = true
            };

            // XmlWriter.Create replaces the existing file, and that file change evicts the cached
            // copy, so the next Load deserializes what is written here.
            using (var writer = XmlWriter.Create(FilePath, settings))
            {
                var serializer = new XmlSerializer(typeof(ApplicationSettings));
                serializer.Serialize(writer, this);
                writer.Close();
            }
        }
    }
}
