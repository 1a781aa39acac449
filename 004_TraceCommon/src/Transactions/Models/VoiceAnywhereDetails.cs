using System;

namespace Trace.Common.Transactions.Models
{
    /// <summary>The voice anywhere details model.</summary>
    [Serializable]
    public class VoiceAnywhereDetails
    {
        // VoiceAnywhere
        /// <summary>Gets or sets the tracking number.</summary>
        public int TrackingNumber { get; set; }
    
        /// <summary>Gets or sets the first name.</summary>
        public string FirstName { get; set; }
    
        /// <summary>Gets or sets the last name.</summary>
        public string LastName { get; set; }
    
        /// <summary>Gets or sets the transaction date.</summary>
        public DateTime TransactionDate { get; set; }
    
        /// <summary>Gets or sets the user id.</summary>
        public string McoID { get; set; }
    
        /// <summary>Gets or sets the team name.</summary>
        public string TeamName { get; set; }
       
        /// <summary>Gets or sets the total duration.</summary>
        public TimeSpan TotalDuration { get; set; }

        /// <summary>Gets or sets a value indicating whether is empty.</summary>
        public bool IsEmpty { get; set; }
    }
}
