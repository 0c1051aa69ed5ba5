using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// The members take the default values 0 to 3, which cross COM and serialization as integers,
	/// so reordering them or inserting in the middle changes what existing callers mean.
	/// </summary>
	[Serializable]
	[Guid("6665A81A-7843-47a2-8B25-918B03DE0940")]
	public enum OpenMode
	{
		ReadOnly,	// open read only
		ReadWrite,	// open for read/write
		/// <summary>
		/// Other sessions may still read the clip but cannot write to it.
		/// </summary>
		Share,		// open in deny write mode - allows others to read
		Exclusive	// do not allow others to even read
	}
}
