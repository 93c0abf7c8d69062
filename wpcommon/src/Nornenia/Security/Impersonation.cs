using System;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace Nornenia.Security
{
    public class Impersonation : IDisposable
    {
        // Win32 API data
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_LOGON_NETWORK = 3;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll")]
        public static extern int LogonUser(String lpszUserName, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32", SetLastError = true)]
        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)]
        internal static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Global impersonation context.
        /// </summary>
        private WindowsImpersonationContext impersonationContext;

        /// <summary>
        /// Constructor
        /// </summary>
        public Impersonation(string userName, string domain, string password)
        {
            this.ImpersonateValidUser(userName, domain, password);
        }

        /// <summary>
        /// Returns true when LogonUser succeeds. The down-level name is read from the token only
        /// when no domain remains after normalising; in every other case it is null.
        /// </summary>
        public static bool TryAuthenticate(string userName, string domain, string password, out string downLevelLogonName)
        {
            NormalizeUserNameAndDomain(ref userName, ref domain);

            IntPtr tokenHandle = IntPtr.Zero;
            try
            {
                var success = LogonUser(userName, domain, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0;
                if (success && string.IsNullOrEmpty(domain))
                {
                    // downLevelLogonName is only set if caller provided a username only or "upn namespace" name for userName
                    var identity = new WindowsIdentity(tokenHandle);
                    downLevelLogonName = identity.Name;
                }
                else
                    downLevelLogonName = null;

                return success;
            }
            finally
            {
                // Runs on success, failure and exception alike, so the logon token is never left
                // open.
                if (tokenHandle != IntPtr.Zero)
                    CloseHandle(tokenHandle);
            }
        }

        /// <summary>
        /// Normalizes user name and domain. 
        /// </summary>
        private static void NormalizeUserNameAndDomain(ref string userName, ref string domain)
        {
            // Splits on the backslash, e.g. "CORP\alice" gives domain "CORP" and user "alice". A
            // name without a backslash leaves both arguments as passed.
            if (userName.Contains(@"\"))
            {
                string[] split = userName.Split('\\');
                domain = split[0];
                userName = split[1];
            }
        }

        /// <summary>
        /// Does the actual impersonation.
        /// </summary>
        private void ImpersonateValidUser(String userName, String domain, String password)
        {
            IntPtr tokenHandle = IntPtr.Zero;
            IntPtr dupeTokenHandle = IntPtr.Zero;

            try
            {
                // Drops any impersonation already active on the thread, so the logon runs as the
                // process account. If this call fails, control falls through to the exception
                // below.
                if (RevertToSelf())
                {
                    NormalizeUserNameAndDomain(ref userName, ref domain);

                    if (LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0)
                    {
                        // Level 2 is SecurityImpersonation in the Win32 impersonation-level
                        // enumeration, which lets the thread act as the user on this machine.
                        if (DuplicateToken(tokenHandle, 2, ref dupeTokenHandle) != 0)
                        {
                            WindowsIdentity windowsIdentity = new WindowsIdentity(dupeTokenHandle);
                            impersonationContext = windowsIdentity.Impersonate();
                            if (impersonationContext != null)
                            {
                                // This return is the only way out without an exception; a failure
                                // in any earlier step ends at the throw.
                                return;
                            }
                        }
                    }
                }

                throw new System.Exception("Trouble impersonating user.");
            }
            finally
            {
                // Both handles are closed on the success path and on the failure path alike.
                if (tokenHandle != IntPtr.Zero)
                {
                    CloseHandle(tokenHandle);
                }
                if (dupeTokenHandle != IntPtr.Zero)
                {
                    CloseHandle(dupeTokenHandle);
                }
            }
        }

        /// <summary>
        /// Stops impersonation.
        /// </summary>
        private void StopImpersonating()
        {
            impersonationContext.Undo();
        }

        public void Dispose()
        {
            // Reverts the thread to the identity it had before the constructor impersonated.
            this.StopImpersonating();
        }
    }
}
