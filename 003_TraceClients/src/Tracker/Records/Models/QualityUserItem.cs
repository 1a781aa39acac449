namespace Trace.Clients.Tracker.Records.Models
{
	/// <summary>
	/// Container class for a given client side GUI user
	/// </summary>
	public class QualityUserItem
	{
        /// <summary>
        /// Rhapsody ID
        /// </summary>
        public string RhaId { get; set; }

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
        public string TeamId { get; set; }
	}
}
