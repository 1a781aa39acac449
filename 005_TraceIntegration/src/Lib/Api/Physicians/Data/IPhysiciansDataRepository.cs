/*
 * Declares asynchronous create, update, hide and read of physicians, by id or by external id and
 * facility.
 */
using System.Threading.Tasks;
using Trace.Integration.Lib.Api.Models;

namespace Trace.Integration.Lib.Api.Physicians.Data
{
    public interface IPhysiciansDataRepository
    {
        Task<int> UpdatePhysicianAsync(Physician physician);
        Task<int> CreatePhysicianAsync(Physician physician);
        Task<bool> HidePhysicianAsync(int phsycianId);
        Task<Physician> GetPhysicianAsync(int phsycianId);
        /// <summary>
        /// Takes a whole Physician but looks it up by its external id and facility id.
        /// </summary>
        Task<Physician> GetPhysicianByExternalIdAndFacilityIdAsync(Physician physician);
    }
}
