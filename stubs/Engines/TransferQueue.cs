// STAND-IN for the transfer queue engine's COM servers (XfrQueue, its PluginManager and the
// HostBrowser), kept plain. The queue lives in memory and nothing moves between machines; the
// plug-ins are only those registered with PluginManagerClass.RegisterPlugin; the host browser works
// on this machine's own file system, and its FTP side only hands out tokens. The credentials are
// the engine's, so the last SetUserCredentials of any session holds. Disconnect() stands for the
// connection to the engine's server being lost: an XfrQueue object made before it hands out no
// plug-in manager (it fails as a COM object whose server has gone does); a new one works.
// States, as GetProgressInfo reports them: 0 = no such token, 1 = queued, 2 = aborted. FtpStatus
// reports FtpState's: a transfer, which is not run, stays Pending until it is aborted (Aborted); an
// unknown token is Unknown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.TransferQueue;

namespace Interop.TransferQueueSrv
{
	public class XfrQueueClass : MarshalByRefObject, IXfrQueue, IXfrQueue2
	{
		public const int StateNone = 0, StateQueued = 1, StateAborted = 2;

		private class Item
		{
			public int Token, State;
			public string SrcUml, DestUml, Type, User;
		}

		private static readonly List<Item> queue = new List<Item>();
		private static int lastToken, run;
		private static string user, password, domain;
		private readonly int madeInRun = run;

		public static string CredentialsUser { get { return user; } }
		public static string CredentialsPassword { get { return password; } }
		public static string CredentialsDomain { get { return domain; } }

		public static void Disconnect()
		{
			run++;
		}

		public void SetUserCredentials(string user, string password, string domain, bool encrypted)
		{
			UserCredentials2 credentials = new UserCredentials2(user, password, domain, encrypted);
			XfrQueueClass.user = credentials.Name;
			XfrQueueClass.password = credentials.ClearPassword;
			XfrQueueClass.domain = credentials.ClearDomain;
		}

		private static int Add(string srcUml, string destUml, string type, string user)
		{
			lock (queue)
			{
				Item item = new Item { Token = ++lastToken, State = StateQueued, SrcUml = srcUml, DestUml = destUml, Type = type, User = user };
				queue.Add(item);
				return item.Token;
			}
		}

		private static Item Find(int token)
		{
			return queue.FirstOrDefault(i => i.Token == token);
		}

		private static XElement ToXml(Item item)
		{
			return new XElement("XfrItem", new XAttribute("token", item.Token), new XAttribute("srcUml", item.SrcUml ?? ""),
				new XAttribute("destUml", item.DestUml ?? ""), new XAttribute("type", item.Type ?? ""),
				new XAttribute("user", item.User ?? ""), new XAttribute("state", StateName(item.State)));
		}

		private static string StateName(int state)
		{
			return state == StateAborted ? "aborted" : "queued";
		}

		private static object Field(Item item, string name)
		{
			switch (name.Trim().ToLowerInvariant())
			{
				case "token": return item.Token;
				case "srcuml": return item.SrcUml;
				case "destuml": return item.DestUml;
				case "type": return item.Type;
				case "user": return item.User;
				case "state": return StateName(item.State);
				default: return null;
			}
		}

		public void AddXfrItem(string srcUml, string destUml, string type, out int token)
		{
			// In this stub the item is only queued, under the credentials last set by any session,
			// and never run. Neither the item nor its data reaches another machine, as the
			// engine's queue would do.
			token = Add(srcUml, destUml, type, user);
		}

		public void AddXfrItemEx(string srcUml, string destUml, string type, int securityToken, int processId, out int token)
		{
			token = Add(srcUml, destUml, type, user);
		}

		public void AddXfrItemEx2(string srcUml, string destUml, string type, string username, string password, string domain, out int token)
		{
			token = Add(srcUml, destUml, type, username);
		}

		public object XfrImmediate(string srcUml, string destUml)
		{
			return Add(srcUml, destUml, "", user);
		}

		public object XfrImmediateEx(string srcUml, string destUml, int securityToken, int processId)
		{
			return Add(srcUml, destUml, "", user);
		}

