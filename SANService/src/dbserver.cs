using System;
using System.Data.Odbc;
using System.ServiceProcess;
using Microsoft.Win32;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
	/// <summary>
	/// Remotely called database role. Most operations always return false, and IsDbServer always
	/// returns false.
	/// </summary>
	public class DbServer : MarshalByRefObject, IDbServer, IServerRoleState
	{        
        // MSDE related constants
        public static string LOGON_USER = "profile";
        public static string LOGON_PWD = "<password>";

        private const string SQLSVR_SVCNAME = "MSSQLSERVER";
        private const string SQLSVRHELPER_SVCNAME = "MSSQLServerADHelper";
        private const string SQLSVRAGENT_SVCNAME = "SQLSERVERAGENT";
        private const string DB_REGISTRY_LOCATION = @"Software\IxmeZo Group\MAN\SQL Database";
        private const string SQL_SERVER_VERSION_PATH = "Software\\Microsoft\\MSSQLServer\\MSSQLServer\\CurrentVersion";

        private ServerUtil.EventLogger m_log;

		public DbServer()
		{
			m_log = new ServerUtil.EventLogger();
			m_log.CreateLog(Utils.sanConfigLogMsgName);
		}

		// Many of the methods in this class are remote call methods and should
		// return only after completing all the work they do.  We don't want 
		//	it to reclaim this  class.
		public override object InitializeLifetimeService() 
		{
			// A null lease keeps this object alive for as long as the host runs.
			return null;
		}

		public bool IsDbServer()
		{
            return false;
		}

		public bool GetDbConfiguration(ref bool isInstalled, 
									   ref string version)
		{
			
			return false;
		}

        public bool BackupMediaDatabase(string backupFilePath) 
		{
            return false;
        }

        public bool RestoreMediaDatabaseBackup(string backupFilePath)
		{
            return false;
        }

		public bool ValidateDatabaseConfiguration()
		{
			return true;
		}

		public bool GetDatabaseUsage(out bool inUse)
		{
			inUse = false;

            return false;
		}

		public bool ClearMediaDatabase()
		{
            return false;
		}
  
		public bool Enable()
		{
			return false;
		}

		/// <summary>
		/// Check whether the system is enabled for the db server.
		/// </summary>
		/// <returns>True, if the start mode of the SQL Server service could be read</returns>
		public bool IsEnabled(ref bool isEnabled)
		{
			isEnabled = false;
			bool success = false;
			try
			{
				if(Utils.CheckServiceStartMode(ref isEnabled, SQLSVR_SVCNAME)) 
				{
					success = true;
				}
			}
			catch(Exception e)
			{
				m_log.Write(e.Message);
				return false;
			}

			return success;
		}

		public bool Disable()
		{
			return false;
		}

		private bool ClearSqlConnections()
		{
			return false;
		}
    }
}
