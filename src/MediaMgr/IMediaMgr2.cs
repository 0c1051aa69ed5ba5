using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// This interface extends IMediaMgr without altering its slots, which stay first in the vtable,
	/// so a client built against IMediaMgr still works against an object implementing this one. It
	/// adds permission handling, capability checks and userToken variants of rename, delete and
	/// select. The Ex methods take an int userToken in place of a session object so the call stays
	/// marshalable over COM. Changing the GUID or the order of any member here breaks every
	/// compiled client of this version.
	/// </summary>
	[Guid("D7330177-2D51-48F5-9C03-8063DCC60C53"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaMgr2 : IMediaMgr
	{
		#region Methods

		///<summary>
		///Returns the xml string representing the access rules for the specified bin.
		///</summary>
		void GetXmlPermissions(
			string volume,
			string bin,
			[MarshalAs(UnmanagedType.BStr)]
			out string xmlPermissions
			);

		///<summary>
		///Sets the specified access rules into the specified bin. 
		///</summary>
		void SetXmlPermissions(
			string volume,
			string bin,
			string xmlPermissions
			);

		///<summary>
		///Check to see if the folder/Bin can have its permissions changed
		///</summary>
		bool CanChangePermissions(
			string volume,
			string bin
			);

		///<summary>
		///Execute the UI to edit the permissions for the indicated folder.
		///</summary>
		void ShowPermissionsDialog(
			string volume,
			string binName,
			string host,
			string suiteName,
			string app
			);

		/// <summary>
		/// Determines if Map Network Drive option is available for the Volume/Bin
		/// </summary>
		bool IsExploreBinAllowed(string volume, string bin);

		/// <summary>
		/// Determines if renaming clips is allowed for the Volume/Bin
		/// </summary>
		bool IsRenameClipAllowed(string volume, string bin);

		/// <summary>
		/// Determines if deleting clips is allowed for the Volume/Bin
		/// </summary>
		bool IsDeleteClipAllowed(string volume, string bin);

		#endregion

		#region Properties

		///<summary>
		///host platform name
		///</summary>
		string HostName { get; }

		#endregion

		#region Authentication

		/// <summary>
		/// Check to see if an account can perform an action (read private, write
		/// private, write public, change permissions).
		/// Currently only used for validating that the M Server admin account
		/// can change permissions or re-seed the cache.
		/// </summary>
		bool CheckForValidAccount(string user, bool isSID);

		#endregion
		
		/// <summary>
		/// Rename an Asset.
		/// Checks metadata and rule permission cache using the userToken value to
		/// determine whether operation is allowed.
		/// </summary>
		/// <remarks>
		/// A userToken value is returned when the cache is loaded. It is suggested
		/// that this value be set as HttpSessionState for ASP.NET or as a process
		/// variable for native or other code.
		/// </remarks>
		void RenameAssetEx(string oldUri, string newName, int userToken);

		/// <summary>
		/// Delete an Asset.
		/// Checks metadata and rule permission cache using the userToken value to
		/// determine whether operation is allowed.
		/// </summary>
		/// <remarks>
		/// A userToken value is returned when the cache is loaded. It is suggested
		/// that this value be set as HttpSessionState for ASP.NET or as a process
		/// variable for native or other code.
		/// </remarks>
		void DeleteAssetEx(string uri, int userToken);

		/// <summary>
		/// Execute a query.
		/// Checks metadata and rule permission cache using the userToken value to
		/// determine whether operation is allowed for each row being returned.
		/// </summary>
		/// <remarks>
		/// A userToken value is returned when the cache is loaded. It is suggested
		/// that this value be set as HttpSessionState for ASP.NET or as a process
		/// variable for native or other code.
		/// </remarks>
		int SelectAssetsEx(string query, ref int count, int userToken);
	}
}
