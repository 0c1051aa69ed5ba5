using System;
using System.Windows.Forms; // for Application
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// This version adds the asynchronous Invoke methods, which return an int cookie at once
	/// instead of blocking. A caller polls GetAsyncStatus with that cookie until it returns true,
	/// may read GetLastAsyncError along the way, and finishes with CloseAsyncOp to collect the
	/// error and uri lists. Collections such as uriList travel as object so they can cross COM as a
	/// VARIANT. New members must go in a derived interface, never appended here.
	/// </summary>
	[Guid("0385DBFD-DEF7-4459-BCA8-C06F7FC20F3F"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaMgr3 : IMediaMgr2
	{
		/// <summary>
		/// Closes an asynchronous operation cookie that was returned by one of the
		/// Invokexxx methods. The caller can also get the lists of errors and
		/// uri's that could be passed to the operation.
		/// </summary>
		void CloseAsyncOp(
			int asyncCookie,
			out object errList,
			out object errUriList
			);

		/// <summary>
		/// Get an Uri for a assetId.
		/// </summary>
		string GetAssetUri(string volume, string assetId);

		/// <summary>
		/// Returns true when async operation has finished
		/// </summary>
		/// <param name="asyncCookie">Cookie returned from an Invokexxxx method</param>
		/// <param name="percentComplete">Estimated percentage of progress</param>
		/// <param name="curUri">Most current uri being processed</param>
		/// <param name="errCount">Number of errors accumulated</param>
		bool GetAsyncStatus(
			int asyncCookie,
			out int percentComplete,
			[MarshalAs(UnmanagedType.BStr)]
			out string curUri,
			out int errCount
			);

		/// <summary>
		/// Get an Uri from a Bin pointed to by a volume and binId
		/// </summary>
		string GetBinUri(string volume, string binId);

		/// <summary>
		/// Track the last error that occured from an async operation
		/// </summary>
		int GetLastAsyncError(
			int asyncCookie,
			[MarshalAs(UnmanagedType.BStr)]
			out string uri
			);

		/// <summary>
		/// Executes the "Consolidate Media" feature, where all media and Essence
		/// files associated with an Asset are gathered into the same place.
		/// </summary>
		int InvokeConsolidateMedia(string uri);

		/// <summary>
		/// Executes the "Delete All" feature, where all media and Essence files
		/// associated with an Asset are deleted.
		/// </summary>
		int InvokeDeleteAll(string uri);

		/// <summary>
		/// Execute the "Delete All" feature to delete assets with uris in the
		/// provided list of asset uri's. The list may include the Recycle bin or
		/// trash, in which case the assets are deleted from disk.
		/// </summary>
		int InvokeDeleteAssets(object uriList);

		/// <summary>
		/// Move assets to the bin provided in the 'newBinUri'
		/// </summary>
		int InvokeMoveAssets(object uriList, string newBinUri);

		/// <summary>
		/// Move a bin. 
		/// </summary>
		int InvokeMoveBin(string oldUri, string newUri);

		/// <summary>
		/// Invoke asynchronous RenameBin
		/// </summary>
		int InvokeRenameBin(string oldUri, string newBin);

		/// <summary>
		/// Move a bin. 
		/// </summary>
		void MoveBin(string oldUri, string newUri);

		/// <summary>
		/// Select all assets whose Uri's start with the specified uri. If the uri
		/// specifies a volume only, all assets in the volume will be returned.
		/// </summary>
		int SelectAllAssets(string uri, string whereClause, out int count);

		/// <summary>
		/// Select all bins in the specified volume whose uri's include the
		/// whereClause param
		/// </summary>
		int SelectAllBins(string volume, string whereClause, out int count);

		/// <summary>
		/// Convert an uri string to an absolute path for the designated host (drive letter or UNC)
		/// </summary>
		string UriToPath(string uri);
	}
}
