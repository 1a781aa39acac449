using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LandaRen.Core;
using LandaRen.Core.Servers;
using Trace.Common.Patients.Models;
using Trace.Common.Patients.DataAccess;

namespace Trace.Common.Patients
{
    /// <summary>
    /// This class manages information about a specific patient, or set of patients
    /// </summary>
	public class Patient
    {
        //Private variables
        private readonly Server currentServer;

        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="curServer"></param>
		public Patient(Server curServer)
        {
            // The server is held for the object's lifetime; every method opens a fresh
            // PatientDataAccess against its AldavoDb connection string rather than caching one.
            currentServer = curServer;
        }

        /// <summary>
        /// This method copies the indexing information from the source to the destination transaction, thus preserving the patient data.
        /// </summary>
        /// <param name="sourceTrackingNumber"></param>
        /// <param name="sourcePatientNumber"></param>
        /// <param name="trackingNumber"></param>
        public void CopyIndexing(int sourceTrackingNumber, int sourcePatientNumber, int trackingNumber)
        {
            // No validation happens here; source and destination are passed straight through, so a
            // bad tracking or patient number surfaces only from the data layer.
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);

            dataAccess.CopyIndexing(sourceTrackingNumber, sourcePatientNumber, trackingNumber);
        }

        /// <summary>
        /// Create a new indexing record with custom datasets
        /// </summary>
        /// <param name="item"></param>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <param name="userId"></param>
        /// <param name="applicationId"> the application type that is indexing the visit. Default to Indexer </param>
        /// <returns></returns>
        public int? Create(PatientItem item, int trackingNumber, int patientNumber, string userId, ApplicationEnum? applicationId)
        {
            // Validate item before we attempt to proceed
            // This will prevent weird issues big-time from occuring in the Gartalix UI
            // especially in the Indexer
            if (!item.IsValid)
            {
                // IsValid is a flag set by the caller, not computed here, so this check only
                // trusts whatever the client side stamped on the item.
                throw new ArgumentException("Unable to create a patient using the item passed in. It is not valid.", nameof(item));
            }

            // Existing-visit items never reach the insert path below; they only link custom fields
            // to the visit and the method returns null instead of a new id.
            if (item.IsUsingExistingVisit)
            {
                // Assume this is an HL7 patient if HL7 is not empty, otherwise assume it's a Gartalix patient if visit ID is not empty
                if (item.HL7VisitID == null && item.VisitID == null)
                {
                    // At least one of the two visit ids must be present; either alone is enough to
                    // pass, and both may be set.
                    throw new ArgumentNullException(nameof(item), "Cannot index this patient to an existing visit because both the HL7 Visit ID and Visit ID are null");
                }

                // Link to it
                IndexToVisit(item.VisitID, item.HL7VisitID, trackingNumber, patientNumber, item.CustomFields, userId, applicationId);

                // Just return something because it's required for later use
                return null;
            }
            
            // Create a new patient
            return Create(new CreatePatientDataItem
            {
                trackingNumber = trackingNumber,
                patientNumber = patientNumber,
                patientFirstName = item.FirstName,
                patientLastName = item.LastName,
                patientDob = item.Dob,
                medicalRecordNumber = item.MedicalRecordNumber,
                admitDate = item.AdmitDate,
                insuranceId = item.InsuranceID,
                insurancePayer = item.Payer,
                accountNumber = item.AccountNumber,
                customFieldData = item.CustomFields,
                userId = userId,
                applicationId = applicationId
            });
        }

        /// <summary>
        /// This method indexes patient demographics to a trace document
        /// </summary>
        /// <param name="patient"></param>
        public int Create(CreatePatientDataItem patient)
        {
            // Returns the id produced by the data layer for the new record; the nullable overload
            // above forwards this value unchanged.
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.Create(patient);
        }

