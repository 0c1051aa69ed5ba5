using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace IxmeZo.Mseries.MediaMgr
{
    public class MediaMgr : MarshalByRefObject, IDisposable, IMediaMgrRemote, IMediaMgr, IMediaMgr2, IMediaMgr3, IMediaMgr4, IMediaMgr5, IMediaMgr6
    {
        string suite;
        string user;
        string app;
        string appServerUuid;
        int chanMask;

        ILease ilease;

        Interop.AppServerLog.AppServerLog _appServerLog;
        Interop.AppServerLog.IAppServerLog _iappServerLog;

        Interop.MediaMgrSrv.IMediaMgr imediaMgr;
        Interop.MediaMgrSrv.IMediaMgr2 imediaMgr2;
        Interop.MediaMgrSrv.IMediaMgr3 imediaMgr3;
        Interop.MediaMgrSrv.IMediaMgr4 imediaMgr4;
        Interop.MediaMgrSrv.IMediaMgr5 imediaMgr5;
        Interop.MediaMgrSrv.IMediaMgr6 imediaMgr6;

        bool disposed = false;
        string clientHostName;

        private static PerformanceCounter _MediaMgrInstances = null;

        private List<IDisposable> _openEditorList = new List<IDisposable>();

        private IxmeZo.Mseries.Security.UserCredentials2 _userCredentials = null;
        private Object _editorLock = new Object();
        private Object _serverLock = new Object();
        private Object _mediaMgrLock = new Object();
        private Dictionary<string, Connection> _remoteServerMap = new Dictionary<string, Connection>();

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hndl);

        public MediaMgr(string suite, string app, string appServerUuid, IxmeZo.Mseries.Security.UserCredentials2 uc)
        {
            _appServerLog = new Interop.AppServerLog.AppServerLog();
            _iappServerLog = _appServerLog;

            imediaMgr = new Interop.MediaMgrSrv.MediaMgrClass();
            imediaMgr2 = (Interop.MediaMgrSrv.IMediaMgr2)imediaMgr;
            imediaMgr3 = (Interop.MediaMgrSrv.IMediaMgr3)imediaMgr;
            imediaMgr4 = (Interop.MediaMgrSrv.IMediaMgr4)imediaMgr;
            imediaMgr5 = (Interop.MediaMgrSrv.IMediaMgr5)imediaMgr;
            imediaMgr6 = (Interop.MediaMgrSrv.IMediaMgr6)imediaMgr;

            _userCredentials = uc;

            Interop.MediaMgrSrv.IAppServerLogOwner log = (Interop.MediaMgrSrv.IAppServerLogOwner)imediaMgr;
            log.SetOwnerInfo(suite, uc.Name, app, appServerUuid, 0, 0);

            Interop.MediaMgrSrv.IAppServerCredentials ac = (Interop.MediaMgrSrv.IAppServerCredentials)imediaMgr;
            ac.SetCredentials(uc.User, uc.Password, uc.Domain, true);

            this.suite = suite;
            this.user = uc.Name;
            this.app = app;
            this.appServerUuid = appServerUuid;
            this.chanMask = 0;
            InitializeLifetimeService();

            try
            {
                if (PerformanceCounterCategory.Exists("IxmeZo AppService"))
                {
                    if (_MediaMgrInstances == null)
                    {
                        _MediaMgrInstances = new PerformanceCounter("IxmeZo AppService", "MediaMgr instances", false);
                    }
                    _MediaMgrInstances.Increment();
                }
            }
            catch(Exception ex)
            {
                string msg = "MediaMgr: " + ex.Message;
                _appServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, msg);
            }
        }

        ~MediaMgr()
        {
            Dispose(false);
        }

        public override object InitializeLifetimeService()
        {
            if(ilease == null)
            {
                ilease = (ILease)base.InitializeLifetimeService();
                ilease.Register(new IxmeZo.Utility.ServerUtil.DisposingSponsor(this));
            }

            return ilease;
        }

        public string ClientHostName
        {
            get { return clientHostName; }
            set { clientHostName = value; }
        }

        public IxmeZo.Mseries.Security.UserCredentials2 UserCredentials
        {
            set { _userCredentials = value; }
        }

        public void FailConnection(string server)
        {
        }

        #region Disposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            if(!disposed)
            {
                string str = string.Empty;
                if(disposeManagedResources)
                {
                    // clean up remote connections
                    try
                    {
                        int i = 0;
                        int count = _remoteServerMap.Count;
                        while(_remoteServerMap.Count > 0 && i < count)
                        {
                            // free the first one
                            string s = System.Linq.Enumerable.First(_remoteServerMap.Keys);
                            try
                            {
                                _remoteServerMap[s].Dispose();
                            }
                            catch
                            { }
                            _remoteServerMap.Remove(s);
                            i++;
                        }

                        _remoteServerMap.Clear();

                        i = 0;

                        // free the editors
                        lock (_editorLock)
                        {
                            // make a copy so we can iterate over it without worrying about changes to the list
                            List<IDisposable> editors = new List<IDisposable>();
                            foreach (IDisposable editor in _openEditorList)
                            {
                                editors.Add(editor);
                            }
                            _openEditorList.Clear();
                            foreach (IDisposable editor in editors)
                            {
                                try
                                {
                                    editor.Dispose();
                                }
                                catch
                                { }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        str = string.Format("MediaMgr.cs::Dispose() Exception cleaning up resources.. {0}", ex.Message);
                        _appServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, str);
                        str = string.Format("MediaMgr.cs::Dispose() Exception cleaning up resources.. {0}", ex.StackTrace);
                        _appServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, str);
                    }

                    lock (_mediaMgrLock)
                    {
                        _appServerLog = null;
                        _iappServerLog = null;
                        // Break circular reference. Needed to break CCW and RCW                    
                        this.imediaMgr = this.imediaMgr2 = this.imediaMgr3 = this.imediaMgr4 = this.imediaMgr5 = this.imediaMgr6 = null;
                    }
            
                    suite = null;
                    user = null;
                    app = null;
                    appServerUuid = null;
                    if (_MediaMgrInstances != null && _MediaMgrInstances.RawValue > 0)
                    {
                        _MediaMgrInstances.Decrement();
                    }
                }
                disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Gets a custom property from the server object. Unlike GetProperty() which only handles specific
        /// types, GetProperty2() handles any type of object. The query is specified as a URI using the following syntax:
        /// volume://bin/file.ext.<propertyName>[<index>]
        /// Do not specify any part of the URI that isn’t necessary for the query. For example, do not specify the .xxx
        /// after the file name unless you intend to operate on that specific file.
        /// </summary>
        public object GetProperty(string uri, string propertyQuery)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.GetProperty(uri, propertyQuery);
            }
        }

        /// <summary>
        /// Enumerates the bin containers located in a specified volume, including the Recycle Bin.
        /// Returns a cookie that identifies the query so that the application can retrieve the results
        /// using GetResultProperty. To retrieve the results for media, access the PlayList and PropertyList
        /// properties. When the application is finished with the query, it needs to call CloseResults to free up the resource.
        /// </summary>
        /// <param name="volume">The content volume to query. Specify “default” to query the default content volume. </param>
        /// <param name="count">The number of bins found as a result of the query. If the query fails, no count is returned. </param>
        public int EnumerateBins(string volume, ref int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.EnumerateBins(volume, ref count);
            }
        }

        /// <summary>
        /// SetTrimLimits defines the maximum number of extra frames that can be trimmed from the edited clip.
        /// (See Trim.) By default, extra frames can’t be trimmed, regardless of how many the clip contains.
        /// Call this function to allow the end user to add extra frames to the edited clip when a Trim is performed.
        /// Then, when the clip is saved to a bin, it will contain the specified extra frames beyond the outpoints
        /// (or inpoints) selected when the Trim was performed.
        /// Either trimExtraIn or trimExtraOut can be zero to specify no limit on the extra frames that can be trimmed
        /// from the edited clip. A negative value for trimExtraIn or trimExtraOut is invalid and results in an error.
        /// </summary>
        public void SetTrimLimits(int trimExtraIn, int trimExtraOut)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.SetTrimLimits(trimExtraIn, trimExtraOut);
            }
        }

        /// <summary>
        /// Gets a list of unique metadata tags that exist in an asset or search result.
        /// A metadata tag identifies a specific block of metadata information. Use this function on an asset
        /// when you want to determine the various metadata tags the asset contains. If an existing query is
        /// already open for a given asset, it is better to use it instead of working with the asset directly.
        /// The URI of a PlayList element cannot be used as input.
        /// For each metadata tag found, the application can call GetProperty with the following property query: asset.metadata.tag_list[_n_]
        /// </summary>
        public int SelectMetadata(string uri, ref int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.SelectMetadata(uri, ref count);
            }
        }

        /// <summary>
        /// Deletes the specified bin including all assets and sub-bins within it.
        /// MediaMgr only allows this function when there are no open channels or editors and no other active queries.
        /// To avoid errors, close all open assets before calling this function
        /// </summary>
        public void DeleteBin(string volume, string bin)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.DeleteBin(volume, bin);
            }
        }

        /// <summary>
        /// Creates a new clip from JATV formatted XML data. The asset URI specifies the new asset name and also its
        /// corresponding volume and bin. If there is already an asset with the given URI, the existing data is replaced
        /// with the given XML data. The XML string must not have leading or trailing blanks.
        /// XML format is fully documented by Closed Captioning
        /// </summary>
        public void CreateAssetFromXml(string uri, string xmlData)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.CreateAssetFromXml(uri, xmlData);
            }
        }

        /// <summary>
        /// Searches for clips and bins in a specified container and any of its sub-bins that match a given filter option.
        /// Returns a cookie that identifies the query so that the application can retrieve the results using GetResultProperty.
        /// To retrieve the results for media, access the PlayList and PropertyList properties.
        /// When the application is finished with the query, it needs to call CloseResults to free up the resource.
        /// </summary>
        /// <param name="query">Specify a URI or a query in SQL syntax</param>
        /// <param name="count">The number of assets found as a result of the query. If the query fails, no count is returned. </param>
        public int SelectAssets(string query, ref int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.SelectAssets(query, ref count);
            }
        }

        /// <summary>
        /// Renames the specified bin. For the duration of the call, a bin “clipboard” is in effect for the Bin object
        /// and all other Bin objects open at the same time, allowing cross-bin copy and paste operations to work.
        /// </summary>
        public void RenameBin(string oldUri, string newBin)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.RenameBin(oldUri, newBin);
            }
        }

        /// <summary>
        /// Gets the uri for the current bin. If successful, the returned URI is composed of a volume and bin.
        /// </summary>
        public void GetCurrentBin(ref string volume, ref string bin)
        {
            lock (_mediaMgrLock)
            {
                volume = bin = null;
                this.imediaMgr.GetCurrentBin(ref volume, ref bin);
            }
        }

        /// <summary>
        /// Creates an asset in memory from a clip in a bin on the server. Use an editor to review and edit the asset,
        /// or add metadata and extensions. Call Save or SaveAs on the editor to save the asset to a bin on the server.
        /// </summary>
        public IxmeZo.Mseries.Editor.ISimpleEditor CreateEditor(string uri)
        {
            lock (_mediaMgrLock)
            {
                Interop.EditMgr.ISimpleEditor se = (Interop.EditMgr.ISimpleEditor)this.imediaMgr.CreateEditor(uri);

                // set this up.
                Interop.EditMgr.IAppServerLogOwner log = (Interop.EditMgr.IAppServerLogOwner)se;
                log.SetOwnerInfo(suite, user, app, appServerUuid, chanMask, 0);
                IxmeZo.Mseries.Editor.Editor editor = new Editor.Editor(se, this);
                editor.ClientHostName = clientHostName;
                editor.UserCredentials = _userCredentials;
                return editor;
            }
        }

        /// <summary>
        /// Releases the resources associated with a successful call to SelectAssets.
        /// This function must be called once for each successful call to queries such as SelectAssets, EnumerateVolumes, etc.
        /// </summary>
        public void CloseResults(int resultCookie)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.CloseResults(resultCookie);
            }
        }

        /// <summary>
        /// Creates a new, empty bin.
        /// </summary>
        public void CreateBin(string volume, string bin)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.CreateBin(volume, bin);
            }
        }

        /// <summary>
        /// Returns a listing of all clips that have changed since the last time you called GetXmlChanges;
        /// metadata changes are ignored and not included in the returned information.
        /// XML format is fully documented by Closed Captioning
        /// </summary>
        public void GetXmlChanges(int maxCount, ref int count, out string xmlData)
        {
            lock (_mediaMgrLock)
            {
                object xmloutobj = string.Empty;
                try
                {
                    this.imediaMgr.GetXmlChanges(maxCount, ref count, ref xmloutobj);
                }
                catch (Exception ex)
                {
                    xmloutobj = string.Empty;
                    string msg = string.Empty;
                    msg = string.Format("GetXmlChanges() from '{0}' App '{1}' suite '{2}' Message '{3}'",
                        user, app, suite, ex.Message);
                    _appServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, msg);
                }
                xmlData = (string)xmloutobj;
            }
        }

        /// <summary>
        /// Enumerates the clips (assets) in the specified bin. Returns a cookie that identifies the query so that the
        /// application can retrieve the results using GetResultProperty. To retrieve the results for media, access the
        /// PlayList and PropertyList properties. When the application is finished with the query, it needs to call
        /// CloseResults to free up the resource.
        /// </summary>
        /// <param name="volume">The content volume that contains the bin. Specify “default” to query the default content volume. </param>
        /// <param name="bin">The bin or sub-bin to query. The function enumerates all clips in the specified bin. Specify “recycle bin” to query the recycle bin within the specified volume. </param>
        /// <param name="count">The number of assets found as a result of the query. If the query fails, no count is returned. </param>
        public int EnumerateAssets(string volume, string bin, ref int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.EnumerateAssets(volume, bin, ref count);
            }
        }

        /// <summary>
        /// Gets asset and bin information in JATV-standard XML format after SelectAssets or EnumerateBins function returns successfully.
        /// XML format is fully documented by Closed Captioning
        /// </summary>
        public void GetXmlResults(int resultCookie, int startIndex, int maxCount, ref int count, out string xmlData)
        {
            lock (_mediaMgrLock)
            {
                object xmlOut = "";
                this.imediaMgr.GetXmlResults(resultCookie, startIndex, maxCount, ref count, ref xmlOut);
                xmlData = (string)xmlOut;
            }
        }

        /// <summary>
        /// Gets remote hosts in JATV-standard XML format  local host.
        /// XML format is fully documented by Closed Captioning
        /// </summary>
        public void GetRemoteHosts(out string xmlData)
        {
            lock (_mediaMgrLock)
            {
                object xmlOut = "";
                this.imediaMgr.GetRemoteHosts(ref xmlOut);
                xmlData = (string)xmlOut;
            }
        }

        /// <summary>
        /// Deletes the contents of the recycle bin.
        /// </summary>
        public void EmptyRecycleBin(string volume)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.EmptyRecycleBin(volume);
            }
        }

        /// <summary>
        /// Tests whether the specified bin exists.
        /// Returns true if the bin exists, otherwise returns false.
        /// </summary>
        public bool BinExists(string uri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.BinExists(uri);
            }
        }

        /// <summary>
        /// Tests whether the specified clip name is valid.
        /// </summary>
        public void IsValidAssetName(string assetName)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.IsValidAssetName(assetName);
            }
        }

        /// <summary>
        /// Gets an image from an asset or bin thumbnail.
        /// </summary>
        public object GetThumbnail(string uri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.GetThumbnail(uri);
            }
        }

        /// <summary>
        /// Gets all metadata tags including any subtags in JATV-standard XML format.
        /// </summary>
        public void GetAllMetadataTags(out int count, out string xmlData)
        {
            lock (_mediaMgrLock)
            {
                object xmlOut = "";
                this.imediaMgr.GetAllMetadataTags(out count, ref xmlOut);
                xmlData = (string)xmlOut;
            }
        }

        /// <summary>
        /// Deletes clip from a bin. The clip must have been previously opened (SelectAssets or EnumerateAssets)
        /// on order to determine its URI, URI can be obtained from the Playlist using GetProperty.
        /// No more than high water mark (3) media objects at a time can access a single clip including any channels,
        /// editors, or queries, all of which open the media object used to access the clip.
        /// (If you attempt to access more media objects, Media Manager returns 0x80045211 and refuses those calls.)
        /// </summary>
        public void DeleteAsset(string uri)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.DeleteAsset(uri);
            }
        }

        /// <summary>
        /// Copies an asset to a new bin or volume. Bin and asset names may change if the destination (bin, or volume)
        /// already contain an asset by that name. Relative asset names are ok. If there is a conflict a mu will be
        /// added at the end of the asset name until no conflict occurs.  The path naming is the delimited with "//"
        /// Example:  EMCB://Default/EDIT/RENDERED/NEWS with audio.drp  The volume of the new bin must exist.
        /// </summary>
        public void CopyAsset(string currentUri, string newUri)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.CopyAsset(currentUri, newUri);
            }
        }

        /// <summary>
        /// Adds or replaces a metadata block to a clip with the specified tagName. AddMetadata has no more than
        /// one successful call per transaction. The “data” parameter is converted to XML as defined by the spec
        /// XML format is fully documented by Closed Captioning
        /// </summary>
        public void AddMetadata(string uri, string tagName, object data)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.AddMetadata(uri, tagName, data);
            }
        }

        /// <summary>
        /// Removes a metadata block from a clip. The asset URI, volume and bin specify the clip to access.
        /// The asset name portion of the URI specifies the file name (point file) of the clip. The extension uuid
        /// specifies Closed Captioning extension to remove.
        /// </summary>
        public void RemoveMetadata(string uri, string extensionUuid)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.RemoveMetadata(uri, extensionUuid);
            }
        }

        /// <summary>
        /// Renames an asset inside a bin or moves an asset to a different bin
        /// </summary>
        public void MoveAsset(string oldUri, string newUri)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.MoveAsset(oldUri, newUri);
            }
        }

        /// <summary>
        /// Gets the number of assets in a given bin.
        /// </summary>
        public void GetNumAssets(string volume, string bin, out int count)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.GetNumAssets(volume, bin, out count);
            }
        }

        /// <summary>
        /// Tests whether an asset exists, Returns true if an asset exists, otherwise returns false.
        /// </summary>
        public bool AssetExists(string uri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.AssetExists(uri);
            }
        }

        /// <summary>
        /// Gets a list of all extensions from clips or bins. Returns a cookie that identifies the query so that the
        /// application can retrieve the results using GetResultProperty. To retrieve the results for media, access the
        /// PlayList and PropertyList properties. When the application is finished with the query, it needs to call
        /// CloseResults to free up the resource. The caller must specify a file (point file) as part of the URI.
        /// You may not query a volume or bin name. Illegal URIs will return an error or return 0 results.
        /// The specified file does not have to exist, it will return 0 matches if no file is found.
        /// </summary>
        /// <param name="query">A media manager uri</param>
        public int SelectExtension(string uri, string query, ref int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.SelectExtension(uri, query, ref count);
            }
        }

        /// <summary>
        /// Renames a clip in a bin on the M-SERIES Server.
        /// </summary>
        public void RenameAsset(string oldUri, string newName)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.RenameAsset(oldUri, newName);
            }
        }

        /// <summary>
        /// Enumerates the M-SERIES system’s content volumes. Returns a cookie that identifies the query so that the
        /// application can retrieve the results using GetResultProperty. To retrieve the results for media, access the
        /// PlayList and PropertyList properties. When the application is finished with the query, it needs to call
        /// CloseResults to free up the resource.
        /// </summary>
        /// <param name="count">The number of asset found as a result of the query. If the query fails, no count is returned. </param>
        public int EnumerateVolumes(ref int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr.EnumerateVolumes(ref count);
            }
        }

        /// <summary>
        /// Sets the current working bin.
        /// If a new current bin is set, then client of this API will get the Open options from last time, otherwise,
        /// it will set to default (ie. Read-only), when situation takes place that the same client open the same bin
        /// to edit, he should set the current bin to null first and then re-open the bin to get edit right.
        /// </summary>
        /// <param name="bin">
        /// The bin portion of the URI. This portion of the URI can specify a container within a
        /// bin to open. Separate each bin name with a “\“(back slash) character
        /// </param>
        public void SetCurrentBin(string volume, string bin)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.SetCurrentBin(volume, bin);
            }
        }

        /// <summary>
        /// Tests whether the specified bin name is valid.
        /// </summary>
        public void IsValidBinName(string binName)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr.IsValidBinName(binName);
            }
        }

        /// <summary>
        /// Gets a property from a query.
        /// Valid property queries include: PlayList, PropertyList, count, type
        /// A PlayList result contains the same data as a search for a single clip or bin with the SelectAssets or
        /// EnumerateAssets method. For more information, see XML formatting.
        /// </summary>
        public void GetResultProperty(int resultCookie, string propertyQuery, int
            startIndex, int maxCount, out int count, out object data)
        {
            lock (_mediaMgrLock)
            {
                count = 0;
                data = this.imediaMgr.GetResultPropertyEx(resultCookie, propertyQuery, startIndex, maxCount, out count);
            }
        }

        /// <summary>
        /// Gets the security settings of a volume or bin
        /// </summary>
        /// <param name="volume">Volume name</param>
        /// <param name="bin">Bin name</param>
        public void GetXmlPermissions(string volume, string bin, out string xmlPermissions)
        {
            lock (_mediaMgrLock)
            {
                xmlPermissions = this.imediaMgr2.GetXmlPermissions(volume, bin);
            }
        }

        /// <summary>
        /// Sets the security settings of a volume or bin
        /// </summary>
        public void SetXmlPermissions(string volume, string bin, string xmlPermissions)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr2.SetXmlPermissions(volume, bin, xmlPermissions);
            }
        }

        /// <summary>
        /// Used to query users to determine if they can change permissions for a volume or bin
        /// </summary>
        /// <param name="volume">Volume name</param>
        /// <param name="bin">Bin name</param>
        public bool CanChangePermissions(string volume, string bin)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr2.CanChangePermissions(volume, bin);
            }
        }

        /// <summary>
        /// Used to query users to determine if they can explore or open a bin
        /// </summary>
        /// <param name="volume">Volume name</param>
        /// <param name="bin">Bin name</param>
        public bool IsExploreBinAllowed(string volume, string bin)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr2.IsExploreBinSupported(volume, bin);
            }
        }

        /// <summary>
        /// Used to query users to determine if they can rename a clip
        /// </summary>
        /// <param name="volume">Volume name</param>
        /// <param name="bin">Bin name</param>
        public bool IsRenameClipAllowed(string volume, string bin)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr2.IsRenameClipSupported(volume, bin);
            }
        }

        /// <summary>
        /// Used to query users to determine if they can delete a clip from a bin
        /// </summary>
        /// <param name="volume">Volume name</param>
        /// <param name="bin">Bin name</param>
        public bool IsDeleteClipAllowed(string volume, string bin)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr2.IsDeleteClipSupported(volume, bin);
            }
        }

        public string HostName
        {
            get { return Dns.GetHostName(); }
        }

        /// <summary>
        /// Opens a modal dialog that allows users to change security settings of a volume or bin
        /// </summary>
        /// <param name="volume">Volume name</param>
        /// <param name="binName">Bin name</param>
        /// <param name="host">Instance of Mseries app</param>
        /// <param name="suiteName">Mseries suit name</param>
        /// <param name="app">Appservice name</param>
        public void ShowPermissionsDialog(string volume, string binName, string host, string suiteName, string app)
        {
            // NOP
        }

        /// <summary>
        /// Checks the specified user name or SID to see if it is an account on the system
        /// </summary>
        /// <param name="user">The user name or SID of the account to be verified</param>
        /// <param name="isSID">true if the user parameter is a SID; otherwise it is presumed to be a user name</param>                
        public bool CheckForValidAccount(string user, bool isSID)
        {
            IxmeZo.Mseries.AccountValidation.AccountValidation av = new IxmeZo.Mseries.AccountValidation.AccountValidation(user, isSID);
            av.CheckAccount();
            return av.IsValidAccount;
        }

        /// <summary>
        /// Specifies the user account ID of the current client application when performing a rename operation. 
        /// The account ID can identify an operating system user, such as a Windows domain owner. 
        /// For an operating system account that represents either a user or domain, 
        /// the Media Manager processes user and domain security restrictions.
        /// </summary>
        public void RenameAssetEx(string oldUri, string newName, int userToken)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr2.RenameAssetEx(oldUri, newName, userToken);
            }
        }

        /// <summary>
        /// Deletes a clip in a bin on the M-SERIES Server.
        /// Specifies an operating system user to be used in security checking.
        /// </summary>
        public void DeleteAssetEx(string uri, int userToken)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr2.DeleteAssetEx(uri, userToken);
            }
        }

        /// <summary>
        /// The method searches for clips and bins in a specified container and any of its sub-bins that match a given filter option.
        /// Returns a cookie that identifies the query so that the application can retrieve the results using GetResultProperty.
        /// To retrieve the results for media, access the PlayList and PropertyList properties.
        /// When the application is finished with the query, it needs to call CloseResults to free up the resource.
        /// </summary>
        /// <param name="query">Specify a URI or a query in SQL syntax</param> 
        /// <param name="count">The number of assets found as a result of the query. If the query fails, no count is returned.</param>                
        public int SelectAssetsEx(string query, ref int count, int userToken)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr2.SelectAssetsEx(query, ref count, userToken);
            }
        }

        /// <summary>
        /// Some Media Manager clients expect an explicit list of all users who have set permissions and the
        /// corresponding access rights. This method returns an xml string that conforms to this specification.
        /// This method will take the xml string that comes back from a call to an newly implemented IMediaMgr
        /// method GetXmlPermissions and cuts that back to the xml format that Switcher expects. Some data gets
        /// stripped because, for instance, earlier Switcher releases did not support Denies. The return string
        /// can then be placed in the string returned from a call to ClipApp::GetProperty where propertyName is
        /// “editor_permissions”.
        /// </summary>
        private string Reserialize(string xmlPermissions)
        {
            if (xmlPermissions == "")
            {
                return "";
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlPermissions);

            XmlNodeList nodes = doc.SelectNodes("Security/Permissions/Entity");

            StringWriter stringWriter = new System.IO.StringWriter();
            XmlTextWriter textWriter = new XmlTextWriter(stringWriter);
            textWriter.WriteStartDocument();
            textWriter.Formatting = Formatting.Indented;

            textWriter.WriteStartElement("Security");
            textWriter.WriteStartElement("Permissions");

            foreach (XmlNode n in nodes)
            {
                XmlNodeReader nr = new XmlNodeReader(n);
                nr.MoveToContent();
                nr.MoveToAttribute("User");
                bool isSID = true;
                //verify local
                string user = nr.Value;
                string[] nameContents = user.Split('\\');
                string searchName = nameContents[nameContents.Length - 1];

                // an account name (local or of a domain) is no SID
                if (nameContents.Length == 2)
                {
                    isSID = false;
                }

                bool found = CheckForValidAccount(user, isSID);
                if (!found)
                {
                    if (nameContents.Length == 2)
                    {
                        found = CheckForValidAccount("BUILTIN\\" + nameContents[1], isSID);
                    }
                    if (!found)
                        continue;
                }

                nr.MoveToAttribute("FullAllow");
                bool fullAllow = nr.Value == "1" ? true : false;

                nr.MoveToAttribute("FullDeny");
                bool fullDeny = nr.Value == "1" ? true : false;

                nr.MoveToAttribute("ExploreAllow");
                bool exploreAllow = nr.Value == "1" ? true : false;

                nr.MoveToAttribute("ExploreDeny");
                bool exploreDeny = nr.Value == "1" ? true : false;

                nr.MoveToAttribute("RenameAllow");
                bool renameAllow = nr.Value == "1" ? true : false;

                nr.MoveToAttribute("RenameDeny");
                bool renameDeny = nr.Value == "1" ? true : false;

                nr.MoveToAttribute("DeleteAllow");
                bool deleteAllow = nr.Value == "1" ? true : false;

                nr.MoveToAttribute("DeleteDeny");
                bool deleteDeny = nr.Value == "1" ? true : false;

                nr.Close();

                textWriter.WriteStartElement("Entity");
                textWriter.WriteAttributeString("User", user);

                if (fullAllow)
                    textWriter.WriteAttributeString("FullAllow", "1");
                else
                    textWriter.WriteAttributeString("FullAllow", "0");

                if (fullDeny)
                    textWriter.WriteAttributeString("FullDeny", "1");
                else
                    textWriter.WriteAttributeString("FullDeny", "0");
                if (exploreAllow)
                    textWriter.WriteAttributeString("ExploreAllow", "1");
                else
                    textWriter.WriteAttributeString("ExploreAllow", "0");
                if (exploreDeny)
                    textWriter.WriteAttributeString("ExploreDeny", "1");
                else
                    textWriter.WriteAttributeString("ExploreDeny", "0");
                if (renameAllow)
                    textWriter.WriteAttributeString("RenameAllow", "1");
                else
                    textWriter.WriteAttributeString("RenameAllow", "0");
                if (renameDeny)
                    textWriter.WriteAttributeString("RenameDeny", "1");
                else
                    textWriter.WriteAttributeString("RenameDeny", "0");
                if (deleteAllow)
                    textWriter.WriteAttributeString("DeleteAllow", "1");
                else
                    textWriter.WriteAttributeString("DeleteAllow", "0");
                if (deleteDeny)
                    textWriter.WriteAttributeString("DeleteDeny", "1");
                else
                    textWriter.WriteAttributeString("DeleteDeny", "0");

                textWriter.WriteEndElement();
            }
            textWriter.WriteEndDocument();
            textWriter.Close();

            return stringWriter.ToString();
        }

        public void CloseAsyncOp(int asyncCookie, out object errList, out object errUriList)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr3.CloseAsyncOp(asyncCookie, out errList, out errUriList);
            }
        }

        public string GetAssetUri(string volume, string assetId)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.GetAssetUri(volume, assetId);
            }
        }

        public bool GetAsyncStatus(int asyncCookie, out int percentComplete, out string curUri, out int errCount)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.GetAsyncStatus(asyncCookie, out percentComplete, out curUri, out errCount);
            }
        }

        public string GetBinUri(string volume, string binId)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.GetBinUri(volume, binId);
            }
        }

        public int GetLastAsyncError(int asyncCookie, out string uri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.GetLastAsyncError(asyncCookie, out uri);
            }
        }

        public int InvokeConsolidateMedia(string uri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.InvokeConsolidateMedia(uri);
            }
        }

        public int InvokeDeleteAll(string uri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.InvokeDeleteAll(uri);
            }
        }

        public int InvokeDeleteAssets(object uriList)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.InvokeDeleteAssets(uriList);
            }
        }

        public int InvokeMoveAssets(object uriList, string newBinUri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.InvokeMoveAssets(uriList, newBinUri);
            }
        }

        public int InvokeMoveBin(string oldUri, string newUri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.InvokeMoveBin(oldUri, newUri);
            }
        }

        public int InvokeRenameBin(string oldUri, string newBin)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.InvokeRenameBin(oldUri, newBin);
            }
        }

        public void MoveBin(string oldUri, string newUri)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr3.MoveBin(oldUri, newUri);
            }
        }

        public int SelectAllAssets(string uri, string whereClause, out int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.SelectAllAssets(uri, whereClause, out count);
            }
        }

        public int SelectAllBins(string uri, string whereClause, out int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.SelectAllBins(uri, whereClause, out count);
            }
        }

        public string UriToPath(string uri)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr3.UriToPath(uri);
            }
        }

        public int InvokeConsolidateMediaEx(object uriList)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr4.InvokeConsolidateMediaEx(uriList);
            }
        }

        public IxmeZo.Mseries.Editor.ISimpleEditor CreateEditorFromXml(string uri, string xmlData)
        {
            lock (_mediaMgrLock)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlData);
                XmlElement assetElement = (XmlElement)doc.SelectSingleNode("Asset");
                string id = assetElement.GetAttribute("AssetId");

                Interop.EditMgr.ISimpleEditor se = (Interop.EditMgr.ISimpleEditor)this.imediaMgr5.CreateEditorWithId(uri, id);

                // set this up.
                Interop.EditMgr.IAppServerLogOwner log = (Interop.EditMgr.IAppServerLogOwner)se;
                log.SetOwnerInfo(suite, user, app, appServerUuid, chanMask, 0);
                IxmeZo.Mseries.Editor.Editor editor = new Editor.Editor(se, this);
                editor.ClientHostName = clientHostName;
                editor.UserCredentials = _userCredentials;
                editor.FromXmlEx(string.Empty, xmlData);
                return editor;
            }
        }

        public IxmeZo.Mseries.Editor.ISimpleEditor CreateEditorWithId(string uri, string id)
        {
            lock (_mediaMgrLock)
            {
                Interop.EditMgr.ISimpleEditor se = (Interop.EditMgr.ISimpleEditor)this.imediaMgr5.CreateEditorWithId(uri, id);

                // set this up.
                Interop.EditMgr.IAppServerLogOwner log = (Interop.EditMgr.IAppServerLogOwner)se;
                log.SetOwnerInfo(suite, user, app, appServerUuid, chanMask, 0);
                IxmeZo.Mseries.Editor.Editor editor = new Editor.Editor(se, this);
                editor.ClientHostName = clientHostName;
                editor.UserCredentials = _userCredentials;
                return editor;
            }
        }

        public void GetAccessRules(string uri, out string xmlPermissions)
        {
            lock (_mediaMgrLock)
            {
                xmlPermissions = this.imediaMgr5.GetAccessRules(uri);
            }
        }

        public string GetAssetState(string uri, uint flags)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr5.GetAssetState(uri, flags);
            }
        }

        public IxmeZo.Mseries.Editor.ISimpleEditor GetEditor(string uri, OpenMode openMode)
        {
            lock (_mediaMgrLock)
            {
                Editor.Editor editor = null;
                Interop.EditMgr.ISimpleEditor se =
                    (Interop.EditMgr.ISimpleEditor)this.imediaMgr5.GetEditor(uri, (int)openMode);
                if (openMode == OpenMode.ReadOnly)
                {
                    bool isLocked = (bool)se.GetProperty("locked");
                    bool isReadOnly = (bool)se.GetProperty("readOnly");
                    // if some one else has the clip open from this server for edit, isReadOnly will be true
                    if (isReadOnly && !isLocked)
                    {
                        try
                        {
                            // get the name of the server that is using the resource, then request a copy for ourselves on that server
                            string hostname = ((string)se.GetProperty("accessServer")).ToLower();
                            IMediaMgr5 remoteMediaMgr = GetRemoteMediaMgr (hostname) as IMediaMgr5;
                            if (remoteMediaMgr == null)
                                throw new ArgumentNullException("RemoteMediaMgr");

                            // if this succeeds, then we can dispose of this local reference
                            IxmeZo.Mseries.Editor.ISimpleEditor remote = remoteMediaMgr.GetEditor (uri, OpenMode.ReadWrite);
                            if (remote != null)
                            {
                                editor = new Editor.Editor(hostname, remote, this);
                                _iappServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eStatusMsg, 0, string.Format("GetEditor(): Created shared editor on '{0}' for '{1}'", hostname, uri));
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("0x80045211"))
                            {
                                _iappServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, string.Format("Could not create instance of '{0}'. Too many open movies: limit is 128", uri));
                            }
                            else
                            {
                                _iappServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, string.Format("MediaMgr.cs::GetEditor(): Message '{0}'", ex.Message));
                            }
                        }
                        finally
                        {
                            if (editor != null)
                            {
                                se.Detach();
                            }
                        }
                    }
                }

                if (editor == null)
                {
                    // set this up.
                    Interop.EditMgr.IAppServerLogOwner log = (Interop.EditMgr.IAppServerLogOwner)se;
                    log.SetOwnerInfo(suite, user, app, appServerUuid, chanMask, 0);
                    editor = new Editor.Editor(se, this);
                }

                editor.ClientHostName = clientHostName;
                editor.UserCredentials = _userCredentials;
                return editor;
            }
        }

        public int Select(string query, ref int count)
        {
            lock (_mediaMgrLock)
            {
                return this.imediaMgr5.Select(query, ref count);
            }
        }

        public void SetAccessRules(string uri, string xmlPermissions)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr5.SetAccessRules(uri, xmlPermissions);
            }
        }

        public void SetSrvProperty(string propertySpec, object value)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr2.SetProperty (propertySpec, value);
            }
        }

        public void SqlExec(string sql)
        {
            lock (_mediaMgrLock)
            {
                this.imediaMgr5.SqlExec(sql);
            }
        }

        // Remote connection methods
        public IMediaMgr GetRemoteMediaMgr(string server)
        {
            Connection remote = null;
            lock (_serverLock)
            {
                if (_remoteServerMap.ContainsKey(server))
                {
                    remote = _remoteServerMap[server];
                }
            }

            IMediaMgr imediaMgr = null;
            bool abandonned = false;
            if (remote != null)
            {
                if (!remote.IsStillConnected)
                {
                    _iappServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eStatusMsg, 0, string.Format("GetRemoteMediaMgr(): Connection to '{0}' has failed", server));
                    lock (_serverLock)
                    {
                        _remoteServerMap.Remove(server);
                        _iappServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eStatusMsg, 0, string.Format("GetRemoteMediaMgr(): '{0}' has abandonned a RemoteConnection", server));
                    }
                    abandonned = true;
                }
                else
                {
                    imediaMgr = remote.MediaMgr;
                }
            }

            if (imediaMgr == null && !abandonned)
            {
                string uuid = "RemoteMediaMgr_" + System.Guid.NewGuid().ToString("N");
                remote = new Connection(app, uuid, server, _userCredentials);
                if (remote.IsStillConnected)
                {
                    lock (_serverLock)
                    {
                        if (!_remoteServerMap.ContainsKey(server))
                        {
                            _remoteServerMap.Add(server, remote);
                        }
                        imediaMgr = remote.MediaMgr;
                    }
                }
            }

            return imediaMgr;
        }

        public void Disconnect(string server)
        {
            lock (_serverLock)
            {
                if (_remoteServerMap.ContainsKey(server))
                {
                    Connection remote = _remoteServerMap[server];
                    _remoteServerMap.Remove(server);
                    remote.Dispose();
                }
            }
        }

        public void Fail(string server)
        {
            lock (_serverLock)
            {
                if (_remoteServerMap.ContainsKey(server))
                {
                    _iappServerLog.LogMsg(Interop.AppServerLog.EntryPointMsgType.eStatusMsg, 0, string.Format("IMediaMgrRemote.Fail(): Lost connection to shared editor on '{0}'", server));
                    Connection remote = _remoteServerMap[server];
                    _remoteServerMap.Remove(server);
                    remote.Fail();
                }
            }
        }

        public void RegisterEditor(IDisposable editorObj)
        {
            lock(_editorLock)
            {
                _openEditorList.Add(editorObj);
            }
        }

        public void RevokeEditor(IDisposable editorObj)
        {
            lock(_editorLock)
            {
                _openEditorList.Remove(editorObj);
            }
        }

        // end Remote connection methods

        // IMediaMgr6 additions
        public IxmeZo.Mseries.Editor.ISimpleEditor CreateEditorWithProperty(string uri, string propertySpec, object property)
        {
            lock (_mediaMgrLock)
            {
                Interop.EditMgr.ISimpleEditor se = (Interop.EditMgr.ISimpleEditor)this.imediaMgr6.CreateEditorWithProperty(uri, propertySpec, property);

                // set this up.
                Interop.EditMgr.IAppServerLogOwner log = (Interop.EditMgr.IAppServerLogOwner)se;
                log.SetOwnerInfo(suite, user, app, appServerUuid, chanMask, 0);
                IxmeZo.Mseries.Editor.Editor editor = new Editor.Editor(se, this);
                editor.ClientHostName = clientHostName;
                editor.UserCredentials = _userCredentials;
                return editor;
            }
        }
    }
}
