using System;

namespace Trace.Clients.Tracker.Records.Models
{
	/// <summary>
	/// Container to aggregate various client side search parameters as produced by the GUI
	/// </summary>
	public class SavedSearchItem
	{
		/// <summary>
		/// Trace UserID
		/// </summary>
		public string UserID { get; set; }

		/// <summary>
		/// DB manipulation placeholder
		/// </summary>
		public int Position { get; set; }

		/// <summary>
		/// Placeholder for various labels on the database row
		/// </summary>
		public string SearchLabel { get; set; }

		/// <summary>
		/// Serialized entry of the search container
		/// </summary>
		public byte[] SearchEntry { get; set; }

		/// <summary>
		/// Guid of the DB row ID
		/// </summary>
		public Guid TrackerSavedSearchID { get; set; }

		/// <summary>
		/// Whether or not the saved search applies to a worklist daily search
		/// </summary>
		public bool IsWorklistSearch { get; set; }

		/// <summary>
		/// A flattened string describing the criteria of the search (i.e. for use
		/// in a hint so the user knows the criteria without a "preview search results" function)
		/// </summary>
		public string SearchDescription { get; set; }
	}
}
