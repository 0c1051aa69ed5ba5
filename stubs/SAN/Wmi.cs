// Stand-in for WMI (the System.Management classes that the SAN service uses), kept plain. It knows the
// instances listed in the stand-ins' settings file ($IXMEZO_SAN_CONF, lines "wmi<TAB>Class<TAB>Name=Value..."),
// none without it, and keeps in memory what it is told (Win32_Service's ChangeStartMode: the mode
// Automatic reads back as the StartMode Auto, as in WMI; the service control stand-in starts and stops
// the Win32_Service instances).
using System;
using System.Collections;

namespace System.Management
{
	public class ManagementException : SystemException
	{
		public ManagementException(string message) : base(message) {}
	}

	public class ManagementPath
	{
		public string Path;

		public ManagementPath(string path)
		{
			Path = path;
		}
	}

	public class PropertyData
	{
		public object Value;
	}

	public class PropertyDataCollection
	{
		private Hashtable values;

		internal PropertyDataCollection(Hashtable values)
		{
			this.values = values;
		}

		public PropertyData this[string name]
		{
			get
			{
				PropertyData data = new PropertyData();
				data.Value = values[name];
				return data;
			}
		}
	}

	public class ManagementObject
	{
		private static ArrayList instances;
		internal string ClassName;
		internal Hashtable Values;

		internal ManagementObject(string className, Hashtable values)
		{
			ClassName = className;
			Values = values;
		}

		/// <summary>Binds to the instance a path such as Win32_Service.Name='X' names.</summary>
		public ManagementObject(ManagementPath path)
		{
			string[] parts = path.Path.Split(new char[] { '.', '=' }, 3);
			foreach (ManagementObject mo in Instances(parts[0]))
			{
				if (parts.Length == 3 && String.Equals("'" + mo.Values[parts[1]] + "'", parts[2]))
				{
					ClassName = mo.ClassName;
					Values = mo.Values;
					return;
				}
			}
			throw new ManagementException("Not found");
		}

		public object this[string name]
		{
			get { return Values[name]; }
			set { Values[name] = value; }
		}

		public PropertyDataCollection Properties
		{
			get { return new PropertyDataCollection(Values); }
		}

		public object InvokeMethod(string methodName, object[] args)
		{
			if (ClassName != "Win32_Service" || methodName != "ChangeStartMode")
			{
				throw new ManagementException("Method not found");
			}
			Values["StartMode"] = "Automatic".Equals(args[0]) ? "Auto" : args[0];
			return 0u;
		}

		internal static ArrayList Instances(string className)
		{
			lock (typeof(ManagementObject))
			{
				if (instances == null)
				{
					instances = new ArrayList();
					foreach (string[] f in SANStubs.Conf.Lines("wmi"))
					{
						Hashtable values = new Hashtable();
						for (int i = 2; i < f.Length; i++)
						{
							int eq = f[i].IndexOf('=');
							values[f[i].Substring(0, eq)] = f[i].Substring(eq + 1);
						}
						instances.Add(new ManagementObject(f[1], values));
					}
				}
			}
			ArrayList found = new ArrayList();
			foreach (ManagementObject mo in instances)
			{
				if (String.Equals(mo.ClassName, className, StringComparison.OrdinalIgnoreCase))
				{
					found.Add(mo);
				}
			}
			return found;
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private ArrayList items;

		internal ManagementObjectCollection(ArrayList items)
		{
			this.items = items;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class ManagementObjectSearcher
	{
		private string query;

		/// <summary>Takes "select * from Class".</summary>
		public ManagementObjectSearcher(string query)
		{
			this.query = query;
		}

		public ManagementObjectCollection Get()
		{
			int from = query.ToLower().IndexOf(" from ");
			return new ManagementObjectCollection(ManagementObject.Instances(query.Substring(from + 6).Trim()));
		}
	}

	public class ManagementClass
	{
		private string className;

		public ManagementClass(string className)
		{
			this.className = className;
		}

		public ManagementObjectCollection GetInstances()
		{
			return new ManagementObjectCollection(ManagementObject.Instances(className));
		}
	}
}