		public void XfrImmediateEx2(string srcUml, string destUml, string username, string password, string domain, out int token)
		{
			token = Add(srcUml, destUml, "", username);
		}

		public void RemoveXfrItem(int token)
		{
			lock (queue)
			{
				if (queue.RemoveAll(i => i.Token == token) == 0)
					throw new ArgumentException("No transfer item with token " + token + ".", "token");
			}
		}

		public void AbortXfrItem(int token)
		{
			lock (queue)
			{
				Item item = Find(token);
				if (item == null)
					throw new ArgumentException("No transfer item with token " + token + ".", "token");
				item.State = StateAborted;
			}
		}

		public void EnumerateXfrItems(out string xmlData, out int count)
		{
			lock (queue)
			{
				count = queue.Count;
				xmlData = new XElement("XfrItems", new XAttribute("count", count), queue.Select(ToXml)).ToString(SaveOptions.DisableFormatting);
			}
		}

		public void GetXfrItemXml(int token, out string xmlData)
		{
			lock (queue)
			{
				Item item = Find(token);
				xmlData = item == null ? "" : ToXml(item).ToString(SaveOptions.DisableFormatting);
			}
		}

		// properties: one field name (token, srcUml, destUml, type, user, state) gives its value;
		// several, separated by ',' or ';', give an object[] in that order.
		public void GetXfrItemProperty(int token, string properties, out object data)
		{
			data = null;
			lock (queue)
			{
				Item item = Find(token);
				if (item == null || string.IsNullOrEmpty(properties))
					return;
				string[] names = properties.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
				data = names.Length == 1 ? Field(item, names[0]) : names.Select(n => Field(item, n)).ToArray();
			}
		}

		public void GetProgressInfo(int token, out int nXfrState, out int hrInternal, out ulong nTotalBytes, out ulong nCurBytes,
			out ulong nTotalFields, out ulong nCurFields, out int nAveRate, out int nLastRate)
		{
			lock (queue)
			{
				Item item = Find(token);
				nXfrState = item == null ? StateNone : item.State;
			}
			// No item is ever run in this stub, so the byte, field, rate and error values are
			// always zero. Only the state distinguishes queued, aborted and unknown tokens.
			hrInternal = nAveRate = nLastRate = 0;
			nTotalBytes = nCurBytes = nTotalFields = nCurFields = 0;
		}

		public void GetAssetXml(string uri, out string xmlData)
		{
			xmlData = "";
		}

		public void GetThumbnailImage(string uri, out object thumnailImage)
		{
			thumnailImage = null;
		}

		public IPluginManager GetPluginMgrInterface()
		{
			// An object made before the last Disconnect fails here the way a COM call fails once
			// its server has gone. An object made after it gets a new plug-in manager.
			if (madeInRun != run)
				throw new COMException("The object invoked has disconnected from its clients.", unchecked((int)0x80010108));
			return new PluginManagerClass();
		}

		public void Dispose()
		{
		}
	}

	public class PluginManagerClass : MarshalByRefObject, IPluginManager
	{
		private class Plugin
		{
			public string UmlDesc, ConfigModule;
			public string[] SrcExtensions, SrcDescriptions, DstExtensions, DstDescriptions, AssetTypes, CompressionFormats;
		}

		private static readonly List<Plugin> plugins = new List<Plugin>();

		// Registers (or replaces) the plug-in umlDesc. Extensions may be given as "mxf", ".mxf" or "*.mxf".
		public static void RegisterPlugin(string umlDesc, string[] srcExtensions, string[] srcDescriptions, string[] dstExtensions,
			string[] dstDescriptions, string configModule, string[] assetTypes, string[] compressionFormats)
		{
			Plugin plugin = new Plugin
			{
				UmlDesc = umlDesc, ConfigModule = configModule ?? "",
				SrcExtensions = srcExtensions ?? new string[0], SrcDescriptions = srcDescriptions ?? new string[0],
				DstExtensions = dstExtensions ?? new string[0], DstDescriptions = dstDescriptions ?? new string[0],
				AssetTypes = assetTypes ?? new string[0], CompressionFormats = compressionFormats ?? new string[0]
			};
			lock (plugins)
			{
				plugins.RemoveAll(p => p.UmlDesc == umlDesc);
				plugins.Add(plugin);
			}
		}

