/*
 * Wraps one COM log object in a remotable, disposable class and forwards each logging,
 * trap-browsing and log-reading call to it through three interface views of that same instance.
 * The constructor gives the COM object its owner details, sets up a remoting lease with a sponsor,
 * and counts live instances in a shared performance counter when its category exists. Dispose
 * releases the COM references and decrements that counter. Most members only convert enum types
 * between the managed and interop definitions and pass results back unchanged.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Diagnostics;
using Interop.AppServerLog;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.AppServerLog
{
	public class AppServerLog : System.MarshalByRefObject, System.IDisposable, IAppServerLog, IAppServerLog2, IAppServerLog3
	{
		#region Data Members
		/// <summary>
		/// Created once and cached, so repeated lifetime calls return the same lease and register
		/// only one sponsor.
		/// </summary>
		private  ILease ilease = null;

		/// <summary>
		/// The four COM fields below all point at the single instance made in the constructor,
		/// viewed through different interfaces.
		/// </summary>
		private Interop.AppServerLog.AppServerLog appServerLog = null;
		private Interop.AppServerLog.IAppServerLog iappServerLog = null;
		private Interop.AppServerLog.IAppServerLog2 iappServerLog2 = null;
		private Interop.AppServerLog.IAppServerLog3 iappServerLog3 = null;

		/// <summary>
		/// Have the object instances been disposed?
		/// </summary>
		private bool disposed = false;

		private string clientHostName;

		/// <summary>
		/// Static, so every instance in the process shares one counter; the first constructor that
		/// finds the category creates it.
		/// </summary>
		private static PerformanceCounter _AppServerLogInstances = null;

		/// <summary>
		/// credentials of the caller for authentication purposes
		/// </summary>
		private IxmeZo.Mseries.Security.UserCredentials2 _userCredentials;

		#endregion

		#region Constructors/Destructors

		public AppServerLog( string suite, string user, string app, string appServerUuid, int chanMask, int userToken ) 
		{
			appServerLog = new Interop.AppServerLog.AppServerLogClass();
			iappServerLog = appServerLog;
			// These casts query the same COM object for its other interfaces.
			iappServerLog2 = (Interop.AppServerLog.IAppServerLog2)appServerLog;
			iappServerLog3 = (Interop.AppServerLog.IAppServerLog3)appServerLog;

			// Owner details are set before anything else, so messages logged later, including the
			// counter failure below, carry them.
			IAppServerLogOwner iappSrvLogOwner = (IAppServerLogOwner) appServerLog;
			iappSrvLogOwner.SetOwnerInfo( suite, user, app, appServerUuid, chanMask, userToken );

			// Called here so the lease and its sponsor exist from construction; later calls by the
			// remoting runtime get the cached lease.
			InitializeLifetimeService();

			try
			{
				// The counter is optional: it is touched only when the category exists, and any
				// failure is written to the COM log instead of being thrown, so construction still
				// succeeds.
				if ( System.Diagnostics.PerformanceCounterCategory.Exists( "IxmeZo AppService" ) )
				{
					if ( _AppServerLogInstances == null )
					{
						// The last argument is false (not read-only), which Increment and
						// Decrement need.
						_AppServerLogInstances = new PerformanceCounter( "IxmeZo AppService","AppServerLog instances", false );
					}
					_AppServerLogInstances.Increment();
				}
			}
			catch (System.Exception e)
			{
				// Log the exception...
				string errMsg = "AppServerLog: " + e.Message;
				appServerLog.LogMsg( Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, errMsg);
			}
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~AppServerLog() 
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		#endregion

		#region Properties

		public string ClientHostName
		{
			get { return clientHostName; }
			set { clientHostName = value; }
		}

		public IxmeZo.Mseries.Security.UserCredentials2 UserCredentials
		{
			set { _userCredentials = value; }
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Method that cleans-up all types of resources
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);

			// Unregister this instance for finalization and suppress it...
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Method that cleans-up managed and/or unmanaged resources
		/// </summary>
		/// <param name="disposeManagedResources"></param>
		protected virtual void Dispose(bool disposeManagedResources) 
		{
			// We check to see if Dispose has already been called...
			if (!disposed) 
			{
				// We check the parameter and if a caller wants
				// us to dispose of all resources then we call Dispose()
				// for any managed objects that we have in this instance.
				if (disposeManagedResources) 
				{
					// Cleanup instances...
					appServerLog = null;
					iappServerLog = null;
					iappServerLog2 = null; 
					iappServerLog3 = null; 
					ilease = null;	//base release

					// Decrement happens only on explicit Dispose; the finalizer path passes false
					// and skips it, so an instance that is only finalized leaves its increment in
					// place.
					if( _AppServerLogInstances != null )
					{
						_AppServerLogInstances.Decrement();
					}
				}
				// Set on both paths, so a second Dispose or a later finalizer run does nothing.
				disposed = true;			
			}
		}

		#endregion

		public override object InitializeLifetimeService()
		{
			if ( ilease == null )
			{
				// The base lease is registered with a sponsor holding this instance.
				ilease = (ILease)base.InitializeLifetimeService();
				ilease.Register( new IxmeZo.Utility.ServerUtil.DisposingSponsor( this ) );
			}
			return ilease;
		}

		#region IAppServerLog Members

		public void LogMsgEx(int hrErr, EntryPtMsgType msgType, string file, int lineNum, int duration, string msg)
		{
			// The managed and interop enums are converted by numeric value, so both must keep
			// matching members and values.
			iappServerLog.LogMsgEx( hrErr, (Interop.AppServerLog.EntryPointMsgType) msgType, file, lineNum, duration, msg );
		}

		public void LogMsg(EntryPtMsgType msgType, int duration, string msg)
		{
			iappServerLog.LogMsg( (Interop.AppServerLog.EntryPointMsgType) msgType, duration, msg );
		}

		public EntryPtSubsystem Subsystem
		{
			get
			{
				// Converted by numeric value in both directions, as in the logging methods.
				return (EntryPtSubsystem) iappServerLog.Subsystem;
			}
			set
			{
				iappServerLog.Subsystem = (EntryPointSubsystem) value;
			}
		}

		#endregion

		#region IAppServerLog2 Members

		public int LastError
		{
			get { return iappServerLog2.LastError; }
		}

		public int LastErrorChainId
		{
			get { return iappServerLog2.LastErrorChainId; }
		}

		/// <summary>
		/// Browses stored traps backwards; index and iterCount are passed by ref so the position
		/// the COM object writes back reaches the caller for the next call.
		/// </summary>
		public void GetPrevTrap(ref int index, ref uint iterCount, out uint code, out EntryPtMsgType msgType, out EntryPtSubsystem subsystem, out string time, out string alias, out string message)
		{
			EntryPointMsgType entryMsgType;
			EntryPointSubsystem entrySubsystem;

			// The out enums cannot be bound to the managed types directly, so interop locals
			// receive them and are converted afterwards.
			iappServerLog2.GetPrevTrap( ref index, ref  iterCount, out code, out entryMsgType, out entrySubsystem, out time, out alias, out message );

			msgType = (EntryPtMsgType) entryMsgType;
			subsystem = (EntryPtSubsystem) entrySubsystem;
		}

		/// <summary>
		/// Takes the same ref position arguments as the trap readers, and passes them straight
		/// through.
		/// </summary>
		public void ClearTraps(ref int index, ref uint iterCount)
		{
			iappServerLog2.ClearTraps( ref index, ref iterCount );
		}

		public void ClearLog(ref int index, ref uint iterCount)
		{
			iappServerLog2.ClearLog( ref index, ref iterCount );
		}

		/// <summary>
		/// Same shape as GetPrevTrap; only the COM method called differs.
		/// </summary>
		public void GetLastTrap(ref int index, ref uint iterCount, out uint code, out EntryPtMsgType msgType, out EntryPtSubsystem subsystem, out string time, out string alias, out string message)
		{
			EntryPointMsgType entryMsgType;
			EntryPointSubsystem entrySubsystem;

			iappServerLog2.GetLastTrap( ref index, ref  iterCount, out code, out entryMsgType, out entrySubsystem, out time, out alias, out message );

			msgType = (EntryPtMsgType) entryMsgType;
			subsystem = (EntryPtSubsystem) entrySubsystem;
		}

		/// <summary>
		/// Same conversion as GetPrevTrap, reading forward from the given position.
		/// </summary>
		public void GetNextTrap(ref int index, ref uint iterCount, out uint code, out EntryPtMsgType msgType, out EntryPtSubsystem subsystem, out string time, out string alias, out string message)
		{
			EntryPointMsgType entryMsgType;
			EntryPointSubsystem entrySubsystem;

			iappServerLog2.GetNextTrap( ref index, ref  iterCount, out code, out entryMsgType, out entrySubsystem, out time, out alias, out message );

			msgType = (EntryPtMsgType) entryMsgType;
			subsystem = (EntryPtSubsystem) entrySubsystem;
		}

		#endregion

		#region IAppServerLog3 Members

		public void WriteMsg(string machine, string machineType, string subsystem, string appName, EntryPtMsgType type, int code, DateTime date, string file, int line, string msg)
		{
			// The message type is the only argument that needs converting; everything else passes
			// through as given.
			Interop.AppServerLog.EntryPointMsgType interopType = (Interop.AppServerLog.EntryPointMsgType) type;

			iappServerLog3.WriteMsg( machine, machineType, subsystem, appName, interopType, code, date, file, line, msg );
		}

		public void WriteSysMsg(string machineType, object msg)
		{
			iappServerLog3.WriteSysMsg( machineType, msg );
		}

		public string ReadFormat
		{
			get
			{
				return iappServerLog3.ReadFormat;
			}
			set
			{
				iappServerLog3.ReadFormat = value;
			}
		}

		public int MaxMsgCount
		{
			get
			{
				return iappServerLog3.MaxMsgCount;
			}
		}

		public void Clear()
		{
			iappServerLog3.Clear();
		}

		public void Open(string fileName)
		{
			iappServerLog3.Open( fileName );
		}

		public void Close()
		{
			iappServerLog3.Close();
		}

		/// <summary>
		/// The returned object and the updated count both come straight from the COM object, with
		/// maxCount as the limit passed to it.
		/// </summary>
		public object ReadPrevMsg(int maxCount, ref int count)
		{
			return iappServerLog3.ReadPrevMsg( maxCount, ref count );
		}

		public void Export(string fileName)
		{
			iappServerLog3.Export( fileName );
		}

		public int Version
		{
			get
			{
				return iappServerLog3.Version;
			}
		}

		/// <summary>
		/// Same contract as ReadPrevMsg, served by the COM object's last-message read.
		/// </summary>
		public object ReadLastMsg(int maxCount, ref int count)
		{
			return iappServerLog3.ReadLastMsg( maxCount, ref count );
		}

		public object ReadNextMsg(int maxCount, ref int count)
		{
			return iappServerLog3.ReadNextMsg( maxCount, ref count );
		}

		#endregion
	}
}
