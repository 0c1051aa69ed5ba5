using System;
using System.Windows.Forms; // for Application
using System.ComponentModel;
using System.Xml;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using IxmeZo.Mseries.Editor;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// COM clients bind to this interface by its GUID and to each method by its slot, so members
	/// must never be reordered, removed or have their signatures changed once published; new
	/// members go in a derived interface, as IMediaMgr2 through IMediaMgr6 do. InterfaceIsIUnknown
	/// means callers get no IDispatch, so late-bound scripting clients cannot use it. The metadata,
	/// bin and asset calls take a uri or a volume and bin pair, and the query calls return an int
	/// cookie that the caller passes to GetXmlResults or GetResultProperty and must later hand to
	/// CloseResults.
	/// </summary>
	[Guid("9293CB58-343D-4b06-90CE-2204C6956DC3"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaMgr : IDisposable
	{
		///<summary>
		///Add Metadata to an Asset. Data is native to a given type
		///</summary>
		void AddMetadata(string uri, string tagName, object data);

		///<summary>
		///Return true if the Asset exists
		///</summary>
		bool AssetExists(string uri);

		///<summary>
		///Return true if the bin exists
		///</summary>
		bool BinExists(string uri);

		///<summary>
		///Close an existing query previously created with the Select() method.
		///</summary>
		void CloseResults(int resultCookie);

		///<summary>
		///Copy the Asset
		///</summary>
		void CopyAsset(string currentUri, string newUri);

		///<summary>
		///Create a BIN. The volume and bin should be the unqualified name of the Volume and Bin, i.e. "Tgt_cache" and "My_Bin".
		///Note that asset and bin names follow the same naming rules. Valid characters are A-Z, a-z, 0-9, _, -, or a single level of nesting
		///bins using the '/' character (ie "Folder1/Folder2/Bin0") This is necessary since VDCP doesn¢t have a separate folder and bin organization.
		///</summary>
		void CreateBin(string volume, string bin);

		///<summary>
		///Create an Editor from a URI pointer to an asset in the store. Can be invoked locally or remotely. Return an Editor interface
		///</summary>
		ISimpleEditor CreateEditor(string uri);

		///<summary>
		///Delete an Asset (and its BaseEssence files). The 'uri' points to the Asset in XML notation.
		///</summary>
		void DeleteAsset(string uri);

		///<summary>
		///Delete a bin. The volume should be the unqualified name of the Volume, i.e. "Tgt_cache" The bin should be the fully qualified name of the Bin, i.e. "My_Bin"
		///If a bin has nesting, it is to be represented as: "Folder1/Folder2/Bin0" where 0 is the inner-most bin, 1 is one level closer to the root in terms
		///of the folder hierarchy
		///</summary>
		void DeleteBin(string volume, string bin);

		///<summary>
		///Empty the recycle bin
		///</summary>
		void EmptyRecycleBin(string volume);

		///<summary>
		///Create a QueryProcessor for the BIN specified by the first two parameters and return the resulting query cookie. Parameter three is a
		///value returned by reference to the user indicating the Asset count. The returned cookie can then be passed along to a set of methods
		///to retrieve the desired information
		///</summary>
		int EnumerateAssets(string volume, string bin, ref int count);

		///<summary>
		///Create a QueryProcessor for the specified volume and return the resulting query cookie plus a count of the number of matching results.
		///The returned cookie can then be passed along to a set of methods to retrieve the desired information.
		///</summary>
		int EnumerateBins(string volume, ref int count);

		///<summary>
		///Create a QueryProcessor to get a list of all volumes and return the query cookie plus a count of the number of matching results.
		///The returned cookie can then be passed acros to a set of methods to retrieve the desired information.
		///</summary>
		int EnumerateVolumes(ref int count);

		///<summary>
		///Return a string containing an XML representation of all Metadata tags
		///</summary>
		void GetAllMetadataTags(
			out int count,
			[MarshalAs(UnmanagedType.BStr)]
			out string xmlData
		);

		///<summary>
		///Return the name of the current Bin
		///</summary>
		void GetCurrentBin(
			[MarshalAs(UnmanagedType.BStr)]
			ref string volume,
			[MarshalAs(UnmanagedType.BStr)]
			ref string bin
		);

		///<summary>
		///Get the number of Assets in the specified volume/Bin - used to pre-allocate batches of URIs.
		///</summary>
		void GetNumAssets(string volume, string bin, out int count);

		///<summary>
		///Get a Property given a Uri, including Metadata tags
		///</summary>
		/// <remarks>
		/// This method could be used to retrieve the name of the host currently
		/// playing the specified clip or store a regencyState value. See XUC-860.
		/// </remarks>
		object GetProperty(string uri, string propertyQuery);

		///<summary>
		///Return a string containing an XML representation of the remote hosts
		///</summary>
		void GetRemoteHosts(
			[MarshalAs(UnmanagedType.BStr)]
			out string xmlData
		);

		///<summary>
		///Get a property from the result set. For example, the "assetId" may be returned.
		///See XUC-860 for a requirement to make the host of the current clip available.
		///</summary>
		void GetResultProperty(
			int resultCookie,
			string propertyQuery,
			int startIndex,
			int maxCount,
			out int count,
			out object data
		);

		///<summary>
		///Return the thumbnail of an Asset
		///</summary>
		object GetThumbnail(string uri);

		///<summary>
		///Return a string containing an XML representation of the changes
		///</summary>
		void GetXmlChanges(
			int maxCount,
			ref int count,
			[MarshalAs(UnmanagedType.BStr)]
			out string xmlData
		);

		///<summary>
		///Get a XML query response from a cookie returned from Galileo MM. Return the Xml response string as a byte array.
		///Contents are based on the type of cookie in the first parameter. Starting at 'startindex', the results are retrieved.
		///This call is used when an XML result schema is required (i.e. will become an XML document and processed by XML/XSD)
		///</summary>
		void GetXmlResults(
			int resultCookie,
			int startIndex,
			int maxCount,
			ref int count,
			[MarshalAs(UnmanagedType.BStr)]
			out string xmlData
		);

		///<summary>
		///Check to see if a given AssetName is valid
		///</summary>
		void IsValidAssetName(string assetName);

		///<summary>
		///Check to see if the BinName is valid
		///</summary>
		void IsValidBinName(string binName);

		///<summary>
		///Move an Asset.
		///</summary>
		void MoveAsset(string oldUri, string newUri);

		///<summary>
		///Remove one or more tags of Metadata with the specified uuid attribute from an Asset
		///</summary>
		void RemoveMetadata(string uri, string extensionUuid);

		///<summary>
		///Rename an Asset
		///</summary>
		void RenameAsset(string oldUri, string newName);

		///<summary>
		///Rename a Bin.
		///</summary>
		void RenameBin(string oldUri, string newBin);

		///<summary>
		///Return matching AssetIds based on the WHERE clause specified by the first parameter.
		///</summary>
		int SelectAssets(string query, ref int count);

		///<summary>
		///Select tags of metadata with the given 'name' attribute.
		///</summary>
		int SelectMetadata(string uri, ref int count);

		///<summary>
		///Set the current BIN - used to ¡®remember¢ the set of Assets to display when the above API structure (Enumerate/GetResults¡­Close) is used
		///</summary>
		void SetCurrentBin(string volume, string bin);

		///<summary>
		///Execute a query for a particular Extension and return the uri¡¯s of the assets having that extension. The ¡®first ordered¡¯ extension to match the query will point the assetId
		///</summary>
		int SelectExtension(string uri, string query, ref int count);

		///<summary>
		///Specify how much extra time to add at both ends of a clip when trimming. If either limit is set to -1, the limit is disabled.
		///This call sets a per-channel limit for all the host sessions being managed by this instance of MediaManager
		///</summary>
		void SetTrimLimits(
			Int32 trimExtraIn,
			Int32 trimExtraOut
			);

		///<summary>
		///Create an Asset by passing in a XML string as a part construction detail for the Asset
		///</summary>
		void CreateAssetFromXml(string uri, string xmlData);
	}
}
