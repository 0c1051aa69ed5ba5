/*
 * Defines the COM-visible, IUnknown-based contract for a channel's status: its number, name,
 * template and monitor mode, thumbnails, status queries and text. It extends IDisposable so that
 * ChanStatusProxy can dispose the object it wraps.
 */
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.ChanStatus
{
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("BE6824B2-81C8-4954-A68E-77B8E19070FE")]
	public interface IChanStatus : IDisposable
	{
		// ***** Public Functions *****

		int ChannelNum				{ get; set; }
		string ChannelName			{ get; set; }
		string StatusTemplate		{ get; set; }
		string MonitorMode			{ get; set; }
		void   ClearThumbnail		();
		int    GetMonitorWndInfo	(out int left, out int top, out int width, out int height);
		object GetStatus			(string statusQuery);
		/// <summary>
		/// startUpdateNum is passed by ref, so the implementation may change it as well as set
		/// endUpdateNum.
		/// </summary>
		object GetStatusRange		(string statusQuery, ref int startUpdateNum, out int endUpdateNum);
		void   SetMonitorInfo		(int left, int top, int width, int height, int monitorHwnd);
		void   SetText				(int textIndex, string text);
		void   SetThumbnail			(object jpeg);
	}
}
