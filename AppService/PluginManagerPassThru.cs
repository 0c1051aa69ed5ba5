/*
 * Forwards plugin queries from remoting clients to appServerMgr.PluginManager, and its null lease
 * keeps it alive. Most methods follow one pattern. They place the credentials given through
 * UserCredentials into the call context under "UserCredentials" and call the plugin manager. On
 * any exception they retry once, but only if the transfer queue is remote and appServerMgr reports
 * a successful reconnect; otherwise they rethrow. A finally block frees the call context slot
 * whenever credentials are set, whether the call succeeded or not.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using IxmeZo.Utility.ServerUtil;
using IxmeZo.Mseries.TransferQueue;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.AppServer
{
	public class PluginManagerPassThru : MarshalByRefObject, IDisposable, IPluginManager
	{
		/// <summary>
		/// The logger is shared by all instances. Each trace line is guarded by IsTraceEnabled, so
		/// GetParametersString only runs when tracing is on.
		/// </summary>
		private static NLog.Logger traceLogger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Dispose releases nothing here; this flag only makes repeat calls skip the body.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// This field is written only by the UserCredentials setter. While it is null, nothing is
		/// put into the call context and the slot is never freed.
		/// </summary>
		private UserCredentials2 _userCredentials;
		private AppServerMgr appServerMgr;
		/// <summary>
		/// When false, every failure from the plugin manager is rethrown without a reconnect
		/// attempt.
		/// </summary>
		private bool remoteTransferQueue;

		public PluginManagerPassThru(AppServerMgr appServerMgr, bool remoteTransferQueue)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

			this.appServerMgr = appServerMgr;
			this.remoteTransferQueue = remoteTransferQueue;
			InitializeLifetimeService();
		}

		/// <summary>
		/// The finalizer runs Dispose(false) only when Dispose() was not called first, because
		/// Dispose suppresses finalization.
		/// </summary>
		~PluginManagerPassThru()
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

			Dispose(false);
		}

		#region IPluginManager Members

		/// <summary>
		/// The property is write-only. Setting null turns off credential passing for later calls.
		/// </summary>
		public UserCredentials2 UserCredentials
		{
			set { _userCredentials = value; }
		}

		/// <summary>
		/// Remoting treats a null lease as an infinite lifetime, so the proxy clients hold does not
		/// expire while the object stays connected.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			// to have this object live forever
			return null;
		}

		public void Dispose()
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

			Dispose(true);

			// This keeps the finalizer from running Dispose(false) again after an explicit
			// Dispose.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// disposeManagedResources is only logged; both paths just set the flag.
		/// </summary>
		protected virtual void Dispose(bool disposeManagedResources)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(disposeManagedResources));

			if (!disposed)
			{
				disposed = true;
			}
		}

		public void EnumeratePlugins(out object umlDescs)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace("");

			// umlDescs stays null if both the first call and the retry throw before assigning it.
			umlDescs = null;

			try
			{
				// No credentials are placed in the call context before this call, but the finally
				// block still frees the slot whenever credentials are set.
				appServerMgr.PluginManager.EnumeratePlugins(out umlDescs);
			}
			catch // try again if reconnect was done
			{
				// If the queue is local or reconnect fails, the first exception propagates; so does
				// an exception from the retry call.
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					appServerMgr.PluginManager.EnumeratePlugins(out umlDescs);
				}
				else
					throw;
			}
			finally
			{
				// Freeing in finally clears the slot even when the call or the retry throws.
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			// This trace is reached only after the first call or the retry succeeded.
			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(umlDescs));
		}

		public void AssetTypeSupported(object umlDesc, string assetType, out int supported)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc, assetType));

			// send user credentials (if we were able to send them)
			if (_userCredentials != null)
				CallContext.SetData("UserCredentials", _userCredentials);

			// Zero is the preset result, overwritten by whichever call succeeds.
			supported = 0;

			try
			{
				appServerMgr.PluginManager.AssetTypeSupported(umlDesc, assetType, out supported);
			}
			catch // try again if reconnect was done
			{
				// Because of the &&, ReconnectRemoteTransferQueue runs only after a failure and
				// only for a remote queue.
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					// The retry reuses the same arguments and the credentials still in the call
					// context. An exception here propagates, and the finally still runs.
					appServerMgr.PluginManager.AssetTypeSupported(umlDesc, assetType, out supported);
				}
				else
					throw;
			}
			finally
			{
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(supported));
		}

		public void RequiresConfiguration(object umlDesc, out int requiresConfig)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

			// send user credentials (if we were able to send them)
			if (_userCredentials != null)
				CallContext.SetData("UserCredentials", _userCredentials);

			requiresConfig = 0;

			try
			{
				// The credentials set above travel with this call through the call context.
				appServerMgr.PluginManager.RequiresConfiguration(umlDesc, out requiresConfig);
			}
			catch // try again if reconnect was done
			{
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					appServerMgr.PluginManager.RequiresConfiguration(umlDesc, out requiresConfig);
				}
				else
					throw;
			}
			finally
			{
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(requiresConfig));
		}

		public void GetUmlFileType(string fileName, out string umlFileType)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(fileName));

			// send user credentials (if we were able to send them)
			if (_userCredentials != null)
				CallContext.SetData("UserCredentials", _userCredentials);

			// An empty string, not null, is the preset file type.
			umlFileType = string.Empty;

			try
			{
				// Same single-retry rule as the methods above.
				appServerMgr.PluginManager.GetUmlFileType(fileName, out umlFileType);
			}
			catch // try again if reconnect was done
			{
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					appServerMgr.PluginManager.GetUmlFileType(fileName, out umlFileType);
				}
				else
					throw;
			}
			finally
			{
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(umlFileType));
		}

		public void GetConfigModule(object umlDesc, out string moduleName)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

			// send user credentials (if we were able to send them)
			if (_userCredentials != null)
				CallContext.SetData("UserCredentials", _userCredentials);

			// An empty string is the preset module name.
			moduleName = string.Empty;

			try
			{
				// The first attempt; any exception type triggers the reconnect check.
				appServerMgr.PluginManager.GetConfigModule(umlDesc, out moduleName);
			}
			catch // try again if reconnect was done
			{
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					appServerMgr.PluginManager.GetConfigModule(umlDesc, out moduleName);
				}
				else
					throw;
			}
			finally
			{
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(moduleName));
		}

		public void QuerySrcFileTypes(object umlDesc, out object extensions, out object descriptions)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

			// Both outputs start as null and are replaced only by a successful call.
			extensions = null;
			descriptions = null;

			try
			{
				// No credentials are placed in the call context before this call, but the finally
				// block still frees the slot when credentials are set.
				appServerMgr.PluginManager.QuerySrcFileTypes(umlDesc, out extensions, out descriptions);
			}
			catch // try again if reconnect was done
			{
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					appServerMgr.PluginManager.QuerySrcFileTypes(umlDesc, out extensions, out descriptions);
				}
				else
					throw;
			}
			finally
			{
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(extensions, descriptions));
		}

		public void QueryDstFileTypes(object umlDesc, out object extensions, out object descriptions)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc));

			// send user credentials (if we were able to send them)
			if (_userCredentials != null)
				CallContext.SetData("UserCredentials", _userCredentials);

			extensions = null;
			descriptions = null;

			try
			{
				// Unlike QuerySrcFileTypes, this call runs with the credentials placed in the call
				// context above.
				appServerMgr.PluginManager.QueryDstFileTypes(umlDesc, out extensions, out descriptions);
			}
			catch // try again if reconnect was done
			{
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					// This retry gets fresh outputs from the plugin manager after the reconnect.
					appServerMgr.PluginManager.QueryDstFileTypes(umlDesc, out extensions, out descriptions);
				}
				else
					throw;
			}
			finally
			{
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(extensions, descriptions));
		}

		public void CompressionFormatSupported(object umlDesc, string compressionFormat, out int supported)
		{
			if (traceLogger.IsTraceEnabled) traceLogger.Trace(ServerUtil.GetParametersString(umlDesc, compressionFormat));

			// send user credentials (if we were able to send them)
			if (_userCredentials != null)
				CallContext.SetData("UserCredentials", _userCredentials);

			supported = 0;

			try
			{
				// The first attempt. On failure with a local queue, the exception is rethrown
				// unchanged.
				appServerMgr.PluginManager.CompressionFormatSupported(umlDesc, compressionFormat, out supported);
			}
			catch // try again if reconnect was done
			{
				if (remoteTransferQueue && appServerMgr.ReconnectRemoteTransferQueue())
				{
					appServerMgr.PluginManager.CompressionFormatSupported(umlDesc, compressionFormat, out supported);
				}
				else
					throw;
			}
			finally
			{
				// The slot is cleared after this call so the credentials are not left on the
				// context after the method returns.
				if (_userCredentials != null)
					CallContext.FreeNamedDataSlot("UserCredentials");
			}

			if (traceLogger.IsTraceEnabled) traceLogger.Trace("returning: " + ServerUtil.GetParametersString(supported));
		}

		#endregion
	}
}
