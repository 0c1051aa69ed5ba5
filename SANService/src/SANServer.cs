/*
 * Serves the SAN configuration to remote clients: it reads and saves the configuration XML,
 * reports installed software as an XML document, renames the host and records server roles in the
 * registry. Reading tries the backup copy before the default copy. Saving first validates the XML
 * against a schema file, then writes the default copy and then the backup copy. Both role-saving
 * methods clear the roles key through RemoveRoleConfiguration and then write numbered values, and
 * Purge reuses the same removal. The object keeps no state between calls apart from its event
 * logger, so calls can come in any order.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.ConfigLoadPattern;

using System.Xml.Schema;

namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
	public class SANServer : MarshalByRefObject, ISANServer, SANCfgCommonInterface.IPurge
	{
		/// <summary>
		/// The save path creates this directory when it is missing. The backup directory is never
		/// created here, so that directory must already exist.
		/// </summary>
		private const String defaultConfigFileDir = @"V:\System\config";	  // do not change.
		private const String defaultConfigFilePath = @"V:\System\config\SANconfig.xml";  // have to leave as is for migrations
		/// <summary>
		/// Built once from Utils.sanConfigFileDir when the class is first used; both the read and
		/// save methods use the backup path.
		/// </summary>
		private static String backupConfigFileDir = Utils.sanConfigFileDir;
		private static String backupConfigFilePath = Utils.sanConfigFileDir + @"\SANconfig.xml";
		/// <summary>
		/// RemoveRoleConfiguration deletes the roles key by this short name under
		/// Utils.ixmeZoManKey, while the save methods create it from the full rolesRegKey path, so
		/// the two names need to refer to the same key.
		/// </summary>
		public const String rolesRegKeyName = "ServerRoles";
		public const String rolesRegKey = @"Software\IxmeZo Group\MAN\ServerRoles";
		ServerUtil.EventLogger m_log;

		public SANServer()
		{
			m_log = new ServerUtil.EventLogger();
			m_log.CreateLog(Utils.sanConfigLogMsgName);
		}
		
		/// <summary>
		/// By overriding InitializeLifetimeService, the remoted class gets an infinite lifetime; otherwise
		/// it would only live 5 minutes, and 'go away' if it wasn't used.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Returns true as soon as one copy loads, and the backup copy is tried first. If neither
		/// file exists, or both fail to load, the method returns false with an empty string.
		/// Example: the backup exists but is malformed, so the XmlException is logged as a warning
		/// and the default copy is tried next.
		/// </summary>
		public bool GetSANConfigurationFile(ref string xmlConfiguration)
		{
			// Cleared first so a failed read never hands back the caller's earlier value.
			xmlConfiguration = string.Empty;

			bool bResult = false;
			try
			{
				// First, check and see if we have a backup of the config file.
				if (File.Exists(backupConfigFilePath))
				{
					// open the file and load it into a string to send back to the client
					XmlDocument configDoc = new XmlDocument();
					configDoc.Load(backupConfigFilePath);
					XmlNode rootElement = configDoc.DocumentElement;
					// OuterXml of the root element leaves out the XML declaration and anything
					// outside the root.
					xmlConfiguration = rootElement.OuterXml;
					bResult = true;
					return bResult;
				}
			}
			catch (XmlException xmlE)
			{
				m_log.Write("failure to retrieve configuration file: " + xmlE.Message, ServerUtil.EventLogger.EventSeverity.Warning);
			}
			catch (System.Security.SecurityException)
			{
				m_log.Write("failed to retrieve " + backupConfigFilePath + " due to insufficient privileges.");
			}
			catch (Exception e)
			{
				m_log.Write("General exception : failed to retrieve " + backupConfigFilePath + ": " + e.Message);
			}

			// Reached only when the backup copy is missing or failed to load.
			try
			{
				// Check to see if we have a configuration file - default is V:\System\config\SANconfig.xml
				if (File.Exists(defaultConfigFilePath))
				{
					// open the file and load it into a string to send back to the client
					XmlDocument configDoc = new XmlDocument();
					configDoc.Load(defaultConfigFilePath);
					XmlNode rootElement = configDoc.DocumentElement;
					xmlConfiguration = rootElement.OuterXml;
					bResult = true;
					return bResult;
				}
			}
			catch (XmlException xmlE)
			{
				m_log.Write("failure to retrieve configuration file: " + xmlE.Message, ServerUtil.EventLogger.EventSeverity.Warning);
			}
			catch (System.Security.SecurityException)
			{
				m_log.Write("failed to retrieve " + defaultConfigFilePath + " due to insufficient privileges.");
			}
			catch (Exception e)
			{
				m_log.Write("General exception : failed to retrieve " + defaultConfigFilePath + ": " + e.Message);
			}

			return bResult;
		}

		/// <summary>
		/// Any validation failure returns false before anything is written. After that the two
		/// writes are independent of each other.
		/// </summary>
		public bool SaveSANConfigurationFile(string xmlData)
		{
			#region Validate the XML against XSD

			StringReader stream = new StringReader(xmlData);
			XmlTextReader textReader = null;
			XmlReader vreader = null;
			XmlReaderSettings settings = new XmlReaderSettings();
			XmlDocument doc = new XmlDocument();
			try
			{
				// The schema is looked up in the process's current working directory, not beside
				// the stored configuration.
				string myPath = System.Environment.CurrentDirectory + "\\SANConfigSchema.xsd";
				textReader = new XmlTextReader(myPath); 
				
				settings.Schemas.Add("http://www.vendor.example/SANcfg", textReader); 
				settings.ValidationType = ValidationType.Schema; 
			
				settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack); 
 
				// The validating reader reads the caller's string from memory, using the settings
				// that hold the schema and the callback.
				vreader = XmlReader.Create(stream, settings); 
 
				// begin validation 
				while (vreader.Read()) 
				{ 
				} 
				// The document is parsed again from the same string because the validating reader
				// has already been read to its end. It only produces a document once validation
				// has passed.
				doc.LoadXml(xmlData);
			}
			catch (Exception e)
			{
				m_log.Write(e.Message);
				return false;
			}
			finally
			{
				// The readers are closed whether validation passed, failed or threw.
				if (vreader != null)
					vreader.Close(); 
				if (textReader != null)
					textReader.Close();
			}
			#endregion

			// save to "V:\system\config\SANconfig.xml"
			bool bResult = false;
			// The method returns true if either write succeeds. Example: the default save throws a
			// SecurityException but the backup save works, so the result is true.
			try
			{
				// first, save the xml configuration file under the "V:\system\config" so it will be
				// found during startup. Save will overwrite any existing file.
				
				if (!Directory.Exists(defaultConfigFileDir))
				{
					Directory.CreateDirectory(defaultConfigFileDir);
				}
				// Save overwrites an existing file in place.
				doc.Save(defaultConfigFilePath);
				bResult = true;
			}
			catch (XmlException xmlE)
			{
				m_log.Write("failed to save " + defaultConfigFilePath + ": " + xmlE.Message);
			}
			catch (System.Security.SecurityException)
			{
				m_log.Write("failed to save " + defaultConfigFilePath + " due to insufficient privileges.");
			}
			catch (Exception e)
			{
				m_log.Write("General exception : failed to save " + defaultConfigFilePath + ": " + e.Message);
			}

			try
			{
				// then, save a backup copy of the xml configuration file in case
				// the "V:\system\config" is removed.
				doc.Save(backupConfigFilePath);
				bResult = true;
			}
			catch (XmlException xmlE)
			{
				m_log.Write("failed to save " + backupConfigFilePath + ": " + xmlE.Message);
			}
			catch (System.Security.SecurityException)
			{
				m_log.Write("failed to save " + backupConfigFilePath + " due to insufficient privileges.");
			}
			catch (Exception e)
			{
				m_log.Write("General exception : failed to save " + backupConfigFilePath + ": " + e.Message);
			}

			return bResult;
		}
		
		/// <summary>
		/// Builds a SoftwareConfiguration root with one child node per component, in a fixed order.
		/// The same three strings are reused for every component, and each helper resets them
		/// before filling them in. Only XmlException is caught here, so any other exception from a
		/// helper reaches the caller.
		/// </summary>
		public bool GetSoftwareConfiguration(ref string softwareConfiguration)
		{
			// we only have to retrieve the version and check installed for some SW components
			String SoftwareLabel="";
			String SoftwareVersion="";
			String Installed="false";
			softwareConfiguration = string.Empty;
			try
			{
				XmlElement newComponentNode = null;
				XmlDocument softwareDoc =  new XmlDocument();
				XmlElement softwareEl = softwareDoc.CreateElement("SoftwareConfiguration");
				softwareDoc.AppendChild(softwareEl);

				// SW 1 - Operating System
				IxmeZo.Utility.SANConfig.SANCfgCommonInterface.ConfigHelper.GetOperatingSystemInformation(ref SoftwareLabel, ref SoftwareVersion, ref Installed);
				// ConfigHelper turns the three current values into one component node for this
				// document.
				newComponentNode = ConfigHelper.CreateSoftwareComponentNode(softwareDoc, ref SoftwareLabel, ref SoftwareVersion, ref Installed);										
				softwareEl.AppendChild(newComponentNode);

				// SW 2 - K2 Server
				GetServerSoftwareInformation(ref SoftwareLabel, ref SoftwareVersion, ref Installed);
				newComponentNode = ConfigHelper.CreateSoftwareComponentNode(softwareDoc, ref SoftwareLabel, ref SoftwareVersion, ref Installed);										
				softwareEl.AppendChild(newComponentNode);

				// SW 3 - File system server version check and directory
				GetFileSystemServerSoftwareInformation(ref SoftwareLabel, ref SoftwareVersion, ref Installed);
				newComponentNode = ConfigHelper.CreateSoftwareComponentNode(softwareDoc, ref SoftwareLabel, ref SoftwareVersion, ref Installed);										
				softwareEl.AppendChild(newComponentNode);
		
				// SW 4 - SNFS Client Version Check Client
				ConfigHelper.GetFileSystemClientSoftwareInformation(ref SoftwareLabel, ref SoftwareVersion, ref Installed);
				newComponentNode = ConfigHelper.CreateSoftwareComponentNode(softwareDoc, ref SoftwareLabel, ref SoftwareVersion, ref Installed);										
				softwareEl.AppendChild(newComponentNode);

				// SW 6 - SNMP SW Check SNMP Agent and Trap 
				ConfigHelper.GetSNMPSoftwareInformation(ref SoftwareLabel, ref SoftwareVersion, ref Installed);
				newComponentNode = ConfigHelper.CreateSoftwareComponentNode(softwareDoc, ref SoftwareLabel, ref SoftwareVersion, ref Installed);										
				softwareEl.AppendChild(newComponentNode);

				// SW 7 - Windows iSCSI Initiator Service 
				GetIScsiSoftwareInformation(ref SoftwareLabel, ref SoftwareVersion, ref Installed);
				newComponentNode = ConfigHelper.CreateSoftwareComponentNode(softwareDoc, ref SoftwareLabel, ref SoftwareVersion, ref Installed);										
				softwareEl.AppendChild(newComponentNode);

				// SW 8 - Multipath IO version check
				GetMPIOSoftwareInformation(ref SoftwareLabel, ref SoftwareVersion, ref Installed);
				newComponentNode = ConfigHelper.CreateSoftwareComponentNode(softwareDoc, ref SoftwareLabel, ref SoftwareVersion, ref Installed);										
				softwareEl.AppendChild(newComponentNode);

				XmlNode rootElement = softwareDoc.DocumentElement;
				// Only the root's OuterXml is returned, without an XML declaration.
				softwareConfiguration = rootElement.OuterXml;
			}
			catch (XmlException xmlE)
			{
				m_log.Write(xmlE.Message, ServerUtil.EventLogger.EventSeverity.Warning);
				softwareConfiguration = string.Empty;
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Reports iSCSI as installed when either of the two registry keys exists. The version
		/// stays empty, and the method returns true in every case.
		/// </summary>
		private bool GetIScsiSoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.MSISCSISW;
			version = string.Empty;
			installed = "false";
			const String regKey = @"Software\Microsoft\Windows NT\CurrentVersion\iSCSI";
			const String regKey2 = @"SYSTEM\CurrentControlSet\services\MSiSCSI";
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
			{
				if (key != null)
				{
					version = "";
					installed = "true";
				}
				else
				{
					using (RegistryKey key2 = Registry.LocalMachine.OpenSubKey(regKey2))
					{
						if (key2 != null)
						{
							version = "";
							installed = "true";
						}
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Both the mpio and gdsm service keys must exist. Example: mpio is present but gdsm is
		/// absent, so installed stays "false".
		/// </summary>
		private bool GetMPIOSoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.MPIOSW;
			version = string.Empty;
			installed = "false";
			const String regKeyMpio = @"SYSTEM\CurrentControlSet\Services\mpio";
			const String regKeyGdsm = @"SYSTEM\CurrentControlSet\Services\gdsm";

			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKeyMpio))
			{
				if (key != null)
				{
					using (RegistryKey keyGdsm = Registry.LocalMachine.OpenSubKey(regKeyGdsm))
					{
						if (keyGdsm != null)
						{
							version = "";
							installed = "true";
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// An empty name returns false. A name equal to the current machine name returns true
		/// without calling Win32. Any other name goes to SetComputerNameA. The Win32 rename only
		/// takes effect after the next restart, so Environment.MachineName keeps the old name until
		/// then.
		/// </summary>
		public bool ChangeHostname(string newName)
		{
			if (newName.Equals(String.Empty))
				return false;

			if (newName.Equals(Environment.MachineName))
				return true;

			int result = SetComputerNameA(newName);
			// A zero return from SetComputerNameA means the Win32 call failed.
			if (result == 0)
			{
				m_log.Write("ChangeHostname: SetComputerNameA returned " + result);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Binds to the ANSI entry point. SetLastError keeps the Win32 error code readable through
		/// Marshal.GetLastWin32Error.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
		static extern int SetComputerNameA(string lpComputerName);

		/// <summary>
		/// Each true flag adds a value named with the next number, starting at "1", in the order of
		/// the checks below. Example: with only fsServer and nasServer true, the key holds
		/// "1"=FsServer and "2"=NASServer. With every flag false, the method leaves an empty roles
		/// key and returns true.
		/// </summary>
		public bool SaveRoleConfiguration(bool dbServer, bool fsServer,
											   bool iScsiBridge, bool ftpServer, bool nasServer)
		{
			// remove all configured roles
			RemoveRoleConfiguration();

			// Create the Software\IxmeZo Group\MAN\ServerRoles section
			RegistryKey gvmanSW = null;
			try 
			{
				gvmanSW = Registry.LocalMachine.CreateSubKey(rolesRegKey);
				if (gvmanSW == null)
				{
					m_log.Write("Unable to create " + rolesRegKey);
					return false;
				}
			}
			catch (Exception e)
			{
				m_log.Write("error while creating " + rolesRegKey + ": " + e.Message);
				return false;
			}

			// Post-increment keeps the value names contiguous from "1" with no gaps, whichever
			// flags are set.
			int iRoleCount = 1;
			
			if (dbServer)
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.DbServer.ToString());
			}
			if (fsServer)
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.FsServer.ToString());
			}
			if (iScsiBridge )
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.iSCSIBridge.ToString());
			}
			if (ftpServer )
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.FTPServer.ToString());
			}
			if (nasServer )
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.NASServer.ToString());
			}
			// Closing the key releases the registry handle that CreateSubKey returned.
			gvmanSW.Close();
			return true;
		}

		/// <summary>
		/// Uses the same numbering scheme as SaveRoleConfiguration but a different set of roles.
		/// HttpServer is checked first, so http plus fs gives "1"=HttpServer and "2"=FsServer.
		/// </summary>
		public bool SaveStratusRoleConfiguration(bool fsServer, bool httpServer, bool advEncoder,
			bool coreServices,bool ftpServer, bool nasServer)
		{
			// remove all configured roles
			RemoveRoleConfiguration();

			// Create the Software\IxmeZo Group\MAN\ServerRoles section
			RegistryKey gvmanSW = null;
			try 
			{
				gvmanSW = Registry.LocalMachine.CreateSubKey(rolesRegKey);
				if (gvmanSW == null)
				{
					m_log.Write("Unable to create " + rolesRegKey);
					return false;
				}
			}
			catch (Exception e)
			{
				m_log.Write("error while creating " + rolesRegKey + ": " + e.Message);
				return false;
			}

			int iRoleCount = 1;
			
			if (httpServer)
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.HttpServer.ToString());
			}
			if (fsServer)
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.FsServer.ToString());
			}
			if (advEncoder )
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.AdvancedEncoder.ToString());
			}
			if ( coreServices )
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.CoreServicesServer.ToString());
			}
			if (ftpServer )
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.FTPServer.ToString());
			}
			if (nasServer )
			{
				gvmanSW.SetValue((iRoleCount++).ToString(), RoleTypeEnum.NASServer.ToString());
			}
			gvmanSW.Close();
			return true;
		}

		/// <summary>
		/// Opens the parent key for writing and deletes the roles subkey. Passing false to
		/// DeleteSubKey means a missing roles key is not an error, and a missing parent key also
		/// returns true. Any exception is logged and gives false.
		/// </summary>
		public bool RemoveRoleConfiguration()
		{
			try
			{
				using (RegistryKey gvManKey = Registry.LocalMachine.OpenSubKey(Utils.ixmeZoManKey, true))
				{
					if (gvManKey != null)
						gvManKey.DeleteSubKey(rolesRegKeyName, false);
				}
				return true;
			}
			catch (Exception e)
			{
				m_log.Write("error while deleting " + rolesRegKey + ": " + e.Message);
				return false;
			}
		}

		private bool GetSQLServerSoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.SQLSERVER;
			version = "";
			installed = "false";
			System.Data.SqlClient.SqlDataReader SqlDR = null;
			System.Data.SqlClient.SqlCommand SqlCmd = null;
			System.Data.SqlClient.SqlConnection conn = null;

			try
			{
				String connStr = "server=" + System.Environment.MachineName +
					";uid=" + DbServer.LOGON_USER + ";pwd=" + DbServer.LOGON_PWD +
					";database=" + "master;pooling=false";

				conn = new System.Data.SqlClient.SqlConnection(connStr);
				SqlCmd = new System.Data.SqlClient.SqlCommand("select @@version", conn);   
				conn.Open();          
				// Execute the command.
				SqlDR = SqlCmd.ExecuteReader(CommandBehavior.SingleRow);			   
				// Installed is set as soon as the reader opens, even before a row is read. The
				// loop keeps the last row's first column as the version.
				installed = "true";
				while (SqlDR.Read())
				{
					version = SqlDR.GetString(0);
				}
			}
			catch (Exception e)
			{
				m_log.Write(e.Message);
				return false;
			}
			finally
			{
				// The reader is closed before the connection, and both are released on success and
				// on failure.
				if (SqlDR != null)
					SqlDR.Close();

				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return true;
		}
		
		/// <summary>
		/// The version always comes from SNFSHelper, whatever the install state. Installed depends
		/// only on whether bin\fsm.exe exists under the reported install directory.
		/// </summary>
		private bool GetFileSystemServerSoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.FSSSW;
			version = "";
			installed = "false";
			version = SNFSHelper.GetSNFSInstallVersion();
			String installLoc = SNFSHelper.GetSNFSInstallDirectory();
		
			if ( File.Exists(installLoc + @"\bin\fsm.exe") )
			{
				installed = "true";
			}
			else
			{
				installed = "false";
			}
			return true;
		}



		/// <summary>
		/// Installed becomes "true" only when the key has a "version" value. If the key exists
		/// without that value, version stays "" and installed stays "false".
		/// </summary>
		private bool GetServerSoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.GVK2SRVSW;
			version = "";
			installed = "false";
		
			const String regKey = @"Software\IxmeZo Group";
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
			{
                if (key != null)
                {
                    if (key.GetValue("version") != null)
                    {
                        version = ((string)key.GetValue("version"));
                        installed = "true";
                    }
                }
                else
                {
                    version = "";
                    installed = "false";
                }
			}

			return true;
		}

		private bool GetFCSCSISoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.FCSCSI;
			version = "";
			installed = "false";
			const String regKey = @"Software\IxmeZo Group\FSM Fibre Channel SCSI Board\LatestVersion";
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
			{
				if (key != null)
				{
					// GetValue(null) reads the key's default (unnamed) value as the version.
					version = key.GetValue(null).ToString();
					installed = "true";
				}
				else
				{
					version = "";
					installed = "false";
				}
			}

			return true;
		}

		private bool GetUIMSoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.UIMSW;
			version = "";
			installed = "false";
			const String regKey = @"Software\IxmeZo Group\UIM";
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
			{
			
				if (key != null)
				{
					// The version comes from the key's CurrentVersion value.
					version = key.GetValue("CurrentVersion").ToString();
					installed = "true";
				}
				else
				{
					installed = "false";
				}
			}

			return true;
		}

		/// <summary>
		/// Reports only the major part of QuickTimePlayer.exe's file version; for example, file
		/// version 7.7.9 gives "7". If the key has no InstallDir, or the player file is missing,
		/// installed stays "false".
		/// </summary>
		private bool GetQuickTimeSoftwareInformation(ref String label, ref String version, ref String installed)
		{
			label = SoftwareDescription.QTSW;
			version = "";
			installed = "false";
			const String regKey = @"Software\Apple Computer, Inc.\QuickTime";
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
			{
				if (key != null)
				{
					if ( key.GetValue("InstallDir") != null )
					{
						String installDir = key.GetValue("InstallDir").ToString();
						String qtpath = installDir + @"\QuickTimePlayer.exe";
						if ( File.Exists(qtpath) )
						{
							FileVersionInfo info = FileVersionInfo.GetVersionInfo(qtpath);
							version = info.FileMajorPart.ToString();
							installed = "true";
						}
					}
				}
				else
				{
					version = "";
					installed = "false";
				}
			}

			return true;
		}

		// Log the validation message; an error refuses the configuration. 
		private void ValidationCallBack(object sender, ValidationEventArgs args) 
		{ 
			m_log.Write(args.Message, ServerUtil.EventLogger.EventSeverity.Warning);
			// Warnings are only logged. Errors are rethrown out of vreader.Read() into the catch
			// in SaveSANConfigurationFile, which then returns false without writing.
			if (args.Severity == XmlSeverityType.Error)
				throw args.Exception;
		}

		
		// Remove the configured server roles.
		#region IPurge Members

		public bool Purge()
		{
			// The result depends only on removing the server roles, and it is false whenever
			// RemoveRoleConfiguration reports failure.
			try
			{
				//remove all the SAN roles
				if (!RemoveRoleConfiguration())
					return false;
			}
			catch (Exception e)
			{
				m_log.Write("Failed to purge the SANServer. " + e.Message);
				return false;
			}

			return true;
		}

		#endregion

	}
}
