using IxmeZo.Mseries.ScheduleEditor;
using IxmeZo.Mseries.Editor;
using System;
using System.Runtime.InteropServices;


namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// This interface is used to control a configuration consisting of 
	/// two monolithic players, any combination of channels, and one or more multichannels.
	/// </summary>
	/// <remarks>
	/// The design concept of the interface is that is should be simple and convenient to use.
	/// Most clients will simply load a program into a single channel, preview or subchannel.
	/// 
	/// Easy things should be easy, and hard things should be possible. To maintain 
	/// this philosophy, in rare cases the API may provide more than one way to accomplish 
	/// the same thing. Usually there will be a simple, preferred way, and an alternate
	/// means for more esoteric purposes.
	/// 
	/// Error handling is simple. A method with no return value (void) usually just 
	/// raises an exception if there is a problem dispatching the command. A method 
	/// will normally return a result of some sort if it includes an argument that may 
	/// return semantic errors in the request, such as requesting a bad property name, 
	/// or specifying an invalid bin or storage volume.
	/// </remarks>
	[Guid("24BC451A-F5AE-48C4-A138-E38C04D6AF9A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMultiCam3 : ISimplePlayerRecorder3, ISubchannel, IMultiCamPlayer
	{
		/// <summary>
		/// Loads three programs to an existing multicamera configuration.
		/// </summary>
		/// <param name="name1">The name of the program to be loaded to the first 
		/// signal or angle or the multicamera. This represents the network URI where
		/// the program is stored on the server.
		/// This program is visible.</param>
		/// <param name="name2">The name of the program to be loaded to the second 
		/// signal or angle or the multicamera. This represents the network URI where
		/// the program is stored on the server.
		/// This program is not visible, and only shares mix events with either the first or 
		/// the third signal.</param>
		/// <param name="name3">The name of the program to be loaded to the third 
		/// signal or angle or the multicamera. This represents the network URI where
		/// the program is stored on the server.
		/// This program is not visible, and only shares mix events with either the first or 
		/// the second signal.</param> 
		void LoadMultiCam3(String name1, String name2, String name3);

		/// <summary>
		/// Creates three new empty programs in an existing Multicam configuration, 
		/// naming them as specified. <see cref="IMultiCam3.LoadMultiCam3" />
		/// </summary>
		/// <param name="name1">The name of the new program to be loaded to the first 
		/// signal or angle.</param>
		/// <param name="name2">The name of the new program to be loaded to the second
		/// signal or angle. </param>
		/// <param name="name3">The name of the new program to be loaded to the third
		/// signal or angle.</param>
		/// <remarks>
		/// The program name will be the name with a suffix appended.
		/// </remarks>
		void NewMultiCam3(String name1, String name2, String name3);
	}
}
