/*
 * Shared enums and helpers for SAN configuration. The enums classify devices, roles and SAN
 * levels. Utils holds file paths, ports, registry key paths and iSCSI target names, plus static
 * helpers that run external processes, read or change Windows services through ServiceController
 * and WMI, and ping an address through WMI PingStatus. Static fields initialize in textual order,
 * so defaultFile is built from defaultFileDir and sanConfigFile from whatever sanConfigFileDir
 * returns at type initialization.
 */
using System;
using System.IO;
using IxmeZo.Utility.SANConfig.CommonLib;


namespace IxmeZo.Utility.SANConfig.CommonLib
{
	/// <summary>
	/// Values count up from 0 in declared order, so MX is 3 and StratusServer is 9; reordering
	/// entries changes stored numbers.
	/// </summary>
	public enum DeviceTypeEnum
	{
		 K2Server = 0,
		 EthernetSwitch,
		 GenericiSCSIClient,
		 MX,
		 RAID,
		 FCSwitch,
		 K2Appliance,
		 Summit,
		 MacClient,
         StratusServer
	}

	/// <summary>
	/// Implicit numbering runs from FsServer 0 to AdvancedEncoder 7.
	/// </summary>
	public enum RoleTypeEnum
	{
		 FsServer = 0,
		 DbServer,
		 iSCSIBridge,
		 FTPServer,
		 NASServer,
		 HttpServer,
		 CoreServicesServer,
         AdvancedEncoder
	}

	/// <summary>
	/// Numbering runs from Level1 0 through LoResSAN 9, so Custom is 3.
	/// </summary>
	public enum SANTypeEnum
	{
		 Level1 = 0,
		 Level2,
		 Level3,
		 Custom,
		 Nearline,
		 Level4FaultTolerant,
		 Level4IsolatedMetadata,
		 EdiusWorkgroup,
         WorkgroupStorage,
         LoResSAN
	}

	public class Utils
	{
		public const string sanConfigFileName = "K2Config.xml";
		public static string defaultFileDir = "C:\\Documents and Settings\\All Users\\Application Data\\IxmeZo";
		public static string defaultFile = defaultFileDir + "\\" + sanConfigFileName;
		/// <summary>
		/// Checks the disk on every read and falls back to the common application data folder plus
		/// "\IxmeZo" when defaultFileDir does not exist.
		/// </summary>
		public static string sanConfigFileDir
		{
			get
			{
				if(!(System.IO.Directory.Exists( defaultFileDir )))
				{
					return Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ) + "\\IxmeZo";
				}
				return defaultFileDir;
			}
		}

		/// <summary>
		/// Evaluated once during type initialization; a directory created or removed later does not
		/// change this path.
		/// </summary>
		public static string sanConfigFile = sanConfigFileDir + "\\" + sanConfigFileName;
		public const int defaultHTTPPort = 49168;
		public const int defaultTCPPort = 49169;
		public const int defaultTimeout = 10000;
		private const int maxTimeout = 180;
		public const string sanConfigLogMsgName = "IxmeZo K2 Config";
		public const string ixmeZoRegKeyName = "IxmeZo";
		public const string ixmeZoRegKey = "Software\\IxmeZo";
		public const string sanConfigRegKey = "Software\\IxmeZo\\SANConfig";
		public const string ixmeZoKey = "Software\\IxmeZo Group";
		public const string ixmeZoManKey = "Software\\IxmeZo Group\\MAN";
		public const string modeKey = "Software\\IxmeZo Group\\FMF";
		public const string primaryTargetName = "iqn.2004-11.com.ixmezogroup:agvtarget";
		public const string backupTargetName = "iqn.2004-11.com.ixmezogroup:bgvtarget";


