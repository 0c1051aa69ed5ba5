namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// An enumerated type that allows clients to specify which audio transition type to use 
	/// in certain transitions methods, such as Cross().
	/// </summary>
	public enum AudioTransition
	{
		/// <summary>
		/// Values are explicit so that reordering the members keeps the numbers clients send.
		/// </summary>
		None				= 0,
		CrossFade			= 1,
		FadeUp				= 2,
		FadeDown			= 3,
		FadeThruSilence		= 4
	};
}
