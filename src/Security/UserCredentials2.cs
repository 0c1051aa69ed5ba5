using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;

namespace IxmeZo.Mseries.Security
{
	[Serializable]
	public class UserCredentials2 : IDisposable, ILogicalThreadAffinative
	{
		#region P/Invoke declarations

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int LogonUser(
		  String lpszUserName, 
		  String lpszDomain, 
		  String lpszPassword,
		  int dwLogonType, 
		  int dwLogonProvider, 
		  ref IntPtr phToken);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern bool CloseHandle(IntPtr handle);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int DuplicateToken( IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

		#endregion P/Invoke declarations

		#region private consts

		// Logon types
		private const int LOGON32_LOGON_INTERACTIVE = 2;
		private const int LOGON32_LOGON_SERVICE = 5;

		// Logon providers
		private const int LOGON32_PROVIDER_DEFAULT = 0;

		// Impersonation Levels
		private const int SECURITY_IMPERSONATION = 2;

		#endregion private consts

		#region private Members

		private bool _encrypted;
		private bool _useSecurity = true;
		private string _userX;
		private string _passwordX;
		private string _domainX;
		private string _userStr;
		private string _passwordStr;
		private string _domainStr;
		[NonSerialized] private object _credentialLock = new Object();
		[NonSerialized] private IntPtr _logonToken = IntPtr.Zero;
		[NonSerialized] private IntPtr _idToken = IntPtr.Zero;
		[NonSerialized] private RijndaelManaged _symmetricKey;
		[NonSerialized] private ICryptoTransform _encryptor;
		[NonSerialized] private ICryptoTransform _decryptor;

		#endregion private Members

		#region Constructors

		public UserCredentials2(string user, string password, string domain, bool encrypted)
		{
			_encrypted = encrypted;
			CreateKey();

			this.User = user;
			this.Password = password;
			this.Domain = domain;
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			_credentialLock = new Object();
			CreateKey();
		}

		private void CreateKey()
		{
			// Create and configure Rijndael encryption key
			_symmetricKey = new RijndaelManaged();
			_symmetricKey.Mode = CipherMode.CBC;
			// Encryptor and Decryptor share the same key and initialization vector
			byte[] initVector = Encoding.ASCII.GetBytes("initvector123456");
			byte[] cipherKey = new byte[]
		{
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
		};
			_encryptor = _symmetricKey.CreateEncryptor(cipherKey, initVector);
			_decryptor = _symmetricKey.CreateDecryptor(cipherKey, initVector);
		}

		#endregion Constructors

		#region Public Methods

		/**
		 * Logs on with these user credentials and returns an Impersonator instance that does not impersonate.
		 */
		public Impersonator2 Authenticate()
		{
			if (!_useSecurity)
			{
				return null;
			}
			lock (_credentialLock)
			{
				Logon();
				return new Impersonator2(IntPtr.Zero);
			}
		}

		/**
		 * Returns the logon token of these user credentials as an integer, or 0 on failure.
		 */
		public int GetUserToken()
		{
			if (!_useSecurity)
			{
				return 0;
			}

			IntPtr idToken = IntPtr.Zero;

			// logon and get user token (just read it)
			// shouldn't need to dup it - should be a handle returned by LogonUser
			int retVal = LogonUser(_userStr,
				_domainStr,
				_passwordStr,
				LOGON32_LOGON_INTERACTIVE,
				LOGON32_PROVIDER_DEFAULT,
				ref idToken);
			if (retVal == 0)
			{
				return 0;	// return 0 on error
			}

			return (int)idToken;    // return idToken as an integer
		}

		/**
		 * Returns a Impersonator instance that can impersonate these user credentials.
		 */
		public Impersonator2 Impersonate()
		{
			if (!_useSecurity)
			{
				return null;
			}
			lock (_credentialLock)
			{
				Logon();
				return new Impersonator2(_idToken);
			}
		}

		/**
		 * Returns a Impersonator instance that impersonates these user credentials if the user is in the given role.
		 */
		public Impersonator2 IsInRole(string role)
		{
			if (!_useSecurity)
			{
				return null;
			}

			Impersonator2 imp = null;

			lock (_credentialLock)
			{
				Logon();
				imp = new Impersonator2(_idToken);
			}

			WindowsPrincipal currPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			if (!currPrincipal.IsInRole(role))
			{
				imp.Dispose();
				throw new NotInRoleException("User is not in role " + role);
			}
			return imp;
		}

		#endregion Public Methods

		#region Public Properties

		public string User
		{
			get
			{
				lock (_credentialLock)
				{
					return _userX;
				}
			}
			set
			{
				lock (_credentialLock)
				{
					Logoff();
					if (_encrypted)
					{
						_userX = value;
						_userStr = Decrypt(value);
					}
					else
					{
						_userX = Encrypt(value);
						_userStr = value;
					}
					if (_userStr == "")
					{
						// Override Use of security if User is empty.
						_useSecurity = false;
					}
					else
					{
						_useSecurity = _passwordStr != "";
					}
				}
			}
		}

		public string Name
		{
			get
			{
				lock (_credentialLock)
				{
					return (_userStr == "" ? "<default>" : _userStr);
				}
			}
		}

		public string ClearPassword
		{
			get
			{
				lock (_credentialLock)
				{
					return _passwordStr;
				}
			}
		}
		public string ClearDomain
		{
			get
			{
				lock (_credentialLock)
				{
					return _domainStr;
				}
			}
		}

		public string Password
		{
			get
			{
				lock (_credentialLock)
				{
					return _passwordX;
				}
			}
			set
			{
				lock (_credentialLock)
				{
					Logoff();

					if (_encrypted)
					{
						_passwordX = value;
						_passwordStr = Decrypt(value);
					}
					else
					{
						_passwordX = Encrypt(value);
						_passwordStr = value;
					}
					if (_passwordStr == "")
					{
						// Override Use of security if Password is empty.
						_useSecurity = false;
					}
					else
					{
						_useSecurity = _userStr != "";
					}
				}
			}
		}

		public string Domain
		{
			get
			{
				lock (_credentialLock)
				{
					return _domainX;
				}
			}
			set
			{
				lock (_credentialLock)
				{
					Logoff();
					if (_encrypted)
					{
						_domainX = value;
						_domainStr = Decrypt(value);
					}
					else
					{
						_domainX = Encrypt(value);
						_domainStr = value;
					}
				}
			}
		}
		#endregion Public Properties

		#region Private Methods

		private void Logon()
		{
			// was the token already created?
			if (_logonToken == IntPtr.Zero)
			{
				// logon and get token
				int retVal = LogonUser(_userStr,
					_domainStr,
					_passwordStr,
					LOGON32_LOGON_INTERACTIVE,
					LOGON32_PROVIDER_DEFAULT,
					ref _logonToken);
				if (retVal == 0)
				{
					Logoff();
					Win32Exception e = new Win32Exception(Marshal.GetLastWin32Error());
					throw new AuthenticationException(e.Message);
				}
			}
			// impersonate
			if (_idToken == IntPtr.Zero)
			{
				// dup the login token
				int retVal = DuplicateToken(_logonToken, SECURITY_IMPERSONATION, ref _idToken);
				if (retVal == 0)
				{
					Logoff();
					Win32Exception e = new Win32Exception(Marshal.GetLastWin32Error());
					throw new ImpersonationException(e.Message);
				}
			}
		}

		private void Logoff()
		{
			if (_idToken != IntPtr.Zero)
			{
				CloseHandle(_idToken);
				_idToken = IntPtr.Zero;
			}

			if (_logonToken != IntPtr.Zero)
			{
				CloseHandle(_logonToken);
				_logonToken = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			lock (_credentialLock)
			{
				Logoff();
			}
		}

		private string Encrypt(string plainText)
		{
			string cipherText = "";
			try
			{
				// Convert our plaintext into a byte array (don't use Unicode).
				byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

				// Define memory stream which will be used to hold encrypted data.
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// Define cryptographic stream (always use Write mode for encryption).
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, _encryptor, CryptoStreamMode.Write))
					{
						// Start encrypting.
						cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

						// Finish encrypting.
						cryptoStream.FlushFinalBlock();

						cryptoStream.Close();
					}

					// Convert our encrypted data from a memoryStream into a byte array.
					byte[] cipherTextBytes = memoryStream.ToArray();

					// Convert encrypted data into a base64-encoded string.
					cipherText = Convert.ToBase64String(cipherTextBytes);
					memoryStream.Close();
				}
			}
			catch
			{
				cipherText = "";
			}

			// Return encrypted string.
			return cipherText;
		}

		private string Decrypt(string cipherText)
		{
			string plainText = "";
			try
			{
				// Convert our ciphertext into a byte array.
				byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

				// Define memory stream which will be used to hold encrypted data.
				using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
				{
					// Define cryptographic stream (always use Read mode for decryption).
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, _decryptor, CryptoStreamMode.Read))
					{
						// Since at this point we don't know what the size of decrypted data
						// will be, allocate the buffer long enough to hold ciphertext;
						// plaintext is never longer than ciphertext.
						byte[] plainTextBytes = new byte[cipherTextBytes.Length];

						// Start decrypting.
						int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

						plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

						cryptoStream.Close();
					}
					memoryStream.Close();
				}
			}
			catch
			{
				// Only an empty value (what Encrypt makes of null) reads as empty; credentials that
				// do not decrypt are refused rather than read as "no security".
				if (!String.IsNullOrEmpty(cipherText))
				{
					throw;
				}
				plainText = "";
			}

			return plainText;
		}

		#endregion Private Methods
	}
}
