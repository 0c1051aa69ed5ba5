/*
 * Declares a COM contract for four bin and clip permission checks, each taking a permissions
 * string, volume, bin name and native user token.
 */
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.MediaAccessSecurity
{
	/// <summary>
	/// COM clients bind to this GUID and to the method order, so changing either breaks callers
	/// built against it.
	/// </summary>
	[Guid("CC53F4D1-6BC3-4D31-AB18-7CF9710D8494")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaAccessSrv
	{
		bool IsExploreBinAllowed(string permissions, string volume, string binName, IntPtr userToken);
		bool IsRenameClipAllowed(string permissions, string volume, string binName, IntPtr userToken);
		bool IsDeleteClipAllowed(string permissions, string volume, string binName, IntPtr userToken);
		bool CanChangePermissions(string permissions, string volume, string binName, IntPtr userToken);
	}
}
