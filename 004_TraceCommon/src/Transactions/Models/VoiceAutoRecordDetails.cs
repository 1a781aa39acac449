using System;

namespace Trace.Common.Transactions.Models
{
    using System.Linq.Expressions;

    /// <summary>The voice auto record details model.</summary>
    public class VoiceAutoRecordDetails
    {
        /// <summary>Gets or sets a value indicating whether is empty.</summary>
        public bool IsEmpty { get; set; }

         /// <summary>Gets or sets the call start.</summary>
         public DateTime CallStart { get; set; }
         
         /// <summary>Gets or sets the call end.</summary>
         public DateTime? CallEnd { get; set; }

         /// <summary>Gets or sets the recording length.</summary>
         public TimeSpan RecordingLength { get; set; } 

         /// <summary>Gets or sets the ani.</summary>
         public string Ani { get; set; }
 
         /// <summary>Gets or sets the call state.</summary>
         public string CallState { get; set; }

         /// <summary>Gets or sets the first name.</summary>
         public string FirstName { get; set; }

         /// <summary>Gets or sets the last name.</summary>
         public string LastName { get; set; }
         /// <summary>Gets or sets the team.</summary>
         public string Team { get; set; }

    }
}
