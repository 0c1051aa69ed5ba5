/*
 * Declares the capture contract as a COM interface with a fixed IID, which DVCaptureProxy
 * implements by forwarding; it extends IDisposable so owners can release the implementation.
 * Results come back through out parameters or a return object, and int parameters carry values
 * such as window handles.
 */
using IxmeZo.Utility.ServerUtil;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;



namespace IxmeZo.Mseries.DVCapture
{
    /// <summary>
    /// InterfaceIsIUnknown exposes the members as early-bound vtable calls only, so the declaration
    /// order here fixes the vtable slots COM clients rely on.
    /// </summary>
    [Guid("F6D0BDBA-E8D5-4b28-9B7E-7237FEA030B0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDVCapture : IDisposable
    {
        void Export(string uml);
        void FastForward(int withPreview);
        void GetDeviceMode(out int mode);
        void GetFrameRate(out int frameRate);
        object GetPreviewWindowHandle();
        void GetSeekResult(out int isSeeking, out int seekHR);
        /// <summary>
        /// MarshalAs BStr makes the out string a COM BSTR, which the caller receives and must free.
        /// </summary>
        void GetTimecode(
            [MarshalAs(UnmanagedType.BStr)] out string timecode);
        void GetXfrResult(out int xfrHR);
        void Import(string uml, string sysVideoFmt);
        void Initialize(int bimport);
        void IsDeviceConnected(out int connected);
        void Pause(int freezeOnly);
        void Rewind(int withPreview);
        void Run();
        void SeekTimecode(object timecode); // Variant
        void SetPreviewWindowMessageDrain(int hwndMessageWindow);
        void SetPreviewWindowOwner(int hwndOwner);
        void SetPreviewWindowPos(int left, int top, int width, int height,
            int visible);
        void SetPreviewWindowStyle(int wsStyle);
        void SetPreviewWindowStyleEx(int wsStyle);
        void ShuttleForward(int speed);
        void ShuttleReverse(int speed);
        void SingleFrameMove(int forward);
        void Stop();

        void SetHostFormat(int format);
        void FixedLengthImport(string uml, string sysVideoFmt, object duration);	// duration is VARIANT
        void GetDroppedFrames(out int dropped);
        void ProvidesPreview();
        void GetDeviceFormat(out int format);
        void SetParentWindow(int hwndParent);
        void InitializeEx(int bimport, int preview);
        void GetRemaining(
            [MarshalAs(UnmanagedType.BStr)] out string timecode);

        void GetProgress(out int progress);
        void SetPreviewWindowForeground();
    }
}
