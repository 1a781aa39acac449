/*
 * Builds the chain around one transaction tracking number: its ancestors up to the topmost
 * transaction, and its descendants. GetTransactionChain is the only way in; it creates an empty
 * chain and fills Originator and Ancestors from repeated parent lookups. It then fills Descendants
 * with a single data access query.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Trace.Common.Transactions.DataAccess;

namespace Trace.Common.Transactions
{
    //Models
    public class TransactionChain
    {
        //Helper Methods
        public static TransactionChain GetTransactionChain(int trackingNumber, string connectionString)
        {
            // The two steps set separate properties and each creates its own data access object
            // from the same connection string, so neither depends on the other.
            var justAddedTransaction = new TransactionChain();

            // Load ID's into list
            justAddedTransaction.SetAncestorsForTransaction(trackingNumber, connectionString);

            // Gather child ids
            justAddedTransaction.SetDescendantsForTransaction(trackingNumber, connectionString);

            return justAddedTransaction;
        }

        private void SetAncestorsForTransaction(int trackingNumber, string connectionString)
        {
            var ancestors = new List<int>();
            // Find Parent TN From TN
            var transactionDataAccess = new TransactionDataAccess(connectionString);

            var parentId = transactionDataAccess.GetParentTrackingNumber(trackingNumber);

            // A transaction with no parent is its own originator, and Ancestors becomes an empty
            // list rather than null.
            if (!parentId.HasValue)
            {
                Originator = trackingNumber;
                Ancestors = ancestors;
                return;
            }
            // while this TN has a parent
            while (parentId.HasValue)
            {
                // Ancestors are stored nearest first; for 30 with parent 20, whose parent is 10,
                // which has none, the list is [20, 10] and Originator is 10.
                ancestors.Add(parentId.Value);

                // look up the parent of this TN

                var returnValue = transactionDataAccess.GetParentTrackingNumber(parentId.Value);
                // Originator is assigned only when the walk reaches a tracking number whose own
                // parent lookup returns null.
                if (!returnValue.HasValue)
                {
                    Originator = parentId.Value;
                }

                // continue loop
                parentId = returnValue;
            }
            Ancestors = ancestors;
        }


        private void SetDescendantsForTransaction(int trackingNumber, string connectionString)
        {
            var transactionDataAccess = new TransactionDataAccess(connectionString);
            // The list is used as the data access returns it; no ordering or filtering is applied
            // here.
            Descendants = transactionDataAccess.GetDescendantTrackingNumbers(trackingNumber);
        }

        //Properties
        public int Originator
        {
            get;
            set;
        }
        public List<int> Ancestors
        {
            get;
            set;
        }
        public List<int> Descendants
        {
            get;
            set;
        }

    }
}
