using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using SelfEvaluation.Domain;

namespace SelfEvaluation.Plugins.Galrovia.Helpers
{
    /// <summary>
    /// Provides methods to impersonate a user.
    /// </summary>
    public class Impersonator
    {
        /// <summary>
        /// Set by the constructor; Impersonate relies on it being non-null.
        /// </summary>
        private WindowsIdentity impersonateIdentity;
        /// <summary>
        /// Set only by Impersonate; Undo before Impersonate wraps a NullReferenceException.
        /// </summary>
        private WindowsImpersonationContext impersonatedUser;

        /// <summary>
        /// Represents Provider
        /// </summary>
        public enum LogonProvider : uint
        {
            /// <summary>
            /// The constructor always passes Default.
            /// </summary>
            Default = 0U,
            WinNT35 = 1U,
            WinNT40 = 2U,
            WinNT50 = 3U
        }

        /// <summary>
        /// Attempts to log on a user.
        /// </summary>
        /// <param name="lpszUsername">Username of the user</param>
        /// <param name="lpszPassword">Password of the user</param>
        /// <returns>Bool indicating success.</returns>
        [DllImport("advapi32.dll", EntryPoint = "LogonUser", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, LogonSessionType dwLogonType, LogonProvider dwLogonProvider, ref IntPtr phToken);

        /// <summary>
        /// Used to close an Handle
        /// </summary>
        /// <param name="handle">handle</param>
        /// <returns>bool value True or False</returns>
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(System.IntPtr handle);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domain">Domain Name</param>
        /// <param name="login">Username</param>
        /// <param name="password">Password</param>
        /// <param name="sessionType">Session Type</param>
        public Impersonator(string domain, string login, string password, LogonSessionType sessionType)
        {
            // Stays zero if LogonUser fails, so the finally block has nothing to close.
            IntPtr admin_token = new System.IntPtr(0);
            try
            {
                // Call LogonUser to obtain a handle to an access token.
                bool returnValue = LogonUser(login, domain, password,
                    sessionType, LogonProvider.Default, ref admin_token);

                // Create WindowsIdentity and Impersonate
                impersonateIdentity = new WindowsIdentity(admin_token);
            }
            catch (Exception e)
            {
                // Every failure, including a bad password, reaches callers as this one exception
                // type, with the cause kept as the inner exception.
                throw new Exception("Error while authenticating impersonated user.", e);
            }
            finally
            {
                // Runs on both success and failure so the logon token handle is not leaked.
                if (admin_token != System.IntPtr.Zero)
                {
                    CloseHandle(admin_token);
                }
            }
        }

        /// <summary>
        /// Starts impersonation with the context of the instatiated impersonator user.
        /// </summary>
        public void Impersonate()
        {
            try
            {
                // The returned context is kept so that Undo can revert this same impersonation.
                impersonatedUser = impersonateIdentity.Impersonate();
            }
            catch (Exception e)
            {
                throw new Exception("Error while switching to impersonated user context.", e);
            }
        }

        /// <summary>
        /// Undos the impersonation.
        /// </summary>
        public void Undo()
        {
            try
            {
                // Reverts to the identity that was active when Impersonate was called.
                impersonatedUser.Undo();
            }
            catch (Exception e)
            {
                throw new Exception("Error while switching to original user context.", e);
            }
        }
    }
}
