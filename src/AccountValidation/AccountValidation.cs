/*
 * Checks whether a Windows account exists on the local machine, given either a string SID or an
 * account name, by calling advapi32 lookup functions through P/Invoke. CheckAccount runs the
 * lookup on a separate thread and waits up to 500 ms for it. The worker writes its result into the
 * shared isValidAccount flag, which IsValidAccount exposes to callers. Both lookup paths use a
 * two-call pattern: a first call with empty buffers reports the sizes it needs, and a second call
 * with buffers of those sizes does the real lookup.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using System.Security.Principal;

namespace IxmeZo.Mseries.AccountValidation
{
    public class AccountValidation
    {
        private String user;
        /// <summary>
        /// Selects the lookup path: true means user holds a string SID, false means it holds an
        /// account name.
        /// </summary>
        private Boolean isSID;
        /// <summary>
        /// Starts false, so a failed SID conversion or a failed lookup leaves the account reported
        /// as invalid.
        /// </summary>
        private Boolean isValidAccount;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertStringSidToSid(
        [In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid,
        ref IntPtr sid);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static private extern bool LookupAccountSid(
            [In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
            IntPtr sid,
            [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder name,
            ref Int32 cbName,
            System.Text.StringBuilder referencedDomainName,
            ref Int32 cbReferencedDomainName,
            out int use);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool LookupAccountName(
            [In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string accountName,
            IntPtr sid,
            ref int cbSid,
            StringBuilder referencedDomainName,
            ref int cbReferencedDomainName,
            out int use);

        public AccountValidation(String user, Boolean isSID)
        {
            this.user = user;
            this.isSID = isSID;
        }

        /// <summary>
        /// Call this before reading IsValidAccount. If the worker has not finished within the wait,
        /// the flag is set false here, but the worker thread keeps running.
        /// </summary>
        public void CheckAccount()
        {
            Thread thread = new Thread(new ThreadStart(this.CheckAccountHelper));
            thread.Start();
            // Wait at most 500 ms before deeming the call to be hung.
            bool ret = thread.Join(500);
            if (!ret)
            {
                IsValidAccount = false;
            }
        }

        private void CheckAccountHelper()
        {
            IntPtr pSid = IntPtr.Zero;
            Int32 cbSid = 0;
            Int32 cbDomainName = 0;
            Int32 use;
            StringBuilder domainName = new StringBuilder();
            StringBuilder accountName = new StringBuilder();
            Int32 nLastError = 0;
            Int32 cbAccountName = 0;

            // if username is a SID ...
            if (isSID)
            {
                bool ret = ConvertStringSidToSid(user, ref pSid);
                if (!ret)
                {
                    Marshal.FreeHGlobal(pSid);
                    return;
                }

                // Both buffers are empty and both sizes are zero, so this call only fills
                // cbAccountName and cbDomainName with the required character counts; its return
                // value is discarded.
                ret = LookupAccountSid(null, pSid, accountName, ref cbAccountName, domainName, ref cbDomainName, out use);

                domainName = new StringBuilder(cbDomainName);
                accountName = new StringBuilder(cbAccountName);

                // Only a successful second call marks the account valid; on failure the flag keeps
                // its earlier value.
                ret = LookupAccountSid(null, pSid, accountName, ref cbAccountName, domainName, ref cbDomainName, out use);

                if (ret == true)
                {
                    IsValidAccount = true;
                }
                Marshal.FreeHGlobal(pSid);
            }
            // otherwise we were passed a username
            else
            {
                // pSid is zero and cbSid is 0, so for an existing account this call fails with
                // ERROR_INSUFFICIENT_BUFFER and returns the needed SID and domain sizes; any other
                // error means the name did not resolve.
                bool done = LookupAccountName(null, user, pSid, ref cbSid, domainName, ref cbDomainName, out use);
                if (!done)
                {
                    nLastError = Marshal.GetLastWin32Error();
                    if (nLastError == 122) //ERROR_INSUFFICIENT_BUFFER
                    {
                        domainName = new StringBuilder(cbDomainName);
                        // cbSid is a byte count. The SID buffer is freed right after the second
                        // call because only that call's success is kept.
                        pSid = Marshal.AllocHGlobal(cbSid);
                        done = LookupAccountName(null, user, pSid, ref cbSid, domainName, ref cbDomainName, out use);
                        Marshal.FreeHGlobal(pSid);
                        IsValidAccount = done;
                        return;
                    }
                    else
                    {
                        IsValidAccount = false;
                        return;
                    }
                }
                else
                {
                    IsValidAccount = true;
                }
            }
        }

        public bool IsValidAccount
        {
            get
            {
                return this.isValidAccount;
            }
            set
            {
                this.isValidAccount = value;
            }
        }
    }

}
