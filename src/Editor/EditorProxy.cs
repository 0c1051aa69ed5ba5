/*
 * Wraps one editor object, which may be a .NET Remoting proxy, in a single class that implements
 * the whole family of editor interfaces and forwards each call to the matching typed view of that
 * same object. The constructor derives every typed view from the one reference with as-casts,
 * keeps the parent for later unregistration, and starts a 30-second timer that keeps a remote
 * lease alive. Every forwarded member follows the same path: an optional trace of the arguments,
 * the call, conversion of a SocketException into a RemotingTimeoutException, then an optional
 * trace of the result. Dispose, or Detach which ends in Dispose, unregisters from the parent,
 * stops the timer and disposes the wrapped editor.
 */
namespace IxmeZo.Mseries.Editor
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Remoting.Proxies;
    using System.Timers;
    using IxmeZo.Utility.ServerUtil;
    using NLog;

    /// <summary>
    /// COM-creatable class. The Guid attribute fixes its class identifier, and
    /// ClassInterfaceType.None means COM clients reach it only through the interfaces listed below,
    /// never through a generated class interface. Each interface member delegates to a field that
    /// holds the wrapped editor cast to that interface. An interface the wrapped object lacks
    /// leaves its field null, and members of that interface then throw NullReferenceException when
    /// called.
    /// </summary>
    [Guid("6410BE8C-AF8C-4b56-AD6C-93C9736CEA8D"), ClassInterface(ClassInterfaceType.None)]
    public class EditorProxy : ISimpleEditor, IDisposable, IEventEditor, ITrackEditor, ISimpleEditor2, ITrackEditor2, IEventEditor2, ISimpleEditor3, ISimpleEditor4, ISimpleEditor5, ISimpleEditor6, ISimpleEditor7, ITrackEditor3, ISimpleEditor8
    {
        /// <summary>
        /// The wrapped editor that every other view is cast from. ISimpleEditor members, the lease
        /// lookup and Dispose all use this reference. Dispose(true) clears it, after which
        /// ISimpleEditor members can no longer be forwarded.
        /// </summary>
        private ISimpleEditor isimpleEditor;
        /// <summary>
        /// Same object as isimpleEditor, seen as IEventEditor. It is null when the object doesn't
        /// implement that interface, and Dispose(true) clears it together with isimpleEditor.
        /// </summary>
        private IEventEditor ieventEditor;
        /// <summary>
        /// This field and those below it up to isimpleEditor8 are further typed views of the same
        /// wrapped object, one per interface. Each is null when the object lacks that interface,
        /// and each backs only the members of its own interface region further down.
        /// </summary>
        private ITrackEditor itrackEditor;
        private ISimpleEditor2 isimpleEditor2;
        private ITrackEditor2 itrackEditor2;
        private IEventEditor2 ieventEditor2;
        private ISimpleEditor3 isimpleEditor3;
        private ISimpleEditor4 isimpleEditor4;
        private ISimpleEditor5 isimpleEditor5;
        private ISimpleEditor6 isimpleEditor6;
        private ISimpleEditor7 isimpleEditor7;
        private ITrackEditor3 itrackEditor3;
        private ISimpleEditor8 isimpleEditor8;
        /// <summary>
        /// Ticks every 30 seconds to check and renew the remote lease. It is enabled only once a
        /// lease has been found, and Dispose(true) stops and releases it.
        /// </summary>
        private System.Timers.Timer leaseTimer;
        /// <summary>
        /// Remoting plumbing resolved from isimpleEditor in SetupLeaseTimer. It stays null when
        /// that lookup yields nothing or throws.
        /// </summary>
        private RealProxy realProxy = null;
        private object transparentProxy = null;
        /// <summary>
        /// Lifetime lease of the remote editor. OnTimedEvent reads it on the timer's thread and
        /// does nothing while it is null, so nulling it in Dispose also ends renewal.
        /// </summary>
        private ILease ilease = null;
        private int systemTimeout;
        /// <summary>
        /// Set at the end of every Dispose(bool) call, so any later Dispose skips all cleanup.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Shared by all instances. Each member checks IsTraceEnabled first, so argument formatting
        /// costs nothing when tracing is off.
        /// </summary>
        private static Logger traceLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Owner that is told to drop this proxy on disposal. It is cleared afterwards so the owner
        /// is notified only once.
        /// </summary>
        private IProxyParent proxyParent;

        /// <summary>
        /// Builds every typed view from the single isimpleEditor argument, then sets up lease
        /// renewal. The as-casts never throw; a missing interface just leaves that field null.
        /// Construction therefore succeeds for any editor, and a gap only shows when a member of
        /// the missing interface is called.
        /// </summary>
        public EditorProxy(int systemTimeout, ISimpleEditor isimpleEditor, IProxyParent proxyParent)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout, isimpleEditor));
            }

            this.systemTimeout = systemTimeout;
            this.isimpleEditor = isimpleEditor;
            this.ieventEditor = isimpleEditor as IEventEditor;
            this.itrackEditor = isimpleEditor as ITrackEditor;
            this.isimpleEditor2 = isimpleEditor as ISimpleEditor2;
            this.itrackEditor2 = isimpleEditor as ITrackEditor2;
            this.ieventEditor2 = isimpleEditor as IEventEditor2;
            this.isimpleEditor3 = isimpleEditor as ISimpleEditor3;
            this.isimpleEditor4 = isimpleEditor as ISimpleEditor4;
            this.isimpleEditor5 = isimpleEditor as ISimpleEditor5;
            this.isimpleEditor6 = isimpleEditor as ISimpleEditor6;
            this.isimpleEditor7 = isimpleEditor as ISimpleEditor7;
            this.itrackEditor3 = isimpleEditor as ITrackEditor3;
            this.isimpleEditor8 = isimpleEditor as ISimpleEditor8;

            // Logged at Debug level whatever the trace setting is. Whether this view exists
            // decides whether the ISimpleEditor8 members at the end of the class can be forwarded.
            if (this.isimpleEditor8 == null)
            {
                traceLogger.Log(LogLevel.Debug, "simple editor 8 is null");
            }
            else
            {
                traceLogger.Log(LogLevel.Debug, "simple editor 8 is not null");
            }

            this.proxyParent = proxyParent;

            // Runs last so that the lease lookup sees the stored isimpleEditor. The timer it may
            // start calls back into this object on a thread-pool thread.
            this.SetupLeaseTimer();
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization. It
        /// passes false, so no managed object is touched: the parent, the timer and the remote
        /// editor may already be finalized. Only the disposed flag changes.
        /// </summary>
        ~EditorProxy()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            this.Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Public disposal entry point. Detach also reaches it after forwarding its own call.
        /// </summary>
        public void Dispose()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            this.Dispose(true);
            // Dispose(true) has already done all the cleanup, and the finalizer would only set the
            // flag again. Suppressing it also keeps the object off the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shared cleanup for Dispose and the finalizer. The disposed check turns repeated calls
        /// into no-ops. For example, Detach followed by an explicit Dispose runs the cleanup once.
        /// Managed objects are released only when disposeManagedResources is true.
        /// </summary>
        protected void Dispose(bool disposeManagedResources)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(disposeManagedResources));
            }

            if (!this.disposed)
            {
                if (disposeManagedResources)
                {
                    // Dispose managed resources
                    if (this.proxyParent != null)
                    {
                        // Unregisters before anything else is torn down. Nulling the field means
                        // the parent is told only once even if this branch were reached again.
                        this.proxyParent.RemoveProxyChild(this);
                        this.proxyParent = null;
                    }

                    // Disabling before disposing stops new Elapsed events. A handler already
                    // running on the pool thread may still read ilease, which is why OnTimedEvent
                    // checks it for null and catches failures.
                    this.leaseTimer.Enabled = false;
                    this.leaseTimer.Dispose();
                    this.leaseTimer = null;

                    // Dropping the lease reference makes any OnTimedEvent that runs after this
                    // point do nothing.
                    this.realProxy = null;
                    this.transparentProxy = null;
                    this.ilease = null;

                    // Any exception from disposing the wrapped editor is swallowed. This lets the
                    // remaining reference clearing and the disposed flag still complete.
                    try
                    {
                        this.isimpleEditor.Dispose();
                    }
                    catch
                    {

                    }

                    // Only the ISimpleEditor and IEventEditor references are cleared here. Calls
                    // through them afterwards throw NullReferenceException, which the members
                    // don't translate.
                    this.isimpleEditor = null;
                    this.ieventEditor = null;
                }
            }

            // Set outside the disposed check, so the finalizer path, which does no cleanup, also
            // marks the object disposed.
            this.disposed = true;
        }

        #endregion IDisposable Members

        /// <summary>
        /// Creates the renewal timer disabled and enables it only when the wrapped editor resolves,
        /// step by step, to a remoting lease: its RealProxy, then that proxy's transparent proxy,
        /// then the transparent proxy's lifetime service. A null anywhere in the chain leaves the
        /// timer off. Any exception is swallowed, such as an InvalidCastException when the object
        /// isn't a MarshalByRefObject or its lifetime service isn't an ILease. The proxy then still
        /// forwards calls, just without renewal.
        /// </summary>
        private void SetupLeaseTimer()
        {
            // Set up the timer aspects
            try
            {
                this.leaseTimer = new System.Timers.Timer();
                // The 30,000 ms interval is half of the 60-second threshold in OnTimedEvent, so a
                // lease gets at least one check inside its last minute.
                this.leaseTimer.Interval = 30000; // how often a timer event occurs
                this.leaseTimer.Elapsed += new ElapsedEventHandler(this.OnTimedEvent);
                this.leaseTimer.Enabled = false;

                // When this yields no RealProxy, the remaining lookups are skipped and the timer
                // stays off.
                this.realProxy = RemotingServices.GetRealProxy(this.isimpleEditor);
                if (this.realProxy != null)
                {
                    this.transparentProxy = this.realProxy.GetTransparentProxy();
                    if (this.transparentProxy != null)
                    {
                        // Asks the transparent proxy for its lifetime service, which is the lease
                        // controlling the remote object's lifetime. Both casts throw if the types
                        // don't match, and the catch below absorbs that.
                        this.ilease = (ILease)((MarshalByRefObject)this.transparentProxy).GetLifetimeService();
                        if (this.ilease != null)
                        {
                            // Enabled only here, after the whole chain has resolved to a non-null
                            // lease.
                            this.leaseTimer.Enabled = true;
                        }
                    }
                }
            }
            catch
            {
                // This is a problem, but it is not a show-stopper
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 30 seconds and renews the lease when it is close to
        /// expiring. Example: an Active lease with 45 s left is renewed for 2 minutes. One with 90
        /// s left is left alone and checked again about 30 s later, at roughly 60 s, when it
        /// qualifies. A lease in any state other than Active is never renewed here.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                if (this.ilease != null)
                {
                    TimeSpan timeSpan = this.ilease.CurrentLeaseTime;
                    double timeLeft = timeSpan.TotalSeconds;
                    LeaseState state = this.ilease.CurrentState;

                    // Renewal is requested only for an active lease. The 60-second window is twice
                    // the 30-second interval, so a lease that was just above 60 s on one tick
                    // still has about 30 s left when the next tick renews it.
                    if (state == LeaseState.Active && timeLeft <= 60.0)
                    {
                        this.ilease.Renew(TimeSpan.FromMinutes(2.0));
                    }
                }
            }
            catch
            {
                // this is a problem, but it's not a show-stopper.
            }
        }

        #region ISimpleEditor Members

        /// <summary>
        /// Forwards to the wrapped ISimpleEditor. As in every member below, only a SocketException
        /// is translated: it becomes a RemotingTimeoutException with the same message and the
        /// original as inner exception. Any other exception from the call passes through unchanged.
        /// </summary>
        public void SetEditDuration(string editUuid, object duration)
        {
            // Because of the IsTraceEnabled guard, GetParametersString is not even evaluated when
            // tracing is off.
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editUuid, duration));
            }

            try
            {
                this.isimpleEditor.SetEditDuration(editUuid, duration);
            }
            catch (SocketException se)
            {
                // Callers of this proxy see socket failures as remoting timeouts, so one catch for
                // RemotingTimeoutException covers both.
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns whatever the wrapped editor returns for the query. The null initial value is
        /// never returned, because either the call assigns retVal or the catch throws.
        /// </summary>
        public object GetProperty(string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(propertyQuery));
            }

            object retVal = null;
            try
            {
                retVal = this.isimpleEditor.GetProperty(propertyQuery);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                // The result is traced only after the call succeeds. A failed call leaves just the
                // entry trace line.
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards all seven arguments unchanged and returns the wrapped editor's string. The
        /// string.Empty initializer only satisfies definite assignment and never reaches the
        /// caller.
        /// </summary>
        public string CreateExtension(string location, object pos, string creator, string sclass, string name, string version, object data)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(location, pos, creator, name, version, data));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor.CreateExtension(location, pos, creator, sclass, name, version, data);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Delegates to ISimpleEditor.CopyEditFrom with the same three arguments and returns its
        /// string, which is traced when tracing is on.
        /// </summary>
        public string CopyEditFrom(string fromEditUuid, string fromUri, string beforeEditUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(fromEditUuid, fromUri, beforeEditUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor.CopyEditFrom(fromEditUuid, fromUri, beforeEditUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Passes both integers through as given. No range checking happens in the proxy, so any
        /// validation is left to the wrapped editor.
        /// </summary>
        public void SetTrimLimits(int trimExtraIn, int trimExtraOut)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(trimExtraIn, trimExtraOut));
            }

            try
            {
                this.isimpleEditor.SetTrimLimits(trimExtraIn, trimExtraOut);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the uri and context cookie. Unlike Detach, it doesn't change this proxy's own
        /// state or lifetime.
        /// </summary>
        public void Attach(string uri, int contextCookie)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, contextCookie));
            }

            try
            {
                this.isimpleEditor.Attach(uri, contextCookie);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// markIn and markOut are passed as object, untouched, so their type and format are
        /// whatever the wrapped editor accepts. The string it returns is traced and handed back.
        /// </summary>
        public string CreateSubclip(string subclipUri, object markIn, object markOut)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(subclipUri, markIn, markOut));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor.CreateSubclip(subclipUri, markIn, markOut);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the extension identifier for deletion. A SocketException surfaces as a
        /// RemotingTimeoutException, and nothing else is caught.
        /// </summary>
        public void DeleteExtension(string extensionUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(extensionUuid));
            }

            try
            {
                this.isimpleEditor.DeleteExtension(extensionUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the mark-in value as an untyped object. The proxy keeps no copy of the mark.
        /// </summary>
        public void SetMarkIn(object markIn)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(markIn));
            }

            try
            {
                this.isimpleEditor.SetMarkIn(markIn);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// xmlData is an out parameter filled only by the wrapped call. The compiler accepts this
        /// because the catch always throws, so xmlData is assigned on every normal return.
        /// </summary>
        public void GetXml(object type, out string xmlData)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(type));
            }

            try
            {
                this.isimpleEditor.GetXml(type, out xmlData);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(xmlData));
            }
        }

        /// <summary>
        /// Forwards the edit identifier to ISimpleEditor.DeleteEdit. Errors other than socket
        /// failures reach the caller unchanged.
        /// </summary>
        public void DeleteEdit(string editUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editUuid));
            }

            try
            {
                this.isimpleEditor.DeleteEdit(editUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Takes no arguments, so the entry trace line is empty text. The call itself is forwarded
        /// as is.
        /// </summary>
        public void ClearMarkOut()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.isimpleEditor.ClearMarkOut();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the source edit identifier, the source uri and the destination edit identifier
        /// in that order, without checking them.
        /// </summary>
        public void ReplaceEdit(string srcEditUuid, string srcEditUri, string destEditUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(srcEditUuid, srcEditUri, destEditUuid));
            }

            try
            {
                this.isimpleEditor.ReplaceEdit(srcEditUuid, srcEditUri, destEditUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the extension data object as the wrapped editor gives it. The null initializer
        /// is never returned, since the catch always throws.
        /// </summary>
        public object GetExtensionData(string extensionUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(extensionUuid));
            }

            object retVal = null;
            try
            {
                retVal = this.isimpleEditor.GetExtensionData(extensionUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards Detach, then disposes this proxy. If the forwarded call throws, whether as a
        /// translated RemotingTimeoutException or anything else, Dispose is skipped; the proxy then
        /// stays registered with its parent, its timer keeps running, and disposal falls to the
        /// caller.
        /// </summary>
        public void Detach()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.isimpleEditor.Detach();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            // include our dispose here
            this.Dispose();
        }

        /// <summary>
        /// Forwards the starting timecode object unchanged to ISimpleEditor.SetStartingTimecode.
        /// </summary>
        public void SetStartingTimecode(object timecode)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(timecode));
            }

            try
            {
                this.isimpleEditor.SetStartingTimecode(timecode);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// trackNum and gain pass through as given. The matching GetAudioGain and ClearAudioGain
        /// live in the ISimpleEditor2 region and go through isimpleEditor2 instead.
        /// </summary>
        public void SetAudioGain(int trackNum, float gain)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(trackNum, gain));
            }

            try
            {
                this.isimpleEditor.SetAudioGain(trackNum, gain);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the edit identifier and its new mark-in. Both appear in the entry trace when
        /// tracing is on.
        /// </summary>
        public void SetEditMarkIn(string editUuid, object markIn)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editUuid, markIn));
            }

            try
            {
                this.isimpleEditor.SetEditMarkIn(editUuid, markIn);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the string the wrapped editor produces for the inserted black segment. The
        /// string.Empty initializer is never returned.
        /// </summary>
        public string InsertBlack(string beforeEditUuid, object duration)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(beforeEditUuid, duration));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor.InsertBlack(beforeEditUuid, duration);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// count is ref, so the caller's value goes in and the wrapped editor's value comes back.
        /// The entry trace shows only maxCount; the exit trace shows the returned count together
        /// with the XML.
        /// </summary>
        public void GetXmlChanges(int maxCount, ref int count, out string xmlData)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(maxCount));
            }

            try
            {
                this.isimpleEditor.GetXmlChanges(maxCount, ref count, out xmlData);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(count, xmlData));
            }
        }

        /// <summary>
        /// Each read makes a forwarded call. Nothing is cached, so every read reaches the wrapped
        /// editor and can fail with a RemotingTimeoutException like any method.
        /// </summary>
        public bool IsPending
        {
            get
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("");
                }

                bool retVal = false;
                try
                {
                    retVal = this.isimpleEditor.IsPending;
                }
                catch (SocketException se)
                {
                    throw new RemotingTimeoutException(se.Message, se);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + retVal.ToString());
                }

                return retVal;
            }
        }

        /// <summary>
        /// Forwards the thumbnail position object unchanged. Nothing is returned, so only the entry
        /// is traced.
        /// </summary>
        public void CreateThumbnail(object thumbnailPos)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(thumbnailPos));
            }

            try
            {
                this.isimpleEditor.CreateThumbnail(thumbnailPos);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the repeat flag to ISimpleEditor.SetRepeat. The proxy keeps no copy of the
        /// setting.
        /// </summary>
        public void SetRepeat(bool repeat)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(repeat));
            }

            try
            {
                this.isimpleEditor.SetRepeat(repeat);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the asset type and target uri in that order, unchanged.
        /// </summary>
        public void SaveAs(string assetType, string uri)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(assetType, uri));
            }

            try
            {
                this.isimpleEditor.SaveAs(assetType, uri);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// thumbnailPos is an int here, while CreateThumbnail takes an object. Both pass straight
        /// through, and this one returns the wrapped editor's sample object.
        /// </summary>
        public object GetThumbnailSample(int thumbnailPos)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(thumbnailPos));
            }

            object retVal = null;
            try
            {
                retVal = this.isimpleEditor.GetThumbnailSample(thumbnailPos);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the new name unchanged to ISimpleEditor.Rename.
        /// </summary>
        public void Rename(string name)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(name));
            }

            try
            {
                this.isimpleEditor.Rename(name);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Parameterless forward to ISimpleEditor.EraseUnusedMedia, traced with an empty entry
        /// line.
        /// </summary>
        public void EraseUnusedMedia()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.isimpleEditor.EraseUnusedMedia();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Like IsPending, every read is a fresh forwarded call. The false initializer is never
        /// returned, because the catch always throws.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("");
                }

                bool retVal = false;
                try
                {
                    retVal = this.isimpleEditor.IsActive;
                }
                catch (SocketException se)
                {
                    throw new RemotingTimeoutException(se.Message, se);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + retVal);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Parameterless forward to ISimpleEditor.ClearMarkIn. It is the counterpart of SetMarkIn
        /// above.
        /// </summary>
        public void ClearMarkIn()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.isimpleEditor.ClearMarkIn();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the edit identifier and its new mark-out. It pairs with SetEditMarkIn.
        /// </summary>
        public void SetEditMarkOut(string editUuid, object markOut)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editUuid, markOut));
            }

            try
            {
                this.isimpleEditor.SetEditMarkOut(editUuid, markOut);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// pos is an out parameter set by the wrapped call. It is assigned on every normal return,
        /// because the only catch throws.
        /// </summary>
        public void FindTimecodePos(object tc, out int pos)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(tc));
            }

            try
            {
                this.isimpleEditor.FindTimecodePos(tc, out pos);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(pos));
            }
        }

        /// <summary>
        /// Returns the string the wrapped editor gives back for the copied edit, with the three
        /// arguments passed in the same order.
        /// </summary>
        public string CopyEditTo(string editUuid, string toUri, string beforeEditUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editUuid, toUri, beforeEditUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor.CopyEditTo(editUuid, toUri, beforeEditUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }


        /// <summary>
        /// Looks up the edit at the given timecode through the wrapped editor and returns its
        /// string result unchanged.
        /// </summary>
        public string GetEditAtPos(object timecode)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(timecode));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor.GetEditAtPos(timecode);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Parameterless forward to ISimpleEditor.ClearAllEdits. The proxy holds no edit list of
        /// its own to clear.
        /// </summary>
        public void ClearAllEdits()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.isimpleEditor.ClearAllEdits();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the edit identifier and the query and returns the resulting object. It is
        /// traced on entry and on success.
        /// </summary>
        public object GetEditProperty(string editUuid, string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editUuid, propertyQuery));
            }

            object retVal = null;
            try
            {
                retVal = this.isimpleEditor.GetEditProperty(editUuid, propertyQuery);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the timecode object unchanged to ISimpleEditor.StripeTimecode.
        /// </summary>
        public void StripeTimecode(object timecode)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(timecode));
            }

            try
            {
                this.isimpleEditor.StripeTimecode(timecode);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the lock flag. The proxy itself does not check the lock on later calls.
        /// </summary>
        public void SetLock(bool bLock)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(bLock));
            }

            try
            {
                this.isimpleEditor.SetLock(bLock);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }
        /// <summary>
        /// Forwards all five arguments in order and returns the wrapped editor's string for the
        /// inserted edit.
        /// </summary>
        public string InsertEdit(string uri, string beforeEditUuid, object markIn, object markOut, object duration)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, beforeEditUuid, markIn, markOut, duration));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor.InsertEdit(uri, beforeEditUuid, markIn, markOut, duration);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the mark-out value. This is the last member backed by isimpleEditor; the
        /// regions below use the other typed views.
        /// </summary>
        public void SetMarkOut(object markOut)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(markOut));
            }

            try
            {
                this.isimpleEditor.SetMarkOut(markOut);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }
        #endregion ISimpleEditor Members

        #region IEventEditor Members

        /// <summary>
        /// First member routed through ieventEditor instead of isimpleEditor. That field is null
        /// when the wrapped editor lacks IEventEditor and after Dispose; a call then throws
        /// NullReferenceException, which is not translated.
        /// </summary>
        public string InsertPlayEvent(string uri, string sectionUuid, int layer, string beforeEventUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, sectionUuid, layer, beforeEventUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.ieventEditor.InsertPlayEvent(uri, sectionUuid, layer, beforeEventUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the event identifier, property spec and value through ieventEditor.
        /// </summary>
        public void SetEventProperty(string eventUuid, string propertySpec, object property)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(eventUuid, propertySpec, property));
            }

            try
            {
                this.ieventEditor.SetEventProperty(eventUuid, propertySpec, property);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the event property object from ieventEditor. It is traced on entry and on
        /// success.
        /// </summary>
        public object GetEventProperty(string eventUuid, string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(eventUuid, propertyQuery));
            }

            object retVal = null;
            try
            {
                retVal = this.ieventEditor.GetEventProperty(eventUuid, propertyQuery);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the section identifier, property spec and value through ieventEditor.
        /// </summary>
        public void SetSectionProperty(string sectionUuid, string propertySpec, object property)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(sectionUuid, propertySpec, property));
            }

            try
            {
                this.ieventEditor.SetSectionProperty(sectionUuid, propertySpec, property);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the section property object from ieventEditor. The null initializer is never
        /// returned.
        /// </summary>
        public object GetSectionProperty(string sectionUuid, string propertyQuery)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(sectionUuid, propertyQuery));
            }

            object retVal = null;
            try
            {
                retVal = this.ieventEditor.GetSectionProperty(sectionUuid, propertyQuery);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the event identifier for deletion through ieventEditor.
        /// </summary>
        public void DeleteEvent(string eventUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(eventUuid));
            }

            try
            {
                this.ieventEditor.DeleteEvent(eventUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the section identifier for deletion through ieventEditor.
        /// </summary>
        public void DeleteSection(string sectionUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(sectionUuid));
            }

            try
            {
                this.ieventEditor.DeleteSection(sectionUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the string ieventEditor gives back for the inserted section.
        /// </summary>
        public string InsertSection(string beforeSectionUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(beforeSectionUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.ieventEditor.InsertSection(beforeSectionUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards all five arguments in order through ieventEditor and returns its string result.
        /// </summary>
        public string CopyEventTo(string srcEventUuid, string destUri, string sectionUuid, int layer, string beforeEventUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(srcEventUuid, destUri, sectionUuid, layer, beforeEventUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.ieventEditor.CopyEventTo(srcEventUuid, destUri, sectionUuid, layer, beforeEventUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the source section, source uri and insertion point through ieventEditor and
        /// returns its string result.
        /// </summary>
        public string CopySectionFrom(string srcSectionUuid, string srcUri, string beforeSectionUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(srcSectionUuid, srcUri, beforeSectionUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.ieventEditor.CopySectionFrom(srcSectionUuid, srcUri, beforeSectionUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards all five arguments in order through ieventEditor and returns its string result.
        /// </summary>
        public string CopyEventFrom(string srcEventUuid, string srcUri, string sectionUuid, int layer, string beforeEventUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(srcEventUuid, srcUri, sectionUuid, layer, beforeEventUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.ieventEditor.CopyEventFrom(srcEventUuid, srcUri, sectionUuid, layer, beforeEventUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the event, destination section, layer and insertion point through ieventEditor.
        /// Nothing is returned.
        /// </summary>
        public void MoveEvent(string eventUuid, string destSectionUuid, int destLayer, string beforeUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(eventUuid, destSectionUuid, destLayer, beforeUuid));
            }

            try
            {
                this.ieventEditor.MoveEvent(eventUuid, destSectionUuid, destLayer, beforeUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the section and insertion point through ieventEditor, the last member backed by
        /// that view.
        /// </summary>
        public void MoveSection(string sectionUuid, string beforeSectionUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(sectionUuid, beforeSectionUuid));
            }

            try
            {
                this.ieventEditor.MoveSection(sectionUuid, beforeSectionUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        #endregion IEventEditor Members

        #region ITrackEditor Members

        /// <summary>
        /// First member backed by itrackEditor, which is null when the wrapped editor lacks
        /// ITrackEditor. trackIndex and trackUuid are out parameters filled by the wrapped call and
        /// traced on success.
        /// </summary>
        public void AddTrack(string srcUri, string srcTrackUuid, object markIn, object markOut, object offset, out int trackIndex, out string trackUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(srcTrackUuid, markIn, markOut, offset));
            }

            try
            {
                this.itrackEditor.AddTrack(srcUri, srcTrackUuid, markIn, markOut, offset, out trackIndex, out trackUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(trackIndex, trackUuid));
            }
        }

        /// <summary>
        /// Forwards the track identifier for deletion through itrackEditor.
        /// </summary>
        public void DeleteTrack(string trackUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(trackUuid));
            }

            try
            {
                this.itrackEditor.DeleteTrack(trackUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Both out values come from itrackEditor.DuplicateTrack and are assigned on every normal
        /// return.
        /// </summary>
        public void DuplicateTrack(string srcTrackUuid, out int trackIndex, out string trackUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(srcTrackUuid));
            }

            try
            {
                this.itrackEditor.DuplicateTrack(srcTrackUuid, out trackIndex, out trackUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(trackIndex, trackUuid));
            }
        }

        /// <summary>
        /// Returns the XML string from itrackEditor for the given type spec. It is traced through
        /// GetParametersString on success.
        /// </summary>
        public string GetTrackXml(string typeSpec)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(typeSpec));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.itrackEditor.GetTrackXml(typeSpec);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the track identifier and destination index through itrackEditor. No bounds
        /// check happens here.
        /// </summary>
        public void MoveTrack(string trackUuid, int destTrackIndex)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(trackUuid, destTrackIndex));
            }

            try
            {
                this.itrackEditor.MoveTrack(trackUuid, destTrackIndex);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards all five arguments in order through itrackEditor.
        /// </summary>
        public void ReplaceTrack(string srcUri, object markIn, object markOut, object offset, string trackMaskXml)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(srcUri, markIn, markOut, offset, trackMaskXml));
            }

            try
            {
                this.itrackEditor.ReplaceTrack(srcUri, markIn, markOut, offset, trackMaskXml);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the track identifier and label through itrackEditor, the last member backed by
        /// that view.
        /// </summary>
        public void SetTrackLabel(string trackUuid, string trackLabel)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(trackUuid, trackLabel));
            }

            try
            {
                this.itrackEditor.SetTrackLabel(trackUuid, trackLabel);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        #endregion ITrackEditor Members

        #region ISimpleEditor2 Members

        /// <summary>
        /// Routed through isimpleEditor2, which is null when the wrapped editor lacks
        /// ISimpleEditor2. It is the reset counterpart of SetAudioGain.
        /// </summary>
        public void ClearAudioGain()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.isimpleEditor2.ClearAudioGain();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the XML string unchanged through isimpleEditor2. The whole string goes into the
        /// trace when tracing is on.
        /// </summary>
        public void FromXml(string xml)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(xml));
            }

            try
            {
                this.isimpleEditor2.FromXml(xml);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the gain float from isimpleEditor2. The zero initializer is never returned,
        /// because the catch always throws.
        /// </summary>
        public float GetAudioGain(int trackNum)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(trackNum));
            }

            float retVal = 0;
            try
            {
                retVal = this.isimpleEditor2.GetAudioGain(trackNum);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the property spec and value through isimpleEditor2. It is the setter
        /// counterpart of GetProperty.
        /// </summary>
        public void SetProperty(string propertySpec, object property)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(propertySpec, property));
            }

            try
            {
                this.isimpleEditor2.SetProperty(propertySpec, property);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        #endregion ISimpleEditor2 Members

        #region ITrackEditor2 Members

        /// <summary>
        /// Routed through itrackEditor2. It returns the wrapped editor's string, and only the entry
        /// is traced.
        /// </summary>
        public string MergeAncData(string strFile, int nFieldIn, int nFieldOut, object varOffset, int bMerge)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(strFile, nFieldIn, nFieldOut, varOffset, bMerge));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.itrackEditor2.MergeAncData(strFile, nFieldIn, nFieldOut, varOffset, bMerge);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            return retVal;
        }

        /// <summary>
        /// Parameterless forward through itrackEditor2.
        /// </summary>
        public void CommitAncData()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.itrackEditor2.CommitAncData();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        #endregion ITrackEditor2 Members

        #region IEventEditor2 Members

        /// <summary>
        /// Routed through ieventEditor2. It takes the same first four arguments as InsertPlayEvent
        /// plus marks and duration, forwarded in order.
        /// </summary>
        public string InsertPlayEventEx(string uri, string sectionUuid, int layer, string beforeEventUuid, object markIn, object markOut, object duration)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, sectionUuid, layer, beforeEventUuid, markIn, markOut, duration));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.ieventEditor2.InsertPlayEventEx(uri, sectionUuid, layer, beforeEventUuid, markIn, markOut, duration);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        #endregion IEventEditor2 Members

        #region ISimpleEditor3 Members

        /// <summary>
        /// Routed through isimpleEditor3, which is null when the wrapped editor lacks
        /// ISimpleEditor3.
        /// </summary>
        public void CombineAllEdits()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                this.isimpleEditor3.CombineAllEdits();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the string from isimpleEditor3. Only the entry is traced.
        /// </summary>
        public string CombineNextEdit(string editUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editUuid));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor3.CombineNextEdit(editUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            return retVal;
        }

        /// <summary>
        /// Both edit identifiers are out parameters set by isimpleEditor3 and traced together on
        /// success.
        /// </summary>
        public void SplitEditAtPos(object timecode, out string leftEditUuid, out string rightEditUuid)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(timecode));
            }

            try
            {
                this.isimpleEditor3.SplitEditAtPos(timecode, out leftEditUuid, out rightEditUuid);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(leftEditUuid, rightEditUuid));
            }
        }

        #endregion ISimpleEditor3 Members

        #region ISimpleEditor4 Members

        /// <summary>
        /// Routed through isimpleEditor4. The entry trace lists only the uri and marks, but all six
        /// arguments are forwarded.
        /// </summary>
        public string CreateSubclipAngle(string subclipUri, object markIn, object markOut, int angleIndex, bool primary, string hiliteId)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(subclipUri, markIn, markOut));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor4.CreateSubclipAngle(subclipUri, markIn, markOut, angleIndex, primary, hiliteId);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the type object and XML string through isimpleEditor4.
        /// </summary>
        public void FromXmlEx(object type, string xml)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(type, xml));
            }

            try
            {
                this.isimpleEditor4.FromXmlEx(type, xml);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the string from isimpleEditor4 for the given mark. Only the entry is traced.
        /// </summary>
        public string GetTimecodeSample(int mark)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(mark));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor4.GetTimecodeSample(mark);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            return retVal;
        }

        #endregion ISimpleEditor4 Members

        #region ISimpleEditor5 Members

        /// <summary>
        /// Routed through isimpleEditor5. The entry trace lists the uri and marks, while the
        /// property spec and value are also forwarded.
        /// </summary>
        public string CreateSubclipWithProperty(string subclipUri, object markIn, object markOut, string propertySpec, object property)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(subclipUri, markIn, markOut));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor5.CreateSubclipWithProperty(subclipUri, markIn, markOut, propertySpec, property);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Forwards all five arguments in order through isimpleEditor5.
        /// </summary>
        public void ReplaceEditWithAsset(string uri, string editUuid, object markIn, object markOut, object duration)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(uri, editUuid, markIn, markOut, duration));
            }

            try
            {
                this.isimpleEditor5.ReplaceEditWithAsset(uri, editUuid, markIn, markOut, duration);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        #endregion ISimpleEditor5 Members

        #region ISimpleEditor6 Members

        /// <summary>
        /// Routed through isimpleEditor6, which is null when the wrapped editor lacks
        /// ISimpleEditor6.
        /// </summary>
        public void CreateMarkerRef(int markerIn, int markerOut, string id)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(markerIn, markerOut, id));
            }

            try
            {
                this.isimpleEditor6.CreateMarkerRef(markerIn, markerOut, id);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the marker reference identifier for deletion through isimpleEditor6.
        /// </summary>
        public void DeleteMarkerRef(string id)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(id));
            }

            try
            {
                this.isimpleEditor6.DeleteMarkerRef(id);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the start and end marks through isimpleEditor6. Range handling is left to the
        /// wrapped editor.
        /// </summary>
        public void DeleteMarkerRefs(int startMark, int endMark)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(startMark, endMark));
            }

            try
            {
                this.isimpleEditor6.DeleteMarkerRefs(startMark, endMark);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        #endregion ISimpleEditor6 Members

        #region ISimpleEditor7 Members

        /// <summary>
        /// Routed through isimpleEditor7. The pan and scale floats pass through unchanged.
        /// </summary>
        public void CreateZoomPosition(string editId, int mark, float panX, float panY, float scale)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editId, mark, panX, panY, scale));
            }

            try
            {
                this.isimpleEditor7.CreateZoomPosition(editId, mark, panX, panY, scale);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the edit identifier and mark through isimpleEditor7.
        /// </summary>
        public void DeleteZoomPosition(string editId, int mark)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editId, mark));
            }

            try
            {
                this.isimpleEditor7.DeleteZoomPosition(editId, mark);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards the edit identifier and mark range through isimpleEditor7.
        /// </summary>
        public void DeleteZoomPositions(string editId, int startMark, int endMark)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editId, startMark, endMark));
            }

            try
            {
                this.isimpleEditor7.DeleteZoomPositions(editId, startMark, endMark);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the string from isimpleEditor7 for the range. Only the entry is traced.
        /// </summary>
        public string GetZoomPositions(string editId, int startMark, int endMark)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(editId, startMark, endMark));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.isimpleEditor7.GetZoomPositions(editId, startMark, endMark);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            return retVal;
        }

        #endregion ISimpleEditor7 Members

        #region ITrackEditor3 Members

        /// <summary>
        /// Routed through itrackEditor3. It returns the wrapped editor's string, and only the entry
        /// is traced.
        /// </summary>
        public string GetTrackUuid(string typeSpec, int trackIndex)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(typeSpec, trackIndex));
            }

            string retVal = string.Empty;
            try
            {
                retVal = this.itrackEditor3.GetTrackUuid(typeSpec, trackIndex);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            return retVal;
        }

        #endregion ITrackEditor3 Members

        #region ISimpleEditor8 Members

        /// <summary>
        /// Routed through isimpleEditor8, whose presence the constructor logs. pTrackIndex is set
        /// by the wrapped call.
        /// </summary>
        public void GetTrackIndexFromEmbeddedMapping(int iMoviePos, int iSrcTrackIndex, out int pTrackIndex)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(iMoviePos, iSrcTrackIndex));
            }

            try
            {
                this.isimpleEditor8.GetTrackIndexFromEmbeddedMapping(iMoviePos, iSrcTrackIndex, out pTrackIndex);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Returns the flag from isimpleEditor8. The false initializer is never returned, since the
        /// catch always throws.
        /// </summary>
        public bool EventAtPosHasEmbeddedMapping(int iMoviePos)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(iMoviePos));
            }

            bool value = false;
            try
            {
                value = this.isimpleEditor8.EventAtPosHasEmbeddedMapping(iMoviePos);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }

            return value;
        }

        /// <summary>
        /// Returns directly from inside the try, so no placeholder local is needed. The entry trace
        /// is built from an empty argument list.
        /// </summary>
        public string GetAudioMapXmlString()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString());
            }

            try
            {
                return this.isimpleEditor8.GetAudioMapXmlString();
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// All three out values come from isimpleEditor8 and are assigned on every normal return.
        /// </summary>
        public void GetAudioTrackMapping(
            int iMoviePos, int iTrackIndex, out string strPrimaryTag, out string strSecondaryTag, out bool bPlaySilence)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(iMoviePos, iTrackIndex));
            }

            try
            {
                this.isimpleEditor8.GetAudioTrackMapping(iMoviePos, iTrackIndex, out strPrimaryTag, out strSecondaryTag, out bPlaySilence);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        /// <summary>
        /// Forwards all five arguments in order through isimpleEditor8. It is the setter
        /// counterpart of GetAudioTrackMapping.
        /// </summary>
        public void SetAudioTrackMapping(
            int iMoviePos, int iTrackIndex, string strPrimaryTag, string strSecondaryTag, bool bPlaySilence)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(iMoviePos, iTrackIndex, strPrimaryTag, strSecondaryTag, bPlaySilence));
            }

            try
            {
                this.isimpleEditor8.SetAudioTrackMapping(iMoviePos, iTrackIndex, strPrimaryTag, strSecondaryTag, bPlaySilence);
            }
            catch (SocketException se)
            {
                throw new RemotingTimeoutException(se.Message, se);
            }
        }

        #endregion ISimpleEditor8 Members
    }
}
