/*
 * Extends the transfer queue contract with calls that carry a user name, password and domain, a
 * way to set credentials once for later calls, and a detailed progress query for a token.
 */
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.TransferQueue {
    [System.Runtime.InteropServices.GuidAttribute("63676102-3E6A-4480-8FAF-EF0EEF984F69")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IXfrQueue2 : IXfrQueue {
        void AddXfrItemEx2(string srcUml, string destUml, string type, string username, string password, string domain, out int token);
        void XfrImmediateEx2(string srcUml, string destUml, string username, string password, string domain, out int token);
        /// <summary>
        /// Byte and field counts are unsigned 64-bit, while state, internal result and rates are
        /// int.
        /// </summary>
        void GetProgressInfo(int token, out int nXfrState, out int hrInternal, out UInt64 nTotalBytes, out UInt64 nCurBytes,
            out UInt64 nTotalFields, out UInt64 nCurFields, out int nAveRate, out int nLastRate);
        void SetUserCredentials(string user, string password, string domain, bool encrypted);
    }
}
