#region Using directives

using System;
using System.Collections;

using System.Security.Permissions;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Proxies;
using NLog;
using System.Timers;

using SS = IxmeZo.Mseries.ScheduleEditor;
using MS = IxmeZo.Mseries.Editor;
using IxmeZo.Utility.ServerUtil;


#endregion

namespace IxmeZo.Mseries.Control
{
    /// <summary>
    /// A proxy for the object that implements ISimpleController.
    /// The System attribute must be applied to the controller object to indicate that .
    /// the proxy must be used when passing the object to a remote computer. 
    /// </summary>
    [System.Runtime.InteropServices.Guid("49AF3C32-D134-4a26-B285-934467947EC4")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class ControlProxy : ISimpleController,   
                                IDisposable,
                                ISimpleController2,
                                ITwoHeadPlayerRecorder,
                                ISimplePlayerRecorder,
                                ISimpleControllerAdmin,
                                IMultiCamRecorder,
                                ISimplePlayerRecorder2,
                                ISimplePlayerRecorder3,
                                ISubchannel,
                                IMultiCamPlayer,
                                IMultiCam3,
                                IUltraZoom,
                                IProxyParent
    {
        /// <summary>
        /// Static, so every ControlProxy instance writes to the same class logger. Each member
        /// checks IsTraceEnabled before building its parameter string, so that formatting is
        /// skipped when tracing is off.
        /// </summary>
        static NLog.Logger traceLogger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is the controller handed in at construction, and every call is forwarded to it. The
        /// typed fields that follow are the same object viewed through its optional interfaces.
        /// </summary>
        private ISimpleController isimpleController = null;
        private ISimpleController2 isimpleController2 = null;
        private ISimpleControllerAdmin isimpleControllerAdmin = null;
        private ISimplePlayerRecorder isimplePlayerRecorder = null;
        private ISimplePlayerRecorder2 isimplePlayerRecorder2 = null;
        private ISimplePlayerRecorder3 isimplePlayerRecorder3 = null;
        private ITwoHeadPlayerRecorder  itwoHeadPlayerRecorder = null;
        private IMultiCamPlayer imultiCamPlayer = null;
        private IMultiCamRecorder imultiCamRecorder = null;
        private IMultiCam3 imultiCam3 = null;
        private ISubchannel isubchannel = null;
        private IUltraZoom izoom = null;
        /// <summary>
        /// This timer renews the remoting lease of the controller. It stays disabled when no lease
        /// can be found.
        /// </summary>
        private System.Timers.Timer leaseTimer = null;
        private RealProxy realProxy = null;
        private object transparentProxy = null;
        private ILease ilease = null;

        private int systemTimeout;
        bool disposed = false;

        /// <summary>
        /// This list holds the editor wrappers handed out by this proxy. They are disposed together
        /// with this proxy, so a caller that forgets to close them does not keep remote objects
        /// alive.
        /// </summary>
        ArrayList proxyChildList = null;

        /// <summary>
        /// This is the owner that registered this proxy as a child. Dispose unregisters from it.
        /// </summary>
        IProxyParent proxyParent = null;

        /// <summary>
        /// When false, Dispose leaves the controller alone and only releases this wrapper, because
        /// someone else is responsible for the controller itself.
        /// </summary>
        private bool isCreateController = true;

#region Setup

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="systemTimeout">default timeout specified by system</param>
        public ControlProxy(int systemTimeout, ISimpleController controller, IProxyParent proxyParent)
        {
            // Only the timeout and the controller are traced here, not the parent.
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout, controller));
            
            this.systemTimeout = systemTimeout;

            // Each "as" cast gives null when the controller does not implement that interface.
            // Calling a member of that interface on this proxy then ends in a
            // NullReferenceException rather than a RemotingTimeoutException. Callers must only use
            // the interfaces the remote controller really supports.
            isimpleController = controller;
            isimpleController2 = controller as ISimpleController2;
            isimpleControllerAdmin = controller as ISimpleControllerAdmin;
            isimplePlayerRecorder = controller as ISimplePlayerRecorder;
            isimplePlayerRecorder2 = controller as ISimplePlayerRecorder2;
            isimplePlayerRecorder3 = controller as ISimplePlayerRecorder3;
            itwoHeadPlayerRecorder  = controller as ITwoHeadPlayerRecorder;
            imultiCamRecorder = controller as IMultiCamRecorder;
            imultiCamPlayer = controller as IMultiCamPlayer;
            imultiCam3 = controller as IMultiCam3;
            isubchannel = controller as ISubchannel;
            izoom = controller as IUltraZoom;
            // The parent is only stored here. This constructor does not add the proxy to the
            // parent's child list; the code that creates the proxy does that, as this class does
            // in AddProxyChild for its own editor wrappers.
            this.proxyParent = proxyParent;
            proxyChildList = new ArrayList();
            
            // Create timer for lease renewal
            // with an interval of 30 seconds
            SetupLeaseTimer();
        }


