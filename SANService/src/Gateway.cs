using System;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.ConfigLoadPattern;
using IxmeZo.Utility.SANConfig.SANI;

using Microsoft.Win32;

using Crrntl.LicenseServer;

using System.Xml.Schema;
using System.Runtime.Remoting.Lifetime;
using SMConfig;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
	 /// <summary>
	 /// Class used by client to "lock" the gateway (SANServer)
	 /// </summary>
	public class Gateway: MarshalByRefObject, IDisposable, IGateway
	{
		private bool bInUse = false;
		string lockholder = string.Empty;
		// the signed-in user who took the lock; empty when a Renew took it again (holder unknown)
		string lockholderUser = string.Empty;
		ServerUtil.EventLogger m_log;

		public Gateway()
		{
			
			m_log = new ServerUtil.EventLogger();
			m_log.CreateLog(Utils.sanConfigLogMsgName);

		}

		#region IGateway Members

		public override object InitializeLifetimeService()
		{
			ILease lease = (ILease)base.InitializeLifetimeService();
			if(lease.CurrentState == LeaseState.Initial)
			{
				lease.InitialLeaseTime = System.TimeSpan.FromSeconds(10);
				lease.SponsorshipTimeout = System.TimeSpan.FromSeconds(1);
				lease.RenewOnCallTime = System.TimeSpan.FromSeconds(10);
			}
			return lease;
		}

		public void Dispose()
		{
			bInUse = false;
		}
		
		public bool Authorize(ref string lockholderName, out bool isAuthenticated, out bool isFirstRequest)
		{
			isFirstRequest = false;
			isAuthenticated = false;

			isAuthenticated = CheckLogin();
			if (isAuthenticated)
			{
				lock (this)
				{
					if (bInUse == false)
					{
						// if it is not currently locked, then set the flag, and indicate that it is your lock.
						bInUse = true;
						isFirstRequest = true;
						lockholder = lockholderName;
						lockholderUser = ((UserCredentials2) CallContext.GetData("UserCredentials")).Name;
					}
				}
			}

			// now, set the owner.
			lockholderName = lockholder;

			// if not authenticated, then can't be first as well.
			if (isAuthenticated)
				return isFirstRequest;
			else
				return false;
		}

		public string Renew(TimeSpan lengthToLive)
		{
			if (!bInUse)
			{
				m_log.Write("renewing a lock that was previously not held - has there been a reboot?");
				lock (this)
				{
					bInUse = true;
				}
			}
			ILease lease = (ILease)GetLifetimeService();
			lease.Renew(lengthToLive);
			return lease.CurrentLeaseTime.ToString();
		}

		public bool Release()
		{
			// only an administrator who holds the lock may release it
			if (!CheckLogin())
				return false;
			lock (this)
			{
				if (bInUse && lockholderUser != string.Empty && lockholderUser != ((UserCredentials2) CallContext.GetData("UserCredentials")).Name)
					return false;
				bInUse = false;
				lockholderUser = string.Empty;
			}

			return true;
		}

		public bool CheckLogin() 
		{
			bool isAuthorized = false;

			// Get user's credentials from client.
			UserCredentials2 userCredentials = (UserCredentials2) CallContext.GetData("UserCredentials");
			if (userCredentials == null) {
				m_log.Write( "Access denied due to null user credentials." );
			} else {
				try {
					using (userCredentials.IsInRole("BUILTIN\\Administrators")) {
						isAuthorized = true;
					}
				} catch (NotInRoleException) {
					// Fall back to the local K2 administrators group, checked with the local machine name.
					try {
						string serverName = System.Environment.MachineName;
						using (userCredentials.IsInRole(serverName + "\\K2Administrators")) {
							isAuthorized = true;
						}
					} catch (NotInRoleException) {
						return false;
					} catch (Exception ex) {
						m_log.Write("Authentication error: " + ex.Message);
					}
				} catch (Exception ex) {
					m_log.Write("Authentication error: " + ex.Message);
				}
			}

			return isAuthorized;
		}
		#endregion
	}
}
