using System;
using System.IO;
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
			UserCredentials2 plain = new UserCredentials2("operator", "secret", "STUDIO", false);
			Assert.AreNotEqual("secret", plain.Password);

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
		}

		[Test]
		public void SetUserCredentialsSplitsDomainAndRefusesBadNames()
		{
			AppServerMgrProxy proxy = new AppServerMgrProxy();
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("", "pw", "", false));
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("a\\b\\c", "pw", "", false));
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("STUDIO\\", "pw", "", false));
			Assert.Throws<ArgumentException>(() => proxy.SetUserCredentials("operator", "", "", false));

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