        /// <summary>
        /// The finalizer path passes false. That touches no other managed object, because the
        /// parent, the timer and the controller may already have been finalized by then.
        /// </summary>
        ~ControlProxy()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            // With false, Dispose only marks the object as disposed, so nothing remote is called
            // from the finalizer thread.
            Dispose(false); // clean up any unmanaged resources
        }


        /// <summary>
        /// Disposes of the resources (other than memory) used by the 
        /// <see cref='IxmeZo.Mseries.Control.ControlProxy'/>.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the timer, the controller and the child wrappers.
            // SuppressFinalize then skips the finalizer, which would have nothing left to do.
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");
            // Call our helper method.
            // Specifying true when disposing explicitly.
            Dispose(true);
            // Tell the garbage collector not to bother calling the
            // destructor/finalizer for this object.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// This method is idempotent. The disposed flag makes every call after the first a no-op,
        /// so CloseChannel followed by Dispose, or a parent disposing an already closed child, is
        /// harmless.
        /// </summary>
        protected void Dispose(bool disposeManagedResources)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(disposeManagedResources));

            if (!this.disposed)
            {
                // The managed cleanup runs only on an explicit Dispose. The order matters:
                // unregister from the parent, stop the lease renewal, release the controller, then
                // the children, then drop the references.
                if (disposeManagedResources)
                {
                    // Remove Proxy from parent
                    if (proxyParent != null)
                    {
                        // The proxy removes itself before any other cleanup, so a parent that is
                        // disposing its children does not find and dispose this proxy a second
                        // time. The reference is cleared so the parent is not called again.
                        proxyParent.RemoveProxyChild(this);
                        proxyParent = null;
                    }
                    // The timer is disabled before it is disposed and before ilease is cleared. An
                    // Elapsed tick already running on a pool thread can still read ilease, but
                    // OnTimedEvent checks it for null and swallows failures.
                    leaseTimer.Enabled = false;
                    leaseTimer.Dispose();
                    leaseTimer = null;
                    // Clean up managed objects
                    
                    try
                    {
                        // Any failure from the remote Dispose is ignored, so the child wrappers
                        // below are still released and the object still ends up marked as
                        // disposed.
                        if(isCreateController)
                            isimpleController.Dispose();
                    }
                    catch
                    {
                    }
                    // The children are released after the controller. Each child's own Dispose may
                    // call RemoveProxyChild on this proxy; DisposeAllProxyChildren has already
                    // taken that child out of the list, so the call is a no-op.
                    DisposeAllProxyChildren();

                    // All references are cleared, so any later call through this proxy fails with
                    // a NullReferenceException instead of reaching a released remote object.
                    isimpleController = null;
                    isimpleController2 = null;
                    isimpleControllerAdmin = null;
                    isimplePlayerRecorder = null;
                    isimplePlayerRecorder2 = null;
                    isimplePlayerRecorder3 = null;
                    itwoHeadPlayerRecorder = null;
                    imultiCamRecorder = null;
                    imultiCamPlayer = null;
                    imultiCam3 = null;
                    isubchannel = null;
                    izoom = null;
                    realProxy = null;
                    transparentProxy = null;
                    ilease = null;
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        /// <summary>
        /// Set this to false before Dispose or CloseChannel when the controller is shared and must
        /// outlive this wrapper. The default is true: the proxy disposes the controller.
        /// </summary>
        public bool IsCreateController
        {
            get
            {
                return isCreateController;
            }
            set
            {
                isCreateController = value;
            }
        }

        /// <summary>
        /// The timer is created disabled and only enabled once a lease object is found. For an
        /// in-process controller, or one without a lifetime lease, no renewal ever runs.
        /// </summary>
        private void SetupLeaseTimer()
        {
            // Create a timer with a 30 second interval.
            try
            {
                leaseTimer = new System.Timers.Timer();
                // The check interval is 30 s. This must stay below the 60 s renewal threshold in
                // OnTimedEvent, so at least one tick lands in the last minute before the lease
                // expires.
                leaseTimer.Interval = 30000;// 30 sec
                // Hook up the Elapsed event for the timer. 
                leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);

                leaseTimer.Enabled = false;

                // GetRealProxy returns null for an object that is not a transparent proxy, meaning
                // the controller is a local object. In that case the timer stays off.
                realProxy = RemotingServices.GetRealProxy(isimpleController);
                if (realProxy != null)
                {
                    transparentProxy = realProxy.GetTransparentProxy();
                    if (transparentProxy != null)
                    {
                        // The lifetime service is read through the transparent proxy, so the lease
                        // is the one held by the remote server object. This is why renewing it
                        // here keeps the server side alive.
                        ilease = (ILease)(((MarshalByRefObject)transparentProxy).GetLifetimeService());
                        if (ilease != null)
                        {
                            // Enabling the timer is the last step. Any exception before this point
                            // lands in the empty catch and simply leaves renewal off, so
                            // construction never fails because of the lease lookup.
                            leaseTimer.Enabled = true;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        // Specify what you want to happen when the Elapsed event is  
        // raised. 
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // This handler runs on a thread-pool thread every 30 s. All errors are swallowed, so a
            // broken connection does not surface here; it shows up on the next forwarded call
            // instead.
            try
            {
                // ilease is null either when no lease was found or after Dispose has cleared it,
                // so a late tick does nothing.
                if (ilease != null)
                {
                    TimeSpan leaseTime = ilease.CurrentLeaseTime;
                    double seconds2Expire = leaseTime.TotalSeconds;

                    LeaseState state = ilease.CurrentState;

                    // The lease is renewed only while it is Active and 60 s or less remain.
                    // Example: a tick sees 61 s remaining and skips; the next tick, 30 s later,
                    // sees about 31 s and renews. Leases that are expired or still initial are
                    // left alone.
                    if (state == LeaseState.Active && seconds2Expire <= 60)
                    {
                        // Renew the lease for two minutes
                        ilease.Renew(TimeSpan.FromMinutes(2));
                    }
                }
            }
            catch
            {
            }
        }
   
#endregion

#region ISimpleController

        /// <summary>
        /// Requests the proxy to reload its channel configuration.
        /// This is used when a change has been made to the configuration information (e.g. 
        /// devices like cameras), but the channel needs to operate using that device.
        /// A development system will make rapid changes to configuration, hence a mechanism
        /// to refresh the channel while it's running is necessary for development
        /// and setup. A production system may use this method to load a version of simple 
        /// controller with more fields into the proxy.
        /// </summary>
        public void RefreshChannelConfig(string changeHint)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(changeHint));

            // Call method of 'real' controller

            try
            {
                // Every forwarded call follows the same rule: a SocketException is rethrown as
                // RemotingTimeoutException with the original as its inner exception and the same
                // message. All other exceptions, including remote ones, pass through unchanged.
                // Callers therefore only need to catch one type for lost connections.
                isimpleController.RefreshChannelConfig(changeHint);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }       
 

        /// <summary>
        /// Generates a unique name by appending an incremental counter 
        /// value to the specified seed and using the delimiter to separate 
        /// the data.  
        /// </summary>
        /// <param name="seed">Seed for unique name. Use empty string when only the counter is required.</param>
        /// <param name="delimiter">Delimiter to separate seed and counter value.</param>
        /// <returns>Unique name, such as seed.001.</returns>
        public string GenerateUniqueName(string seed, string delimiter)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(seed, delimiter));

            string result = string.Empty;
            
            try
            {
                // The name is produced by the remote controller. This proxy adds nothing to it and
                // does not check it for uniqueness.
                result = isimpleController.GenerateUniqueName(seed, delimiter);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            return result;
        }


        /// <summary>
        /// Closes the channel in anticipation of this controller being responsible
        /// for controlling other channels, or for  
        /// destruction of the controller (completion of the use of it).
        /// </summary>
        public void CloseChannel()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                // Every failure of the remote close is ignored, including socket errors. That way
                // Dispose below always runs and the proxy is released even when the server is
                // already gone.
                isimpleController.CloseChannel();
            }
            catch
            {
            }

            // After CloseChannel the proxy is disposed. Any further call on it fails, and the
            // controller is disposed too unless IsCreateController is false.
            this.Dispose();
        }

        /// <summary>
        /// Gets the status of a resource (channel, playback, record) from the channel.
        /// </summary>
        /// <param name="resType">The type of resource. Multiple results may be returned.</param>
        /// <param name="resNum">The number (or instance of the type) of the resource.</param>
        /// <param name="statusQuery">A string that specified which status information is required.</param>
        /// <returns></returns>
        public object GetResourceStatus(string resType, int resNum, string statusQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(resType, resNum, statusQuery));

            object result = null;

            try
            {
                result = isimpleController.GetResourceStatus(resType, resNum, statusQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            // The trace runs only after a successful call. A failure leaves no "returning" entry.
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));

            return result;
        }


        /// <summary>
        /// Gets the current bin (and volume) that the recorder will record to and the player
        /// will play from.
        /// </summary>
        /// <param name="volume">Returns the current volume</param>
        /// <param name="bin">Returns the current bin</param>
        public void GetCurrentBin(ref string volume, ref string bin)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                // The ref arguments are updated by the remote call. Their values on entry are sent
                // to the server as well.
                isimpleController.GetCurrentBin(ref volume, ref bin);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(volume, bin));
        }


        /// <summary>
        /// Gets the status over a range of static entries of the specified status. Use this to get entries from relay.
        /// </summary>
        /// <param name="statusQuery">Query of interest, must be "Log".</param>
        /// <param name="startTick">Tick to start returning entries.</param>
        /// <param name="endTick">Tick to end returning entries.</param>
        /// <returns>On type of status over the range (of type IEnumerable).</returns>
        public object GetStatusRange(string statusQuery, ref int startTick, ref int endTick)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(statusQuery));
            
            object result = null;
            
            try
            {
                // startTick and endTick are passed by ref. The controller may adjust them to the
                // range it actually returned, and the trace below logs the adjusted values.
                result = isimpleController.GetStatusRange(statusQuery, ref startTick, ref endTick);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, startTick, endTick));

            return result;
        }


        /// <summary>
        /// Opens the channel object of the specified type.
        /// </summary>
        /// <param name="chan">Type of channel object (e.g. a Channel, Player, Recorder).</param>
        public void OpenChannel(object chan)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(chan));

            try
            {
                isimpleController.OpenChannel(chan);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Sets the current status of the specified channel property.
        /// </summary>
        /// <param name="propertyName">Name of the channel property. (presently none accepted)</param>
        /// <param name="propertyValue">Value of the channel property.</param>
        public void SetChannelProperty(string propertyName, object propertyValue)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(propertyName, propertyValue));

            try
            {
                isimpleController.SetChannelProperty(propertyName, propertyValue);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
        


        /// <summary>
        /// Gets the status over a range of entries of the specified resource status. Use this to get entries from relay.
        /// </summary>
        /// <param name="resType">Resource type (e.g. Player).</param>
        /// <param name="resNum">Resource number (e.g. player 1).</param>
        /// <param name="statusQuery">Query of interest, at present only "Log" supported.</param>
        /// <param name="startTick">Tick to start returning entries.</param>
        /// <param name="endTick">Tick to end returning entries.</param>
        /// <returns>Statuses</returns>
        public object GetResourceStatusRange(string resType, int resNum, string statusQuery, ref int startTick, ref int endTick)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(resType, resNum, statusQuery));

            object result = null;
            
            try
            {
                result = isimpleController.GetResourceStatusRange(resType, resNum, statusQuery, ref startTick, ref endTick);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, startTick, endTick));

            return result;
        }


        /// <summary>
        /// Gets the current status of the channel.
        /// </summary>
        /// <param name="statusQuery">A string that specified which status information is required. At present
        /// only 'warningstatus' valid.</param>
        /// <returns>An array of warning and/or status indicators.</returns>
        public object GetStatus(string statusQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(statusQuery));

            object result = null;

            try
            {
                result = isimpleController.GetStatus(statusQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
            
            return result;
        }


        /// <summary>
        /// Gets the current value of the specified channel property.
        /// </summary>
        /// <param name="propertyQuery">Name of channel property.</param>
        /// <returns>Current value of channel property.</returns>
        public object GetChannelProperty(string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(propertyQuery));

            object result = null;

            try
            {
                result = isimpleController.GetChannelProperty(propertyQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));

            return result;
        }


        /// <summary>
        /// Sets the current value of the specified resource property.
        /// </summary>
        /// <param name="resType">Type of resource.</param>
        /// <param name="resNum">Instance number of the resource.</param>
        /// <param name="propertyName">Name of the resource property.</param>
        /// <param name="propertyValue">Value of the resource property.</param>
        public void SetResourceProperty(string resType, int resNum, string propertyName, object propertyValue)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(resType, resNum, propertyName, propertyValue));

            try
            {
                isimpleController.SetResourceProperty(resType, resNum, propertyName, propertyValue);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Sets the current value of the specified resource property.
        /// </summary>
        /// <param name="resType">Type of resource.</param>
        /// <param name="resNum">Instance number of the resource.</param>
        /// <param name="propertyName">Name of the resource property.</param>
        /// <param name="propertyValue">Value of the resource property.</param>
        /// <param name="persist">
        /// When true, instructs the channel to persist the new property value 
        /// so that it is used the next time that project is loaded.
        /// </param>
        public void SetResourcePropertyEx(string resType, int resNum, string propertyName, object propertyValue, bool persist)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(resType, resNum, propertyName, propertyValue, persist));

            try
            {
                isimpleController.SetResourcePropertyEx(resType, resNum, propertyName, propertyValue, persist);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Gets the storage status of the specified volume.
        /// </summary>
        /// <param name="volume">Volume to get status of.</param>
        /// <param name="totalStorage">Total storage on the volume, in frames.</param>
        /// <param name="remainingStorage">Storage remaining, in frames.</param>
        /// <param name="timeRemaining">Textual representation of recordable time remaining .</param>
        public void GetStorage(string volume, out int totalStorage, out int remainingStorage, ref string timeRemaining)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(volume));
            
            try
            {
                // When the socket fails, the out values are never assigned and the method throws,
                // so callers must not read totalStorage, remainingStorage or timeRemaining after a
                // RemotingTimeoutException.
                isimpleController.GetStorage(volume, out totalStorage, out remainingStorage, ref timeRemaining);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(totalStorage, remainingStorage, timeRemaining));
        }


        /// <summary>
        /// Gets a resource property.
        /// </summary>
        /// <param name="resType">Type of resource.</param>
        /// <param name="resNum">Instance of resource type.</param>
        /// <param name="propertyQuery">Query of property.</param>
        /// <returns>Value of property.</returns>
        public object GetResourceProperty(string resType, int resNum, string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(resType, resNum, propertyQuery));

            object result = null;

            try
            {
                result = isimpleController.GetResourceProperty(resType, resNum, propertyQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
            
            return result;
        }


        /// <summary>
        /// Sets the current bin (and volume) that the recorder will record to and the player
        /// will play from.
        /// </summary>
        /// <param name="volume">Volume for bin.</param>
        /// <param name="bin">Bin.</param>
        public void SetCurrentBin(string volume, string bin)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(volume, bin));

            try
            {
                isimpleController.SetCurrentBin(volume, bin);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
        
        /// <summary>
        /// Gets a flag indicating whether the channel is connected.
        /// </summary>
        /// <returns>Channel connection status.</returns>
        public bool IsChannelConnected()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            bool result = false;

            try
            {
                result = isimpleController.IsChannelConnected();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

            return result;
        }
        #endregion

#region ISimpleController2
        /// <summary>
        /// Gets schedule editor
        /// </summary>
        /// <returns>a proxy for schedule editor object</returns>
        public SS.IScheduleEditor GetScheduleEditor()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            SS.ScheduleEditorProxy result = null;
            
            try
            {
                // Without ISimpleController2, isimpleController2 is null and this call throws
                // NullReferenceException.
                SS.IScheduleEditor editor = isimpleController2.GetScheduleEditor();
                // The remote editor is wrapped in a proxy of its own. That wrapper gets the same
                // timeout and this proxy as its parent, so it can unregister itself when it is
                // disposed first.
                result = new SS.ScheduleEditorProxy(systemTimeout, editor, this);
                // Registering the wrapper means it is disposed when this proxy is closed. Each
                // call creates a new wrapper, so repeated calls accumulate children until Dispose.
                AddProxyChild(result);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

            return result;
        }
#endregion

#region ISimpleControllerAdmin

        /// <summary>
        /// Starts the scheduler for the channel.
        /// This method must be called by a privileged application to start the scheduler.
        /// xml: this is the scheduleConfig elemet.
        /// </summary>
        public void StartScheduler(string xml)
        {
            // The scheduler XML is not traced, only the fact of the call.
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");
            try
            {
                isimpleControllerAdmin.StartScheduler(xml);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");
        }

#endregion

#region ISimplePlayerRecorder

        /// <summary>
        /// Gets a property value of the player or recorder.
        /// Use this method to get player/recorder property values.
        /// </summary>
        /// <param name="propertyQuery">Name of the property to be queried.</param>
        /// <returns>Current property value as an object.</returns>
        public object GetProperty(string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(propertyQuery));

            object result  = null;

            try
            {
                result = isimplePlayerRecorder.GetProperty(propertyQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));

            return result;
        }

 
        /// <summary>
        /// Cues the recorder/player to the supplied timecode.
        /// </summary>
        /// <param name="timecode">A TimecodeSpecifier or text yyyymmssdduu for timecode to cue. The date values
        /// are used to compose a date for use with the UTC methods.</param>
        public void Cue(object timecode)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(timecode));

            try
            {
                isimplePlayerRecorder.Cue(timecode);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        
        /// <summary>
        /// Gets the state of the recorder/player.
        /// </summary>
        public string State
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                string result = string.Empty; 

                try
                {
                    result = isimplePlayerRecorder.State;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

                return result;
            }
        }


        /// <summary>
        /// Changes the fast forward rate of the player to the default fast forward rate for the current bin,
        /// if the current shuttle rate is out of range for the bin.  If the shuttle rate is within the
        /// valid fast forward rate range, the rate is unchanged (i.e. does not change to the default rate).
        /// Use this method to get the player into a known state.
        /// </summary>
        public void FastForward()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.FastForward();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// For use with ISimplePlayerRecorder. Call this method to make changes and then commit them
        /// using CommitContextChange.
        /// </summary>
        public void BeginContextChange()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.BeginContextChange();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Cues the recorder to the supplied timecode and then enables the upstream and
        /// downstream infrastructure before starting to record and setting
        /// TAPE_MODE. 
        /// 
        /// If successful, causes the state change event with NEW_STATE: RECORDING 
        /// For production server, this capture session will be tracked by a capture session
        /// object.
        /// </summary>
        /// <param name="timecode">A TimecodeSpecifier or text yyyymmssdduu for timecode to cue. The date values
        /// are used to compose a date for use with the UTC methods.</param>
        public void CueRecord(object timecode)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(timecode));

            try
            {
                isimplePlayerRecorder.CueRecord(timecode);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Discards the current, opened clip for the play or record.
        /// </summary>
        /// <param name="name">name of clip</param>
        public void New(string name)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(name));

            try
            {
                isimplePlayerRecorder.New(name);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Gets a flag indicating whether the Play or Record is constructing the clip 
        /// </summary>
        public bool IsUnderConstruction
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isimplePlayerRecorder.IsUnderConstruction;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }


        /// <summary>
        /// Gets a flag indicating whether the Play is cued 
        /// </summary>
        public bool IsCued
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isimplePlayerRecorder.IsCued;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }



        /// <summary>
        /// Gets a flag indicating whether the channel is capable of playing in loopPlayMode 
        /// </summary>
        public bool LoopPlayMode
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isimplePlayerRecorder.LoopPlayMode;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
            set
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(value));

                // This setter has no socket translation, so a SocketException reaches the caller
                // unchanged here.
                isimplePlayerRecorder.LoopPlayMode = value;
            }
        }


        /// <summary>
        /// Sets the end limit for player, which will cause trigger a play state change and event when playback 
        /// reaches that bound. 
        /// </summary>
        /// <param name="maxPos">TimeCode type (e.g. DropFrame, EDL) indicating limit point. </param>
        public void SetEndLimit(object maxPos)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(maxPos));

            try
            {
                isimplePlayerRecorder.SetEndLimit(maxPos);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Sets the start limit for player, which will cause trigger a play state change and event when playback reaches that bound.
        /// </summary>
        /// <param name="minPos">TimeCode type (e.g. DropFrame, EDL) indicating limit point. </param>
        public void SetStartLimit(object minPos)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(minPos));

            try
            {
                isimplePlayerRecorder.SetStartLimit(minPos);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Sets the value for the SuspendContinuousRecord option.  Refer to the method
        /// SetContinuousRecord for information regarding the SuspendContinuousRecord option.
        ///
        /// The value of the SuspendContinuousRecord option will be remain unchanged
        /// until the Record method is called, the Eject method is called,
        /// or the Continuous Record method is cancelled.
        /// </summary>
        public bool SuspendContinuousRecord
        {
            set
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(value));

                try
                {
                    // The property is write-only. Its value can only be changed through this
                    // proxy, not read back.
                    isimplePlayerRecorder.SuspendContinuousRecord = value;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }
            }
        }


        /// <summary>
        /// Gets how the player responds when it reaches a play boundary (either the in or out point). Its
        /// value can be “Stop,” “Hold,” or “LoopPlay” if the channel is capable of playback in loopPlayMode. 
        /// Setting the mode to LoopPlay allows the player to seamlessly loop between the two points.
        /// </summary>
        public string EndMode        
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                string result = string.Empty;

                try
                {
                    result = isimplePlayerRecorder.EndMode;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

                return result;
            }
            set
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(value));

                // This setter has no socket translation, so a SocketException reaches the caller
                // unchanged here.
                isimplePlayerRecorder.EndMode = value;
            }
        }

        
        /// <summary>
        /// Starts the player moving forward at normal play speed.
        /// </summary>
        public void Play()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.Play();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Clears the end limit for the player.
        /// </summary>
        public void ClearEndLimit()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.ClearEndLimit();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Starts playback of a clip at a specified speed. A negative speed corresponds to playing in 
        /// reverse. If the speed is zero, the player is paused on the current frame, so this method can 
        /// be used to pause playback of the clip.
        /// </summary>
        /// <param name="shuttleRate">Play speed, where values less than 0 play in reverse</param>
        public void ShuttlePlay(float shuttleRate)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(shuttleRate));

            try
            {
                isimplePlayerRecorder.ShuttlePlay(shuttleRate);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Gets a flag indicating whether a clip has been loaded
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isimplePlayerRecorder.IsLoaded;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }


        /// <summary>
        /// Advance the player one frame. If the player is currently in a shuttle or jog operation, 
        /// this method tells the player to stop and go to the next frame. This is NOT the same as 
        /// the Advance function on MCS.  It does not have a parameter to indicate the length of the move.
        /// This method is only supported by ISimplePlayerRecorder and is different than the method in the 
        /// ISimplePlayerRecorder2 interface. 
        /// </summary>
        public void NextFrame()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.NextFrame();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Clears the start limit for player.
        /// </summary>
        public void ClearStartLimit()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.ClearStartLimit();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Gets how the player responds when it reaches a play boundary and pauses. 
        /// Its value can be “Stop” or “Hold”. 
        /// </summary>
        public string IdleMode
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                string result = string.Empty;

                try
                {
                    result = isimplePlayerRecorder.IdleMode;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

                return  result;
            }
            set
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(value));

                try
                {
                    isimplePlayerRecorder.IdleMode = value;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }
            }
        }


        /// <summary>
        /// For use with ISimplePlayerRecorder. Indicates that all required changes have been made to 
        /// context, and that the changes should be committed.
        /// </summary>
        /// <param name="contextTrigger">Trigger for changes. Player or recorder must wait until state
        /// change before changing next contextTrigger.</param>
        public void CommitContextChange(string contextTrigger)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(contextTrigger));

            try
            {
                isimplePlayerRecorder.CommitContextChange(contextTrigger);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }         

        
        /// <summary>
        /// Instructs the recorder to record starting with the current frame (cued frame during cue
        /// record). If successful, causes the state change event with stateId: RECORDING. If continuous record
        /// is enabled, all subsequent methods are redirected to the preview recorder, so that further recording
        /// can be performed in anticipation of recording the next clip. If a clip is underconstruction or preview
        /// record, the appropriate error is returned.
        /// 
        /// The captured material is added to the bin current when capture started.
        /// </summary>
        public void Record()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.Record();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Cues the recorder/player to the supplied timecode. For start timecode other than 0, the supplied
        /// timecode is relative to the start timecode.
        /// </summary>
        /// <param name="tcOffset">A TimecodeSpecifier or text yyyymmssdduu for timecode to cue. The date values
        /// are used to compose a date for use with the UTC methods. The timecode value is relative to start
        /// timecode.</param>
        public void CueReverse(object tcOffset)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(tcOffset));

            try
            {
                isimplePlayerRecorder.CueReverse(tcOffset);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        
        /// <summary>
        /// Cues a play to one frame BEFORE the next OUT timecode that is greater than the current 
        /// frame time code. If it cannot find one point that is greater than the current frame 
        /// time code, then it will just check it against the OUT point of the clip. This action is
        /// analogous to a Forward Search on an M-Series machine.
        /// 
        /// Causes the state change event with stateId CUE_STATE.                                                   
        /// </summary>
        public void CueEnd()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.CueEnd();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Ejects the current clip either from the play (cassette) or record (cassette). If possible, the
        /// preview is ejected as well. 
        /// 
        /// The resources attached store the "soft eject" (persist eject) state to make non-destructive operations,
        /// such as copy and move; after the eject is softPersist stored for the clip, the clip is removed from the player or recorder 
        /// and the preview player or recorder is stopped so that the clip can be opened on another resource.
        /// </summary>   
        public void Eject()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.Eject();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Enables or disables continuous record mode.
        /// </summary>
        /// <param name="contRec">Continuous Record Mode. If true, record controls are redirected to preview recorder.</param>
        /// <param name="length">Either a TimecodeSpecifier object or a string of type 'Frames.' If continuous record mode 
        /// isn't supported -or- if the length is a timecode and it doesn't match the recorder's format -or- if the recorder's 
        /// storage size is too small to hold even one instance of a recorder (i.e. praising recorder and preview recorder), 
        /// then the method fails as ILLEGAL_ARGUMENT</param>
        public void SetContinuousRecord(bool contRec, object length)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(contRec, length));

            try
            {
                isimplePlayerRecorder.SetContinuousRecord(contRec, length);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Gets a ISimpleEditor resource.
        /// </summary>
        /// <returns>ISimpleEditor interface for the opened clip.</returns>
        public MS::ISimpleEditor GetEditor()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            MS::EditorProxy result = null;
            
            try
            {
                MS::ISimpleEditor editor = isimplePlayerRecorder.GetEditor();
                // The wrapper is registered with this proxy, so closing the channel also releases
                // the editor. This holds even if the caller never disposes the editor itself.
                result = new MS::EditorProxy(systemTimeout, editor, this);
                AddProxyChild(result);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

            return result;
        }


        /// <summary>
        /// Stops the playback or recording of a clip.
        /// </summary>
        public void Stop()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.Stop();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Loads a clip into a player from either a file URI or a URI that is passed to
        /// the server, which has a mapping to the file URI.
        /// </summary>
        /// <param name="uri">URI containing file or identifier string for file on server</param>
        public void Load(string uri) 
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(uri));

            try
            {
                isimplePlayerRecorder.Load(uri);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Schedule a change of a context (i.e. pre-roll) based on a (video) event. The schedule can
        /// be cancelled using one of the ISimplePlayerRecorder.CancelScheduledChange method.
        /// 
        /// If the client does not cancel or change the context of the scheduled event, the scheduled change is
        /// performed.
        /// 
        /// Note that each time a schedule context change is performed, or BeginContextChange is called, the current
        /// pending context scheduled changes are cleared and the context is changed immediately. Thus an initial
        /// ScheduleContextChange method will not be disturbed by subsequent ScheduleContextChange.
        /// </summary>
        /// <example>
        /// channel.ScheduleContextChange("FfdPreroll", "Calculated");
        /// channel.ScheduleContextChange("FfdPreroll", "Specified");
        /// channel.CommitContextChange("ScheduleEvent");
        /// This statement sequence will immediately change the ffdPreroll to calculated, but will wait for a scheduled event
        /// before changing the ffdPreroll to specified.
        /// </example>
        /// <param name="condition">Contextual condition which will trigger the change, such as "FfdPreroll"</param>
        /// <param name="value">New value after condition is triggered.</param>
        public void ScheduleContextChange(string condition, object value) 
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition, value));

            try
            {
                isimplePlayerRecorder.ScheduleContextChange(condition, value);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Cues the player to the frame of the clip just after its start. The player must not be playing.
        /// If used within a teaching application, this will cause the yellow flag indicating the cued frame
        /// to be placed just after the start of the clip at frame +1.
        ///
        /// Causes the state change event with StateId CUE_STATE. 
        /// 
        /// Use with topFrame to cue the "A" edit point to make an AB dub edit of a duration other than the
        /// duration of the clip.
        /// </summary>
        public void CueStart()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.CueStart();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Cancel all scheduled context changes for this context condition.
        /// Use this method if the client no longer wants a condition to cause a change to context
        /// or wants to change the phrase of context being changed by the condition.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelAllScheduledChanges(string condition)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition));
            
            try
            {
                isimplePlayerRecorder.CancelAllScheduledChanges(condition);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Cancel the specified scheduled context changes for this context condition.
        /// Use this method if the client no longer wants a condition to cause a change to context.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelScheduledChange(string condition, object value)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition, value));

            try
            {
                isimplePlayerRecorder.CancelScheduledChange(condition, value);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        
        /// <summary>
        /// Changes the rewind rate of the player to the default rewind rate for the current bin,
        /// if the current shuttle rate is out of range for the bin.  If the shuttle rate is within the
        /// valid rewind rate range, the rate is unchanged (i.e. does not change to the default rate).
        /// Use this method to get the player into a known state.
        /// </summary>
        public void Rewind()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.Rewind();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
        

        /// <summary>
        /// Cues the recorder/player to the supplied timecode. For start timecode other than 0, the supplied
        /// timecode is relative to the start timecode.
        /// </summary>
        /// <param name="tcOffset">A TimecodeSpecifier or text yyyymmssdduu for timecode to cue. The date values
        /// are used to compose a date for use with the UTC methods. The timecode value is relative to start
        /// timecode.</param>
        public void CueForward(object tcOffset)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(tcOffset));
            
            try
            {
                isimplePlayerRecorder.CueForward(tcOffset);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Get or Set the flag indicating whether ETOE (End to End) is enable or not
        /// </summary>
        public bool PlaybackEtoE
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isimplePlayerRecorder.PlaybackEtoE;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
            set
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(value));

                // This setter has no socket translation, so a SocketException reaches the caller
                // unchanged here.
                isimplePlayerRecorder.PlaybackEtoE = value;
            }
        }


        /// <summary>
        /// Set the expected length of the record. If Continuous record mode is supported, then the preroll will be modified.
        /// The recorder will not start recording until TopFrame -PrerollTime has been reached. Use this method to change the
        /// expected length of the recording when continuous record is enabled through das RecordTool. IF this method is called
        /// instead of CueRecord or RecordEx, then the hold before record can be enabled.
        /// </summary>
        /// <param name="length">Either a TimecodeSpecifier object or a string of type 'Frames.' If continuous record mode 
        /// isn't supported -or- if the length is a timecode and it doesn't match the recorder's format -or- if the recorder's 
        /// storage size is too small to hold even one instance of a recorder (i.e. praising recorder and preview recorder), 
        /// then the method fails as ILLEGAL_ARGUMENT</param>
        public void SetRecordLength(object length)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(length));

            try
            {
                isimplePlayerRecorder.SetRecordLength(length);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Goes back one frame from the current frame (in a paused mode). Use this method to get the player into a known state.
        /// </summary>
        public void PrevFrame()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isimplePlayerRecorder.PrevFrame();
            }
            catch(System.Net.Sockets.SocketException e)
            {
            throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
#endregion

#region ITwoHeadPlayerRecorder
        /// <summary>
        /// Load a clip into the preview player. If the preview player is playing, it will be stopped.
        /// </summary>
        /// <param name="uri">URI containing file or identifier string for file on server</param>
        public void LoadPreview(string uri)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(uri));

            try
            {
                itwoHeadPlayerRecorder.LoadPreview(uri);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Gets the state of the preview player or recorder. Use PrehandleName.UNSET to get the state of
        /// currently preready handle or activeHandleName.PRIMARY for currently active handle.
        /// </summary>
        /// <value></value>
        public string PreviewState
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                string result = string.Empty;

                try
                {
                    result = itwoHeadPlayerRecorder.PreviewState;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

                return result;
            }
        }


        /// <summary>
        /// Cancel the specified scheduled preview context changes for the preview resource for this context condition.
        /// Use this method if the client no longer wants a condition to cause a change to context.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelScheduledPreviewChange(string condition, object value)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition, value));

            try
            {
                itwoHeadPlayerRecorder.CancelScheduledPreviewChange(condition, value);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Gets the value of a player or recorder property. Use this method to get player/recorder property values.
        /// </summary>
        /// <param name="propertyQuery">Name of the property to be queried.</param>
        /// <returns>Property value of type that depends on the pertinent TimecodeType (e.g long for DropFrame)</returns>
        public object GetPreviewProperty(string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(propertyQuery));

            object result = null;

            try
            {
                result = itwoHeadPlayerRecorder.GetPreviewProperty(propertyQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
            
            return result;
        }

        /// <summary>
        /// Discards the current, opened preview clip for the preview play or record.
        /// </summary>
        public void EjectPreview()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                itwoHeadPlayerRecorder.EjectPreview();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Cancel all scheduled preview context changes for the preview resource for this context condition.
        /// Use this method if the client no longer wants a condition to cause a change to context.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelAllScheduledPreviewChanges(string condition)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition));

            try
            {
                itwoHeadPlayerRecorder.CancelAllScheduledPreviewChanges(condition);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// For use with ITwoHeadPlayerRecorder. Call this method to make changes and then commit them
        /// using CommitContextChange.
        /// </summary>        
        public void BeginPreviewContextChange()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                itwoHeadPlayerRecorder.BeginPreviewContextChange();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        public void NewPreview(string name)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(name));

            try
            {
                itwoHeadPlayerRecorder.NewPreview(name);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the Preview Player or Record is cued 
        /// </summary>
        public bool IsPreviewCued
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = itwoHeadPlayerRecorder.IsPreviewCued;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether a preview clip has been loaded
        /// </summary>
        public bool IsPreviewLoaded
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = itwoHeadPlayerRecorder.IsPreviewLoaded;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }


        /// <summary>
        /// Gets or sets the value for the ActivateMode property.  The ActivateMode property determines
        /// how the channel will behave when the PerformSwap method is called.
        ///
        /// The default value for the ActivateMode is "Last".
        ///
        /// If the new ActivateMode property value is: Last - the main controller will be controlling the
        /// preview recorder/player when PerformSwap is called.  The current main recorder/player
        /// will become the preview recorder/player.
        ///
        /// If the new ActivateMode property value is: Pair - the preview channel object will be
        /// activated when PerformSwap is called, so the main controller will be controlling a new set of
        /// recorder/player instances.  In this mode the channel object must have
        /// the ability to provide a duplicate channel object.
        /// </summary>
        public string ActivateMode
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                string result = string.Empty;

                try
                {
                    result = itwoHeadPlayerRecorder.ActivateMode;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

                return result;
            }
            set
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(value));

                // This setter has no socket translation, so a SocketException reaches the caller
                // unchanged here.
                itwoHeadPlayerRecorder.ActivateMode = value;
            }
        }
        
        /// <summary>
        /// Gets a ISimpleEditor resource.
        /// </summary>
        /// <returns>ISimpleEditor interface for the opened preview clip.</returns>
        public MS::ISimpleEditor GetPreviewEditor()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            MS::EditorProxy result = null;
            
            try
            {
                MS::ISimpleEditor editor = itwoHeadPlayerRecorder.GetPreviewEditor();
                // The preview editor wrapper follows the same ownership rule as GetEditor: its
                // lifetime is bound to this proxy.
                result = new MS::EditorProxy(systemTimeout, editor, this);
                AddProxyChild(result);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(result));

            return result;
        }
