/*
 * NUnit fixture that runs each of MediaAccessSrv's four public checks under two Windows accounts
 * against two permission texts. Before each test, Init creates a new service and reads both texts
 * from files. Each test stores a credential in CallContext under "UserCredentials" and
 * impersonates it inside a using block. It then passes the current token with a null volume and
 * bin name. Under the first text both accounts expect true for every check, and under the second
 * the restricted account expects false. The results depend on those accounts existing on the test
 * machine and on the files' contents.
 */
using IxmeZo.Mseries.Security;
using NUnit.Framework;
using System.Security.Principal;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;

namespace IxmeZo.Mseries.MediaAccessSecurity
{
	[TestFixture]
	public class MediaAccessTest
	{
		MediaAccessSrv ma;
		string permissions;
		string permissions2;



		/// <summary>
		/// SetUp runs before every test, so each test gets a fresh instance whose FTP flags start
		/// at true. The paths are relative to the working directory, two levels up, so a run from
		/// bin\Debug reads the project folder's files. A missing file makes StreamReader throw, and
		/// the test errors before it runs.
		/// </summary>
		[SetUp] public void Init()
		{
			ma = new MediaAccessSrv();

			using (StreamReader sr = new StreamReader("..\\..\\Permissions.txt"))
			{
				permissions = sr.ReadToEnd();
			}
			using (StreamReader sr = new StreamReader("..\\..\\Permissions2.txt"))
			{
				permissions2 = sr.ReadToEnd();
			}
		}


		[Test] public void ExploreBinTest()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("StandardUser", "<standard-user-password>", "", false);
			// Stores the credential in the logical call context under "UserCredentials" for any
			// code that reads that slot during the call.
			CallContext.SetData("UserCredentials", credential);
			try
			{
				// Disposing the value Impersonate returns ends the impersonation, even if the
				// check throws.
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					// The null volume and bin name are passed to MediaSecurity and would only form
					// a path in the FTP server branch, which applies to accounts named "movie" or
					// "mxfmovie".
					check = ma.IsExploreBinAllowed (permissions, null, null, user.Token);
				}
			}
			catch
			{
				// An exception becomes false, which fails this test because it expects true.
				check = false;
			}

			Assert.AreEqual
				(
					true,
					check
				);
		}

		[Test] public void ExploreBinTest2()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					// The restricted account is expected to pass under the first text; only the
					// second text is meant to refuse it.
					check = ma.IsExploreBinAllowed (permissions, null, null, user.Token);
				}
			}
			catch
			{
				check = false;
			}

			Assert.AreEqual
				(
					true,
					check
				);
		}

		[Test] public void ExploreBinTest3()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					check = ma.IsExploreBinAllowed (permissions2, null, null, user.Token);
				}
			}
			catch
			{
				// Rethrown so a failed logon or impersonation is reported as an error instead of a
				// false that would match the expected value.
				throw;
			}

			Assert.AreEqual
				(
					false,
					check
				);
		}



		[Test] public void RenameClipsTest()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("StandardUser", "<standard-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					// Rename is decided by the Write flags of each matching ACL entry.
					check = ma.IsRenameClipAllowed (permissions, null, null, user.Token);
				}
			}
			catch
			{
				check = false;
			}

			Assert.AreEqual
				(
				true,
				check
				);
		}

		[Test] public void RenameClipsTest2()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					check = ma.IsRenameClipAllowed (permissions, null, null, user.Token);
				}
			}
			catch
			{
				check = false;
			}

			Assert.AreEqual
				(
				true,
				check
				);
		}

		[Test] public void RenameClipsTest3()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					check = ma.IsRenameClipAllowed (permissions2, null, null, user.Token);
				}
			}
			catch
			{
				throw;
			}

			Assert.AreEqual
				(
				false,
				check
				);
		}




		[Test] public void DeleteClipsTest()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("StandardUser", "<standard-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					// Delete is decided by the Delete and FullControl flags of each matching
					// entry.
					check = ma.IsDeleteClipAllowed (permissions, null, null, user.Token);
				}
			}
			catch
			{
				check = false;
			}

			Assert.AreEqual
				(
				true,
				check
				);
		}

		[Test] public void DeleteClipsTest2()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					check = ma.IsDeleteClipAllowed (permissions, null, null, user.Token);
				}
			}
			catch
			{
				check = false;
			}

			Assert.AreEqual
				(
				true,
				check
				);
		}

		[Test] public void DeleteClipsTest3()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					check = ma.IsDeleteClipAllowed (permissions2, null, null, user.Token);
				}
			}
			catch
			{
				throw;
			}

			Assert.AreEqual
				(
				false,
				check
				);
		}



		[Test] public void CanChangePermissionsTest()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("StandardUser", "<standard-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					// The standard account can pass either as a member of Administrators or
					// through FullControl in the permissions text.
					check = ma.CanChangePermissions (permissions, null, null, user.Token);
				}
			}
			catch
			{
				check = false;
			}

			Assert.AreEqual
				(
				true,	
				check
				);
		}
		[Test] public void CanChangePermissionsTest2()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					check = ma.CanChangePermissions (permissions, null, null, user.Token);
				}
			}
			catch
			{
				check = false;
			}

			Assert.AreEqual
				(
				true,	
				check
				);
		}
		[Test] public void CanChangePermissionsTest3()
		{
			bool check = false;
			UserCredentials2 credential = new UserCredentials2("RestrictedUser", "<restricted-user-password>", "", false);
			CallContext.SetData("UserCredentials", credential);
			try
			{
				using(credential.Impersonate())
				{ 
					WindowsIdentity user = WindowsIdentity.GetCurrent();
					// Expects false: under the second text the restricted account is neither an
					// administrator nor granted FullControl.
					check = ma.CanChangePermissions (permissions2, null, null, user.Token);
				}
			}
			catch
			{
				throw;
			}

			Assert.AreEqual
				(
				false,	
				check
				);
		}
	}
}
