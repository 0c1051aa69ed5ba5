using System;
using System.Runtime.InteropServices;
using IxmeZo.Mseries.Editor;

namespace IxmeZo.Mseries.Control
{
	#region ISimpleController

	/// <summary>
	/// This is the basic class used to control a configuration consisting of one or more
	/// supported I/O devices such as monolithic players, multichannels, ring buffers and
	/// fast push buttons. This interface supports the notion of changing one or more
	/// operating parameters as a context change operation, allowing clients to be notified
	/// of success or failure.
	/// </summary>
	[Guid("C983CB56-0803-457d-BF28-9ACD4FC572F8")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISimpleController: IDisposable
	{
		/// <summary>
		/// Closes the current channel.
		/// </summary>
		void CloseChannel();

		/// <summary>
		/// Returns a new unique (unused) program name, using
		/// the seed as provided.
		/// </summary>
		/// <remarks>
		/// If delimiter is null, will use '-',but will not add a delimiter between
		/// the seed and the numeric portion of the name if the seed ends with a delimiter
		/// already (e.g. "VO\" will not produce "VO\-n".
		/// </remarks>
		string GenerateUniqueName(String seed, String delimiter);

		/// <summary>
		/// Queries the device for the current value of a device
		/// property.
		/// </summary>
		/// <param name="propertyQuery"></param>
		/// <remarks>
		/// Devices with no current channel may return null.
		/// </remarks>
		object GetChannelProperty(String propertyQuery);

		/// <summary>
		/// Retrieves both the current bin and associated storage
		/// volume in one call, as two output arguments.
		/// </summary>
		/// <param name="volume">Returns the current storage volume name.</param>
		/// <param name="bin">Returns the current bin name. </param>
		void GetCurrentBin([MarshalAs(UnmanagedType.BStr)] ref String volume, [MarshalAs(UnmanagedType.BStr)] ref String bin);

		/// <summary>
		/// Resource variants take a resource type name and number, so one open channel can query or
		/// set a resource other than the current device.
		/// </summary>
		object GetResourceProperty(String resType, int resNum, String propertyQuery);
		object GetResourceStatus(String resType, int resNum, String statusQuery);
		/// <summary>
		/// The ref tick arguments carry the requested range in and may carry a range back out, so
		/// pass variables that are not reused as inputs afterwards.
		/// </summary>
		object GetResourceStatusRange(String resType, int resNum, String statusQuery, ref int startTick, ref int endTick);
		/// <summary>
		/// The query string is passed straight to the device; an unknown name is reported through
		/// the returned object, not by a typed error.
		/// </summary>
		object GetStatus(String statusQuery);
		object GetStatusRange(String statusQuery, ref int startTick, ref int endTick);

		/// <summary>
		/// Storage sizes come back as out ints, while the time remaining is a BSTR passed by ref,
		/// matching the marshalling used by GetCurrentBin.
		/// </summary>
		void GetStorage(String volume, out int totalStorage, out int remainingStorage, [MarshalAs(UnmanagedType.BStr)] ref String timeRemaining);
		/// <summary>
		/// A channel must be opened before the player and recorder calls are made. The argument is
		/// an untyped object, so what counts as a channel is decided by the implementation.
		/// </summary>
		void OpenChannel(Object chan);

		void RefreshChannelConfig(String changeHint);

		/// <summary>
		/// Property values travel as VARIANT objects across COM, so their type is checked only by
		/// the device.
		/// </summary>
		void SetChannelProperty(String propertyName, Object propertyValue);
		void SetCurrentBin(String volume, String bin);
		void SetResourceProperty(String resType, int resNum, String propertyName, Object propertyValue);
		/// <summary>
		/// This differs from SetResourceProperty only by the persist flag.
		/// </summary>
		void SetResourcePropertyEx(String resType, int resNum, String propertyName, Object propertyValue, bool persist);
		/// <summary>
		/// Check this before issuing commands, because void methods raise an exception when a
		/// command cannot be dispatched.
		/// </summary>
		bool IsChannelConnected();
	}

	#endregion
}
