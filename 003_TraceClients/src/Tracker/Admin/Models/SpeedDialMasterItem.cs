/*
 * Serializable speed dial header. DialID must be unique, because the single-dial lookup uses
 * SingleOrDefault.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    [Serializable]
    public class SpeedDialMasterItem
    {
        public int DialID { get; set; }
        public string Description { get; set; }
        public int FaxNumberCount { get; set; }
    }
}
