using System;
using System.Diagnostics;
using Interop.ConfigMgrSrv;
using Interop.AppServerLog;
using System.Security.Principal;
using Microsoft.Win32;

namespace IxmeZo.Mseries.ConfigMgr
{
	/// <summary>
	/// Equivalent to Interop.ConfigMgr
	/// Server object that provides for allocating and reserving channels,
	/// and provides access to the Config Manager configXml file.
	/// </summary>
	public class ConfigMgr : MarshalByRefObject, IDisposable, IConfigMgr
	{
		private const string GENERATED_K2SERVER_MODEL_NAME = "Server";
		private const int GENERATED_K2SERVER_MAJOR_VERSION = 1;
		private const int GENERATED_K2SERVER_MINOR_VERSION = 0;

		System.Runtime.Remoting.Lifetime.ILease ilease;
		private Interop.ConfigMgrSrv.IConfigMgr iconfigMgr;
		Version version;
		PlatformID platformID;
		bool disposed;

		string clientHostName;
        private static PerformanceCounter _ConfigMgrInstances = null;

		/// <summary>
		/// Tests whether the object has been disposed of.
		/// Generally used to throw an ObjectDisposedException
		/// from methods that should not be called after Dispose is called on the object.
		/// </summary>
		public bool IsDisposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// Creates a new instance of the ConfigMgr object. One of these is created
		/// for each client that connects, and the instance will exist so long as the
		/// connection is maintained.
		/// </summary>
		/// <param name="suite"></param>
		/// <param name="user"></param>
		/// <param name="app"></param>
		/// <param name="appServerUuid"></param>
		/// <param name="chanMask"></param>
		/// <param name="userToken"></param>
		public ConfigMgr(string suite, string user, string app, string appServerUuid, Int32 chanMask, Int32 userToken)
		{
			platformID = Environment.OSVersion.Platform;
			version = Environment.OSVersion.Version;
			// Must run before the branch below. On a K2 server iconfigMgr is never created and
			// stays null, so every method must test IsK2Server before using it.
			CheckIfK2Server();
		    if (!IsK2Server)
		    {
                iconfigMgr = new ConfigMgrClass();

                // The COM object is cast to its log-owner interface here so the client identity is
                // set before any configuration call is made.
                IAppServerLogOwner iAppServerLogOwner = (IAppServerLogOwner)iconfigMgr;
                iAppServerLogOwner.SetOwnerInfo(suite, user, app, appServerUuid, chanMask, userToken);
		    }

			InitializeLifetimeService();

			try
			{
				if (PerformanceCounterCategory.Exists("IxmeZo AppService"))
				{
					// The counter is static and shared by all instances. It is created only when
					// the category exists, so it stays null on machines without it.
					if (_ConfigMgrInstances == null)
					{
						_ConfigMgrInstances = new PerformanceCounter("IxmeZo AppService", "ConfigMgr instances", false);
					}

					_ConfigMgrInstances.Increment();
				}
			}
			catch (Exception ex)
			{
			    // A counter failure is only logged; construction still completes.
			    Interop.AppServerLog.AppServerLog log = new Interop.AppServerLog.AppServerLog();
			    string logMessage = "ConfigMgr: " + ex.Message;
			    log.LogMsg(EntryPointMsgType.eErrorMsg, 0, logMessage);
			}
		}

		~ConfigMgr()
		{
			Dispose(false);
		}

		//use the sponsor to dispose of this object when the lifetime expires.
		public override object InitializeLifetimeService()
		{
			// The lease is created and sponsored only once. Later calls return the same lease
			// without registering another DisposingSponsor.
			if(ilease == null)
			{
				ilease = (System.Runtime.Remoting.Lifetime.ILease) base.InitializeLifetimeService();
				ilease.Register(new IxmeZo.Utility.ServerUtil.DisposingSponsor(this));
			}
			return ilease;
		}

		public string ClientHostName
		{
			get { return clientHostName; }
			set { clientHostName = value; }
		}

		public IxmeZo.Mseries.Security.UserCredentials2 UserCredentials
		{
			set { _userCredentials = value;}
		}

		IxmeZo.Mseries.Security.UserCredentials2 _userCredentials;

