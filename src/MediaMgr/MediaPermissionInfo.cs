namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// PermissionData contains the permissions settings for a security object entry.
	/// </summary>
	public class PermissionData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PermissionData() {}

		/// <summary>See if there is allow access permission.</summary>
		public bool Allow;
		/// <summary>See if there is deny access permission.</summary>
		public bool Deny;
		/// <summary>See if there is inherited allow access permission.</summary>
		public bool AllowInherited;
		/// <summary>See if there is inherited deny access permissions.</summary>
		public bool DenyInherited;
	}

	/// <summary>
	/// MediaPermissionInfo contains the security object entries.
	/// </summary>
	public class MediaPermissionInfo
	{
		/// <summary>
		/// Each of the five permission kinds has its own PermissionData, created with the instance
		/// and never replaced, so callers change flags through the getter and the change holds.
		/// </summary>
		private PermissionData fullControl = new PermissionData();
		/// <summary>FullControl permission data</summary>
		public PermissionData FullControl
		{
			get {
				return fullControl;
			}
		}
		
		private PermissionData explore = new PermissionData();
		/// <summary>Explore permission data</summary>
		public PermissionData Explore
		{
			get {
				return explore;
			}
		}

		private PermissionData read = new PermissionData();
		/// <summary>Read permission data</summary>
		public PermissionData Read
		{
			get {
				return read;
			}
		}

		private PermissionData write = new PermissionData();
		/// <summary>Write permission data</summary>
		public PermissionData Write
		{
			get {
				return write;
			}
		}

		private PermissionData delete = new PermissionData();
		/// <summary>Delete permission data</summary>
		public PermissionData Delete
		{
			get {
				return delete;
			}
		}

		/// <summary>
		/// Defaults to true. Deserialize sets it false for entries whose User attribute holds a
		/// backslash and whose key was rewritten to host\name.
		/// </summary>
		private bool isSID = true;
		/// <summary>See if the security object is represented with its name or its sid.
		/// Currently SID accounts should only be used for BUILTIN computer level accounts like
		/// Administrators and Users.  MEDIANET accounts should all be represented by
		/// their name and should not use the SID.</summary>
		public bool IsSID 
		{
			set 
			{ 
				isSID = value;
			}
			get 
			{
				return isSID;
			}
		}
		
		/// <summary>
		/// Checks to see if any part of the security object entry contains one or more inherited
		/// permissions.
		/// </summary>
		public bool InheritsPermissions
		{
			get {
				// True if any inherited flag is set on any of the five kinds. Only Deserialize
				// sets these flags, so defaults and added groups report false.
				return fullControl.AllowInherited ||
					fullControl.DenyInherited ||
					explore.AllowInherited ||
					explore.DenyInherited ||
					read.AllowInherited ||
					read.DenyInherited ||
					write.AllowInherited ||
					write.DenyInherited ||
					delete.AllowInherited ||
					delete.DenyInherited;
			}
		}
	}
}
