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
	[Guid("F6EC32DA-A847-42b0-A2A4-BA3611E84DD7")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISimplePlayerRecorder: ISimpleController
	{
		// CALL SEQUENCE
		//    Note that common option properties to Cue(), Load(), New() and PlayLive()
		// will be applied to the new program or to the live clip. Note that each call 
		// will be ignored unless the player state is currently idle.
		//
		//  1) Any program previously loaded must be ejected using EJECT.
		//  2) The client uses New() or Load() to dispatch commands to load 
		//     a new program, or to create a new program. Currently, one blind eject is 
		//     performed with each Load or New command.
		//  3) The client waits for the IsLoaded feature to indicate that the command 
		//     has been processed.
		//  4) The client can then initiate playback by issuing a RECORD or PLAY command,
		//     or cue to a particular timecode.
		//  5) The client can wait for IsCued or IsLoaded to change to false before proceeding.
		//
		//   To create a new program at, say 24fps, use the following api calls:
		//
		//   BeginContextChange();
		//   ScheduleContextChange("BinName", "Clips");
		//   ScheduleContextChange("FrameRate.FrameSystem", FPS.Rate.fps_24);
		//   CommitContextChange("newprogram");
		//
		//    Although each call has no effect until the necessary command (such as New() )
		// is issued, it is permitted to issue several consecutive calls to different
		// contexts (options or other operating modes). Each call is viewed as independent, 
		// and only the last call for each context to be issued has effect. 
		//
		//     Here are some examples of transactional option changes that might be performed
		// by a client application.
		//   a) When a user states the intent to record live, a transaction that changes 
		//        recording mode (continuous lap or ring buffer or record duration) before 
		//        issuing Prepare() has no effect as long as the option is put in force before 
		//        any other command.
		//   b) When a user makes selection(s) to set a new current directory, another 
		//        transaction can set the destination bin and/or volume.
		//   c) When a user makes selection(s) to set media/framing options, another
		//       transaction can set framerate, bits per pixel, SAEQ, etc.
		//
		/// <summary>
		/// Begins a set of context changes that take effect together on the next
		/// <see cref="ISimplePlayerRecorder.CommitContextChange" />.
		/// </summary>
		/// <remarks>
		/// Performing a CANCEL is mostly a convenience for developers to ensure that
		/// no context changes have been scheduled. When a channel is closed the cancel is 
		/// completely ignored. When a channel is already open several cancels can be performed
		/// followed by a commit with no effect in the current state. This is useful to provide
		/// closure when exiting C#'s control of a using block that is exited unexpectedly.
		/// </remarks>
		void BeginContextChange();

		/// <summary>
		/// Cancels the effect of one or more previous scheduled context changes.
		/// </summary>
		/// <param name="condition"></param>
		void CancelAllScheduledChanges(String condition);

		/// <summary>
		/// Cancels a previously scheduled context change as identified by value.
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="value"></param>
		void CancelScheduledChange(String condition, Object value);

		/// <summary>
		/// Nominally ignored, except when loading a program from the current bin.
		/// </summary>
		void ClearEndLimit();

		/// <summary>
		/// Nominally ignored, except when loading a program from the current bin.
		/// </summary>
		void ClearStartLimit();

		/// <summary>
		/// Causes all context changes since the last preceding BeginContextChange call
		/// to track a trigger or become effective immediately.
		/// </summary>
		/// <param name="contextTrigger"></param>
		/// <remarks>
		/// This feature supports deferred context changes, such as if a user makes 
		/// modifications to one or more pre-roll, media card or disk management 
		/// options while recording. 
		/// </remarks>
		void CommitContextChange(String contextTrigger);

		// DEVELOPMENT NOTE
		// 2/9/2007 SMPTE is allowed for EEP video formats. The backplane will limit
		// Cues to valid offsets, preventing field cues. However this workflow can get
		// a content developer into trouble giving out frame offsets in a field of EEP video.
		// These split offset cues can never be achieved, or at least will probably
		// result in an error or just be trimmed to the nearest valid CUE location.
		//
		/// <summary>
		/// Cues to the timecode or frame/field offset specified.
		/// </summary>
		/// <param name="timecode"></param>
		void Cue(Object timecode);

		/// <summary>
		/// Cues to the ending point of the current playback clip.
		/// </summary>
		void CueEnd();

		/// <summary>
		/// Cues to the timecode or frame/field offset specified.
		/// </summary>
		/// <param name="tcOffset"></param>
		void CueForward(Object tcOffset);

		/// <summary>
		/// Cues to the timecode or frame/field offset specified.
		/// </summary>
		/// <param name="timecode"></param>
		void CueRecord(Object timecode);

		/// <summary>
		/// Cue to a timecode or frame/field that is backward from the current location.
		/// </summary>
		/// <param name="tcOffset"></param>
		void CueReverse(Object tcOffset);

		/// <summary>
		/// Cues to the starting point of the current playback clip.
		/// </summary>
		void CueStart();

		/// <summary>
		/// Ejects the current clip.
		/// </summary>
		/// <remarks>
		/// Has a lower priority than LOAD, NEW and PlayLive commands. 
		/// If a single program is loaded on an multichannel, all the 
		/// channels will be ejected.
		/// </remarks>
		void Eject();

		/// <summary>
		/// Obsolete. Fast forward is implemented by Media backplane as single-frame cues.
		/// </summary>
		void FastForward();

		/// <summary>
		/// Retreives an ISimpleEditor for the current clip. Not available
		/// if an open device has no loaded clip.
		/// </summary>
		/// <returns>ISimpleEditor instance.</returns>
		ISimpleEditor GetEditor();

		/// <summary>
		/// This reads a property of the current clip or player; compare GetChannelProperty, which
		/// queries the device.
		/// </summary>
		Object GetProperty(String propertyQuery);

		/// <summary>
		/// Loads the specified program into the channel 
		/// </summary>
		/// <param name="uri"></param>
		/// <remarks>
		/// Program location is a URI that accepts either a path or mms:// protocol. 
		/// The simple form specifies URIs such as:
		///    "d:/volume1/media/bin/program.gxf"
		/// Alternatively, the same program can be loaded using mms server notation:
		///    "mms://127.0.0.1:5990/volume1/media/bin/program.gxf"
		/// Stated without any server or device name in the URI, the mms:// URI is
		/// loaded to the currently active player.
		/// <br />
		/// On a system that has more than one device, the user must open a channel to
		/// their desired device. This can be achieved either by querying GetServerChannels() 
		/// to retrieve each supported server's channel list, or by directly 
		/// using an explicit mms:// URI with explicit server and playback device names
		/// as in:
		///     "mms://&lt;serverName&gt;/&lt;playbackDeviceName&gt;/&lt;volumeName&gt;/&lt;pathToProgram&gt;/&lt;programName&gt;"
		/// </remarks>
		void Load(String uri);

		/// <summary>
		/// Creates a new program with the specified name. 
		/// </summary>
		/// <param name="name"></param>
		/// <remarks>
		/// Sets player device selection to the new device.
		/// </remarks>
		void New(String name);

		/// <summary>
		/// Advances by one frame (EEPR) or field (normal) if in EEP mode.
		/// </summary>
		void NextFrame();

		/// <summary>
		/// Loads most recent clip or continue where last paused.
		/// </summary>
		void Play();

		/// <summary>
		/// Obloslete. Moves backwards by one frame (EEPR).
		/// </summary>
		void PrevFrame();

		/// <summary>
		/// Records from program out to disk.
		/// </summary>
		void Record();

		/// <summary>
		/// Obsolete. Converted to single field Cue() commands.
		/// </summary>
		void Rewind();

		/// <summary>
		/// Prescribes the specified value for the specified context to occur at the
		/// specified condition. 
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="value"></param>
		/// <remarks>
		/// <br />
		/// "EndOfRecord.EndingAction","{Pause|Eject|Save|Abort|Discard|PlayLast}"
		/// "EndOfRecord.LeaveClipStartAtMarkIn","{true/false}"
		/// 
		/// "PlayPosition.Position","{int fieldCount}"
		/// "RecordPosition.Overwrite","{true/false}"
		/// "RecordPosition.Coalesce","{true/false}"
		/// "RecordPosition.FieldCount","{true/false}"
		/// "RecordPosition.Position","{int fieldCount}"
		/// "RecordPosition.TimecodeOffset","{TCOffset tc}"
		/// </remarks>
		void ScheduleContextChange(String condition, Object value);

		/// <summary>
		/// Modifies duration mode (timed live record or ring buffer) for clip limited by  
		/// current bin space (lap). Requires player to have been opened on any supported I/O device. 
		/// </summary>
		/// <param name="contRec"></param>
		/// <param name="length"></param>
		void SetContinuousRecord(bool contRec, Object length);

		/// <summary>
		/// sets the position that stops playback 
		/// </summary>
		/// <param name="maxPos"></param>
		/// <remarks>
		/// Used to bound clips created when loading from a bin.
		/// </remarks>
		void SetEndLimit(Object maxPos);

		/// <summary>
		/// Set the recording duration in fields. Note that deferral options
		/// for this operation do not currently exist.
		/// </summary>
		/// <param name="length"></param>
		void SetRecordLength(Object length);

		/// <summary>
		/// Sets the position that starts playback,
		/// </summary>
		/// <param name="minPos"></param>
		/// <remarks>
		/// used to trim aggregate clips created while loading from a bin.
		/// </remarks>
		void SetStartLimit(Object minPos);

		/// <summary>
		///  Initiate a constant velocity in response to a continuous role of a jog/shuttle devicee.
		/// Zero stops play, &lt; 0 plays backward, and &gt; 0 plays forward. Note that shuttling will 
		/// stop after 10 cues if no new shuttle rate has been received from the client.
		/// </summary>
		/// <param name="shuttleRate"></param>
		void ShuttlePlay(float shuttleRate);

		/// <summary>
		/// Stop any recording or shuttle in progress, or update any cues to be held up until
		/// after the first PTS value encountered moving forward.
		/// </summary>
		void Stop();

		/// <summary>
		/// EndMode and IdleMode are strings, not enumerations. Values are interpreted by the
		/// device, so a misspelt mode is not caught at compile time.
		/// </summary>
		string EndMode { get; set; }
		/// <summary>
		/// IdleMode is the state idle assumes after ConfigIO() or an abort. See the remarks on
		/// State for RecordPositioned and PlayPositioned.
		/// </summary>
		string IdleMode { get; set; }
		/// <summary>
		/// Poll IsCued or IsLoaded after Load, New or a cue, because those commands are dispatched
		/// asynchronously and only take effect when the player is idle.
		/// </summary>
		bool IsCued { get; }
		/// <summary>
		/// Step 3 of the call sequence waits for this to become true before PLAY or RECORD is
		/// issued.
		/// </summary>
		bool IsLoaded { get; }
		/// <summary>
		/// This is read-only and is reported by the device.
		/// </summary>
		bool IsUnderConstruction { get; }
		/// <summary>
		/// LoopPlayMode and PlaybackEtoE are plain settable flags. Unlike context changes, they are
		/// not batched through BeginContextChange and CommitContextChange.
		/// </summary>
		bool LoopPlayMode { get; set; }
		bool PlaybackEtoE { get; set; }

		/// <summary>
		/// The current playback state (IDLE, RECORDING, DEVICECHANGE, RECORD_CUED, PLAY_CUED, PLAYING).
		/// </summary>
		/// <remarks>
		/// NOTE that IdleMode is the destination state idle will assume when ConfigIO() or an
		/// abort is performed. If this state == RecordPositioned, a clip is loaded and waiting
		/// for a record command. If it is PlayPositioned, the clip is loaded waiting for a play
		/// to cue to pts=IOConfig.StartCue.
		/// </remarks>
		string State { get; }

		/// <summary>
		/// When true, record immediately initiates playback.
		/// </summary>
		bool SuspendContinuousRecord { set; }
	}
}
