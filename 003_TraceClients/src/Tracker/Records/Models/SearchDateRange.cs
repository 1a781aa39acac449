/*
 * Holds a begin and end date pair, visible only within this assembly.
 */
using System;

namespace Trace.Clients.Tracker.Records.Models
{
	internal class SearchDateRange
	{
		public DateTime BeginDate { get; set; }

		public DateTime EndDate { get; set; }
	}
}
