/*
 * Holds one row from the EventActionsDataAccess subscription queries, which join EventActions to
 * RHA.
 */
using System;

namespace Trace.Common.EventActions
{
    public class Subscription
    {
        public int Id { get; set; }

        public string UserId { get; set; }
        
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Action { get; set; }

        /// <summary>
        /// Email1 to Email3 are the RHA EmailAddr, AlphaPageEmail and TextMessageEmail columns.
        /// </summary>
        public string Email1 { get; set; }

        public string Email2 { get; set; }

        public string Email3 { get; set; }

        public string EventType { get; set; }
    }
}