#endregion

#region IMultiCamRecorder

        /// <summary>
        /// For use with IMultiCamRecorder. Creates new clips with given names and loads one into the
        /// recorder and the other into the preview recorder.
        /// </summary>
        public void NewMultiCam(string name1, string name2)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                imultiCamRecorder.NewMultiCam(name1, name2);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");
        }
#endregion

#region IProxyParent
        /// <summary>
        /// Each pass takes the first child out of the list before disposing it, so the loop always
        /// shrinks the list. A child that throws, or one that calls RemoveProxyChild on this proxy
        /// during its Dispose, cannot stall the loop or make it skip entries.
        /// </summary>
        public void DisposeAllProxyChildren()
        {
            while (proxyChildList.Count > 0)
            {
                try
                {
                    // If an entry is not IDisposable, the cast throws before RemoveAt and the loop
                    // would retry the same entry. AddProxyChild only accepts IDisposable, which
                    // keeps the list free of such entries.
                    IDisposable proxyChild = (IDisposable)proxyChildList[0];
                    proxyChildList.RemoveAt(0);
                    proxyChild.Dispose();
                }
                catch
                {
                }
            }
        }

        public void AddProxyChild(IDisposable child)
        {
            // A child is added at most once. Contains compares with Equals, so registering the
            // same wrapper twice leaves one entry, and that wrapper is disposed only once.
            if (!proxyChildList.Contains(child))
            {
                proxyChildList.Add(child);
            }
        }

        public void RemoveProxyChild(IDisposable child)
        {
            // Removing a child that is not in the list is a no-op. This is the normal case when
            // DisposeAllProxyChildren has already taken the child out.
            if (proxyChildList.Contains(child))
            {
                proxyChildList.Remove(child);
            }
        }
