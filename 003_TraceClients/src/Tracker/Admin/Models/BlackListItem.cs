/*
 * Serializable row of one blacklist entry, identified by its number and type.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    [Serializable]
    public class BlackListItem
    {
        /// <summary>
        /// For trusted-domain entries this holds an email domain, which is compared trimmed and
        /// lowercased.
        /// </summary>
        public string FaxNumber { get; set; }
        public int BlacklistTypeID { get; set; }
        public string BlacklistTypeName { get; set; }
        public string UserID_LastUpdated { get; set; }
        public DateTime? DateLastModified { get; set; }
        public DateTime? DateCreated { get; set; }
    }
}
