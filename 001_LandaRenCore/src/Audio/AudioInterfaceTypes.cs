namespace LandaRen.Core.Audio
{
	/// <summary>
	/// The purpose of this enumeration is to specify the audio interfaces that
	/// can be used when recording audio in a listening post.
	/// </summary>
	public enum AudioInterfaceTypes
	{
		/// <summary>
		/// None is zero, the default when no interface is chosen.
		/// </summary>
		None,
		Engage,
		EngageIP = Engage
	}
}