		private static Plugin Find(object umlDesc)
		{
			lock (plugins)
			{
				return plugins.FirstOrDefault(p => p.UmlDesc == umlDesc as string);
			}
		}

		private static string Ext(string extension)
		{
			return (extension ?? "").TrimStart('*').TrimStart('.');
		}

		private static int Has(string[] list, string value)
		{
			return list.Any(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
		}

		public void EnumeratePlugins(out object umlDescs)
		{
			lock (plugins)
			{
				umlDescs = plugins.Select(p => p.UmlDesc).ToArray();
			}
		}

		public void QuerySrcFileTypes(object umlDesc, out object extensions, out object descriptions)
		{
			Plugin plugin = Find(umlDesc);
			extensions = plugin == null ? null : (string[])plugin.SrcExtensions.Clone();
			descriptions = plugin == null ? null : (string[])plugin.SrcDescriptions.Clone();
		}

		public void QueryDstFileTypes(object umlDesc, out object extensions, out object descriptions)
		{
			Plugin plugin = Find(umlDesc);
			extensions = plugin == null ? null : (string[])plugin.DstExtensions.Clone();
			descriptions = plugin == null ? null : (string[])plugin.DstDescriptions.Clone();
		}

		public void RequiresConfiguration(object umlDesc, out int requiresConfig)
		{
			Plugin plugin = Find(umlDesc);
			requiresConfig = plugin != null && plugin.ConfigModule.Length > 0 ? 1 : 0;
		}

		public void GetConfigModule(object umlDesc, out string moduleName)
		{
			Plugin plugin = Find(umlDesc);
			moduleName = plugin == null ? "" : plugin.ConfigModule;
		}

		public void GetUmlFileType(string fileName, out string umlFileType)
		{
			string extension = Ext(Path.GetExtension(fileName ?? ""));
			lock (plugins)
			{
				Plugin plugin = extension.Length == 0 ? null
					: plugins.FirstOrDefault(p => p.SrcExtensions.Any(e => string.Equals(Ext(e), extension, StringComparison.OrdinalIgnoreCase)));
				umlFileType = plugin == null ? "" : plugin.UmlDesc;
			}
		}

		public void AssetTypeSupported(object umlDesc, string assetType, out int supported)
		{
			Plugin plugin = Find(umlDesc);
			supported = plugin == null ? 0 : Has(plugin.AssetTypes, assetType);
		}

		public void CompressionFormatSupported(object umlDesc, string compressionFormat, out int supported)
		{
			Plugin plugin = Find(umlDesc);
			supported = plugin == null ? 0 : Has(plugin.CompressionFormats, compressionFormat);
		}

		public void Dispose()
		{
		}
	}

	public class HostBrowserClass : MarshalByRefObject, IHostBrowser
	{
		private static readonly Dictionary<int, FtpState> ftpStates = new Dictionary<int, FtpState>();
		private static int lastFtpToken;

		public string LocalHost { get { return Dns.GetHostName(); } }

		public bool ConnectDrive(string drive, string user, string password, string domain, bool encrypted)
		{
			// Always false in this stub; no drive is ever mapped, whatever the credentials.
			return false;
		}

		public void CreateDirectory(string path) { Directory.CreateDirectory(path); }
		public void DeleteDirectory(string path) { Directory.Delete(path); }
		public void DeleteFile(string path) { File.Delete(path); }
		public bool DirectoryExists(string path) { return Directory.Exists(path); }
		public bool FileExists(string path) { return File.Exists(path); }
		public void MoveDirectory(string path, string newPath) { Directory.Move(path, newPath); }
		public void MoveFile(string path, string newPath) { File.Move(path, newPath); }
		public void RenameDirectory(string path, string newName) { Directory.Move(path, Path.Combine(Path.GetDirectoryName(path), newName)); }
		public void RenameFile(string path, string newName) { File.Move(path, Path.Combine(Path.GetDirectoryName(path), newName)); }

