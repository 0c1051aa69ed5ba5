/*
 * Wraps a log object, usually a remoting proxy, and forwards every member of IAppServerLog,
 * IAppServerLog2 and IAppServerLog3 to it, turning a SocketException from any forwarded call into
 * a RemotingTimeoutException. The constructor stores the wrapped object, casts it to the two newer
 * interfaces, and starts a 30-second timer that keeps the remote object's lease alive. The
 * IAppServerLog2 and IAppServerLog3 members reach the wrapped object through those casts. Dispose
 * stops the timer, unregisters the proxy from its parent, disposes the wrapped object and clears
 * every reference, once only.
 */
#region CLASS PROXY GENERATOR
using System;
using System.Timers;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.AppServerLog
{
	/// <summary>
	/// With a fixed GUID and ClassInterfaceType.None, COM clients get no generated class interface
	/// and reach the object only through the interfaces it implements.
	/// </summary>
	[GuidAttribute("60133D5D-856E-4b0b-9999-0C0D6CCDA763")]
	[ClassInterface(ClassInterfaceType.None)]
	public class AppServerLogProxy : 
		IAppServerLog,
		IDisposable
		,IAppServerLog2
		,IAppServerLog3
	{
		#region CLASS DATA MEMBERS

		/// <summary>
		/// This is the forwarding target for IAppServerLog members and the object whose real proxy
		/// and lease SetupLeaseTimer looks up.
		/// </summary>
		private IAppServerLog iappServerLog;
		/// <summary>
		/// This is the same object as iappServerLog, or null when it does not implement
		/// IAppServerLog2; every IAppServerLog2 member goes through this field.
		/// </summary>
		private IAppServerLog2 iappServerLog2;
		/// <summary>
		/// This is the same object as iappServerLog, or null when it does not implement
		/// IAppServerLog3.
		/// </summary>
		private IAppServerLog3 iappServerLog3;
		/// <summary>
		/// The timer ticks every 30 seconds, but only when a lease was found; OnTimedEvent then
		/// decides whether to renew.
		/// </summary>
		private System.Timers.Timer leaseTimer;
		private System.Runtime.Remoting.Proxies.RealProxy realProxy;
		private object transparentProxy;
		/// <summary>
		/// This is the lease of the remote object; while it is null, OnTimedEvent does nothing.
		/// </summary>
		private ILease ilease;
		private int systemTimeout;
		/// <summary>
		/// Stops a second Dispose call, or the finalizer after a Dispose, from repeating cleanup.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// The parent is told to drop this proxy on explicit Dispose, then cleared so it is not
		/// told twice.
		/// </summary>
		private IProxyParent proxyParent = null;

		#endregion //CLASS DATA MEMBERS
		#region CLASS CONSTRUCTORS/DESTRUCTORS
			
		/// <summary>
		/// The fields must be set before SetupLeaseTimer, which reads iappServerLog to find the
		/// real proxy and lease.
		/// </summary>
		public AppServerLogProxy(
			int systemTimeout,
			IAppServerLog iappServerLog,
			IProxyParent proxyParent)
		{
			this.systemTimeout = systemTimeout;
			this.iappServerLog = iappServerLog;
			this.proxyParent = proxyParent;
			this.iappServerLog2 = iappServerLog as IAppServerLog2;
			this.iappServerLog3 = iappServerLog as IAppServerLog3;
			SetupLeaseTimer();
		}			

		~AppServerLogProxy()
		{
			// Passing false sets only the disposed flag: other objects may already be finalized,
			// so the parent, timer and wrapped object are left alone.
			Dispose(false);
		}

        #endregion //CLASS CONSTRUCTORS/DESTRUCTORS

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!this.disposed)
            {
                if (disposeManagedResources)
                {
                    if (this.proxyParent != null)
                    {
                        this.proxyParent.RemoveProxyChild(this);
                        this.proxyParent = null;
                    }
                    // Turning the timer off before disposing it stops further lease checks on an
                    // object being torn down.
                    this.leaseTimer.Enabled = false;
                    this.leaseTimer.Dispose();
                    this.leaseTimer = null;
                    this.realProxy = null;
                    this.transparentProxy = null;
                    this.ilease = null;
		            // Any exception from disposing the wrapped object is swallowed, so the fields
		            // below are still cleared and the disposed flag is still set.
		            try
		            {
			            this.iappServerLog.Dispose();
		            } catch {}
                    this.iappServerLog = null;
                    this.iappServerLog2 = null;
                    this.iappServerLog3 = null;
                }
                // The flag is set on both paths, so a finalizer run after Dispose(false) cannot
                // start cleanup again.
                this.disposed = true;
            }
        }

        #endregion //IDisposable Implementation

        #region CLASS METHODS
		
		private void SetupLeaseTimer()
		{
			// An exception anywhere in setup, for example from the cast to MarshalByRefObject, is
			// swallowed, and the timer stays created but disabled; forwarding still works without
			// lease renewal.
			try 
			{
				// Create a timer with a thirty second interval.
				this.leaseTimer = new System.Timers.Timer();
				this.leaseTimer.Interval = 30000; //30 seconds
				// Hook up the Elapsed event for the timer. 
				this.leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
				// The timer stays off unless every step below finds a real proxy, a transparent
				// proxy and a lease.
				this.leaseTimer.Enabled = false;
				// For an object that is not a transparent proxy this gives null, so a local log
				// gets no lease renewal.
				this.realProxy = RemotingServices.GetRealProxy(this.iappServerLog);
				if (this.realProxy != null)
				{
					this.transparentProxy = this.realProxy.GetTransparentProxy();
					if (this.transparentProxy != null)
					{
						// On a transparent proxy, GetLifetimeService returns the lease held by the
						// remote side, which is what Renew must act on.
						this.ilease = (ILease)((MarshalByRefObject)this.transparentProxy).GetLifetimeService();
						if (this.ilease != null)
						{
							this.leaseTimer.Enabled = true;
						}
					}
				}
			}
			catch {}
		}

		/// <summary> 
		/// Renew Lease
		/// </summary>
		private void OnTimedEvent(object source, ElapsedEventArgs e) 
		{
			// The timer raises Elapsed on a thread-pool thread, so any failure here, such as a
			// dropped connection, is swallowed instead of escaping the handler.
			try
			{
				if (ilease != null)
				{
					TimeSpan l_CurrentLeaseTime = ilease.CurrentLeaseTime;
					double l_TotalSeconds = l_CurrentLeaseTime.TotalSeconds ;
					LeaseState l_CurrentState = ilease.CurrentState;
					// Worked example: a lease with 61 seconds left is skipped at one tick, has
					// about 31 left at the next tick 30 seconds later, and is renewed then, so
					// renewal happens before expiry while ticks arrive on time. Leases that are
					// not Active are left alone.
					if ((l_CurrentState == LeaseState.Active) && l_TotalSeconds <= 60) // less than one minute
					{
						// Renew asks for two minutes, more than the 60-second threshold, so the
						// lease is not renewed again at the very next tick.
						ilease.Renew(new TimeSpan(0, 2, 0)); // renew lease for two minutes
					}
				}
			}
			catch {}
		}
            
        
		#region IAppServerLog Methods
        
		public void LogMsgEx(
			int hrErr,
			EntryPtMsgType msgType,
			string file,
			int lineNum,
			int duration,
			string msg)
		{
			try
			{
				// Every forwarding member follows this pattern: only a SocketException is rethrown
				// as RemotingTimeoutException, message kept and original as inner exception; other
				// exceptions pass through unchanged.
				this.iappServerLog.LogMsgEx(
                hrErr, 
                 msgType, 
                 file, 
                 lineNum, 
                 duration, 
                 msg);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
    
        public void LogMsg(
            EntryPtMsgType msgType,
            int duration,
            string msg)
		{
			try
			{
				this.iappServerLog.LogMsg(
                    msgType, 
                    duration, 
                    msg);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
		#endregion IAppServerLog Methods

		#region IAppServerLog Properties

		/// <summary>
		/// IAppServerLog Subsystem Getter
		/// </summary>
		public EntryPtSubsystem Subsystem
		{
			get
			{
				EntryPtSubsystem l_Subsystem = EntryPtSubsystem.eUnknown;
				try
				{
					// Any getter that returns has set this from the wrapped object; the initial
					// eUnknown is never returned, because a failure throws instead.
					l_Subsystem = this.iappServerLog.Subsystem;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
				return l_Subsystem;
			}
			/// <summary>
			/// IAppServerLog Subsystem Setter
			/// </summary>
			set
			{
				try
				{
					this.iappServerLog.Subsystem = value;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
			}
		}   
		#endregion // IAppServerLog Properties	
		
		#region IAppServerLog2 Methods
        	
		/// <summary>
		/// IAppServerLog2 LastError Getter
		/// </summary>
		public Int32 LastError
		{
			get
			{
				Int32 l_LastError = 0;
				try
				{
					// This needs the wrapped object to implement IAppServerLog2; otherwise the
					// field is null.
					l_LastError = this.iappServerLog2.LastError;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
				return l_LastError;
			}
		}   
        
		/// <summary>
		/// IAppServerLog2 LastErrorChainId Getter
		/// </summary>
		public Int32 LastErrorChainId
		{
			get
			{
				Int32 l_LastErrorChainId = 0;
				try
				{
					l_LastErrorChainId = this.iappServerLog2.LastErrorChainId;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
				return l_LastErrorChainId;
			}
		}   
		#endregion IAppServerLog2 Methods
        

		/// <summary>
		/// index and iterCount are passed by ref, so whatever position the wrapped object writes
		/// back reaches the caller, ready for the next call.
		/// </summary>
		public void GetPrevTrap(
            ref Int32 index,
            ref UInt32 iterCount,
            out UInt32 code,
            out EntryPtMsgType msgType,
            out EntryPtSubsystem subsystem,
            out String time,
            out String alias,
            out String message)
		{
			try
			{
				this.iappServerLog2.GetPrevTrap(
                 ref index, 
                 ref iterCount, 
                 out code, 
                 out msgType, 
                 out subsystem, 
                 out time, 
                 out alias, 
                 out message);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   

		public void ClearTraps(
            ref Int32 index,
            ref UInt32 iterCount)
		{
			try
			{
				// The same by-ref position arguments as in trap reading are passed through
				// unchanged.
				this.iappServerLog2.ClearTraps(
                    ref index, 
                    ref iterCount);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   

		public void ClearLog(
            ref Int32 index,
            ref UInt32 iterCount)
		{
			try
			{
				// The by-ref position arguments pass through to the log clear in the same way.
				this.iappServerLog2.ClearLog(
                    ref index, 
                    ref iterCount);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
		

		public void GetLastTrap(
            ref Int32 index,
            ref UInt32 iterCount,
            out UInt32 code,
            out EntryPtMsgType msgType,
            out EntryPtSubsystem subsystem,
            out String time,
            out String alias,
            out String message)
		{
			try
			{
				// This forwards like GetPrevTrap, with all out values filled by the wrapped
				// object.
				this.iappServerLog2.GetLastTrap(
                    ref index, 
                    ref iterCount, 
                    out code, 
                    out msgType, 
                    out subsystem, 
                    out time, 
                    out alias, 
                    out message);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   

		public void GetNextTrap(
            ref Int32 index,
            ref UInt32 iterCount,
            out UInt32 code,
            out EntryPtMsgType msgType,
            out EntryPtSubsystem subsystem,
            out String time,
            out String alias,
            out String message)
		{
			try
			{
				// The by-ref position and out values pass straight through.
				this.iappServerLog2.GetNextTrap(
                 ref index, 
                 ref iterCount, 
                 out code, 
                 out msgType, 
                 out subsystem, 
                 out time, 
                 out alias, 
                 out message);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   

		#region IAppServerLog3 Methods
        
		public void WriteMsg(
            string machine,
            string machineType,
            string subsystem, 
            string appName, 
            EntryPtMsgType type,
            int code,
            DateTime date, 
            string file,
            int line, 
            string msg)
		{
			try
			{
				// This needs the wrapped object to implement IAppServerLog3; the date and all
				// strings are passed unchanged.
				this.iappServerLog3.WriteMsg(
                 machine,
                 machineType,
                 subsystem, 
                 appName, 
                 type,
                 code,
                 date, 
                 file,
                 line, 
                 msg);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
        
		public void WriteSysMsg(
            string machineType,
            object msg)
		{
			try
			{
				// msg is typed as object and forwarded as is; the wrapped log decides what types
				// it accepts.
				this.iappServerLog3.WriteSysMsg(
                    machineType,
                    msg);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
		#endregion IAppServerLog3 Methods

		#region IAppServerLog3 Properties

		/// <summary>
		/// IAppServerLog3 ReadFormat Getter
		/// </summary>
		public System.String ReadFormat
		{
			get
			{
				System.String l_ReadFormat = string.Empty;
				try
				{
					l_ReadFormat = this.iappServerLog3.ReadFormat;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
				return l_ReadFormat;
			}
			/// <summary>
			/// IAppServerLog3 ReadFormat Setter
			/// </summary>
			set
			{
				try
				{
					// The setter goes to the IAppServerLog3 view, so it needs that interface just
					// like the getter.
					this.iappServerLog3.ReadFormat = value;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
			}
		}   
		/// <summary>
		/// IAppServerLog3 MaxMsgCount Getter
		/// </summary>
		public Int32 MaxMsgCount
		{
			get
			{
				Int32 l_MaxMsgCount = 0;
				try
				{
					// This value is read-only here; the proxy has no setter.
					l_MaxMsgCount = this.iappServerLog3.MaxMsgCount;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
				return l_MaxMsgCount;
			}
		}   
		#endregion // IAppServerLog3 Properties	

		public void Clear()
		{
			try
			{
				// Clear, Open, Close and Export all need IAppServerLog3.
				this.iappServerLog3.Clear();
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
                
		public void Open(
            System.String fileName)
		{
			try
			{
				this.iappServerLog3.Open(
                 fileName);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
                
		public void Close()
		{
			try
			{
				this.iappServerLog3.Close();
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   
                
		public System.Object ReadPrevMsg(
            System.Int32 maxCount,
            ref System.Int32 count)
		{
			Object l_Msgs = null;
			try
			{
				// The result is whatever object the wrapped log returns, and count comes back by
				// ref with the value the wrapped object writes.
				l_Msgs = this.iappServerLog3.ReadPrevMsg(
                    maxCount,
                    ref count);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
			return l_Msgs;
		}   
                
		public void Export(
            System.String fileName)
		{
			try
			{
				// fileName is handed to the wrapped log without checks.
				this.iappServerLog3.Export(
                    fileName);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}   

		#region IAppServerLog3 Properties

		/// <summary>
		/// IAppServerLog3 Version Getter
		/// </summary>
		public System.Int32 Version
		{
			get
			{
				System.Int32 l_Version = 0;
				try
				{
					// The value is read from the wrapped IAppServerLog3, not from this proxy.
					l_Version = this.iappServerLog3.Version;
				}
				catch (SocketException e)			
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
				return l_Version;
			}
		}   
		#endregion // IAppServerLog3 Properties	

		public System.Object ReadLastMsg(
            System.Int32 maxCount,
            ref System.Int32 count)
		{
			Object l_Msgs = null;
			try
			{
				// This works the same as ReadPrevMsg: maxCount goes in, and count and the returned
				// object come back from the wrapped log.
				l_Msgs = this.iappServerLog3.ReadLastMsg(
                    maxCount,
                    ref count);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
			return l_Msgs;
		}   
                
		public System.Object ReadNextMsg(
            System.Int32 maxCount,
            ref System.Int32 count)
		{
			Object l_Msgs = null;
			try
			{
				// This forwards like ReadLastMsg, with count passed by ref.
				l_Msgs = this.iappServerLog3.ReadNextMsg(
                    maxCount,
                    ref count);
			}
			catch (SocketException e)			
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
			return l_Msgs;
		}   

        #endregion //CLASS METHODS
    }
}	
#endregion //CLASS PROXY GENERATOR