        /// <summary>
        /// This method inserts a record into a patient table
        /// </summary>
        /// <param name="firstName">patient FirstName</param>
        /// <param name="lastName">patient LastName</param>
        /// <param name="dateBirth">patient birthdate</param>
        /// <param name="mrnNumber">mrn number</param>
        /// <param name="admitDate">admit date</param>
        /// <param name="insuranceId">insurance id</param>
        /// <param name="payerInfo">payer information</param>
        /// <param name="accountNumber">patient  account number</param>
        /// <param name="userId">user id</param>
        /// <returns></returns>
        public int CreatePatientRecord(string firstName, string lastName, DateTime? dateBirth, string mrnNumber, DateTime? admitDate, string insuranceId, string payerInfo, string accountNumber, string userId)
        {
            // Unlike Create, this takes no tracking or patient number and no custom fields, so it
            // only writes the patient row itself.
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.CreatePatientRecord(firstName, lastName, dateBirth, mrnNumber, admitDate, insuranceId, payerInfo, accountNumber, userId);
        }

        /// <summary>
        /// Get the additional insurance summaries for a set of patients on an hl7 document
        /// </summary>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public List<PatientInsuranceSummmary> GetAdditionalInsuranceSummaries(int hl7VisitId)
        {
            // Keyed by hl7 visit only; the overload below looks the same summaries up by primary
            // patient id and account number instead.
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetAdditionalInsuranceSummaries(hl7VisitId);
        }

