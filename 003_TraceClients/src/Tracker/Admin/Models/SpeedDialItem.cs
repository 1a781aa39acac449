/*
 * Serializable fax entry within a speed dial, linked to its dial by DialID.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    [Serializable]
    public class SpeedDialItem
    {
        /// <summary>
        /// UniqueKey, not DialID, picks out a single entry for update and delete.
        /// </summary>
        public int UniqueKey { get; set; }
        public int DialID { get; set; }
        public string PhoneNum { get; set; }
        public string DestName { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateLastEdit { get; set; }
        public string HospitalId { get; set; }
    }
}
