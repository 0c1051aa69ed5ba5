/*
 * Wraps one media-manager object, usually a remoting proxy, and forwards each interface call to
 * it. Each forwarding method traces its arguments and results through NLog and turns a
 * SocketException into a RemotingTimeoutException. The constructor casts the single wrapped
 * reference to each later interface version. The IMediaMgr2, IMediaMgr3 and IMediaMgr4 methods
 * check that cast and fall back to fixed defaults when the version is missing. A 30-second timer
 * renews the remote lease while it is close to expiring, so the server object is kept alive as
 * long as this wrapper runs. Editors handed out are wrapped in EditorProxy and kept in a child
 * list, and Dispose detaches from the parent proxy and then tears down the timer, the wrapped
 * object and every child.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Channels;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;
using NLog;
using IxmeZo.Utility.ServerUtil;

using System.Collections.Generic;
using System.Net.Sockets;

using IxmeZo.Mseries.Editor;
using IxmeZo.Mseries.MediaMgr;

namespace IxmeZo.Mseries.MediaMgr
{
    /// <summary>
    /// The class is exposed to COM under this fixed GUID. ClassInterfaceType.None means no class
    /// interface is generated, so COM clients reach the object only through the interfaces it
    /// implements.
    /// </summary>
    [Guid("9109D86D-543E-4d29-9110-E907ED07B775")]
	[ClassInterface(ClassInterfaceType.None)]
    public class MediaMgrProxy : IMediaMgr, IDisposable, IMediaMgr2, IMediaMgr3, IMediaMgr4, IMediaMgr5, IMediaMgr6, IProxyParent
	{
		/// <summary>
		/// One logger is shared by all instances. Every method tests IsTraceEnabled first, so the
		/// parameter strings built by ServerUtil are only made when trace output is on.
		/// </summary>
		private static Logger traceLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The object every call is forwarded to. It is set once in the constructor and cleared
        /// only by Dispose.
        /// </summary>
        private IMediaMgr imediaMgr;
        /// <summary>
        /// This is the same object as imediaMgr, cast with 'as' to IMediaMgr2. The field is null
        /// when the wrapped object lacks that version, and every IMediaMgr2 method here tests it
        /// before forwarding.
        /// </summary>
        private IMediaMgr2 imediaMgr2;
        /// <summary>
        /// Null when the wrapped object lacks IMediaMgr3; each IMediaMgr3 method here then returns
        /// its preset defaults without making a call.
        /// </summary>
        private IMediaMgr3 imediaMgr3;
        /// <summary>
        /// Null when the wrapped object lacks IMediaMgr4; InvokeConsolidateMediaEx then returns 0.
        /// </summary>
        private IMediaMgr4 imediaMgr4;
        /// <summary>
        /// Null when the wrapped object lacks IMediaMgr5; SetAccessRules, SetSrvProperty and
        /// SqlExec test it before forwarding.
        /// </summary>
        private IMediaMgr5 imediaMgr5;
        /// <summary>
        /// Used only by CreateEditorWithProperty.
        /// </summary>
        private IMediaMgr6 imediaMgr6;

        /// <summary>
        /// Ticks every 30 seconds to check the remote lease. It is enabled only if SetupLeaseTimer
        /// finds a lease, and it is stopped and released in Dispose.
        /// </summary>
        private System.Timers.Timer leaseTimer = null;
        /// <summary>
        /// The remoting machinery behind imediaMgr, found in SetupLeaseTimer. It stays null when
        /// imediaMgr is an ordinary object rather than a transparent proxy.
        /// </summary>
        private RealProxy realProxy = null;
        private object transparentProxy = null;
        /// <summary>
        /// The lease of the remote object. OnTimedEvent reads its state and remaining time and
        /// renews it.
        /// </summary>
        private ILease ilease = null;

        /// <summary>
        /// Passed unchanged to each EditorProxy this class creates; the value is not otherwise used
        /// in this class.
        /// </summary>
        private int systemTimeout = 0;
        /// <summary>
        /// UTC time of the last GetXmlChanges call that was forwarded. It starts at the beginning
        /// of the local day, so the first call is only throttled if it comes in the first 200 ms of
        /// that day.
        /// </summary>
        private DateTime lastGetXmlChangesCallTime = DateTime.Today.ToUniversalTime();
		/// <summary>
		/// Set by either Dispose path, so the cleanup body runs at most once.
		/// </summary>
		private bool disposed;

        /// <summary>
        /// Serializes GetXmlChanges, so the 200 ms check and the timestamp update happen as one
        /// step. Without it, two threads could both pass the check.
        /// </summary>
        private object callLock = new object();

        /// <summary>
        /// The owner that is told when this object is disposed. It may be null, and it is cleared
        /// after the notification so the notification is sent only once.
        /// </summary>
        private IProxyParent proxyParent = null;

        /// <summary>
        /// Guards _proxyChildList for the add, remove and dispose-all methods, which can be called
        /// from different threads.
        /// </summary>
        private object _proxyChildLock = new object();
        /// <summary>
        /// Child proxies that this object disposes when it is itself disposed: the EditorProxy
        /// objects created here and any added through IProxyParent. The same child is never stored
        /// twice.
        /// </summary>
        private List<IDisposable> _proxyChildList = new List<IDisposable>();

        // Constructor
        public MediaMgrProxy(int systemTimeout, IMediaMgr imediaMgr, IProxyParent proxyParent)
		{
			// Only the timeout and the wrapped object are traced; the parent is not.
			if (traceLogger.IsTraceEnabled)
			{
                traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout, imediaMgr));
			}
			
			// The wrapped object is stored first, because the casts and the lease setup below all
			// read it.
			this.systemTimeout = systemTimeout;
            this.imediaMgr = imediaMgr;
            // Each 'as' cast yields null rather than throwing when the interface is missing. Later
            // methods use these nulls to decide whether to forward.
            imediaMgr2 = imediaMgr as IMediaMgr2;
            imediaMgr3 = imediaMgr as IMediaMgr3;
            imediaMgr4 = imediaMgr as IMediaMgr4;
            imediaMgr5 = imediaMgr as IMediaMgr5;
            imediaMgr6 = imediaMgr as IMediaMgr6;
            // Stored so Dispose can later call RemoveProxyChild on it.
            this.proxyParent = proxyParent;
            // This runs last because it reads imediaMgr, which must already be assigned.
            SetupLeaseTimer();
		}

        /// <summary>
        /// Runs only if Dispose was never called. Dispose(false) skips all managed cleanup and just
        /// marks the object disposed. A finalized wrapper therefore does not notify its parent,
        /// dispose the wrapped object or dispose its children.
        /// </summary>
        ~MediaMgrProxy()
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("");			
			}
			
			Dispose(false);
		}

		/// <summary>
		/// Public teardown. It does the full cleanup, then suppresses the finalizer, since nothing
		/// is left for the finalizer to do.
		/// </summary>
		public void Dispose()
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("");			
			}

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Shared cleanup for both paths. When disposeManagedResources is false, only the disposed
		/// flag is set, because other managed objects may already have been finalized.
		/// </summary>
		protected void Dispose(bool disposeManagedResources)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(ServerUtil.GetParametersString(disposeManagedResources));			
			}

			// A second call returns without doing anything.
			if (!this.disposed)
			{
				if (disposeManagedResources)
				{
                    // The parent is told first, so it stops tracking this object before the rest
                    // of the teardown runs. A later dispose-all on the parent will no longer reach
                    // this instance.
                    if (proxyParent != null)
                    {
                        proxyParent.RemoveProxyChild(this);
                        proxyParent = null;
                    }

                    // The timer is stopped and released before the lease references are dropped,
                    // so no further renewal ticks are scheduled.
                    leaseTimer.Enabled = false;
                    if (leaseTimer != null)
                    {
                        leaseTimer.Dispose();
                    }
                    leaseTimer = null;

                    // Once the timer is gone, this class renews the lease no more, and these
                    // references are simply released.
                    realProxy = null;
                    transparentProxy = null;
                    ilease = null;

                    // Any exception from the wrapped object's Dispose, such as one from a broken
                    // connection, is swallowed. This keeps it from stopping the disposal of the
                    // children that follows.
                    try
                    {
                        if (imediaMgr != null) imediaMgr.Dispose();
                    }
                    catch
                    {
                    }

                    // Children are disposed even if the wrapped object's Dispose failed.
                    DisposeAllProxyChildren();

                    // Cleared only after the children have been disposed.
                    imediaMgr = null;

				}
				disposed = true;
			}
		}

        /// <summary>
        /// Builds the timer disabled and turns it on only once a lease is found. An object without
        /// a lease therefore never gets ticks.
        /// </summary>
        private void SetupLeaseTimer()
        {
            // Any failure while probing the remoting setup is swallowed. The proxy still forwards
            // calls; it just gets no lease renewal.
            try
            {
                // The timer is created before anything else, so it exists even if the lease lookup
                // fails.
                this.leaseTimer = new System.Timers.Timer();
                // A 30-second check against a 60-second threshold means the lease is caught while
                // it has between 30 and 60 seconds left. For example, a tick that finds 75 s
                // remaining skips renewal, and the next tick finds 45 s and renews.
                this.leaseTimer.Interval = 1000 * 30; // 30 seconds
                // Elapsed is raised on a thread-pool thread, so OnTimedEvent can run alongside
                // calls on other threads.
                this.leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                this.leaseTimer.Enabled = false;

                // For a transparent remoting proxy this returns its RealProxy. For an ordinary
                // object it returns null, and the timer stays off.
                this.realProxy = RemotingServices.GetRealProxy(this.imediaMgr);
                if (this.realProxy != null)
                {
                    this.transparentProxy = this.realProxy.GetTransparentProxy();

                    // If this cast fails, the exception is caught by the empty catch below, and
                    // the timer stays disabled.
                    MarshalByRefObject transparentReference = (MarshalByRefObject)transparentProxy;
                    if (transparentReference != null)
                    {
                        // GetLifetimeService returns the lease as an object. If it comes back
                        // null, the timer stays off.
                        this.ilease = (ILease)transparentReference.GetLifetimeService();
                        if (this.ilease != null)
                        {
                            // The only place the timer is enabled.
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
        /// Timer callback. It renews the lease by two minutes when the lease is Active and has a
        /// minute or less left. For example, 50 s left in the Active state gives Renew(2 min),
        /// while 80 s left does nothing on this tick.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Errors here, such as an unreachable server, are dropped, and the next tick 30
            // seconds later tries again.
            try
            {
                if (this.ilease != null)
                {
                    // CurrentLeaseTime is the time left before the lease expires, read as
                    // fractional seconds for the 60-second test.
                    TimeSpan leaseTime = this.ilease.CurrentLeaseTime;
                    double seconds = leaseTime.TotalSeconds;

                    LeaseState leaseState = this.ilease.CurrentState;
                    // Only Active leases are renewed; leases in any other state are left
                    // untouched.
                    if (leaseState == LeaseState.Active)
                    {
                        if (seconds <= 60) // 1 minute
                        {
                            this.ilease.Renew(TimeSpan.FromMinutes(2));
                        }
                    }
                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Forwards the call to the wrapped object. A SocketException is rethrown as a
		/// RemotingTimeoutException with the same message and the socket error as inner exception.
		/// All other exceptions pass through unchanged, and the other forwarding methods below
		/// follow the same pattern.
		/// </summary>
		public object	GetProperty(String uri, String  propertyQuery)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(ServerUtil.GetParametersString(uri, propertyQuery));
			}
						
			object result = null;
			try
			{				
				// The value comes back as the untyped object the wrapped call produced; nothing is
				// converted here.
				result = imediaMgr.GetProperty(uri, propertyQuery);
			}
			catch(SocketException ex)
			{
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
			}
						
			return result;
		}

        /// <summary>
        /// count is passed by reference in both directions. Its value after the call comes from the
        /// wrapped object and is traced together with the returned int.
        /// </summary>
        public int EnumerateBins(String volume, ref int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, count));
            }

            int result = 0;
            try
            {
                // If this throws, neither result nor count is traced, and the exception ends the
                // method.
                result = imediaMgr.EnumerateBins(volume, ref count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, count));
            }

            return result;
        }
        
        /// <summary>
        /// Nothing is returned, so only the arguments are traced.
        /// </summary>
        public void	SetTrimLimits(int trimExtraIn, int trimExtraOut)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(trimExtraIn, trimExtraOut));
            }

            try
            {
                imediaMgr.SetTrimLimits(trimExtraIn, trimExtraOut);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Uses the same ref-count forwarding as EnumerateBins. The returned int and the updated
        /// count are logged together.
        /// </summary>
        public int	SelectMetadata(String uri, ref int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, count));
            }

            int result = 0;
            try
            {
                result = imediaMgr.SelectMetadata(uri, ref count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, count));
            }

            return result;
        }

        /// <summary>
        /// Forwards the volume and bin names as given; no checks are made here.
        /// </summary>
        public void	DeleteBin(String volume, String bin)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, bin));
            }

            try
            {
                imediaMgr.DeleteBin(volume, bin);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// When tracing is on, the whole xmlData string goes into the trace line, so large
        /// documents produce large log entries.
        /// </summary>
        public void CreateAssetFromXml(String uri, String xmlData)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, xmlData));
            }

            try
            {
                imediaMgr.CreateAssetFromXml(uri, xmlData);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The query string is traced and forwarded as given. The returned int and count come
        /// straight from the wrapped object.
        /// </summary>
        public int	SelectAssets(String query, ref int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(query, count));
            }

            int result = 0;
            try
            {
                result = imediaMgr.SelectAssets(query, ref count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, count));
            }

            return result;
        }

        /// <summary>
        /// A void forward. Only a SocketException is converted; any other failure reaches the
        /// caller unchanged.
        /// </summary>
        public void	RenameBin(String oldUri, String newBin)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(oldUri, newBin));
            }

            try
            {
                imediaMgr.RenameBin(oldUri, newBin);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the wrapped object's current volume and bin into the caller's variables.
        /// </summary>
        public void	GetCurrentBin(ref String volume, ref String bin)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                // The caller's incoming values are discarded before the call. Because ref
                // parameters write straight through, the caller's variables are left null if the
                // call throws.
                volume = null;
                bin = null;
                imediaMgr.GetCurrentBin(ref volume, ref bin);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(volume, bin));
            }
        }

        /// <summary>
        /// Wraps the editor from the wrapped object in an EditorProxy, with this object as parent,
        /// and registers it as a child. Disposing this proxy therefore disposes the editor wrapper
        /// too.
        /// </summary>
        public ISimpleEditor CreateEditor(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            EditorProxy editorProxy = null;
            try
            {
                ISimpleEditor editor = imediaMgr.CreateEditor(uri);
                // If the wrapped call throws, this line is never reached, and no proxy is created
                // or registered.
                editorProxy = new EditorProxy(systemTimeout, editor, this);
                // The child is added inside the try, so a SocketException from the wrapped call
                // leaves the child list unchanged.
                AddProxyChild(editorProxy);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + editorProxy);
            }

            return editorProxy;
        }

        /// <summary>
        /// Forwards the cookie as given; it is not checked against earlier select calls here.
        /// </summary>
        public void	CloseResults(int resultCookie)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(resultCookie));
            }

            try
            {
                imediaMgr.CloseResults(resultCookie);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        public void	CreateBin(String volume, String bin)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, bin));
            }

            try
            {
                imediaMgr.CreateBin(volume, bin);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// A throttled poll. A call within 200 ms of the last forwarded one returns count 0 and an
        /// empty string without contacting the wrapped object. For example, if a call was forwarded
        /// at 10.000 s, a call at 10.150 s gets empty output and keeps the old timestamp, and a
        /// call at 10.210 s is forwarded and becomes the new reference.
        /// </summary>
        public void	GetXmlChanges(int maxCount, ref int count, out String xmlData)
        {
            lock (callLock)
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(ServerUtil.GetParametersString(maxCount));
                }

                // Both outputs are set up front, so the throttled early return still hands back
                // defined values.
                count = 0;
                xmlData = "";
                DateTime utcTime = DateTime.UtcNow;
                if ((utcTime - lastGetXmlChangesCallTime).TotalMilliseconds < 200)
                {
                    return;
                }
                // The timestamp is moved before the call, so a call that fails still counts toward
                // the 200 ms window.
                lastGetXmlChangesCallTime = utcTime;
                try
                {
                    imediaMgr.GetXmlChanges(maxCount, ref count, out xmlData);
                }
                catch (SocketException ex)
                {
                    throw new RemotingTimeoutException(ex.Message, ex);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + ServerUtil.GetParametersString(count, xmlData));
                }
            }
        }

        /// <summary>
        /// Only volume and bin are traced on entry; the incoming count is not. The count set by the
        /// wrapped object is logged on return.
        /// </summary>
        public int	EnumerateAssets(String volume, String bin, ref int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, bin));
            }

            int result = 0;
            try
            {
                result = imediaMgr.EnumerateAssets(volume, bin, ref count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, count));
            }

            return result;
        }

        /// <summary>
        /// All arguments and outputs are passed straight through. The cookie, start index and
        /// maximum are traced on entry, and the count and XML on return.
        /// </summary>
        public void	GetXmlResults(int resultCookie, int startIndex, int maxCount, ref int count, out String xmlData)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(resultCookie, startIndex, maxCount));
            }

            try
            {
                imediaMgr.GetXmlResults(resultCookie, startIndex, maxCount, ref count, out xmlData);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(count, xmlData));
            }
        }

        /// <summary>
        /// The output is filled only by the wrapped object, with no default set here first.
        /// </summary>
        public void	GetRemoteHosts(out String xmlData)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                imediaMgr.GetRemoteHosts(out xmlData);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(xmlData));
            }
        }

        /// <summary>
        /// A void forward of the volume name.
        /// </summary>
        public void	EmptyRecycleBin(String volume)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume));
            }

            try
            {
                imediaMgr.EmptyRecycleBin(volume);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// A false result always comes from the wrapped object's answer, since any failure throws
        /// instead of returning the preset false.
        /// </summary>
        public bool	BinExists(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            bool result = false;
            try
            {
                result = imediaMgr.BinExists(uri);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Nothing is returned to the caller; only an exception from the wrapped object can reach
        /// it, and it passes through unchanged unless it is a SocketException.
        /// </summary>
        public void	IsValidAssetName(String assetName)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(assetName));
            }

            try
            {
                imediaMgr.IsValidAssetName(assetName);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The thumbnail is passed back as whatever object the wrapped call returned.
        /// </summary>
        public object GetThumbnail(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            object result = null;
            try
            {
                result = imediaMgr.GetThumbnail(uri);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result));
            }

            return result;
        }

        /// <summary>
        /// Both outputs come only from the wrapped call, and they are traced together on return.
        /// </summary>
        public void	GetAllMetadataTags(out int count, out String xmlData)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                imediaMgr.GetAllMetadataTags(out count, out xmlData);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(count, xmlData));
            }
        }

        /// <summary>
        /// A void forward of the uri to the wrapped object.
        /// </summary>
        public void DeleteAsset(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            try
            {
                imediaMgr.DeleteAsset(uri);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Both uris are traced, then forwarded in the same order.
        /// </summary>
        public void CopyAsset(String currentUri, String newUri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(currentUri, newUri));
            }

            try
            {
                imediaMgr.CopyAsset(currentUri, newUri);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The data object is traced through GetParametersString alongside uri and tag name before
        /// being forwarded.
        /// </summary>
        public void AddMetadata(String uri, String tagName, object data)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, tagName, data));
            }

            try
            {
                imediaMgr.AddMetadata(uri, tagName, data);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// A void forward; only a SocketException is converted.
        /// </summary>
        public void RemoveMetadata(String uri, String extensionUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, extensionUuid));
            }

            try
            {
                imediaMgr.RemoveMetadata(uri, extensionUuid);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Forwards the move to the wrapped object with the same argument order.
        /// </summary>
        public void MoveAsset(String oldUri, String newUri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(oldUri, newUri));
            }

            try
            {
                imediaMgr.MoveAsset(oldUri, newUri);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The out count is set by the wrapped object and traced on return.
        /// </summary>
        public void GetNumAssets(String volume, String bin, out int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, bin));
            }

            try
            {
                imediaMgr.GetNumAssets(volume, bin, out count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + count);
            }
        }

        /// <summary>
        /// Like BinExists, a false result only comes from the wrapped object's answer.
        /// </summary>
        public bool AssetExists(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            bool result = false;
            try
            {
                result = imediaMgr.AssetExists(uri);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Only uri and query are traced on entry; the returned int and the updated count are
        /// traced on exit.
        /// </summary>
        public int	SelectExtension(String uri, String query, ref int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, query));
            }

            int result = 0;
            try
            {
                result = imediaMgr.SelectExtension(uri, query, ref count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, count));
            }

            return result;
        }

        /// <summary>
        /// A void forward of the old uri and new name.
        /// </summary>
        public void	RenameAsset(String oldUri, String newName)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(oldUri, newName));
            }

            try
            {
                imediaMgr.RenameAsset(oldUri, newName);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The incoming count is not traced; the returned int and the updated count are.
        /// </summary>
        public int	EnumerateVolumes(ref int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            int result = 0;
            try
            {
                result = imediaMgr.EnumerateVolumes(ref count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result,count));
            }

            return result;
        }

        /// <summary>
        /// Sets the wrapped object's current bin, which GetCurrentBin later reads back through the
        /// same object.
        /// </summary>
        public void	SetCurrentBin(String volume, String bin)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, bin));
            }

            try
            {
                imediaMgr.SetCurrentBin(volume, bin);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns nothing, so, as with IsValidAssetName, any rejection can only arrive as an
        /// exception.
        /// </summary>
        public void	IsValidBinName(String binName)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(binName));
            }

            try
            {
                imediaMgr.IsValidBinName(binName);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// There is no return trace; both outputs reach the caller without being logged.
        /// </summary>
        public void	GetResultProperty(int resultCookie, String propertyQuery, int startIndex, int maxCount, out int count, out object data)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(resultCookie, propertyQuery, startIndex, maxCount));
            }

            try
            {
                imediaMgr.GetResultProperty(resultCookie, propertyQuery, startIndex, maxCount, out count, out data);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Without IMediaMgr2, the output stays an empty string and no call is made.
        /// </summary>
        public void	GetXmlPermissions(String volume, String bin, out String xmlPermissions)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, bin));
            }

            xmlPermissions = "";
            try
            {
                if (imediaMgr2 != null)
                {
                    imediaMgr2.GetXmlPermissions(volume, bin, out xmlPermissions);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(xmlPermissions));
            }
        }

        /// <summary>
        /// Does nothing when the wrapped object lacks IMediaMgr2.
        /// </summary>
        public void	SetXmlPermissions(String volume, String bin, String xmlPermissions)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, bin, xmlPermissions));
            }

            try
            {
                if (imediaMgr2 != null)
                {
                    imediaMgr2.SetXmlPermissions(volume, bin, xmlPermissions);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns false without IMediaMgr2, unlike the Is...Allowed checks below, which return
        /// true.
        /// </summary>
        public bool	CanChangePermissions(String volume, String binName)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, binName));
            }

            bool result = false;
            try
            {
                if (imediaMgr2 != null)
                {
                    result = imediaMgr2.CanChangePermissions(volume, binName);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns true without IMediaMgr2, so a wrapped object without that version allows
        /// exploring every bin.
        /// </summary>
        public bool	IsExploreBinAllowed(String volume, String binName)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, binName));
            }

            bool result = true;
            try
            {
                if (imediaMgr2 != null)
                {
                    result = imediaMgr2.IsExploreBinAllowed(volume, binName);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns true without IMediaMgr2; otherwise the wrapped object decides.
        /// </summary>
        public bool	IsRenameClipAllowed(String volume, String binName)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, binName));
            }

            bool result = true;
            try
            {
                if (imediaMgr2 != null)
                {
                    result = imediaMgr2.IsRenameClipAllowed(volume, binName);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns true without IMediaMgr2; otherwise the wrapped object decides.
        /// </summary>
        public bool	IsDeleteClipAllowed(String volume, String binName)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, binName));
            }

            bool result = true;
            try
            {
                if (imediaMgr2 != null)
                {
                    result = imediaMgr2.IsDeleteClipAllowed(volume, binName);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Each read is a separate forwarded call. It returns an empty string when IMediaMgr2 is
        /// absent.
        /// </summary>
        public String HostName
        {
            get
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("");
                }

                string result = "";
                try
                {
                    if (imediaMgr2 != null)
                    {
                        result = imediaMgr2.HostName;
                    }
                }
                catch (SocketException ex)
                {
                    throw new RemotingTimeoutException(ex.Message, ex);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + result);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns true when IMediaMgr2 is absent; otherwise the wrapped object's answer is
        /// returned.
        /// </summary>
        public bool CheckForValidAccount(String user, bool isSID)
        {
            if (traceLogger.IsTraceEnabled)
            {
                // Only a fixed label and isSID are traced; the user argument is never written to
                // the log.
                traceLogger.Trace(ServerUtil.GetParametersString("USERNAME", isSID));
            }

            bool result = true;
            try
            {
                if (imediaMgr2 != null)
                {
                    result = imediaMgr2.CheckForValidAccount(user, isSID);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Loads the bin's permission XML through this proxy's own GetXmlPermissions, then shows a
        /// modal Windows Forms dialog built on it. It returns without any UI when IMediaMgr2 is
        /// absent.
        /// </summary>
        public void ShowPermissionsDialog(String volume, String binName, String host, String suiteName, String app)
        {
            if (imediaMgr2 == null)
            {
                return;
            }
            
            String xmlPermissions = null;

            // Going through GetXmlPermissions, rather than imediaMgr2 directly, keeps tracing and
            // SocketException mapping for this read.
            GetXmlPermissions(volume, binName, out xmlPermissions);

            // MediaSecurity receives the raw imediaMgr2, so any call it makes on that reference
            // skips this proxy's tracing and exception mapping. HostName is read here and again on
            // the next line, which means two forwarded calls.
            MediaSecurity mediaSec = new MediaSecurity(xmlPermissions, volume, binName, HostName, imediaMgr2);
            Permissions dlg = new Permissions(mediaSec, HostName);
            dlg.Text = "Permission settings for " + binName;

            // Blocks the calling thread until the dialog closes; the dialog is disposed right
            // afterwards.
            dlg.ShowDialog();
            dlg.Dispose();
        }
		
		/// <summary>
		/// Traces its arguments and then always throws NotSupportedException; nothing is forwarded.
		/// </summary>
		public void RenameAssetEx(String oldUri, String newName, int userToken)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(ServerUtil.GetParametersString(oldUri, newName, userToken));
			}
			
			throw new NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException after tracing; the wrapped object is never called.
        /// </summary>
        public void DeleteAssetEx(String uri, int userToken)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, userToken));
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException. count is not changed before the throw.
        /// </summary>
        public int SelectAssetsEx(String query, ref int count, int userToken)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(ServerUtil.GetParametersString(query, userToken));
			}
			
			throw new NotSupportedException();
		}

		/// <summary>
		/// Both error lists are set to null first, which is what the caller gets when IMediaMgr3 is
		/// absent.
		/// </summary>
		public void	CloseAsyncOp(int asyncCookie, out object errList, out object errUriList)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(ServerUtil.GetParametersString(asyncCookie));
			}

			errList = null;
			errUriList = null;
            try
            {
                if (imediaMgr3 != null)
                {
                    imediaMgr3.CloseAsyncOp(asyncCookie, out errList, out errUriList);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns an empty string when IMediaMgr3 is absent.
        /// </summary>
        public String GetAssetUri(String volume, String assetId)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, assetId));
            }

            string result = "";
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.GetAssetUri(volume, assetId);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// All outputs start at zero or empty and the result at false. That is exactly what the
        /// caller gets when IMediaMgr3 is absent.
        /// </summary>
        public bool	GetAsyncStatus(int asyncCookie, out int percentComplete, out String curUri, out int errCount)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(ServerUtil.GetParametersString(asyncCookie));
            }

            percentComplete = 0;
            curUri = "";
            errCount = 0;
            bool result = false;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.GetAsyncStatus(asyncCookie, out percentComplete, out curUri, out errCount);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string without IMediaMgr3.
        /// </summary>
        public String GetBinUri(String volume, String binId)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, binId));
            }

            String result = "";
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.GetBinUri(volume, binId);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// uri starts empty and the result 0; both are overwritten only when IMediaMgr3 is present.
        /// </summary>
        public int	GetLastAsyncError(Int32 asyncCookie, out String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(asyncCookie));
            }

            int result = 0;
            uri = "";
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.GetLastAsyncError(asyncCookie, out uri);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns 0 with no call when IMediaMgr3 is absent; otherwise the wrapped object's int is
        /// returned unchanged.
        /// </summary>
        public int	InvokeConsolidateMedia(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            int result = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.InvokeConsolidateMedia(uri);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Same pattern as InvokeConsolidateMedia, with 0 as the fallback result.
        /// </summary>
        public int	InvokeDeleteAll(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            int result = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.InvokeDeleteAll(uri);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// uriList is forwarded as an untyped object; its contents are not checked here.
        /// </summary>
        public int InvokeDeleteAssets(object uriList)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uriList));
            }

            int result = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.InvokeDeleteAssets(uriList);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Only uriList is traced; newBinUri is forwarded but not logged.
        /// </summary>
        public int InvokeMoveAssets(object uriList, String newBinUri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uriList));
            }

            int result = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.InvokeMoveAssets(uriList, newBinUri);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns 0 without a call when IMediaMgr3 is absent.
        /// </summary>
        public int	InvokeMoveBin(String oldUri, String newUri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(oldUri, newUri));
            }

            int result = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.InvokeMoveBin(oldUri, newUri);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns 0 without IMediaMgr3; otherwise the wrapped result is returned.
        /// </summary>
        public int InvokeRenameBin(String oldUri, String newBin)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(oldUri, newBin));
            }

            int result = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.InvokeRenameBin(oldUri, newBin);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// A void IMediaMgr3 forward that silently does nothing when that version is missing.
        /// </summary>
        public void	MoveBin(String oldUri, String newUri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(oldUri, newUri));
            }

            try
            {
                if (imediaMgr3 != null)
                {
                    imediaMgr3.MoveBin(oldUri, newUri);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }
        
        /// <summary>
        /// count is zeroed first, so it is assigned on the path without IMediaMgr3. Only the result
        /// is traced on return, not count.
        /// </summary>
        public int	SelectAllAssets(String uri, String whereClause, out int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, whereClause));
            }

            int result = 0;
            count = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.SelectAllAssets(uri, whereClause, out count);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Same as SelectAllAssets, for bins: count starts at 0 and the result at 0.
        /// </summary>
        public int SelectAllBins(String volume, String whereClause, out int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(volume, whereClause));
            }

            int result = 0;
            count = 0;
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.SelectAllBins(volume, whereClause, out count);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string without IMediaMgr3.
        /// </summary>
        public String UriToPath(String uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            String result = "";
            try
            {
                if (imediaMgr3 != null)
                {
                    result = imediaMgr3.UriToPath(uri);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Empties the child list one element at a time under the lock. A child whose Dispose
        /// throws is dropped anyway, and the loop moves on to the next.
        /// </summary>
        public void DisposeAllProxyChildren()
        {
            lock (_proxyChildLock)
            {
                // Each child is taken out before it is disposed, as disposing removes it from this list.
                while (_proxyChildList.Count > 0)
                {
                    IDisposable child = _proxyChildList[0];
                    _proxyChildList.RemoveAt(0);
                    try
                    {
                        // If a child's Dispose calls back into RemoveProxyChild on this thread,
                        // the lock is re-entrant and admits it. The child is already out of the
                        // list, so that call finds nothing to remove.
                        child.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A duplicate add is ignored, so DisposeAllProxyChildren disposes a child once even if it
        /// was registered twice.
        /// </summary>
        public void AddProxyChild(IDisposable child)
        {
            lock (_proxyChildLock)
            {
                if (!_proxyChildList.Contains(child))
                {
                    _proxyChildList.Add(child);
                }
            }
        }

        /// <summary>
        /// Removing a child that is not in the list does nothing.
        /// </summary>
        public void RemoveProxyChild(IDisposable child)
        {
            lock (_proxyChildLock)
            {
                if (_proxyChildList.Contains(child))
                {
                    _proxyChildList.Remove(child);
                }
            }
        }
        /// <summary>
        /// The IMediaMgr4 variant; it returns 0 without a call when that interface is absent.
        /// </summary>
        public int InvokeConsolidateMediaEx(object uriList)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uriList));
            }

            int result = 0;
            try
            {
                if (imediaMgr4 != null)
                {
                    result = imediaMgr4.InvokeConsolidateMediaEx(uriList);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// Like CreateEditor, but through IMediaMgr5. The xmlData argument is forwarded but left
        /// out of the trace.
        /// </summary>
        public ISimpleEditor CreateEditorFromXml(String uri, String xmlData)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            EditorProxy editorProxy = null;
            try
            {
                ISimpleEditor editor = imediaMgr5.CreateEditorFromXml(uri, xmlData);
                // The wrapper is parented and registered exactly as in CreateEditor.
                editorProxy = new EditorProxy(systemTimeout, editor, this);
                AddProxyChild(editorProxy);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + editorProxy);
            }

            return editorProxy;
        }

        /// <summary>
        /// id is forwarded but not traced. The returned editor is wrapped and registered like the
        /// others.
        /// </summary>
        public ISimpleEditor CreateEditorWithId(String uri, String id)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            EditorProxy editorProxy = null;
            try
            {
                ISimpleEditor editor = imediaMgr5.CreateEditorWithId(uri, id);
                editorProxy = new EditorProxy(systemTimeout, editor, this);
                AddProxyChild(editorProxy);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + editorProxy);
            }

            return editorProxy;
        }

        /// <summary>
        /// xmlPermissions starts empty and is overwritten by the wrapped call.
        /// </summary>
        public void GetAccessRules(String uri, out String xmlPermissions)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            xmlPermissions = "";
            try
            {
                imediaMgr5.GetAccessRules(uri, out xmlPermissions);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(xmlPermissions));
            }
        }

        /// <summary>
        /// flags is traced alongside uri, and the returned string goes back unchanged.
        /// </summary>
        public String GetAssetState(String uri, uint flags)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, flags));
            }

            string result = "";
            try
            {
                result = imediaMgr5.GetAssetState(uri, flags);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + result);
            }

            return result;
        }

        /// <summary>
        /// openMode is forwarded but not traced. The returned editor is wrapped in an EditorProxy
        /// and added as a child.
        /// </summary>
        public ISimpleEditor GetEditor(String uri, OpenMode openMode)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            EditorProxy editorProxy = null;
            try
            {
                ISimpleEditor editor = imediaMgr5.GetEditor(uri, openMode);
                editorProxy = new EditorProxy(systemTimeout, editor, this);
                AddProxyChild(editorProxy);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + editorProxy);
            }

            return editorProxy;
        }

        /// <summary>
        /// The query and count are traced on entry, and the result and updated count on return.
        /// </summary>
        public int	Select(String query, ref int count)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(query, count));
            }

            int result = 0;
            try
            {
                result = imediaMgr5.Select(query, ref count);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(result, count));
            }

            return result;
        }

        /// <summary>
        /// Does nothing when IMediaMgr5 is absent.
        /// </summary>
        public void SetAccessRules(String uri, String xmlPermissions)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, xmlPermissions));
            }

            try
            {
                if (imediaMgr5 != null)
                {
                    imediaMgr5.SetAccessRules(uri, xmlPermissions);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Does nothing when IMediaMgr5 is absent; otherwise the value object is forwarded as
        /// given.
        /// </summary>
        public void	SetSrvProperty(String propertySpec, object value)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(propertySpec, value));
            }

            try
            {
                if (imediaMgr5 != null)
                {
                    imediaMgr5.SetSrvProperty(propertySpec, value);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The SQL text is traced in full before being forwarded. Nothing is done when IMediaMgr5
        /// is absent.
        /// </summary>
        public void	SqlExec(String sql)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(sql));
            }

            try
            {
                if (imediaMgr5 != null)
                {
                    imediaMgr5.SqlExec(sql);
                }
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The IMediaMgr6 variant of CreateEditor. Only uri is traced, while propertySpec and
        /// property are forwarded as given.
        /// </summary>
        public ISimpleEditor CreateEditorWithProperty(String uri, String propertySpec, object property)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri));
            }

            EditorProxy editorProxy = null;
            try
            {
                ISimpleEditor editor = imediaMgr6.CreateEditorWithProperty(uri, propertySpec, property);
                // The returned editor gets the same parent link and child registration as in the
                // other editor factories.
                editorProxy = new EditorProxy(systemTimeout, editor, this);
                AddProxyChild(editorProxy);
            }
            catch (SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + editorProxy);
            }

            return editorProxy;
        }
    }
}
