/*
 * Static helpers: reading and validating the encrypted license file, resolving paths against the
 * assembly folder, cleaning file names and building network credentials. Each license property
 * reloads and decrypts the license file through LicenseSettings.Load on every read, logs any
 * exception and then falls back to an empty string. ValidateLicenseOffline accepts an existing
 * file that holds a release number. ValidateLicenseOnline and ValidateLicense may call the license
 * server, which leads to the license file being rewritten on success or deleted when the key has
 * expired. IsFullVersion and IsMaintenanceExpired are process-wide static flags; only
 * IsMaintenanceExpired is set here.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using ADBulkContacts.Common.Configuration;
using ADBulkContacts.Common.Exchange;
using ADBulkContacts.Common.PS;
using ADBulkContacts.Common.Tracing;
using Excel;
using Newtonsoft.Json;
using LumenWorks.Framework.IO.Csv;
using MySql.Data.MySqlClient;

namespace ADBulkContacts.Common.Helpers
{
    /// <summary>
    /// Summary description for Utilities.
    /// </summary>
    public sealed class Utilities
    {
        ///<summary>
        ///The <see cref="PathIsNetworkPath"/> method Determines whether a path to a file system
        ///object such as a file or folder is a network path.
        ///</summary>
        [DllImport("shlwapi.dll")]
        private static extern bool PathIsNetworkPath(string filePath);

        /// <summary>
        /// Returns the Trial Length
        /// </summary>
        /// <returns></returns>
        public static int TrialLimit { get { return 10; } }

        /// <summary>
        /// Gets or sets the Is Ful Version boolean
        /// </summary>
        public static bool IsFullVersion { get; set; }

        /// <summary>
        /// Gets or sets Maintenance Expired bolean
        /// </summary>
        public static bool IsMaintenanceExpired { get; set; }

        /// <summary>
        /// Gets License Key
        /// </summary>
        public static string LicenseKey
        {
            get
            {
                var licenseKey = string.Empty; ;
                try
                {
                    // A missing license file makes Load return a blank instance, so this getter
                    // then returns null rather than the empty string; the empty string comes back
                    // only when an exception was caught.
                    licenseKey = LicenseSettings.Load(GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath)).LicenseKey;
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return licenseKey;
            }
        }

        /// <summary>
        /// Gets Product Release No
        /// </summary>
        public static string ProductReleaseNo
        {
            get
            {
                var versionNo = string.Empty;
                try
                {
                    // Same pattern as LicenseKey: null when the file is absent, empty string when
                    // loading throws; the validation methods treat either as no usable release
                    // number.
                    versionNo = LicenseSettings.Load(GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath)).ProductReleaseNo;
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return versionNo;
            }
        }

        /// <summary>
        /// Gets Customer Name
        /// </summary>
        public static string CustomerName
        {
            get
            {
                var customerName = string.Empty;
                try
                {
                    customerName = LicenseSettings.Load(GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath)).CustomerName;
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return customerName;
            }
        }

        /// <summary>
        /// Gets Registration Date
        /// </summary>
        public static string RegistrationDate
        {
            get
            {
                var rgDate = string.Empty;
                try
                {
                    rgDate = LicenseSettings.Load(GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath)).RegistrationDate;
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return rgDate;
            }
        }

        /// <summary>
        /// Gets Maintenance Expiry Date
        /// </summary>
        public static string MaintenanceExpiryDate
        {
            get
            {
                var meDate = string.Empty;
                try
                {
                    meDate = LicenseSettings.Load(GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath)).MaintenanceExpiryDate;
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return meDate;
            }
        }

        /// <summary>
        /// Returns Full Path from Relative Path
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static string GetFullPathRelativeToAssembly(string relativePath)
        {
            // Location gives the path of this assembly's file; when GetDirectoryName returns null,
            // the empty string is returned.
            var assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var fullpath = string.Empty;
            if (assemblyDir != null)
            {
                // Path.Combine returns relativePath unchanged when it is already absolute, and
                // GetFullPath then resolves parts such as ..; for example C:\App with ..\cfg\a.xml
                // gives C:\cfg\a.xml.
                fullpath = Path.Combine(assemblyDir, relativePath);
                return Path.GetFullPath(fullpath);
            }
            return fullpath;
        }

        /// <summary>
        /// Validates License Offline
        /// </summary>
        /// <returns></returns>
        public static bool ValidateLicenseOffline()
        {
            var isLicenseValid = false;
            try
            {
                // Valid offline only if the license file exists and decrypts to a non-empty
                // release number; no server call is made.
                if (File.Exists(GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath))
                    && !string.IsNullOrEmpty(ProductReleaseNo))
                {
                    isLicenseValid = true;
                }
            }
            catch (Exception)
            {
                isLicenseValid = false;
            }
            return isLicenseValid;
        }

        /// <summary>
        /// Validates License Online
        /// </summary>
        /// <param name="productReleaseNo"></param>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public static bool ValidateLicenseOnline(string productReleaseNo, string licenseKey = null)
        {
            var isLicenseValid = false;
            
            try
            {
                if (!string.IsNullOrEmpty(productReleaseNo))
                {
                    Logger.Write("versionNo=" + productReleaseNo);
                    Logger.Write("ProductReleaseNo=" + ProductReleaseNo);

                    // A caller value equal to the release number stored in the license file is
                    // accepted without contacting the server.
                    if (productReleaseNo == ProductReleaseNo)
                    {
                        Logger.Write("offline license accepted");
                        isLicenseValid = true;
                    }
                    else
                    {
                        // On a mismatch, the key sent to the server is the one read from the
                        // license file, not the licenseKey argument, which is used only when no
                        // release number is given.
                        isLicenseValid = ValidateLicense(LicenseKey);
                    }
                }
                else if (!string.IsNullOrEmpty(licenseKey))
                {
                    isLicenseValid = ValidateLicense(licenseKey);
                }
            }
            catch (Exception)
            {
                // Any failure, including a network error from ValidateLicense, is reported as an
                // invalid license rather than thrown.
                isLicenseValid = false;
            }
            return isLicenseValid;
        }

        /// <summary>
        /// Validate License
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public static bool ValidateLicense(string licenseKey)
        {
            var isLicenseValid = false;
            var wc = new WebClient();
            // A null or empty key returns false before any request is made.
            if (string.IsNullOrEmpty(licenseKey))
            {
                return isLicenseValid;
            }
            // Builds the activation request as a query string from the server URL, secret key and
            // product key settings plus the given key; network or parse errors propagate to the
            // caller.
            var resp = JsonConvert.DeserializeObject<Response>(wc.DownloadString(
                Properties.Settings.Default.LicenseServerUrl + "?dslm_action=dslm_activate&secret_key="
                + Properties.Settings.Default.SecretKey + "&license_key=" + licenseKey + "&product_key=" + Properties.Settings.Default.ProductKey));
            // The result is compared in lower case, so any casing of success is accepted.
            if (resp.result.ToLower().Equals("success"))
            {
                isLicenseValid = true;
                var licenseSetting = new LicenseSettings();
                licenseSetting.LicenseKey = licenseKey;
                licenseSetting.CustomerName = resp.first_name + " " + resp.last_name;
                licenseSetting.RegistrationDate = resp.date_purchased.ToString("dd MMMM yyyy");
                licenseSetting.MaintenanceExpiryDate = resp.date_maintenance_expiry.ToString("dd MMMM yyyy");
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                // Stores the running assembly's version as the release number, the value
                // ValidateLicenseOnline later compares against.
                licenseSetting.ProductReleaseNo = version.ToString();
                string licFilePath = GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath);
                // Save writes and encrypts the license file, replacing any earlier one at that
                // path.
                licenseSetting.Save(licFilePath);
            }
            else if(resp.result.ToLower().Equals("error") && resp.message.ToLower().Equals("your license key has expired"))
            {
                // Only this exact expiry message, compared in lower case, sets the maintenance
                // flag and deletes the license file; any other error leaves both untouched and
                // returns false.
                IsMaintenanceExpired = true;
                var licFilePath = GetFullPathRelativeToAssembly(Properties.Settings.Default.LicenseFilePath);
                if (File.Exists(licFilePath))
                {
                    File.Delete(licFilePath);
                }
                isLicenseValid = false;
            }
            return isLicenseValid;
        }

        /// <summary>
        /// Returns the filename without illegal characters
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string RemoveIllegalCharactersFromFilename(string filename)
        {
            // Removes each character of the platform's invalid file name set in turn; for example
            // a:b?.txt becomes ab.txt on Windows.
            return Path.GetInvalidFileNameChars().Aggregate(filename, (current, c) => current.Replace(c.ToString(CultureInfo.InvariantCulture), ""));
        }

        /// <summary>
        /// Returns whether the file is a network path
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsNetworkPath(string filePath)
        {
            // The native check runs only for paths that start with a backslash, so a drive letter
            // path returns false even when that drive maps to a network share.
            return filePath.StartsWith(@"\") && PathIsNetworkPath(filePath);
        }

        /// <summary>
        /// Returns the Network Credenials
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static NetworkCredential GetNetworkCredential(string domain, string username, string password)
        {
            // Copies the three values into a new credential object as given.
            var credentials = new NetworkCredential
            {
                Domain = domain,
                UserName = username,
                Password = password
            };
            return credentials;
        }
    }
}
