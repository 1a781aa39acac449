using System;
using System.Collections.Generic;
using System.Linq;
using Trace.Common.Transactions.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Models
{
    /// <summary>The transaction event queue.</summary>
    public class TransactionEventQueue
    {
        /// <summary>Initializes a new instance of the <see cref="TransactionEventQueue"/> class.</summary>
        public TransactionEventQueue()
        {
        }

        /// <summary>Gets or sets the transaction queue id.</summary>
        public int TransactionQueueID { get; set; }

        /// <summary>Gets or sets the tracking number.</summary>
        public int TrackingNumber { get; set; }

        /// <summary>Gets or sets the transaction rule id.</summary>
        public int TransactionEventRuleID { get; set; }

        /// <summary>Gets or sets the date created.</summary>
        public DateTime DateCreated { get; set; }

        /// <summary>Gets or sets the date processed.</summary>
        public DateTime? DateProcessed { get; set; }

        /// <summary>Gets or sets the date errored.</summary>
        public DateTime? DateErrored { get; set; }

        /// <summary>Gets or sets the processing result message.</summary>
        public string ProcessingResult { get; set; }

        /// <summary>The get open queue items.</summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>The <see cref="List{T}"/>.</returns>
        public static List<TransactionEventQueue> GetOpenQueueItems(string connectionString)
        {
            var output = new List<TransactionEventQueue>();

            // The raw connection string is sanitized before use, as every data access class in
            // this library does.
            var transactionEventsDataAccess = new TransactionEventsDataAccess(connectionString.SanitizeConnectionString());
            var results = transactionEventsDataAccess.GetOpenQueueItems()
                .Select(s =>
                {
                    // Appending an empty string turns a null ProcessingResult into "", so callers
                    // can use the message without a null check; a non-null message passes through
                    // unchanged.
                    s.ProcessingResult = s.ProcessingResult + string.Empty;
                    return s;
                }).ToList();

            // Null rows are dropped here, so the returned list holds only non-null items and is
            // empty, not null, when the query returns nothing.
            foreach (var transactionEventsModel in results)
            {
                if (transactionEventsModel != null)
                {
                    output.Add(transactionEventsModel);
                }
            }

            return output;
        }
    }
}