		/// <summary>
		/// Reads all output before waiting for exit, so a child that writes more than the pipe
		/// buffer cannot stall the wait, and returns a reader over that output.
		/// </summary>
		public static System.IO.StreamReader Execute(string cmdLine, string arguments)
		{
			string output;
			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			try
			{		
				proc.StartInfo.FileName = cmdLine;
				proc.StartInfo.Arguments = arguments;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.StartInfo.RedirectStandardOutput = true;
				proc.Start();
				output = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
			}
			catch (Exception)
			{
				// Any failure, including one while reading output or waiting, is replaced by this
				// generic exception, and the original exception is not kept.
				throw new Exception("Failed to execute the command " + cmdLine + " " + arguments + ".");
			}
			finally
			{
				proc.Close();
			}

			// The captured text is re-encoded as UTF-8 bytes in memory, so the returned reader
			// decodes it as UTF-8; the caller owns and should dispose the reader.
			return new System.IO.StreamReader(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(output)));
		}

		/// <summary>
		/// The process is started and not awaited; its handle is released. The method returns true
		/// or throws; it never returns false.
		/// </summary>
		public static bool ExecuteNoWait(string cmdLine, string arguments)
		{
			bool success = true;
			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			try
			{		
				proc.StartInfo.FileName = cmdLine;
				proc.StartInfo.Arguments = arguments;
				proc.Start();
			}
			catch (Exception)
			{
				success = false;
				throw new Exception("Failed to execute the command " + cmdLine + " " + arguments + ".");
			}
			finally
			{
				proc.Close();
			}

			return success;
		}
		/// <summary>
		/// Same process setup as Execute, but returns the captured output string directly; empty
		/// output yields an empty string.
		/// </summary>
		public static string ExecuteGetResult(string cmdLine, string arguments)
		{
			string result = String.Empty;
			System.Diagnostics.Process proc = new System.Diagnostics.Process();

			try
			{
				proc.StartInfo.FileName = cmdLine;
				proc.StartInfo.Arguments = arguments;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.StartInfo.RedirectStandardOutput = true;
				proc.Start();
				result = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
			}
			catch (Exception)
			{
				throw new Exception("Failed to execute the command " + cmdLine + " " + arguments + ".");
			}
			finally
			{
				proc.Close();
			}

			return result;
		}

		/// <summary>
		/// Backslashes are doubled before quotes are escaped, so the backslash added in front of a
		/// quote is not doubled again: a'b\c becomes a\'b\\c.
		/// </summary>
		private static string EscapeWmiString(string value)
		{
			if (value == null)
			{
				return null;
			}
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Returns false on a nonzero WMI result or any exception, true otherwise; a requested Stop
		/// or Start is not waited for.
		/// </summary>
		public static bool ChangeServiceStartMode(string serviceName, string startMode, bool startOnCompletion)
		{
			bool retVal = true;
			try 
			{ 
				System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(serviceName);
				if( startMode == "Disabled" 
					&& !sc.Status.Equals( System.ServiceProcess.ServiceControllerStatus.Stopped ) )
				{
					// For "Disabled", a running service is asked to stop before its start mode is
					// changed.
					sc.Stop();
				}

				string path = "Win32_Service.Name='" + EscapeWmiString(serviceName) + "'";
				System.Management.ManagementPath p = new System.Management.ManagementPath(path);  
				System.Management.ManagementObject ManagementObj = new System.Management.ManagementObject(p);
				// WMI returns the ChangeStartMode result code as the return value: a nonzero code
				// (for example access denied), like a thrown exception, makes this method return false.
				if (Convert.ToUInt32(ManagementObj.InvokeMethod("ChangeStartMode",new object[] {startMode})) != 0)
				{
					return false;
				}

				// Only the "Automatic" mode can start the service, and only when startOnCompletion
				// is set and the service reports Stopped.
				if( startMode == "Automatic" )
				{
					if( startOnCompletion && sc.Status.Equals( System.ServiceProcess.ServiceControllerStatus.Stopped ) )
					{
						//then start service
						sc.Start();
					}
				}
                                     
			}
			catch (Exception)
			{
				retVal = false;
			}

			return retVal;
		}

        /// <summary>
        /// Always returns true when it completes; a missing service or WMI error propagates as an
        /// exception, leaving isEnabled false.
        /// </summary>
        public static bool CheckServiceStartMode(ref bool isEnabled, string serviceName)
		{
            isEnabled = false;

            string path = "Win32_Service.Name='" + EscapeWmiString(serviceName) + "'";
            System.Management.ManagementPath p = new System.Management.ManagementPath(path);
            System.Management.ManagementObject ManagementObj = new System.Management.ManagementObject(p);
            string startMode = ManagementObj["StartMode"].ToString(); 
            // WMI reports "Auto", "Manual" or "Disabled"; both Auto and Manual count as enabled.
            isEnabled = (startMode == "Auto" || startMode == "Manual");

            return true;
		}

		/// <summary>
		/// Matching is an exact, case-sensitive comparison with ServiceName; a failure while
		/// listing services yields false.
		/// </summary>
		public static bool DoesServiceExist(string serviceName)
		{
			bool isFound = false;
			try 
			{ 
				//Lookup service to see if it exists
				System.ServiceProcess.ServiceController[] services =
					System.ServiceProcess.ServiceController.GetServices();
				foreach (System.ServiceProcess.ServiceController s in services)
				{
					if( s.ServiceName == serviceName)
					{
						isFound = true;
						break;
					}
				}                      
                
			}
			catch (Exception)
			{
			}
			return isFound;
		}

		/// <summary>
		/// Each PingStatus instance overwrites retVal, so the result reflects only the last
		/// instance returned; no instances or any exception yields false.
		/// </summary>
		public static bool Ping(string address)
		{
			bool retVal = false;
			try 
			{
				string objPath = String.Format("Address='{0}'", EscapeWmiString(address));
				ROOT.CIMV2.win32.PingStatus[] pings = ROOT.CIMV2.win32.PingStatus.GetInstances(objPath);
				
				foreach(ROOT.CIMV2.win32.PingStatus ping in pings)
				{
					// Success needs resolution status 0, a non-empty protocol address and a
					// reported Address equal to the input string exactly.
					if( ping.PrimaryAddressResolutionStatus == 0 
						&& ping.ProtocolAddress != String.Empty
						&& ping.Address == address )
					{
						retVal = true;
					}
					else
					{
						retVal = false;
					}
				}

			}
			catch (Exception )
			{
			}
			return retVal;
		}
	}
}
