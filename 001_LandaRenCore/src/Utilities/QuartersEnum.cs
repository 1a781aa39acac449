namespace LandaRen.Core.Utilities
{
	/// <summary>
	/// This enumeration is used to express an opinion about the quarters of a year
	/// </summary>
	public enum QuartersEnum
	{
		/// <summary>
		/// Numbering starts at one so a quarter's value matches its number, and zero is never a
		/// quarter.
		/// </summary>
		First			= 1,
		Second			= 2,
		Third			= 3,
		Fourth			= 4
	}
}
