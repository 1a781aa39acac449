/*
 * Ties an indexed patient to a server, user, page range and custom fields. It can test whether the
 * patient lacks both visit ids and can produce a partial copy.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Trace.Common.Core;

namespace Trace.Common.Clients
{
    public class PatientAssignment
    {
        public Patient IndexedPatient { get; set; }
        public int ServerID { get; set; }
        public string UserID { get; set; }
        public string IndexedPageRange { get; set; }
        public string Comments { get; set; }
        public List<CustomField> CustomFields { get; set; }
        public bool IsExported { get; set; }
        public System.Guid PhotoID { get; set; }

        /// <summary>
        /// Starts with an empty Patient and custom field list, so IsPatientNew and Clone need no
        /// null checks unless a caller sets these to null.
        /// </summary>
        public PatientAssignment()
        {
            IndexedPatient = new Patient();
            CustomFields = new List<CustomField>();
        }

        public bool IsPatientNew()
        {
            // New means both visit ids are zero; HL7VisitID 0 with VisitID 5 is not new.
            return (IndexedPatient.HL7VisitID == 0 && IndexedPatient.VisitID == 0);
        }

        public PatientAssignment Clone()
        {
            // Only the patient, ServerID, UserID and custom fields are copied. Page range,
            // comments, export flag and photo id keep their defaults in the copy.
            var rslt = new PatientAssignment
                       {
                           IndexedPatient = this.IndexedPatient.Clone(),
                           ServerID = this.ServerID,
                           UserID = this.UserID
                       };

            foreach (var oldCustomField in CustomFields)
            {
                // Each field is added through its own Clone rather than shared by reference.
                rslt.CustomFields.Add(oldCustomField.Clone());
            }

            return rslt;
        }

    }
}
