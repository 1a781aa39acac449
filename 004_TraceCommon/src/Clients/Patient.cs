/*
 * Holds one patient visit's identifiers and demographics and can copy itself.
 */
using System;
using Trace.Common.Core;

namespace Trace.Common.Clients
{
    public class Patient
    {
        public int HL7VisitID { get; set; }
        public int VisitID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string AccountNumber { get; set; }
        public string MRN { get; set; }
        public DateTime DOB { get; set; }
        public DateTime AdmitDate { get; set; }
        public string Payer { get; set; }
        public string InsuranceID { get; set; }
        public string SiteID { get; set; }

        /// <summary>
        /// Copies all eleven properties; each is a value type or string, so the copy shares no
        /// mutable state. A new property must be added here too.
        /// </summary>
        public Patient Clone()
        {
            return new Patient
                       {
                           AccountNumber = this.AccountNumber,
                           AdmitDate = this.AdmitDate,
                           DOB = this.DOB,
                           FirstName = this.FirstName,
                           HL7VisitID = this.HL7VisitID,
                           InsuranceID = this.InsuranceID,
                           LastName = this.LastName,
                           MRN = this.MRN,
                           Payer = this.Payer,
                           SiteID = this.SiteID,
                           VisitID = this.VisitID
                       };
        }

    }
}
