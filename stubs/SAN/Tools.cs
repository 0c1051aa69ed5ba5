// Stand-ins for the storage and HBA tools that the SAN service runs, kept plain: run as
// GetHBAInfo       the HBA tool: writes the iSCSI HBA ports listed in the settings file (lines
//                  "hba<TAB>PortNN<TAB>IpAddress<TAB>SubnetMask", an empty value not written) under
//                  HKLM\Software\IxmeZo\SANConfig\iSCSIPorts, and prints a line for each;
// cvlabel.exe      the storage file system's disk labeller (-l -G): prints the disk labels listed in the
//                  settings file (lines "disk<TAB>label");
// ConfigiScsiDrives  "<fs config> <label file> [-enum|-removeall]": keeps the media drive targets that it
//                  made in iSCSITargets.txt (working folder). -enum writes TargetOutput.txt, the targets
//                  and the labels that have none; no flag makes a target for each label and drops those
//                  whose label is gone, and writes the counts AddedEntries and RemovedEntries under
//                  HKLM\Software\IxmeZo\SANConfig; -removeall drops all.
// The settings file is the one $IXMEZO_SAN_CONF names; without it the machine has no devices.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace SANStubs
{
	public static class Conf
	{
		/// <summary>The lines of the settings file whose first field is kind, split at TABs.</summary>
		public static ArrayList Lines(string kind)
		{
			ArrayList lines = new ArrayList();
			string path = Environment.GetEnvironmentVariable("IXMEZO_SAN_CONF");
			if (!String.IsNullOrEmpty(path) && File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					string[] f = line.Split('\t');
					if (f[0] == kind)
					{
						lines.Add(f);
					}
				}
			}
			return lines;
		}
	}

	public static class Tools
	{
		private const string TargetsFile = "iSCSITargets.txt";

		public static int Main(string[] args)
		{
			// run by a Windows path (cvlabel.exe), the location keeps its backslashes
			string tool = Path.GetFileName(Assembly.GetEntryAssembly().Location.Replace('\\', '/'));
			if (tool == "GetHBAInfo")
			{
				foreach (string[] f in Conf.Lines("hba"))
				{
					Console.WriteLine(@"HKLM\Software\IxmeZo\SANConfig\iSCSIPorts\{0}: IpAddress {1}, SubnetMask {2}", f[1], f[2], f[3]);
					using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\IxmeZo\SANConfig\iSCSIPorts\" + f[1]))
					{
						if (f[2].Length > 0)
						{
							key.SetValue("IpAddress", f[2]);
						}
						if (f[3].Length > 0)
						{
							key.SetValue("SubnetMask", f[3]);
						}
					}
				}
			}
			else if (tool == "cvlabel.exe")
			{
				foreach (string[] f in Conf.Lines("disk"))
				{
					Console.WriteLine(f[1]);
				}
			}
			else if (tool == "ConfigiScsiDrives")
			{
				return ConfigiScsiDrives(args);
			}
			return 0;
		}

		private static int ConfigiScsiDrives(string[] args)
		{
			string flag = args.Length > 2 ? args[2] : "";
			ArrayList targets = new ArrayList(File.Exists(TargetsFile) ? File.ReadAllLines(TargetsFile) : new string[0]);
			if (flag == "-removeall")
			{
				File.WriteAllText(TargetsFile, "");
				return 0;
			}
			// Mono splits a process's arguments as a shell does, which drops the backslash of C:\labels.txt
			string labelFile = args.Length < 2 ? "" : args[1].Length > 2 && args[1][1] == ':' ? args[1].Insert(2, "\\") : args[1];
			if (!File.Exists(labelFile))
			{
				Console.WriteLine("ERROR: no label file");
				return 1;
			}
			ArrayList labels = new ArrayList(File.ReadAllLines(labelFile));
			ArrayList unexposed = new ArrayList();
			foreach (string label in labels)
			{
				if (!targets.Contains(label))
				{
					unexposed.Add(label);
				}
			}
			if (flag == "-enum")
			{
				ArrayList output = new ArrayList();
				output.Add("[MediaDriveExistingTargets]");
				output.AddRange(targets);
				output.Add("[MediaDriveUnexposedTargets]");
				output.AddRange(unexposed);
				File.WriteAllLines("TargetOutput.txt", (string[])output.ToArray(typeof(string)));
				return 0;
			}
			int removed = 0;
			foreach (string target in targets)
			{
				if (!labels.Contains(target))
				{
					removed++;
				}
			}
			File.WriteAllLines(TargetsFile, (string[])labels.ToArray(typeof(string)));
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\IxmeZo\SANConfig"))
			{
				key.SetValue("AddedEntries", unexposed.Count);
				key.SetValue("RemovedEntries", removed);
			}
			return 0;
		}
	}
}
