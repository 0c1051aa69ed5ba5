// Stand-in for the COM server ObjectPickerHelper (the Windows account picker dialog, ADObjectPicker), kept plain.
// It keeps its settings and shows no dialog. InvokeDialog picks the names in the static list PickedNames (empty unless
// a caller fills it); each pick has that Name and an empty ADPath. ADObjectsColl is the picks of the last
// InvokeDialog, an empty collection before one.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObjectPickerHelper
{
	public interface CADObjectPicker
	{
		string ComputerName { get; set; }
		uint DownLevelFilterFlags { get; set; }
		int ScopeTypeFlags { get; set; }
		int ScopeFlags { get; set; }
		int UplevelFilterFlags_Both { get; set; }
		int UplevelFilterFlags_Mixed { get; set; }
		int UplevelFilterFlags_Native { get; set; }
		int InitInfo_OptionFlags { get; set; }
		void InvokeDialog(int hwnd);
		object ADObjectsColl { get; }
	}

	public interface CADObjectColl : IEnumerable
	{
	}

	public interface CADObjectInfo
	{
		string ADPath { get; }
		string Name { get; }
	}

	public class CADObjectPickerClass : MarshalByRefObject, CADObjectPicker
	{
		public static readonly List<string> PickedNames = new List<string>();

		string computerName = "";
		ADObjectColl picks = new ADObjectColl(new List<CADObjectInfo>());

		public string ComputerName { get { return computerName; } set { computerName = value ?? ""; } }
		public uint DownLevelFilterFlags { get; set; }
		public int ScopeTypeFlags { get; set; }
		public int ScopeFlags { get; set; }
		public int UplevelFilterFlags_Both { get; set; }
		public int UplevelFilterFlags_Mixed { get; set; }
		public int UplevelFilterFlags_Native { get; set; }
		public int InitInfo_OptionFlags { get; set; }

		public void InvokeDialog(int hwnd)
		{
			List<CADObjectInfo> list = new List<CADObjectInfo>();
			lock (PickedNames)
				foreach (string name in PickedNames)
					list.Add(new ADObjectInfo("", name ?? ""));
			picks = new ADObjectColl(list);
		}

		public object ADObjectsColl { get { return picks; } }
	}

	public class ADObjectColl : MarshalByRefObject, CADObjectColl
	{
		readonly List<CADObjectInfo> items;

		public ADObjectColl(List<CADObjectInfo> items) { this.items = items; }

		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public class ADObjectInfo : MarshalByRefObject, CADObjectInfo
	{
		readonly string adPath, name;

		public ADObjectInfo(string adPath, string name) { this.adPath = adPath; this.name = name; }

		public string ADPath { get { return adPath; } }
		public string Name { get { return name; } }
	}
}
