/*
 * Serializable row pairing an insurance company name with the hospital, department and team it
 * applies to, each given as an ID and a name.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    [Serializable]
    public class PatientInsuranceItem
    {
        /// <summary>
        /// ValueID is the key that DeleteInsuranceValue takes.
        /// </summary>
        public int ValueID { get; set; }
        public string HospitalID { get; set; }
        public string HospitalName { get; set; }
        public string DepartmentID { get; set; }
        public string DepartmentName { get; set; }
        public string TeamID { get; set; }
        public string TeamName { get; set; }
        public string InsCompName { get; set; }
    }
}
