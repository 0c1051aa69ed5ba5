using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace IxmeZo.Mseries.AccountValidation
{
    public class AccountValidation
    {
        string user;
        bool isSID;
        bool isValidAccount;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertStringSidToSid([In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid, ref IntPtr sid);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool LookupAccountSid(
         [In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
         IntPtr sid,
         [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder name,
         ref int cbName,
         StringBuilder referencedDomainName,
         ref int cbReferencedDomainName,
         out int use);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool LookupAccountName(
          [In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
          [In, MarshalAs(UnmanagedType.LPTStr)] string accountName,
          IntPtr sid,
          ref int cbSid,
          StringBuilder referencedDomainName,
          ref int cbReferencedDomainName,
          out int use);

        /// <summary>
        /// When isSID is true, user must be a SID string; otherwise it is looked up as an account
        /// name.
        /// </summary>
        public AccountValidation(string user, bool isSID)
        {
            this.user = user;
            this.isSID = isSID;
        }

        /// <summary>
        /// Runs the lookup on a separate thread and waits at most 500 ms; a slow lookup counts as
        /// an invalid account even if it later finishes.
        /// </summary>
        public void CheckAccount()
        {
            Thread th = new Thread(CheckAccountHelper);
            th.Start();   // start the thread then timeout

            // will return true if th is signaled before time out.
            // In this situation take it that the Thred task completed
            // in time to release the thread
            if (!th.Join(500))
            {
                //thread is not released after timeout
                IsValidAccount = false;
            }
        }
        /// <summary>
        /// Runs on the worker thread, where an exception would end the process: a SID that does
        /// not convert leaves the account invalid.
        /// </summary>
        private void CheckAccountHelper()
        {
            IntPtr pSid = IntPtr.Zero;
            int cbSid = 0;
            int cbDomain = 0;
            int snu;
            var domain = new StringBuilder();
            StringBuilder name = new StringBuilder();
            int nameLength = 0;

            if (isSID)
            {
                if (ConvertStringSidToSid(user, ref pSid) == false)
                {
                    // On failure pSid is still zero, so this frees nothing.
                    Marshal.FreeHGlobal(pSid);
                    return;
                }

                // first call of the function only returns the necessary buffer size
                // so there is no sense of checking the return value
                LookupAccountSid(null, pSid, name, ref nameLength, domain, ref cbDomain,
                    out snu);

                // Sizes come from the first call; the second call fails unless both buffers are at
                // least this large.
                domain = new StringBuilder(cbDomain);
                name = new StringBuilder(nameLength);

                // second call actually gets the name
                if (LookupAccountSid(null, pSid, name, ref nameLength, domain, ref cbDomain,
                    out snu))
                {
                    // The result stays false when the second lookup fails, since nothing else sets
                    // it on this path.
                    IsValidAccount = true;
                }
                Marshal.FreeHGlobal(pSid);
            }
            else
            {
                // we have a name, and we search the SID.
                // first call is used to get buffer sizes
                bool retVal = LookupAccountName(null, user, pSid, ref cbSid, domain, ref cbDomain, out snu);
                // A false return here is the normal case on the sizing call, since cbSid starts at
                // zero and no SID buffer is passed.
                if (!retVal)
                {
                    // errorcode 122 means we need a bigger buffer
                    if (Marshal.GetLastWin32Error() == 122)
                    {
                        // reserve the buffer
                        domain = new StringBuilder(cbDomain);
                        pSid = Marshal.AllocHGlobal(cbSid);
                        retVal = LookupAccountName(null, user, pSid, ref cbSid, domain, ref cbDomain, out snu);
                        Marshal.FreeHGlobal(pSid);

                        // and use it do the real call
                        IsValidAccount = retVal;
                    }
                    else
                    {
                        IsValidAccount = false;
                    }
                }
                else
                {
                    IsValidAccount = true;
                }
            }
        }
        public bool IsValidAccount { get { return isValidAccount; } set { isValidAccount = value; } }
    }
}
