// Stand-in for the video engine's in-memory state shared by the stand-ins of its COM servers
// ControlSrv, ChanStatusSrv, EditMgr, EventServerLib and MediaMgrSrv. Kept plain, not the engine: it holds only
// what those stand-ins were told (volumes, bins, assets, channels, open editors) and nothing else.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Interop
{
	internal static class Engine
	{
		// One lock for all of it: remoting calls arrive on many threads.
		public static readonly object Sync = new object();
		public static readonly SortedSet<string> Volumes = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
		public static readonly Dictionary<string, Bin> Bins = new Dictionary<string, Bin>(StringComparer.OrdinalIgnoreCase);
		public static readonly Dictionary<string, Asset> Assets = new Dictionary<string, Asset>(StringComparer.OrdinalIgnoreCase);
		public static readonly Dictionary<string, string> Permissions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public static readonly Dictionary<string, Channel> Channels = new Dictionary<string, Channel>();
		public static readonly List<EditMgr.SimpleEditorClass> OpenEditors = new List<EditMgr.SimpleEditorClass>();

		public class Bin
		{
			public string Uri, Volume, Path, Id = NewId();
			public XElement ToXml() => new XElement("Bin", new XAttribute("uri", Uri), new XAttribute("id", Id), new XAttribute("volume", Volume), new XAttribute("name", Path));
		}

		public class Metadata
		{
			public string Id = NewId(), Tag;
			public object Data;
		}

		public class Asset
		{
			public string Uri, Volume, Bin, Name, Id = NewId(), Xml;
			public List<Metadata> Metadata = new List<Metadata>();
			public XElement ToXml() => new XElement("Asset", new XAttribute("uri", Uri), new XAttribute("id", Id), new XAttribute("volume", Volume), new XAttribute("bin", Bin), new XAttribute("name", Name));
		}

		public class Head
		{
			public string Uri, State = "idle";
			public bool UnderConstruction;
			public EditMgr.SimpleEditorClass Editor;
			public readonly Dictionary<string, object> Props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		}

		public class Channel
		{
			public string Key, Volume, Bin;
			public float X, Y, Scale;
			public readonly Dictionary<int, float[]> Registers = new Dictionary<int, float[]>();
			public readonly Dictionary<string, object> Props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			public readonly Dictionary<string, Head> Heads = new Dictionary<string, Head>();
			public EventServerLib.ScheduleEditorClass Schedule;
			// Kept by the ChanStatusSrv stand-in: its values by query name, and the monitor info.
			public readonly Dictionary<string, object> Status = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			public int[] Monitor;
			// The number of changes made to the channel, through a controller or a channel status object.
			public int Updates;

			public Head Head(string name)
			{
				Head h;
				if (!Heads.TryGetValue(name, out h))
				{
					Heads[name] = h = new Head();
				}
				return h;
			}

			// A head's "State", "Uri", a stored head setting, then a channel property; null for anything else.
			public object Query(string head, string query)
			{
				Head h = Head(head);
				object v;
				if (string.Equals(query, "State", StringComparison.OrdinalIgnoreCase))
				{
					return h.State;
				}
				if (string.Equals(query, "Uri", StringComparison.OrdinalIgnoreCase))
				{
					return h.Uri;
				}
				return h.Props.TryGetValue(query, out v) || Props.TryGetValue(query, out v) ? v : null;
			}
		}

		public static T Locked<T>(Func<T> f)
		{
			lock (Sync)
			{
				return f();
			}
		}

		public static void Locked(Action a)
		{
			lock (Sync)
			{
				a();
			}
		}

		public static string NewId() => Guid.NewGuid().ToString("B").ToUpperInvariant();

		public static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

		public static string Name(string name) => XmlConvert.EncodeLocalName(name);

		public static Channel GetChannel(string key)
		{
			Channel c;
			if (!Channels.TryGetValue(key, out c))
			{
				Channels[key] = c = new Channel { Key = key };
			}
			return c;
		}

		// "volume://bin/sub/name.ext": volume before "://", the rest is a path with '/' separators.
		public static bool Split(string uri, out string volume, out string path)
		{
			int i = uri == null ? -1 : uri.IndexOf("://", StringComparison.Ordinal);
			volume = i < 0 ? "" : uri.Substring(0, i);
			path = (i < 0 ? uri ?? "" : uri.Substring(i + 3)).Replace('\\', '/').Trim('/');
			return i >= 0;
		}

		public static string Norm(string uri)
		{
			string volume, path;
			return Split(uri, out volume, out path) ? volume + "://" + path : path;
		}

		public static string BinUri(string volume, string bin)
		{
			return Norm(volume + "://" + bin);
		}

		public static string Leaf(string uri)
		{
			string n = Norm(uri);
			return n.Substring(n.LastIndexOf('/') + 1);
		}

		public static string Sibling(string uri, string name)
		{
			string n = Norm(uri);
			return n.Substring(0, n.LastIndexOf('/') + 1) + name;
		}

		public static string Child(string parentUri, string name)
		{
			string p = Norm(parentUri);
			return p.Length == 0 ? name : Norm(p + "/" + name);
		}

		// True when uri is root itself or lies below it.
		public static bool Under(string uri, string root)
		{
			string r = Norm(root);
			return string.Equals(uri, r, StringComparison.OrdinalIgnoreCase)
				|| uri.StartsWith(r.EndsWith("://", StringComparison.Ordinal) ? r : r + "/", StringComparison.OrdinalIgnoreCase);
		}

		public static void AddBin(string volume, string bin)
		{
			Volumes.Add(volume);
			string path = "";
			foreach (string part in (bin ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				path = path.Length == 0 ? part : path + "/" + part;
				string uri = BinUri(volume, path);
				if (!Bins.ContainsKey(uri))
				{
					Bins[uri] = new Bin { Uri = uri, Volume = volume, Path = path };
				}
			}
		}

		public static Asset FindAsset(string uri)
		{
			Asset a;
			return uri != null && Assets.TryGetValue(Norm(uri), out a) ? a : null;
		}

		public static Asset NeedAsset(string uri) => FindAsset(uri) ?? throw new ArgumentException("asset not found: " + uri);

		// Makes the asset (and its volume and bin) if it is not there yet.
		public static Asset PutAsset(string uri)
		{
			Asset a = FindAsset(uri);
			if (a == null)
			{
				a = new Asset();
				Place(a, uri);
			}
			return a;
		}

		// Gives the asset a new uri, keeping its id and content.
		public static void Place(Asset a, string uri)
		{
			string volume, path;
			bool isUri = Split(uri, out volume, out path);
			if (a.Uri != null)
			{
				Assets.Remove(a.Uri);
			}
			a.Uri = Norm(uri);
			a.Volume = volume;
			a.Name = Leaf(a.Uri);
			a.Bin = path.Length > a.Name.Length ? path.Substring(0, path.Length - a.Name.Length - 1) : "";
			if (isUri)
			{
				AddBin(volume, a.Bin);
			}
			Assets[a.Uri] = a;
		}

		// An asset copied or moved to a bin keeps its name; otherwise newUri names the asset.
		public static string Target(string currentUri, string newUri)
		{
			string volume, path;
			Split(newUri, out volume, out path);
			return Bins.ContainsKey(Norm(newUri)) || path.Length == 0 || newUri.EndsWith("/", StringComparison.Ordinal) ? Child(newUri, Leaf(currentUri)) : Norm(newUri);
		}

		public static string CopyAsset(string currentUri, string newUri, bool move)
		{
			Asset a = NeedAsset(currentUri);
			string target = Target(currentUri, newUri);
			if (FindAsset(target) != null)
			{
				throw new ArgumentException("asset already exists: " + target);
			}
			if (move)
			{
				Place(a, target);
			}
			else
			{
				Asset c = new Asset { Xml = a.Xml };
				c.Metadata.AddRange(a.Metadata.Select(m => new Metadata { Tag = m.Tag, Data = m.Data }));
				Place(c, target);
			}
			return target;
		}

		public static void DeleteAsset(string uri)
		{
			Assets.Remove(NeedAsset(uri).Uri);
		}

		public static void MoveBin(string oldUri, string newUri)
		{
			string from = Norm(oldUri), to = Norm(newUri);
			if (!Bins.ContainsKey(from))
			{
				throw new ArgumentException("bin not found: " + oldUri);
			}
			foreach (Bin b in Bins.Values.Where(b => Under(b.Uri, from)).ToList())
			{
				Bins.Remove(b.Uri);
				string volume, path;
				Split(to + b.Uri.Substring(from.Length), out volume, out path);
				AddBin(volume, path);
			}
			foreach (Asset a in Assets.Values.Where(a => Under(a.Uri, from)).ToList())
			{
				Place(a, to + a.Uri.Substring(from.Length));
			}
		}

		public static void DeleteBin(string binUri)
		{
			string from = Norm(binUri);
			if (!Bins.ContainsKey(from))
			{
				throw new ArgumentException("bin not found: " + binUri);
			}
			foreach (string key in Bins.Keys.Where(k => Under(k, from)).ToList())
			{
				Bins.Remove(key);
			}
			foreach (string key in Assets.Keys.Where(k => Under(k, from)).ToList())
			{
				Assets.Remove(key);
			}
		}

		// The clip content an editor works on: what was saved for the asset, else an empty clip.
		public static XElement LoadClip(string uri)
		{
			Asset a = FindAsset(uri);
			if (a != null && a.Xml != null)
			{
				return XElement.Parse(a.Xml);
			}
			return new XElement("Clip", new XAttribute("uri", uri ?? ""), new XAttribute("name", uri == null ? "" : Leaf(uri)));
		}

		public static void SaveClip(string uri, XElement clip)
		{
			PutAsset(uri).Xml = clip.ToString(SaveOptions.DisableFormatting);
		}
	}
}