#endregion

#region ISimplePlayerRecorder2
        /// <summary>
        /// Jogs the player moving forward at play speed but paused on each frame.
        /// </summary>
        public void JogPlay(float jogRate)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(jogRate));

            try
            {
                // Without ISimplePlayerRecorder2, isimplePlayerRecorder2 is null and this call
                // throws NullReferenceException.
                isimplePlayerRecorder2.JogPlay(jogRate);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
#endregion

#region ISimplePlayerRecorder3
        /// <summary>
        /// Sets a splice point, consisting of a timecode ('Source Tape') property, either current 
        /// or as specified by propertySpec.
        /// </summary>
        /// <param name="type">Type of splice point, chosen from constants (PlaylistConstants, ChannelConstants).</param>
        /// <param name="id">Id/Index of splice point. When addition type, this parameter is ignored.</param>
        /// <param name="propertySpec">Property specification, such as "videotape::DropFrame". When empty, then the player current timecode is used.</param>
        /// <param name="value">Value of the specified timecode property.</param>
        /// <param name="fieldPos">Position the splice, in fields.</param>
        /// <param name="timecode">Timecode of the splice (depending on the clip timecode type, as all inputs and outputs of the editor are).</param>
        public void SetSplicePoint(byte type, uint id, string propertySpec, object value, out int fieldPos, out string timecode)
        {
            // Only type and id are traced, not propertySpec or value.
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(type, id));

            try
            {
                // When the call fails, fieldPos and timecode stay unassigned and the method
                // throws, so they are only valid after a normal return.
                isimplePlayerRecorder3.SetSplicePoint(type, id, propertySpec, value, out fieldPos, out timecode);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(fieldPos, timecode));
        }
