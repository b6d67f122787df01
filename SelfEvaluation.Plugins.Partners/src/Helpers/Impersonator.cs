using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelfEvaluation.Plugins.Partners.Helpers
{
    /// <summary>
    /// Enables impersonation of other users.
    /// </summary>
    public class Impersonator
    {
        /// <summary>
        /// Logs the specified user on and returns a token for that user.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            LogonSessionType dwLogonType,
            LogonProvider dwLogonProvider,
            ref IntPtr phToken);

        /// <summary>
        /// Closes the handle.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);

        private WindowsIdentity impersonateIdentity;
        private WindowsImpersonationContext impersonatedUser;

        /// <summary>
        /// Initializes a new instance of the <see cref="Impersonator"/> class.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="login">The login.</param>
        /// <param name="password">The password.</param>
        /// <param name="sessionType">Type of the session.</param>
        public Impersonator(string domain, string login, string password, LogonSessionType sessionType)
        {
            // The logon token
            IntPtr token = new IntPtr(0);
            // The token is closed in the finally block whether or not the identity was built, so
            // no logon handle outlives the constructor.
            try
            {
                // LogonUser writes the logon token into the ref argument; it stays zero when no
                // token is issued.
                bool retVal = LogonUser(login, domain, password, sessionType, LogonProvider.Default, ref token);
                // WindowsIdentity keeps its own duplicate of the token, so the identity stays
                // usable after the handle is closed below.
                impersonateIdentity = new WindowsIdentity(token);
            }
            catch (Exception ex)
            {
                // Logon and identity failures both surface as this one exception, with the cause
                // kept as the inner exception.
                throw new Exception("Error while authenticating impersonated user.", ex);
            }
            finally
            {
                // Only a handle that LogonUser actually issued is closed; zero means there is
                // nothing to release.
                if (token != IntPtr.Zero)
                    CloseHandle(token);
            }
        }

        /// <summary>
        /// Impersonates this instance.
        /// </summary>
        public void Impersonate()
        {
            try
            {
                // The returned context is kept so that Undo can restore the caller's identity, so
                // Impersonate must run before Undo.
                impersonatedUser = impersonateIdentity.Impersonate();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while switching to impersonated user context.", ex);
            }
        }

        /// <summary>
        /// Undoes this instance.
        /// </summary>
        public void Undo()
        {
            try
            {
                // Reverts the thread to the identity it had before Impersonate was called.
                impersonatedUser.Undo();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while switching to original user context.", ex);
            }
        }

        /// <summary>
        /// Possible values for the LogonUser API's dwLogonProvider parameter.
        /// </summary>
        public enum LogonProvider : uint
        {
            /// <summary>
            /// Default
            /// </summary>
            Default = 0,
            /// <summary>
            /// Uses the standard authentication package, WINNT35.
            /// </summary>
            WinNT35 = 1,
            /// <summary>
            /// Use the Negotiate package if supported, WINNT40 otherwise.
            /// </summary>
            WinNT40 = 2,
            /// <summary>
            /// Use the Negotiate package if supported, WINNT50 otherwise. 
            /// </summary>
            WinNT50 = 3
        }
    }
}
