/*
 * Patient record filled by import parsers and read by post-processors for indexing, with a list of
 * custom field values.
 */
using System;
using System.Collections.Generic;

namespace Trace.Integration.Import
{
    public class ImportPatient
    {
        public ImportPatient()
        {
            // The list is created up front so callers can add to it or loop over it without a null
            // check.
            this.FieldList = new List<ImportPatientField>();
        }

        public string PrimaryPatientID { get; set; }

        public string MedicalRecordNumber { get; set; }

        public string AccountNumber { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime DOB { get; set; }

        public List<ImportPatientField> FieldList { get; set; }
    }
}
