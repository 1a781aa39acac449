namespace Trace.Clients.Tracker.Records.Models
{
    /// <summary>
	/// Container class for a specific Tracker GUI user
	/// </summary>
	public class TransactionUserItem
	{
		/// <summary>
		/// User ID
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// User concatenated name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// User first name
		/// </summary>
		public string FirstName { get; set; }

		/// <summary>
		/// User last name
		/// </summary>
		public string LastName { get; set; }

		/// <summary>
		/// HP
		/// </summary>
		public string TeamID { get; set; }
	}
}
