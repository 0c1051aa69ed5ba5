/*
 * Wraps an IDVCapture object and forwards every interface call to it unchanged, adding trace
 * logging of arguments and out values and turning a SocketException from the call into a
 * RemotingTimeoutException that keeps the socket error as its inner exception. The constructor
 * stores the wrapped object and the parent that owns this wrapper, then sets up a 30-second timer
 * that renews the wrapped object's remoting lease while it is active and near expiry. Dispose
 * tells the parent to remove this wrapper, stops the timer, drops the lease references and
 * disposes the wrapped object; the finalizer only marks the instance disposed. Forwarding calls
 * are valid only before Dispose, which clears idvCapture to null.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Proxies;
using System.Runtime.InteropServices;
using System.Timers;
using System.Runtime.Remoting;

using IxmeZo.Utility.ServerUtil;


namespace IxmeZo.Mseries.DVCapture
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through the interfaces it
    /// implements, here IDVCapture, under the fixed CLSID given by the Guid.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A4BA5532-7801-4476-9874-F9F09DF7466E")]
    public class DVCaptureProxy : IDVCapture
   {    
        #region Private properties

        /// <summary>
        /// The wrapped capture object that every interface method forwards to; set once in the
        /// constructor and set to null by Dispose(true) after its own Dispose has been called.
        /// </summary>
        private IDVCapture idvCapture;
        /// <summary>
        /// Raises OnTimedEvent every 30 seconds, but is enabled only when SetupLeaseTimer manages
        /// to reach a lease for idvCapture.
        /// </summary>
        private System.Timers.Timer leaseTimer;
        /// <summary>
        /// Remoting proxy behind idvCapture, its transparent proxy and that object's lease are
        /// looked up once in SetupLeaseTimer; if any step yields null the later ones stay null and
        /// the timer stays off.
        /// </summary>
        private System.Runtime.Remoting.Proxies.RealProxy realProxy;
        private Object transparentProxy;
        /// <summary>
        /// Read on every timer tick; while it is null no renewal is attempted.
        /// </summary>
        private System.Runtime.Remoting.Lifetime.ILease ilease;
        private int systemTimeout;

        /// <summary>
        /// Guards Dispose(bool) so the cleanup runs at most once, whichever of Dispose or the
        /// finalizer reaches it first.
        /// </summary>
        private bool disposed = false;

        private IProxyParent proxyParent = null;

        /// <summary>
        /// One static logger shared by all instances; each method checks IsTraceEnabled first so
        /// the argument arrays and parameter strings are built only when tracing is on.
        /// </summary>
        private static NLog.Logger traceLogger = NLog.LogManager.GetCurrentClassLogger();
        
        #endregion

        /// <summary>
        /// Neither argument is checked for null: a null proxyParent only skips deregistration on
        /// Dispose, and a null idvCapture leaves the lease timer disabled because SetupLeaseTimer
        /// swallows whatever the lookup does.
        /// </summary>
        public DVCaptureProxy(int systemTimeout, IDVCapture idvCapture, IProxyParent proxyParent)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { systemTimeout, idvCapture }));

            this.systemTimeout = systemTimeout;
            this.idvCapture = idvCapture;

            this.proxyParent = proxyParent;   // Level above me, needs to deregister me - the interface (e.g., core components)

            SetupLeaseTimer();  // renew the lease if still in use
        }

        /// <summary>
        /// Finalizer path: Dispose(false) releases nothing and only sets the disposed flag, so in
        /// this case the parent is not told and idvCapture is not disposed.
        /// </summary>
        ~DVCaptureProxy()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            Dispose(false);
        }

        /// <summary>
        /// Full cleanup through Dispose(true), then finalization is suppressed since the finalizer
        /// would have nothing left to do.
        /// </summary>
        public void Dispose()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposeManagedResources is true when called from Dispose() and false from the finalizer;
        /// only the true path releases anything, and any call after the first finds disposed set
        /// and returns without work.
        /// </summary>
        protected void Dispose(bool disposeManagedResources)
        {
            if (traceLogger.IsTraceEnabled)
               traceLogger.Trace(ServerUtil.GetParametersString(new object[] { disposeManagedResources }));

           if (!this.disposed)
           {
              // If disposing equals true, dispose all managed 
              // and unmanaged resources.
              if (disposeManagedResources)
              {
                 // Tell the parent that we are gone
                 if (this.proxyParent != null)
                 {
                    // The parent is told before the timer and wrapped object are torn down, and
                    // the reference is then cleared so this wrapper no longer holds on to the
                    // parent.
                    this.proxyParent.RemoveProxyChild(this);
                    this.proxyParent = null;
                 }

                 // Dispose managed resources.
                 leaseTimer.Enabled = false;

                 // The timer is disabled just above before being disposed so no new Elapsed events
                 // are raised; any exception from its Dispose is ignored so the rest of the
                 // cleanup still runs.
                 try
                 {
                    this.leaseTimer.Dispose();
                 }
                 catch
                 {
                 }

                 // With the proxy and lease references dropped, a timer tick that runs after this
                 // point finds ilease null and renews nothing.
                 this.leaseTimer = null;
                 this.realProxy = null;
                 this.transparentProxy = null;
                 this.ilease = null;

                 try
                 {
                    // Any exception from the wrapped object's Dispose, socket errors included, is
                    // swallowed so the field is still cleared and disposed still gets set.
                    this.idvCapture.Dispose();
                 }
                 catch
                 {
                 }

                 this.idvCapture = null;
              }

              this.disposed = true;
           }
        }
        
        #region Lease timer

        /// <summary>
        /// Creates the timer disabled, then walks from idvCapture to its RealProxy, the transparent
        /// proxy and its lifetime lease, enabling the timer only when every step yields non-null.
        /// Any exception along the way is swallowed, leaving the timer created but off, so a
        /// wrapped object without a reachable lease simply never gets renewals.
        /// </summary>
        private void SetupLeaseTimer()
        {
            // Renew lease for active objects, for duffers forget'em
            try
            {
                this.leaseTimer = new System.Timers.Timer();
                this.leaseTimer.Interval = 30000;  // 30 seconds
                //  Hook up the Elapsed event for the timer. 
                this.leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                this.leaseTimer.Enabled = false;   // Timer is disabled on start

                this.realProxy = System.Runtime.Remoting.RemotingServices.GetRealProxy(this.idvCapture);
                
                if (this.realProxy != null)
                {
                    this.transparentProxy = this.realProxy.GetTransparentProxy();

                    if (this.transparentProxy != null)
                    {
                        // The cast requires the transparent proxy to be a MarshalByRefObject; if
                        // it is not, the InvalidCastException is caught below and the timer stays
                        // off.
                        this.ilease = (ILease)((MarshalByRefObject)this.transparentProxy).GetLifetimeService();
                        
                        if (this.ilease != null)
                        {
                            this.leaseTimer.Enabled = true;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a timer thread every 30 seconds and renews only a lease that is still active and
        /// has 60 seconds or less left, asking for two more minutes; exceptions on a tick are
        /// swallowed and the next tick tries again.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                if (this.ilease != null)
                {
                    // Check to see if this is active, if lease is expiring (1 minute) 
                    TimeSpan newTime = this.ilease.CurrentLeaseTime;
                    double CurrentLeaseSecondsRemaining = newTime.TotalSeconds;
                    LeaseState leaseState = this.ilease.CurrentState;

                    // With ticks on schedule the 30-second interval cannot step over this
                    // 60-second window: 75 s left at one tick gives no renewal, 45 s left at the
                    // next triggers Renew.
                    if (leaseState == LeaseState.Active && CurrentLeaseSecondsRemaining <= 60)
                    {
                        this.ilease.Renew(System.TimeSpan.FromMinutes(2));  // Renew for 2 more minutes
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Every forwarding method below has this shape: trace the arguments, call idvCapture, and
        /// rethrow a SocketException as RemotingTimeoutException carrying the same message; all
        /// other exceptions pass through unchanged.
        /// </summary>
        public void SetPreviewWindowForeground()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.SetPreviewWindowForeground();
            }
            catch (SocketException ex)
            {
                // Only SocketException is translated, so callers that catch
                // RemotingTimeoutException also see network failures of the wrapped call there,
                // with the socket error as InnerException.
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// duration is passed on as the same object, with no conversion or check in this wrapper.
        /// </summary>
        public void FixedLengthImport(string uml, string sysVideoFmt, object duration)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { uml, sysVideoFmt, duration }));

            try
            {
                this.idvCapture.FixedLengthImport(uml, sysVideoFmt, duration);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The window handle travels as an int and is forwarded unchanged.
        /// </summary>
        public void SetPreviewWindowMessageDrain(int hwndMessageWindow)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { hwndMessageWindow }));

            try
            {
                this.idvCapture.SetPreviewWindowMessageDrain(hwndMessageWindow);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Out-parameter methods trace their result only after a successful call; when the call
        /// throws, no returning line is logged.
        /// </summary>
        public void GetXfrResult(out int xfrHR)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetXfrResult(out xfrHR);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { xfrHR }));
        }

        /// <summary>
        /// Returns exactly what the wrapped object returns, null included; the local starts at null
        /// but is always overwritten unless the call throws.
        /// </summary>
        public object GetPreviewWindowHandle()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            object hwndPreview = null;

            try
            {
                hwndPreview = this.idvCapture.GetPreviewWindowHandle();
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { hwndPreview }));

            return hwndPreview;
        }

        public void GetFrameRate(out int frameRate)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetFrameRate(out frameRate);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { frameRate }));
        }

        /// <summary>
        /// connected is whatever int the wrapped call produced; this wrapper does not interpret its
        /// value.
        /// </summary>
        public void IsDeviceConnected(out int connected)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.IsDeviceConnected(out connected);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { connected }));
        }

        public void GetDroppedFrames(out int dropped)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetDroppedFrames(out dropped);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { dropped }));
        }

        /// <summary>
        /// withPreview is forwarded as given; no range or flag check is made here.
        /// </summary>
        public void FastForward(int withPreview)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { withPreview }));

            try
            {
                this.idvCapture.FastForward(withPreview);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// speed is forwarded as given, so any limit on it belongs to the wrapped implementation.
        /// </summary>
        public void ShuttleForward(int speed)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { speed }));

            try
            {
                this.idvCapture.ShuttleForward(speed);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void Pause(int freezeOnly)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { freezeOnly }));

            try
            {
                this.idvCapture.Pause(freezeOnly);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Both out values come from one wrapped call and are traced together after it succeeds.
        /// </summary>
        public void GetSeekResult(out int isSeeking, out int seekHR)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetSeekResult(out isSeeking, out seekHR);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { isSeeking, seekHR }));
        }

        public void ShuttleReverse(int speed)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { speed }));

            try
            {
                this.idvCapture.ShuttleReverse(speed);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void GetDeviceMode(out int mode)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetDeviceMode(out mode);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { mode }));
        }

        /// <summary>
        /// timecode is filled by the wrapped call; across COM it arrives as a BSTR, as the
        /// interface declares.
        /// </summary>
        public void GetTimecode(out string timecode)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetTimecode(out timecode);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { timecode }));
        }

        /// <summary>
        /// Initialize and InitializeEx forward bimport unchanged; this wrapper keeps no state about
        /// whether either has been called.
        /// </summary>
        public void Initialize(int bimport)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { bimport }));

            try
            {
                this.idvCapture.Initialize(bimport);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Fills timecode from its own wrapped call in the same way as GetTimecode.
        /// </summary>
        public void GetRemaining(out string timecode)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetRemaining(out timecode);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { timecode }));
        }

        /// <summary>
        /// uml is forwarded as the same string reference, null included.
        /// </summary>
        public void Export(string uml)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { uml }));

            try
            {
                this.idvCapture.Export(uml);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void ProvidesPreview()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.ProvidesPreview();
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void InitializeEx(int bimport, int preview)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { bimport, preview }));

            try
            {
                this.idvCapture.InitializeEx(bimport, preview);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void SetPreviewWindowStyleEx(int wsStyle)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { wsStyle }));

            try
            {
                this.idvCapture.SetPreviewWindowStyleEx(wsStyle);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Run and Stop take no arguments, so their trace calls log an empty message.
        /// </summary>
        public void Run()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.Run();
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void Stop()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.Stop();
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void SingleFrameMove(int forward)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { forward }));

            try
            {
                this.idvCapture.SingleFrameMove(forward);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void SetHostFormat(int format)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { format }));

            try
            {
                this.idvCapture.SetHostFormat(format);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void SetParentWindow(int hwndParent)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { hwndParent }));

            try
            {
                this.idvCapture.SetParentWindow(hwndParent);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void GetDeviceFormat(out int format)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetDeviceFormat(out format);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { format }));
        }

        /// <summary>
        /// All five values are traced in argument order and forwarded unchanged; visible is an int
        /// here, not a bool.
        /// </summary>
        public void SetPreviewWindowPos(int left, int top, int width, int height, int visible)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { left, top, width, height, visible }));

            try
            {
                this.idvCapture.SetPreviewWindowPos(left, top, width, height, visible);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void Import(string uml, string sysVideoFmt)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { uml, sysVideoFmt }));

            try
            {
                this.idvCapture.Import(uml, sysVideoFmt);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void SetPreviewWindowStyle(int wsStyle)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { wsStyle }));

            try
            {
                this.idvCapture.SetPreviewWindowStyle(wsStyle);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void SetPreviewWindowOwner(int hwndOwner)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { hwndOwner }));

            try
            {
                this.idvCapture.SetPreviewWindowOwner(hwndOwner);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// timecode is an object here but a string in GetTimecode; this method forwards it without
        /// converting between the two.
        /// </summary>
        public void SeekTimecode(object timecode)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { timecode }));

            try
            {
                this.idvCapture.SeekTimecode(timecode);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void Rewind(int withPreview)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { withPreview }));

            try
            {
                this.idvCapture.Rewind(withPreview);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Like the other forwarders it adds only tracing and SocketException translation, with no
        /// state or checks of its own.
        /// </summary>
        public void GetProgress(out int progress)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                this.idvCapture.GetProgress(out progress);
            }
            catch (SocketException ex)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { progress }));
        }
    }
}