#endregion

#region IMultiCamPlayer

        /// <summary>
        /// For use with IMultiCamPlayer. Interleaves the frames of the video to be played by the associated
        /// ILiveSwitchController.
        /// </summary>
        public void LoadMultiCam(string name1, string name2)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                imultiCamPlayer.LoadMultiCam(name1, name2);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
            
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");
        }
#endregion

#region IMultiCam3
        /// <summary>
        /// For use with IMultiCam3. Loads 3 clips into the play to make a multicam play.
        /// The clips need not be created as multicam clips.
        /// 
        /// If successful, then this channel is said to be capable of performing multicam playback,
        /// and  IsMultiCam3 flag (in ControlSurface properties) is set to true and LoadMultiCam3 method
        /// could be used to load a single platter with 3 clips.
        /// 
        /// This method is used to load clips into a multicam channel that doesn't use a single platter. The method
        /// is supported on the current simple player over VDCP to allow MK-3 servers to utilize the full DDR port
        /// bandwidth of 4 ports. DDR number 5 will serve as the master and will have the play. 
        /// </summary>
        /// <param name="name1">Name of clip for player 1. </param>
        /// <param name="name2">Name of clip for player 2.</param>
        /// <param name="name3">Name of clip for player 3.</param>
        public void LoadMultiCam3(string name1, string name2, string name3)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                imultiCam3.LoadMultiCam3(name1, name2, name3);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
            
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");
        }


        /// <summary>
        /// For use with IMultiCam3. Creates new clips with given names and loads them into the 3
        /// recorders and the preview recorders.
        /// </summary>
        public void NewMultiCam3(string name1, string name2, string name3)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                imultiCam3.NewMultiCam3(name1, name2, name3);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
            
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");
        }
