/*
 * Validates incoming physicians and routes them to the data repository. It updates the record
 * found by external id and facility id, or creates one when none exists. Deletion is done as a
 * hide through the repository.
 */
using System;
using System.Threading.Tasks;
using Trace.Integration.Lib.Api.Physicians.Data;
using Trace.Integration.Lib.Api.Models;

namespace Trace.Integration.Lib.Api.Physicians
{
    public class PhysiciansService
    {
        IPhysiciansDataRepository _physiciansData { get; set; }

        public PhysiciansService(IPhysiciansDataRepository data)
        {
            _physiciansData = data;
        }


        /// <summary>
        /// Returns null for null or invalid input without touching storage; otherwise returns the
        /// key the repository returns.
        /// </summary>
        public async Task<int?> AddUpdatePhysicianAsync(Physician physician)
        {
            if (physician == null)
                return null;

            if (!Validate(physician))
                return null;

            var existingPhysician = await GetPhysicianByExternalIdAndFacilityCodeAsync(physician);
            if (existingPhysician != null)
            {
                // Copying the found id onto the caller's object is what points the update at the
                // existing row; the passed Physician is changed as a side effect.
                physician.PhysicianId = existingPhysician.PhysicianId;
                var primaryKey = await _physiciansData.UpdatePhysicianAsync(physician);

                return primaryKey;
            }
            else
            {
                var primaryKey = await _physiciansData.CreatePhysicianAsync(physician);

                return primaryKey;
            }
        }

        public async Task<Physician> GetPhysicianAsync(int physicianId)
        {
            return await _physiciansData.GetPhysicianAsync(physicianId);
        }

        public async Task<Physician> GetPhysicianByExternalIdAndFacilityCodeAsync(Physician physician)
        {
            return await _physiciansData.GetPhysicianByExternalIdAndFacilityIdAsync(physician);
        }

        public async Task<bool> DeletePhysicianAsync(int physicianIdentifier)
        {
            // Ids below 1 return false without a repository call.
            if (physicianIdentifier < 1)
                return false;

            return await _physiciansData.HidePhysicianAsync(physicianIdentifier);
        }

        /// <summary>
        /// Requires a positive ExternalId and FacilityId plus a non-empty first name, last name,
        /// state and city. Whitespace-only strings pass, while a physician with FacilityId 0 fails.
        /// </summary>
        public bool Validate(Physician physician)
        {
            if (physician.ExternalId < 1)
                return false;

            if (physician.FacilityId < 1)
                return false;

            if (string.IsNullOrEmpty(physician.FirstName) || string.IsNullOrEmpty(physician.LastName))
                return false;

            if (string.IsNullOrEmpty(physician.State) || string.IsNullOrEmpty(physician.City))
                return false;

            return true;
        }
    }
}
