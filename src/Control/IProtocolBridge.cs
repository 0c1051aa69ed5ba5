/*
 * Declares a COM-exposed, disposable interface for a bridge object: control port, local control,
 * stop mode and WorkingBin settings, a read-only send/receive status, a way to close a listener,
 * and timer mode settings read and written as one group of four values.
 */
using System;

namespace IxmeZo.Mseries.Control
{
    /// <summary>
    /// With InterfaceIsIUnknown, COM clients call these members by their position in the interface,
    /// so reordering or inserting members breaks existing callers.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("A4821362-FEF2-4f6c-B217-CB470106A2AB"), System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProtocolBridge : IDisposable
    {
        string ControlPort { get; set; }
        bool LocalControl { get; set; }
        bool SendRecvStatus { get; }
        int StopMode { get; set; }
        void CloseListener();

        string WorkingBin { get; set; }

        /// <summary>
        /// The two out strings are marshaled as BSTRs for COM callers; this returns the same four
        /// values that SetTimerMode takes.
        /// </summary>
        void GetTimerMode(out int timerMode,
                                    out bool fixedTimecodeDf,
                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string timerInput1,
                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string timerInput2);
        void SetTimerMode(int timerMode, bool fixedTimecodeDf, string timerInput1, string timerInput2);
    }
}
