namespace IxmeZo.Mseries.AppServer
{
    using System;
    using System.Timers;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Remoting.Proxies;
    using System.Runtime.Remoting;
    using System.Runtime.InteropServices;
    using NLog;
    using IxmeZo.Utility.ServerUtil;
    using IxmeZo.Mseries.TransferQueue;    
    using IxmeZo.Mseries.AppServerLog;

    /// <summary>
    /// COM-visible class with a fixed GUID. COM clients bind to this GUID, and AutoDual ties the
    /// client-visible layout to the public members, so changing the GUID or renaming or reordering
    /// members affects those clients.
    /// </summary>
    [Guid("0B675D34-F2D6-4e33-BEFA-EA28D6C2ED47")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PluginManagerPassThruProxy : IPluginManager, IDisposable
    {
        /// <summary>
        /// Forwards every plugin-manager call unchanged to the wrapped remote object and traces the
        /// arguments and results. The wrapper owns the wrapped object, so Dispose also disposes it.
        /// A timer keeps the object's remoting lease from running out while the wrapper lives.
        /// </summary>
        private static Logger traceLogger = LogManager.GetCurrentClassLogger();

        IPluginManager ipluginManager;
        Timer leaseTimer;
        RealProxy realProxy = null;
        Object transparentProxy = null;
        ILease ilease = null;
        int systemTimeout = 0;
        bool disposed = false;

        /// <summary>
        /// ipluginManager must be a remoting proxy, because the lease setup needs its real proxy.
        /// systemTimeout is only stored.
        /// </summary>
        public PluginManagerPassThruProxy(int systemTimeout, IPluginManager ipluginManager)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout, ipluginManager));