		// Names only, sorted.
		public object GetDrives()
		{
			return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).Select(d => d.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		public object GetDirectories(string path)
		{
			return Directory.GetDirectories(path).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		// extensions: patterns separated by ';' or ',' such as "*.mxf;*.wav"; "" lists every file.
		public object GetFiles(string path, string extensions)
		{
			string[] patterns = (extensions ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
			if (patterns.Length == 0)
				patterns = new[] { "*" };
			return patterns.SelectMany(p => Directory.GetFiles(path, p)).Select(Path.GetFileName).Distinct().OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		// propertySpec: name, size, created, modified (times in UTC); anything else, or a missing file, gives null.
		public object GetFileProperty(string path, string propertySpec)
		{
			FileInfo info = new FileInfo(path);
			if (!info.Exists)
				return null;
			switch ((propertySpec ?? "").Trim().ToLowerInvariant())
			{
				case "name": return info.Name;
				case "size": return info.Length;
				case "created": return info.CreationTimeUtc;
				case "modified": return info.LastWriteTimeUtc;
				default: return null;
			}
		}

		// propertySpec: name, created, modified (times in UTC).
		public object GetDirectoryProperty(string path, string propertySpec)
		{
			DirectoryInfo info = new DirectoryInfo(path);
			if (!info.Exists)
				return null;
			switch ((propertySpec ?? "").Trim().ToLowerInvariant())
			{
				case "name": return info.Name;
				case "created": return info.CreationTimeUtc;
				case "modified": return info.LastWriteTimeUtc;
				default: return null;
			}
		}

		// propertySpec: name, format, totalsize, freespace (bytes) of the drive that holds path.
		public object GetDriveProperty(string path, string propertySpec)
		{
			DriveInfo info = new DriveInfo(path);
			if (!info.IsReady)
				return null;
			switch ((propertySpec ?? "").Trim().ToLowerInvariant())
			{
				case "name": return info.Name;
				case "format": return info.DriveFormat;
				case "totalsize": return info.TotalSize;
				case "freespace": return info.AvailableFreeSpace;
				default: return null;
			}
		}

		public bool StreamRead(string path, out byte[] buf)
		{
			buf = null;
			if (!File.Exists(path))
				return false;
			buf = File.ReadAllBytes(path);
			return true;
		}

		public bool StreamWrite(string path, byte[] buf)
		{
			File.WriteAllBytes(path, buf ?? new byte[0]);
			return true;
		}

		// With credentials: runs under them (UserCredentials2.Impersonate; an empty user means no impersonation).
		public bool StreamRead(string path, out byte[] buf, string user, string password, string domain, bool encrypted)
		{
			using (UserCredentials2 credentials = new UserCredentials2(user, password, domain, encrypted))
			using (credentials.Impersonate())
			{
				return StreamRead(path, out buf);
			}
		}

		public bool StreamWrite(string path, byte[] buf, string user, string password, string domain, bool encrypted)
		{
			using (UserCredentials2 credentials = new UserCredentials2(user, password, domain, encrypted))
			using (credentials.Impersonate())
			{
				return StreamWrite(path, buf);
			}
		}

		private static int NewFtp()
		{
			lock (ftpStates)
			{
				ftpStates[++lastFtpToken] = FtpState.Pending;
				return lastFtpToken;
			}
		}

		public int FtpDownload(string srcUri, string fileUri, string options, string user, string password, string domain, bool encrypted)
		{
			// Only records a Pending token; no FTP transfer is started. FtpStatus therefore
			// reports Pending until FtpAbort, with rate and percent at zero, whereas the engine's
			// host browser would move the file.
			return NewFtp();
		}

		public int FtpUpload(string fileUri, string destUri, string options, string user, string password, string domain, bool encrypted)
		{
			return NewFtp();
		}

		public void FtpAbort(int token)
		{
			lock (ftpStates)
			{
				if (ftpStates.ContainsKey(token))
					ftpStates[token] = FtpState.Aborted;
			}
		}

		public void FtpStatus(int token, out int state, out uint errCode, out int curRate, out int percent)
		{
			lock (ftpStates)
			{
				FtpState ftpState;
				state = (int)(ftpStates.TryGetValue(token, out ftpState) ? ftpState : FtpState.Unknown);
			}
			errCode = 0;
			curRate = percent = 0;
		}

		public void Dispose()
		{
		}
	}
}
