/*
 * Runs the iSCSI bridge role's remote operations on this machine. It reads HBA port data from the
 * registry and builds an XML report of it, and it stores or removes each port's saved address in
 * the gibr driver's Parameters key. It finds an FC HBA caption through WMI and writes the file
 * system config file. It drives the external cvlabel and ConfigiScsiDrives tools to list,
 * configure or remove media drives. Each tool run first rewrites the labels file through
 * RunCvLabel. The config path is chosen by whether this machine is a file system server. TOE
 * bandwidth is computed from how many licenses the license server will hand out.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Management;
using System.ServiceProcess;
using System.Diagnostics;
using System.Xml;
using System.Data.Odbc;
using Microsoft.Win32;
using IxmeZo.Utility.SnfsCommonUtil;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.CommonLib;
using System.Security.Principal;
using Interop.LicenseServer;

namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
    /// <summary>
    /// Holds no per-call state besides the helper and the logger, so every operation reads the
    /// registry, files and WMI afresh when it is called.
    /// </summary>
    public class Bridge : MarshalByRefObject, IBridge, IPurge
    {
        /// <summary>
        /// GetISCSIHBAConfiguration deletes this tree before each query. The port subkeys it then
        /// reads are only those present after its GetHBAInfo run, not leftovers from an earlier
        /// call.
        /// </summary>
        private const string HBA_PORT_INFO_LOCATION = @"Software\IxmeZo\SANConfig\iSCSIPorts" ;
        /// <summary>
        /// Each subkey here, named like a port subkey, holds that port's saved IpAddress and
        /// SubnetMask. The key itself holds the TargetName value.
        /// </summary>
        private const string GIBR_DRIVER_LOCATION = @"System\CurrentControlSet\Services\gibr\Parameters" ;
        /// <summary>
        /// Used when this machine is not a file system server: SetFSConfigurationFile writes it,
        /// and the media drive methods pass it to ConfigiScsiDrives.
        /// </summary>
        private const string FSS_CONFIG_LOCATION = @"C:\default.cfg";
        /// <summary>
        /// RunCvLabel rewrites this file on each call, and it is the second argument of every
        /// ConfigiScsiDrives run.
        /// </summary>
        private const string LABELFILE_LOCATION = @"C:\labels.txt";
        private const string LICENSE_STRING = "K2-ISCSI-SVR";
        /// <summary>
        /// Bandwidth granted per checked-out license, and also the figure returned when there is no
        /// TOE card or no license was checked out.
        /// </summary>
        private const int DEFAULT_TOE_BANDWIDTH = 100;        
        
        /// <summary>
        /// Used only on a file system server, to find the config file path that takes the place of
        /// FSS_CONFIG_LOCATION.
        /// </summary>
        private SNFSHelper m_snfsHelper = new SNFSHelper();
        private ServerUtil.EventLogger m_log;
        
        public Bridge()
        {
            // Each instance gets its own logger; every method in this class reports failures
            // through it rather than throwing.
            m_log = new ServerUtil.EventLogger();
            m_log.CreateLog(Utils.sanConfigLogMsgName);
        }

        // Many of the methods in this class are remote call methods and should
        // return only after completing all the work they do.  We don't want 
        // to reclaim them.
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Looks only at value data, not value names: it is true as soon as any value under the
        /// roles key equals the iSCSIBridge enum name. A missing key or no match gives false.
        /// </summary>
        public bool IsISCSIBridge()
        {
            bool response = false;

            RegistryKey rk = Registry.LocalMachine.OpenSubKey(SANServer.rolesRegKey);
            if (rk != null)
            {
                string[] values = rk.GetValueNames();
                foreach (string value in values)
                {
                    // The comparison is exact and case-sensitive against the enum member's name.
                    if (rk.GetValue(value).ToString() == RoleTypeEnum.iSCSIBridge.ToString())
                    {
                        response = true;
                        break;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Builds one iSCSIHBA element per port subkey found after GetHBAInfo runs. Saved gibr
        /// values take the place of the port's own values when a gibr subkey has the same name. The
        /// result is the root element's XML.
        /// </summary>
        public bool GetISCSIHBAConfiguration(ref string hbaConfiguration)
        {
            // Cleared first so that every failure path leaves the caller an empty string.
            hbaConfiguration = String.Empty;
            XmlElement xelem = null;

            XmlDocument document = new XmlDocument();
            // Create the root element
            XmlElement root = document.CreateElement("iSCSIBridgeConfiguration");
            document.AppendChild(root);

            try
            {
                // make sure the HBAPorts registry key is deleted
                if(  (Registry.LocalMachine.OpenSubKey(HBA_PORT_INFO_LOCATION) ) != null) 
                {
                    Registry.LocalMachine.DeleteSubKeyTree(HBA_PORT_INFO_LOCATION);
                }

                //WQL query statement
		        ManagementObjectSearcher searcher =
			        new ManagementObjectSearcher(
			        "select * from Win32_SCSIController");
				string manufacturer = "";
                string caption = "";
                string fullDescription = "";
                int devCount = 0;
                // fullDescription ends as the caption of the last QLogic iSCSI controller in WMI
                // order. That single caption becomes the Label of every port node, and it stays
                // empty when no such controller is found.
                foreach(ManagementObject mo in searcher.Get()) 
				{
                    manufacturer = Convert.ToString(mo["Manufacturer"]);
                    caption = Convert.ToString(mo["Caption"]);

                    if(manufacturer.Trim().IndexOf("QLogic") != -1 && caption.Trim().IndexOf("iSCSI") != -1)
                    {
                        fullDescription = caption;
                        devCount++;
                    }
				}

                // The tool's output is only scanned for the word "Error"; the port data itself is
                // read back from the registry key that was cleared above.
                StreamReader sr = Utils.Execute("GetHBAInfo", "");
                if (sr != null)
                {
                    string stdout = sr.ReadToEnd();
                    // This is a case-sensitive substring test, so output holding "error" in lower
                    // case still counts as success.
                    if (stdout.IndexOf("Error") == -1)
                    {
                        // get a handle to the HBAPorts registry key
                        RegistryKey hbaKey = Registry.LocalMachine.CreateSubKey(HBA_PORT_INFO_LOCATION);

                        string gibrMacAddr = "";
                        string gibrIpAddr = "";
                        string gibrSubnetMask = "";

                        // get a handle to the gibr driver params key.this key contains persistent absai trgt info
                        RegistryKey gibrKey = Registry.LocalMachine.OpenSubKey(GIBR_DRIVER_LOCATION);                        

                        string portNum = "";
                        string ipAddr = "";
                        string subnetMask = "";

                        bool skip = false;

                        // Each port subkey yields at most one iSCSIHBA element. Its name becomes
                        // the MACAddress attribute and is the key matched against the gibr
                        // subkeys. If the gibr Parameters key does not exist, gibrKey is null, and
                        // the general catch turns the resulting exception into false.
                        foreach (string keyName in hbaKey.GetSubKeyNames())
                        {
                            // Reset for every port. It becomes true when a saved gibr entry was
                            // used, so the port's own values are not added as a second node.
                            skip = false;

                            // Retrieve the HBA port info
                            RegistryKey hbaPortKey = hbaKey.OpenSubKey(keyName);
                            try
                            {
                                portNum = keyName; // PortXX
                                // The address and the mask are reset for each port.
                                ipAddr = "";
                                subnetMask = "";
                                foreach (string hbaKeyValue in hbaPortKey.GetValueNames())
                                {
                                    if (hbaKeyValue == "IpAddress")
                                    {
                                        ipAddr = hbaPortKey.GetValue(hbaKeyValue).ToString();
                                    }
                                    if (hbaKeyValue == "SubnetMask")
                                    {
                                        subnetMask = hbaPortKey.GetValue(hbaKeyValue).ToString();
                                    }
                                }
                            }
                            finally
                            {
                                if ( hbaPortKey != null )
                                    hbaPortKey.Dispose();
                            }
				            // This default applies only to the port's own values; a matched gibr
				            // entry gets its own defaults below.
				            if (subnetMask == "")
				            {
					            subnetMask = "255.255.255.0";
				            }

                            // Now retrieve the persistent info if currently bound to HBA. This info is stored with
                            // the relative registry key as the registry key gets removed by the gibr driver
                            // when this HBA port is not in use.
                            foreach (string gKeyName in gibrKey.GetSubKeyNames())
                            {
                                // Retrieve the GIBR driver persistent info
                                RegistryKey gKey = gibrKey.OpenSubKey(gKeyName);
                                try
                                {
                                    // gibrMacAddr is used only when it equals portNum, so the
                                    // node's MACAddress is the port subkey name whichever source
                                    // is used.
                                    gibrMacAddr = gKeyName;

                                    if (portNum == gKeyName)
                                    {
                                        if (gKey.GetValue("IpAddress") != null)
                                        {
                                            gibrIpAddr = gKey.GetValue("IpAddress").ToString();
                                        }
                                        else
                                        {
                                            // A saved entry without IpAddress still produces a
                                            // node, reported with address 0.0.0.0.
                                            gibrIpAddr = "0.0.0.0";
                                        }

                                        if (gKey.GetValue("SubnetMask") != null)
                                        {
                                            gibrSubnetMask = gKey.GetValue("SubnetMask").ToString();
                                        }
                                        else
                                        {
                                            gibrSubnetMask = "255.255.255.0";
                                        }

                                        xelem = CreateHBANode(document, ref fullDescription, ref gibrMacAddr, ref gibrIpAddr, ref gibrSubnetMask);
                                        if (xelem != null)
                                        {
                                            root.AppendChild(xelem);
                                        }

                                        skip = true;
                                        // Only the first gibr subkey whose name equals the port
                                        // name is used. For example, with ports Port0 and Port1
                                        // and a gibr subkey only for Port0, Port0's node carries
                                        // the saved values. Port1's node carries its own
                                        // IpAddress, or an empty address and the default mask.
                                        break;
                                    }
                                }
                                finally
                                {
                                    if (gKey != null)
                                        gKey.Dispose();
                                }
                            } //foreach
                            if (!skip)
                            {
                                xelem = CreateHBANode(document, ref fullDescription, ref portNum, ref ipAddr, ref subnetMask);
                                if (xelem != null)
                                {
                                    root.AppendChild(xelem);
                                }
                            }
                        } //foreach
                        hbaKey.Close();
                        gibrKey.Close();
                    } //if (stdout.IndexOf("Error") == -1)
                    else
                    {
                        m_log.Write("GetiSCSIPortInfo.exe generated an error");
                    }
                }
                else
                {
                    m_log.Write("Error executing GetiSCSIPortInfo.exe");
                }
            }
            catch (ManagementException e)
            {
                // WMI errors are logged at Error severity; both catches return false with
                // hbaConfiguration still empty.
                String message = String.Format("Error enumerating iSCSI HBAs : {0}", e.Message);
                m_log.Write(message, ServerUtil.EventLogger.EventSeverity.Error);
                return false;                
            }
            catch (Exception e)
            {
                m_log.Write(e.Message);
                return false;
            }

            XmlElement node = document.DocumentElement;            
            // The root's OuterXml is the whole report; with no port nodes it is just an empty
            // iSCSIBridgeConfiguration element.
            hbaConfiguration = node.OuterXml;
            return true;
        }

        /// <summary>
        /// Writes into the gibr subkey that GetISCSIHBAConfiguration matches by name. MACAddress
        /// must therefore equal the MACAddress reported for the port in that XML for the saved
        /// values to show up. Any empty argument returns false without writing.
        /// </summary>
        public bool SetISCSIHBAConfiguration(string MACAddress, string IPAddress, string subnetMask)
        {
            if (MACAddress != String.Empty &&
                IPAddress != String.Empty && 
                subnetMask != String.Empty)
            {
                // CreateSubKey opens the subkey if it exists, so earlier saved values for the port
                // are overwritten.
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey(GIBR_DRIVER_LOCATION + @"\" + MACAddress);
                if (regKey != null)
                {
                    regKey.SetValue("IpAddress", IPAddress);
                    regKey.SetValue("SubnetMask", subnetMask);
                    regKey.Close();
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passing false means a missing subkey is not an error, and an empty name skips the delete
        /// while still returning true. After removal, GetISCSIHBAConfiguration falls back to the
        /// port's own values.
        /// </summary>
        public bool RemoveISCSIHBAConfiguration(string MACAddress)
        {
            if (MACAddress != String.Empty)
            {
                Registry.LocalMachine.DeleteSubKey(GIBR_DRIVER_LOCATION + @"\" + MACAddress, false);
            }
            return true;
        }

        /// <summary>
        /// Returns the caption of the first controller from QLogic whose caption contains "Fibre",
        /// or of any controller whose manufacturer contains "LSI". For example, for controllers X,
        /// a QLogic Fibre Y and Z, the result is Y's caption.
        /// </summary>
        public String GetFCHBAInformation()
        {
			string manufacturer = "";
			string caption = "";
            String result;
			try 
			{
				//WQL query statement
				ManagementObjectSearcher searcher =
					new ManagementObjectSearcher(
						"select * from Win32_SCSIController");

				//get all ManagementObjects which contain information about what we need 
				//i.e. Manufacturer and Caption 
				foreach( ManagementObject mo in searcher.Get()) 
				{
					manufacturer = Convert.ToString(mo["Manufacturer"]);
					caption = Convert.ToString(mo["Caption"]);

					//if the device's "Caption" property implies that it contains Fibre Channel
					//then stop enumerating the ManagementObjects because we don't need to keep looking.
					if((manufacturer.Trim().IndexOf("QLogic") != -1 && caption.Trim().IndexOf("Fibre") != -1 ) ||
						manufacturer.Trim().IndexOf("LSI") != -1)
						break;
				}

				// When nothing matches, caption still holds the last controller's caption; with no
				// controllers at all it is empty.
				result = caption;
			} 
			catch (ManagementException e) 
			{
                String message = String.Format("Error enumerating FC HBAs : {0}", e.Message);
                m_log.Write(message, ServerUtil.EventLogger.EventSeverity.Error);
                result =  "";
			} 
			catch (Exception e) 
			{
                m_log.Write(e.Message);
                result = "";
			}
			return result;
        }

        /// <summary>
        /// Replaces the whole file with fsConfig in Encoding.Default, the system ANSI code page.
        /// The buffer size is the text length, so an empty string gives a zero buffer, which
        /// StreamWriter rejects, and the method returns false.
        /// </summary>
        public bool SetFSConfigurationFile(string fsConfig)
        {
            StreamWriter sw = null;            

            String fileName = FSS_CONFIG_LOCATION;
            try
            {
                sw = new StreamWriter(fileName, false, System.Text.Encoding.Default, fsConfig.Length);
                sw.Write(fsConfig);
                sw.Close();
            }
            catch (Exception e)
            {
                m_log.Write(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the caller's lists from the tool's TargetOutput.txt: lines under the
        /// existing-targets header go to exposedDrives and lines under the unexposed header go to
        /// unexposedDrives. The lists are appended to, not cleared.
        /// </summary>
        public bool EnumerateiSCSIMediaDrives(ref ArrayList exposedDrives, ref ArrayList unexposedDrives)
        {
            bool rc = true;
            String snfsInstallDir = SNFSHelper.GetSNFSInstallDirectory();
            String args = "";
            String configFilePath = "";

            FileSystemServer fileSystemServer = new FileSystemServer();
            // A file system server uses its configured file path and needs the SNFS install
            // directory; any other machine uses C:\default.cfg.
            if ( fileSystemServer.IsFileSystemServer() )
            {
                if( snfsInstallDir == String.Empty )
                {
                    m_log.Write("EnumerateiSCSIMediaDrives() : Could not locate SNFS install directory");
                    return false;
                }

                configFilePath = m_snfsHelper.GetFileSystemConfigFilePath();

                // The arguments become the config path, the labels file path and -enum, separated
                // by spaces.
                args = String.Format("{0} {1} -enum", configFilePath, LABELFILE_LOCATION);
            }
            else
            {
                configFilePath = String.Format(@"{0}", FSS_CONFIG_LOCATION);
                args = String.Format(@"{0} {1} -enum", configFilePath, LABELFILE_LOCATION);
            }

            if ( File.Exists(configFilePath) == false )
            {
                m_log.Write("EnumerateiSCSIMediaDrives() : Could not locate default.cfg");
                return false;
            }

            // The labels file must be fresh before ConfigiScsiDrives reads it; failure to rewrite
            // it stops the enumeration.
            if (RunCvLabel() == false)
            {
                m_log.Write("EnumerateiSCSIMediaDrives() : Could not run cvlabel");
                return false;
            }

            StreamReader rdr = null;
            try
            {
                string result;
                // Failure is detected only by the exact text "ERROR:" in the tool's returned
                // output.
                result = Utils.ExecuteGetResult("ConfigiScsiDrives", args);
                if (result.IndexOf("ERROR:") == -1)
                {
                    // The relative name is resolved against the process's current directory.
                    if (File.Exists("TargetOutput.txt"))
                    {
                        rdr = File.OpenText("TargetOutput.txt");
                        string line;

                        while ((line = rdr.ReadLine()) != null)
                        {
                            // Headers are matched case-insensitively anywhere in the line. For the
                            // lines header-E, A, B, header-U, C, blank: A and B go to
                            // exposedDrives, C goes to unexposedDrives, and the blank line ends
                            // the unexposed list.
                            if (line.Trim().ToLower().IndexOf("[MediaDriveExistingTargets]".Trim().ToLower()) != -1)
                            {
                                line = rdr.ReadLine();
                                if (line != null && (line != String.Empty && line.Trim().ToLower().IndexOf("[MediaDriveUnexposedTargets]".Trim().ToLower()) == -1))
                                    exposedDrives.Add(line);
                                
                                // The header test runs before the read. After A is added, the loop
                                // reads B and adds it, then reads header-U, skips adding it and
                                // breaks, leaving line on header-U for the block below.
                                while (line != null && line.Trim().ToLower().IndexOf("[MediaDriveUnexposedTargets]".Trim().ToLower()) == -1 && (line = rdr.ReadLine()) != null)
                                {
                                    if (line != String.Empty &&
                                        line.Trim().ToLower().IndexOf("[MediaDriveUnexposedTargets]".Trim().ToLower()) == -1)
                                    {
                                        exposedDrives.Add(line);
                                    }

                                    if (line.Trim().ToLower().IndexOf("[MediaDriveUnexposedTargets]".Trim().ToLower()) != -1)
                                        break;
                                }
                            }

                            // If the exposed loop hit end of file, line is null here: there is no
                            // unexposed section.
                            if (line != null && line.Trim().ToLower().IndexOf("[MediaDriveUnexposedTargets]".Trim().ToLower()) != -1)
                            {
                                // After the unexposed list ends, the outer loop keeps reading, so
                                // a later header section in the file adds more entries.
                                line = rdr.ReadLine();
                                if (line != null && (line != String.Empty))
                                    unexposedDrives.Add(line);

                                while ((line = rdr.ReadLine()) != null && (line != String.Empty))
                                {
                                    unexposedDrives.Add(line);
                                }
                            }
                        }
                        rdr.Close();
                    }
                    else
                    {
                        m_log.Write("TargetOutput.txt not created");
                        rc = false;
                    }
                }
                else
                {
                    m_log.Write("Error reported by ConfigiSCSIDrives.exe");
                    rc = false;
                }
            }
            catch (Exception ex)
            {
                m_log.Write("EnumerateiSCSIMediaDrives() " + ex.Message);
                rc = false;
            }
            finally
            {
                // Closes the reader on the exception path too; the Close inside try has already
                // run on the normal path.
                if (rdr != null)
                    rdr.Close();
            }

            return rc;
        }

        /// <summary>
        /// Uses the same config path choice and label refresh as the enumeration, without -enum.
        /// The counts are read from the AddedEntries and RemovedEntries values under the SANConfig
        /// key after the tool has run.
        /// </summary>
        public bool ConfigureiSCSIMediaDrives(out int addedDrives, out int removedDrives)
        {
            bool rc = true;
            addedDrives = 0;
            removedDrives = 0;

            String snfsInstallDir = SNFSHelper.GetSNFSInstallDirectory();
            String args = "";
            String configFilePath = "";

            FileSystemServer fileSystemServer = new FileSystemServer();
            if (fileSystemServer.IsFileSystemServer())
            {
                if (snfsInstallDir == String.Empty)
                {
                    m_log.Write("ConfigureiSCSIMediaDrives() : Could not locate SNFS install directory");
                    return false;
                }

                configFilePath = m_snfsHelper.GetFileSystemConfigFilePath();
                args = String.Format("{0} {1}", m_snfsHelper.GetFileSystemConfigFilePath(), LABELFILE_LOCATION);
            }
            else
            {
                configFilePath = FSS_CONFIG_LOCATION;
                args = String.Format("{0} {1}", FSS_CONFIG_LOCATION, LABELFILE_LOCATION);
            }

            if (File.Exists(configFilePath) == false)
            {
                m_log.Write("Could not locate file system config file");
                return false;
            }

            if (RunCvLabel() == false)
            {
                m_log.Write("Could not run cvlabel");
                return false;
            }

            try
            {
                string result;
                result = Utils.ExecuteGetResult("ConfigiScsiDrives", args);
                if (result.IndexOf("ERROR:") == -1)
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(Utils.sanConfigRegKey))
                    {
                        // A missing key or value, or non-numeric text, throws and is caught as
                        // false. addedDrives may already hold its count when reading removedDrives
                        // fails.
                        addedDrives = int.Parse(regKey.GetValue("AddedEntries").ToString());
                        removedDrives = int.Parse(regKey.GetValue("RemovedEntries").ToString());
                    }
                }
                else
                {
                    m_log.Write("TargetOutput.txt not created");
                    rc = false;
                }
            }
            catch (Exception ex)
            {
                m_log.Write("ConfigureiSCSIMediaDrives() " + ex.Message);
                rc = false;
            }

            return rc;
        }

        /// <summary>
        /// Always true; no check is made.
        /// </summary>
        public bool ValidateBridgeConfiguration()
        {
            return true;
        }

        #region Helper Methods

        /// <summary>
        /// An empty MAC gives null so the callers skip the port. The ref arguments are only read,
        /// never changed.
        /// </summary>
        private XmlElement CreateHBANode(XmlDocument xdoc, ref string devCaption, ref string macAddr, ref string ipAddr, ref string subnetMask)
        {
            if (macAddr.Equals(String.Empty))
            {
                return null;
            }

            XmlElement xelem = xdoc.CreateElement("iSCSIHBA");

            XmlAttribute label = xdoc.CreateAttribute("Label");
            label.Value = devCaption;

            XmlAttribute mac = xdoc.CreateAttribute("MACAddress");
            mac.Value = macAddr;

            XmlAttribute ip = xdoc.CreateAttribute("IPAddress");
            ip.Value = ipAddr;

            XmlAttribute netmask = xdoc.CreateAttribute("SubnetMask");
            netmask.Value = subnetMask;

            xelem.Attributes.SetNamedItem(label);
            xelem.Attributes.SetNamedItem(mac);
            xelem.Attributes.SetNamedItem(ip);
            xelem.Attributes.SetNamedItem(netmask);

            return xelem;
        }
        #endregion

        /// <summary>
        /// TargetName is stored on the Parameters key itself, beside the per-port subkeys. False
        /// comes back only when CreateSubKey returns null.
        /// </summary>
        public bool WritePersistentTargetName(string targetName)
        {
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(GIBR_DRIVER_LOCATION);
            if (regKey != null)
            {
                regKey.SetValue("TargetName", targetName);
                m_log.Write("Wrote " + targetName + " as a persistent target");
            }
            else
            {
                return false;
            }
            return true;
        }

        public bool Purge()
        {
            // Clean out the Configuration SubKey
            try
            {
                // DeleteSubKeyTree throws ArgumentException when the key is missing; that case is
                // ignored so purging a machine with no SANConfig key still continues.
                Registry.LocalMachine.DeleteSubKeyTree(Utils.sanConfigRegKey);
            }
            catch (ArgumentException) {}
            catch (Exception e)
            {
                m_log.Write("Failed to delete the \"SANConfig\" registry key. " + e.Message);
                return false;
            }

            // The labels file is refreshed before the removeall run, as with every
            // ConfigiScsiDrives call.
            if (RunCvLabel() == false)
            {
                m_log.Write("Could not run cvlabel");
                return false;
            }

            String args;
            try
            {
                args = String.Format("{0} {1} -removeall", new FileSystemServer().IsFileSystemServer() ? m_snfsHelper.GetFileSystemConfigFilePath() : FSS_CONFIG_LOCATION, LABELFILE_LOCATION);
                // The returned reader is not inspected, so only a thrown exception counts as
                // failure.
                Utils.Execute("ConfigiScsiDrives", args);
            }
            catch (Exception)
            {
                m_log.Write("Bridge.Purge: Error reported by ConfigiSCSIDrives.exe");
                return false;
            }

            return true;
        }

        /// <summary>
        /// bandwidth is set before any check, so every false return still leaves it at the default
        /// of 100.
        /// </summary>
        public bool GetToeBandwidth(out int bandwidth)
        {
            bandwidth = DEFAULT_TOE_BANDWIDTH;

            // Only check hardware for a TOE card if any exists
            if (!Has10gTOE())
            {
                return true;
            }

            ILicenseHandler lsHandler = null;
            try
            {
                // Get a handle to the license-server, and see how many licenses are available.
                System.Type licInterface = System.Type.GetTypeFromProgID("LicenseServer.LicenseHandler", null, true);
                lsHandler = (ILicenseHandler)System.Activator.CreateInstance(licInterface);
                // A zero handle means the license server knows no such license; this returns
                // false.
                uint handle = lsHandler.LcFindLicense(LICENSE_STRING, 0);
                if (handle == 0)
                {
                    return false;
                }
                int bandwidthCountsFromLic = 0;
                uint licenseHandle = 0;
                ArrayList handles = new ArrayList();

                // Checks out one license at a time until the server returns 0, counting each
                // success. All handles are checked back in afterwards, so the count measures how
                // many licenses the server will grant at once.
                while ((licenseHandle = lsHandler.LcCheckoutLicense(LICENSE_STRING, 1, "localhost", System.Environment.UserName,
                    bandwidthCountsFromLic.ToString(), Process.GetCurrentProcess().Id)) > 0)
                {
                    // Add all the handles (without, of course, using them)
                    handles.Add(licenseHandle);
                    bandwidthCountsFromLic++;
                }
                // After we've checked the "handle" lock, check the handles back in
                foreach (uint liHandle in handles)
                {
                    lsHandler.LcCheckinLicense(liHandle);
                }
                // For example, three checkouts give 3 * 100 = 300, and none gives the default of
                // 100.
                bandwidth = bandwidthCountsFromLic > 0 ? bandwidthCountsFromLic * DEFAULT_TOE_BANDWIDTH : DEFAULT_TOE_BANDWIDTH;
            }
            catch (Exception)
            {
                // A failure to create the COM object, or any license call failing, returns false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if the 10g TOE card is present.
        /// </summary>
        /// <returns>True, if present</returns>
        private bool Has10gTOE()
        {
            // Scans every PnP entity and stops at the first whose DeviceID begins with the given
            // prefix.
            bool returnValue = false;

            ManagementClass managClass = new ManagementClass("Win32_PnPEntity");
            ManagementObjectCollection managCollection = managClass.GetInstances();
            foreach (ManagementObject obj in managCollection)
            {
                string descr = obj.Properties["DeviceID"].Value.ToString();
                if (descr.StartsWith("PCI\\VEN_1077&DEV_8022"))
                {
                    returnValue = true;
                    break;
                }
            }

            return returnValue;
        }

        private bool RunCvLabel()
        {
            bool rc = true;
            // The writer opens in overwrite mode before cvlabel runs, so the labels file is
            // emptied even when cvlabel fails.
            StreamWriter wr = new StreamWriter(LABELFILE_LOCATION, false);
            try
            {
                string cvlabelPath = SnfsCommon.GetSnfsInstallDir() + "\\bin\\cvlabel.exe";
                // Arguments passed to cvlabel: "-l -G".
                String args = String.Format("{0} {1}", "-l", "-G");
                string result = Utils.ExecuteGetResult(cvlabelPath, args);
                
                if (result != String.Empty)
                {
                    // Splitting on both '\r' and '\n' leaves empty entries between them; "a\r\nb"
                    // yields "a", "", "b", and the blank entry is skipped below.
                    String[] stdout = result.Split("\r\n".ToCharArray());
					foreach (String line in stdout)
					{
						if ( line != null && line.Length > 0 )
							wr.WriteLine(line);
					}
                }
                else
                {
                    // Empty cvlabel output counts as failure and leaves the labels file empty.
                    m_log.Write("Run cvlabel failed ");
                    rc = false;
                }
            }
            catch (Exception ex)
            {
                m_log.Write("Run cvlabel error : " + ex.Message);
                rc = false;
            }
            finally
            {
                // Always closed, so the labels file is complete and released before
                // ConfigiScsiDrives reads it.
                wr.Close();
            }

            return rc;
        }
    }
}
