/*
 * Declares the COM interop types for the application server log: an interface that can be created
 * with new through its coclass, and the message type codes passed as the first argument of its
 * LogMsg call.
 */
using System.Runtime.InteropServices;
#pragma warning disable 1591


namespace Interop.AppServerLog
{
    
    /// <summary>
    /// CoClass lets this interface type create an AppServerLogClass instance.
    /// </summary>
    [ComImport()]
    [Guid("71610C69-48EE-11D5-A06F-00B0D0A7E450")]
    [CoClass(typeof(AppServerLogClass))]
    public interface AppServerLog : IAppServerLog
    {
    }
    public enum EntryPointMsgType
    {
        eStartupMsg = 0,
        eShutdownMsg = 1,
        eStatusMsg = 2,
        eWarningMsg = 3,
        /// <summary>
        /// The ChanStatus constructor logs with this type when setting up its performance counter
        /// throws.
        /// </summary>
        eErrorMsg = 4,
        eFatalMsg = 5,
        eTraceMsg = 6,
        eDebugMsg = 7,
        eEntryPointMsg = 8,
        eProtocolMsg = 9,
        eProtocolCmdMsg = 10,
        eProtocolReplyMsg = 11,
        eFaultFixedMsg = 12,
        eSeparatorMsg = 13,
        eOwnerMsg = 14,
        ePerfOpMsg = 15,
        ePerfMsg = 16,
    }
    #pragma warning restore 1591

}
