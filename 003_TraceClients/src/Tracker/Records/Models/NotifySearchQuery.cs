using System;

namespace Trace.Clients.Tracker.Records.Models
{
	/// <summary>
	/// Container to aggregate various client side search parameters as produced by the GUI
	/// </summary>
	[Serializable]
	public class NotifySearchQuery: SearchQuery
	{
		/// <summary>
		/// Tracking Number to filter by
		/// </summary>
		public int? TrackingNumber { get; set; }

		/// <summary>
		/// NotificationSearchType type
		/// </summary>
		public NotificationSearchType SearchType { get; set; }

		/// <summary>
		/// Recency, in days, of Quality items
		/// </summary>
		public int InboundDaysBack { get; set; }

		/// <summary>
		/// Recency, in days, of Reporting items
		/// </summary>
		public int FailedDaysBack { get; set; }
    }
}
