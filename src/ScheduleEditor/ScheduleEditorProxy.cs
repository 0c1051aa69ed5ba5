/*
 * Wraps another IScheduleEditor, possibly a .NET Remoting proxy, behind the same interface, and
 * forwards every call to it with the same arguments. Each forwarding method traces its arguments
 * and result when trace logging is on. It turns a SocketException from the wrapped editor into a
 * RemotingTimeoutException that carries the original as inner exception, and lets all other
 * exceptions pass through. The constructor starts a 30-second timer that keeps the remote object's
 * lifetime lease from running out, when the wrapped editor exposes one. Dispose, or Detach, stops
 * that timer, unregisters from the owning IProxyParent and disposes the wrapped editor, after
 * which no editor is held.
 */
using System;
using System.Threading;
using System.Timers;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Lifetime;

using IxmeZo.Utility.ServerUtil;

using NLog;

namespace IxmeZo.Mseries.ScheduleEditor
{
	[System.Runtime.InteropServices.Guid("746068E4-99C7-4e1f-ABB8-388C80D7DD3C")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ScheduleEditorProxy : IScheduleEditor
	{
        /// <summary>
        /// Shared by all instances. Every method checks IsTraceEnabled first, so argument strings
        /// are only built when tracing is on.
        /// </summary>
        static private Logger traceLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Codes in COM HRESULT form: the high bit marks failure and 0x8004 is the
        /// interface-specific facility. The type is uint because values such as 0x80040023 exceed
        /// int.MaxValue.
        /// </summary>
        public enum SchedulerErrors : uint
		{
			EVTSRV_MUTEX_FAILED					= 0x80040005,               // The service was unable to aquire a mutex specific to this channel. (Or something can't be accessed.)
			EVTSRV_EVENT_BUSY					= 0x8004000D,		        // Event is currently being edited (set, removed, moved, taken)
			EVTSRV_BAD_PARENT					= 0x80040019,		        // Attempted to put an event on top of another event
			EVTSRV_BAD_STARTTIME				= 0x8004001A,		        // start time not valid
			EVTSRV_BAD_DURATION					= 0x8004001B,		        // duration not valid
			EVTSRV_BAD_TRIGGER					= 0x8004001D,		        // Trigger contains illegal value
			EVTSRV_BAD_ACTION					= 0x8004001E,		        // Action contains illegal value
			EVTSRV_EMPTY						= 0x8004001F,		        // Attempted to decrement object count below zero
			EVTSRV_NO_MORE_EVENTS				= 0x80040021,		        // GetProperty returns this code when it reaches the end of the channel
			EVTSRV_EVENT_NOT_FOUND				= 0x80040023,		        // Invalid event id for this channel
			EVTSRV_LIST_FULL					= 0x8004002A,		        // Event list is full
			EVTSRV_EVENT_IN_MIN_CUE            	= 0x80040030,               // cannot remove or move events in the first 10 frames
			EVTSRV_CHANNEL_ALREADY_OPEN         = 0x80040031,               // channel already open
            EVTSRV_CHANNEL_NOT_OPEN				= 0x80040033,		        // attempted to operate on a closed channel
			EVTSRV_SCHEDULE_FAILED				= 0x80040034,		        // invalid event
			EVTSRV_CHANNEL_NOT_LICENSED         = 0x80040078,		        // channel not licensed
            EVTSRV_GPIO_LIMIT_REACHED           = 0x80040079,               // Device does not support additional GPIO events
            EVTSRV_GPIO_INVALID_INPUT           = 0x8004007A,               // GPIO doesn't match one of the slot feed's inputs
		};

        /// <summary>
        /// Bitmask: each named error is one bit, so several can be reported at once. For example,
        /// source missing plus no timecode is 0x0001 | 0x0040 = 0x0041. All = -1 has all 32 bits
        /// set, so it matches every flag, named or not.
        /// </summary>
        [Flags]
        public enum EventErrors : int
        {
            None = 0x00,
            All = -1,
            EVTSRV_MASK_MMOVIE_DOESNOT_EXIST    = 0x0001,                   // M-Movie (Source) to play does not exist
            EVTSRV_MASK_MMOVIE_DURATION         = 0x0002,                   // M-Movie (Source) duration not set (track length)
            EVTSRV_MASK_AMOVIE_DOESNOT_EXIST    = 0x0004,                   // AV (Destination) does not exist
            EVTSRV_MASK_AMOVIE_DURATION         = 0x0008,                   // AV (Destination) duration not set (track length)
            EVTSRV_MASK_INVALID_RESOURCE        = 0x0010,                   // Specified Resource invalid
            EVTSRV_MASK_RESOURCE_CONFLICT       = 0x0020,                   // Specified Resource not enough disk space
            EVTSRV_MASK_MOVIE_TIMECODE_NOT_FOUND = 0x0040,                  // M-Movie (Source) file occurs with no timecode
            EVTSRV_MASK_AMOVIE_TIMECODE_NOT_FOUND = 0x0080,                 // AV (Destination) has no timecode track
            EVTSRV_MASK_INCORRECT_MMOVIE_FORMAT = 0x0100,                   // When recording MMOVIE (Source) has incorrect A/V properties (may need to transcode)
            EVTSRV_MASK_INCORRECT_AMOVIE_FORMAT = 0x0200,                   // When playing AMOVIE (Destination) has incorrect A/V properties (may need to transcode)
            EVTSRV_MASK_INVALID_SECONDARY_EVENT = 0x0400                    // Secondary Event is invalid
        }

        /// <summary>
        /// Same bitmask scheme as EventErrors, with a single named bit.
        /// </summary>
        [Flags]
        public enum SecondaryEventErrors : int
        {
            None = 0x00,
            All = -1,
            EVTSRV_MASK_INVALID_GPIO_NAME = 0x0001                          // GPIO name does not exist. May need to reboot device after updating GPIO in Numerics.
        }
        /// <summary>
        /// Target of every forwarding method; Dispose(true) sets it to null, so calls made after
        /// Dispose or Detach have no editor to reach.
        /// </summary>
        private IScheduleEditor ischeduleEditor = null;
		private System.Timers.Timer leaseTimer = null;
		private RealProxy realProxy = null;
		private object transparentProxy = null;
		/// <summary>
		/// Non-null only when SetupLeaseTimer walks the whole chain from the wrapped editor to its
		/// lease; OnTimedEvent renews through it.
		/// </summary>
		private ILease ilease = null;
		int systemTimeout;
		/// <summary>
		/// Guards Dispose(bool) so its cleanup runs at most once.
		/// </summary>
		bool disposed = false;
        /// <summary>
        /// Notified through RemoveProxyChild when this wrapper is disposed, then cleared.
        /// </summary>
        private IProxyParent proxyParent = null;

        /// <summary>
        /// The editor must be stored before SetupLeaseTimer runs, because that method looks up the
        /// editor's remoting proxy.
        /// </summary>
        public ScheduleEditorProxy(int systemTimeout, IScheduleEditor ischeduleEditor, IProxyParent proxyParent)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout,ischeduleEditor));
			}

			this.systemTimeout = systemTimeout;
			this.ischeduleEditor = ischeduleEditor;
            this.proxyParent = proxyParent;

			SetupLeaseTimer();
		}

		/// <summary>
		/// Runs only if Dispose() was never called. Dispose(false) skips the managed cleanup, since
		/// the referenced objects may already have been finalized.
		/// </summary>
		~ScheduleEditorProxy()
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("");
			}

			Dispose( false );
		}

		public void Dispose()
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("");
			}

			Dispose( true );
			// An explicit dispose has already done the cleanup, so the finalizer is turned off.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Managed cleanup runs only when called from Dispose(); the finalizer path just sets
		/// disposed. A second call does nothing either way.
		/// </summary>
		protected void Dispose( bool disposeManagedResources )
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(disposeManagedResources));
			}

            if (!disposed)
            {
                if (disposeManagedResources)
                {
                    // Unregisters from the parent first, and clears the reference so the parent is
                    // not called again.
                    if (proxyParent != null)
                    {
                        proxyParent.RemoveProxyChild(this);
                        proxyParent = null;
                    }

                    // release the real lease manager
                    leaseTimer.Enabled = false;
                    leaseTimer.Dispose();
                    leaseTimer = null;
                    realProxy = null;
                    transparentProxy = null;
                    ilease = null;
                    // Exceptions from disposing the wrapped editor are swallowed so that the
                    // reference is still cleared and disposed is still set.
                    try
                    {
                        ischeduleEditor.Dispose();
                    }
                    catch { }
                    ischeduleEditor = null;
                }
                disposed = true;
            }
		}

		/// <summary>
		/// Creates the timer disabled, then goes from the wrapped editor to its RealProxy,
		/// transparent proxy and ILease. It enables the timer only if every step is non-null. Any
		/// exception, such as an InvalidCastException if the transparent proxy is not a
		/// MarshalByRefObject, is swallowed and leaves the timer off. The timer is created before
		/// any of these steps, so Dispose still finds it.
		/// </summary>
		private void SetupLeaseTimer()
		{
			try
			{
				leaseTimer = new System.Timers.Timer();				

				// Milliseconds. AutoReset defaults to true, so the timer repeats every 30 s while
				// enabled.
				leaseTimer.Interval = 30000;		// 30 second

				leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);

				leaseTimer.Enabled = false;			// initially off

				realProxy = RemotingServices.GetRealProxy(ischeduleEditor);

				if ( realProxy != null )
				{
					transparentProxy = realProxy.GetTransparentProxy();

					if ( transparentProxy != null )
					{
						ilease = (ILease)(((MarshalByRefObject)transparentProxy).GetLifetimeService()); 
						
						if ( ilease != null )
						{
							leaseTimer.Enabled = true;
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Renews only an Active lease that has 60 s or less left, setting it to two minutes.
		/// Because ticks are 30 s apart, a lease at 75 s is skipped, then seen at about 45 s and
		/// renewed. Any failure, such as the remote end being gone, is swallowed so the timer
		/// thread keeps running.
		/// </summary>
		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			try
			{
				if ( ilease != null )
				{
					TimeSpan currentLeaseTime = ilease.CurrentLeaseTime;

					double totalSeconds = currentLeaseTime.TotalSeconds;

					LeaseState currentState = ilease.CurrentState;

					if ( currentState == LeaseState.Active )
					{
						if ( totalSeconds <= 60 )
						{
							ilease.Renew(TimeSpan.FromMinutes(2));
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Pattern shared by all forwarding methods: trace the arguments, call the wrapped editor,
		/// map SocketException to RemotingTimeoutException, then trace and return the result.
		/// </summary>
		public string GetListXml() 
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("");
			}

			// The string.Empty default is never returned: either the call's result overwrites it
			// or an exception leaves the method.
			string result = string.Empty;

			try
			{
				result = ischeduleEditor.GetListXml();
			}
			catch (System.Net.Sockets.SocketException e)
			{
				// Only SocketException is converted, keeping the original as inner exception;
				// remoting and server errors propagate unchanged.
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
			}

			return result;			
		}

		public string CreateEventFromXml( string xml, string afterEventId )
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(xml, afterEventId));
			}

			string result = string.Empty;

			try
			{
				result = ischeduleEditor.CreateEventFromXml(xml, afterEventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
			}

			return result;
		}

		/// <summary>
		/// Detaches the wrapped editor and then disposes this wrapper. If the inner Detach throws,
		/// Dispose is not reached and the wrapper stays registered with its parent.
		/// </summary>
		public void Detach()
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("");
			}

			try
			{
				ischeduleEditor.Detach();
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
			Dispose();
		}

		public string GetEventXml(string eventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(eventId);
			}

			string result = string.Empty;

			try
			{
				result = ischeduleEditor.GetEventXml(eventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + result);
			}

			return result;
		}

		/// <summary>
		/// count is traced before and after the call, so the log shows both the caller's value and
		/// the one the wrapped editor passed back through the ref.
		/// </summary>
		public string GetXmlChanges(int maxCount, ref int count)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(maxCount,count));
			}

			string result = string.Empty;

			try
			{
				result = ischeduleEditor.GetXmlChanges(maxCount, ref count);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(count,result));
			}

			return result;
		}

		public void ClearAllEvents()
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("");
			}

			try
			{
				ischeduleEditor.ClearAllEvents();
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		/// <summary>
		/// Object-typed timing arguments are forwarded as received; the method returns the wrapped
		/// editor's string as is.
		/// </summary>
		public string InsertPlayEvent(string uri, int layer, object eventTrigger, object startDate, object startTimecode, object markIn, bool absoluteMarkIn, object tcDuration, string afterEventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(uri,layer,eventTrigger,startDate,startTimecode,markIn,absoluteMarkIn,tcDuration,afterEventId));
			}

			string result = string.Empty;

			try
			{
				result = ischeduleEditor.InsertPlayEvent(uri, layer, eventTrigger, startDate, startTimecode, markIn, absoluteMarkIn, tcDuration, afterEventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + result);
			}

			return result;
		}

        public void SetAlternateEvent(string eventId, string altUri, object altMarkIn, bool isMarkInAbsolute)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(eventId, altUri, altMarkIn, isMarkInAbsolute));
            }

            try
            {
                ischeduleEditor.SetAlternateEvent(eventId, altUri, altMarkIn, isMarkInAbsolute);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }

		public string InsertRecordEvent(string uri, object eventTrigger, object date, object timecode, object tcDuration)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(uri,eventTrigger, date,timecode,tcDuration));
			}

			string result = string.Empty;

			try
			{
				result = ischeduleEditor.InsertRecordEvent(uri, eventTrigger, date, timecode, tcDuration);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + result);
			}

			return result;
		}

		public string InsertTransferEvent(string sourceUri, string destUri, object eventTrigger, object date, object timecode, string afterEventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(sourceUri,destUri,eventTrigger,date,timecode,afterEventId));
			}

			string result = string.Empty;

			try
			{
				result = ischeduleEditor.InsertTransferEvent(sourceUri, destUri, eventTrigger, date, timecode, afterEventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + result);
			}

			return result;
		}

		public string InsertDeleteEvent(string uri, object eventTrigger, object date, object timecode, string afterEventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				// The trace lists afterEventId second, unlike the parameter order, which matters
				// when reading logs.
				traceLogger.Trace(ServerUtil.GetParametersString(uri, afterEventId, eventTrigger, date, timecode));
			}

			string result = string.Empty;

			try
			{
				result = ischeduleEditor.InsertDeleteEvent(uri, eventTrigger, date, timecode, afterEventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + result);
			}

			return result;
		}

		public void RemoveEvent(string eventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(eventId);
			}

			try
			{
				ischeduleEditor.RemoveEvent(eventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		public void MoveEvent(string eventId, int destLayer, string afterEventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(eventId,destLayer,afterEventId));
			}

			try
			{
				ischeduleEditor.MoveEvent(eventId, destLayer, afterEventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		/// <summary>
		/// Returns whatever object the wrapped editor gives back, null included; the null default
		/// is never returned on its own.
		/// </summary>
		public object GetEventProperty(string eventId, string propertyQuery)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(eventId,propertyQuery));
			}

			object result = null;

			try
			{
				result = ischeduleEditor.GetEventProperty(eventId, propertyQuery);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}

			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
			}

			return result;
		}

		public void SetEventProperty(string eventId, string propertySpec, object property)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(eventId,propertySpec,property));
			}

			try
			{
				ischeduleEditor.SetEventProperty(eventId, propertySpec, property);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		public void UpdateEventFromXml(string eventId, string xml, string afterEventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(eventId,xml,afterEventId));
			}

			try
			{
				ischeduleEditor.UpdateEventFromXml(eventId, xml, afterEventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		/// <summary>
		/// Forwards the date and timecode untouched; any interpretation is left to the wrapped
		/// editor.
		/// </summary>
		public void Take(string eventId, object date, object timecode)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(eventId, date, timecode));
			}

			try
			{
				ischeduleEditor.Take(eventId, date, timecode);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		public void Stop(string eventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(eventId);
			}

			try
			{
				ischeduleEditor.Stop(eventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		public void SetEventStartTimecode(string eventId, bool absolute, object date, object timecode)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace(ServerUtil.GetParametersString(eventId, absolute, date, timecode));
			}

			try
			{
				ischeduleEditor.SetEventStartTimecode(eventId, absolute, date, timecode);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

		/// <summary>
		/// The trace records an empty string rather than eventId, so Cue entries in the log do not
		/// show which event was cued.
		/// </summary>
		public void Cue(string eventId)
		{
			if ( traceLogger.IsTraceEnabled )
			{
				traceLogger.Trace("");
			}

			try
			{
				ischeduleEditor.Cue(eventId);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new RemotingTimeoutException(e.Message,e);
			}
		}

        /// <summary>
        /// Like Cue, the trace omits the argument, so the bEtoE value is not logged.
        /// </summary>
        public void Switch(bool bEtoE)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                ischeduleEditor.Switch(bEtoE);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Unlike the other insert methods it takes no trigger or afterEventId, only a start date,
        /// a timecode and bEtoE; it returns the wrapped editor's string.
        /// </summary>
        public string InsertSwitchEvent(object startDate, object startTimecode, bool bEtoE)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(startDate, startTimecode, bEtoE));
            }

            string result = string.Empty;

            try
            {
                result = ischeduleEditor.InsertSwitchEvent(startDate, startTimecode, bEtoE);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }
    
	}
}
