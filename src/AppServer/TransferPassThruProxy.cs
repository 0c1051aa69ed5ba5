namespace IxmeZo.Mseries.AppServer
{
    using System;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Remoting.Proxies;
    using System.Runtime.Remoting;
    using System.Runtime.InteropServices;
    using System.Timers;

    using NLog;
    using IxmeZo.Utility.ServerUtil;
    using IxmeZo.Mseries.TransferQueue;
    using IxmeZo.Mseries.AppServerLog;

    /// <summary>
    /// COM-visible with a fixed GUID, like the plugin-manager wrapper; changing the GUID or the
    /// public members affects COM clients. Forwards every queue call unchanged to the wrapped
    /// remote queue and traces it. It owns that queue, keeps its lease alive with a timer, and can
    /// be tracked by a parent.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("84C8266D-7A1A-4d84-9CCC-70D53E7409E0")]
    public class TransferPassThruProxy : IXfrQueue, IDisposable
    {
        private static Logger traceLogger = LogManager.GetCurrentClassLogger();

        Timer leaseTimer;
        RealProxy realProxy = null;
        Object transparentProxy = null;
        ILease ilease = null;
        int systemTimeout = 0;
        bool disposed = false;
        /// <summary>
        /// Optional. When set, the parent is told to drop this wrapper during Dispose.
        /// </summary>
        IProxyParent proxyParent = null;

        IXfrQueue ixfrQueue;

        /// <summary>
        /// ixfrQueue must be a remoting proxy, because the lease setup depends on it. proxyParent
        /// may be null. Only systemTimeout and ixfrQueue are traced.
        /// </summary>
        public TransferPassThruProxy(int systemTimeout, IXfrQueue ixfrQueue, IProxyParent proxyParent)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout, ixfrQueue));

            this.systemTimeout = systemTimeout;
            this.ixfrQueue = ixfrQueue;
            this.proxyParent = proxyParent;
            SetupLeaseTimer();
        }

        /// <summary>
        /// Finalizer path. It only marks the wrapper as disposed: the parent, the queue and the
        /// timer may already be finalized, so none of them is touched.
        /// </summary>
        ~TransferPassThruProxy()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            Dispose(true);  // tells the object to clean up managed resources
            System.GC.SuppressFinalize(this); //tells GC to not call destructor so nothing is called twice

        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. With true, the steps run in this
        /// order: detach from the parent, release the queue, then stop the timer.
        /// </summary>
        protected void Dispose(bool disposeManagedResources)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(disposeManagedResources));

            // process only if mananged and unmanaged resources have 
            // not been disposed of.
            if (!this.disposed)
            {
                if (disposeManagedResources)
                {
                    // Detach first, so the parent stops tracking this wrapper before its queue is
                    // released.
                    if (this.proxyParent != null)
                    {
                        proxyParent.RemoveProxyChild(this);
                        this.proxyParent = null;
                    }
                    // an unreachable queue must not keep the timer running
                    try { ((IDisposable)this.ixfrQueue).Dispose(); } catch {}
                    // From here on, every forwarding method throws NullReferenceException, since
                    // none of them checks for disposal.
                    this.ixfrQueue = null;
                    // Stop the ticks before disposing the timer so that no new renewal starts.
                    this.leaseTimer.Enabled = false;
                    this.leaseTimer.Dispose();
                    this.leaseTimer = null;
                    this.realProxy = null;
                    this.transparentProxy = null;
                    // With the lease cleared, a tick that still runs skips renewal.
                    ilease = null;
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The timer is enabled only after the lease is set, so the first tick finds it. If
        /// fetching the proxy or lease throws, construction fails and the timer is never enabled.
        /// </summary>
        private void SetupLeaseTimer()
        {
            leaseTimer = new System.Timers.Timer();
            leaseTimer.Interval = 30000; // check lease every 30 seconds
            leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            leaseTimer.Enabled = false;
            realProxy = System.Runtime.Remoting.RemotingServices.GetRealProxy(ixfrQueue);
            transparentProxy = realProxy.GetTransparentProxy();
            ilease = (ILease)(((MarshalByRefObject)transparentProxy).GetLifetimeService());
            leaseTimer.Enabled = true;
        }

        // Specify what you want to happen when the Elapsed event is raised.
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Every 30 seconds, an active lease with at most 60 seconds left is renewed to 2
            // minutes. For example, 40 seconds left becomes 120, so the lease never reaches zero
            // between ticks.
            if (ilease != null)
            {
                // reset the lease time so it does not expire
                TimeSpan ts = ilease.CurrentLeaseTime;
                double seconds = ts.TotalSeconds;
                LeaseState leaseState = ilease.CurrentState;

                if ((leaseState == System.Runtime.Remoting.Lifetime.LeaseState.Active) && (seconds <= 60))
                    ilease.Renew(System.TimeSpan.FromMinutes(2));
            }
        }

        /// <summary>
        /// Method: GetThumbnailImage()
        ///  Description:
        ///      This API gets the thumbnail image of a video clip.
        ///  Parm:
        ///      uri - IN Param. Video clip URI (unique identifier).
        ///      image - OUT Param.  The data of the thumbnail image.
        ///  Returns: Nothing.  The image is passed out in the image parameter.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void GetThumbnailImage(String uri, out Object image)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            this.ixfrQueue.GetThumbnailImage(uri, out image);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(image));
        }

        /// <summary>
        /// Method: IPluginManager GetPluginMgrInterface()
        /// Description:
        ///     This is a method to get the plugin manager interface for plugin manipulations.
        /// Parm: No parameter needed
        /// Returns: An interface to perform plugin operations on.
        ///      An exception is thrown if it fails.
        /// </summary>
        public IPluginManager GetPluginMgrInterface()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");
            // Each call builds a new wrapper, with its own lease timer, around the plugin manager
            // returned by the queue. The wrapper has no parent, so only the caller can dispose it.
            // Disposing it disposes that plugin manager, not this queue.
            IPluginManager returnObj = new PluginManagerPassThruProxy(systemTimeout, ixfrQueue.GetPluginMgrInterface());

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + returnObj);
            return returnObj;
        }

        /// <summary>
        /// Method: AbortXfrItem()
        /// Description:
        ///      Aborts the transfer of the queue item.
        /// Parm:               
        ///      token.             IN Param. A unique Id to access the item in the QTable.
        /// Returns:
        ///      An exception is thrown if it fails.
        /// </summary>
        public void AbortXfrItem(Int32 token)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(token));

            // Returns nothing, so there is no "returning" trace. A failure surfaces only as the
            // exception from the remote queue.
            this.ixfrQueue.AbortXfrItem(token);
        }

        /// <summary>
        /// Method: GetXfrItemProperty()
        /// Description:
        ///      Gets the specified properties of a queue item.
        /// Parm:               
        ///      token.     IN Param. A unique Id to access the item in the QTable.
        ///      properties.    IN Param. Property name of the queue item property to be retrieved.
        ///      data.          OUT Param. Value for the specified property.
        /// Returns: Nothing.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void GetXfrItemProperty(Int32 token, String properties, out Object data)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(token, properties));

            // The type of data depends on the property requested. It is passed back unchanged.
            this.ixfrQueue.GetXfrItemProperty(token, properties, out data);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(data));
        }

        /// <summary>
        /// Method: XfrImmediate()
        /// Description:
        ///      Transfers the srcUml to the destUml directly without any additional
        ///      transfer processing but also without tracking of any progress transmitted
        ///      within plugins, but does allow retry of transfers if they fail.
        /// Parm:               
        ///      srcUml.             IN Param.  The source uml to transfer.
        ///      destUml             IN Param.  The destination uml to transfer to.
        /// Returns: An Int32 which is assumed the token if transfer is successful, which can be used to query the progress of the transfer.
        ///      An exception is thrown if it fails.
        /// </summary>
        public Object XfrImmediate(String srcUml, String destUml)
        {
            Object returnObj;

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(srcUml, destUml));

            // The result is passed back as is; per the description it holds an Int32 token on
            // success. A null result traces as "returning: " with nothing after it.
            returnObj = this.ixfrQueue.XfrImmediate(srcUml, destUml);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + returnObj);
            return returnObj;
        }

        /// <summary>
        /// Method: GetXfrItemXml()
        /// Description:
        ///      Gets the queue item table of the corresponding transfer processing server application in XML format.
        /// Parm:               
        ///      token.       IN Param. Value for the item that was either selected or added to the queue.
        ///      xmlData.     Out Param. The content of the queued item in XML format.
        /// Returns: Nothing.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void GetXfrItemXml(Int32 token, out String xmlData)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(token));

            this.ixfrQueue.GetXfrItemXml(token, out xmlData);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(xmlData));
        }

        /// <summary>
        /// Method: AddXfrItem()
        /// Description:
        ///      Adds the source destination entry to the queue.
        /// Parm:               
        ///      srcUml.      IN Param.  The unique source identifier of the clip.
        ///      destUml.     IN Param.  The unique destination identifier of the clip.
        ///      type.        IN Param.  The transfer type.
        ///      token.       OUT Param. The unique ID associated with item in queue.
        /// Returns: Nothing.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void AddXfrItem(String srcUml, String destUml, String type, out Int32 token)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(srcUml, destUml, type));

            this.ixfrQueue.AddXfrItem(srcUml, destUml, type, out token);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(token));
        }

        /// <summary>
        /// Method: GetAssetXml()
        /// Description:
        ///      This API gets the results of query on the asset in the transfer queue.
        /// Parm:               
        ///      uri.        IN Param.  Uri of the selected asset.
        ///      xmldata.    OUT Param. Result of the query on the asset in XML format.
        /// Returns: Nothing.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void GetAssetXml(String uri, out String xmlData)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(uri));

            this.ixfrQueue.GetAssetXml(uri, out xmlData);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(xmlData));
        }

        /// <summary>
        /// Method: EnumerateXfrItems()
        /// Description:
        ///      This API fills the XML string with the combined table info of queue items and 
        ///      Stor items.
        /// Parm:               
        ///      xmlData.    OUT Param. The content of the queue item and stor asset item table in XML format.
        ///      retCnt.     OUT Param. Number of rows in the table returned.  Will provide the number of rows 
        ///                  of the table to be expected from the client.
        /// Returns: Nothing.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void EnumerateXfrItems(out String xmlData, out Int32 retCnt)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            // retCnt is whatever the queue reports; it is not checked against xmlData here.
            this.ixfrQueue.EnumerateXfrItems(out xmlData, out retCnt);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(xmlData, retCnt));
        }

        /// <summary>
        /// Method: RemoveXfrItem()
        /// Description:
        ///      Remove the specified item from the queue.
        /// Parm:               
        ///      token.    IN Param. Item to be removed from the queue.
        /// Returns: Nothing.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void RemoveXfrItem(Int32 token)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(token));

            // No result to trace. A failure surfaces only as the exception from the remote queue.
            this.ixfrQueue.RemoveXfrItem(token);
        }

        /// <summary>
        /// Method: AddXfrItemEx()
        /// Description:
        ///      Adds the source destination entry to the queue.
        /// Parm:               
        ///      srcUml.      IN Param.  The unique source identifier of the clip.
        ///      destUml.     IN Param.  The unique destination identifier of the clip.
        ///      type.        IN Param.  The transfer type.
        ///      processId.   IN Param.  The process Id of the remote process that requests the queue item.
        ///      token.       OUT Param. The unique ID associated with item in queue.
        /// Returns: Nothing.
        ///      An exception is thrown if it fails.
        /// </summary>
        public void AddXfrItemEx(String srcUml, String destUml, String type, Int32 securityToken, Int32 processId, out Int32 token)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(srcUml, destUml, type, securityToken, processId));

            // securityToken and processId are forwarded unchanged; no check is made here.
            this.ixfrQueue.AddXfrItemEx(srcUml, destUml, type, securityToken, processId, out token);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(token));
        }

        /// <summary>
        /// Method: XfrImmediateEx()
        /// Description:
        ///      Transfers the srcUml to the destUml directly without any additional
        ///      transfer processing but also without tracking of any progress transmitted
        ///      within plugins, but does allow retry of transfers if they fail.
        /// Parm:               
        ///      srcUml.             IN Param.  The source uml to transfer.
        ///      destUml.            IN Param.  The destination uml to transfer to.
        ///      processId.          IN Param.  The process Id of the remote process that requests the queue item.
        /// Returns: An Int32 which is assumed the token if transfer is successful, which can be used to query the progress of the transfer.
        ///      An exception is thrown if it fails.
        /// </summary>
        public Object XfrImmediateEx(String srcUml, String destUml, Int32 securityToken, Int32 processId)
        {
            Object returnObj;

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(srcUml, destUml, securityToken, processId));

            // As with XfrImmediate, the object is returned unchanged and traced through its
            // ToString.
            returnObj = this.ixfrQueue.XfrImmediateEx(srcUml, destUml, securityToken, processId);

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + returnObj);
            return returnObj;
        }
    }
}
