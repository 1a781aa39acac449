/*
 * Offers the fax operations for one server, pairing changes in the AldavoDb database with audit
 * entries. Each method builds a fresh FaxDataAccess, TrackerAudit or other helper from the stored
 * Server, so calls share nothing but that server. Where a change is audited, the change runs
 * first, so if it throws no audit entry is written. Address-book lookups go straight to the static
 * ClientDataAccess.
 */
using Trace.Clients.Tracker.Auditing;
using Trace.Clients.Tracker.Fax.DataAccess;
using Trace.Clients.Tracker.Records;
using Trace.Common.Clients.DataAccess;
using Trace.Common.Clients.Fax.Models;
using Trace.Common.Transactions;
using Trace.Common.Transactions.Faxes;
using LandaRen.Core.Servers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Trace.Clients.Tracker.Fax
{
    public class TrackerFax
    {
        public TrackerFax(Server curServer)
        {
            CurrentServer = curServer;
        }

        private Server CurrentServer { get; }

        public bool IsCoversheetIncluded(int trackingNumber)
        {
            var dataAccess = new FaxDataAccess(CurrentServer.AldavoDb);

            return dataAccess.IsCoversheetIncluded(trackingNumber);
        }

        public int GetFailedListCount(string userId, DateTime dateRange)
        {
            var dataAccess = new FaxDataAccess(CurrentServer.AldavoDb);

            return dataAccess.GetFailedListCount(userId, dateRange);
        }

        public void MarkAsDeleted(int trackingNumber, string userId)
        {
            var tracker = new TrackerAudit(CurrentServer);
            var dataAccess = new FaxDataAccess(CurrentServer.AldavoDb);
            dataAccess.MarkFaxAsDeleted(trackingNumber, userId);

            // Runs only after the delete mark succeeded.
            tracker.DeleteTransaction(userId, trackingNumber);
        }

        public void RemoveFailedFaxes(Collection<int> trackingNumberList, string userId)
        {
            var dataAccess = new FaxDataAccess(CurrentServer.AldavoDb);
            // Each number is a separate call on its own connection with no shared transaction, so
            // a failure partway leaves earlier ones removed; an empty collection does nothing and
            // a null one throws.
            foreach (int trackingNumber in trackingNumberList)
            {
                dataAccess.RemoveFailedFaxes(trackingNumber, userId);
            }
        }

        public void MarkFaxCertDone(int trackingNumber, string userId)
        {
            var fax = new Common.Transactions.Faxes.Fax(CurrentServer);
            fax.MarkFaxCertDone(trackingNumber);

            var tracker = new TrackerAudit(CurrentServer);
            tracker.MarkInboundFaxComplete(userId, trackingNumber);

            // Process security change on edit
            var rulesProcessor = new RulesProcessor(CurrentServer);
            var transaction = new Transaction(CurrentServer);
            // The team creator read here is handed to the rules processor, which runs the security
            // group assignment rules for a transaction-edit event with by-ID transfer.
            var creator = transaction.GetTeamCreator(trackingNumber);
            rulesProcessor.ProcessSecurityGroupAssignmentsForEvent(trackingNumber, creator, TransactionEventPropertySecurityTransferTypes.ById, TransactionEventTypes.TransactionEdit);

        }

        public List<AddressBookItem> GetFaxAddressBook(string hospitalId)
        {
            // Delegates to ClientDataAccess with this server's AldavoDb connection string; the
            // overloads below differ only in also passing a dial ID.
            return ClientDataAccess.GetFaxAddressBook(hospitalId, CurrentServer.AldavoDb);
        }

        public List<AddressBookItemEntry> GetFaxAddressBookEntries(string hospitalId)
        {
            return ClientDataAccess.GetFaxAddressBookEntries(hospitalId, CurrentServer.AldavoDb);
        }

        public List<AddressBookItemEntry> GetFaxAddressBookEntries(int dialId, string hospitalId)
        {
            return ClientDataAccess.GetFaxAddressBookEntries(dialId, hospitalId, CurrentServer.AldavoDb);
        }

        public void CreateAnnotatedFax(string userId, int originalTrackingNumber, int newTrackingNumber)
        {
            FaxDataAccess dataAccess = new FaxDataAccess(CurrentServer.AldavoDb);
            // The copy is made before either audit entry is written.
            dataAccess.CreateAnnotatedFax(originalTrackingNumber, newTrackingNumber);

            // With original 100 and new 200, the parent entry reads "Created annotated transaction
            // with Tracking #: 200 from Tracking #: 100" and the child entry names 100.
            string tranEntryDescP = $"Created annotated transaction with Tracking #: {newTrackingNumber} from Tracking #: {originalTrackingNumber}";
            string tranEntryDescC = $"This transaction created by annotating Tracking #: {originalTrackingNumber}";
            var tracker = new TrackerAudit(CurrentServer);
            tracker.AnnotateTransactionParent(userId, originalTrackingNumber, tranEntryDescP);
            tracker.AnnotateTransactionChild(userId, newTrackingNumber, tranEntryDescC);
        }

        /// <summary>
        /// Performs a query to check an incoming fax number against a list of
        /// blacklisted numbers.
        /// </summary>
        /// <param name="faxNumber">Incoming fax number.</param>
        /// <returns>True if fax number matches a blocked number.</returns>
        public bool IsBlacklistedNumber(string faxNumber)
        {
            // A new FaxDataAccess per check means each lookup opens its own connection.
            FaxDataAccess dataAccess = new FaxDataAccess(CurrentServer.AldavoDb);
            return dataAccess.IsBlacklistedNumber(faxNumber);
        }
    }
}
