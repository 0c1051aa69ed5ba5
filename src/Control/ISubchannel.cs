using IxmeZo.Mseries.Editor;
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// This interface is used to control a configuration consisting of one or two
	/// monolithic players, any combination of channels, and zero or more multichannels.
	/// </summary>
	/// <remarks>
	/// The design concept of the interface is that is should be simple and convenient to use.
	/// Most clients will simply load a program into a single channel, preview or subchannel.
	/// 
	/// Easy things should be easy, and hard things should be possible. To maintain 
	/// this philosophy, in rare cases the API may provide more than one way to accomplish 
	/// the same thing. Usually there will be a simple, preferred way, and an alternate
	/// means for more esoteric purposes.
	/// 
	/// Error handling is simple. A method with no return value (void) usually just 
	/// raises an exception if there is a problem dispatching the command. A method 
	/// will normally return a result of some sort if it includes an argument that may 
	/// return semantic errors in the request, such as requesting a bad property name, 
	/// or specifying an invalid bin or storage volume.
	/// </remarks>
	[Guid("30A21A3E-7947-4d2f-BD9C-684DA8191643")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISubchannel: IMultiCamPlayer
	{
		/// <summary>
		/// The subchannel and sub-preview members mirror the primary and preview members, each with
		/// its own cued and loaded flags. Poll the flag that matches the head you loaded.
		/// </summary>
		bool IsSubchanCued { get; }
		bool IsSubPreviewCued { get; }
		bool IsSubchanLoaded { get; }
		bool IsSubPreviewLoaded { get; }

		/// <summary>
		/// The subchannel state (IDLE, RECORDING, DEVICECHANGE, RECORD_CUED, PLAY_CUED, PLAYING).
		/// </summary>
		string SubchanState { get; }
		/// <summary>
		/// This state string uses the same values as State and SubchanState.
		/// </summary>
		string SubPreviewState { get; }

		/// <summary>
		/// Each head has its own Begin, Cancel and Eject calls. A context change begun for one head
		/// does not batch changes for another.
		/// </summary>
		void BeginSubContextChange();
		void BeginSubPreviewContextChange();
		void CancelAllScheduledSubChanges(String condition);
		void CancelAllScheduledSubPreviewChanges(String condition);
		void CancelScheduledSubChange(String condition, Object value);
		void CancelScheduledSubPreviewChange(String condition, Object value);
		/// <summary>
		/// EjectSubchan and EjectSubPreview eject only their own head; the primary Eject is
		/// separate.
		/// </summary>
		void EjectSubchan();
		void EjectSubPreview();

		/// <summary>
		/// Retreives an ISimpleEditor for the current clip. Not available
		/// if an open device has no loaded clip.
		/// </summary>
		/// <returns>ISimpleEditor instance.</returns>
		ISimpleEditor GetSubEditor();
		/// <summary>
		/// Like GetSubEditor, this needs a clip loaded on the sub-preview.
		/// </summary>
		ISimpleEditor GetSubPreviewEditor();
		Object GetSubProperty(string propertyQuery);
		Object GetSubPreviewProperty(string propertyQuery);
		/// <summary>
		/// The URI forms are those accepted by Load on the primary.
		/// </summary>
		void LoadSubchan(String uri);
		void LoadSubPreview(String uri);
		void NewSubchan(String name);
		void NewSubPreview(String name);
	}
}
