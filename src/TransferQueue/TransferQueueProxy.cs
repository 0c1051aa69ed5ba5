/*
 * Wraps a transfer queue, usually a remoting proxy, in a MarshalByRefObject that implements both
 * queue interfaces and can itself be exposed to COM or remoting. Most forwarded calls log their
 * parameters at trace level and put any credentials stored by SetUserCredentials into the call
 * context slot named UserCredentials for the length of the call. Each forwarded call rethrows a
 * SocketException as a RemotingTimeoutException, keeping the original as the inner exception.
 * IXfrQueue2 calls only reach the queue when it implements that interface. A timer set up by the
 * constructor keeps the remote queue's lease renewed until Dispose stops it.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Timers;
using NLog;

//Client Usings...
using System.Net.Sockets;

//Utility and Security Components
using IxmeZo.Utility.ServerUtil;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.TransferQueue {
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("6DF1C5D7-A5A6-4673-83C4-8F31630E8EF7"  )]
    public class TransferQueueProxy : MarshalByRefObject, IXfrQueue, IXfrQueue2 {
        private static Logger traceLogger = LogManager.GetCurrentClassLogger(); 
        /// <summary>
        /// Cleared by Dispose; every IXfrQueue member below calls through it without a null check.
        /// </summary>
        private IXfrQueue ixfrQueue;
        /// <summary>
        /// Null when the wrapped queue does not implement IXfrQueue2; the IXfrQueue2 members then
        /// return zeros and SetUserCredentials does nothing.
        /// </summary>
        private IXfrQueue2 ixfrQueue2;
        /// <summary>
        /// Built on the first GetPluginMgrInterface call and handed back on every later one.
        /// </summary>
        private PluginManagerProxy pluginMgr;
        /// <summary>
        /// Overwritten by the constructor and only passed on to PluginManagerProxy here.
        /// </summary>
        private int systemTimeout = 60;
        private string clientHostName;
        private IProxyParent proxyParent;
        /// <summary>
        /// Null until SetUserCredentials succeeds; while null, no call puts anything into the call
        /// context.
        /// </summary>
        private UserCredentials2 userCredentials;

        private System.Timers.Timer leaseTimer;
        private System.Runtime.Remoting.Lifetime.ILease ilease;
        /// <summary>
        /// This proxy's own lease, once it is marshaled; ilease is the remote queue's.
        /// </summary>
        private ILease ownLease;
        /// <summary>
        /// Kept from SetupLeaseTimer; the transparent proxy is the object whose lifetime service
        /// supplies ilease.
        /// </summary>
        private RealProxy realProxy;
        private object transparentProxy;

        /// <summary>
        /// Sets up the lease timer right away, so a remote queue's lease is kept alive from
        /// construction on.
        /// </summary>
        public TransferQueueProxy(int systemTimeout, IXfrQueue ixfrQueue, IProxyParent proxyParent) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");
            this.systemTimeout = systemTimeout;
            this.ixfrQueue = ixfrQueue;
            // The as cast yields null instead of throwing when the queue lacks IXfrQueue2.
            this.ixfrQueue2 = ixfrQueue as IXfrQueue2;
            this.proxyParent = proxyParent;

            // Has to follow the assignment of ixfrQueue, because SetupLeaseTimer inspects that
            // reference to find the remote lease.
            SetupLeaseTimer();
        }

        /// <summary>
        /// Checks and stores credentials only when the wrapped queue implements IXfrQueue2;
        /// otherwise the call returns without checking anything. User and password must be
        /// non-empty, while domain may be null or empty. The local copy is stored before the queue
        /// is told, so if the forwarded call throws, later calls here still carry the new
        /// credentials.
        /// </summary>
        public void SetUserCredentials(string user, string password, string domain, bool encrypted)
        {
            if (!(this.ixfrQueue2 is null))
            {
                if (string.IsNullOrEmpty(user))
                    throw new ArgumentException("Zero-length username string passed to TransferQueueProxy.SetUserCredentials.");
                if (string.IsNullOrEmpty(password))
                    throw new ArgumentException("Zero-length password string passed to TransferQueueProxy.SetUserCredentials.");
                userCredentials = new UserCredentials2(user, password, domain, encrypted);
                ixfrQueue2.SetUserCredentials(user, password, domain, encrypted);
            }
        }

        /// <summary>
        /// Makes this proxy's own lease once, with a five-minute initial lease time, and hands the
        /// same one back on every later call.
        /// </summary>
        public override object InitializeLifetimeService() {
            if (ownLease is null) {
                // A lease's initial time can only be changed while the lease is still in its
                // initial state, which is why it is set right after creation and never again.
                ownLease = (ILease)base.InitializeLifetimeService();
                ownLease.InitialLeaseTime = TimeSpan.FromMinutes(5.0);
            }
            return ownLease;
        }
        #region IDisposable member
        /// <summary>
        /// Turns the timer off so the remote queue's lease is no longer renewed from here and can
        /// expire, then drops the queue reference.
        /// </summary>
        public void Dispose() {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");
            leaseTimer.Enabled = false;
            ixfrQueue = null;
        }
        #endregion

        /// <summary>
        /// Held as given, with trace logging on read and write.
        /// </summary>
        public string ClientHostName {
            get {
                if (traceLogger.IsTraceEnabled)
                    traceLogger.Trace("returning: " + clientHostName);
                return clientHostName;
            }
            set {
                if (traceLogger.IsTraceEnabled)
                    traceLogger.Trace(ServerUtil.GetParametersString(new object [] { value }));
                clientHostName = value;
            }
        }

        /// <summary>
        /// The timer ticks every 30,000 ms, that is every 30 seconds. It is created disabled and
        /// only switched on once a remote lease is found.
        /// </summary>
        private void SetupLeaseTimer() {
            leaseTimer = new Timer();
            leaseTimer.Interval = 30000.0;
            leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            leaseTimer.Enabled = false;
            // A local, non-remoted queue has no real proxy; ilease then stays null and the timer
            // stays off.
            realProxy = RemotingServices.IsTransparentProxy(ixfrQueue) ? RemotingServices.GetRealProxy(ixfrQueue) : null;
            if (!(realProxy is null)) {
                transparentProxy = realProxy.GetTransparentProxy();
                if (!(transparentProxy is null)) {
                    // GetLifetimeService returns null for an object whose lifetime is unlimited,
                    // in which case there is nothing to renew and the timer stays off.
                    ilease = (ILease)((MarshalByRefObject)transparentProxy).GetLifetimeService();
                    if (!(ilease is null))
                        leaseTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread on each tick and renews only an active lease with 60
        /// seconds or less left, setting it to two minutes. With ticks 30 seconds apart, a lease at
        /// 61 seconds is skipped on one tick and renewed at about 31 seconds on the next.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e) {
            if (!(ilease is null)) { 
                if (ilease.CurrentState == LeaseState.Active) {
                    if (ilease.CurrentLeaseTime.TotalSeconds <= 60.0) {
                        ilease.Renew(TimeSpan.FromMinutes(2.0));
                    }
                }
            }
        }

        #region IXfrQueue Members
        /// <summary>
        /// The credential-carrying forwarding methods share this shape: set the credentials slot if
        /// credentials exist, call the queue, then free the slot so later calls on this thread
        /// don't carry it. If the queue call throws, the free step is skipped and the slot stays
        /// set on this thread.
        /// </summary>
        public void GetThumbnailImage(string uri, out object image) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { uri }));
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.GetThumbnailImage(uri, out image);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                // Only SocketException is translated; any other exception from the queue passes
                // through unchanged.
                throw new RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] { image }));
        }

        /// <summary>
        /// Does not place credentials in the call context. If the remote call fails, pluginMgr
        /// stays null and the next call tries again; once built, the wrapper is returned without
        /// asking the queue again.
        /// </summary>
        public IPluginManager GetPluginMgrInterface() {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");
            try {
                if (pluginMgr is null)
                    pluginMgr = new PluginManagerProxy(systemTimeout, ixfrQueue.GetPluginMgrInterface());
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + pluginMgr);
            return pluginMgr;
        }

        /// <summary>
        /// Same forwarding shape as GetThumbnailImage, with nothing returned to log.
        /// </summary>
        public void AbortXfrItem(int token) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { token }));
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.AbortXfrItem(token);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }
        
        /// <summary>
        /// The properties string is passed through as is; data comes back as whatever object the
        /// queue fills in.
        /// </summary>
        public void GetXfrItemProperty(int token, string properties, out object data) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { token, properties }));
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.GetXfrItemProperty(token, properties, out data);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] { data }));
        }
        
        public object XfrImmediate(string srcUml, string destUml) {
            throw new Exception("Not implemented.");
        }
        
        public void GetXfrItemXml(int token, out string xmlData) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { token }));
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.GetXfrItemXml(token, out xmlData);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] { xmlData }));
        }
        
        /// <summary>
        /// token is set by the queue; this method only passes it back and logs it.
        /// </summary>
        public void AddXfrItem(string srcUml, string destUml, string type, out int token) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { srcUml, destUml, type }));
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.AddXfrItem(srcUml, destUml, type, out token);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] { token }));
        }
        
        public void GetAssetXml(string uri, out string xmlData) {
            if(traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { uri }));
            
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.GetAssetXml(uri, out xmlData);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch (SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
            if(traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] { xmlData }));
        }
        
        public void EnumerateXfrItems(out string xmlData, out int retCnt) {
            if(traceLogger.IsTraceEnabled)
                traceLogger.Trace("");
            
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.EnumerateXfrItems(out xmlData, out retCnt);
                // A null or empty XML result counts as failure and is reported as a
                // RemotingTimeoutException, the same type a socket failure produces, so callers
                // handle both alike. That exception is not a SocketException, so the catch below
                // lets it through as is, and retCnt never reaches the caller.
                if (string.IsNullOrEmpty(xmlData))
                    throw new RemotingTimeoutException("EnumerateXmlItems was unable to enumerate the transfer queue. Throwing RemoteTimeoutException");
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
            if(traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] { xmlData, retCnt }));
        }
        
        public void RemoveXfrItem(int token) {
            if(traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { token }));
            
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.RemoveXfrItem(token);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }
        
        /// <summary>
        /// securityToken and processId are forwarded unchanged, next to any stored call-context
        /// credentials.
        /// </summary>
        public void AddXfrItemEx(string srcUml, string destUml, string type, int securityToken, int processId, out int token) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { srcUml, destUml, type, securityToken, processId  }));
            try {
                if (!(userCredentials is null))
                    CallContext.SetData("UserCredentials", userCredentials);
                ixfrQueue.AddXfrItemEx(srcUml, destUml, type, securityToken, processId, out token);
                if (!(userCredentials is null))
                    CallContext.FreeNamedDataSlot("UserCredentials");
            }
            catch(SocketException e) {
                throw new RemotingTimeoutException(e.Message, e);
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] {token}));
        }
        
        public object XfrImmediateEx(string srcUml, string destUml, int securityToken, int processId) {
            throw new Exception("Not implemented.");
        }
        #endregion

        #region IXfrQueue2 Members
        /// <summary>
        /// The trace line logs fixed placeholders instead of the user name and password. token is
        /// preset to 0 and stays 0 when the queue lacks IXfrQueue2, with no exception raised, so a
        /// 0 token can mean the call never reached a queue.
        /// </summary>
        public void AddXfrItemEx2(string srcUml, string destUml, string type, string username, string password, string domain, out int token) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { srcUml, destUml, type, "USERNAME", "PASSWORD", domain }));
            token = 0;
            if (!(ixfrQueue2 is null)) {
                try {
                    if (!(userCredentials is null))
                        CallContext.SetData("UserCredentials", userCredentials);
                    // Explicit credentials go as arguments, while any stored ones also travel in
                    // the call context.
                    ixfrQueue2.AddXfrItemEx2(srcUml, destUml, type, username, password, domain, out token);
                    if (!(userCredentials is null))
                        CallContext.FreeNamedDataSlot("UserCredentials");
                }
                catch(SocketException e) {
                    throw new RemotingTimeoutException(e.Message, e);
                }
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object [] {token}));
        }

        /// <summary>
        /// Unlike the credential-carrying forwarding methods, this one never sets the call context
        /// slot; only the credentials passed as arguments go with the call.
        /// </summary>
        public void XfrImmediateEx2(string srcUml, string destUml, string username, string password, string domain, out int token) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object [] { srcUml, destUml, "USERNAME", "PASSWORD", domain }));
            token = 0;
            if (!(ixfrQueue2 is null)) {
                try {
                    ixfrQueue2.XfrImmediateEx2(srcUml, destUml, username, password, domain, out token);
                }
                catch (SocketException e) {
                    throw new RemotingTimeoutException(e.Message, e);
                }
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { token }));
        }

        public void GetProgressInfo(
            int token, out int nXfrState, out int hrInternal, out UInt64 nTotalBytes, out UInt64 nCurBytes, 
            out UInt64 nTotalFields, out UInt64 nCurFields, out int nAveRate, out int nLastRate) {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { token }));
            // C# requires every out parameter to be assigned on every path, so all are zeroed
            // first; without IXfrQueue2 the caller gets these zeros.
            nXfrState = 0;
            hrInternal = 0;
            nTotalBytes = 0;
            nCurBytes = 0;
            nTotalFields = 0;
            nCurFields = 0;
            nAveRate = 0;
            nLastRate = 0;

            if (!(ixfrQueue2 is null)) {
                try {
                    if (!(userCredentials is null))
                        CallContext.SetData("UserCredentials", userCredentials);
                    ixfrQueue2.GetProgressInfo(token, out nXfrState, out hrInternal, out nTotalBytes, out nCurBytes, out nTotalFields, out nCurFields, out nAveRate, out nLastRate);
                    if (!(userCredentials is null))
                        CallContext.FreeNamedDataSlot("UserCredentials");
                }
                catch (SocketException e) {
                    throw new RemotingTimeoutException(e.Message, e);
                }
            }
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { nXfrState, nTotalBytes, nCurBytes, nTotalFields, nCurFields, nAveRate, nLastRate }));
        }
        #endregion
    }
}
