/*
 * Extends IMediaMgr3 with a consolidate-media call that takes an object list of uris, like
 * InvokeDeleteAssets and InvokeMoveAssets, instead of one uri.
 */
using System;
using System.Windows.Forms; // for Application
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace IxmeZo.Mseries.MediaMgr
{
	[Guid("a602ec60-389b-11df-9879-0800200c9a66"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaMgr4 : IMediaMgr3
	{
		int InvokeConsolidateMediaEx(object uriList);
	}
}
