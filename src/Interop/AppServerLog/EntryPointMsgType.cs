/*
 * Lists the message kinds passed to the application server log; ConfigMgr logs eErrorMsg when
 * performance counter setup fails.
 */
using System.Runtime.InteropServices;

namespace Interop.AppServerLog
{
	[TypeIdentifier("89BB84AA-610E-43EF-B4C2-90865121A3E9", "Interop.AppServerLog.EntryPointMsgType")]
	public enum EntryPointMsgType
	{
		/// <summary>
		/// Values run implicitly from zero in declaration order, so reordering members changes the
		/// numbers the log receives.
		/// </summary>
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
