/*
 * Exposes one editing session to .NET remoting clients by forwarding each call of the editor
 * interfaces it implements to one of two back ends chosen at construction: a local COM editor from
 * Interop.EditMgr, or a remote ISimpleEditor proxy on a named server. Initialize casts the single
 * supplied object to every interface version and stores each view, and every forwarding member
 * checks IsLocal on each call to pick one. Constructors may register the instance with a media
 * manager, which Dispose later revokes and FailConnection notifies about timeouts. A static
 * performance counter tracks live instances, and the remoting lease gets a DisposingSponsor built
 * around this editor.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Lifetime;
using System.Net.Sockets; 
using IxmeZo.Utility.ServerUtil;
using IxmeZo.Utility;
using Interop.AppServerLog;
using Interop.EditMgr;
using IxmeZo.Mseries.MediaMgr;
using IxmeZo.Mseries.Security;



namespace IxmeZo.Mseries.Editor
{
	/// <summary>
	/// This class represents the server side of the remote interface ISimpleEditor.  
	/// </summary>
	public class Editor: MarshalByRefObject, 
						 IDisposable, 
						 ISimpleEditor, 
						 IEventEditor, 
						 ITrackEditor, 
						 ISimpleEditor2, 
						 ITrackEditor2, 
						 IEventEditor2, 
						 ISimpleEditor3,
                         ISimpleEditor4,
                         ISimpleEditor5,
                         ISimpleEditor6,
                         ISimpleEditor7, 
						 ITrackEditor3,
						 ISimpleEditor8
	{
		/// <summary>
		/// Lease handed to the remoting infrastructure. It is created on the first
		/// InitializeLifetimeService call and reused afterwards, so its sponsor is registered only
		/// once.
		/// </summary>
		private ILease ilease;
		/// <summary>
		/// Views of the local COM editor, one per interface version. Initialize fills all of them
		/// from the same object, or none of them when a remote proxy is used. Dispose nulls them
		/// together.
		/// </summary>
		private Interop.EditMgr.ISimpleEditor isimpleEditor = null;
		private Interop.EditMgr.IEventEditor ieventEditor = null;
		private Interop.EditMgr.ITrackEditor itrackEditor = null;
		private Interop.EditMgr.ISimpleEditor2 isimpleEditor2 = null;
		private Interop.EditMgr.ITrackEditor2 itrackEditor2 = null;
		private Interop.EditMgr.IEventEditor2 ieventEditor2 = null;
		private Interop.EditMgr.ISimpleEditor3 isimpleEditor3 = null;
        private Interop.EditMgr.ISimpleEditor4 isimpleEditor4 = null;
        private Interop.EditMgr.ISimpleEditor5 isimpleEditor5 = null;
        private Interop.EditMgr.ISimpleEditor6 isimpleEditor6 = null;
        private Interop.EditMgr.ISimpleEditor7 isimpleEditor7 = null;
        private Interop.EditMgr.ITrackEditor3 itrackEditor3 = null;
		private Interop.EditMgr.ISimpleEditor8 isimpleEditor8 = null;
		/// <summary>
		/// Created in Initialize and set to null in the finally block of Dispose. After disposal
		/// there is no logger left.
		/// </summary>
		private Interop.AppServerLog.AppServerLog _appServerLog;

		/// <summary>
		/// Remote counterparts of the COM views above, all cast from one proxy object. Whether
		/// _simpleEditorProxy is null decides IsLocal, so these must stay unset for a local editor.
		/// </summary>
		private ISimpleEditor	_simpleEditorProxy = null;
		private IEventEditor	_eventEditorProxy = null;
		private ITrackEditor	_trackEditorProxy = null;
		private ISimpleEditor2  _simpleEditor2Proxy = null;
		private ITrackEditor2   _trackEditor2Proxy = null;
		private IEventEditor2   _eventEditor2Proxy = null;
		private ISimpleEditor3  _simpleEditor3Proxy = null;
        private ISimpleEditor4  _simpleEditor4Proxy = null;
        private ISimpleEditor5  _simpleEditor5Proxy = null;
        private ISimpleEditor6  _simpleEditor6Proxy = null;
        private ISimpleEditor7  _simpleEditor7Proxy = null;
        private ITrackEditor3   _trackEditor3Proxy = null;
		private ISimpleEditor8  _simpleEditor8Proxy = null;

		/// <summary>
		/// Server name that FailConnection passes to the media manager when a call times out. It
		/// stays empty unless the remote-proxy constructor sets it.
		/// </summary>
		private string _remoteServer = string.Empty;
		
		/// <summary>
		/// Optional media manager. When it is non-null, the constructors register this editor with
		/// it and Dispose revokes the registration.
		/// </summary>
		private IxmeZo.Mseries.MediaMgr.IMediaMgrRemote _mediaMgrProxySrv = null;

		/// <summary>
		/// Set on the first Dispose call, so later calls, including the finalizer path, do nothing.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// default c'tor 
		/// </summary>
		public Editor( Interop.EditMgr.ISimpleEditor simpleEditor )
		{
			// Wraps a local COM editor without a media manager. No registration happens, and
			// FailConnection has nobody to notify.
			this.Initialize( simpleEditor, null );
		}
		/// <summary>
		/// Create an editor server around a local editor and register it with the media manager
		/// </summary>
		public Editor( Interop.EditMgr.ISimpleEditor simpleEditor, IxmeZo.Mseries.MediaMgr.IMediaMgrRemote mediaMgrProxySrv ) 
		{
			// Registration happens before Initialize, so the media manager receives this instance
			// before its editor views, logger and lease are set up.
			_mediaMgrProxySrv = mediaMgrProxySrv;
			if(_mediaMgrProxySrv!=null)
				_mediaMgrProxySrv.RegisterEditor(this);
			this.Initialize( simpleEditor, null );
		}

		/// <summary>
		/// Builds a forwarder around a remote editor proxy. The server name is kept only for
		/// FailConnection, which reports it to the media manager when a call times out.
		/// </summary>
		public Editor(string server, ISimpleEditor simpleEditorProxy, IxmeZo.Mseries.MediaMgr.IMediaMgrRemote mediaMgrProxySrv) 
		{
			_remoteServer = server;

			_mediaMgrProxySrv = mediaMgrProxySrv;
			if(_mediaMgrProxySrv!=null)
				_mediaMgrProxySrv.RegisterEditor(this);

			this.Initialize( null, simpleEditorProxy );
		}
		/// <summary>
		/// Dispose the Editor services object
		/// </summary>
		~Editor()
		{
			// Dispose(false) marks the object disposed and drops the logger. The media manager
			// revocation, the counter decrement and the COM Detach run only under Dispose(true),
			// so none of them happens on this path.
			Dispose(false);
		}
		/// <summary>
		/// This method is shared by the constructors.  One of the two parameters may be null, but not both.
		/// </summary>
		/// <param name="simpleEditor">If non-null, calls are forwarded to this local editor.</param>
		/// <param name="simpleEditorProxy">If simpleEditor is null, calls are forwarded to this remote editor.</param>

		private void Initialize( Interop.EditMgr.ISimpleEditor simpleEditor, ISimpleEditor simpleEditorProxy )
		{
			// Each instance gets its own logger, created first because the counter code below may
			// log an error.
			_appServerLog = new Interop.AppServerLog.AppServerLog();
		
			// The local editor wins when both arguments are given. The proxy is stored only when
			// simpleEditor is null, and with neither set no view is stored at all.
			if ( simpleEditor != null)
			{
				this.isimpleEditor = simpleEditor;
				// Each interface uses a direct cast, so a COM object missing any of these versions
				// makes the constructor throw InvalidCastException instead of leaving that view
				// null.
				this.ieventEditor = (Interop.EditMgr.IEventEditor)simpleEditor;
				this.itrackEditor = (Interop.EditMgr.ITrackEditor)simpleEditor;
				this.isimpleEditor2 = (Interop.EditMgr.ISimpleEditor2)simpleEditor;
				this.itrackEditor2 = (Interop.EditMgr.ITrackEditor2)simpleEditor;
				this.ieventEditor2 = (Interop.EditMgr.IEventEditor2)simpleEditor;
				this.isimpleEditor3 = (Interop.EditMgr.ISimpleEditor3)simpleEditor;
                this.isimpleEditor4 = (Interop.EditMgr.ISimpleEditor4)simpleEditor;
                this.isimpleEditor5 = (Interop.EditMgr.ISimpleEditor5)simpleEditor;
                this.isimpleEditor6 = (Interop.EditMgr.ISimpleEditor6)simpleEditor;
                this.isimpleEditor7 = (Interop.EditMgr.ISimpleEditor7)simpleEditor;
                this.itrackEditor3 = (Interop.EditMgr.ITrackEditor3)simpleEditor;
				this.isimpleEditor8 = (Interop.EditMgr.ISimpleEditor8)simpleEditor;
			}
			else if ( simpleEditorProxy != null)
			{
				// Same rule on the remote side. Every proxy view comes from one object, cast once
				// per interface, and a proxy lacking any version fails construction.
				this._simpleEditorProxy = simpleEditorProxy;
				this._eventEditorProxy = (IEventEditor)simpleEditorProxy;
				this._trackEditorProxy = (ITrackEditor)simpleEditorProxy;
				this._simpleEditor2Proxy = (ISimpleEditor2)simpleEditorProxy;
				this._trackEditor2Proxy = (ITrackEditor2)simpleEditorProxy;
				this._eventEditor2Proxy = (IEventEditor2)simpleEditorProxy;
				this._simpleEditor3Proxy = (ISimpleEditor3)simpleEditorProxy;
                this._simpleEditor4Proxy = (ISimpleEditor4)simpleEditorProxy;
                this._simpleEditor5Proxy = (ISimpleEditor5)simpleEditorProxy;
                this._simpleEditor6Proxy = (ISimpleEditor6)simpleEditorProxy;
                this._simpleEditor7Proxy = (ISimpleEditor7)simpleEditorProxy;
                this._trackEditor3Proxy = (ITrackEditor3)simpleEditorProxy;
				this._simpleEditor8Proxy = (ISimpleEditor8)simpleEditorProxy;
			}

			// Called here so the lease exists and its sponsor is registered as soon as the object
			// is built. The override returns the same lease when remoting asks for it later.
			this.InitializeLifetimeService();

			// Counter failures, such as a missing category permission, are logged as errors with
			// code 0 and do not stop construction.
			try
			{
				//add performance counter
				if(System.Diagnostics.PerformanceCounterCategory.Exists("IxmeZo AppService"))
				{
					// The counter is static, so it is created once per process and later instances
					// only increment it. The category check above skips all of this on machines
					// where the category does not exist.
					if(_EditorInstances==null)
					{
						// readOnly is false, because a counter must be writable before Increment
						// and Decrement can change it.
						_EditorInstances = new System.Diagnostics.PerformanceCounter(
							"IxmeZo AppService",
							"Editor instances",
							false);
					}
					if(_EditorInstances!=null)
						_EditorInstances.Increment();
				}
			}
			catch(Exception e)
			{
				// Only the message is logged. The exception type and stack are not kept.
				string msg = "Editor: " + e.Message;
				_appServerLog.LogMsg(EntryPointMsgType.eErrorMsg, 0, msg);
			}

		}

		/// <summary>
		/// The null check makes repeated calls return the same lease. Initialize and the remoting
		/// infrastructure may both call this, yet the base lease is fetched and the sponsor
		/// registered only on the first call.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			if (ilease == null)
			{
				ilease = (ILease)base.InitializeLifetimeService();
				// Registers the sponsor that the lease consults when it is about to expire.
				ilease.Register( new DisposingSponsor(this) );
			}

			return ilease;
		}
			
		/// <summary>
		/// Backing field for ClientHostName. Nothing in this class sets it, so it stays null until
		/// a caller assigns the property.
		/// </summary>
		private string clientHostName;
		public string ClientHostName
		{
			get
			{
				return clientHostName;
			}
			set
			{
				clientHostName = value;
			}
		}

		/// <summary>
		/// True whenever no remote proxy is stored. That covers the local case and also any
		/// instance after Dispose has cleared both sets of fields.
		/// </summary>
		public bool IsLocal { get { return _simpleEditorProxy==null; } }

		/// <summary>
		/// Shared by all instances. It is incremented once per Initialize and decremented at most
		/// once per Dispose(true).
		/// </summary>
		private static PerformanceCounter _EditorInstances;

		private UserCredentials2 _userCredentials = null;
		/// <summary>
		/// Write-only: there is no getter, so the credentials can be set from outside but not read
		/// back through this property.
		/// </summary>
		public UserCredentials2 UserCredentials { set { _userCredentials = value; } }

		
		/// <summary>
		/// Tells the media manager that _remoteServer failed; for a local editor that name is the
		/// empty string. Exceptions from the report are logged at debug level and swallowed, so the
		/// caller can still throw its SocketException afterwards.
		/// </summary>
		private void FailConnection() {
			try { 
				if (_mediaMgrProxySrv!=null) 
					_mediaMgrProxySrv.Fail(_remoteServer); 
			} catch (Exception ex) {
				string strMsg = string.Format("AppServer: Exception-Message: {0}.", ex.Message);
				_appServerLog.LogMsg(EntryPointMsgType.eDebugMsg, 0, strMsg);
			}
		}


		/// <summary>
		/// Runs the full cleanup and then suppresses the finalizer, so Dispose(false) will not run
		/// again for this object.
		/// </summary>
		public void Dispose()
		{
			Dispose (true); 
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposeManagedResources)
		{
			// The flag is set before any cleanup, so a second call skips everything even if the
			// first one threw partway through.
			if (!this.disposed)  
			{
				disposed = true;
				try
				{
					//dispose managed resources
					if (disposeManagedResources) 
					{
						// Keeps the COM editor in a local variable so it can still be detached
						// after the fields below are cleared.
						Interop.EditMgr.ISimpleEditor simpleEditor = this.isimpleEditor;
						if (this.isimpleEditor != null) 
						{
							this.isimpleEditor = null;
							this.ieventEditor = null;
							this.itrackEditor = null;
							this.isimpleEditor2 = null;
							this.itrackEditor2 = null;
							this.ieventEditor2 = null;
							this.isimpleEditor3 = null;
                            this.isimpleEditor4 = null;
                            this.isimpleEditor5 = null;
                            this.isimpleEditor6 = null;
                            this.isimpleEditor7 = null;
                            this.itrackEditor3 = null;
							this.isimpleEditor8 = null;
						}
						// The proxy views are only dropped here. Dispose sends no Detach to the
						// remote proxy; Editor.Detach sends it before calling Dispose.
						if (this._simpleEditorProxy != null) 
						{
							this._simpleEditorProxy = null;
							this._eventEditorProxy = null;
							this._trackEditorProxy = null;
							this._simpleEditor2Proxy = null;
							this._trackEditor2Proxy = null;
							this._eventEditor2Proxy = null;
							this._simpleEditor3Proxy = null;
                            this._simpleEditor4Proxy = null;
                            this._simpleEditor5Proxy = null;
                            this._simpleEditor6Proxy = null;
                            this._simpleEditor7Proxy = null;
                            this._trackEditor3Proxy = null;
							this._simpleEditor8Proxy = null;
						}

						// Revocation, the counter decrement and Detach run in this order inside
						// one try block, so an exception from an earlier step skips the later ones
						// and is only logged. The decrement is skipped when RawValue is already 0,
						// so the counter never goes below zero: for example, after a reset to 0
						// with instances still alive.
						if(_mediaMgrProxySrv!=null) _mediaMgrProxySrv.RevokeEditor(this);

						//decrement counter
						if(_EditorInstances!=null && _EditorInstances.RawValue > 0)
							_EditorInstances.Decrement();

						// Detach goes to the COM editor captured above. A remote-backed editor has
						// no local reference here, so nothing is detached on that path.
						if ( simpleEditor != null)
							simpleEditor.Detach();

					}
				}
				catch (System.Exception e)
				{
					// Failures are logged at debug level rather than rethrown, so exceptions from
					// the cleanup steps never leave Dispose.
					string strMsg = string.Format("EditorSrv.cs::Dispose() Error Message: {0}.", e.Message);
					_appServerLog.LogMsg(EntryPointMsgType.eDebugMsg, 0, strMsg);
				}
				finally
				{
					// Releases the logger whether or not cleanup succeeded. Any later logging by
					// this instance has no logger to use.
					_appServerLog = null;
				}
			}
		}
		
		//---------------------------ISimpleEditor Members-----------------------------//
		public void SetEditDuration( string editUuid, Object duration )
		{
			// IsLocal is read on each call. The ISimpleEditor COM view is used when no proxy is
			// stored, and the matching proxy view is used otherwise.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetEditDuration( editUuid, duration );
				else
					this._simpleEditorProxy.SetEditDuration( editUuid, duration );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				// A remoting timeout is reported to the media manager first, then replaced by a
				// SocketException with no arguments. The timeout's message and stack are not
				// carried into the new exception. Callers of these members therefore see a socket
				// failure, never the timeout itself. Every ISimpleEditor, IEventEditor,
				// ITrackEditor, ISimpleEditor2, ITrackEditor2, IEventEditor2, ISimpleEditor3 and
				// ISimpleEditor4 member, and CreateSubclipWithProperty, follows this same pattern.
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public Object GetProperty( string propertyQuery )
		{
            // The result is held outside the try block so that one return follows it. The catch
            // always throws, so a timeout never produces a null return.
            object propertyObj = null;
			try
			{
				if ( IsLocal )
					propertyObj = this.isimpleEditor.GetProperty( propertyQuery );
				else
					propertyObj = this._simpleEditorProxy.GetProperty( propertyQuery );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return propertyObj;
		}
		public string CreateExtension( string location, Object pos, string creator, string sclass, string name, string version, Object data )
		{
			// Both back ends take the same seven arguments. pos and data pass through as untyped
			// objects with no conversion in this class.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor.CreateExtension( location, pos, creator, sclass, name, version, data );
				else
					retnStr = this._simpleEditorProxy.CreateExtension( location, pos, creator, sclass, name, version, data );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
		}
		public string CopyEditFrom( string fromEditUuid, string fromUri, string beforeEditUuid )
		{
			// Returns the string produced by whichever editor is active. This class adds no checks
			// on fromUri or the UUIDs.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor.CopyEditFrom( fromEditUuid, fromUri, beforeEditUuid );
				else
					retnStr = this._simpleEditorProxy.CopyEditFrom( fromEditUuid, fromUri, beforeEditUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
			return retnStr;
		}
		public void SetTrimLimits( int trimExtraIn, int trimExtraOut )
		{
			// trimExtraIn and trimExtraOut are passed through unchanged. Any range rules belong to
			// the editor behind the call.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetTrimLimits( trimExtraIn, trimExtraOut );
				else
					this._simpleEditorProxy.SetTrimLimits( trimExtraIn, trimExtraOut );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		/// <summary>
		/// Nothing is forwarded and no state changes. The back end stays the one chosen at
		/// construction, and both arguments are ignored.
		/// </summary>
		public void Attach( string uri, int contextCookie ) { }
		public string CreateSubclip( string subclipUri, Object markIn, Object markOut )
		{
			// The empty-string start value is replaced by the editor's result on success. On a
			// timeout the catch throws, so it never reaches the caller.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor.CreateSubclip( subclipUri, markIn, markOut );
				else
					retnStr = this._simpleEditorProxy.CreateSubclip( subclipUri, markIn, markOut );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public void DeleteExtension( string extensionUuid )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.DeleteExtension( extensionUuid );
				else
					this._simpleEditorProxy.DeleteExtension( extensionUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetMarkIn( Object markIn )
		{
			// markIn passes through as an untyped object, so its format is interpreted only by the
			// editor.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetMarkIn( markIn );
				else
					this._simpleEditorProxy.SetMarkIn( markIn );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void GetXml( Object type, out string xmlData )
		{
			try
			{
				if ( IsLocal )
				{
					// The COM signature takes a ref object, so a variant seeded with an empty
					// string goes out and the result is cast back to string. A null result gives a
					// null xmlData, and a non-string result makes the cast throw
					// InvalidCastException.
					Object xmlDataObj = "";
					this.isimpleEditor.GetXml( type, ref xmlDataObj );
					xmlData = (string)xmlDataObj;
				}
				else
					this._simpleEditorProxy.GetXml( type, out xmlData );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void DeleteEdit( string editUuid )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.DeleteEdit( editUuid );
				else
					this._simpleEditorProxy.DeleteEdit( editUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void ClearMarkOut( )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.ClearMarkOut( );
				else
					this._simpleEditorProxy.ClearMarkOut( );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void ReplaceEdit( string srcEditUuid, string srcEditUri, string destEditUuid )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.ReplaceEdit( srcEditUuid, srcEditUri, destEditUuid );
				else
					this._simpleEditorProxy.ReplaceEdit( srcEditUuid, srcEditUri, destEditUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public Object GetExtensionData( string extensionUuid )
		{
			// Returns straight from inside the try. Because the catch always throws, no return
			// statement is needed after it.
			try
			{
				if ( IsLocal )
					return this.isimpleEditor.GetExtensionData( extensionUuid );
				else
					return this._simpleEditorProxy.GetExtensionData( extensionUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void Detach( )
		{
			try
			{
				// Only the remote case forwards Detach here. The local COM editor is detached
				// inside Dispose, so it does not receive a second Detach from this method.
				if ( !IsLocal )
				{
					this._simpleEditorProxy.Detach();
				}

				// Dispose runs after the remote Detach. If that call times out, Dispose is skipped
				// and the catch below reports the failure instead.
				this.Dispose();
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetStartingTimecode( Object timecode )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetStartingTimecode( timecode );
				else
					this._simpleEditorProxy.SetStartingTimecode( timecode );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetAudioGain( int trackNum, float gain )
		{
			// trackNum and gain pass through unchanged, and GetAudioGain on the ISimpleEditor2
			// view reads the value back.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetAudioGain( trackNum, gain );
				else
					this._simpleEditorProxy.SetAudioGain( trackNum, gain );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetEditMarkIn( string editUuid, Object markIn )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetEditMarkIn( editUuid, markIn );
				else
					this._simpleEditorProxy.SetEditMarkIn( editUuid, markIn );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public string InsertBlack( string beforeEditUuid, Object duration )
		{
			// Returns the value produced by whichever editor is active; an empty string would come
			// only from the editor itself.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor.InsertBlack( beforeEditUuid, duration );
				else
					retnStr = this._simpleEditorProxy.InsertBlack( beforeEditUuid, duration );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public void GetXmlChanges( int maxCount, ref int count, out string xmlData )
		{
			// count is passed by ref on both paths, so the caller's value goes in and the editor's
			// updated value comes back. maxCount is passed as given.
			try
			{
				if ( IsLocal )
				{
					// Same variant round trip as GetXml: an empty-string seed goes out by ref and
					// the result is cast back to string.
					Object xmlDataObj = "";
					this.isimpleEditor.GetXmlChanges( maxCount, ref count, ref xmlDataObj );
					xmlData = (string)xmlDataObj;
				}
				else
					this._simpleEditorProxy.GetXmlChanges( maxCount, ref count, out xmlData );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public bool IsPending
		{
			get
			{
				// A property getter with the same routing and timeout handling as the methods
				// above. Each read makes a fresh call to the editor, with no caching.
				try
				{
					if ( IsLocal )
						return this.isimpleEditor.IsPending;
					else
						return this._simpleEditorProxy.IsPending;
				}
				catch( System.Runtime.Remoting.RemotingTimeoutException e )
				{
					FailConnection();
					throw new System.Net.Sockets.SocketException();
				}
            }
		}
		public void CreateThumbnail( Object thumbnailPos )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.CreateThumbnail( thumbnailPos );
				else
					this._simpleEditorProxy.CreateThumbnail( thumbnailPos );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetRepeat( bool repeat )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetRepeat( repeat );
				else
					this._simpleEditorProxy.SetRepeat( repeat );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SaveAs( string assetType, string uri )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SaveAs( assetType, uri );
				else
					this._simpleEditorProxy.SaveAs( assetType, uri );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public Object GetThumbnailSample( int thumbnailPos )
		{
			// The sample is returned as an untyped object exactly as the editor produces it, with
			// no conversion here.
			Object retnObj = null;
			try
			{
				if ( IsLocal )
					retnObj = this.isimpleEditor.GetThumbnailSample( thumbnailPos );
				else
					retnObj = this._simpleEditorProxy.GetThumbnailSample( thumbnailPos );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnObj;
        }
		public void Rename( string name )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.Rename( name );
				else
					this._simpleEditorProxy.Rename( name );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void EraseUnusedMedia()
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.EraseUnusedMedia();
				else
					this._simpleEditorProxy.EraseUnusedMedia();
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public bool IsActive
		{
			get
			{
				// Like IsPending, each read goes to the editor, so repeated reads can differ as
				// the editor's state changes.
				try
				{
					if ( IsLocal )
						return this.isimpleEditor.IsActive;
					else
						return this._simpleEditorProxy.IsActive;
				}
				catch( System.Runtime.Remoting.RemotingTimeoutException e )
				{
					FailConnection();
					throw new System.Net.Sockets.SocketException();
				}
			}
		}
		public void ClearMarkIn( )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.ClearMarkIn( );
				else
					this._simpleEditorProxy.ClearMarkIn( );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetEditMarkOut( string editUuid, Object markOut )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetEditMarkOut( editUuid, markOut );
				else
					this._simpleEditorProxy.SetEditMarkOut( editUuid, markOut );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void FindTimecodePos( Object tc, out int pos )
		{
			// pos is an out parameter on both paths, so only the editor assigns it. On a timeout
			// the method throws before the caller can use pos.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.FindTimecodePos( tc, out pos );
				else
					this._simpleEditorProxy.FindTimecodePos( tc, out pos );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public string CopyEditTo( string editUuid, string toUri, string beforeEditUuid )
		{
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor.CopyEditTo( editUuid, toUri, beforeEditUuid );
				else
					retnStr = this._simpleEditorProxy.CopyEditTo( editUuid, toUri, beforeEditUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public string GetEditAtPos( Object timecode )
		{
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor.GetEditAtPos( timecode );
				else
					retnStr = this._simpleEditorProxy.GetEditAtPos( timecode );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
			return retnStr;
        }
        public void ClearAllEdits()
		{
			// Forwards with no arguments. Confirmation and undo, if any, belong to the editor, not
			// to this class.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.ClearAllEdits( );
				else
					this._simpleEditorProxy.ClearAllEdits( );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public Object GetEditProperty( string editUuid, string propertyQuery )
		{
			// Returns straight from the try, like GetExtensionData. The catch always throws, so no
			// return follows it.
			try
			{
				if ( IsLocal )
					return this.isimpleEditor.GetEditProperty( editUuid, propertyQuery );
				else
					return this._simpleEditorProxy.GetEditProperty( editUuid, propertyQuery );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
        }
        public void StripeTimecode( Object timecode )
		{
			try
			{
				if ( IsLocal )
					this.isimpleEditor.StripeTimecode( timecode );
				else
					this._simpleEditorProxy.StripeTimecode( timecode );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetLock( bool bLock )
		{
			// bLock is passed through as a bool on both paths, with no integer conversion.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetLock( bLock );
				else
					this._simpleEditorProxy.SetLock( bLock );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public string InsertEdit( string uri, string beforeEditUuid, Object markIn, Object markOut, Object duration )
		{
			// markIn, markOut and duration travel as untyped objects, so their units and formats
			// are set by the editor, not checked here.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor.InsertEdit( uri, beforeEditUuid, markIn, markOut, duration );
				else
					retnStr = this._simpleEditorProxy.InsertEdit( uri, beforeEditUuid, markIn, markOut, duration );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public void SetMarkOut( Object markOut )
		{
			// Mirrors SetMarkIn for the out point, with the same routing and timeout handling.
			try
			{
				if ( IsLocal )
					this.isimpleEditor.SetMarkOut( markOut );
				else
					this._simpleEditorProxy.SetMarkOut( markOut );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		//---------------------------ISimpleEditor Members-----------------------------//

		//---------------------------IEventEditor Members------------------------------//
		public string InsertPlayEvent( string uri, string sectionUuid, int layer, string beforeEventUuid )
		{
			// IEventEditor calls go through the event views cast in Initialize rather than the
			// ISimpleEditor field, though both refer to the same underlying object.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.ieventEditor.InsertPlayEvent( uri, sectionUuid, layer, beforeEventUuid );
				else
					retnStr = this._eventEditorProxy.InsertPlayEvent( uri, sectionUuid, layer, beforeEventUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
		}
		public void SetEventProperty( string eventUuid, string propertySpec, Object property )
		{
			try
			{
				if ( IsLocal )
					this.ieventEditor.SetEventProperty( eventUuid, propertySpec, property );
				else
					this._eventEditorProxy.SetEventProperty( eventUuid, propertySpec, property );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
        public Object GetEventProperty(string eventUuid, string propertyQuery)
        {
            // Holds the property value until after the try, so the single return gives either the
            // editor's value or is never reached.
            Object eventPropObj = null;
            try
            {
                if (IsLocal)
                    eventPropObj = this.ieventEditor.GetEventProperty(eventUuid, propertyQuery);
                else
                    eventPropObj = this._eventEditorProxy.GetEventProperty(eventUuid, propertyQuery);
            }
            catch (System.Runtime.Remoting.RemotingTimeoutException e)
            {
                FailConnection();
                throw new System.Net.Sockets.SocketException();
            }
            return eventPropObj;
        }
        public void SetSectionProperty(string sectionUuid, string propertySpec, Object property)
		{
			try
			{
				// Section properties use the same spec-and-value pair as SetEventProperty, but
				// keyed by section UUID.
				if ( IsLocal )
					this.ieventEditor.SetSectionProperty( sectionUuid, propertySpec, property );
				else
					this._eventEditorProxy.SetSectionProperty( sectionUuid, propertySpec, property );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
        public Object GetSectionProperty(string sectionUuid, string propertyQuery)
        {
            Object sectionPropObj = null;
            try
            {
                if (IsLocal)
                    sectionPropObj = this.ieventEditor.GetSectionProperty(sectionUuid, propertyQuery);
                else
                    sectionPropObj = this._eventEditorProxy.GetSectionProperty(sectionUuid, propertyQuery);
            }
            catch (System.Runtime.Remoting.RemotingTimeoutException e)
            {
                FailConnection();
                throw new System.Net.Sockets.SocketException();
            }
            return sectionPropObj;
        }
        public void DeleteEvent(string eventUuid)
		{
			try
			{
				if ( IsLocal )
					this.ieventEditor.DeleteEvent( eventUuid );
				else
					this._eventEditorProxy.DeleteEvent( eventUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void DeleteSection( string sectionUuid )
		{
			try
			{
				if ( IsLocal )
					this.ieventEditor.DeleteSection( sectionUuid );
				else
					this._eventEditorProxy.DeleteSection( sectionUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public string InsertSection( string beforeSectionUuid )
		{
            // The returned string is produced by the editor. This class does not create or
            // validate UUIDs.
            string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.ieventEditor.InsertSection( beforeSectionUuid );
				else
					retnStr = this._eventEditorProxy.InsertSection( beforeSectionUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public string CopyEventTo( string srcEventUuid, string destUri, string sectionUuid, int layer, string beforeEventUuid )
		{
			// The five arguments pass unchanged to whichever event view is active.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.ieventEditor.CopyEventTo( srcEventUuid, destUri, sectionUuid, layer, beforeEventUuid );
				else
					retnStr = this._eventEditorProxy.CopyEventTo( srcEventUuid, destUri, sectionUuid, layer, beforeEventUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public string CopySectionFrom( string srcSectionUuid, string srcUri, string beforeSectionUuid )
		{
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.ieventEditor.CopySectionFrom( srcSectionUuid, srcUri, beforeSectionUuid );
				else
					retnStr = this._eventEditorProxy.CopySectionFrom( srcSectionUuid, srcUri, beforeSectionUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
        public string CopyEventFrom(string srcEventUuid, string srcUri, string sectionUuid, int layer, string beforeEventUuid)
		{
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.ieventEditor.CopyEventFrom( srcEventUuid, srcUri, sectionUuid, layer, beforeEventUuid );
				else
					retnStr = this._eventEditorProxy.CopyEventFrom( srcEventUuid, srcUri, sectionUuid, layer, beforeEventUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public void MoveEvent( string eventUuid, string destSectionUuid, int destLayer, string beforeUuid )
		{
			try
			{
				// Nothing is checked locally: layer indexes and UUIDs go straight to the editor.
				if ( IsLocal )
					this.ieventEditor.MoveEvent( eventUuid, destSectionUuid, destLayer, beforeUuid );
				else
					this._eventEditorProxy.MoveEvent( eventUuid, destSectionUuid, destLayer, beforeUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void MoveSection( string sectionUuid, string beforeSectionUuid )
		{
			try
			{
				if ( IsLocal )
					this.ieventEditor.MoveSection( sectionUuid, beforeSectionUuid );
				else
					this._eventEditorProxy.MoveSection( sectionUuid, beforeSectionUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		//---------------------------IEventEditor Members------------------------------//

		//---------------------------ITrackEditor Members------------------------------//
		public void MoveTrack( string trackUuid, int destTrackIndex ) 
		{
			// Track operations use the ITrackEditor views. destTrackIndex is passed through
			// without any range check here.
			try
			{
				if ( IsLocal )
					this.itrackEditor.MoveTrack( trackUuid, destTrackIndex );
				else
					this._trackEditorProxy.MoveTrack( trackUuid, destTrackIndex );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void DeleteTrack( string trackUuid ) 
		{
			try
			{
				if ( IsLocal )
					this.itrackEditor.DeleteTrack( trackUuid );
				else
					this._trackEditorProxy.DeleteTrack( trackUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void SetTrackLabel( string trackUuid, string trackLabel ) 
		{
			try
			{
				if ( IsLocal )
					this.itrackEditor.SetTrackLabel( trackUuid, trackLabel );
				else
					this._trackEditorProxy.SetTrackLabel( trackUuid, trackLabel );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void DuplicateTrack( string srcTrackUuid, out int trackIndex, out string trackUuid ) 
		{
            // trackIndex and trackUuid are out parameters filled only by the editor on either
            // path. A timeout throws before either is usable.
            try
			{
				if ( IsLocal )
					this.itrackEditor.DuplicateTrack( srcTrackUuid, out trackIndex, out trackUuid );
				else
					this._trackEditorProxy.DuplicateTrack( srcTrackUuid, out trackIndex, out trackUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public string GetTrackXml( string typeSpec )
		{
			// The typeSpec string is handed through unchanged. Its format is defined by the
			// editor.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.itrackEditor.GetTrackXml( typeSpec );
				else
					retnStr = this._trackEditorProxy.GetTrackXml( typeSpec );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
        public void AddTrack(string srcUri, string srcTrackUuid, Object markIn, Object markOut, Object offset, out int trackIndex, out string trackUuid)
		{
            // Both out values come straight from the editor. markIn, markOut and offset stay
            // untyped objects.
            try
			{
				if ( IsLocal )
					this.itrackEditor.AddTrack( srcUri, srcTrackUuid, markIn, markOut, offset, out trackIndex, out trackUuid );
				else
					this._trackEditorProxy.AddTrack( srcUri, srcTrackUuid, markIn, markOut, offset, out trackIndex, out trackUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void ReplaceTrack( string srcUri, Object markIn, Object markOut, Object offset, string trackMaskXml )
		{
			// trackMaskXml is passed as a string with no parsing or validation in this class.
			try
			{
				if ( IsLocal )
					this.itrackEditor.ReplaceTrack( srcUri, markIn, markOut, offset, trackMaskXml );
				else
					this._trackEditorProxy.ReplaceTrack( srcUri, markIn, markOut, offset, trackMaskXml );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		//---------------------------ITrackEditor Members------------------------------//

		//---------------------------ISimpleEditor2 Members----------------------------//
		public void ClearAudioGain()
		{
			// ISimpleEditor2 members use the ISimpleEditor2 views, which come from the same object
			// as the ISimpleEditor views.
			try
			{
				if ( IsLocal )
					this.isimpleEditor2.ClearAudioGain( );
				else
					this._simpleEditor2Proxy.ClearAudioGain( );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public void FromXml( string xml )
		{
			try
			{
				if ( IsLocal )
				{ 
					// The COM FromXml parameter is typed object. The remote proxy takes a string.
					this.isimpleEditor2.FromXml( xml );
				}
				else
					this._simpleEditor2Proxy.FromXml( xml );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public float GetAudioGain( int trackNum )
		{
            // The 0f start value is replaced by the editor's gain on success. A timeout throws
            // instead of returning it.
            float retnFloat = 0f;
			try
			{
				if ( IsLocal )
					retnFloat = this.isimpleEditor2.GetAudioGain( trackNum );
				else
					retnFloat = this._simpleEditor2Proxy.GetAudioGain( trackNum );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnFloat;
        }
        public void SetProperty(string propertySpec, Object property)
		{
			try
			{
				// The untyped property value is forwarded as is to whichever back end is active.
				if ( IsLocal )
					this.isimpleEditor2.SetProperty( propertySpec, property );
				else
					this._simpleEditor2Proxy.SetProperty( propertySpec, property );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		//---------------------------ISimpleEditor2 Members----------------------------//

		//---------------------------ITrackEditor2 Members-----------------------------//
		public string MergeAncData(string strFile, int nFieldIn, int nFieldOut, Object varOffset, int bMerge)
		{
			// bMerge is an int flag passed through unchanged. This class does not convert it to or
			// from bool.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.itrackEditor2.MergeAncData(strFile, nFieldIn, nFieldOut, varOffset, bMerge);
				else
					retnStr = this._trackEditor2Proxy.MergeAncData(strFile, nFieldIn, nFieldOut, varOffset, bMerge);
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
		}
		public void CommitAncData() 
		{
			try
			{
				// Takes no arguments and carries only the standard routing and timeout handling.
				if ( IsLocal )
					this.itrackEditor2.CommitAncData();
				else
					this._trackEditor2Proxy.CommitAncData();

			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		//---------------------------ITrackEditor2 Members-----------------------------//

		//---------------------------IEventEditor2 Members-----------------------------//
		public string InsertPlayEventEx( string uri, string sectionUuid, int layer, string beforeEventUuid, Object markIn, Object markOut, Object duration) 
		{
			// Extends InsertPlayEvent with markIn, markOut and duration, all forwarded as untyped
			// objects through the IEventEditor2 views.
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.ieventEditor2.InsertPlayEventEx( uri, sectionUuid, layer, beforeEventUuid, markIn, markOut, duration );
				else
					retnStr = this._eventEditor2Proxy.InsertPlayEventEx( uri, sectionUuid, layer, beforeEventUuid, markIn, markOut, duration );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
		}
		//---------------------------IEventEditor2 Members-----------------------------//
		//---------------------------ISimpleEditor3 Members-----------------------------//
		public void CombineAllEdits()
		{
			// ISimpleEditor3 members go through the ISimpleEditor3 views with the standard
			// routing.
			try
			{
				if ( IsLocal )
					this.isimpleEditor3.CombineAllEdits( );
				else
					this._simpleEditor3Proxy.CombineAllEdits( );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
		public string CombineNextEdit( string editUuid )
		{
			string retnStr = String.Empty;
			try
			{
				if ( IsLocal )
					retnStr = this.isimpleEditor3.CombineNextEdit( editUuid );
				else
					retnStr = this._simpleEditor3Proxy.CombineNextEdit( editUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
            return retnStr;
        }
		public void SplitEditAtPos( Object timecode, out string leftEditUuid, out string rightEditUuid )
		{
            // Both out UUIDs are filled by the editor. A timeout throws before either value is
            // usable.
            try
			{
				if ( IsLocal )
					this.isimpleEditor3.SplitEditAtPos( timecode, out leftEditUuid, out rightEditUuid );
				else
					this._simpleEditor3Proxy.SplitEditAtPos( timecode, out leftEditUuid, out rightEditUuid );
			}
			catch( System.Runtime.Remoting.RemotingTimeoutException e )
			{
				FailConnection();
				throw new System.Net.Sockets.SocketException();
			}
		}
	
        //---------------------------ISimpleEditor3 Members-----------------------------TCA
        //---------------------------ISimpleEditor4 Members-----------------------------Multiangle Edits
        public string CreateSubclipAngle(string subclipUri, Object markIn, Object markOut, int angleIndex, bool primary, string hiliteId) 
        {
            // angleIndex, primary and hiliteId are forwarded unchanged through the ISimpleEditor4
            // views.
            string retnStr = String.Empty;
            try
            {
                if (IsLocal)
                    retnStr = this.isimpleEditor4.CreateSubclipAngle(subclipUri, markIn, markOut, angleIndex, primary, hiliteId);
                else
                    retnStr = this._simpleEditor4Proxy.CreateSubclipAngle(subclipUri, markIn, markOut, angleIndex, primary, hiliteId);
            }
            catch (System.Runtime.Remoting.RemotingTimeoutException e)
            {
                FailConnection();
                throw new System.Net.Sockets.SocketException();
            }
            return retnStr;
        }
        
        public void FromXmlEx(Object type, string xml) 
        {
            try
            {
                // Unlike FromXml, both back ends take the same argument types here, so type and
                // xml go through unchanged on either path.
                if (IsLocal)
                {
                    this.isimpleEditor4.FromXmlEx(type, xml);
                }
                else
                    this._simpleEditor4Proxy.FromXmlEx(type, xml);
            }
            catch (System.Runtime.Remoting.RemotingTimeoutException e)
            {
                FailConnection();
                throw new System.Net.Sockets.SocketException();
            }
        }

        public string GetTimecodeSample(int mark) 
        {
            // The returned string comes directly from the editor for the given mark.
            string retnStr = String.Empty;
            try
            {
                if (IsLocal)
                    retnStr = this.isimpleEditor4.GetTimecodeSample(mark);
                else
                    retnStr = this._simpleEditor4Proxy.GetTimecodeSample(mark);
            }
            catch (System.Runtime.Remoting.RemotingTimeoutException e)
            {
                FailConnection();
                throw new System.Net.Sockets.SocketException();
            }
            return retnStr;
        }
        //---------------------------ISimpleEditor4 Members-----------------------------Multiangle Edits

        //---------------------------ISimpleEditor5 Members-----------------------------Replace Asset, GetthumbNail with pos
        public string CreateSubclipWithProperty(string subclipUri, Object markIn, Object markOut, string propertySpec, Object property)
        {
            // propertySpec and property are forwarded together with the subclip marks through the
            // ISimpleEditor5 views.
            string retnStr = String.Empty;
            try
            {
                if (IsLocal)
                    retnStr = this.isimpleEditor5.CreateSubclipWithProperty(subclipUri, markIn, markOut, propertySpec, property);
                else
                    retnStr = this._simpleEditor5Proxy.CreateSubclipWithProperty(subclipUri, markIn, markOut, propertySpec, property);
            }
            catch (System.Runtime.Remoting.RemotingTimeoutException e)
            {
                FailConnection();
                throw new System.Net.Sockets.SocketException();
            }
            return retnStr;
        }
        
        public void ReplaceEditWithAsset(string uri, string editUuid, Object markIn, Object markOut, Object duration) 
        {
            // From this member onward the translation runs the other way: a SocketException is
            // rethrown as RemotingTimeoutException, and the media manager is not notified. A
            // RemotingTimeoutException raised by the call itself propagates unchanged.
            try
            {
                if (IsLocal)
                    this.isimpleEditor5.ReplaceEditWithAsset(uri, editUuid, markIn, markOut, duration); 
                else
                    this._simpleEditor5Proxy.ReplaceEditWithAsset(uri, editUuid, markIn, markOut, duration);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // The socket error's message and the exception itself become the message and inner
                // exception of the new exception, so the socket details stay reachable.
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
            
        }
        //---------------------------ISimpleEditor5 Members-----------------------------Replace Asset, GetthumbNail with pos
        //---------------------------ISimpleEditor6 Members-----------------------------Marker Refs
        public void CreateMarkerRef(int markerIn, int markerOut, string id)
        {
            // Marker members use the same handling as ReplaceEditWithAsset: socket errors
            // resurface as RemotingTimeoutException, and FailConnection is not called.
            try
            {
                if (IsLocal)
                    this.isimpleEditor6.CreateMarkerRef(markerIn, markerOut, id);
                else
                    this._simpleEditor6Proxy.CreateMarkerRef(markerIn, markerOut, id);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        public void DeleteMarkerRef(string id)
        {
            try
            {
                if (IsLocal)
                    this.isimpleEditor6.DeleteMarkerRef(id);
                else
                    this._simpleEditor6Proxy.DeleteMarkerRef(id);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        public void DeleteMarkerRefs(int startMark, int endMark) 
        {
            try
            {
                // startMark and endMark are passed through as given. Any ordering or range rules
                // are left to the editor.
                if (IsLocal)
                    this.isimpleEditor6.DeleteMarkerRefs(startMark, endMark);
                else
                    this._simpleEditor6Proxy.DeleteMarkerRefs(startMark, endMark);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
        //---------------------------ISimpleEditor6 Members-----------------------------Marker Refs

        //--------------------------ISimpleEditor7 Members-----------------------------CropEngine zoom

        public void CreateZoomPosition( string editId, int mark, float panX, float panY, float scale )
        {
            try
            {
                // panX, panY and scale are forwarded unchanged as floats through the
                // ISimpleEditor7 views.
                if ( IsLocal )
                    this.isimpleEditor7.CreateZoomPosition( editId, mark, panX, panY, scale) ;
                else
                    this._simpleEditor7Proxy.CreateZoomPosition( editId, mark, panX, panY, scale );
            }
            catch ( System.Net.Sockets.SocketException e )
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException( e.Message, e );
            }
        }

        public void DeleteZoomPosition(string editId, int mark)
        {
            try
            {
                if ( IsLocal )
                    this.isimpleEditor7.DeleteZoomPosition(editId, mark) ;
                else
                    this._simpleEditor7Proxy.DeleteZoomPosition( editId, mark );
            }
            catch ( System.Net.Sockets.SocketException e )
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException( e.Message, e );
            }
        }

        public void DeleteZoomPositions(string editId, int startMark, int endMark)
        {
            try
            {
                if ( IsLocal )
                    this.isimpleEditor7.DeleteZoomPositions(editId, startMark, endMark) ;
                else
                    this._simpleEditor7Proxy.DeleteZoomPositions( editId, startMark, endMark );
            }
            catch ( System.Net.Sockets.SocketException e )
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException( e.Message, e );
            }
        }

        public string GetZoomPositions(string editId, int startMark, int endMark)
        {
            string retnStr = String.Empty;
            try
            {
                // Returns the editor's string for the mark range. On a socket error the catch
                // throws before this value can be returned.
                if ( IsLocal )
                    retnStr = this.isimpleEditor7.GetZoomPositions(editId, startMark, endMark) ;
                else
                    retnStr = this._simpleEditor7Proxy.GetZoomPositions( editId, startMark, endMark );
            }
            catch ( System.Net.Sockets.SocketException e )
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException( e.Message, e );
            }
            return retnStr;
        }
        //--------------------------ISimpleEditor7 Members-----------------------------CropEngine zoom
        
        //--------------------------ITrackEditor3 Members-----------------------------GetTrackUUID

        public string GetTrackUuid(string typeSpec, int trackIndex)
        {
            string retnStr = String.Empty;
            try
            {
                // trackIndex goes to the ITrackEditor3 views without any range check in this
                // class.
                if ( IsLocal )
                    retnStr = this.itrackEditor3.GetTrackUuid(typeSpec, trackIndex) ;
                else
                    retnStr = this._trackEditor3Proxy.GetTrackUuid( typeSpec, trackIndex );
            }
            catch ( System.Net.Sockets.SocketException e )
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException( e.Message, e );
            }
            
            return retnStr;
        }

		//--------------------------ITrackEditor3 Members-----------------------------GetTrackUUID
		//--------------------------17PF1 ISimpleEditor8 Members-----------------------media_props [MultiTrack Asset Support]
		public void GetTrackIndexFromEmbeddedMapping(int iMoviePos, int iSrcTrackIndex, out int pTrackIndex)
		{
			try
			{
				// pTrackIndex is an out parameter filled only by the editor. On a socket error the
				// method throws instead.
				if (IsLocal)
					this.isimpleEditor8.GetTrackIndexFromEmbeddedMapping(iMoviePos, iSrcTrackIndex, out pTrackIndex);
				else
					this._simpleEditor8Proxy.GetTrackIndexFromEmbeddedMapping(iMoviePos, iSrcTrackIndex, out pTrackIndex);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
			}
		}

		public bool EventAtPosHasEmbeddedMapping(int iMoviePos) 
		{
			bool retnVal = false;
			try
			{
				// The local result goes through Convert.ToBoolean, so a numeric result maps any
				// nonzero value to true: for example, 1 and -1 both give true, and 0 gives false.
				// The proxy already returns a bool.
				if (IsLocal)
					retnVal = Convert.ToBoolean(this.isimpleEditor8.EventAtPosHasEmbeddedMapping(iMoviePos));
				else
					retnVal = this._simpleEditor8Proxy.EventAtPosHasEmbeddedMapping(iMoviePos);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
			}
			return retnVal;
		}

		public string GetAudioMapXmlString()  
		{
			try
			{
				// Returns straight from inside the try. The catch always throws, so no return
				// statement follows it.
				if (IsLocal)
					return this.isimpleEditor8.GetAudioMapXmlString();
				else
					return this._simpleEditor8Proxy.GetAudioMapXmlString();
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
			}
		}
		public void GetAudioTrackMapping(int iMoviePos, int iTrackIndex, out string  strPrimaryTag, out string  strSecondaryTag, out bool  bPlaySilence) 
		{
			try
			{
				if (IsLocal)
				{
					// The COM call reports the silence flag as an int, and only the value 1 maps
					// to true. For example, 1 gives true, while 0 or -1 gives false.
					int nPlaySilence = 0;
					this.isimpleEditor8.GetAudioTrackMapping(iMoviePos, iTrackIndex, out strPrimaryTag, out strSecondaryTag, out nPlaySilence);
					bPlaySilence = (nPlaySilence == 1) ? true : false;
				}
				else
					this._simpleEditor8Proxy.GetAudioTrackMapping(iMoviePos, iTrackIndex, out strPrimaryTag, out strSecondaryTag, out bPlaySilence);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
			}
		}
		public void SetAudioTrackMapping(int iMoviePos, int iTrackIndex, string  strPrimaryTag, string  strSecondaryTag, bool bPlaySilence) 
		{
			try
			{
				// The bool is sent to the COM editor as 1 or 0, matching the int flag that
				// GetAudioTrackMapping reads back. The proxy takes the bool directly.
				if (IsLocal)
					this.isimpleEditor8.SetAudioTrackMapping(iMoviePos, iTrackIndex, strPrimaryTag, strSecondaryTag, bPlaySilence ? 1 : 0);
				else
					this._simpleEditor8Proxy.SetAudioTrackMapping(iMoviePos, iTrackIndex, strPrimaryTag, strSecondaryTag, bPlaySilence);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
			}

		}
		//--------------------------17PF1 ISimpleEditor8 Members-----------------------------media_props [MultiTrack Asset Support]
	}
}
