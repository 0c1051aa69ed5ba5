// Stand-in for the video engine's COM server MediaMgrSrv (the media manager). Kept plain, not the
// engine: volumes, bins and assets are only those it (or the controller and editors) made in
// Engine; queries list those as plain XML (<Results> of <Volume>, <Bin>, <Asset>, <Metadata>);
// anything else answers the type's empty value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Interop.MediaMgrSrv
{
	/// <summary>
	/// Serves the media-manager calls from the shared Engine store, taking Engine.Sync, directly or
	/// through Engine.Locked, around its reads and writes of that store. Each query files its
	/// matching XElements in this instance under a cookie from the static lastCookie, which Async
	/// also increments, so result and async cookies differ. GetXmlResults and GetResultPropertyEx
	/// page through a filed list, reading a negative start as 0 and a maxCount of 0 or less as no
	/// limit: start 2 and maxCount 0 over five entries give the last three. Invoke calls run at
	/// once, keeping each failure's uri and HResult for GetAsyncStatus and CloseAsyncOp.
	/// </summary>
	public interface IMediaMgr
	{
		object GetProperty(string uri, string propertyQuery);
		int EnumerateBins(string volume, ref int count);
		void SetTrimLimits(int trimExtraIn, int trimExtraOut);
		int SelectMetadata(string uri, ref int count);
		void DeleteBin(string volume, string bin);
		void CreateAssetFromXml(string uri, object xmlData);
		int SelectAssets(string query, ref int count);
		void RenameBin(string oldUri, string newBin);
		void GetCurrentBin(ref string volume, ref string bin);
		object CreateEditor(string uri);
		void CloseResults(int resultCookie);
		void CreateBin(string volume, string bin);
		void GetXmlChanges(int maxCount, ref int count, ref object xmlData);
		int EnumerateAssets(string volume, string bin, ref int count);
		void GetXmlResults(int resultCookie, int startIndex, int maxCount, ref int count, ref object xmlData);
		void GetRemoteHosts(ref object xmlData);
		void EmptyRecycleBin(string volume);
		bool BinExists(string uri);
		void IsValidAssetName(string assetName);
		object GetThumbnail(string uri);
		void GetAllMetadataTags(out int count, ref object xmlData);
		void DeleteAsset(string uri);
		void CopyAsset(string currentUri, string newUri);
		void AddMetadata(string uri, string tagName, object data);
		void RemoveMetadata(string uri, string extensionUuid);
		void MoveAsset(string oldUri, string newUri);
		void GetNumAssets(string volume, string bin, out int count);
		bool AssetExists(string uri);
		int SelectExtension(string uri, string query, ref int count);
		void RenameAsset(string oldUri, string newName);
		int EnumerateVolumes(ref int count);
		void SetCurrentBin(string volume, string bin);
		void IsValidBinName(string binName);
		object GetResultPropertyEx(int resultCookie, string propertyQuery, int startIndex, int maxCount, out int count);
	}

	public interface IMediaMgr2 : IMediaMgr
	{
		string GetXmlPermissions(string volume, string bin);
		void SetXmlPermissions(string volume, string bin, string xmlPermissions);
		bool CanChangePermissions(string volume, string bin);
		void RenameAssetEx(string oldUri, string newName, int userToken);
		void DeleteAssetEx(string uri, int userToken);
		int SelectAssetsEx(string query, ref int count, int userToken);
		void SetProperty(string propertySpec, object value);
		bool IsExploreBinSupported(string volume, string bin);
		bool IsRenameClipSupported(string volume, string bin);
		bool IsDeleteClipSupported(string volume, string bin);
	}

	public interface IMediaMgr3 : IMediaMgr2
	{
		int GetLastAsyncError(int asyncCookie, out string uri);
		int InvokeConsolidateMedia(string uri);
		int InvokeDeleteAll(string uri);
		int InvokeDeleteAssets(object uriList);
		int InvokeMoveAssets(object uriList, string newBinUri);
		int InvokeMoveBin(string oldUri, string newUri);
		int InvokeRenameBin(string oldUri, string newBin);
		void MoveBin(string oldUri, string newUri);
		int SelectAllAssets(string uri, string whereClause, out int count);
		int SelectAllBins(string uri, string whereClause, out int count);
		string UriToPath(string uri);
		void CloseAsyncOp(int asyncCookie, out object errList, out object errUriList);
		string GetAssetUri(string volume, string assetId);
		bool GetAsyncStatus(int asyncCookie, out int percentComplete, out string curUri, out int errCount);
		string GetBinUri(string volume, string binId);
	}

	public interface IMediaMgr4 : IMediaMgr3
	{
		int InvokeConsolidateMediaEx(object uriList);
	}

	public interface IMediaMgr5 : IMediaMgr4
	{
		object CreateEditorWithId(string uri, string id);
		string GetAccessRules(string uri);
		string GetAssetState(string uri, uint flags);
		object GetEditor(string uri, int openMode);
		int Select(string query, ref int count);
		void SetAccessRules(string uri, string xmlPermissions);
		void SqlExec(string sql);
	}

	public interface IMediaMgr6 : IMediaMgr5
	{
		object CreateEditorWithProperty(string uri, string propertySpec, object property);
	}

	public interface IAppServerLogOwner
	{
		void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken);
	}

	public interface IAppServerCredentials
	{
		void SetCredentials(string user, string password, string domain, bool encrypted);
	}

	// Result sets, async operations, the current bin and server properties belong to one instance.
	public class MediaMgrClass : MarshalByRefObject, IMediaMgr6, IAppServerLogOwner, IAppServerCredentials
	{
		private static int lastCookie;
		private static readonly char[] invalidNameChars = "\\/:*?\"<>|".ToCharArray();
		private readonly Dictionary<int, List<XElement>> results = new Dictionary<int, List<XElement>>();
		private readonly Dictionary<int, List<KeyValuePair<string, int>>> asyncOps = new Dictionary<int, List<KeyValuePair<string, int>>>();
		private readonly Dictionary<string, object> serverProps = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly List<string> sql = new List<string>();
		private string volume, bin;
		private string suite, user, app, appServerUuid, credUser, credDomain;

		private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		private int Results(IEnumerable<XElement> items, out int count)
		{
			lock (Engine.Sync)
			{
				List<XElement> l = items.ToList();
				results[++lastCookie] = l;
				count = l.Count;
				return lastCookie;
			}
		}

		private List<XElement> Slice(int resultCookie, int startIndex, int maxCount)
		{
			lock (Engine.Sync)
			{
				List<XElement> l;
				return results.TryGetValue(resultCookie, out l) ? l.Skip(Math.Max(startIndex, 0)).Take(maxCount > 0 ? maxCount : int.MaxValue).ToList() : new List<XElement>();
			}
		}

		private IEnumerable<XElement> AssetsUnder(string uri, string where) => Engine.Assets.Values.Where(a => Engine.Under(a.Uri, uri) && (string.IsNullOrEmpty(where) || a.Uri.IndexOf(where, StringComparison.OrdinalIgnoreCase) >= 0)).OrderBy(a => a.Uri).Select(a => a.ToXml());

		// A uri query lists the asset or the bin tree it names; other queries (SQL) are not evaluated.
		private int Query(string query, out int count) => Results(Engine.Locked(() => query != null && query.Contains("://") ? AssetsUnder(query, null).ToList() : new List<XElement>()), out count);

		private IEnumerable<XElement> MetadataOf(string uri, string tag) => Engine.NeedAsset(uri).Metadata.Where(m => string.IsNullOrEmpty(tag) || Is(m.Tag, tag))
			.Select(m => new XElement("Metadata", new XAttribute("id", m.Id), new XAttribute("tag", m.Tag), new XAttribute("uri", Engine.NeedAsset(uri).Uri), Engine.Text(m.Data) ?? ""));

		private bool BinKnown(string volume, string bin) => Engine.Locked(() => Engine.Bins.ContainsKey(Engine.BinUri(volume, bin)));

		private static void CheckName(string name, bool bin)
		{
			if (string.IsNullOrWhiteSpace(name) || name.Any(char.IsControl)
				|| (bin ? name.Split('/', '\\').Any(s => s.Length == 0 || s.IndexOfAny(invalidNameChars) >= 0) : name.IndexOfAny(invalidNameChars) >= 0))
			{
				throw new ArgumentException("invalid name: " + name);
			}
		}

		private static IEnumerable<string> Uris(object uriList) => uriList is string s ? new[] { s } : uriList is IEnumerable e ? e.Cast<object>().Select(Engine.Text) : new string[0];

		// Async operations are done at once; each failure is kept as (uri, HRESULT).
		private int Async(IEnumerable<string> uris, Action<string> op)
		{
			lock (Engine.Sync)
			{
				List<KeyValuePair<string, int>> errors = new List<KeyValuePair<string, int>>();
				foreach (string u in uris.ToList())
				{
					try
					{
						op(u);
					}
					catch (Exception ex)
					{
						errors.Add(new KeyValuePair<string, int>(u, ex.HResult));
					}
				}
				asyncOps[++lastCookie] = errors;
				return lastCookie;
			}
		}

		private List<KeyValuePair<string, int>> AsyncErrors(int asyncCookie)
		{
			lock (Engine.Sync)
			{
				List<KeyValuePair<string, int>> l;
				return asyncOps.TryGetValue(asyncCookie, out l) ? l : null;
			}
		}

		// IMediaMgr
		public object GetProperty(string uri, string propertyQuery) => Engine.Locked(() =>
		{
			object v;
			if (string.IsNullOrEmpty(uri))
			{
				return serverProps.TryGetValue(propertyQuery, out v) ? v : null;
			}
			Engine.Asset a = Engine.FindAsset(uri);
			Engine.Metadata m = a?.Metadata.FirstOrDefault(x => Is(x.Tag, propertyQuery));
			if (m != null)
			{
				return m.Data;
			}
			Engine.Bin b;
			XElement e = a != null ? a.ToXml() : Engine.Bins.TryGetValue(Engine.Norm(uri), out b) ? b.ToXml() : null;
			return (string)e?.Attribute(Engine.Name(propertyQuery));
		});

		public int EnumerateBins(string volume, ref int count) => Results(Engine.Locked(() => Engine.Bins.Values.Where(b => Is(b.Volume, volume)).OrderBy(b => b.Path).Select(b => b.ToXml()).ToList()), out count);

		public void SetTrimLimits(int trimExtraIn, int trimExtraOut)
		{
			SetProperty("trimExtraIn", trimExtraIn);
			SetProperty("trimExtraOut", trimExtraOut);
		}

		public int SelectMetadata(string uri, ref int count) => Results(Engine.Locked(() => MetadataOf(uri, null).ToList()), out count);

		public void DeleteBin(string volume, string bin) => Engine.Locked(() => Engine.DeleteBin(Engine.BinUri(volume, bin)));

		public void CreateAssetFromXml(string uri, object xmlData) => Engine.Locked(() => Engine.PutAsset(uri).Xml = Engine.Text(xmlData));

		public int SelectAssets(string query, ref int count) => Query(query, out count);

		public void RenameBin(string oldUri, string newBin) => Engine.Locked(() => Engine.MoveBin(oldUri, Engine.Sibling(oldUri, newBin)));

		public void GetCurrentBin(ref string volume, ref string bin)
		{
			lock (Engine.Sync)
			{
				volume = this.volume ?? "";
				bin = this.bin ?? "";
			}
		}

		public object CreateEditor(string uri) => new EditMgr.SimpleEditorClass(uri, 1, null);

		public void CloseResults(int resultCookie) => Engine.Locked(() => results.Remove(resultCookie));

		public void CreateBin(string volume, string bin) => Engine.Locked(() => Engine.AddBin(volume, bin));

		public void GetXmlChanges(int maxCount, ref int count, ref object xmlData)
		{
			count = 0;
			xmlData = "";
		}

		public int EnumerateAssets(string volume, string bin, ref int count)
		{
			string binUri = Engine.BinUri(volume, bin);
			return Results(Engine.Locked(() => Engine.Assets.Values.Where(a => Is(Engine.BinUri(a.Volume, a.Bin), binUri)).OrderBy(a => a.Name).Select(a => a.ToXml()).ToList()), out count);
		}

		public void GetXmlResults(int resultCookie, int startIndex, int maxCount, ref int count, ref object xmlData)
		{
			List<XElement> slice = Slice(resultCookie, startIndex, maxCount);
			count = slice.Count;
			xmlData = new XElement("Results", slice).ToString(SaveOptions.DisableFormatting);
		}

		public void GetRemoteHosts(ref object xmlData)
		{
			xmlData = new XElement("RemoteHosts").ToString();
		}

		public void EmptyRecycleBin(string volume)
		{
		}

		public bool BinExists(string uri) => Engine.Locked(() =>
		{
			string volume, path;
			Engine.Split(uri, out volume, out path);
			return path.Length == 0 ? Engine.Volumes.Contains(volume) : Engine.Bins.ContainsKey(Engine.Norm(uri));
		});

		public void IsValidAssetName(string assetName) => CheckName(assetName, false);

		public object GetThumbnail(string uri) => null;

		public void GetAllMetadataTags(out int count, ref object xmlData)
		{
			List<string> tags = Engine.Locked(() => Engine.Assets.Values.SelectMany(a => a.Metadata).Select(m => m.Tag).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(t => t).ToList());
			count = tags.Count;
			xmlData = new XElement("MetadataTags", tags.Select(t => new XElement("Tag", new XAttribute("name", t)))).ToString(SaveOptions.DisableFormatting);
		}

		public void DeleteAsset(string uri) => Engine.Locked(() => Engine.DeleteAsset(uri));

		public void CopyAsset(string currentUri, string newUri) => Engine.Locked(() => Engine.CopyAsset(currentUri, newUri, false));

		// A block with the same tag is replaced.
		public void AddMetadata(string uri, string tagName, object data) => Engine.Locked(() =>
		{
			Engine.Asset a = Engine.NeedAsset(uri);
			a.Metadata.RemoveAll(m => Is(m.Tag, tagName));
			a.Metadata.Add(new Engine.Metadata { Tag = tagName, Data = data });
		});

		public void RemoveMetadata(string uri, string extensionUuid) => Engine.Locked(() => Engine.NeedAsset(uri).Metadata.RemoveAll(m => Is(m.Id, extensionUuid)));

		public void MoveAsset(string oldUri, string newUri) => Engine.Locked(() => Engine.CopyAsset(oldUri, newUri, true));

		public void GetNumAssets(string volume, string bin, out int count)
		{
			string binUri = Engine.BinUri(volume, bin);
			count = Engine.Locked(() => Engine.Assets.Values.Count(a => Is(Engine.BinUri(a.Volume, a.Bin), binUri)));
		}

		public bool AssetExists(string uri) => Engine.Locked(() => Engine.FindAsset(uri) != null);

		public int SelectExtension(string uri, string query, ref int count) => Results(Engine.Locked(() => Engine.FindAsset(uri) == null ? new List<XElement>() : MetadataOf(uri, query).ToList()), out count);

		public void RenameAsset(string oldUri, string newName) => Engine.Locked(() => Engine.CopyAsset(oldUri, Engine.Sibling(oldUri, newName), true));

		public int EnumerateVolumes(ref int count) => Results(Engine.Locked(() => Engine.Volumes.Select(v => new XElement("Volume", new XAttribute("uri", v + "://"), new XAttribute("name", v))).ToList()), out count);

		public void SetCurrentBin(string volume, string bin) => Engine.Locked(() =>
		{
			this.volume = volume;
			this.bin = bin;
		});

		public void IsValidBinName(string binName) => CheckName(binName, true);

		public object GetResultPropertyEx(int resultCookie, string propertyQuery, int startIndex, int maxCount, out int count)
		{
			List<XElement> slice = Slice(resultCookie, startIndex, maxCount);
			count = slice.Count;
			return new XElement("Results", slice).ToString(SaveOptions.DisableFormatting);
		}

		// IMediaMgr2: permissions are kept per bin uri, as given.
		public string GetXmlPermissions(string volume, string bin) => GetAccessRules(Engine.BinUri(volume, bin));
		public void SetXmlPermissions(string volume, string bin, string xmlPermissions) => SetAccessRules(Engine.BinUri(volume, bin), xmlPermissions);
		public bool CanChangePermissions(string volume, string bin) => BinKnown(volume, bin);
		public void RenameAssetEx(string oldUri, string newName, int userToken) => RenameAsset(oldUri, newName);
		public void DeleteAssetEx(string uri, int userToken) => DeleteAsset(uri);
		public int SelectAssetsEx(string query, ref int count, int userToken) => Query(query, out count);
		public void SetProperty(string propertySpec, object value) => Engine.Locked(() => serverProps[propertySpec] = value);
		public bool IsExploreBinSupported(string volume, string bin) => BinKnown(volume, bin);
		public bool IsRenameClipSupported(string volume, string bin) => BinKnown(volume, bin);
		public bool IsDeleteClipSupported(string volume, string bin) => BinKnown(volume, bin);

		// IMediaMgr3
		public int GetLastAsyncError(int asyncCookie, out string uri)
		{
			KeyValuePair<string, int> last = AsyncErrors(asyncCookie)?.LastOrDefault() ?? default(KeyValuePair<string, int>);
			uri = last.Key ?? "";
			return last.Value;
		}

		public int InvokeConsolidateMedia(string uri) => Async(new[] { uri }, u => Engine.NeedAsset(u));
		public int InvokeDeleteAll(string uri) => Async(new[] { uri }, Engine.DeleteAsset);
		public int InvokeDeleteAssets(object uriList) => Async(Uris(uriList), Engine.DeleteAsset);
		public int InvokeMoveAssets(object uriList, string newBinUri) => Async(Uris(uriList), u => Engine.CopyAsset(u, Engine.Child(newBinUri, Engine.Leaf(u)), true));
		public int InvokeMoveBin(string oldUri, string newUri) => Async(new[] { oldUri }, u => Engine.MoveBin(u, newUri));
		public int InvokeRenameBin(string oldUri, string newBin) => Async(new[] { oldUri }, u => Engine.MoveBin(u, Engine.Sibling(u, newBin)));
		public void MoveBin(string oldUri, string newUri) => Engine.Locked(() => Engine.MoveBin(oldUri, newUri));
		public int SelectAllAssets(string uri, string whereClause, out int count) => Results(Engine.Locked(() => AssetsUnder(uri, whereClause).ToList()), out count);

		public int SelectAllBins(string uri, string whereClause, out int count)
		{
			return Results(Engine.Locked(() => Engine.Bins.Values.Where(b => (uri != null && uri.Contains("://") ? Engine.Under(b.Uri, uri) : Is(b.Volume, uri))
				&& (string.IsNullOrEmpty(whereClause) || b.Uri.IndexOf(whereClause, StringComparison.OrdinalIgnoreCase) >= 0)).OrderBy(b => b.Uri).Select(b => b.ToXml()).ToList()), out count);
		}

		public string UriToPath(string uri) => Engine.Locked(() => Engine.FindAsset(uri) != null || Engine.Bins.ContainsKey(Engine.Norm(uri)) ? Engine.Norm(uri) : "");

		public void CloseAsyncOp(int asyncCookie, out object errList, out object errUriList)
		{
			List<KeyValuePair<string, int>> errors = AsyncErrors(asyncCookie) ?? new List<KeyValuePair<string, int>>();
			errList = errors.Select(e => e.Value).ToArray();
			errUriList = errors.Select(e => e.Key).ToArray();
			Engine.Locked(() => asyncOps.Remove(asyncCookie));
		}

		public string GetAssetUri(string volume, string assetId) => Engine.Locked(() => Engine.Assets.Values.FirstOrDefault(a => Is(a.Volume, volume) && Is(a.Id, assetId))?.Uri ?? "");

		public bool GetAsyncStatus(int asyncCookie, out int percentComplete, out string curUri, out int errCount)
		{
			List<KeyValuePair<string, int>> errors = AsyncErrors(asyncCookie);
			percentComplete = errors == null ? 0 : 100;
			curUri = "";
			errCount = errors == null ? 0 : errors.Count;
			return errors != null;
		}

		public string GetBinUri(string volume, string binId) => Engine.Locked(() => Engine.Bins.Values.FirstOrDefault(b => Is(b.Volume, volume) && Is(b.Id, binId))?.Uri ?? "");

		// IMediaMgr4, IMediaMgr5, IMediaMgr6
		public int InvokeConsolidateMediaEx(object uriList) => Async(Uris(uriList), u => Engine.NeedAsset(u));
		public object CreateEditorWithId(string uri, string id) => new EditMgr.SimpleEditorClass(uri, 1, id);
		public string GetAccessRules(string uri) => Engine.Locked(() => Engine.Permissions.TryGetValue(Engine.Norm(uri), out string xml) ? xml : "");
		public string GetAssetState(string uri, uint flags) => "";
		public object GetEditor(string uri, int openMode) => new EditMgr.SimpleEditorClass(uri, openMode, null);
		public int Select(string query, ref int count) => Query(query, out count);
		public void SetAccessRules(string uri, string xmlPermissions) => Engine.Locked(() => Engine.Permissions[Engine.Norm(uri)] = xmlPermissions);
		public void SqlExec(string sql) => Engine.Locked(() => this.sql.Add(sql));

		public object CreateEditorWithProperty(string uri, string propertySpec, object property)
		{
			EditMgr.SimpleEditorClass editor = new EditMgr.SimpleEditorClass(uri, 1, null);
			editor.SetProperty(propertySpec, property);
			return editor;
		}

		// IAppServerLogOwner, IAppServerCredentials: kept, not checked.
		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			this.suite = suite;
			this.user = user;
			this.app = app;
			this.appServerUuid = appServerUuid;
		}

		public void SetCredentials(string user, string password, string domain, bool encrypted)
		{
			credUser = user;
			credDomain = domain;
		}
	}
}
