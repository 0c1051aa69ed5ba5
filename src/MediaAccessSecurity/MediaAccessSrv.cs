/*
 * Decides, for a caller's logon token, whether that user may explore a bin, rename or delete clips
 * in it, or change its permissions. Each public check impersonates the token and reads the account
 * name. On a machine the constructor's registry scan marks as a server, the two FTP accounts
 * "movie" and "mxfmovie" are answered from a per-account XML file through LoadFTPPermissions.
 * Every other user is matched against the parsed permissions string by CheckTokenAccess, and
 * Administrators pass the change-permissions check directly. Impersonation is ended with
 * RevertToSelf on each exit after it starts, and ACL refusals and exceptions are written to the
 * application server log.
 */
using System;
using System.Security.Principal;
using IxmeZo.Mseries.MediaMgr;
using IxmeZo.Mseries.AppServerLog;
using IxmeZo.Mseries.AccountValidation;
using Microsoft.Win32;
using System.Collections;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.MediaAccessSecurity
{
	/// <summary>
	/// ClassInterfaceType.None means no class interface is generated, so COM clients reach this
	/// class only through IMediaAccessSrv; the fixed Guid keeps its class id the same between
	/// builds.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), Guid("D83D4955-B883-4E26-84BA-A2D9E6453835")]
	public class MediaAccessSrv : IMediaAccessSrv
	{
		private const int SECURITY_IMPERSONATION = 2;

		/// <summary>
		/// Sets IsMember to true when the token has the SID enabled; CheckTokenAccess and
		/// CanChangePermissions call it with the impersonated identity's token.
		/// </summary>
		[DllImport("advapi32.dll")]
		public static extern bool CheckTokenMembership(IntPtr TokenHandle,IntPtr SidToCheck,out bool IsMember);

		[DllImport("advapi32.dll")]
		public static extern bool DuplicateToken(IntPtr ExistingTokenHandle,
			int SECURITY_IMPERSONATION_LEVEL,	
			ref IntPtr DuplicateTokenHandle);
		
		[DllImport("kernel32.dll")]
		public static extern bool CloseHandle(IntPtr Handle);
		/// <summary>
		/// The public checks discard the context that Impersonate returns, so this native call is
		/// what ends the thread's impersonation.
		/// </summary>
		[DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool RevertToSelf();
		/// <summary>
		/// The operation CheckTokenAccess is asked about; its switch maps each one to ACL flags,
		/// with Rename governed by the Write flags.
		/// </summary>
		private enum Permissions : int
		{
			ChangePermissions = 0,
			Explore = 1,
			Rename = 2,
			Delete = 3
		}

		/// <summary>
		/// The well-known SID string of the built-in Administrators group, converted by
		/// MediaSecurity.GetBinarySid for the membership test in CanChangePermissions.
		/// </summary>
		private string Administrators = "S-1-5-32-544";


		/// <summary>
		/// These two names, with guid and suite, are passed to every AppServerLog this class
		/// creates, so all messages from one instance carry the same identifiers.
		/// </summary>
		private const string LOCAL_USER = "AppService";
		private const string LOCAL_APP = "MediaAccessSecuritySrv";
		private string guid;
		private string suite;
		/// <summary>
		/// Overwritten at the start of every public check and read only there.
		/// </summary>
		private Version version;
		private PlatformID platformID;
		/// <summary>
		/// Computed once by the constructor, so a change to installed products is not seen by an
		/// existing instance.
		/// </summary>
		private bool isServer;
		/// <summary>
		/// Default true and written only by LoadFTPPermissions; the FTP branch reads them right
		/// after loading, so they hold the result of the last load.
		/// </summary>
		private bool ftpExploreBinAllowed=true;
		private bool ftpRenameClipsAllowed=true;
		private bool ftpDeleteClipsAllowed=true;

		// A zero token (a failed sign-in) is refused with ArgumentException, as Windows' WindowsIdentity
		// does; Mono's would give the process's own identity.
		private static WindowsIdentity Identity (IntPtr userToken)
		{
			if (userToken == IntPtr.Zero)
				throw new ArgumentException("Invalid token for impersonation - it cannot be zero.", "userToken");
			return new WindowsIdentity(userToken);
		}

		public MediaAccessSrv ()
		{
			// The "N" format gives 32 hex digits with no hyphens; Substring(20, 12) takes the last
			// 12, so suite is "MAS" followed by those 12 digits, 15 characters in all.
			guid = Guid.NewGuid ().ToString ("N");
			suite = "MAS" + guid.Substring (20, 12);
			this.isServer = this.IsServer ();
		}
		
		/// <summary>
		/// Returns true at once on NT versions below 5 or when permissions is null or empty, before
		/// any impersonation. Otherwise it answers from the FTP file or from the ACL. It returns
		/// false on any exception: allowed is only set after the last call that can throw, and
		/// logging runs only while it is false.
		/// </summary>
		public bool IsExploreBinAllowed (string permissions, string volume, string binName, IntPtr userToken)
		{
			this.platformID = Environment.OSVersion.Platform;
			this.version = Environment.OSVersion.Version;
			if (this.platformID == PlatformID.Win32NT && this.version.Major < 5)
				return true;

			bool allowed = false;

			WindowsIdentity user=null;


			if (permissions == null || permissions == "")
				return true;

			MediaSecurity ms = new MediaSecurity (permissions, volume, binName);

			try
			{
				// A zero token makes Identity throw ArgumentException; the catch below logs it
				// with an empty user name and returns false.
				user = Identity(userToken);
				// The thread now runs as the caller until RevertToSelf, so every return after this
				// point has to call it first.
				user.Impersonate ();

				// Re-read after impersonating, so Name and Token here belong to the caller's
				// identity.
				user = WindowsIdentity.GetCurrent ();

				// "HOST\movie" splits into ["HOST", "movie"], and the last part, "movie", is
				// compared; a name with no backslash stays one element and is compared whole.
				String[] acct = user.Name.Split(new Char [] {'\\'});
				if (acct[acct.Length - 1] == "movie" || acct[acct.Length - 1] == "mxfmovie")
				{
					// On a server these accounts get only the file's answer, with no ACL check and
					// no warning logged; off a server they fall through to the ACL check like any
					// other user.
					if (this.isServer)
					{
						// For example, volume "V:" and binName "Bin1" give "V:\Bin1", which
						// LoadFTPPermissions compares case-insensitively with each Bin's Name
						// attribute.
						string binLocation = volume + "\\" + binName;
						LoadFTPPermissions(acct[acct.Length - 1], binLocation);

						RevertToSelf();
						if (ExploreBinAllowedForFTP)
							return true;
						else
							return false;
					}
					
				}

				// A deny on any entry the user belongs to overrides allows from other entries; see
				// CheckTokenAccess.
				if (CheckTokenAccess (user.Token, ms, Permissions.Explore))
					allowed = true;

				if (!allowed)
					using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
					{
						logger.LogMsg (EntryPtMsgType.eWarningMsg, 0, user.Name +  " is not allowed to explore \"" + binName + "\" due to their associated access control permissions.");
					}
			}
			catch (Exception ex)
			{
				using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
				{
					logger.LogMsg (EntryPtMsgType.eErrorMsg, 0, "Exception occured: " + ex.Message + " " + (user != null ? user.Name : "") +  " will not be allowed to explore \"" + binName + "\"");
				}

				// Called even when Identity threw before impersonating.
				RevertToSelf();
				return allowed;
			}

			RevertToSelf();
			return allowed;
		}




		/// <summary>
		/// Same flow as IsExploreBinAllowed, but it uses the FTP rename flag and the Rename case of
		/// CheckTokenAccess, which reads the Write flags.
		/// </summary>
		public bool IsRenameClipAllowed (string permissions, string volume, string binName, IntPtr userToken)
		{
			this.platformID = Environment.OSVersion.Platform;
			this.version = Environment.OSVersion.Version;
			if (this.platformID == PlatformID.Win32NT && this.version.Major < 5)
				return true;

			bool allowed = false;

			WindowsIdentity user=null;


			if (permissions == null || permissions == "")
				return true;

			MediaSecurity ms = new MediaSecurity (permissions, volume, binName);

			try
			{
				user = Identity(userToken);
				user.Impersonate();

				user = WindowsIdentity.GetCurrent();

				String[] acct = user.Name.Split(new Char [] {'\\'});
				if (acct[acct.Length - 1] == "movie" || acct[acct.Length - 1] == "mxfmovie")
				{
					if (this.isServer)
					{
						string binLocation = volume + "\\" + binName;
						LoadFTPPermissions(acct[acct.Length - 1], binLocation);

						RevertToSelf();
						if (RenameClipsAllowedForFTP)
							return true;
						else
							return false;					
					}
				}
			
			
				if (CheckTokenAccess (user.Token, ms, Permissions.Rename))
					allowed = true;

				if (!allowed)
					using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
					{
						logger.LogMsg (EntryPtMsgType.eWarningMsg, 0, user.Name +  " is not allowed to rename clips in \"" + binName + "\" due to their associated access control permissions.");
					}
			}
			catch (Exception ex)
			{
				using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
				{
					logger.LogMsg (EntryPtMsgType.eErrorMsg, 0, "Exception occured: " + ex.Message + " " + (user != null ? user.Name : "") +  " will not be allowed to rename clips in \"" + binName + "\".");
				}

				RevertToSelf();
				return allowed;
			}

			RevertToSelf();
			return allowed;
		}



		/// <summary>
		/// Same flow as IsExploreBinAllowed, but it uses the FTP delete flag and the Delete flags
		/// of each ACL entry.
		/// </summary>
		public bool IsDeleteClipAllowed (string permissions, string volume, string binName, IntPtr userToken)
		{
			this.platformID = Environment.OSVersion.Platform;
			this.version = Environment.OSVersion.Version;
			if (this.platformID == PlatformID.Win32NT && this.version.Major < 5)
				return true;

			bool allowed = false;

			WindowsIdentity user=null;


			if (permissions == null || permissions == "")
				return true;

			MediaSecurity ms = new MediaSecurity (permissions, volume, binName);

			try
			{
				user = Identity(userToken);
				user.Impersonate();

				user = WindowsIdentity.GetCurrent();

				String[] acct = user.Name.Split(new Char [] {'\\'});
				if (acct[acct.Length - 1] == "movie" || acct[acct.Length - 1] == "mxfmovie")
				{
					if (this.isServer)
					{
						string binLocation = volume + "\\" + binName;
						LoadFTPPermissions(acct[acct.Length - 1], binLocation);

						RevertToSelf();
						if (DeleteClipsAllowedForFTP)
							return true;
						else
							return false;					
					}
				}

				if (CheckTokenAccess (user.Token, ms, Permissions.Delete))
					allowed = true;

				if (!allowed)
					using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
					{
						logger.LogMsg (EntryPtMsgType.eWarningMsg, 0, user.Name +  " is not allowed to delete clips in \"" + binName + "\" due to their associated access control permissions.");
					}
			}
			catch (Exception ex)
			{
				using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
				{
					logger.LogMsg (EntryPtMsgType.eErrorMsg, 0, "Exception occured: " + ex.Message + " " + (user != null ? user.Name : "") +  " will not be allowed to delete clips in \"" + binName + "\".");
				}

				RevertToSelf();
				return allowed;
			}

			RevertToSelf();
			return allowed;
		}




		/// <summary>
		/// Same early exits as the other checks. Members of Administrators are allowed, and other
		/// users need FullControl through CheckTokenAccess; on a server the FTP accounts are
		/// refused without reading any file.
		/// </summary>
		public bool CanChangePermissions (string permissions, string volume, string binName, IntPtr userToken)
		{
			this.platformID = Environment.OSVersion.Platform;
			this.version = Environment.OSVersion.Version;
			if (this.platformID == PlatformID.Win32NT && this.version.Major < 5)
				return true;

			bool allowed = false;

			WindowsIdentity user=null;


			if (permissions == null || permissions == "")
				return true;

			MediaSecurity ms = new MediaSecurity (permissions, volume, binName);


			try
			{
				user = Identity(userToken);
				user.Impersonate();

				user = WindowsIdentity.GetCurrent();

				String[] acct = user.Name.Split(new Char [] {'\\'});
				if (acct[acct.Length - 1] == "movie" || acct[acct.Length - 1] == "mxfmovie")
				{
					// on a server the FTP accounts have the rights of their permissions file, which gives none
					// to change permissions; elsewhere the ACL decides, as for everyone
					if (this.isServer)
					{
						RevertToSelf();
						return false;
					}
				}

				IntPtr ptrSid = MediaSecurity.GetBinarySid (Administrators);
				bool isAdmin = false;

				// The native return value is ignored; only isAdmin decides the branch.
				CheckTokenMembership(user.Token, ptrSid, out isAdmin);

				if (isAdmin)
					allowed = true;
				else if (CheckTokenAccess (user.Token, ms, Permissions.ChangePermissions))
					allowed = true;
				
				if (!allowed)
					using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
					{
						logger.LogMsg (EntryPtMsgType.eWarningMsg, 0, user.Name +  " is not allowed to change permissions on \"" + binName + "\" due to their associated access control permissions.");
					}
			}
			catch (Exception ex)
			{
				using (AppServerLog.AppServerLog logger = new AppServerLog.AppServerLog (this.suite, LOCAL_USER, LOCAL_APP, this.guid, 0, 0)) 
				{
					logger.LogMsg (EntryPtMsgType.eErrorMsg, 0, "Exception occured: " + ex.Message + " " + (user != null ? user.Name : "") +  " will not be allowed to change permissions on \"" + binName + "\".");
				}
				
				RevertToSelf();
				return allowed;
			}

			RevertToSelf();
			return allowed;
		}




		/// <summary>
		/// Visits every entry of the parsed permissions and considers only the entries whose SID
		/// the token belongs to. A deny returns false at once, and an allow sets allow. The result
		/// is true only if some matching entry allows and no entry visited denies. Example: groups
		/// A (allow Explore) and B (deny Explore) give false in either order: at once if B comes
		/// first, or at B after A has set allow.
		/// </summary>
		private bool CheckTokenAccess(IntPtr userToken, MediaSecurity ms, Permissions permission)
		{
			bool isMember = false;
			bool allow = false;
			string accountName;
			foreach (DictionaryEntry e in ms.permissionsLD)
			{
				accountName = (string)e.Key;

				MediaPermissionInfo mpi = ms.BinPermissions(accountName);

				// A two-part name such as "HOST\Users" that fails validation is retried as
				// "BUILTIN\Users" and skipped if that fails too.
				if (!CheckForValidAccount(accountName, mpi.IsSID))
				{
					String[] acct = accountName.Split(new Char [] {'\\'});
					if (acct.Length == 2)
					{
						accountName = "BUILTIN\\" + acct[1];
						if (!CheckForValidAccount(accountName, mpi.IsSID))
							continue;
					}
				}

				IntPtr ptrSid = IntPtr.Zero;
				// Account names are first turned into SID strings by MediaSecurity.GetSid; entries
				// flagged as SIDs are converted directly.
				if (!mpi.IsSID)
					ptrSid = MediaSecurity.GetBinarySid (MediaSecurity.GetSid (accountName));
				else
					ptrSid = MediaSecurity.GetBinarySid (accountName);
			
				try
				{
					// Any exception from the membership test ends the whole check with false, not
					// only this entry.
					CheckTokenMembership(userToken, ptrSid, out isMember);

					if (isMember) 
					{
						switch (permission)
						{
							// Only FullControl counts here, and within one entry Allow is tested
							// before Deny, so an entry with both set allows.
							case Permissions.ChangePermissions:
								if (mpi.FullControl.Allow)
									allow = true;
								else if (mpi.FullControl.Deny)
									return false;
								break;
							case Permissions.Explore:
								if (mpi.Explore.Deny || mpi.FullControl.Deny)
									return false;
								else if (mpi.Explore.Allow || mpi.FullControl.Allow)
									allow = true;
								break;
							case Permissions.Rename:
								if (mpi.Write.Deny || mpi.FullControl.Deny)
									return false;
								else if (mpi.Write.Allow || mpi.FullControl.Allow)
									allow = true;
								break;
							case Permissions.Delete:
								if (mpi.Delete.Deny || mpi.FullControl.Deny)
									return false;
								else if (mpi.Delete.Allow || mpi.FullControl.Allow)
									allow = true;
								break;
							// Reached only by values outside the four named members.
							default:
								allow = false;
								break;
						}
					}
				}
				catch
				{
					return false;
				}

			}
			return allow;
		}
		
		/// <summary>
		/// Delegates to AccountValidation; isSID says whether user holds a SID string or an account
		/// name.
		/// </summary>
		private bool CheckForValidAccount(string user, bool isSID)
		{
			AccountValidation.AccountValidation av = new AccountValidation.AccountValidation(user, isSID);
			av.CheckAccount();
			return av.IsValidAccount;
		}


		private bool ExploreBinAllowedForFTP
		{
			get { return this.ftpExploreBinAllowed; }
			set { this.ftpExploreBinAllowed = value; }
		}
		private bool RenameClipsAllowedForFTP
		{
			get { return this.ftpRenameClipsAllowed; }
			set { this.ftpRenameClipsAllowed = value; }
		}
		private bool DeleteClipsAllowedForFTP
		{
			get { return this.ftpDeleteClipsAllowed; }
			set { this.ftpDeleteClipsAllowed = value; }
		}

		/// <summary>
		/// Resets all three flags to true, so a missing file, no matching Bin, or any exception
		/// leaves everything allowed. Only the first Bin whose Name matches binLocation is read.
		/// ExploreAllow="0" turns all three off, while RenameAllow="0" and DeleteAllow="0" turn off
		/// only their own. Example: ExploreAllow="1", RenameAllow="0" gives explore true, rename
		/// false, delete true.
		/// </summary>
		private void LoadFTPPermissions(string defaultUser, string binLocation)
		{
			//initialize
			this.ExploreBinAllowedForFTP=true;
			this.RenameClipsAllowedForFTP=true;
			this.DeleteClipsAllowedForFTP=true;

			//Retrieve explore, rename, and delete permissions from file on application server.

			
			try
			{

				string filename;
				// Any account other than "movie" uses the MXF file; the callers pass only "movie"
				// or "mxfmovie".
				if (defaultUser == "movie")
					filename="C:\\profile\\config\\MoviePermissions.xml";
				else
					filename="C:\\profile\\config\\MXFMoviePermissions.xml";
				

				if (!File.Exists(filename))
					return;

				
				
				//open the xml file
				XmlDocument doc = new XmlDocument();
				string xml;
				// The callers are still impersonating at this point, so the file is opened with
				// the caller's rights; a refusal throws and lands in the catch, which allows
				// everything.
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				using(StreamReader sr = new StreamReader(fs))
				{
					xml = sr.ReadToEnd();
					sr.Close();
				}

				doc.LoadXml(xml);
				
				//loop through the rows
				foreach (XmlNode node in doc.SelectNodes("Permissions/Bin"))
				{
					XmlNodeReader jr = new XmlNodeReader(node);
					// Moves the reader onto the Bin element so that its attributes can be read.
					jr.MoveToContent();
			
					jr.MoveToAttribute ("Name");

					if (binLocation.ToLower() == jr.Value.ToLower())
					{				
						
						jr.MoveToAttribute("ExploreAllow");

						// a missing attribute leaves the reader on the one before: its value is not this one's
						if (jr.Name == "ExploreAllow" && jr.Value == "0")
						{
							this.ExploreBinAllowedForFTP = false;
							this.RenameClipsAllowedForFTP = false;
							this.DeleteClipsAllowedForFTP = false;
						}

						jr.MoveToAttribute("RenameAllow");

						if (jr.Name == "RenameAllow" && jr.Value == "0")
						{
							this.RenameClipsAllowedForFTP = false;
						}
						
						jr.MoveToAttribute("DeleteAllow");

						if (jr.Name == "DeleteAllow" && jr.Value == "0")
						{
							this.DeleteClipsAllowedForFTP = false;
						}
						
						jr.Close();
						return;
					}

					else
						jr.Close();
				}
				
				
			}
			catch
			{
				this.ExploreBinAllowedForFTP = true;
				this.RenameClipsAllowedForFTP = true;
				this.DeleteClipsAllowedForFTP = true;
			}
		}


		/// <summary>
		/// Scans each user subkey under the HKLM Installer UserData key, each of its Products, and
		/// each product's InstallProperties DisplayName, returning true at the first exact match
		/// with a fixed product name. Any exception ends the scan with false.
		/// </summary>
		private bool IsServer()
		{
			try
			{
				RegistryKey userData = Registry.LocalMachine.OpenSubKey
					("Software\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData");
								
				foreach (String compName in userData.GetSubKeyNames())
				{
					RegistryKey prods = userData.OpenSubKey(compName + "\\Products");
					if (prods == null)
						continue;
					foreach (String prodName in prods.GetSubKeyNames())
					{
						RegistryKey installProperties = prods.OpenSubKey(prodName + "\\InstallProperties");
						
						if ((string) installProperties.GetValue("DisplayName") == "IxmeZo K2 Server")
							return true;
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Empty: the class holds no handles or other resources to release.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
