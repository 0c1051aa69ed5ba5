using System.Runtime.InteropServices;

namespace Interop.AppServerLog
{
    [TypeIdentifier("89BB84AA-610E-43EF-B4C2-90865121A3E9", "Interop.AppServerLog.EntryPointMsgType")]
    public enum EntryPointMsgType
    {
        eStartupMsg,
        eShutdownMsg,
        eStatusMsg,
        eWarningMsg,
        eErrorMsg,
        eFatalMsg,
        eTraceMsg,
        eDebugMsg,
        eEntryPointMsg,
        eProtocolMsg,
        eProtocolCmdMsg,
        eProtocolReplyMsg,
        eFaultFixedMsg,
        eSeparatorMsg,
        eOwnerMsg,
        ePerfOpMsg,
        ePerfMsg,
    }

}
