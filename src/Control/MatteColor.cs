namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// An enumerated type that provides API stability as standard colors persist in the future.
	/// </summary>
	public enum MatteColor
	{
		/// <summary>
		/// Each colour packs three bytes into one int as first &lt;&lt; 16 | second &lt;&lt; 8 |
		/// third. For example Black is 0x10 &lt;&lt; 16 | 0x80 &lt;&lt; 8 | 0x80, which is
		/// 0x108080.
		/// </summary>
		Black				= (0x10 << 16) | (0x80 << 8) | 0x80,
		/// <summary>
		/// The top byte is always below 0x100, so every value stays positive in an int.
		/// </summary>
		White				= (0xEB << 16) | (0x80 << 8) | 0x80,
		Yellow				= (0xD6 << 16) | (0x8A << 8) | 0x10,
		Cyan				= (0xBC << 16) | (0x10 << 8) | 0x99,
		Green				= (0xAC << 16) | (0x1A << 8) | 0x29,
		Magenta				= (0x4E << 16) | (0xE5 << 8) | 0xD6,
		Red					= (0x3E << 16) | (0xF0 << 8) | 0x66,
		Blue				= (0x20 << 16) | (0x75 << 8) | 0xF0
	};
}
