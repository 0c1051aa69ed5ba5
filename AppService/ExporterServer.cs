using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using IxmeZo.Mseries.ConfigMgr;
using IxmeZo.Mseries.AppServerLog;
using IxmeZo.Mseries.Status;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// Builds data.zip from a version file, the channel configuration and the exported log in one
	/// directory, then serves it to remoting clients in pieces; the caller polls IsExportComplete
	/// before calling Read.
	/// </summary>
	public class ExporterServer : MarshalByRefObject
	{
		private const string VERSION = "Version.txt";
		private const string CONFIG = "config.xml";
		private const string MLOG = "mlog.mmf";
		private string directory;
		private string filepath;
		private ConfigMgr.ConfigMgr configMgr;
		private AppServerLog.AppServerLog appServerLog;
		private AppServerMgr appServerMgr;
		private bool compressionComplete;
		private Thread thrd;
		private Exception exportError;
		
		//---------------------------------------------------------------------
		// Summary:		The constructor
		// Parameter:	string directory	- directory to save zipped file to
		//				AppServerMgr		- local appServerMgr
		//				ConfigMgr			- ConfigMgr object
		//				AppServerLog.AppServerLog - AppServerLog object
		//---------------------------------------------------------------------
		public ExporterServer(string directory, AppServerMgr appServerMgr, ConfigMgr.ConfigMgr configMgr, AppServerLog.AppServerLog appServerLog)
		{
			this.directory = directory;
			// The archive is written into the same directory that is scanned for input files, so a
			// data.zip left from an earlier export is deleted before the directory is listed.
			filepath = Path.Combine(directory, @"data.zip");
			this.configMgr = configMgr;
			this.appServerLog = appServerLog;
			this.appServerMgr = appServerMgr;
		}

		//---------------------------------------------------------------------
		// Summary:		Called to start the export, creates new thread since it
		//				may take a while to compress the necessary data
		// Parameter:	void
		//---------------------------------------------------------------------
		public void Export()
		{
			// An earlier export still running finishes first, so two threads never write the
			// same files.
			if (thrd != null)
				thrd.Join();
			// Reset before the thread starts so a client polling from an earlier export cannot
			// read a half-written archive.
			compressionComplete = false;
			exportError = null;
			// A failure is kept for IsExportComplete, so it does not end the server.
			thrd = new Thread(delegate() { try { ThreadProc(); } catch (Exception e) { exportError = e; } });
			// Below normal priority keeps compression from competing with the server's other work.
			thrd.Priority = ThreadPriority.BelowNormal;
			thrd.Start();
		}

		//---------------------------------------------------------------------
		// Summary:		Called to take the files in the directory created and
		//				add them to the zip file
		// Parameter:	void
		//---------------------------------------------------------------------
		public void ThreadProc()
		{
			// All three input files must exist on disk before the directory is listed, or they are
			// left out of the archive.
			CreateVersionFile();
			CreateChannelConfigFile();
			CreateLogExportFile();

			// A data.zip left from an earlier export is not zipped into the new one.
			File.Delete(filepath);
			// Every file in the directory is zipped, not only the three created above.
			string[] fileNames = Directory.GetFiles(directory);
			ICSharpCode.SharpZipLib.Checksums.Crc32 crc = new ICSharpCode.SharpZipLib.Checksums.Crc32();
			using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(filepath)))
			{
				s.SetLevel(1); //High levels of compression aren't necessary due to the nature of data(strings)
				foreach (string file in fileNames)
				{
					byte[] buffer;
					ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
					using (FileStream fs = File.OpenRead(file))
					{
						buffer = new byte[fs.Length];
						// A single Read call is relied on to fill the buffer with the whole file.
						fs.Read(buffer, 0, buffer.Length);
						entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(file));
						entry.DateTime = DateTime.Now;
						entry.Size = fs.Length;
					}
					// The CRC and size are set on the entry before PutNextEntry so the zip header
					// carries them.
					crc.Reset();
					crc.Update(buffer);
					entry.Crc = crc.Value;
					s.PutNextEntry(entry);

					s.Write(buffer, 0, buffer.Length);
				}
				s.Finish();
			}

			// DeleteFiles also sets compressionComplete, so readers are released only after the
			// archive is closed and the inputs are removed. If any step above throws, the flag
			// stays false, Read keeps refusing and IsExportComplete throws.
			DeleteFiles();
			GC.Collect();
		}

		//---------------------------------------------------------------------
		// Summary:		Creates version text file
		// Parameter:	void
		//---------------------------------------------------------------------
		private void CreateVersionFile()
		{
			// Server role values are read from registry names "1" to "4".
			int		evistriceIdCount = 4;		// number of id components
			string	platform = null;
			string type = string.Empty;
			string	model = null;
			string	serialNumber = null;
			string	softwareVersion = null;
			string	realTimeVersion = null;
			string	dBDescription = null;
			string	fileSystemDescription = null;
			string	codecBoard = null;
			bool	isStandAlone = false;
			bool	isSanServer = false;
			bool	isFSM = false;
			bool	isFtpServer = false;

			string filepath = Path.Combine(directory, VERSION);
			RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\K2Personality");
			if (reg != null)
			{
				// Throws if the key exists but has no TargetType value.
				string targetType = ((string)reg.GetValue("TargetType")).Trim();
				if (targetType == "2")
					isStandAlone = true;
				reg.Close();
			}

			RegistryKey regFSMRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IxmeZo Group\MAN");
			if ((regFSMRegKey != null) && (regFSMRegKey.GetValue("FSM1") != null))
				isSanServer = true;
			if (regFSMRegKey != null)
				regFSMRegKey.Close();

			RegistryKey regServerRolesKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IxmeZo Group\MAN\ServerRoles");
			if (regServerRolesKey != null)
			{
				for (int i = 1; i < evistriceIdCount + 1; i++)
				{
					if (regServerRolesKey.GetValue(i.ToString()) != null)
					{
						if (!isFSM && regServerRolesKey.GetValue(i.ToString()).ToString() == "FsServer")
							isFSM = true;
						if (!isFtpServer && regServerRolesKey.GetValue(i.ToString()).ToString() == "FTPServer")
							isFtpServer = true;
					}
				}
				regServerRolesKey.Close();
			}
			using (StreamWriter sw = new StreamWriter(filepath))
			{
				appServerMgr.GetMSeriesIdInfo(IdComp.platform, out platform);
				if (platform != null)
				{
					// Emulator platforms get no type suffix, so the line reads "Platform: <name> "
					// with an empty type.
					if (!(platform.Contains("Emulator")))
					{
						if (isStandAlone)
						{
							type = "Standalone";
						}
						else if (isSanServer)
						{
							// Order matters: standalone wins over SAN, and FSM plus FTP must be
							// tested before either alone.
							if (isFSM & isFtpServer)
							{
								type = "FSM/Ftp Server";
							}
							else if (isFSM)
							{
								type = "FSM";
							}
							else if (isFtpServer)
							{
								type = "Ftp Server";
							}
							else if (!isFSM && !isFtpServer)
							{
								type = "SAN Client";
							}
							else
							{
								type = "Unknown";
							}
						}
						else
						{
							type = "Unknown";
						}
					}

				sw.WriteLine(string.Format("Platform: {0} {1}", platform, type));
				}

				appServerMgr.GetMSeriesIdInfo(IdComp.model, out model);
				if (model != null)
				{
					sw.WriteLine("Model:  " + model);
				}

				appServerMgr.GetMSeriesIdInfo(IdComp.serialNum, out serialNumber);
				if (serialNumber != null)
				{
					// An empty serial number is written as N/A, while a null one leaves the line
					// out.
					if (serialNumber == string.Empty)
					{
						sw.WriteLine("Serial Number:  N/A");
					}
					else
					{
						sw.WriteLine("Serial Number:  " + serialNumber);
					}
				}

				appServerMgr.GetMSeriesIdInfo(IdComp.softwareVersion, out softwareVersion);
				if (softwareVersion != null)
				{
					sw.WriteLine("Software version:  " + softwareVersion);
				}

				appServerMgr.GetMSeriesIdInfo(IdComp.realTimeVersion, out realTimeVersion);
				if (realTimeVersion != null)
				{
					sw.WriteLine("Real time version:  " + realTimeVersion);
				}

				appServerMgr.GetMSeriesIdInfo(IdComp.dbDescription, out dBDescription);
				if (dBDescription != null)
				{
					// Throws if softwareVersion came back null while dBDescription did not. Only
					// 3.x versions print the reported description.
					if (softwareVersion.StartsWith("3."))
					{
						sw.WriteLine("Database description:  " + dBDescription);
					}
					else
					{
						sw.WriteLine("Database description:  SQLite Database v10 or higher.");
					}
				}

				appServerMgr.GetMSeriesIdInfo(IdComp.fileSystemDescription, out fileSystemDescription);
				if (fileSystemDescription != null)
				{
					sw.WriteLine("File system description:  " + fileSystemDescription);
				}

				appServerMgr.GetMSeriesIdInfo(IdComp.codecBoard, out codecBoard);
				if (codecBoard != null)
				{
					sw.WriteLine("Codec board:  " + codecBoard);
				}
			}
		}

		//---------------------------------------------------------------------
		// Summary:		get the config xml and save it to the config file,
		//				throws an exception if configMgr is null
		// Parameter:	void
		//---------------------------------------------------------------------
		private void CreateChannelConfigFile()
		{
			string filepath = Path.Combine(directory, CONFIG);
			string configXml = "";

			if (configMgr == null)
				throw new System.ApplicationException("configMgr contains null value");
			// An empty or malformed XML string makes LoadXml throw, which ends the export thread
			// before the archive is written.
			configMgr.GetConfigXml(out configXml);
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(configXml);
			doc.Save(filepath);
		}

		//---------------------------------------------------------------------
		// Summary:		export the log to the log export file
		// Parameter:	void
		//---------------------------------------------------------------------
		private void CreateLogExportFile()
		{
			string filepath = Path.Combine(directory, MLOG);
			appServerLog.Export(filepath);

			return;
		}
	
		//---------------------------------------------------------------------
		// Summary:		delete the files in the directory since they have been
		//				zipped again
		// Parameter:	void
		//---------------------------------------------------------------------
		private void DeleteFiles()
		{
			File.Delete(Path.Combine(directory, VERSION));
			File.Delete(Path.Combine(directory, MLOG));
			File.Delete(Path.Combine(directory, CONFIG));
		
			//let the system know we are finished so it can start reading
			compressionComplete = true;
		}
	
		//---------------------------------------------------------------------
		// Summary:		returns true if the compression thread has finished, false
		//				otherwise, so the viewer can start reading the file;
		//				throws if the export failed
		// Parameter:	void
		//---------------------------------------------------------------------
		public bool IsExportComplete()
		{
			if (exportError != null)
				throw new System.ApplicationException("Export failed. " + exportError.Message, exportError);
			return compressionComplete;
		}
	
		//---------------------------------------------------------------------
		// Summary:		returns a certain number of bytes from the zip file all 
		//				at once, so they can be downloaded
		// Parameter:	int start	- the start point
		//				int legnth	- the number of bytes to return
		// Returns:		the bytes requested from the server
		//---------------------------------------------------------------------
		public byte[] Read(int start, int length, out int lengthReturned)
		{
			lengthReturned = 0;
			if (start < 0)
			{
				throw new ArgumentOutOfRangeException("start");
			}
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			byte[] buffer;
			if (!compressionComplete)
			{
				throw new System.ApplicationException("Compression of files not complete.");
			}
			if (!File.Exists(filepath))
			{
				throw new System.ApplicationException("File does not exist");
			}
			using (FileStream fs = new FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				buffer = new byte[(int)Math.Min(length, fs.Length)];
				fs.Position = start;
				BinaryReader br = new BinaryReader(fs);
				lengthReturned = br.Read(buffer, 0, buffer.Length);
			}
			return buffer;
		}
	
		//---------------------------------------------------------------------
		// Summary:		closes the export, deleting the zipped file on the 
		//				server
		// Parameter:	void
		//---------------------------------------------------------------------
		public void CloseExport()
		{
			// Removes the whole export directory, including data.zip. Calling it again does
			// nothing.
			if (!Directory.Exists(directory))
			{
				return;
			}
			Directory.Delete(directory, true);
		}	
	}
}
