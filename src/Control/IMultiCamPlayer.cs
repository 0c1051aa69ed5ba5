using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// This interface is used to control a configuration consisting of one or two
	/// monolithic players, any combination of channels, and one or more multichannels.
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
	[Guid("6E4146DC-53B2-448e-BE61-34B7B79A79D9")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMultiCamPlayer : ISimplePlayerRecorder2, IMultiCamRecorder, ISimpleControllerAdmin
	{
		/// <summary>
		/// Loads two programs to an existing multicamera configuration.
		/// </summary>
		/// <param name="name1">The name of the program to be loaded to the first 
		/// signal or angle or the multicamera. This represents the network URI where
		/// the program is stored on the server.</param>
		/// <param name="name2">The name of the program to be loaded to the second 
		/// signal or angle or the multicamera. This represents the network URI where
		/// the program is stored on the server.</param>
		void LoadMultiCam(String name1, String name2);
	}
}