        /// <summary>
        /// Get the additional insurance summaries for a set of patients on an hl7 account
        /// </summary>
        /// <param name="primaryPatientId"></param>
        /// <param name="accountNumber"></param>
        /// <returns></returns>
        public List<PatientInsuranceSummmary> GetAdditionalInsuranceSummaries(string primaryPatientId, string accountNumber)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetAdditionalInsuranceSummaries(primaryPatientId, accountNumber);
        }
        
        /// <summary>
        /// This method returns detailed patient, insurance, and diagnosis information
        /// </summary>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public PatientExtendedDataItem GetExtendedPatientInformation(int hl7VisitId)
        {
            // One data access object serves all three queries so they share the same connection
            // string.
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);

            // The result is dereferenced right away, so a null from the base lookup throws
            // NullReferenceException before insurance and diagnosis are loaded.
            PatientExtendedDataItem response = dataAccess.GetExtendedPatientInformation(hl7VisitId);
            // Insurance and diagnosis lists overwrite whatever the base query may have filled in.
            response.Insurance = dataAccess.GetExtendedPatientInsuranceInformation(hl7VisitId);
            response.Diagnosis = dataAccess.GetExtendedPatientDiagnosisInformation(hl7VisitId);

            return response;
        }

        /// <summary>
        /// This method returns details about an HL7 specific visit
        /// </summary>
        /// <param name="hL7VisitId"></param>
        /// <returns></returns>
        public Hl7ExtendedPatientData GetHl7ExtendedData(int hL7VisitId)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetHl7ExtendedData(hL7VisitId);
        }
        
        /// <summary>
        /// This method returns the Patient Number
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public int GetNextPatientNumber(int trackingNumber)
        {
            // Only forwards the tracking number; how the next number is chosen lives in the data
            // layer.
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetNextPatientNumber(trackingNumber);
        }

        /// <summary>
        /// Returns the indexing information that we're looking for
        /// </summary>
        /// <param name="visitId"></param>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public PatientDataItemSimple GetPatientCoreData(int? visitId, int? hl7VisitId)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);

            // Either id may be null; the data layer decides which one wins when both are given.
            return dataAccess.GetPatientCoreData(visitId, hl7VisitId);
        }

        /// <summary>
        /// Get detailed patient information for a tracking number and (optionally) a patient index record
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientIndex"></param>
        /// <returns></returns>
        public List<PatientDataItemDetail> GetPatientCoreData(int trackingNumber, int? patientIndex)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetPatientCoreData(trackingNumber, patientIndex);
        }

        /// <summary>
        /// Async version of the visit based GetPatientCoreData method
        /// </summary>
        /// <param name="visitId"></param>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public async Task<PatientDataItemSimple> GetPatientCoreDataAsync(int? visitId, int? hl7VisitId)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return await dataAccess.GetPatientCoreDataAsync(visitId, hl7VisitId);
        }

        /// <summary>
        /// Get a list of demographic parameters for patients tied to an hl7 visit
        /// </summary>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public List<PatientSystemIndexedItem> GetPatientDemographicsByHL7Visit(int hl7VisitId)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetPatientDemographicsByHl7Visit(hl7VisitId);
        }

        /// <summary>
        /// Returns an HL7 discharge date, if it exists for a visit
        /// </summary>
        /// <param name="visitId"></param>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public DateTime? GetPatientDischargeDate(int? visitId, int? hl7VisitId)
        {
            // A non-null visit id means the document was indexed without HL7, so there is no
            // discharge date even if an hl7 id is also passed.
            if (visitId != null)
            {
                // Not an HL7 document, not applicable
                return null;
            }

            // Both ids null leaves nothing to look up, so null is returned rather than querying.
            if (hl7VisitId == null)
            {
                // For some reason gartalix and hl7 visits are null
                return null;
            }

            // Only reached with a null visit id and a non-null hl7 visit id.
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetPatientDischargeDate(hl7VisitId.Value);
        }

        /// <summary>
        /// Get a brief summary of patient data attached to the given tracking number
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public List<PatientSummaryItem> GetPatientSummaryData(int trackingNumber)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetPatientSummaryData(trackingNumber);
        }

        /// <summary>
        /// Get a brief summary of patient data attached to the given tracking number
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public async Task<List<PatientSummaryItem>> GetPatientSummaryDataAsync(int trackingNumber)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return await dataAccess.GetPatientSummaryDataAsync(trackingNumber);
        }

        /// <summary>
        /// This method returns the details of a particular patient in a transaction
        /// </summary>
        /// <param name="visitId"></param>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public PatientDataItemSimple GetTransactionPatientCoreData(int? visitId, int? hl7VisitId)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.GetTransactionPatientCoreData(visitId, hl7VisitId);
        }

        /// <summary>
        /// Evalaute whether the patient has changed by checking their visit contents
        /// </summary>
        /// <param name="visitId"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="dob"></param>
        /// <returns></returns>
        public bool PatientFirstLastDOBHasChanged(int visitId, string firstName, string lastName, DateTime? dob)
        {
            try
            {
                // Looks up by visit id only, ignoring any HL7 visit.
                var patient = GetTransactionPatientCoreData(visitId, null);
                // A missing patient counts as changed so the caller treats it as new data.
                if (patient == null) return true;

                // Comparison is exact and case sensitive; a null stored value differs from an
                // empty string, and DOB compares the full DateTime including time.
                return patient.PatientFirstName != firstName || 
                    patient.PatientLastName != lastName ||
                    patient.PatientDob != dob;
            }
            catch (Exception) { return true; }
        }

        /// <summary>
        /// This method indexes patient demographics to an existing visit
        /// </summary>
        /// <param name="visitId"> A nullable int for the visit id</param>
        /// <param name="hl7VisitId"> A nullable int for the hl7 visit id</param>
        /// <param name="trackingNumber"> a tracking number</param>
        /// <param name="patientNumber"> a patient number </param>
        /// <param name="customFieldData"> A collection of custom fields and their contents </param>
        /// <param name="userId">string user id</param>
        /// <param name="applicationId"> the id of the application where this call originally came from </param>
        /// <returns></returns>
        public void IndexToVisit(int? visitId, int? hl7VisitId, int trackingNumber, int patientNumber, System.Collections.ObjectModel.Collection<CustomFields.CustomFieldEntry> customFieldData, string userId, ApplicationEnum? applicationId)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            // Routed to the data layer Create overload that takes visit ids, so this links the
            // existing visit rather than inserting demographics.
            dataAccess.Create(visitId, hl7VisitId, trackingNumber, patientNumber, userId, applicationId, customFieldData);
        }

        /// <summary>
        /// Determine if a patient match exists by mrn and account no
        /// </summary>
        /// <param name="mrn"></param>
        /// <param name="accountNo"></param>
        /// <returns></returns>
        public PatientSearchMatchItem QuickSearchPatientsToIndex(string mrn, string accountNo)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            // Returns a single match item, not a list, unlike the search methods below.
            return dataAccess.QuickSearchPatientsToIndex(mrn, accountNo);
        }

        /// <summary>
        /// Search the database for hl7 patients using specific criteria
        /// </summary>
        /// <param name="query"></param>
        /// <param name="userId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public List<PatientSearchMatchItem> SearchHl7Patients(PatientQuery query, string userId, string siteId = null)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            // siteId defaults to null, which is passed through unchanged to the data layer.
            return dataAccess.SearchHl7Patients(query, userId, siteId);
        }

        /// <summary>
        /// This method returns a list of patients filtered by the criteria passed in
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<PatientSearchMatchItem> SearchPatients(PatientQuery query)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            return dataAccess.SearchPatients(query);
        }

        /// <summary>
        /// This method takes a tracking and patient number and tries to convert it into a visit id and hl7visit id
        /// It will return whether or not it was successful in doing so or not
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <param name="visitId"></param>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public bool TryGetPatientVisit(int trackingNumber, int patientNumber, out int? visitId, out int? hl7VisitId)
        {
            // Out values are cleared first so callers see nulls on every failure path.
            visitId = null;
            hl7VisitId = null;
            // A patient number of -1 is rejected without querying.
            if (patientNumber == -1)
            {
                return false;
            }

            PatientDataAccess patDataAccess = new PatientDataAccess(currentServer.AldavoDb);
            bool success = patDataAccess.TryGetPatientVisit(trackingNumber, patientNumber, out int? foundPvid, out int? foundHpvid);
            // Out values are copied only on success, so a failed lookup still leaves both nulls.
            if (success)
            {
                visitId = foundPvid;
                hl7VisitId = foundHpvid;
            }

            return success;
        }

        /// <summary>
        /// This method overloads the Update method to update the specific patient information
        /// by VisitID
        /// </summary>
        /// <param name="visitId">int </param>
        /// <param name="firstName">patient FirstName</param>
        /// <param name="lastName">patient LastName</param>
        /// <param name="accountNumber">account number</param>
        /// <param name="mrn">mrn number</param>
        /// <param name="dob">patient birthdate</param>
        /// <param name="policyNumber">policy number</param>
        /// <param name="insuranceCompany">insurance name</param>
        /// <param name="admitDate">admit date</param>
        /// <returns></returns>
        public void Update(int visitId, string firstName, string lastName, string accountNumber, string mrn,
            DateTime? dob, string policyNumber, string insuranceCompany, DateTime? admitDate)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            // Parameters are reordered here to match the data access signature; account number and
            // MRN move ahead of DOB.
            dataAccess.Update(visitId, firstName, lastName, accountNumber, mrn, dob, policyNumber, insuranceCompany, admitDate);
        }

        /// <summary>
        /// This method overloads the Update method to update the specific patient information by HL7VisitID
        /// </summary>
        /// <param name="visitId">int </param>
        /// <param name="patientFirstName">patient FirstName</param>
        /// <param name="patientLastName">patient LastName</param>
        /// <param name="patientDob">patient birthdate</param>
        /// <param name="medicalRecordNumber">mrn number</param>
        /// <param name="admitDate">admit date</param>
        /// <param name="insuranceId">insurance id</param>
        /// <param name="insurancePayer">payer information</param>
        /// <param name="accountNumber">account number</param>
        /// <returns></returns>
        public void Update(int visitId, string patientFirstName, string patientLastName, DateTime? patientDob,
            string medicalRecordNumber, DateTime? admitDate, string insuranceId, string insurancePayer, string accountNumber)
        {
            PatientDataAccess dataAccess = new PatientDataAccess(currentServer.AldavoDb);
            // Same target as the other Update: despite the summary, this also updates by visitId,
            // mapping insuranceId to policy number and insurancePayer to company.
            dataAccess.Update(visitId, patientFirstName, patientLastName, accountNumber, medicalRecordNumber, patientDob, insuranceId, insurancePayer, admitDate);
        }
	}
}
