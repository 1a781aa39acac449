/*
 * Carries the inputs for a new patient index record. Patient.Create fills it from a PatientItem
 * plus the tracking number, patient number, user and application, then hands it to the data access
 * Create.
 */
using System;
using System.Collections.ObjectModel;
using Trace.Common.CustomFields;
using LandaRen.Core;

namespace Trace.Common.Patients.Models
{
    public class CreatePatientDataItem
    {
        public int trackingNumber { get; set; }
        public int patientNumber { get; set; }
        public string patientFirstName { get; set; }
        public string patientLastName { get; set; }
        public DateTime? patientDob { get; set; }
        public string medicalRecordNumber { get; set; }
        public DateTime? admitDate { get; set; }
        public string insuranceId { get; set; }
        public string insurancePayer { get; set; }
        public string accountNumber { get; set; }
        /// <summary>
        /// Patient.Create assigns the PatientItem's CustomFields reference here, so this is null
        /// whenever that collection was null.
        /// </summary>
        public Collection<CustomFieldEntry> customFieldData { get; set; }
        public string userId { get; set; }
        /// <summary>
        /// Nullable, and Patient.Create passes its applicationId through unchanged, null included.
        /// </summary>
        public ApplicationEnum? applicationId { get; set; }
    }
}
