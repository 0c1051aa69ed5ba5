/*
 * Wraps a plugin manager so that callers reach it through a remotable object implementing
 * IPluginManager. Each method forwards to the wrapped manager and turns a SocketException into
 * RemotingTimeoutException. When tracing is on, each method logs its arguments before the call and
 * its out values after the call succeeds. Under remoting lifetime rules the wrapper never expires,
 * and Dispose only drops its reference to the wrapped manager.
 */
using System;
using System.Runtime.InteropServices;
using NLog;
using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.TransferQueue
{
	/// <summary>
	/// PluginManagerProxy - proxy for PluginManager component
	/// the interfaces contained in the PluginManager
	/// </summary>
	[Guid("331D6E5D-6935-4d85-B65C-FF98C8651791")]
    [ClassInterface(ClassInterfaceType.None)]
	public class PluginManagerProxy:MarshalByRefObject,IPluginManager, IDisposable
	{
        /// <summary>
        /// Shared by all instances; IsTraceEnabled is checked first, so argument strings are built
        /// only when tracing is on.
        /// </summary>
        private static Logger traceLogger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// The manager every method forwards to; it is set in the constructor and cleared by
        /// Dispose.
        /// </summary>
        private IPluginManager ipluginManager = null;
        private int systemTimeout = 0;
        /// <summary>
		/// PluginManagerProxy - proxy for PluginManager component
		/// the interfaces contained in the PluginManager
		/// </summary>
        public PluginManagerProxy(int systemTimeout, IPluginManager ipluginManager) 
		{
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(systemTimeout, ipluginManager));
           
           this.systemTimeout = systemTimeout;
            this.ipluginManager = ipluginManager;
        }

        /// <summary>
        /// Returning null gives this object an infinite remoting lifetime, so clients need no lease
        /// renewal for it, unlike HostBrowserProxy, which renews the lease of the object it wraps.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        /// <summary>
        /// Only the reference is cleared; the wrapped manager is not disposed here, and this class
        /// has no finalizer.
        /// </summary>
        public void Dispose()
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            ipluginManager = null;
        }

        /// <summary>
        /// The out value is logged after the call, so the trace shows what the wrapped manager
        /// returned. On a socket error the method throws before the logging line runs.
        /// </summary>
        public void EnumeratePlugins(out object umlDescs)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

            try
            {
                ipluginManager.EnumeratePlugins(out umlDescs);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                // The original exception becomes the inner exception, so callers can still get the
                // socket error code.
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
           if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(umlDescs));
        }

        /// <summary>
        /// supported comes back as an int exactly as the wrapped manager set it; this method does
        /// not interpret it.
        /// </summary>
        public void AssetTypeSupported(object umlDesc, string assetType, out int supported)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc, assetType));

            try
            {
                ipluginManager.AssetTypeSupported(umlDesc, assetType, out supported);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
           if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(supported));
        }

        public void CompressionFormatSupported(object umlDesc, string compressionFormat, out int supported)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc, compressionFormat));

            try
            {
                ipluginManager.CompressionFormatSupported(umlDesc, compressionFormat, out supported);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
           if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(supported));
        }

        /// <summary>
        /// Same pattern as the methods above: the argument is traced, the call forwarded, and
        /// requiresConfig traced only if no exception was thrown.
        /// </summary>
        public void RequiresConfiguration(object umlDesc, out int requiresConfig)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            try
            {
                ipluginManager.RequiresConfiguration(umlDesc, out requiresConfig);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(requiresConfig));
       }

        /// <summary>
        /// The file name is forwarded without change, and the wrapped manager alone decides the
        /// returned type string.
        /// </summary>
        public void GetUmlFileType(string fileName, out string umlFileType)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(fileName));

            try
            {
                ipluginManager.GetUmlFileType(fileName, out umlFileType);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
           if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(umlFileType));
        }

        public void GetConfigModule(object umlDesc, out string moduleName)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            try
            {
                ipluginManager.GetConfigModule(umlDesc, out moduleName);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(moduleName));
        }

        /// <summary>
        /// Both out values are typed object and passed through without change; the return trace
        /// lists extensions and descriptions in one entry.
        /// </summary>
        public void QuerySrcFileTypes(object umlDesc, out object extensions, out object descriptions)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            try
            {
                ipluginManager.QuerySrcFileTypes(umlDesc, out extensions, out descriptions);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(extensions, descriptions));
        }

        /// <summary>
        /// Mirrors QuerySrcFileTypes for destination types, with the same logging and socket error
        /// translation.
        /// </summary>
        public void QueryDstFileTypes(object umlDesc, out object extensions, out object descriptions)
        {
           if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

            try
            {
                ipluginManager.QueryDstFileTypes(umlDesc, out extensions, out descriptions);
            }

            catch (System.Net.Sockets.SocketException socketException)
            {
                throw new System.Runtime.Remoting.RemotingTimeoutException(socketException.Message, socketException);
            }
            if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(extensions, descriptions));
        }
	}

}
