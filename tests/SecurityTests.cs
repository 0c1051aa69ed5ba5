using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using NUnit.Framework;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Tests
{
	[TestFixture]
	public class SecurityTests
	{
		[Test]
		public void CredentialsRoundTripEncryptedAndThroughSerialization()
		{
			// The last argument false marks the inputs as clear text, so Password must come back
			// encrypted rather than equal to the input.
			UserCredentials2 plain = new UserCredentials2("operator", "secret", "STUDIO", false);
			Assert.AreNotEqual("secret", plain.Password);

			// Passing the encrypted fields back with true decrypts them; Name, ClearPassword and
			// ClearDomain give the clear values.
			UserCredentials2 fromEncrypted = new UserCredentials2(plain.User, plain.Password, plain.Domain, true);
			Assert.AreEqual("operator", fromEncrypted.Name);
			Assert.AreEqual("secret", fromEncrypted.ClearPassword);
			Assert.AreEqual("STUDIO", fromEncrypted.ClearDomain);

			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, plain);
				stream.Position = 0;
				UserCredentials2 copy = (UserCredentials2)new BinaryFormatter().Deserialize(stream);
				Assert.AreEqual("secret", copy.ClearPassword);
				Assert.AreEqual(plain.User, copy.User);
			}
			// clear text given as encrypted is refused, not read as "no user, no security"
			Assert.Catch(() => new UserCredentials2("operator", "secret", "STUDIO", true));
		}

		[Test]
		public void CredentialsDecryptOnTwoThreadsAtOnce()
		{
			int wrong = 0;
			// Each thread rebuilds its own credentials 5000 times from the encrypted fields. A
			// mismatch or any exception increments the shared counter through Interlocked, so
			// updates from the two threads are not lost.
			Thread[] threads = new[] { new UserCredentials2("alpha", "alpha-pw", "A", false), new UserCredentials2("beta-user", "beta-pw", "B", false) }
				.Select(c => new Thread(() =>
				{
					for (int i = 0; i < 5000; i++)
					{
						try { if (new UserCredentials2(c.User, c.Password, c.Domain, true).ClearPassword != c.ClearPassword) Interlocked.Increment(ref wrong); }
						catch { Interlocked.Increment(ref wrong); }
					}
				})).ToArray();
			foreach (Thread t in threads) t.Start();
			foreach (Thread t in threads) t.Join();
			Assert.AreEqual(0, wrong);
		}

		[Test]
		public void SetUserCredentialsSplitsDomainAndRefusesBadNames()
		{
			AppServerMgrProxy proxy = new AppServerMgrProxy();
			// These are refused: an empty user, a name with two backslashes, a domain with no name
			// after the backslash, and an empty password.
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("", "pw", "", false));
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("a\\b\\c", "pw", "", false));
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("STUDIO\\", "pw", "", false));
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("operator", "", "", false));
			Assert.Catch(() => proxy.SetUserCredentials("operator", "pw", "", true));

			proxy.SetUserCredentials("STUDIO\\operator", "pw", "", false);
			string user, password, domain;
			proxy.GetEncryptedUserCredentials(out user, out password, out domain);
			UserCredentials2 sent = new UserCredentials2(user, password, domain, true);
			Assert.AreEqual("operator", sent.Name);
			Assert.AreEqual("STUDIO", sent.ClearDomain);
			Assert.AreEqual("pw", sent.ClearPassword);
		}
	}
}
