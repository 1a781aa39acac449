using System.Collections.Generic;
using System.Threading.Tasks;
using Trace.Integration.Lib.Api.Models;
using Trace.Integration.Lib.Api.Physicians;
using Trace.Integration.Lib.Api.Physicians.Data;
using Trace.Integration.Lib.Api.Visits;
using Xunit;

namespace Enterprise.Tests.Integration
{
    public class LibApiTests
    {
        private static Physician Valid() => new Physician { ExternalId = 7, FacilityId = 2, FirstName = "Ann", LastName = "Lee", State = "OH", City = "Akron" };

        /// <summary>Repository given by the test: one stored physician, and a record of the writes.</summary>
        private class Repository : IPhysiciansDataRepository
        {
            public Physician Stored;
            public readonly List<string> Calls = new List<string>();
            public Task<int> UpdatePhysicianAsync(Physician physician) { Calls.Add("update " + physician.PhysicianId); return Task.FromResult(physician.PhysicianId); }
            public Task<int> CreatePhysicianAsync(Physician physician) { Calls.Add("create"); return Task.FromResult(99); }
            public Task<bool> HidePhysicianAsync(int phsycianId) { Calls.Add("hide " + phsycianId); return Task.FromResult(true); }
            public Task<Physician> GetPhysicianAsync(int phsycianId) => Task.FromResult(Stored);
            public Task<Physician> GetPhysicianByExternalIdAndFacilityIdAsync(Physician physician) =>
                Task.FromResult(Stored != null && Stored.ExternalId == physician.ExternalId && Stored.FacilityId == physician.FacilityId ? Stored : null);
        }

        [Fact]
        public void PhysicianNeedsIdsNamesAndPlace()
        {
            var service = new PhysiciansService(new Repository());
            Assert.True(service.Validate(Valid()));
            foreach (var broken in new[]
            {
                new Physician { FacilityId = 2, FirstName = "Ann", LastName = "Lee", State = "OH", City = "Akron" },
                new Physician { ExternalId = 7, FirstName = "Ann", LastName = "Lee", State = "OH", City = "Akron" },
                new Physician { ExternalId = 7, FacilityId = 2, LastName = "Lee", State = "OH", City = "Akron" },
                new Physician { ExternalId = 7, FacilityId = 2, FirstName = "Ann", State = "OH", City = "Akron" },
                new Physician { ExternalId = 7, FacilityId = 2, FirstName = "Ann", LastName = "Lee", City = "Akron" },
                new Physician { ExternalId = 7, FacilityId = 2, FirstName = "Ann", LastName = "Lee", State = "OH" },
            })
                Assert.False(service.Validate(broken));
        }

        [Fact]
        public async Task AddUpdateCreatesNewUpdatesKnownAndSkipsInvalidPhysicians()
        {
            var repository = new Repository();
            var service = new PhysiciansService(repository);

            Assert.Null(await service.AddUpdatePhysicianAsync(null));
            Assert.Null(await service.AddUpdatePhysicianAsync(new Physician { ExternalId = 7 }));
            Assert.Empty(repository.Calls);

            Assert.Equal(99, await service.AddUpdatePhysicianAsync(Valid()));

            repository.Stored = new Physician { PhysicianId = 31, ExternalId = 7, FacilityId = 2 };
            var known = Valid();
            known.PhysicianId = 5;
            Assert.Equal(31, await service.AddUpdatePhysicianAsync(known));

            Assert.False(await service.DeletePhysicianAsync(0));
            Assert.True(await service.DeletePhysicianAsync(31));
            Assert.Equal(new[] { "create", "update 31", "hide 31" }, repository.Calls);
        }

        [Fact]
        public void VisitNeedsAPatientAndAPositiveOrUnassignedAccount()
        {
            var service = new VisitsService(new VisitsDataAccess());

            Assert.True(service.ValidateVisit(new Visit(), 1));
            Assert.False(service.ValidateVisit(new Visit(), 0));

            Assert.True(service.ValidateAccountNumber("UNASSIGNED"));
            Assert.True(service.ValidateAccountNumber("12"));
            foreach (var account in new[] { "0", "-5", "", null, "unassigned", "12a", "99999999999" })
                Assert.False(service.ValidateAccountNumber(account));
        }
    }
}
