/*
 * Row model that Dapper fills by matching column names and aliases to property names. A property
 * with no matching column keeps its default, so rows from GetPatientInfo leave TransferQueueID at
 * 0, TransferProfileId empty and CustomFields null.
 */
using System;
using Trace.Common.CustomFields;

namespace Trace.Integration.Export.Transactions.DataAccess
{
    public class TransferPatientInfoItem
    {
        public int TransferQueueID { get; set; }
        public int TrackingNumber { get; set; }
        /// <summary>
        /// PatientNumber, AdmitDate and PatientDob are nullable, so database nulls, such as those
        /// produced by the left joins, map to null.
        /// </summary>
        public int? PatientNumber { get; set; }
        public string TransactionTeamID { get; set; }
        public DateTime TransactionDate { get; set; }
        public string PatientID { get; set; }
        public string PatientAccountNumber { get; set; }
        public DateTime? AdmitDate { get; set; }
        public string InsuranceCompanyName { get; set; }
        public string PolicyNumber { get; set; }
        public string PatientName { get; set; }
        public string PatientLastName { get; set; }
        public string PatientFirstName { get; set; }
        public string MedicalRecordNumber { get; set; }
        public DateTime? PatientDob { get; set; }
        public string HospitalSiteID { get; set; }
        public string DocType { get; set; }
        public string RhaId { get; set; }
        public string LastAuditPatientAction { get; set; }
        public Guid TransferProfileId { get; set; }
        public string TranType { get; set; }
        public string SubTranType { get; set; }
        public string TeamID { get; set; }
        public string TeamDescription { get; set; }
        public string SourceID { get; set; }
        public CustomFieldEntry[] CustomFields { get; set; }
    }
}
