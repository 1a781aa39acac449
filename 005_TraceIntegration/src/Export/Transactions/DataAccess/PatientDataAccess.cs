/*
 * Reads patient details for one transaction from SQL Server through Dapper and maps them onto
 * TransferPatientInfoItem. GetPatientInfo builds an ad hoc query that prefers the HL7-sourced
 * column of each field over the plain one. It can also add a document-type value from a custom
 * field table. GetFullPatientInfo uses a stored procedure instead. Both open a fresh connection
 * per call from the string kept by the constructor, which is the only state an instance holds.
 */
using Trace.Common.CustomFields;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Transactions.DataAccess
{
    public class PatientDataAccess
    {
        public PatientDataAccess(string connectionString) 
        {
            // The connection string passes through SanitizeConnectionString only here; a value
            // assigned later through the public setter is stored as given.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }
        /// <summary>
        /// Returns a list holding at most one row because of TOP 1, or an empty list when no row
        /// matches both the tracking and patient numbers.
        /// </summary>
        public List<TransferPatientInfoItem> GetPatientInfo(int trackingNumber, int patientNumber, int? docTypeId, FieldTypeEnum? docTypeFieldType)
        {
            // Each COALESCE takes the HL7 column when it is not null and otherwise the plain
            // column; PatientID has no plain counterpart and falls back to an empty string, and
            // DocType is a literal null in this query.
            string sql = @"
SELECT
    Top 1
	V.TrackNo as TrackingNumber,
	P.PatientNo as PatientNumber,
	V.TranTeam as TransactionTeamID,
	V.TranDate as TransactionDate,
	COALESCE(P.[HL7_PrimaryPatID], '') AS PatientID,
	COALESCE(P.[HL7_PatAccountNo], P.[PatAccountNo]) AS PatientAccountNumber,
	COALESCE(P.[HL7_AdmitDate], P.[AdmitDate]) AS AdmitDate,
	COALESCE(P.[HL7_InsuranceCompanyName], P.[InsuranceCompanyName]) AS InsuranceCompanyName,
	COALESCE(P.[HL7_PolicyNo], P.[PolicyNo]) AS PolicyNumber,
	COALESCE(P.[HL7_PatientName], P.[PatientName]) AS PatientName,
	COALESCE(P.[HL7_PatLastName], P.[PatLastName]) AS PatientLastName,
	COALESCE(P.[HL7_PatFirstName], P.[PatFirstName]) AS PatientFirstName,
	COALESCE(P.[HL7_PatMRNo], P.[PatMRNo]) AS MedicalRecordNumber,
	COALESCE(P.[HL7_PatDOB], P.[PatDOB]) AS PatientDob,
	H.SiteID as HospitalSiteID,
	null as DocType
FROM Aldavo as V
	LEFT JOIN vVCPatientData P
		ON P.TrackNo = V.TrackNo
	LEFT JOIN hl7_patientmaster H
		ON P.HL7_PrimaryPatID = H.PrimaryPatID

WHERE V.TrackNo = @TrackingNumber and P.PatientNo = @PatientNumber";
            // The query that joins a document-type field is used only when both arguments are
            // supplied and the field type is Dropdown or Text. Any other field type falls back
            // to the base query, so DocType stays null.
            if (docTypeId.HasValue && docTypeFieldType.HasValue && (docTypeFieldType == FieldTypeEnum.Dropdown || docTypeFieldType == FieldTypeEnum.Text))
            {
                // These are spliced into the SQL text because SQL parameters cannot stand for
                // table or column names, and they come only from these two literals: Dropdown
                // reads SelectValue from Custom.SelectValue, Text reads TextValue from
                // Custom.TextValue.
                var docTypeFieldTable = docTypeFieldType == FieldTypeEnum.Dropdown ? "Custom.SelectValue" : "Custom.TextValue";
                var docTypeValue = docTypeFieldType == FieldTypeEnum.Dropdown ? "SelectValue" : "TextValue";
                // The custom value row must match tracking number, patient number and FieldID =
                // @DocTypeId; when none exists the LEFT JOIN keeps the patient row and DocType
                // comes back null.
                sql = @"
SELECT
    Top 1
	V.TrackNo as TrackingNumber,
	P.PatientNo as PatientNumber,
	V.TranTeam as TransactionTeamID,
	V.TranDate as TransactionDate,
	COALESCE(P.[HL7_PrimaryPatID], '') AS PatientID,
	COALESCE(P.[HL7_PatAccountNo], P.[PatAccountNo]) AS PatientAccountNumber,
	COALESCE(P.[HL7_AdmitDate], P.[AdmitDate]) AS AdmitDate,
	COALESCE(P.[HL7_InsuranceCompanyName], P.[InsuranceCompanyName]) AS InsuranceCompanyName,
	COALESCE(P.[HL7_PolicyNo], P.[PolicyNo]) AS PolicyNumber,
	COALESCE(P.[HL7_PatientName], P.[PatientName]) AS PatientName,
	COALESCE(P.[HL7_PatLastName], P.[PatLastName]) AS PatientLastName,
	COALESCE(P.[HL7_PatFirstName], P.[PatFirstName]) AS PatientFirstName,
	COALESCE(P.[HL7_PatMRNo], P.[PatMRNo]) AS MedicalRecordNumber,
	COALESCE(P.[HL7_PatDOB], P.[PatDOB]) AS PatientDob,
	H.SiteID as HospitalSiteID,
	C." + docTypeValue + @" as DocType
FROM Aldavo as V
	LEFT JOIN vVCPatientData P
		ON P.TrackNo = V.TrackNo
	LEFT JOIN hl7_patientmaster H
		ON P.HL7_PrimaryPatID = H.PrimaryPatID
	LEFT JOIN " + docTypeFieldTable + @" C
		ON C.TrackNo = V.TrackNo and C.PatientNo = P.PatientNo and C.FieldID = @DocTypeId
WHERE V.TrackNo = @TrackingNumber and P.PatientNo = @PatientNumber";
            }
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<TransferPatientInfoItem>(sql, new { TrackingNumber = trackingNumber, PatientNumber = patientNumber, DocTypeId = docTypeId }, commandType: CommandType.Text).ToList();
            }
        }

        public TransferPatientInfoItem GetFullPatientInfo(int trackingNumber, int patientNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // FirstOrDefault returns null when the procedure yields no row and ignores any
                // rows after the first.
                return conn.Query<TransferPatientInfoItem>("TransferQueue_GetPatientForExport", new { TrackingNumber = trackingNumber, PatientNumber = patientNumber }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }
    }
}
