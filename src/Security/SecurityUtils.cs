using ADBulkContacts.Common.Tracing;
using System;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace ADBulkContacts.Common.Security
{
    public static class SecurityUtils
    {
        // Create byte array for additional entropy when using Protect method.
        private static readonly byte[] Entropy = { 0, 0, 0, 0, 0 };

        /// <summary>
        /// Null or empty input returns null, not an encrypted empty string.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return null;

            // CurrentUser scope means only the account that encrypted the value can decrypt it,
            // and another machine cannot. The entropy array has to be the same for encrypt and
            // decrypt.
            byte[] encryptedBytes =
                System.Security.Cryptography.ProtectedData.Protect(
                Encoding.Unicode.GetBytes(plainText),
                Entropy,
                System.Security.Cryptography.DataProtectionScope.CurrentUser);

            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Only accepts Base64 text from EncryptString by the same account. Anything else throws
        /// FormatException or CryptographicException.
        /// </summary>
        public static string DecryptString(string cypher)
        {
            if (string.IsNullOrEmpty(cypher))
                return null;

            byte[] clearBytes =
                System.Security.Cryptography.ProtectedData.Unprotect(
                Convert.FromBase64String(cypher),
                Entropy,
                System.Security.Cryptography.DataProtectionScope.CurrentUser);

            // Uses Encoding.Unicode to match EncryptString. Changing the encoding on only one side
            // corrupts the text.
            return Encoding.Unicode.GetString(clearBytes);
        }

        /// <summary>
        /// Any exception while reading the rights is logged and reported as no write permission.
        /// </summary>
        public static bool CheckWritePermission(string filename)
        {
            try
            {
                var rights = new UserFileAccessRights(filename);
                return rights.canModify();
            }
            catch (Exception ex)
            {
                Logger.Write(ex);

                return false;
            }
        }

        public static void GrantFullControlAccess(string filepath)
        {
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            var fileAccessControl = File.GetAccessControl(filepath);

            // SetAccessRule replaces any existing allow rule for Everyone on the file with full
            // control.
            fileAccessControl.SetAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(filepath, fileAccessControl);
        }

        /// <summary>
        /// A null str throws NullReferenceException. The source string stays in managed memory.
        /// </summary>
        public static SecureString ConvertToSecureString(string str)
        {
            SecureString secureStr = new SecureString();

            foreach (char eachChar in str.ToCharArray())
            {
                secureStr.AppendChar(eachChar);
            }

            return secureStr;
        }
    }
}
