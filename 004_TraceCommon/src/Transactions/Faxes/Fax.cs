/*
 * Fax operations for one server, where each method builds a new FaxDataAccess for that single
 * call. Nothing is cached between calls, so a change to CurrentServer takes effect on the next
 * call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using Trace.Common.Transactions.Faxes.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes
{
    /// <summary>
    /// Per-server fax operations. Instance methods use CurrentServer.AldavoDb, and the static
    /// overloads take an explicit connection string.
    /// </summary>
    public class Fax
    {
        /// <summary>
        /// Must be set before any instance method is called, because each one reads AldavoDb from
        /// it.
        /// </summary>
        public Server CurrentServer { get; set; }

        public Fax(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        /// <summary>
        /// The instance overload passes AldavoDb as given. The static overload still sanitizes it.
        /// </summary>
        public Dictionary<string, int> SubmitFax(int trackingNumber, Collection<string> faxNumbers, string source, string userId, string pageCount, FaxCoverSheet coverSheet, string faxCommand = "FC-FORWARD")
        {
            return SubmitFax(trackingNumber, faxNumbers, source, userId, pageCount, coverSheet, CurrentServer.AldavoDb, faxCommand);
        }

        public static Dictionary<string, int> SubmitFax(int trackingNumber, Collection<string> faxNumbers, string source, string userId, string pageCount, FaxCoverSheet coverSheet, string connectionString, string faxCommand = "FC-FORWARD")
        {
            // A null coversheet becomes a default one whose IsCoversheetSelected is false.
            if (coverSheet == null)
                coverSheet = new FaxCoverSheet();

            // A null or empty page count becomes "ALL".
            if (string.IsNullOrEmpty(pageCount))
                pageCount = "ALL";

            var access = new FaxDataAccess(connectionString.SanitizeConnectionString());

            return access.SubmitFax(trackingNumber, faxNumbers, source, userId, pageCount, coverSheet, faxCommand);
        }

      public string GetRemoteId(int trackingNumber)
      {
          // Unlike the static methods, this uses AldavoDb without sanitizing it.
          var access = new FaxDataAccess(CurrentServer.AldavoDb);

          var remoteid = access.GetRemoteId(trackingNumber);

          return remoteid;
      }

      public void RotateFax(string userId, string source,int trackingNumber, int degrees)
        {
            var access = new FaxDataAccess(CurrentServer.AldavoDb);

            access.RotateFax(userId, source, trackingNumber, degrees);
        }

        public string GetPreviousFaxDestination(int trackingNumber)
        {
            var access = new FaxDataAccess(CurrentServer.AldavoDb);

            var faxdestination = access.GetPreviousFaxDestination(trackingNumber);

            return faxdestination;
        }

        public void MarkFaxCertDone(int trackingNumber)
        {
            var access = new FaxDataAccess(CurrentServer.AldavoDb);

            access.MarkFaxCertDone(trackingNumber);
        }

        public void MarkFaxCertDone(IEnumerable<int> trackingNumbers)
        {
            var access = new FaxDataAccess(CurrentServer.AldavoDb);

            // All tracking numbers share one FaxDataAccess and may run concurrently in any order.
            // If a call fails, Parallel.ForEach throws an AggregateException after the loop ends.
            System.Threading.Tasks.Parallel.ForEach(trackingNumbers, trackingNumber =>
            {
                access.MarkFaxCertDone(trackingNumber);
            });
        }

        public static bool IsMagicFaxNumber(string phoneNum, string connectionString)
        {
            // Static, so it needs only a connection string and no Server.
            var access = new FaxDataAccess(connectionString.SanitizeConnectionString());

            return access.IsMagicFaxNumber(phoneNum);
        }
    }
}
