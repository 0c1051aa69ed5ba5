// Stand-in for the engine's COM server ConfigMgrSrv (configuration manager), kept plain. The configuration and the
// channel owners belong to the machine, so every ConfigMgrClass in the process shares them (static); the owner info
// from SetOwnerInfo belongs to the instance. The configuration is "<Config/>" until SetConfigXml gives another.
// A channel's definition is the first element <Channel> in the configuration whose attribute number (AllocateChannel)
// or name (AllocateChannelByName) matches; "" when there is none.
// SetConfigXml takes a configuration only from an owner that signed in (a user token from SetOwnerInfo) and refuses
// any other with UnauthorizedAccessException; it refuses a configuration that ValidateConfigXml refuses with a
// COMException (E_INVALIDARG) and keeps the one it had.
// IAppServerLogOwner is Interop.AppServerLog's: ConfigMgr.cs imports both namespaces and casts to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using Interop.AppServerLog;

namespace Interop.ConfigMgrSrv
{
	public interface IConfigMgr
	{
		void GetDefaultConfigXml(string hint, ref object xmlData);
		void OnConfigStartup();
		void GetConfigXml(ref object xmlData);
		void SetConfigXml(object xmlData);
		bool ValidateConfigXml(ref object xmlData);
		void AllocateChannelByName(string chanName, string ownerName, string ownerUuid, ref object chanDefXml);
		void SetConfigAttribute(string xpath, string attribName, object value, bool persist);
		void ReleaseChannelByName(string chanName);
		void ReleaseChannel(int chanNum);
		void AllocateChannel(int chanNum, string ownerName, string ownerUuid, ref object chanDefXml);
		void SetSysOfflineEvent(bool offline);
	}

	public class ConfigMgrClass : MarshalByRefObject, IConfigMgr, IAppServerLogOwner
	{
		const string emptyConfig = "<Config/>";

		static readonly object sync = new object();
		static string configXml = emptyConfig;
		static bool sysOffline;
		static readonly Dictionary<int, string[]> ownersByNum = new Dictionary<int, string[]>();
		static readonly Dictionary<string, string[]> ownersByName = new Dictionary<string, string[]>();

		string suite = "", user = "", app = "", appServerUuid = "";
		int chanMask, userToken;

		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			this.suite = suite ?? ""; this.user = user ?? ""; this.app = app ?? ""; this.appServerUuid = appServerUuid ?? "";
			this.chanMask = chanMask; this.userToken = userToken;
		}

		public void GetDefaultConfigXml(string hint, ref object xmlData)
		{
			xmlData = emptyConfig;
		}

		public void OnConfigStartup()
		{
		}

		public void GetConfigXml(ref object xmlData)
		{
			lock (sync)
				xmlData = configXml;
		}

		public void SetConfigXml(object xmlData)
		{
			if (userToken == 0)
				throw new UnauthorizedAccessException("SetConfigXml: the owner has not signed in");
			if (!ValidateConfigXml(ref xmlData))
				throw new COMException("SetConfigXml: the configuration is not valid XML", unchecked((int)0x80070057));
			lock (sync)
				configXml = xmlData as string ?? "";
		}

		public bool ValidateConfigXml(ref object xmlData)
		{
			string xml = xmlData as string;
			if (string.IsNullOrEmpty(xml))
				return false;
			try
			{
				new XmlDocument().LoadXml(xml);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}

		public void AllocateChannel(int chanNum, string ownerName, string ownerUuid, ref object chanDefXml)
		{
			lock (sync)
			{
				ownersByNum[chanNum] = new[] { ownerName ?? "", ownerUuid ?? "" };
				chanDefXml = ChannelXml("number", chanNum.ToString(CultureInfo.InvariantCulture));
			}
		}

		public void AllocateChannelByName(string chanName, string ownerName, string ownerUuid, ref object chanDefXml)
		{
			lock (sync)
			{
				ownersByName[chanName ?? ""] = new[] { ownerName ?? "", ownerUuid ?? "" };
				chanDefXml = ChannelXml("name", chanName ?? "");
			}
		}

		public void ReleaseChannel(int chanNum)
		{
			lock (sync)
				ownersByNum.Remove(chanNum);
		}

		public void ReleaseChannelByName(string chanName)
		{
			lock (sync)
				ownersByName.Remove(chanName ?? "");
		}

		// Sets the attribute on the element at xpath in the stored configuration; persist changes nothing here, as
		// the configuration lives in memory only. Throws when there is no element at xpath.
		public void SetConfigAttribute(string xpath, string attribName, object value, bool persist)
		{
			lock (sync)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(configXml);
				XmlElement element = doc.SelectSingleNode(xpath) as XmlElement;
				if (element == null)
					throw new ArgumentException("No element at " + xpath, "xpath");
				element.SetAttribute(attribName, Convert.ToString(value, CultureInfo.InvariantCulture));
				configXml = doc.OuterXml;
			}
		}

		public void SetSysOfflineEvent(bool offline)
		{
			lock (sync)
				sysOffline = offline;
		}

		static string ChannelXml(string attribute, string value)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(configXml);
			}
			catch (XmlException)
			{
				return "";
			}
			foreach (XmlNode node in doc.GetElementsByTagName("Channel"))
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.GetAttribute(attribute) == value)
					return element.OuterXml;
			}
			return "";
		}
	}
}
