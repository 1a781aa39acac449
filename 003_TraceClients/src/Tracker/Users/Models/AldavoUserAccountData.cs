/*
 * Internal row model that Dapper fills by column name from the first result set of the
 * account-details procedure, used by the Aldavo account readers.
 */
using System;
using System.Collections.Generic;

namespace Trace.Clients.Tracker.Users.Models
{
    class AldavoUserAccountData
    {
        public string PIN { get; set; }
        public string HomeTeam { get; set; }
        public string HomeDepartment { get; set; }
        public string HomeHospital { get; set; }
        /// <summary>
        /// Active is mapped as text, unlike the bool IsTraceActive beside it.
        /// </summary>
        public string Active { get; set; }
        public bool IsTraceActive { get; set; }
        /// <summary>
        /// This is nullable, so a NULL column maps to null.
        /// </summary>
        public DateTime? LastUsedDate { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string EmailAddr { get; set; }
        public string AlphaPageEmail { get; set; }
        public string TextMessageEmail { get; set; }
        /// <summary>
        /// Left null by Dapper; only the Aldavo readers fill it, from the second result set.
        /// </summary>
        public List<string> SecurityGroups { get; set; }
    }
}
