using System;
using System.Runtime.InteropServices;
using IxmeZo.Mseries.Editor;

namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// A client must establish a channel connection before it can invoke this interface.
	/// </summary>
	/// <remarks>
	/// This interface can control one or more network devices. The client must have an open 
	/// channel, which is a session that has a current device selection and a target Mseries 
	/// server, identified as either an IP address or DNS name.
	/// </remarks>
	[Guid("72A56F8E-2124-4037-933B-841797F3B311")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITwoHeadPlayerRecorder: ISimplePlayerRecorder
	{
		/// <summary>
		/// Indicates what to do with preview-cued material when the primary
		/// goes idle due to a file editing operation.
		/// </summary>
		/// <remarks>
		/// Normally the preview continues to play through the natural end of its clip.
		/// However, if the primary is an Ex3Channel with PLAYLAST EndingAction, the
		/// we want the independent preview clip to be halted abruptly when the primary 
		/// completes its abrupt edit such as an EntireClip to PtoV or an Automatic FileNEV.
		/// </remarks>
		string ActivateMode { get;  set; }

		/// <summary>
		/// Preview readiness is tracked separately from IsCued and IsLoaded on the primary, so a
		/// client driving both heads must poll both.
		/// </summary>
		bool IsPreviewCued { get; }
		bool IsPreviewLoaded { get; }

		/// <summary>
		/// The preview state (IDLE, RECORDING, DEVICECHANGE, RECORD_CUED, PLAY_CUED, PLAYING).
		/// </summary>
		string PreviewState { get; }

		/// <summary>
		/// Preview context changes form their own batch, independent of BeginContextChange on the
		/// primary.
		/// </summary>
		void BeginPreviewContextChange();
		void CancelAllScheduledPreviewChanges(String condition);
		void CancelScheduledPreviewChange(String condition, Object value);
		/// <summary>
		/// This ejects only the preview clip.
		/// </summary>
		void EjectPreview();

		/// <summary>
		/// Retreives an ISimpleEditor for the current clip. Not available
		/// if an open device has no loaded clip.
		/// </summary>
		/// <returns>ISimpleEditor instance.</returns>
		ISimpleEditor GetPreviewEditor();
		/// <summary>
		/// Queries the loaded preview clip. A device with no preview clip may have nothing to
		/// report.
		/// </summary>
		Object GetPreviewProperty(string propertyQuery);
		/// <summary>
		/// LoadPreview and NewPreview take the same URI and name forms as Load and New.
		/// </summary>
		void LoadPreview(String uri);
		void NewPreview(String name);
	}
}
