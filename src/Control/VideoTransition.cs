namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// An enumerated type that allows clients to specify which video transition type to use 
	/// in certain transitions methods, such as Cross().
	/// </summary>
	public enum VideoTransition
	{
		/// <summary>
		/// Values are explicit so that reordering the members keeps the numbers clients send.
		/// </summary>
		None				= 0,
		Dissolve			= 1,
		FadeFromMatte		= 2,
		FadeToMatte			= 3,
		FadeThruMatte		= 4
	};
}