            this.systemTimeout = systemTimeout;
            this.ipluginManager = ipluginManager;
            SetupLeaseTimer();
        }

        /// <summary>
        /// Finalizer path. Dispose(false) touches no managed objects, since they may already have
        /// been finalized; it only marks the wrapper as disposed.
        /// </summary>
        ~PluginManagerPassThruProxy()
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
        /// The disposed flag makes a second call do nothing. With true, it releases the remote
        /// object and stops the timer. With false, it only sets the flag.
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
                    // A wrapped object that is unreachable, or does not implement IDisposable,
                    // must not keep the timer running.
                    try { ((IDisposable)this.ipluginManager).Dispose(); } catch {}
                    // From here on, every forwarding method throws NullReferenceException, since
                    // none of them checks for disposal.
                    this.ipluginManager = null;
                    // Stop the ticks before disposing the timer so that no new renewal starts.
                    this.leaseTimer.Enabled = false;
                    this.leaseTimer.Dispose();
                    this.leaseTimer = null;
                    this.realProxy = null;
                    this.transparentProxy = null;
                    // With the lease cleared, a tick that still runs skips renewal.
                    this.ilease = null;
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Order matters. The timer is enabled only after the lease has been fetched, so the first
        /// tick, 30 seconds later, finds it set. If fetching the proxy or the lease throws, the
        /// timer is never enabled.
        /// </summary>
        private void SetupLeaseTimer()
        {
            leaseTimer = new System.Timers.Timer();
            leaseTimer.Interval = 30000; // check lease every 30 seconds
            leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            leaseTimer.Enabled = false;
            realProxy = System.Runtime.Remoting.RemotingServices.GetRealProxy(ipluginManager);
            transparentProxy = realProxy.GetTransparentProxy();
            // This is the remote object's own lease. Remoting disconnects the object when its
            // lease expires, so renewing it here keeps the object usable through this wrapper.
            ilease = (ILease)(((MarshalByRefObject)transparentProxy).GetLifetimeService());
            leaseTimer.Enabled = true;
        }

        // Specify what you want to happen when the Elapsed event is raised.
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Runs on a thread-pool timer thread every 30 seconds. A null lease makes every tick a
            // no-op.
            if (ilease != null)
            {
                // reset the lease time so it does not expire
                TimeSpan ts = ilease.CurrentLeaseTime;
                double seconds = ts.TotalSeconds;
                LeaseState leaseState = ilease.CurrentState;

                // Only an active lease with at most 60 seconds left is renewed. For example, a
                // tick that sees 55 seconds renews to 2 minutes; later ticks see about 90 and then
                // 60 seconds, and the one at 60 renews again. With ticks 30 seconds apart and a
                // 60-second threshold, at least one tick falls inside the window before expiry.
                if ((leaseState == System.Runtime.Remoting.Lifetime.LeaseState.Active) && (seconds <= 60))
                    ilease.Renew(System.TimeSpan.FromMinutes(2));
            }
        }

        /// <summary>
        /// Method:  EnumeratePlugins()
        /// Description:  
        /// Parm: 
        ///     umlDescs - Out param.  is a list of Uml descriptors.  The umlDesc is a string of the 
        ///         following format: "key=value;key=value..."  The keys indicate the attribute of the plugin like, 
        ///         attrLabel, attrName, attrVersion, etc.
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void EnumeratePlugins(out Object umlDescs)
        {
            // The IsTraceEnabled guards skip building the parameter strings when tracing is off.
            // Exceptions from the remote call pass through uncaught, so the "returning" trace
            // appears only on success. The same holds for every method below.
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            this.ipluginManager.EnumeratePlugins(out umlDescs);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(umlDescs));
        }

        /// <summary>
        /// Method:  AssetTypeSupported()
        /// Description:  
        /// Parm: 
        ///     umlDesc -   IN Param, a Uml descriptor. The umlDesc is a string of the following format: 
        ///                 "key=value;key=value..."  The keys indicate the attribute of the plugin like, 
        ///                 attrLabel, attrName, attrVersion, etc.
        ///     assetType - IN Param, specify the asset type you want to know is supported by the plugin.  
        ///                 This param would be from the attrMxfType part of the string given by the plugin.
        ///     supported - OUT param.  1 = supported, 0 = unsupported.
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void AssetTypeSupported(Object umlDesc, String assetType, out Int32 supported)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(umlDesc, assetType));

            this.ipluginManager.AssetTypeSupported(umlDesc, assetType, out supported);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(supported));
        }

        /// <summary>
        /// Method:  RequiresConfiguration()
        /// Description:  
        /// Parm: 
        ///     umlDesc -       IN Param, a Uml descriptor. The umlDesc is a string of the 
        ///                     following format: "key=value;key=value..."  The keys indicate the attribute 
        ///                     of the plugin like, attrLabel, attrName, attrVersion, etc.
        ///     requiresConfig - OUT param.  1 = requires configuration, 0 = requires no configuration.
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void RequiresConfiguration(Object umlDesc, out Int32 requiresConfig)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            this.ipluginManager.RequiresConfiguration(umlDesc, out requiresConfig);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(requiresConfig));
        }

        /// <summary>
        /// Method:  GetUmlFileType()
        /// Description:  
        /// Parm: 
        ///     fileName -      IN Param.  A file name.  The plugin should return a string which 
        ///                     indicates the type of UML file that can be created when opening the given
        ///                     file.
        ///     umlFileType -   OUT param.  A string from the plugin which indicates the type of UML file that can 
        ///                     be made out of the given file type.
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void GetUmlFileType(String fileName, out String umlFileType)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(fileName));

            this.ipluginManager.GetUmlFileType(fileName, out umlFileType);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(umlFileType));
        }

        /// <summary>
        /// Method:  GetConfigModule()
        /// Description:  
        /// Parm: 
        ///     umlDesc -       IN Param, a Uml descriptor. The umlDesc is a string of the following format: 
        ///                     "key=value;key=value..."  The keys indicate the attribute of the plugin like, 
        ///                     attrLabel, attrName, attrVersion, etc.
        ///     moduleName -    OUT param.  THe name of the module which will configure the plugin.
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void GetConfigModule(Object umlDesc, out String moduleName)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            this.ipluginManager.GetConfigModule(umlDesc, out moduleName);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(moduleName));
        }

        /// <summary>
        /// Method:  QuerySrcFileTypes()
        /// Description:  
        /// Parm: 
        ///     umlDesc -       IN Param, a Uml descriptor. The umlDesc is a string of the 
        ///                     following format: "key=value;key=value..."  The keys indicate the 
        ///                     attribute of the plugin like, attrLabel, attrName, attrVersion, etc.
        ///     extensions      OUT Param, is a list of source file extensions supported (not inculding the '.').
        ///     descriptions    OUT Param, is a list of source file descriptions supported (usually keyed with the 
        ///                     extensions).
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void QuerySrcFileTypes(Object umlDesc, out Object extensions, out Object descriptions)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            this.ipluginManager.QuerySrcFileTypes(umlDesc, out extensions, out descriptions);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(extensions, descriptions));
        }

        /// <summary>
        /// Method:  QueryDstFileTypes()
        /// Description:  
        /// Parm: 
        ///     umlDesc -      IN Param, a Uml descriptor. The umlDesc is a string of the following format: 
        ///                    "key=value;key=value..."  The keys indicate the attribute of the plugin like, 
        ///                    attrLabel, attrName, attrVersion, etc.
        ///     extensions     OUT Param, is a list of destination file extensions supported (not inculding the '.').
        ///     descriptions   OUT Param, is a list of destination file descriptions supported (usually keyed with the 
        ///                    extensions).
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void QueryDstFileTypes(Object umlDesc, out Object extensions, out Object descriptions)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            this.ipluginManager.QueryDstFileTypes(umlDesc, out extensions, out descriptions);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(extensions, descriptions));
        }

        /// <summary>
        /// Method:  CompressionFormatSupported()
        /// Description:  
        /// Parm: 
        ///     umlDesc -           IN Param, a Uml descriptor. The umlDesc is a string of the 
        ///                         following format: "key=value;key=value..."  The keys indicate the attribute 
        ///                         of the plugin like, attrLabel, attrName, attrVersion, etc.
        ///     compressionFormat - IN Param, specify the compression format you want to know is supported by the plugin.  
        ///     supported -         OUT param.  1 = supported, 0 = unsupported.
        /// Returns: 
        ///     Nothing.  An exception is thrown if it fails.
        /// </summary>
        public void CompressionFormatSupported(Object umlDesc, String compressionFormat, out Int32 supported)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(umlDesc, compressionFormat));

             this.ipluginManager.CompressionFormatSupported(umlDesc, compressionFormat, out supported);
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(supported));
        }


    }
}
