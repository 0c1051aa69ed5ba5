/*
 * Wraps a host browser object, usually reached over .NET Remoting, so that callers hold one local
 * object implementing IHostBrowser. Each forwarding member except the LocalHost property catches
 * SocketException from the wrapped call and rethrows it as RemotingTimeoutException, with the
 * socket error as the inner exception. Callers can then treat a lost connection as a remoting
 * timeout, while other exceptions pass through unchanged. The constructor stores the wrapped
 * object and sets up a 30-second timer that keeps the remote object's lease alive. Dispose stops
 * that timer and disposes the wrapped object.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;
using System.Timers;
using NLog;
using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.TransferQueue
{
	/// <summary>
	/// HostBrowserProxy - proxy for the Host Browser components including: PluginManager, Locator, FileBrowser, DirectoryBrowser, and AssetBrowser
	/// the interfaces contained in the HostBrowser
	/// </summary>
	[Guid("970C4DBF-C40F-492b-8DB3-D4FAAA88C91C")]
	public class HostBrowserProxy:IHostBrowser, IDisposable
	{
        /// <summary>
        /// Shared by all instances; every trace call checks IsTraceEnabled first, so parameter
        /// strings are built only when tracing is on.
        /// </summary>
        private static Logger traceLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The object every member forwards to; it is set once in the constructor and cleared by
        /// Dispose(true).
        /// </summary>
        private IHostBrowser _hostBrowser = null;
        /// <summary>
        /// Raises OnTimedEvent every 30 seconds, but only after SetupLeaseTimer has found a lease;
        /// otherwise it stays disabled.
        /// </summary>
        private System.Timers.Timer leaseTimer = null;
        /// <summary>
        /// Remoting objects found behind _hostBrowser by SetupLeaseTimer; they stay null if any
        /// step of that lookup yields nothing or throws.
        /// </summary>
        private RealProxy realProxy = null;
        private object transparentProxy = null;
        /// <summary>
        /// The lease whose remaining time OnTimedEvent checks and renews; while it is null, the
        /// timer ticks do nothing.
        /// </summary>
        private ILease ilease = null;
        private int systemTimeout = 0;

        /// <summary>
        /// Set once Dispose has run with either argument, so any later Dispose call skips all
        /// cleanup.
        /// </summary>
        private bool disposed = false;
        /// <summary>
		/// HostBrowserProxy - proxy for the Host Browser components including: PluginManager, Locator, FileBrowser, DirectoryBrowser, and AssetBrowser
		/// the interfaces contained in the HostBrowser
		/// </summary>
        public HostBrowserProxy(int systemTimeout, IHostBrowser ihostBrowser)
		{
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout, ihostBrowser));
           this.systemTimeout = systemTimeout;

            _hostBrowser = ihostBrowser;

            // Must run after _hostBrowser is assigned, because SetupLeaseTimer looks up the
            // remoting proxy behind that field.
            SetupLeaseTimer();
        }

        /// <summary>
        /// Runs only if Dispose() was never called, since Dispose() suppresses finalization. It
        /// passes false, so the timer and the wrapped object, which may already be finalized, are
        /// left alone and only the disposed flag is set.
        /// </summary>
        ~HostBrowserProxy()
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            Dispose(false);
        }
        
        public void Dispose()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            Dispose(true);
            // After an explicit dispose the finalizer has nothing left to do, so it is taken off
            // the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shared by Dispose() and the finalizer. True releases the timer, the proxy references and
        /// the wrapped object, while false only marks the instance disposed.
        /// </summary>
        protected void Dispose(Boolean disposeManagedResources)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(disposeManagedResources));

            if (!this.disposed)     // IMPORTANT!!! - to prevent recursive calls
            {
                // Managed cleanup runs only on the explicit path. A second explicit call never
                // reaches it, because the flag above is already set and leaseTimer would already
                // be null.
                if (disposeManagedResources)
                {
                    // Stop and dispose of the lease timer
                    leaseTimer.Enabled = false;
                    // Enabled is cleared just before this call so that no new Elapsed events are
                    // raised while the timer is torn down.
                    leaseTimer.Dispose();
                    leaseTimer = null;

                    // Clearing the lease reference makes any tick that still arrives find a null
                    // lease and do nothing.
                    realProxy = null;
                    transparentProxy = null;
                    ilease = null;

                    // Errors from the wrapped object's Dispose, for example from a broken remote
                    // connection, are swallowed. The reference is still cleared and the flag still
                    // set.
                    try
                    {
                        _hostBrowser.Dispose();
                    }
                    catch { }

                    _hostBrowser = null;
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Creates the renewal timer, then walks from the wrapped object to its real proxy,
        /// transparent proxy and lease. The timer is enabled only if every step yields a non-null
        /// value. Any exception along the way is swallowed, leaving the timer created but disabled,
        /// so the wrapper still forwards calls but never renews a lease.
        /// </summary>
        private void SetupLeaseTimer()
        {
            try
            {
                // Create a timer and set a 30 second interval.
                leaseTimer = new System.Timers.Timer();
                // 30000 ms is 30 seconds; together with the 60-second threshold in OnTimedEvent, a
                // lease is checked at least twice during its last minute.
                leaseTimer.Interval = 30000;

                // Hook up the Elapsed event for the timer.
                leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);

                // Kept off until a lease is found, so ticks never run before the lookup below has
                // finished.
                leaseTimer.Enabled = false;

                // If no real proxy is returned, the lookup stops here and the timer remains
                // disabled.
                realProxy = RemotingServices.GetRealProxy(_hostBrowser);

                if (realProxy != null)
                {
                    transparentProxy = realProxy.GetTransparentProxy();

                    if (transparentProxy != null)
                    {
                        // GetLifetimeService is called through the transparent proxy, so the lease
                        // returned belongs to the wrapped remote object, not to this wrapper.
                        ilease = (ILease)((MarshalByRefObject)transparentProxy).GetLifetimeService();

                        if (ilease != null)
                            leaseTimer.Enabled = true;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Renews only an active lease that has 60 seconds or less remaining, extending it to two
        /// minutes. A tick that sees 45 seconds left renews it to 120 seconds. A tick that sees 90
        /// seconds does nothing, and the next tick 30 seconds later sees about 60 and renews.
        /// Exceptions, such as one from an unreachable remote object, are swallowed, so the timer
        /// keeps running.
        /// </summary>
        private void OnTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            try
            {
                if (ilease != null)
                {
                    TimeSpan leaseTimeLeft = ilease.CurrentLeaseTime;
                    double secondsLeft = leaseTimeLeft.TotalSeconds;
                    LeaseState leaseState = ilease.CurrentState;
                    // Leases in any state other than Active are left alone, whatever time they
                    // report.
                    if (leaseState == LeaseState.Active && secondsLeft <= 60)
                    {
                        ilease.Renew(TimeSpan.FromMinutes(2));
                    }
                }
            }
            catch { }
        }

        public string LocalHost
        {
            // Unlike the other members, this getter does not translate SocketException, so socket
            // errors reach the caller as they are.
            get { return _hostBrowser.LocalHost; }
        }
        public bool ConnectDrive(string drive, string user, string password, string domain, bool encrypted)
        {
           // Only the drive is traced, so user, password and domain stay out of the log.
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(drive));

            // Placeholder only: it is replaced by the wrapped result, or never returned because an
            // exception propagates.
            bool retval = false;
            try
            {
                retval = _hostBrowser.ConnectDrive(drive, user, password, domain, encrypted);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                // The socket message and the SocketException itself are carried over, so a caller
                // catching RemotingTimeoutException can still read InnerException for the socket
                // error code.
                throw new RemotingTimeoutException(socketException.Message,socketException);
            }

            return retval;
        }

        public void CreateDirectory(string path)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            try
            {
                // The call returns nothing, so success simply means that no exception came back
                // from the wrapped object.
                _hostBrowser.CreateDirectory(path);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        public void DeleteDirectory(string path)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            try
            {
                _hostBrowser.DeleteDirectory(path);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        public void DeleteFile(string path)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            try
            {
                _hostBrowser.DeleteFile(path);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        /// <summary>
        /// Like FileExists, this logs its result on return; most other members log only their
        /// arguments.
        /// </summary>
        public bool DirectoryExists(string path)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            bool retval = false;
            try 
            {
                retval = _hostBrowser.DirectoryExists(path);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

           if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + retval);

            return retval;
        }

        public bool FileExists(string path)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            bool retval = false;
            try 
            {
                retval = _hostBrowser.FileExists(path);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

           if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + retval);

            return retval;
        }
 
        /// <summary>
        /// FtpAbort, FtpDownload, FtpUpload, FtpStatus and GetDrives write no trace entries and
        /// only translate socket errors.
        /// </summary>
        public void FtpAbort(Int32 token)
        {
            try 
            {
                _hostBrowser.FtpAbort(token);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }
        
        /// <summary>
        /// User, password, domain and the encrypted flag are passed straight through, and the Int32
        /// result is returned as the wrapped call produced it.
        /// </summary>
        public Int32 FtpDownload(string srcUri, string fileUri, string options, string user, string password, string domain, bool encrypted)
        {
            Int32 retVal = 0;
            try
            {
                retVal = _hostBrowser.FtpDownload(srcUri, fileUri, options, user, password, domain, encrypted);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public Int32 FtpUpload(string fileUri, string destUri, string options, string user, string password, string domain, bool encrypted)
        {
            Int32 retVal = 0;
            try
            {
                retVal = _hostBrowser.FtpUpload(fileUri, destUri, options, user, password, domain, encrypted);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public void FtpStatus(Int32 token, out int state, out uint errCode, out int curRate, out int percent)
        {
            try
            {
                // The four out values are whatever the wrapped call assigns. If that call throws,
                // this method exits by exception and the caller gets none of them.
                _hostBrowser.FtpStatus(token, out state, out errCode, out curRate, out percent);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        /// <summary>
        /// Results are typed object and returned as received, without inspection or conversion.
        /// </summary>
        public object GetDirectories(string path)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            object retVal = null;
            try
            {
                retVal = _hostBrowser.GetDirectories(path);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public object GetDirectoryProperty(string path, string propertySpec)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path, propertySpec));

            object retVal = null;
            try
            {
                retVal = _hostBrowser.GetDirectoryProperty(path, propertySpec);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public object GetDrives()
        {
            object retVal = null;
            try
            {
                retVal = _hostBrowser.GetDrives();
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public object GetDriveProperty(string drive, string propertySpec)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(drive, propertySpec));

            object retVal = null;
            try
            {
                retVal = _hostBrowser.GetDriveProperty(drive, propertySpec);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public object GetFiles(string path, string extensions)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path, extensions));

            object retVal = null;
            try
            {
                retVal = _hostBrowser.GetFiles(path, extensions);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public object GetFileProperty(string path, string propertySpec)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path, propertySpec));

            object retVal = null;
            try
            {
                retVal = _hostBrowser.GetFileProperty(path, propertySpec);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public void MoveDirectory(string path, string newPath)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path, newPath));

            try
            {
                _hostBrowser.MoveDirectory(path, newPath);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        public void MoveFile(string path, string newPath)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path, newPath));

            try
            {
                _hostBrowser.MoveFile(path, newPath);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        /// <summary>
        /// Renaming takes a new name where MoveDirectory takes a new path; both are forwarded
        /// without change.
        /// </summary>
        public void RenameDirectory(string path, string newName)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path, newName));

            try
            {
                _hostBrowser.RenameDirectory(path, newName);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        public void RenameFile(string path, string newName)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path, newName));

            try
            {
                _hostBrowser.RenameFile(path, newName);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        public bool StreamRead(string path, out byte[] buf)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            // Preset to null, then overwritten by the wrapped call's out value. On a socket error
            // the method throws instead of returning.
            buf = null;
            bool retval = false;

            try
            {
                retval = _hostBrowser.StreamRead(path, out buf);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retval;
        }

        /// <summary>
        /// The overload with credentials also traces only the path, keeping user, password and
        /// domain out of the log.
        /// </summary>
        public bool StreamRead(string path, out byte[] buf, string user, string password, string domain, bool encrypted)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            buf = null;
            bool retval = false;

            try
            {
                retval = _hostBrowser.StreamRead(path, out buf, user, password, domain, encrypted);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retval;
        }

        public bool StreamWrite(string path, byte[] buf)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            bool retVal = false;
            try
            {
                // The whole buffer goes to the wrapped object in one call, and its bool result is
                // returned as is.
                retVal = _hostBrowser.StreamWrite(path, buf);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }

        public bool StreamWrite(string path, byte[] buf, string user, string password, string domain, bool encrypted)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(path));

            bool retVal = false;
            try
            {
                retVal = _hostBrowser.StreamWrite(path, buf, user, password, domain, encrypted);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            return retVal;
        }
	}
}
