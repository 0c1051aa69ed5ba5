/*
 * Runs the calling thread as the Windows identity behind a token while this object lives, and
 * Dispose switches it back; a zero token leaves the thread's identity untouched.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ComponentModel;

namespace IxmeZo.Mseries.Security
{
	public class Impersonator2 : IDisposable
	{
		private WindowsImpersonationContext _impersonationContext;

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool RevertToSelf();

		public Impersonator2(IntPtr idToken) 
		{
			if (idToken != IntPtr.Zero) 
			{
				// needed if we attempt an impersonation while already impersonating
				bool retVal = RevertToSelf();
				if (!retVal) 
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}

				// now impersonate using provided credentials
				try 
				{
					WindowsIdentity identity = new WindowsIdentity(idToken);
					_impersonationContext = identity.Impersonate();
				}
				catch 
				{
					// Any failure building the identity or starting impersonation surfaces as
					// ImpersonationException.
					throw new ImpersonationException("Could not impersonate user");
				}
			}
		}
		public void Dispose() 
		{
			if (_impersonationContext != null)
			{
				_impersonationContext.Undo();
				// Clearing the context makes a second Dispose call do nothing.
				_impersonationContext = null;
			}
		}

	}
}
