using System;
using System.ServiceProcess;
using Microsoft.Win32;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.CommonLib;


namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
	/// <summary>
	/// Controls the failover monitor, the Metadataservice service, and stores its switch and
	/// redundant server settings under Software\IxmeZo Group\MAN.
	/// </summary>
	public class FailoverMonitor : MarshalByRefObject, IFailoverMonitor, IDeviceState, IPurge
	{
		const string FAILOVER_MONITOR_SVC = "Metadataservice";
		const string reglabel_switchAddress = "EthernetSwitchIPAddress";
		const string reglabel_redundant = "RedundantFSM";

		private ServerUtil.EventLogger m_log;

		public FailoverMonitor()
		{
			m_log = new ServerUtil.EventLogger();
			m_log.CreateLog(Utils.sanConfigLogMsgName);
		}

		// Many of the methods in this class are remote call methods and should
		// return only after completing all the work they do.  We don't want 
		//	it to reclaim this  class.
		public override object InitializeLifetimeService() 
		{
			return null;
		}

		#region Service Management

		/// <summary>
		/// Gets a ServiceController to manage the Metadataservice service
		/// </summary>
		/// <returns>A Handle to the service</returns>
		private ServiceController GetFMSvcController()
		{
			ServiceController service = null;

			try
			{
				// The constructor does not check that the service exists. A missing service
				// usually shows up as an exception when Status is read, and callers catch and log
				// it.
				service = new ServiceController(FailoverMonitor.FAILOVER_MONITOR_SVC);
			}
			catch ( Exception e) 
			{
				m_log.Write("DatabaseServer.GetFMSvcController: " + e.ToString());
				return null;
			}

			return service;
		}

		/// <summary>
		/// Takeoffline the Metadataservice. If the service does not exist...
		/// </summary>
		/// <remarks>
		/// Returns True if the status was changed to offline. Returns false if the 
		/// Metadataservice is not installed.
		/// </remarks>
		public bool TakeOffline()
		{
			ServiceController service = null;
			try 
			{
				service = GetFMSvcController();
				if (service == null)
				{
					return false;
				}

				// An already stopped service counts as success. Pending states are refused instead
				// of waited on.
				if (service.Status.Equals(ServiceControllerStatus.Stopped) == true)
					return true;

				if (service.Status.Equals(ServiceControllerStatus.Running) == false)
				{
					m_log.Write("Metadataserviceis in an invalid state: " + service.Status);
					return false;
				}

				// Stop is only requested, not waited for, so the service may still be stopping
				// when this returns true.
				service.Stop();

			}
			catch (Exception e)
			{
				m_log.Write("Error while stopping Metadataservice: " + e.Message);
				return false;
			}
			finally
			{
				if (service != null)
					service.Close();
			}

			return true;
		}


        public bool IsOnline()
		{
			ServiceController service = null;
			try
			{
				service = GetFMSvcController();
				if (service == null)
				{
					return false;
				}

				// StartPending counts as online, so a service that BringOnline has just started
				// reads as online at once.
				return service.Status.Equals(ServiceControllerStatus.Running) ||
					service.Status.Equals(ServiceControllerStatus.StartPending);
			} 
			catch (Exception e)
			{
				m_log.Write("DbServer.IsOnline()" + e.Message);
				return false;
			}
			finally
			{
				if (service != null)
					service.Close();
			}
		}

		public bool BringOnline()
		{
			ServiceController service = null;
			try
			{
				service = GetFMSvcController();
				if (service == null)
				{
					return false;
				}

				if (service.Status.Equals(ServiceControllerStatus.Running) == true)
					return true;

				if (service.Status.Equals(ServiceControllerStatus.Stopped) == false)
				{
					m_log.Write("Metadataserviceis in an invalid state: " + service.Status);
					return false;
				}

				// Start is not awaited either. Callers wanting a settled state should poll
				// IsOnline.
				service.Start();
			}
			catch (Exception e)
			{
				m_log.Write("Error while starting Metadataservice: " + e.Message);
				return false;
			}
			finally
			{
				if (service != null)
					service.Close();
			}
			return true;
		}

        public bool SetStartupMode(String mode)
        {
            bool success = false;

            // Only these three exact, case-sensitive names are accepted by this method.
            if ( (mode != "Automatic") && (mode != "Manual")  && (mode != "Disabled") )
            {
                m_log.Write("error while setting startup mode for Metadataservice: mode '" + mode + "' is not valid." );
                return false;
            }

            try
            {
                success =  Utils.ChangeServiceStartMode(FAILOVER_MONITOR_SVC, mode, false);
            }
            catch (Exception e)
            {
                m_log.Write(e.Message);
            }

             return success;

        }

		/// <summary>
		/// Sets the Ethernet switch address in the registry
		/// </summary>
		/// <param name="switchAddress">The address (IP or FQDN) of the switch</param>
		/// <returns>True on successful completion, false otherwise</returns>
		public bool SetSwitchAddress(String switchAddress)
		{
			bool success = false;
			try
			{
				RegistryKey manKey = Registry.LocalMachine.CreateSubKey(Utils.ixmeZoManKey);
				if ( manKey != null )
				{
					manKey.SetValue(reglabel_switchAddress, switchAddress );
					manKey.Close();
					success = true;
				}
			}
			catch ( Exception e )
			{
				m_log.Write("error while setting EthernetSwitchIPAddress: " + e.Message);
			}

			return success;
		}

		/// <summary>
		/// Sets the redundant server's name in the registry
		/// </summary>
		/// <param name="redundantName">The name of the redundant server to be failed over to</param>
		/// <returns>True on successful completion, false otherwise</returns>
		public bool SetRedundantName(String redundantName)
		{
			try
			{
				RegistryKey manKey = Registry.LocalMachine.CreateSubKey(Utils.ixmeZoManKey);
				if ( manKey == null )
				{
					m_log.Write("Could not create key Software\\IxmeZo Group\\MAN");
					return false;
				}

			
				// An empty name removes the value instead of storing an empty string. A null name
				// reaches SetValue, which throws, and that returns false.
				if ( string.Empty == redundantName )
				{
					manKey.DeleteValue(reglabel_redundant, false);
				}
				else
				{
					manKey.SetValue(reglabel_redundant, redundantName );
				}
				manKey.Close();
			}
			catch ( Exception e )
			{
                m_log.Write("error while setting RedundantFSM: " + e.Message);
				return false;
			}

			return true;
		}
		#endregion Service Management

		#region IPurge Interface

        /// <summary>
        /// A missing value is not an error, because each one is deleted only if it is listed. A
        /// missing MAN key, though, makes Purge fail.
        /// </summary>
        public bool Purge( )
		{
			RegistryKey manKey = null;
			try 
			{
				manKey = Registry.LocalMachine.OpenSubKey( Utils.ixmeZoManKey, true );
				if ( null == manKey )
				{
					m_log.Write( "FailoverMonitor.Purge: Unable to find registry key Software\\IxmeZo Group\\MAN" );
					return false;
				}

				string[] values = manKey.GetValueNames();
				foreach ( string value in values )
				{
					if ( reglabel_switchAddress == value )
					{
						manKey.DeleteValue( reglabel_switchAddress );
						break;
					}
				}

				foreach ( string value in values )
				{
					if ( reglabel_redundant == value )
					{
						manKey.DeleteValue( reglabel_redundant );
						break;
					}
				}
			} 
			catch ( Exception e ) {
                m_log.Write( "FailoverMonitor.Purge: Unable to delete registry values. " + e.Message );
				return false;
			}
			finally
			{
				if ( null != manKey )
					manKey.Close();
			}

			return true;
		}

		#endregion
	}
}