#endregion

#region ISubchannel
        /// <summary>
        /// Gets a flag indicating whether a subchan clip has been cued
        /// </summary>
        public bool IsSubchanCued
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isubchannel.IsSubchanCued;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether a sub preview clip has been cued
        /// </summary>
        public bool IsSubPreviewCued
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isubchannel.IsSubPreviewCued;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether a subchan clip has been loaded
        /// </summary>
        public bool IsSubchanLoaded
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isubchannel.IsSubchanLoaded;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether a subPreview clip has been loaded
        /// </summary>
        public bool IsSubPreviewLoaded
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                bool result = false;

                try
                {
                    result = isubchannel.IsSubPreviewLoaded;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());

                return result;
            }
        }

        /// <summary>
        /// Gets the state of the subchan.
        /// </summary>
        public string SubchanState
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                string result = string.Empty;

                try
                {
                    result = isubchannel.SubchanState;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

                return result;
            }
        }

        /// <summary>
        /// Gets the state of the subPreview.
        /// </summary>
        public string SubPreviewState
        {
            get
            {
                if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

                string result = string.Empty;

                try
                {
                    result = isubchannel.SubPreviewState;
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
                }

                if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

                return result;
            }
        }

        /// <summary>
        /// Begins a context change for the subchan. Commit the changes once they have been made.
        /// </summary>
        public void BeginSubContextChange()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isubchannel.BeginSubContextChange();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Begins a context change for the subPreview. Commit the changes once they have been made.
        /// </summary>
        public void BeginSubPreviewContextChange()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isubchannel.BeginSubPreviewContextChange();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Cancel all scheduled sub context changes for this sub context condition.
        /// Use this method if the client no longer wants a condition to cause a change to subcontext.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelAllScheduledSubChanges(string condition)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition));

            try
            {
                isubchannel.CancelAllScheduledSubChanges(condition);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Cancel all scheduled subPreview context changes for this context condition.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelAllScheduledSubPreviewChanges(string condition)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition));

            try
            {
                isubchannel.CancelAllScheduledSubPreviewChanges(condition);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Cancel the specified scheduled sub context change for this context condition.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelScheduledSubChange(string condition, object value)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition, value));

            try
            {
                isubchannel.CancelScheduledSubChange(condition, value);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Cancel the specified scheduled subPreview context change for this context condition.
        /// </summary>
        /// <param name="condition">Context condition to cancel.</param>
        public void CancelScheduledSubPreviewChange(string condition, object value)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(condition, value));

            try
            {
                isubchannel.CancelScheduledSubPreviewChange(condition, value);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Ejects the current subchan clip.
        /// </summary>
        public void EjectSubchan()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isubchannel.EjectSubchan();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Ejects the current subPreview clip.
        /// </summary>
        public void EjectSubPreview()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                isubchannel.EjectSubPreview();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Gets a ISimpleEditor resource.
        /// </summary>
        /// <returns>ISimpleEditor interface for the opened sub clip.</returns>
        public MS::ISimpleEditor GetSubEditor()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            MS::EditorProxy result = null;
            
            try
            {
                MS::ISimpleEditor editor = isubchannel.GetSubEditor();
                // The sub-channel editor wrappers are registered with this proxy and are released
                // when it is disposed.
                result = new MS::EditorProxy(systemTimeout, editor, this);
                AddProxyChild(result);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

            return result;
        }

        /// <summary>
        /// Gets a ISimpleEditor resource.
        /// </summary>
        /// <returns>ISimpleEditor interface for the opened sub preview clip.</returns>
        public MS::ISimpleEditor GetSubPreviewEditor()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            MS::EditorProxy result = null;
            
            try
            {
                MS::ISimpleEditor editor = isubchannel.GetSubPreviewEditor();
                result = new MS::EditorProxy(systemTimeout, editor, this);
                AddProxyChild(result);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

            return result;
        }

        /// <summary>
        /// Gets the value of a subChan resource property.
        /// </summary>
        public object GetSubProperty(string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(propertyQuery));

            object result = null;

            try
            {
                result = isubchannel.GetSubProperty(propertyQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));

            return result;
        }

        /// <summary>
        /// Gets the value of a subPreview resource property.
        /// </summary>
        /// <param name="propertyQuery">Name of the property to be queried.</param>
        /// <returns>Property value as object.</returns>
        public object GetSubPreviewProperty(string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(propertyQuery));

            object result = null;

            try
            {
                result = isubchannel.GetSubPreviewProperty(propertyQuery);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));

            return result;
        }

        /// <summary>
        /// Load a sub clip into the sub player. If the player is playing, it will be stopped.
        /// </summary>
        /// <param name="uri">URI containing file or identifier string for file on server</param>
        public void LoadSubchan(string uri)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(uri));

            try
            {
                isubchannel.LoadSubchan(uri);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Load a subPreview clip into the subPreview player. If the player is playing, it will be stopped.
        /// </summary>
        /// <param name="uri">URI containing file or identifier string for file on server</param>
        public void LoadSubPreview(string uri)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(uri));

            try
            {
                isubchannel.LoadSubPreview(uri);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        public void NewSubchan(string name)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(name));

            try
            {
                isubchannel.NewSubchan(name);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        public void NewSubPreview(string name)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(name));

            try
            {
                isubchannel.NewSubPreview(name);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
#endregion

#region IUltraZoom
        /// <summary>
        /// Used to dynamically clear the registers when different source sizes are used.
        /// </summary>
        /// <param name="regIndex">Start register</param>
        /// <param name="count">Number of registers to clear.</param>
        public void ClearRegisters(int regIndex, int count)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(regIndex, count));

            try
            {
                izoom.ClearRegisters(regIndex, count);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Checks the device connection status
        /// </summary>
        /// <returns>True if connected</returns>
        public bool Connected()
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            bool result = false;

            try
            {
                result = izoom.Connected();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result.ToString());
            
            return result;
        }

        /// <summary>
        /// Returns a special property of the device
        /// </summary>
        /// <param name="spec">Property specification</param>
        /// <returns>The value of the property</returns>
        public object GetConfigProperty(string spec)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(spec));

            object result = null;

            try
            {
                result = izoom.GetConfigProperty(spec);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + result);

            return result;
        }

        /// <summary>
        /// Gets the current settings of position, width, height, scale x and scale y.
        /// </summary>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        /// <param name="scale">Scale factor</param>
        public void GetPosition(out float x, out float y, out float scale)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                // When the call fails, the out values stay unassigned and the method throws.
                // Nothing is traced on return.
                izoom.GetPosition(out x, out y, out scale);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }

        }

        /// <summary>
        /// Gets the setup values of a register
        /// </summary>
        /// <param name="regIndex">Register index</param>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        /// <param name="scale">Scale Factor</param>
        public void GetRegister(int regIndex, out float x, out float y, out float scale)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(regIndex));

            try
            {
                izoom.GetRegister(regIndex, out x, out y, out scale);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Learns a position setup into a register. Learning a position is modal.
        /// After this method call, the next PIP action followed by a SetPosition()
        /// will learn that position, rather than initiating an action.
        /// </summary>
        /// <param name="regIndex">The 0-based index of the register to save</param>
        public void LearnRegister(int regIndex)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(regIndex));

            try
            {
                izoom.LearnRegister(regIndex);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        ///<summary>
        /// Performs a pan to the desired coordinates, in the current aspect ratio.
        /// The default duration for an MCM is immediate.
        /// </summary>
        /// <param name="x">X value to End at</param>
        /// <param name="y">Y value to End at</param>
        /// <param name="duration">Duration of transition</param>
        public void Pan(float x, float y, int duration)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(x, y, duration));

            try
            {
                izoom.Pan(x, y, duration);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Recalls a learned register
        /// </summary>
        /// <param name="regIndex">Index of register</param>
        /// <param name="duration">Transition duration</param>
        public void RecallRegister(int regIndex, int duration)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(regIndex, duration));
            
            try
            {
                izoom.RecallRegister(regIndex, duration);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// This method sets various attributes of the PIP Generator.
        /// This method was used to set the AspectRatio information required for
        /// the uZoom engine, which is now gotten from the CAE. For this reason,
        /// SetConfigProperty|AspectRatio is deprecated.
        /// </summary>
        /// <param name="spec">Specifies property to set</param>
        /// <param name="value">Value of property</param>
        public void SetConfigProperty(string spec, object value)
        {
            // Only the spec is traced; the value is not.
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(spec));

            try
            {
                izoom.SetConfigProperty(spec, value);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Performs a position to the desired coordinates, in the current aspect ratio.
        /// The default duration for an MCM is immediate.
        /// </summary>
        /// <param name="x">X value to End at</param>
        /// <param name="y">Y value to End at</param>
        /// <param name="scale">Scale factor at End.</param>
        /// <param name="duration">Transition duration</param>
        public void SetPosition(float x, float y, float scale, int duration)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(x, y, scale, duration));

            try
            {
                izoom.SetPosition(x, y, scale, duration);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// This method sets a register.
        /// </summary>
        /// <param name="regIndex">Index of register</param>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        /// <param name="scale">Scale</param>
        /// <param name="duration">Transition duration</param>
        public void SetRegister(int regIndex, float x, float y, float scale, int duration)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(regIndex, x, y, scale, duration));

            try
            {
                izoom.SetRegister(regIndex, x, y, scale, duration);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }

        /// <summary>
        /// Performs a Zoom to the desired scale.
        /// </summary>
        /// <param name="scale">Scale factor</param>
        /// <param name="duration">Transition duration</param>
        public void Zoom(float scale, int duration)
        {
            if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(scale, duration));

            try
            {
                izoom.Zoom(scale, duration);
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(e.Message, e);
            }
        }
#endregion
    }
}
