using System;

namespace Trace.Clients.Tracker.Records.Models
{
	/// <summary>
	/// Container for queue snooze setting
	/// </summary>
	public class SnoozeSetting
	{
		/// <summary>
		/// If snoozing, this is the boolean can't be nullable because we use shorthand ? 1 : 0
		/// </summary>
		public bool IsSnoozed { get; set; }

		/// <summary>
		/// Nullable date of snooze. If snoozing, this holds the date
		/// </summary> 
		public DateTime? DateSnooze { get; set; }
	}
}
