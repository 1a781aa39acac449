/*
 * Wraps VisitsDataAccess with the visit rules. CreateVisitAsync first searches by patient id and
 * account number and returns null instead of inserting when the search yields a visit. The other
 * async methods pass straight through, and two validators check a patient id and an account number
 * format.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Trace.Integration.Lib.Api.Models;

namespace Trace.Integration.Lib.Api.Visits
{
    public class VisitsService
    {
        private VisitsDataAccess _visitsData { get; set; }
        public VisitsService(VisitsDataAccess vData)
        {
            _visitsData = vData;
        }

        public async Task<Visit> CreateVisitAsync(Visit visit)
        {
            if (await SearchVisitAsync(visit.Hl7PatientId, visit.AccountNumber) != null)
                return null;

            return await _visitsData.InsertVisitAsync(visit);
        }

        public async Task<Visit> SearchVisitAsync(int patientId, string acctNo)
        {
            return await _visitsData.SearchVisitAsync(patientId, acctNo);
        }

        public async Task<Visit> GetVisitAsync(int visitId)
        {
            return await _visitsData.GetVisitAsync(visitId);
        }

        public async Task<IEnumerable<Visit>> GetAllVisitsForPatientAsync(int patientId)
        {
            return await _visitsData.GetAllVisitsForPatient(patientId);
        }

        public bool ValidateVisit(Visit visit, int patientId)
        {
            // Patient ids below 1 are rejected; any id of 1 or more passes.
            if (patientId < 1)
                return false;

            return true;
        }

        public bool ValidateAccountNumber(string accountNumber)
        {
            // The literal "UNASSIGNED" is accepted as is. Otherwise the text must parse as a
            // positive int: "0042" passes as 42, while "0", "-5", "12.5", "abc" and values beyond
            // int.MaxValue fail.
            if (accountNumber == "UNASSIGNED")
                return true;

            if (int.TryParse(accountNumber, out var val) && val > 0)
                return true;
            
            return false;
        }
    }
}
