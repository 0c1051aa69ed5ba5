/*
 * Declares the remote contracts that clients of the SAN configuration service call, each operation
 * reporting success as a bool and returning data through ref or out parameters. ConfigHelper fills
 * in a label, a version and an installed flag for the operating system, SNMP and the file system
 * client, and turns them into SoftwareComponent XML elements. SNFSHelper finds the file system's
 * install folder through SnfsCommon, its version in the registry, and its config file path.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using IxmeZo.Utility.SnfsCommonUtil;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANCfgCommonInterface
{
	/// <summary>The configuration lock (Gateway), published at "IGateway".</summary>
	public interface IGateway
	{
		/// <summary>
		/// lockholderName is passed by ref, so a value can go back to the caller as well as arrive
		/// from it.
		/// </summary>
		bool Authorize(ref string lockholderName, out bool isAuthenticated, out bool isFirstRequest);
		string Renew(TimeSpan lengthToLive);
		bool Release();
		bool CheckLogin();
	}

	/// <summary>The server's SAN configuration (SANServer), published at "ISANServer".</summary>
	public interface ISANServer
	{
		bool GetSANConfigurationFile(ref string xmlConfiguration);
		bool SaveSANConfigurationFile(string xmlData);
		bool GetSoftwareConfiguration(ref string softwareConfiguration);
		bool ChangeHostname(string newName);
		bool SaveRoleConfiguration(bool dbServer, bool fsServer, bool iScsiBridge, bool ftpServer, bool nasServer);
		bool SaveStratusRoleConfiguration(bool fsServer, bool httpServer, bool advEncoder, bool coreServices, bool ftpServer, bool nasServer);
		bool RemoveRoleConfiguration();
	}

	/// <summary>
	/// Not one of the five URIs that Start publishes.
	/// </summary>
	public interface IPurge
	{
		bool Purge();
	}

	/// <summary>The iSCSI bridge role (Bridge), published at "IBridge".</summary>
	public interface IBridge
	{
		bool IsISCSIBridge();
		bool GetISCSIHBAConfiguration(ref string hbaConfiguration);
		bool SetISCSIHBAConfiguration(string MACAddress, string IPAddress, string subnetMask);
		bool RemoveISCSIHBAConfiguration(string MACAddress);
		String GetFCHBAInformation();
		bool SetFSConfigurationFile(string fsConfig);
		/// <summary>
		/// Remoting copies both lists to the server, and ref sends their resulting contents back.
		/// </summary>
		bool EnumerateiSCSIMediaDrives(ref ArrayList exposedDrives, ref ArrayList unexposedDrives);
		bool ConfigureiSCSIMediaDrives(out int addedDrives, out int removedDrives);
		bool ValidateBridgeConfiguration();
		bool WritePersistentTargetName(string targetName);
		bool GetToeBandwidth(out int bandwidth);
	}

	/// <summary>The database role (DbServer), published at "IDbServer".</summary>
	public interface IDbServer
	{
		bool IsDbServer();
		bool GetDbConfiguration(ref bool isInstalled, ref string version);
		bool BackupMediaDatabase(string backupFilePath);
		bool RestoreMediaDatabaseBackup(string backupFilePath);
		bool ValidateDatabaseConfiguration();
		bool GetDatabaseUsage(out bool inUse);
		bool ClearMediaDatabase();
	}

	/// <summary>
	/// Not one of the five URIs that Start publishes.
	/// </summary>
	public interface IServerRoleState
	{
		bool Enable();
		bool IsEnabled(ref bool isEnabled);
		bool Disable();
	}

	/// <summary>The failover monitor (FailoverMonitor), published at "IFailoverMonitor".</summary>
	public interface IFailoverMonitor
	{
		bool SetStartupMode(String mode);
		bool SetSwitchAddress(String switchAddress);
		bool SetRedundantName(String redundantName);
	}

	/// <summary>
	/// Not one of the five URIs that Start publishes.
	/// </summary>
	public interface IDeviceState
	{
		bool TakeOffline();
		bool IsOnline();
		bool BringOnline();
	}

	/// <summary>
	/// Label, version and installed flag of software components, for GetSoftwareConfiguration.
	/// </summary>
	public static class ConfigHelper
	{
		public static void GetOperatingSystemInformation(ref string label, ref string version, ref string installed)
		{
			label = SoftwareDescription.OS;
			// The runtime's OS version string, for example "Microsoft Windows NT 6.1.7601 Service
			// Pack 1"; installed is always "true" here.
			version = Environment.OSVersion.VersionString;
			installed = "true";
		}

		public static void GetSNMPSoftwareInformation(ref string label, ref string version, ref string installed)
		{
			label = SoftwareDescription.SNMP;
			// The version is always empty; installed depends only on whether the SNMP service key
			// exists.
			version = String.Empty;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SNMP"))
			{
				installed = key != null ? "true" : "false";
			}
		}

		public static void GetFileSystemClientSoftwareInformation(ref string label, ref string version, ref string installed)
		{
			label = SoftwareDescription.FSCLIENT;
			version = SNFSHelper.GetSNFSInstallVersion();
			// Installed is "true" when the install folder lookup returns a non-empty string; the
			// version is "" when the registry key is missing.
			installed = SNFSHelper.GetSNFSInstallDirectory() != String.Empty ? "true" : "false";
		}

		/// <summary>A SoftwareComponent element with the attributes Label, Version and Installed.</summary>
		public static XmlElement CreateSoftwareComponentNode(XmlDocument doc, ref string label, ref string version, ref string installed)
		{
			// CreateElement does not insert the node into the document; the caller has to append
			// it. The ref arguments are read and not changed.
			XmlElement node = doc.CreateElement("SoftwareComponent");
			node.SetAttribute("Label", label);
			node.SetAttribute("Version", version);
			node.SetAttribute("Installed", installed);
			return node;
		}
	}

	/// <summary>
	/// Where the storage file system (SNFS) is installed, and its version.
	/// </summary>
	public class SNFSHelper
	{
		public static string GetSNFSInstallDirectory()
		{
			return SnfsCommon.GetSnfsInstallDir();
		}

		/// <summary>The value Version of SnfsCommon.SnfsRegKey, or "".</summary>
		public static string GetSNFSInstallVersion()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SnfsCommon.SnfsRegKey))
			{
				// Returns "" when the key or its Version value is absent.
				return key == null ? String.Empty : Convert.ToString(key.GetValue("Version", String.Empty));
			}
		}

		/// <summary>The file system's configuration file, config\default.cfg in the install folder.</summary>
		public string GetFileSystemConfigFilePath()
		{
			// For example, "C:\SNFS" gives "C:\SNFS\config\default.cfg"; an empty install folder
			// gives the relative path "config\default.cfg".
			return Path.Combine(Path.Combine(GetSNFSInstallDirectory(), "config"), "default.cfg");
		}
	}
}
