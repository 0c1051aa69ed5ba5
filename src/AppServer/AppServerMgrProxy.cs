/*
 * Client-side proxy that connects to a remote AppService manager over .NET Remoting TCP and
 * forwards status, system-control, export, controller and licence calls to it. SetHost and
 * SetUserCredentials fill in the target and identity, and Connect must succeed before any
 * forwarding member is used. Connect pings the host, registers a shared client channel once, and
 * then obtains the remote object. Every forwarding member puts the stored credentials into a
 * call-context slot around the remote call and turns socket failures into
 * RemotingTimeoutException. Registry lookups and the channel settings supply the ping timeout, the
 * port and the channel timeout at construction.
 */
using System;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters;

using Microsoft.Win32;
using NLog;

using IxmeZo.Utility.ServerUtil;
using IxmeZo.Mseries.AppServerLog;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// Exposed to COM under a fixed GUID with no generated class interface, so COM clients reach it
	/// only through IAppServerMgrProxy and IAppServerMgrProxy2.
	/// </summary>
	[Guid("0489AEB2-98A7-4972-BF37-72ACE07DE166")]
	[ClassInterface(ClassInterfaceType.None)]

	public class AppServerMgrProxy : IAppServerMgrProxy, IAppServerMgrProxy2
	{
        /// <summary>
        /// Shared by all instances. Each member checks IsTraceEnabled before building its trace
        /// text, so argument formatting costs nothing when tracing is off.
        /// </summary>
        private static Logger traceLogger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Target machine. It is used as the ping target, in the remoting URL, as a fallback domain
		/// prefix for username, and as the first argument to CreateAppServer.
		/// </summary>
		private String host;
        /// <summary>
        /// Domain-qualified name sent to CreateAppServer. The constructor sets it to the process
        /// identity, and SetUserCredentials replaces it.
        /// </summary>
        private string username = "";
        /// <summary>
        /// Local machine name, read once at construction and passed to CreateAppServer as the
        /// caller's host.
        /// </summary>
        private string hostname = Dns.GetHostName();
		/// <summary>
		/// Remote proxy returned by Activator.GetObject in Connect. It stays null until Connect
		/// succeeds, so forwarding members called before then throw.
		/// </summary>
		private IAppServerMgr iappServerMgr;
        /// <summary>
        /// Same remote object cast to the second interface. GetController and IsLicenseValid use
        /// it.
        /// </summary>
        private IAppServerMgr2 iappServerMgr2;
		/// <summary>
		/// Plaintext credentials built by SetUserCredentials. When it is null, the forwarding
		/// members skip the call-context slot entirely.
		/// </summary>
		private UserCredentials2 userCredentials;
        /// <summary>
        /// Text of the last logged Connect exception. A repeat of the same failure is not written
        /// to the event log again.
        /// </summary>
        private String lastConnectErrorMsg = "";
		/// <summary>
		/// Set only after Connect completes a remote round trip. SetHost with a different host and
		/// Disconnect clear it.
		/// </summary>
		private bool connected;
		/// <summary>
		/// Channel timeout from the service channel settings. Connect multiplies it by 1000 for the
		/// TCP channel, and it is handed unchanged to AppServerProxy and ControlProxy.
		/// </summary>
		private int systemTimeout;
		private int appServicePort; // Retrieved in the constructor.

		// logging
		private EventLogger eventLog = null;

        // Encrypted credentials, if applicable
        string encryptedUser;
        /// <summary>
        /// Set by SetUserCredentials and replayed by CreateAppServer with encrypted=true. They stay
        /// null until SetUserCredentials has completed once, so CreateAppServer skips the replay
        /// until then.
        /// </summary>
        string encryptedPassword;
        string encryptedDomain;

		private String pingData = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
		/// <summary>
		/// Ping objects built once in the constructor and reused by every Connect call.
		/// </summary>
		private Ping pingSender;
		private PingOptions pingOptions;
		private byte[] pingBuffer;
		private int pingTimeout;

		//***********************************************************************
		// constructor
		//***********************************************************************

		public AppServerMgrProxy()
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

			this.username = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
			this.pingSender = new Ping();
			this.pingOptions = new PingOptions();
			
			// Use this option to make sure fragment isn't broken up.
			pingOptions.DontFragment = true;

			// Create a buffer of 32 bytes of data to be transmitted.
			pingBuffer = Encoding.ASCII.GetBytes(pingData);

			// Read once, so a later registry change does not affect this instance. The value is
			// already in milliseconds.
			this.pingTimeout = GetPingTimeout();
            // Port 0 from the settings makes every Connect call fail early.
            GetAppServiceValues(out this.appServicePort, out this.systemTimeout);
		}

		//***********************************************************************
		// Proxy set methods
		//***********************************************************************

		public void SetHost(String host)
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(host));
            }

			// Setting the same host again is a no-op, so an existing connection survives a
			// redundant call.
			if (this.host != null && this.host.Equals(host))
			{
				return;
			}

			// A new host only clears the connected flag and does not touch the remote proxy.
			// Callers must call Connect again to reach the new machine.
			this.host = host;
			this.connected = false;
		}


		/// <summary>
		/// Copies User, Password and Domain from the stored credentials object into the out
		/// parameters. When no credentials have been set, all three come back as empty strings.
		/// </summary>
		public void GetEncryptedUserCredentials(out string user, out string password, out string domain)
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

			user = "";
			password = "";
			domain = "";

            if (userCredentials != null)
			{
                user = userCredentials.User;
                password = userCredentials.Password;
                domain = userCredentials.Domain;
			}
		}


		/// <summary>
		/// Validates and normalises a user, password and domain, optionally decrypting them first.
		/// It then builds userCredentials and the qualified username, and caches the values for
		/// replay. Every rejection is written to the event log before ArgumentException is thrown.
		/// </summary>
		public void SetUserCredentials(String user, String password, String domain, bool encrypted)
		{
            if (traceLogger.IsTraceEnabled)
            {
                // Literal placeholders go to the trace instead of the user and password, so this
                // trace does not record them. The domain is logged as given.
                traceLogger.Trace(ServerUtil.GetParametersString("USERNAME","PASSWORD",domain,encrypted));
            }

            string tempUser;
            string tempPassword;
            string tempDomain;
            string[] userChunks;

			string errString;

			// The emptiness check runs on the raw argument, before any decryption.
			if (String.IsNullOrEmpty(user))
			{
				errString = "Zero-length username string passed to AppServerMgrProxy.SetUserCredentials.";
				if (eventLog == null)
				{
					SetupEventLog();
				}
				eventLog.Write(errString, EventLogger.EventSeverity.Error);
				throw new System.ArgumentException(errString);
			}

            tempUser = user;
            tempPassword = password;
            tempDomain = domain;

            if (encrypted)
            {
                // The user is decrypted ahead of the password check, because the exemption for
                // "system" must compare the plaintext name.
                tempUser = DecryptTool.Decrypt(user);
            }

            // The comparison ignores case, so "SYSTEM" or "System" may also pass an empty
            // password. Every other user must supply one.
            if (String.IsNullOrEmpty(password) && (String.Compare(tempUser, "system", true) != 0)) // system can use a NULL password.
            {
                errString = "Zero-length password string passed to AppServerMgrProxy.SetUserCredentials.";
                if (eventLog == null)
                {
                    SetupEventLog();
                }
                eventLog.Write(errString, EventLogger.EventSeverity.Error);
                throw new System.ArgumentException(errString);
            }

            if (encrypted)
			{
                // Password and domain are decrypted only after the password emptiness check has
                // passed on the raw value.
                tempPassword = DecryptTool.Decrypt(password);
                tempDomain = DecryptTool.Decrypt(domain);
			}

            // check the username does not contain more than one slash char
            userChunks = tempUser.Split('/', '\\');
            if (userChunks.Length > 2)
            {
                errString = "\"USERNAME\" is an invalid username. The username may have only one slash character in it.";
                if (eventLog == null)
                {
                    SetupEventLog();
                }
                eventLog.Write(errString, EventLogger.EventSeverity.Error);
                throw new System.ArgumentException(errString);
            }

            if (userChunks.Length == 2)
            {
                if (String.IsNullOrEmpty(tempDomain) && (userChunks[0].Length > 0))
                {
                    tempDomain = userChunks[0];
                }

                if (userChunks[1].Length > 0)
                {
                    tempUser = userChunks[1];
                }
                else
                {
                    errString = "\"USERNAME\" is an invalid username. No username follows the domain and slash character.";
                    if (eventLog == null)
                    {
                        SetupEventLog();
                    }
                    eventLog.Write(errString, EventLogger.EventSeverity.Error);
                    throw new System.ArgumentException(errString);
                }
            }

            // Precedence is the domain, then the host, then the bare user. With no domain and host
            // "srv01", user "op" becomes "srv01\op", so the result depends on SetHost having been
            // called first.
            if (!String.IsNullOrEmpty(tempDomain))
            {
                this.username = tempDomain + "\\" + tempUser;
            }
            else if (!String.IsNullOrEmpty(this.host))
            {
                this.username = this.host + "\\" + tempUser;
            }
            else
            {
                this.username = tempUser;
            }

			// Stored with encrypted=false, since the values are plaintext by now. The following
			// call copies the new object's User, Password and Domain into the encrypted* cache
			// fields.
			this.userCredentials = new UserCredentials2(tempUser, tempPassword, tempDomain, false);

			// cache the encrypted credentials
			GetEncryptedUserCredentials(out this.encryptedUser, out this.encryptedPassword, out this.encryptedDomain);
		}

		//***********************************************************************
		// Proxy methods
		//***********************************************************************

        public bool IsUserAuthenticated()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            bool retValue = false;
            try
            {
                if (userCredentials != null)
                {
                    // Credentials sit in the named call-context slot only for the duration of the
                    // remote call and are freed right after it. This same pattern wraps every
                    // forwarding member below.
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                retValue = iappServerMgr.IsUserAuthenticated();
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (SocketException e)
            {
                // Socket failures reach callers as RemotingTimeoutException with the original as
                // inner exception. Other exceptions pass through unchanged.
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retValue.ToString());
            }

            return retValue;
        }

        /// <summary>
        /// Forwards the role name as given and returns the remote answer. It needs a successful
        /// Connect first.
        /// </summary>
        public bool IsUserInRole(String role)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(role));
            }

            bool retValue = false;
            try
            {
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                retValue = iappServerMgr.IsUserInRole(role);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retValue.ToString());
            }

            return retValue;
        }

        /// <summary>
        /// Reports the local flag only and does not contact the host, so it can read true after the
        /// remote side has gone away.
        /// </summary>
        public bool IsConnected()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + this.connected.ToString());
            }

            return this.connected;
		}

		/// <summary>
		/// Steps run in a fixed order: validate host and port, ping up to five times, register the
		/// client channel if absent, then get the remote object and read AppServerCount to prove it
		/// responds. It returns false on expected failures and throws RemotingTimeoutException only
		/// for a socket error during pinging.
		/// </summary>
		public bool Connect()
		{
			String url;
			String channelName;

			// Disconnect closes and nulls the event log, so each path that writes recreates it on
			// demand.
			if (eventLog == null)
			{
				SetupEventLog();
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

			// A null or empty host is logged and refused without any network traffic.
			if (String.IsNullOrEmpty(host))
			{
				eventLog.Write("AppServerMgrProxy.Connect failed. Invalid host: " + host, EventLogger.EventSeverity.Error);
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: false");
                }
                return false;
			}


			// A port of 0 from the channel settings is refused here rather than producing an
			// unusable URL.
			if (appServicePort == 0)
			{
				eventLog.Write("AppServerMgrProxy.Connect failed. Invalid AppService port: " + appServicePort, EventLogger.EventSeverity.Error);
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: false");
                }
                return false;
			}

			// Before we call the AppService, need to ping the appropriate computer to see if it's on and on the network.
			try
			{
				PingReply reply = null;
				// Up to five attempts, each waiting pingTimeout milliseconds, with a 100 ms pause
				// after each failure. With the default of 120000 ms, a host that never answers can
				// hold this loop for about ten minutes.
				for ( int i=0; i < 5; ++i )
				{
					reply = pingSender.Send(host, pingTimeout, pingBuffer, pingOptions);
					if (reply.Status == IPStatus.Success)
					{
						break;
					}
					System.Threading.Thread.Sleep(100);
				}

				// The loop always runs at least once, so reply holds the status of the final
				// attempt here.
				if (reply.Status != IPStatus.Success)
				{
					if (eventLog == null)
					{
						SetupEventLog();
					}
					eventLog.Write("AppServerMgrProxy.Connect failed. Pinging " + host + " failed. Ping reply status: " + reply.Status, EventLogger.EventSeverity.Error);
                    if (traceLogger.IsTraceEnabled)
                    {
                        traceLogger.Trace("returning: false");
                    }
                    return false;
				}
			}
			catch (SocketException e)
			{
				// SocketException derives from SystemException, so this clause must stay ahead of
				// the next one. Otherwise a socket error would be logged and return false instead
				// of being rethrown as a timeout.
				throw new RemotingTimeoutException(e.Message, e);
			}
			catch (SystemException e)
			{
				if (eventLog == null)
				{
					SetupEventLog();
				}
				eventLog.Write("AppServerMgrProxy.Connect failed. Pinging " + host + " failed. " + e.ToString(), EventLogger.EventSeverity.Error);
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: false");
                }
                return false;
			}

			url = "tcp://" + host + ":" + appServicePort + "/IAppServerMgr";
			channelName = "AppServiceClient";
			// The channel name is fixed, so only the first Connect in the AppDomain registers it.
			// Later connections, even to other hosts, reuse it with the timeout chosen at that
			// first registration.
			if(ChannelServices.GetChannel(channelName) == null)
			{
			try
			{
				IDictionary properties = new Hashtable();
				properties["name"] = channelName;
				// The TCP channel expects milliseconds, so a setting of 60 becomes 60000.
				properties["timeout"] = systemTimeout*1000;
				properties["proxyName"] = null;
				properties["proxyPort"] = -1;

				BinaryServerFormatterSinkProvider binaryServerFormatterSinkProvider = new BinaryServerFormatterSinkProvider();
				BinaryClientFormatterSinkProvider binaryClientFormatterSinkProvider = new BinaryClientFormatterSinkProvider();
				// The server sink of this client channel is allowed to deserialize all types, not
				// only the low filter level's set, in messages it receives.
				binaryServerFormatterSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;

				TcpChannel channel = new TcpChannel(properties, binaryClientFormatterSinkProvider, binaryServerFormatterSinkProvider);
				// Registers without requiring channel security.
				ChannelServices.RegisterChannel(channel, false);
			}
			catch (RemotingException e)
			{
				if (eventLog == null)
				{
					SetupEventLog();
				}
				// A RemotingException during registration is only logged, and Connect goes on to
				// obtain the remote object anyway.
				eventLog.Write("AppServerMgrProxy.Connect warning. RegisterChannel " + host + " " + e.ToString(), EventLogger.EventSeverity.Error);
			}
			catch (Exception e)
			{
				if (eventLog == null)
				{
					SetupEventLog();
				}
				
				// Identical consecutive failures are written to the event log once, which stops
				// repeated reconnect attempts from flooding it.
				if (!lastConnectErrorMsg.Equals(e.ToString()))
				{
					eventLog.Write("AppServerMgrProxy.Connect failed. Could not register TcpChannel. " + e.ToString(), EventLogger.EventSeverity.Error);
					lastConnectErrorMsg = e.ToString();
				}
				
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: false");
                }
                iappServerMgr = null;
				return false;
				}
			}	// end if(channel == null)

			try
			{
				// GetObject only builds a transparent proxy and does not contact the server. The
				// property read that follows is the first real round trip, so an unreachable
				// service fails inside this try.
				iappServerMgr = (IAppServerMgr)Activator.GetObject(typeof(IAppServerMgr), url);

				iappServerMgr2 = (IAppServerMgr2)iappServerMgr;

				// call the remote object so an unreachable AppService fails here.
				int count = iappServerMgr.AppServerCount;

				// Only reached after that round trip succeeded.
				connected = true;
			}
			catch (SocketException e)
			{
				// Socket failures here are logged every time, without the duplicate check used
				// below, and no trace line is written.
				if (eventLog == null)
				{
					SetupEventLog();
				}
				eventLog.Write("AppServerMgrProxy.Connect failed. Couldn't get AppService object. " + e.ToString(), EventLogger.EventSeverity.Error);
				return false;
			}
			catch (Exception e)
			{
				// On other failures the remote reference is cleared, so forwarding members throw
				// instead of using a half-made proxy.
				if (!lastConnectErrorMsg.Equals(e.ToString()))
				{
					if (eventLog == null)
					{
						SetupEventLog();
					}
					eventLog.Write("AppServerMgrProxy.Connect failed. Couldn't get AppService object. " + e.ToString(), EventLogger.EventSeverity.Error);
					lastConnectErrorMsg = e.ToString();
				}
				
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: false");
                }
                iappServerMgr = null;
				return false;
			}
		
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: true");
            }
            return true;
		}


		/// <summary>
		/// Returns false without side effects when not connected. Otherwise it closes the event
		/// log, drops the remote reference and clears the flag. Nothing is sent to the server.
		/// </summary>
		public bool Disconnect()
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
			{
				if (connected == false)
				{
                    if (traceLogger.IsTraceEnabled)
                    {
                        traceLogger.Trace("returning: false");
                    }
                    return false;
				}

				// Later writes recreate the log through SetupEventLog, so closing it here is not
				// final.
				if (eventLog != null)
				{
					eventLog.Close();
					eventLog = null;
				}

				// Release remote object.
				iappServerMgr = null;

				// After this, IsConnected reports false until the next successful Connect.
				connected = false;

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: true");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

			return true;
		}

		//***********************************************************************
		// Property get methods
		//***********************************************************************

		public int AppServerCount
		{
			// Reads the count from the remote manager. Connect uses this same property as its
			// reachability probe.
			get
			{
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("");
                }

                // The -1 is only an initial value. A failed call throws, so the getter returns the
                // remote value or nothing.
                int retValue = -1;

				try
				{
                    if (userCredentials != null)
                    {
                        CallContext.SetData("UserCredentials", userCredentials);
                    }
                    retValue = iappServerMgr.AppServerCount;
                    if (userCredentials != null)
                    {
                        CallContext.FreeNamedDataSlot("UserCredentials");
                    }
                }
				catch (SocketException e)
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
				
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + retValue.ToString());
                }

                return retValue;
			}
		}


		//***********************************************************************
		// Property set/get methods
		//***********************************************************************

		public String SystemMode
		{
			// Reads the remote system mode string under the caller's credentials. It is traced
			// inside the try, so a failure leaves no return trace.
			get
			{
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("");
                }

                string retValue = string.Empty;
                try
				{
                    if (userCredentials != null)
                    {
                        CallContext.SetData("UserCredentials", userCredentials);
                    }
                    retValue = iappServerMgr.SystemMode;
                    if (userCredentials != null)
                    {
                        CallContext.FreeNamedDataSlot("UserCredentials");
                    }

                    if (traceLogger.IsTraceEnabled)
                    {
                        traceLogger.Trace("returning: " + retValue);
                    }
                }
				catch (SocketException e)
				{
					throw new RemotingTimeoutException(e.Message, e);
				}

                return retValue;
			}
			// Sends the new mode to the remote manager under the same credentials slot as the
			// getter.
			set
			{
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(ServerUtil.GetParametersString(value));
                }

                try
				{
                    if (userCredentials != null)
                    {
                        CallContext.SetData("UserCredentials", userCredentials);
                    }
                    iappServerMgr.SystemMode = value;
                    if (userCredentials != null)
                    {
                        CallContext.FreeNamedDataSlot("UserCredentials");
                    }
                }
				catch (SocketException e)
				{
					throw new RemotingTimeoutException(e.Message, e);
				}
			}
		}


		/// <summary>
		/// Read-only pass-through of the remote FTP host name.
		/// </summary>
		public String FtpHostName
		{
			get
			{
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("");
                }

                string retValue = string.Empty;
				try
				{
                    if (userCredentials != null)
                    {
                        CallContext.SetData("UserCredentials", userCredentials);
                    }
                    retValue = iappServerMgr.FtpHostName;
                    if (userCredentials != null)
                    {
                        CallContext.FreeNamedDataSlot("UserCredentials");
                    }
                }
				catch (SocketException e)
				{
					throw new RemotingTimeoutException(e.Message, e);
				}

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + retValue);
                }

                return retValue;
			}
		}


	//***********************************************************************
	// IAppServerMgrProxy methods
	//***********************************************************************

		public IAppServer CreateAppServer(String suiteName, String app, out bool isNewConnection)
		{
            // Replays the cached credentials through SetUserCredentials, then asks the remote
            // manager for a server for this host, suite, local machine and user. It wraps the
            // result in an AppServerProxy that carries the timeout, application name and
            // credentials.
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(suiteName, app));
            }


        AppServerProxy retValue = null;
            
            try
            {
                // set the encrypted credentials , since they may have been cleared after the last UserCredential had been consumed
                if (this.encryptedPassword != null && this.encryptedUser != null && this.encryptedDomain != null)
                {
                    // This re-runs all of SetUserCredentials' validation and decryption. A
                    // rejection here escapes as ArgumentException, since only socket errors are
                    // caught.
                    this.SetUserCredentials(this.encryptedUser, this.encryptedPassword, this.encryptedDomain, true);
                }

                // Unlike the other members, this sets the slot without a null check. If
                // SetUserCredentials was never called, a null value goes into the slot.
                CallContext.SetData("UserCredentials", userCredentials);
                // isNewConnection comes straight from the remote manager. This proxy neither
                // computes nor checks it.
                IAppServer useServer = iappServerMgr.CreateAppServer(host, suiteName, hostname, username, out isNewConnection);
                CallContext.FreeNamedDataSlot("UserCredentials");

                // The proxy receives the same timeout value as the channel and the same
                // credentials object, not a copy made here.
                retValue = new AppServerProxy(this.systemTimeout, useServer, app);
                retValue.UserCredentials = this.userCredentials;

            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retValue, isNewConnection));
            } 

			return retValue;
		}


		/// <summary>
		/// Pass-through of the remote suspended-server count, with the same -1 initial value and
		/// throw-on-failure behaviour as AppServerCount.
		/// </summary>
		public int SuspendedServerCount
		{
			get
			{
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("");
                }

                int retValue = -1;
                try
				{
                    if (userCredentials != null)
                    {
                        CallContext.SetData("UserCredentials", userCredentials);
                    }
                    retValue = iappServerMgr.SuspendedServerCount;
                    if (userCredentials != null)
                    {
                        CallContext.FreeNamedDataSlot("UserCredentials");
                    }
                }
				catch (SocketException e)
				{
					throw new RemotingTimeoutException(e.Message, e);
				}

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + retValue.ToString());
                }

                return retValue;
			}
		}


		/// <summary>
		/// The channel id is forwarded untouched. The returned user is written to the trace as a
		/// placeholder, while machine, suite and app are logged as returned.
		/// </summary>
		public void GetChannelOwnerInfo(object channelId, out String machine, out String suite, out String user, out String app)
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(channelId));
            }

            try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.GetChannelOwnerInfo(channelId, out machine, out suite, out user, out app);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
			}
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(machine, suite, "USERNAME", app));
            }
        }


		/// <summary>
		/// Returns the owning machine and user for a suite. The user is masked in the trace.
		/// </summary>
		public void GetSuiteOwnerInfo(String suite, out String machine, out String user)
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(suite));
            }

            try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.GetSuiteOwnerInfo(suite, out machine, out user);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(machine, "USERNAME"));
            }
        }


		public void GetSystemStatus(out String systemMode, out Mseries.Status.BootStage stage, out Mseries.Status.BootCode code)
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            // The remote call's out arguments overwrite these defaults.
            systemMode = "";
            stage = default(Mseries.Status.BootStage);
            code = default(Mseries.Status.BootCode);
            try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.GetSystemStatus(out systemMode, out stage, out code);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(systemMode, stage, code));
            }
        }

		/// <summary>
		/// Forwards the identifier component selector and returns the remote string for it.
		/// </summary>
		public void GetMSeriesIdInfo(Mseries.Status.IdComp idc, out String val)
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(idc));
            }

            try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.GetMSeriesIdInfo(idc, out val);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(val));
            }
        }


        /// <summary>
        /// Fire-and-forget call with no return value. Only socket errors are translated.
        /// </summary>
        public void SystemRestart()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
            {
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.SystemRestart();
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }
        }


        /// <summary>
        /// Same forwarding pattern as SystemRestart. Nothing here waits for or confirms the
        /// shutdown.
        /// </summary>
        public void SystemShutdown()
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.SystemShutdown();
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}


		/// <summary>
		/// args is passed by reference through the remote call, so its value may differ afterwards.
		/// The trace logs the value after the call.
		/// </summary>
		public void SendSysMsg(int msg, ref sbyte args)
		{
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(msg, args));
            }

            try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.SendSysMsg(msg, ref args);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(args));
            }
        }

        /// <summary>
        /// Returns the remote manager's string result without tracing it.
        /// </summary>
        public String Export()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("");
            }

            string retValue = string.Empty;
            try
            {
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                retValue = iappServerMgr.Export();
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            return retValue;
        }


        /// <summary>
        /// Takes a file path, as Read and CloseExport do, and returns the remote completion flag.
        /// </summary>
        public Boolean IsExportComplete(String filepath)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(filepath));
            }

            bool retValue = false;
            try
            {
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                retValue = iappServerMgr.IsExportComplete(filepath);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retValue.ToString());
            }

            return retValue;
        }


		/// <summary>
		/// start and length are forwarded unchanged. lengthReturned and the buffer both come from
		/// the remote side, so callers should rely on lengthReturned rather than the array length.
		/// </summary>
		public Byte[] Read(String filepath, Int32 start, Int32 length, out Int32 lengthReturned)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(filepath, start, length));
            }

            byte[] retValue = null;
			try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                retValue = iappServerMgr.Read(filepath, start, length, out lengthReturned);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retValue); 
            }


            return retValue;
		}


		/// <summary>
		/// Forwards the path to the remote manager and returns nothing.
		/// </summary>
		public void CloseExport(String filepath)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(filepath));
            }

            try
			{
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                iappServerMgr.CloseExport(filepath);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
			catch (SocketException e)
			{
				throw new RemotingTimeoutException(e.Message, e);
			}
		}
        /// <summary>
        /// Uses the second interface. The returned controller is wrapped in a ControlProxy with the
        /// channel timeout and IsCreateController set to false.
        /// </summary>
        public IxmeZo.Mseries.Control.ISimpleController GetController(int chanIndex)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(chanIndex));
            }

            Mseries.Control.ControlProxy retValue = null;
            try
            {
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                // The credentials slot is freed only after the wrapper is built, so the
                // ControlProxy constructor also runs while the credentials sit in the call
                // context.
                var result = iappServerMgr2.GetController(chanIndex);
                retValue = new Mseries.Control.ControlProxy(systemTimeout, result, null) { IsCreateController = false };
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + retValue); 
            }

            return retValue;
        }

        #region IAppServerMgrProxy2 Members

        /// <summary>
        /// Forwards the licence name and version numbers. The remote side fills timeoutArray, which
        /// is traced along with the result.
        /// </summary>
        public bool IsLicenseValid(string licenseName, int majorVersion, int minorVersion, out Object timeoutArray)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(licenseName, majorVersion, minorVersion));
            }

            bool retValue = false;
            try
            {
                if (userCredentials != null)
                {
                    CallContext.SetData("UserCredentials", userCredentials);
                }
                retValue = iappServerMgr2.IsLicenseValid(licenseName, majorVersion, minorVersion, out timeoutArray);
                if (userCredentials != null)
                {
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (SocketException e)
            {
                throw new RemotingTimeoutException(e.Message, e);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(retValue, timeoutArray));
            } 

            return retValue;
        }

        #endregion

        /// <summary>
        /// Reads the service timeout in seconds from HKLM and returns it in milliseconds. When the
        /// key or value is absent, it writes the 60-second default and returns 60000.
        /// </summary>
        int GetAppServiceTimeout()
		{
			// 2147483 × 1000 = 2147483000, just below int.MaxValue (2147483647), so the final
			// multiply cannot overflow.
			int kMaxTimeout = 2147483; // Largest number of seconds that still fits in milliseconds.
			string subkeyPath = "SOFTWARE\\IxmeZo Group\\AppCenter";
			string key = "AppServiceTimeout";
			int defaultTimeout = 60; // This is in seconds
			int adjustedTimeout = defaultTimeout;

			RegistryKey rKey = Registry.LocalMachine.OpenSubKey(subkeyPath, true);
			// Opening for write requires write access to HKLM. Unlike GetPingTimeout, this method
			// has no catch, so registry errors reach the caller.
			if (rKey == null)
			{
				// AppCenter wasn't installed, so they should always get the default.
				rKey = Registry.LocalMachine.CreateSubKey(subkeyPath);
				rKey.SetValue(key, defaultTimeout);
			}
			else
			{
				object regValue = rKey.GetValue(key); 
				if (regValue == null)
				{
					rKey.SetValue(key, defaultTimeout);
				}
				else
				{
					int timeout = (int)regValue;

					// Out-of-range values are clamped to the maximum, not the default. For
					// example, 5000000 becomes 2147483 seconds.
					if (timeout > kMaxTimeout || timeout < -1)
					{
						adjustedTimeout = kMaxTimeout;
					}
					else
					{
						// 0 maps to -1 seconds, which the multiply below turns into -1000.
						if (timeout == 0)
						{
							adjustedTimeout = -1;
						}
						else
						{
							adjustedTimeout = timeout;
						}
					}
				}
			}

			adjustedTimeout = adjustedTimeout * 1000; // Convert to milliseconds.

			return adjustedTimeout;
		}


		//*********************************************************************************
		// Summary: returns ping timeout value for registry (seconds) in milliseconds
		//*********************************************************************************
		int GetPingTimeout()
		{
			// Same cap as GetAppServiceTimeout, so 2147483 seconds becomes 2147483000 ms without
			// overflow.
			int kMaxTimeout = 2147483; // Largest number of seconds that still fits in milliseconds.
			string subkeyPath = "SOFTWARE\\IxmeZo Group\\AppCenter";
			string key = "PingTimeOut";
			int defaultTimeout = 120; // This is in seconds
			int adjustedTimeout = defaultTimeout;

			try
			{
				// Reads the ping timeout in seconds. When the subkey or value is missing, it
				// writes 120 and returns 120000.
				using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(subkeyPath, true))
				{
					if (rKey == null)
					{
						// AppCenter wasn't installed, so they should always get the default.
						using (RegistryKey nKey = Registry.LocalMachine.CreateSubKey(subkeyPath))
						{
							nKey.SetValue(key, defaultTimeout);
						}
					}
					else
					{
						object regValue = rKey.GetValue(key); 
						if (regValue == null)
						{
							rKey.SetValue(key, defaultTimeout);
						}
						else
						{
							// A value stored as anything but an integer makes this cast throw. The
							// catch below then keeps the 120-second default.
							int timeout = (int)regValue;

							// Unlike GetAppServiceTimeout, out-of-range values fall back to the
							// default rather than the cap. For example, 5000000 yields 120000 ms.
							if (timeout > kMaxTimeout || timeout < -1)
							{
								adjustedTimeout = defaultTimeout;
							}
							else
							{
								if (timeout == 0)
								{
									adjustedTimeout = defaultTimeout; // For pinging, -1 is not a valid value.
								}
								else
								{
									adjustedTimeout = timeout;
								}
							}
						}
					}
				}
			}
			// trap invalid key exception and use default value.
			catch(Exception)
			{
			}
			
			// Any exception, such as missing write access to HKLM, skips to here with
			// adjustedTimeout still at its last value, 120 by default, so 120000 is returned.
			adjustedTimeout = adjustedTimeout * 1000; // Convert to milliseconds.

			return adjustedTimeout;
		}


        /// <summary>
        /// Takes the port and channel timeout from the shared channel settings for the named
        /// service. Connect treats a port of 0 as unusable.
        /// </summary>
        void GetAppServiceValues(out int port, out int timeout)
        {
            const string serviceName = "IxmeZo AppService";
            IxmeZo.Utility.ServerUtil.ChannelSettings.GetAppServiceChannelSettings(serviceName, out port, out timeout);
        }


		// Create the class Logger object.
		void SetupEventLog()
		{
			// Called lazily before each write, because Disconnect closes the log and sets the
			// field back to null.
			eventLog = new EventLogger();
			eventLog.CreateLog("IxmeZo AppService");
		}
	}
}
