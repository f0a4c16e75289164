/*
 * Logs a Windows account on with a password, duplicates its token at the impersonation level and
 * makes the current thread act as that account. The resulting context is kept in one static field.
 * UnImpersonate reverts through that field, so it needs an earlier successful Impersonate call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ADImport.Security
{
    public class ImpersonationUtil
    {
        private const int Logon32ProviderDefault = 0;
        private const int Logon32LogonInteractive = 2;

        /// <summary>
        /// This field is shared by all callers. Each successful Impersonate overwrites it, so
        /// UnImpersonate undoes only the most recent one.
        /// </summary>
        private static WindowsImpersonationContext _impersonationContext;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int LogonUser(
            String lpszUserName, 
            String lpszDomain, 
            String lpszPassword, 
            int dwLogonType, 
            int dwLogonProvider, 
            ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(
            IntPtr hToken, 
            int impersonationLevel, 
            ref IntPtr hNewToken);

        public static bool Impersonate(string domain, string logon, string password)
        {
            IntPtr tokenHandle = IntPtr.Zero;
            IntPtr dupTokenHandle = IntPtr.Zero;

            const int securityImpersonation = 2;

            int loginSuccessful = LogonUser(
                logon,
                domain,
                password,
                Logon32LogonInteractive,
                Logon32ProviderDefault,
                ref tokenHandle);

            // LogonUser and DuplicateToken return nonzero on success. Any zero result falls
            // through to return false without raising an error.
            if (loginSuccessful != 0)
            {
                int duplicationSuccessful = DuplicateToken(
                    tokenHandle, 
                    securityImpersonation,
                    ref dupTokenHandle);

                if (duplicationSuccessful != 0)
                {
                    // The duplicated token, not the logon token, backs the identity that gets
                    // impersonated.
                    WindowsIdentity identity = new WindowsIdentity(dupTokenHandle);

                    _impersonationContext = identity.Impersonate();

                    if (_impersonationContext != null)
                        return true;
                }
            }

            return false;
        }

        public static void UnImpersonate()
        {
            _impersonationContext.Undo();
        }

    }
}
