/*
 * Logs a user on and impersonates that token while the object lives, reverting on Dispose, so it
 * belongs in a using block around the work that needs the account. With a null or empty user,
 * nothing happens and Dispose does nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ADImport.Security
{
    public class NetworkConnection : IDisposable
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            out IntPtr phToken);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private readonly WindowsImpersonationContext _impersonationContext;
        private readonly IntPtr _userHandle = IntPtr.Zero;

        public NetworkConnection(string domain, string user, string password)
        {

            //nur wenn überhaupt itwas mitgegebgen wurde...
            if (!String.IsNullOrEmpty(user))
            {
                //logon
                if (!LogonUser(user, domain, password, 9, 3, out _userHandle))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                //Schlüssel holen
                _impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(_userHandle);

            }
        }



        public void Dispose()
        {
            if (_userHandle != IntPtr.Zero)
                CloseHandle(_userHandle);

            // Undo is skipped when no user was given, because the context field then stays null.
            if (_impersonationContext != null)
            {
                _impersonationContext.Undo();
            }
        }
    }
}
