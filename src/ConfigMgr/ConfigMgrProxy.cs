/*
 * Wraps an IConfigMgr, normally a .NET Remoting proxy to the config manager, and forwards each
 * interface call to it unchanged. Each forwarded call is traced at trace level, and a
 * SocketException from the call is rethrown as RemotingTimeoutException, so callers see one
 * exception type when the connection fails. A 30-second timer keeps the remote object's lifetime
 * lease renewed for as long as this wrapper is alive. The constructor captures user credentials
 * from the creating thread's call context, and SetConfigXml puts them back into the context around
 * its own call. Disposal detaches the wrapper from its IProxyParent, stops the timer and disposes
 * the wrapped object.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Timers;
using IxmeZo.Mseries.Security;
using IxmeZo.Utility.ServerUtil;
using Timer = System.Timers.Timer;

namespace IxmeZo.Mseries.ConfigMgr
{
    /// <summary/>
    [Guid("2774B07E-DAB8-47ba-AF72-3B12EE4166FB")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ConfigMgrProxy : IConfigMgr, IDisposable
    {
        /// <summary>
        /// Target of every forwarded call, and the object whose remoting lease leaseTimer keeps
        /// alive. It is set to null on Dispose.
        /// </summary>
        IConfigMgr iconfigMgr = null;
        Timer leaseTimer = null;
        /// <summary>
        /// realProxy and transparentProxy are only steps on the way to ilease in SetupLeaseTimer.
        /// They stay null when the wrapped object is not a remoting proxy.
        /// </summary>
        RealProxy realProxy = null;
        object transparentProxy = null;
        /// <summary>
        /// The wrapped object's lifetime lease, which is polled and renewed by OnTimedEvent. When
        /// it is null, the timer tick does nothing.
        /// </summary>
        ILease ilease = null;
        int systemTimeout = 0;

        private static NLog.Logger traceLogger = NLog.LogManager.GetCurrentClassLogger();
        private bool disposed;
        /// <summary>
        /// Owner that tracks this proxy. It is told to remove this child on Dispose and then
        /// cleared, so the removal happens at most once.
        /// </summary>
        private IProxyParent proxyParent;

        /// <summary/>
        public ConfigMgrProxy(int systemTimeout, IConfigMgr iconfigMgr, IProxyParent proxyParent)
        {
            // The guard avoids building the parameter string when tracing is off. Every method
            // below follows the same pattern.
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { systemTimeout, iconfigMgr }));
            }

            this.systemTimeout = systemTimeout;
            this.iconfigMgr = iconfigMgr;
            this.proxyParent = proxyParent;

            // Save user credentials for use during function call into config (e.g. role/revision change functions that require change credentials)
            _userCredentials = (UserCredentials2)CallContext.GetData("UserCredentials");

            // Must run after iconfigMgr is assigned, because SetupLeaseTimer looks up the real
            // proxy from that field.
            SetupLeaseTimer();
        }
        /// <summary/>
        ~ConfigMgrProxy()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }
            
            // Passes false, so the finalizer only marks the object disposed. The parent, timer and
            // remote object are left alone on the finalizer thread, where they may already be
            // finalized.
            Dispose(false);
        }
        /// <summary/>
        public void Dispose()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }
            
            Dispose(true);
            // Managed cleanup has already been done, so the finalizer would add nothing.
            GC.SuppressFinalize(this);
        }
        /// <summary/>
        protected void Dispose(bool disposeManagedResources)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!this.disposed)
            {
                if (disposeManagedResources)
                {
                    if (this.proxyParent != null)
                    {
                        // The parent is detached first, so it stops handing out or tracking this
                        // proxy before the remote object is released.
                        this.proxyParent.RemoveProxyChild(this);
                        this.proxyParent = null;
                    }

                    // The timer is disabled before it is disposed, so no further lease renewals
                    // are started. The lease references are then dropped.
                    leaseTimer.Enabled = false;
                    leaseTimer.Dispose();
                    leaseTimer = null;
                    realProxy = null;
                    transparentProxy = null;
                    ilease = null;

                    try
                    {
                        // Exceptions are swallowed so that an unreachable or already released
                        // remote object cannot stop disposal from completing and setting the
                        // disposed flag.
                        iconfigMgr.Dispose();
                    }
                    catch ( Exception ignore ) {}

                    iconfigMgr = null;
                }
                this.disposed = true;
            }
        }

        private void SetupLeaseTimer()
        {
            try
            {
                // The timer is created disabled. It is switched on only when a lease is actually
                // found, so a plain in-process IConfigMgr never ticks.
                leaseTimer                  = new Timer();
                leaseTimer.Interval         = 30000;
                leaseTimer.Elapsed          += new ElapsedEventHandler(OnTimedEvent);
                leaseTimer.Enabled          = false;

                // RemotingServices.GetRealProxy returns null for an object that is not a
                // transparent proxy. In that case the chain ends here and the timer stays off.
                realProxy = RemotingServices.GetRealProxy(iconfigMgr);
                if (realProxy != null)
                {
                    transparentProxy = realProxy.GetTransparentProxy();
                    if (transparentProxy != null)
                    {
                        // Called on the transparent proxy, GetLifetimeService returns the lease of
                        // the object on the remote side.
                        ilease = (ILease)((MarshalByRefObject)transparentProxy).GetLifetimeService();
                        if (ilease != null)
                        {
                            leaseTimer.Enabled = true;
                        }
                    }
                }
            }
            catch ( Exception ignore ) {}
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                if (ilease != null)
                {
                    System.TimeSpan currentLease = ilease.CurrentLeaseTime;
                    double totalSeconds = currentLease.TotalSeconds;
                    LeaseState currentState = ilease.CurrentState;
                    // The check runs every 30 s, and 60 s is twice that, so an active lease is
                    // always caught before it can run out between ticks. Example: at 55 s
                    // remaining, Renew(2 minutes) raises it to about 120 s. The next ticks see
                    // about 90 s and 60 s; the 60 s tick renews again. Expired or renewing leases
                    // are left alone.
                    if ((currentState == LeaseState.Active) && (totalSeconds <= 60))
                    {
                        // Renew lease, so proxy object will stay alive after lease's initial time period expires.
                        ilease.Renew(System.TimeSpan.FromMinutes(2));
                    }
                }
            }
            catch ( Exception ignore ) {}
        }

        /// <summary/>
        public void GetDefaultConfigXml( String hint, out String xmlData )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { hint }));
            }

            try
            {
                this.iconfigMgr.GetDefaultConfigXml( hint, out xmlData );
            }
            catch (SocketException e)
            {
                // The SocketException is kept as the inner exception, so the original socket error
                // stays available to callers. Any other exception propagates unchanged.
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { xmlData }));
            }
        }

        /// <summary/>
        public void OnConfigStartup()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.iconfigMgr.OnConfigStartup();
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary/>
        public void GetConfigXml( out String xmlData )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.iconfigMgr.GetConfigXml( out xmlData );
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException( e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { xmlData }));
            }
        }

        /// <summary>
        /// Captured once, in the constructor, from the thread that created the proxy. It is used
        /// only by SetConfigXml.
        /// </summary>
        private UserCredentials2 _userCredentials;

        /// <summary/>
        public void SetConfigXml( String xmlData )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { xmlData }));
            }

            try
            {
                // Send user credentials to IsDirty(). BugzID: 14098
                if (_userCredentials != null)
                {
                    // The credentials are placed in the calling thread's call context under the
                    // same name they were read from, just for the duration of the config write.
                    CallContext.SetData("UserCredentials", _userCredentials);
                }

                this.iconfigMgr.SetConfigXml( xmlData );                
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
            finally
            {
                if (_userCredentials != null)
                {
                    // Runs whether SetConfigXml succeeds or fails, so the credentials do not stay
                    // in this thread's call context after the call.
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
        }

        /// <summary/>
        public bool ValidateConfigXml( String xmlData )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { xmlData }));
            }

            // The false default is never returned on failure, because any exception from the call
            // propagates. The result is always the remote call's own answer.
            bool status = false;

            try
            {
                status = this.iconfigMgr.ValidateConfigXml( xmlData );
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + status);
            }
            
            return status;
        }

        /// <summary/>
        public void AllocateChannelByName( String chanName, String ownerName, String ownerUuid, out String chanDefXml )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanName, ownerName, ownerUuid }));
            }

            try
            {
                this.iconfigMgr.AllocateChannelByName( chanName, ownerName, ownerUuid, out chanDefXml );
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { chanDefXml }));
            }
        }

        /// <summary/>
        public void SetConfigAttribute( String xpath, String attribName, object value, bool persist )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { xpath, attribName, value, persist }));
            }

            try
            {
                this.iconfigMgr.SetConfigAttribute( xpath, attribName, value, persist );
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary/>
        public void ReleaseChannelByName( String chanName )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanName }));
            }

            try
            {
                this.iconfigMgr.ReleaseChannelByName( chanName );
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary/>
        public void ReleaseChannel( int chanNum )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum }));
            }

            try
            {
                this.iconfigMgr.ReleaseChannel( chanNum );
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary/>
        public void AllocateChannel( int chanNum, String ownerName, String ownerUuid, out String chanDefXml )
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum, ownerName, ownerUuid }));
            }

            try
            {
                this.iconfigMgr.AllocateChannel( chanNum, ownerName, ownerUuid, out chanDefXml );
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { chanDefXml }));
            }
        }

        /// <summary>
        /// Tell the config manager that the aurora system has gone online or offline.
        /// </summary>
        public void SetSysOfflineEvent(bool offline)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { offline }));
            }

            try
            {
                // Forwards the online/offline flag as given, with the same socket-to-timeout
                // exception mapping as the other methods.
                this.iconfigMgr.SetSysOfflineEvent(offline);
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }
    }
}
