/*
 * Builds the list of fax destinations for one hospital from two sources. Address-book groups come
 * first, with their numbers fetched per dial ID. Stand-alone entries follow, each carrying a
 * single number. All reads go through ClientDataAccess, and each instance only holds a destination
 * name and its numbers.
 */
using System;
using System.Collections.Generic;
using Trace.Common.Clients.DataAccess;
using Trace.Common.Clients.Fax.Models;

namespace Trace.Common.Clients.Fax
{
    public class FaxAddressBook
    {
        #region Properties

        public string FaxDestination { get; set; }
        public List<string> FaxNumbers { get; set; }

        #endregion

        #region Constructor

        public FaxAddressBook()
        {
            // Starts with an empty list so callers can add to FaxNumbers without a null check.
            this.FaxNumbers = new List<string>();
        }

        #endregion

        /// <summary>
        /// Each group costs one extra query to fetch its numbers.
        /// </summary>
        public static List<FaxAddressBook> GetFaxDestinations(string hospitalId, string connectionString)
        {
            var distinationList = new List<FaxAddressBook>();
            var addressBook = ClientDataAccess.GetFaxAddressBook(hospitalId, connectionString);
            foreach (var item in addressBook)
            {
                distinationList.Add(new FaxAddressBook
                {
                    FaxDestination = item.FaxDestination,
                    FaxNumbers = GetFaxNumbersForDialId(item.DialID, hospitalId, connectionString)
                });
            }

            var addressBookEntries = ClientDataAccess.GetFaxAddressBookEntries(hospitalId, connectionString);
            foreach (var item in addressBookEntries)
            {
                // A blank number is replaced with the text "BAD NUMBER" so the entry still
                // appears. Numbers from dial-ID groups are not checked this way.
                distinationList.Add(new FaxAddressBook
                {
                    FaxDestination = item.FaxDestination,
                    FaxNumbers = new List<string> { String.IsNullOrWhiteSpace(item.FaxNumber) ? "BAD NUMBER" : item.FaxNumber }
                });
            }

            return distinationList;
        }

        private static List<string> GetFaxNumbersForDialId(int dialId, string hospitalId, string connectionString)
        {
            var faxNumbers = new List<string>();
            var entries = ClientDataAccess.GetFaxAddressBookEntries(dialId, hospitalId, connectionString);
            foreach (var entry in entries)
            {
                faxNumbers.Add(entry.FaxNumber);
            }

            return faxNumbers;
        }
    }
}
