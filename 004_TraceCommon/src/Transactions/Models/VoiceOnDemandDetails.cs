using System;

namespace Trace.Common.Transactions.Models
{
    /// <summary>The voice on demand details model.</summary>
    [Serializable]
    public class VoiceOnDemandDetails
    {
        /// <summary>Gets or sets the call information.</summary>
        public string CallInformation { get; set; }
        
        /// <summary>Gets or sets the call type.</summary>
        public string CallType { get; set; }

        /// <summary>Gets or sets the call duration.</summary>
        public TimeSpan CallDuration { get; set; }
    
        /// <summary>Gets or sets the recording length.</summary>
        public TimeSpan RecordingLength { get; set; }
    
        /// <summary>Gets or sets the entered by first name.</summary>
        public string EnteredByFirstName { get; set; }
    
        /// <summary>Gets or sets the entered by last name.</summary>
        public string EnteredByLastName { get; set; }
    
        /// <summary>Gets or sets the team name.</summary>
        public string TeamName { get; set; }
    
        /// <summary>Gets or sets the transaction date.</summary>
        public DateTime TransactionDate { get; set; }

        /// <summary>Gets or sets a value indicating whether is empty.</summary>
        public bool IsEmpty { get; set; }
    }
}
