/*
 * Wraps a Trace.Common.Patients.Patient instance to fetch, search, and add or update patient
 * records. AddUpdatePatientAsync runs a search built from the incoming patient's fields. It then
 * either updates the first match or creates a new record, and reports the outcome as a string
 * instead of throwing.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Trace.Common.Patients;
using Trace.Common.Patients.Models;
using LandaRen.Core;

namespace Trace.Integration.Lib.Api.Patients
{
    public class PatientsService
    {
        Trace.Common.Patients.Patient _patientAccess { get; }

        public PatientsService(Trace.Common.Patients.Patient patientAccess)
        {
            _patientAccess = patientAccess;
        }

        /// <summary>
        /// Retrieves Patient data by HL7VisitID
        /// </summary>
        /// <param name="hl7VisitId"></param>
        /// <returns></returns>
        public async Task<PatientDataItemSimple> GetPatientAsync(int hl7VisitId)
        {
            // Looks up by HL7 visit id only; the plain visit id is passed as null.
            return await _patientAccess.GetPatientCoreDataAsync(visitId: null, hl7VisitId: hl7VisitId);
        }

        /// <summary>
        /// The signature is asynchronous, but the method awaits nothing, so the search and the
        /// write run synchronously before the returned task completes.
        /// </summary>
        public async Task<string> AddUpdatePatientAsync(PatientItem patient, string userId)
        {
            try
            {
                PatientQuery searchData = new PatientQuery
                {
                    AccountNumber = patient.AccountNumber,
                    AdmitDate = patient.AdmitDate,
                    Dob = patient.Dob,
                    FirstName = patient.FirstName,
                    LastName = patient.LastName,
                    InsuranceID = patient.InsuranceID,
                    MedicalRecordNumber = patient.MedicalRecordNumber,
                    Payer = patient.Payer,
                    UserID = userId,
                };

                List<PatientSearchMatchItem> results = _patientAccess.SearchPatients(searchData);

                // Any search match at all leads to an update of the first matched record.
                if (results != null && results.Count > 0)
                {
                    // A match without a VisitID is updated with id 0 through GetValueOrDefault.
                    _patientAccess.Update(results[0].VisitID.GetValueOrDefault(),
                                                         patient.FirstName,
                                                         patient.LastName,
                                                         patient.Dob,
                                                         patient.MedicalRecordNumber,
                                                         patient.AdmitDate,
                                                         patient.InsuranceID,
                                                         patient.Payer,
                                                         patient.AccountNumber);
                }
                else // No patients found
                {
                    // The two zero arguments and the TraceManager application value are the same
                    // for every new patient created here.
                    _patientAccess.Create(patient, 0, 0, userId, ApplicationEnum.TraceManager);
                }
                return "sucess";
            }
            catch(Exception)
            {
                // Any exception from the search, update or create is caught and turned into
                // "failure", so callers see no error details.
                return "failure";
            }
        }

        /// <summary>
        /// Returns the search results unchanged and, like AddUpdatePatientAsync, runs
        /// synchronously.
        /// </summary>
        public async Task<List<PatientSearchMatchItem>> SearchForPatientAsync(PatientQuery patientSearch)
        {
            return _patientAccess.SearchPatients(patientSearch);
        }
    }
}
