using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// Provides an interface to the devices that support the UltraZoom feature, also known
	/// as pan and zoom, or DVE.
	/// </summary>
	/// <remarks>
	/// At the present time, MSeries supports at most one DVE, so the EmberOne SDK does not 
	/// seek to abstract the connection to a particular device.
	/// </remarks>
	[Guid("4D5BF4FB-6C3A-4FB7-8607-AB19931F30F7")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IUltraZoom
	{
		/// <summary>
		/// This clears count registers starting at regIndex.
		/// </summary>
		void ClearRegisters(int regIndex, int count);
		bool Connected();
		object GetConfigProperty(string spec);
		/// <summary>
		/// Position is reported as an x, y pair plus a scale factor, the same triple used by the
		/// register calls.
		/// </summary>
		void GetPosition(out float x, out float y, out float scale);
		void GetRegister(int regIndex, out float x, out float y, out float scale);
		void LearnRegister(int regIndex);
		/// <summary>
		/// Each motion call takes a duration, so a move is animated rather than applied instantly.
		/// </summary>
		void Pan(float x, float y, int duration);
		void RecallRegister(int regIndex, int duration);
		void SetConfigProperty(string spec, object value);
		/// <summary>
		/// SetPosition combines Pan and Zoom into one timed move.
		/// </summary>
		void SetPosition(float x, float y, float scale, int duration);
		/// <summary>
		/// SetRegister stores a position directly; LearnRegister instead stores the current
		/// position.
		/// </summary>
		void SetRegister(int regIndex, float x, float y, float scale, int duration);
		void Zoom(float scale, int duration);
	}
}
