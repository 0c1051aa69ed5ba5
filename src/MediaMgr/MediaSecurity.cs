using System;
using System.IO;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// MediaSecurity essentially is a wrapper class around the MediaMgr's SetXmlPermissions()
	/// method.  It simplifies and makes it easier to add, modify and remove
	/// permission entries against a volume, library or bin with a simple C# interface (no
	/// COM or language specific issues to deal with).  New MediaSecurity objects are
	/// constructed to create, modify and remove entities.  The final results are fed
	/// into a Serialize() method which builds the proper XML structure and issues it to SetXmlPermissions.
	/// </summary>
	public class MediaSecurity
	{
		// Lookup a user or group object's name and return its name, domain name and type.
		[DllImport("advapi32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		static extern bool LookupAccountSid([In, MarshalAs(UnmanagedType.LPTStr)]
												string systemName, IntPtr sid, [Out, MarshalAs(UnmanagedType.LPTStr)]
												StringBuilder name, ref int cbName, 
												StringBuilder referencedDomainName,
												ref int cbReferencedDomainName, out int use);

		// Lookup the sid representation of the given object name.
		[DllImport("advapi32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool LookupAccountName([In, MarshalAs(UnmanagedType.LPTStr)]
													  string systemName, [In, MarshalAs(UnmanagedType.LPTStr)]
													  string accountName, IntPtr sid, ref int cbSid,
													  StringBuilder referencedDomainName, ref int cbReferencedDomainName, out int use);
		
		// Converts a binary sid value into it string representation.
		[DllImport("advapi32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern bool ConvertSidToStringSid(IntPtr sid, [Out, MarshalAs(UnmanagedType.LPTStr), In] ref string pStringSid);

		// Converts a string representation of a sid value into its binary form.
		[DllImport("advapi32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern bool ConvertStringSidToSid([In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid, ref IntPtr sid);

		/// <summary>
		/// Entries in permissionsLD are keyed by the string key that Serialize writes back as the
		/// User attribute. That key is either a string SID or a host\name path.
		/// </summary>
		private MediaPermissionInfo pi = new MediaPermissionInfo();
		private string permissions;
		private string binName;
		private string volume;
		private IMediaMgr2 imediaMgr2;
		private string host;
		/// <summary>
		/// A dictionary that stores the key-value pair where
		/// key is the sid and value is the MediaPermissionInfo object containing
		/// the security object's object.
		/// </summary>
		public ListDictionary permissionsLD = new ListDictionary();

		/// <summary>
		/// Constructor for securing objects on a remote host other than
		/// the localhost.
		/// </summary>
		/// <param name="permissions">Current security object entries, in xml format if the entries exists.</param>
		/// <param name="volume">The volume the object resides.</param>
		/// <param name="binName">The object's name.</param>
		/// <param name="host">The remote host's name.</param>
		/// <param name="imediaMgr2">MediaMgr object passed along from previous constructions.</param>
		public MediaSecurity(string permissions,string volume,string binName,string host,IMediaMgr2 imediaMgr2)
		{
			this.imediaMgr2 = imediaMgr2;
			this.binName = binName;
			this.volume = volume;
			this.host = host;
			this.permissions = permissions;
			// A null or empty string means the object has no entries yet, so Administrators and
			// Everyone are seeded instead of parsing XML.
			if((permissions == null)||(permissions == ""))
			{
				CreateDefaults();
			}
			else 
			{
				Deserialize();
			}
		}

		/// <summary>
		/// Constructor for securing local objects.
		/// </summary>
		/// <param name="permissions">Current security object entries, in xml format if the entries exists.</param>
		/// <param name="volume">The volume the object resides.</param>
		/// <param name="binName">The object's name.</param>
		public MediaSecurity(string permissions,string volume,string binName)
		{
			this.permissions = permissions;
			this.volume = volume;
			this.binName = binName;
			// The local host name becomes the prefix that decides whether a path is a host-local
			// name or is resolved to a SID.
			host = System.Net.Dns.GetHostName();
			// If there are no permissions, then create new ones.
			if((permissions == null)||(permissions == ""))
			{
				CreateDefaults();
			}
			else 
			{
				Deserialize();
			}
		}

		/// <summary>
		/// Add a set of default permissions to the security object.
		/// By default Administrators and Everyone are given full permissions.
		/// </summary>
		private void CreateDefaults()
		{
			MediaPermissionInfo pi = new MediaPermissionInfo();
			// GetSid throws if either account lookup fails, so construction fails with it. A
			// duplicate key would make ListDictionary.Add throw.
			String sid = GetSid(@"BUILTIN\Administrators");
			pi.FullControl.Allow = true;
			pi.FullControl.Deny = false;
			pi.Explore.Allow = true;
			pi.Explore.Deny = false;
			pi.Read.Allow = true;
			pi.Read.Deny = false;
			pi.Write.Allow = true;
			pi.Write.Deny = false;
			pi.Delete.Allow = true;
			pi.Delete.Deny = false;
			pi.IsSID = true;
			permissionsLD.Add(sid,pi);
			
			pi = new MediaPermissionInfo();
			sid = GetSid(@"Everyone");
			pi.FullControl.Allow = true;
			pi.FullControl.Deny = false;
			pi.Explore.Allow = true;
			pi.Explore.Deny = false;
			pi.Read.Allow = true;
			pi.Read.Deny = false;
			pi.Write.Allow = true;
			pi.Write.Deny = false;
			pi.Delete.Allow = true;
			pi.Delete.Deny = false;
			pi.IsSID = true;
			permissionsLD.Add(sid,pi);
		}

		/// <summary>
		/// Deserialize the XML that is stored in the permissions string.
		/// </summary>
		private void Deserialize()
		{
			XmlDocument xd = new XmlDocument();
			xd.LoadXml(permissions);
			XmlNodeList nodeList = xd.SelectNodes("Security/Permissions/Entity");
			foreach(XmlNode node in nodeList)
			{
				MediaPermissionInfo pi = new MediaPermissionInfo();
				XmlNodeReader xr = new XmlNodeReader(node);
				xr.MoveToContent();
				xr.MoveToAttribute("User");
				bool isSID = true;
				string sid = xr.Value;
				// A User value such as "DOMAIN\bob" splits into two parts. It is stored as host +
				// "\bob", so any domain part is replaced by this host, and IsSID is set to false.
				// A value with no backslash is kept as given, as a SID.
				string[] splitSid = sid.Split('\\');
				string name = splitSid[splitSid.Length - 1];
				if(splitSid.Length > 1)
				{
					sid = host + "\\" + name;
					isSID = false;
				}
				
				// Allow and deny flags are true only when the attribute value is exactly "1". With
				// the reader on the Entity element, a missing attribute keeps the reader where it
				// is, so the flag is read from whatever value it is on.
				xr.MoveToAttribute("FullAllow");
				pi.FullControl.Allow = (xr.Value == "1");
				xr.MoveToAttribute("FullDeny");
				pi.FullControl.Deny = (xr.Value == "1");
				xr.MoveToAttribute("ExploreAllow");
				pi.Explore.Allow = (xr.Value == "1");
				xr.MoveToAttribute("ExploreDeny");
				pi.Explore.Deny = (xr.Value == "1");
				xr.MoveToAttribute("ReadAllow");
				pi.Read.Allow = (xr.Value == "1");
				xr.MoveToAttribute("ReadDeny");
				pi.Read.Deny = (xr.Value == "1");
				xr.MoveToAttribute("WriteAllow");
				pi.Write.Allow = (xr.Value == "1");
				xr.MoveToAttribute("WriteDeny");
				pi.Write.Deny = (xr.Value == "1");
				xr.MoveToAttribute("DeleteAllow");
				pi.Delete.Allow = (xr.Value == "1");
				xr.MoveToAttribute("DeleteDeny");
				pi.Delete.Deny = (xr.Value == "1");
				// This moves to the first node inside the Entity. The inherited flags are read
				// only when that node is named Inherited, compared case-insensitively.
				xr.Read();
				if(String.Compare(xr.Name,"Inherited",true) == 0)
				{
					// Here an inherited flag means only that the attribute is present. Its value
					// is ignored, so even a "0" marks the permission as inherited.
					pi.FullControl.AllowInherited = xr.MoveToAttribute("FullAllow");
					pi.FullControl.DenyInherited = xr.MoveToAttribute("FullDeny");
					pi.Explore.AllowInherited = xr.MoveToAttribute("ExploreAllow");
					pi.Explore.DenyInherited = xr.MoveToAttribute("ExploreDeny");
					pi.Read.AllowInherited = xr.MoveToAttribute("ReadAllow");
					pi.Read.DenyInherited = xr.MoveToAttribute("ReadDeny");
					pi.Write.AllowInherited = xr.MoveToAttribute("WriteAllow");
					pi.Write.DenyInherited = xr.MoveToAttribute("WriteDeny");
					pi.Delete.AllowInherited = xr.MoveToAttribute("DeleteAllow");
					pi.Delete.DenyInherited = xr.MoveToAttribute("DeleteDeny");
				}
				pi.IsSID = isSID;
				// A User value that appears twice, or two names that map to the same host\name,
				// makes Add throw a duplicate-key exception.
				permissionsLD.Add(sid,pi);
				xr.Close();
			}
		}

		/// <summary>
		/// Adds a new entry to the current security object.  First checks to see if the
		/// entry exists and if not adds it.
		/// </summary>
		/// <param name="path">The entry name.</param>
		/// <returns>Successful or not.</returns>
		public bool AddNewGroup(string path)
		{
			string[] splitPath = path.Split('\\');
			string sid;
			// A path whose first segment matches the host name, compared case-insensitively, is
			// used as the key as it stands. Any other path is resolved to a string SID, which
			// throws if the account cannot be found. IsSID stays true for both.
			if(String.Compare(splitPath[0],host,true) == 0) 
			{
				sid = path;
			}
			else
			{
				sid = MediaSecurity.GetSid(path);
			}
			// An existing key is never overwritten. The method returns false and the current flags
			// stay as they were.
			if(!(permissionsLD.Contains(sid)))
			{
				MediaPermissionInfo pi = new MediaPermissionInfo();
				pi.FullControl.Allow = true;
				pi.FullControl.Deny = false;
				pi.Explore.Allow = true;
				pi.Explore.Deny = false;
				pi.Read.Allow = true;
				pi.Read.Deny = false;
				pi.Write.Allow = true;
				pi.Write.Deny = false;
				pi.Delete.Allow = true;
				pi.Delete.Deny = false;
				pi.IsSID = true;
				permissionsLD.Add(sid,pi);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Remove a group from the security object.
		/// </summary>
		/// <param name="groupName">The entry name.</param>
		public void RemoveGroup(string groupName)
		{
			string[] splitPath = groupName.Split('\\');
			string sid;
			// Keys are derived the same way as in AddNewGroup, so a path removes the entry it
			// added. Removing a missing key does nothing.
			if(String.Compare(splitPath[0],host,true) == 0)
			{
				sid = groupName;
			}
			else
			{
				sid = MediaSecurity.GetSid(groupName);
			}
			permissionsLD.Remove(sid);
		}

		/// <summary>
		/// Generates the XML represnetation of the permissions contained in the permissionsLD,
		/// and then issues the XML to MediaMgr's SetXmlPermissions().
		/// </summary>
		public void Serialize()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter ( sw ) ;
			xw.WriteStartDocument();
			xw.Formatting = Formatting.Indented;
			xw.WriteStartElement("Security");
			xw.WriteStartElement("Permissions");
			// Every flag is written as an explicit "1" or "0", so the XML holds all ten
			// attributes. Inherited flags and IsSID are not written.
			foreach (DictionaryEntry securityEntry in permissionsLD)
			{
				MediaPermissionInfo mpi = new MediaPermissionInfo();
				xw.WriteStartElement("Entity");
				xw.WriteAttributeString("User", (string)securityEntry.Key);
				mpi = BinPermissions((string)securityEntry.Key);
				if(mpi.FullControl.Allow)
				{
					xw.WriteAttributeString("FullAllow", "1");
				}
				else
				{
					xw.WriteAttributeString("FullAllow", "0");
				}
				if(mpi.FullControl.Deny)
				{
					xw.WriteAttributeString("FullDeny", "1");
				}
				else
				{
					xw.WriteAttributeString("FullDeny", "0");
				}
				if(mpi.Explore.Allow)
				{
					xw.WriteAttributeString("ExploreAllow", "1");
				}
				else
				{
					xw.WriteAttributeString("ExploreAllow", "0");
				}
				if(mpi.Explore.Deny)
				{
					xw.WriteAttributeString("ExploreDeny", "1");
				}
				else
				{
					xw.WriteAttributeString("ExploreDeny", "0");
				}
				if(mpi.Read.Allow)
				{
					xw.WriteAttributeString("ReadAllow", "1");
				}
				else
				{
					xw.WriteAttributeString("ReadAllow", "0");
				}
				if(mpi.Read.Deny)
				{
					xw.WriteAttributeString("ReadDeny", "1");
				}
				else
				{
					xw.WriteAttributeString("ReadDeny", "0");
				}
				if(mpi.Write.Allow)
				{
					xw.WriteAttributeString("WriteAllow", "1");
				}
				else
				{
					xw.WriteAttributeString("WriteAllow", "0");
				}
				if(mpi.Write.Deny)
				{
					xw.WriteAttributeString("WriteDeny", "1");
				}
				else
				{
					xw.WriteAttributeString("WriteDeny", "0");
				}
				if(mpi.Delete.Allow)
				{
					xw.WriteAttributeString("DeleteAllow", "1");
				}
				else
				{
					xw.WriteAttributeString("DeleteAllow", "0");
				}
				if(mpi.Delete.Deny)
				{
					xw.WriteAttributeString("DeleteDeny", "1");
				}
				else
				{
					xw.WriteAttributeString("DeleteDeny", "0");
				}
				xw.WriteEndElement();
			}
			xw.WriteEndDocument();
			xw.Close();
			// The XML is built in memory and sent in a single call after the writer is closed.
			// Nothing is sent if the loop throws part-way.
			imediaMgr2.SetXmlPermissions(volume,binName,sw.ToString());
		}

		/// <summary>
		/// Get the constructed MediaPermissionInfo object for a given
		/// name.
		/// </summary>
		/// <param name="sid">Name of the entry to retrieve.</param>
		/// <returns>The specified MediaPermissionInfo object.</returns>
		public MediaPermissionInfo BinPermissions(string sid)
		{
			return (MediaPermissionInfo)permissionsLD[sid];
		}

		/// <summary>
		/// Calls through the MediaMgr interface, CheckForValidAccount 
		/// to check this object for existing and its type.  This method
		/// can also be used to add a new user or group as well.
		/// </summary>
		/// <param name="user">The name of the user or group.</param>
		/// <param name="isSID">Whether the user specified by name is a SID.</param>
		/// <returns>Whether this exists or not.</returns>
		public bool CheckForValidAccount(string user,bool isSID)
		{
			return imediaMgr2.CheckForValidAccount(user,isSID);
		}

		/// <summary>
		/// Get the security identifier for a given entry.
		/// </summary>
		/// <param name="name">The name of the entry.</param>
		/// <returns>The sID converted into the string representation.</returns>
		public static string GetSid(string name)
		{
			IntPtr sid = IntPtr.Zero;
			int cbSid = 0;
			int cbReferencedDomainName = 0;
			int peUse;
			StringBuilder referencedDomainName = new StringBuilder();
			
			// This first call passes a zero-size buffer so that the call fills in the sizes
			// needed. Error 122 is the only result accepted here, and any other result throws,
			// including success.
			bool bResult = LookupAccountName(null,name,sid,ref cbSid,referencedDomainName,ref cbReferencedDomainName,out peUse);
			int lastError = Marshal.GetLastWin32Error();
			if(lastError != 122) 
			{
				throw new Exception(new Win32Exception(lastError).Message);
			}
			// Both buffers are sized from the counts returned by the first call before the real
			// lookup.
			referencedDomainName = new StringBuilder(cbReferencedDomainName);
			sid = Marshal.AllocHGlobal(cbSid);
			bResult = LookupAccountName(null,name,sid,ref cbSid,referencedDomainName,ref cbReferencedDomainName,out peUse);
			if(!bResult)
			{
				lastError = Marshal.GetLastWin32Error();
				Marshal.FreeHGlobal(sid);
				throw new Exception(new Win32Exception(lastError).Message);
			}
			// The SID buffer is freed on every path out of the method, whether it succeeds or
			// throws.
			String strSid = "";
			bResult = ConvertSidToStringSid(sid,ref strSid);
			if(!bResult)
			{
				lastError = Marshal.GetLastWin32Error();
				Marshal.FreeHGlobal(sid);
				throw new Exception(new Win32Exception(lastError).Message);
			}
			Marshal.FreeHGlobal(sid);
			return strSid;
		}

		/// <summary>
		/// Get the name of an entry given the SID passed in.
		/// </summary>
		/// <param name="sid">String representation of a sid.</param>
		/// <returns>The name to the sid passed in.</returns>
		public static string GetName(string sid)
		{
			IntPtr psid = IntPtr.Zero;
			int cbName = 0;
			int cbReferencedDomainName = 0;
			int peUse;
			StringBuilder referencedDomainName = new StringBuilder();
			int lastError = 0;
			StringBuilder name = new StringBuilder();
			// The string SID must parse before any lookup. A malformed string throws at this
			// point.
			bool bResult = ConvertStringSidToSid(sid,ref psid);
			if(!bResult) 
			{
				lastError = Marshal.GetLastWin32Error();
				Marshal.FreeHGlobal(psid);
				throw new Exception(new Win32Exception(lastError).Message);
			}
			
			// This call only fills cbName and cbReferencedDomainName; its result is not checked.
			bResult = LookupAccountSid(null,psid,name,ref cbName,referencedDomainName,ref cbReferencedDomainName,out peUse);

			referencedDomainName = new StringBuilder(cbReferencedDomainName);
			name = new StringBuilder(cbName);
			bResult = LookupAccountSid(null,psid,name,ref cbName,referencedDomainName,ref cbReferencedDomainName,out peUse);
			if(!bResult)
			{
				lastError = Marshal.GetLastWin32Error();
				Marshal.FreeHGlobal(psid);
				throw new Exception(new Win32Exception(lastError).Message);
			}
			Marshal.FreeHGlobal(psid);
			// The result is "DOMAIN\name". For an account with no domain, it is "\name".
			return referencedDomainName.ToString() + "\\" + name.ToString();
		}

		/// <summary>
		/// Get the binary representation of an entry given a string input.
		/// </summary>
		/// <param name="sid">String representation of a sid.</param>
		/// <returns>IntPtr object containing the binary form of the entry passed in.</returns>
		public static IntPtr GetBinarySid(string sid)
		{
			// The caller owns the returned pointer; nothing in this method frees it on success.
			IntPtr psid = IntPtr.Zero;
			int lastError = 0;
			bool bResult = ConvertStringSidToSid(sid,ref psid);
			if(!bResult) 
			{
				lastError = Marshal.GetLastWin32Error();
				Marshal.FreeHGlobal(psid);
				throw new Exception(new Win32Exception(lastError).Message);
			}
			return psid;
		}
	}
}
