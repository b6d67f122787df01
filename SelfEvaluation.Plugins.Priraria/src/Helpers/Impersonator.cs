/*
 * Logs a Windows account on through LogonUser, keeps the resulting identity, and lets callers
 * switch the current thread into that identity and back. The constructor does the logon and closes
 * the raw token before it returns, so only the WindowsIdentity outlives it. Impersonate must run
 * before Undo, because Undo acts on the context that Impersonate stores.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelfEvaluation.Plugins.Priraria.Helpers
{
    /// <summary>
    /// Impersonates Windows users
    /// </summary>
    public class Impersonator
    {
        WindowsIdentity impersonateIdentity;
        /// <summary>
        /// Set only by Impersonate; Undo dereferences it, so calling Undo first raises the wrapped
        /// exception.
        /// </summary>
        WindowsImpersonationContext impersonatedUser;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            LogonSessionType dwLogonType,
            LogonProvider dwLogonProvider,
            ref IntPtr phToken);

        public enum LogonProvider
            : uint
        {
            Default = 0,
            WinNT35 = 1,
            WinNT40 = 2,
            WinNT50 = 3,
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        public Impersonator(string domain, string login, string password, LogonSessionType sessionType)
        {
            // Starts at zero so the finally block can tell whether LogonUser handed back a handle
            // that needs closing.
            IntPtr userToken = new IntPtr(0);

            try
            {
                bool loggedIn = LogonUser(login, domain, password, sessionType, LogonProvider.Default, ref userToken);
                impersonateIdentity = new WindowsIdentity(userToken);
            }
            catch (Exception ex)
            {
                // Any failure in logon or identity creation is rethrown with the original
                // exception kept as the inner exception.
                throw new Exception("Error while authenticating impersonated user.", ex);
            }
            finally
            {
                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }
        }

        public void Impersonate()
        {
            try
            {
                impersonatedUser = impersonateIdentity.Impersonate();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while switching to impersonated user context.", ex);
            }
        }

        public void Undo()
        {
            try
            {
                impersonatedUser.Undo();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while switching to original user context.", ex);
            }
        }
    }
}