        private void CheckIfK2Server()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey("Software\\IxmeZo Group\\MAN\\ServerRoles"))
                {
                    if (key != null)
                    {
                        // Only the presence of the key matters, not its values. A missing key or a
                        // registry exception leaves the flag false.
                        _isK2Server = true;
                    }
                }
            }
            catch { }
        }

        private bool _isK2Server = false;

	    public bool IsK2Server
        {
            get { return _isK2Server; }            
        }

        #region Run-time generation of configXml for K2 servers.

		/// <summary>
		/// Built on the first GetConfigXml call on a K2 server and then cached for the life of this
		/// instance.
		/// </summary>
		private string generatedConfig = "";

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposeManagedResources)
		{
			// Later calls do nothing. The finalizer path passes false, so it skips the counter
			// decrement and only sets the flag.
			if (!disposed)
			{
				if (disposeManagedResources)
				{
					// it's OK to set COM references to null, do not call Marshal.ReleaseComObject
					iconfigMgr = null;
					ilease = null;
					version = null;

					// This balances the constructor's Increment; the counter is null when the
					// category was missing.
					if (_ConfigMgrInstances != null)
					{
						_ConfigMgrInstances.Decrement();
					}
				}
				//Dispose unmanaged resources here.
				disposed = true;
			}
		}
		#endregion

		public void GetDefaultConfigXml(string hint, out string xmlData)
		{
			//Some defensive code; since we are dealing with out parameters
			//set them to something in case of errors.
			object returnValue = "";
		    // On K2 servers the native service is absent, so the out value stays "".
		    if (!IsK2Server)
		    {
                iconfigMgr.GetDefaultConfigXml(hint, ref returnValue);
		    }
		    xmlData = (string) returnValue;
		}

		public void OnConfigStartup()
		{
		    if (!IsK2Server)
		    {
                iconfigMgr.OnConfigStartup();
		    }
		}

		public void GetConfigXml(out string xmlData)
		{
			//Defensive code; we are dealing with out parameters and have to assign them values
			//to be sure something is defined.
			object returnValue = "";
			if (IsK2Server)
			{
				// Registry changes made after the first call are not picked up by this instance.
				if (string.IsNullOrEmpty(generatedConfig))
				{
					string ftpServer = "";
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\IxmeZo Group\\MAN"))
					{
						if (key != null)
						{
							// A missing value casts to null and takes the model-only branch.
							ftpServer = (string)key.GetValue("FtpServer");
						}
					}
					if (!String.IsNullOrEmpty(ftpServer))
					{
						// With ftpServer "fs1" the result is <Config><System
						// model="Server"><SharedStorage ftpServer="fs1"/></System><Version
						// majorVersion="1" minorVersion="0"/></Config>.
						generatedConfig += String.Format("<Config><System model=\"{0}\"><SharedStorage ftpServer=\"{1}\"/></System>",
														 GENERATED_K2SERVER_MODEL_NAME, ftpServer);
					}
					else
					{
						// With no FTP server the result is <Config><System
						// model="Server"/><Version majorVersion="1" minorVersion="0"/></Config>.
						generatedConfig += String.Format("<Config><System model=\"{0}\"/>", GENERATED_K2SERVER_MODEL_NAME);
					}
					generatedConfig += String.Format("<Version majorVersion=\"{0}\" minorVersion=\"{1}\"/></Config>",
													 GENERATED_K2SERVER_MAJOR_VERSION, GENERATED_K2SERVER_MINOR_VERSION);
				}
				xmlData = generatedConfig;
				return;
			}
			iconfigMgr.GetConfigXml(ref returnValue);
			xmlData = (string) returnValue;
		}

		public void SetConfigXml(string xmlData)
		{
		    if (!IsK2Server)
		    {
		        object objxmlData = xmlData;
                iconfigMgr.SetConfigXml(objxmlData);
		    }
		}

		public bool ValidateConfigXml(string xmlData)
		{
			// K2 servers always report the configuration as invalid.
			bool returnValue = false;
		    if (!IsK2Server)
		    {
                object objxmlData = xmlData;
				//  C#'s version of RevAlias, basically.  objxmlData must be declared an object,
				//  but when casting it to a string as a parameter to iconfigMgr.ValidateConfigXml(),
				//  it picks up what is in effect an alias of the string that the caller passed in,
				//  and then validates it.  This is used because "by defult, C# assumes that both
				//  value types and reference types can be unboxed and copied implicitly."
				//  More info: http://msdn.microsoft.com/en-us/library/aa719730(v=vs.71).aspx
                returnValue = iconfigMgr.ValidateConfigXml(ref objxmlData);
		    }
		    return returnValue;
		}

		public void AllocateChannelByName(string chanName, string ownerName, string ownerUuid, out string chanDefXml)
		{
			//Defensive code; we are dealing with out parameters and have to assign them values
			//to be sure something is defined.
			object returnValue = "";
		    // On K2 servers no channel is allocated, and chanDefXml is "".
		    if (!IsK2Server)
		    {
                iconfigMgr.AllocateChannelByName(chanName, ownerName, ownerUuid, ref returnValue);
		    }
		    chanDefXml = (string) returnValue;
		}

		public void SetConfigAttribute(string xpath, string attribName, object value, bool persist)
		{
		    if (!IsK2Server)
		    {
                iconfigMgr.SetConfigAttribute(xpath, attribName, value, persist);
		    }
		}

		public void ReleaseChannelByName(string chanName)
		{
		    if (!IsK2Server)
		    {
                iconfigMgr.ReleaseChannelByName(chanName);
		    }
		}

		public void ReleaseChannel(Int32 chanNum)
		{
		    if (!IsK2Server)
		    {
                iconfigMgr.ReleaseChannel(chanNum);
		    }
		}

		public void AllocateChannel(Int32 chanNum, string ownerName, string ownerUuid, out string chanDefXml)
		{
			//Defensive code; we are dealing with out parameters and have to assign them values
			//to be sure something is defined.
			object returnValue = "";
		    if (!IsK2Server)
		    {
                iconfigMgr.AllocateChannel(chanNum, ownerName, ownerUuid, ref returnValue);
		    }
		    chanDefXml = (string) returnValue;
		}

		public void SetSysOfflineEvent(bool offline)
		{
		    if (!IsK2Server)
		    {
                iconfigMgr.SetSysOfflineEvent(offline);
		    }
		}
	}
}
