/*
 * Describes one print entry: a transaction tracking number, an optional patient number and an
 * optional list of page numbers to take from that transaction's PDF.
 */
using System.Collections.ObjectModel;

namespace Trace.Clients.Tracker.Patients.Models
{
    public class PatientPrintElement
    {
        #region Properties
        public int TrackingNumber { get; set; }
        public int? PatientNumber { get; set; }
        public Collection<int> PageRange { get; set; }
        #endregion
    }
}
