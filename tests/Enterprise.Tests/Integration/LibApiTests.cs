/*
 * Tests of the integration API's service layer: physician validation and upsert, custom select
 * options labelled from a physician, export status checks, merging attachments into one PDF, and
 * visit checks. The physician and custom field services get small in-memory repositories defined
 * here, one recording its writes and one keeping option rows in a list, so a test can check both a
 * returned value and what the service asked the repository to do. The other services are built
 * with null or default data access, and only their validation or file work is exercised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PdfSharp.Pdf.IO;
using Trace.Integration.Lib.Api.CustomFields;
using Trace.Integration.Lib.Api.CustomFields.CustomFieldsData;
using Trace.Integration.Lib.Api.Export;
using Trace.Integration.Lib.Api.Media;
using Trace.Integration.Lib.Api.Models;
using Trace.Integration.Lib.Api.Physicians;
using Trace.Integration.Lib.Api.Physicians.Data;
using Trace.Integration.Lib.Api.Visits;
using Xunit;

namespace Enterprise.Tests.Integration
{
    public class LibApiTests
    {
        /// <summary>
        /// A physician with every field Validate requires; the tests copy it, or drop one field at
        /// a time.
        /// </summary>
        private static Physician Valid() => new Physician { ExternalId = 7, FacilityId = 2, FirstName = "Ann", LastName = "Lee", State = "OH", City = "Akron" };

        /// <summary>Repository given by the test: one stored physician, and a record of the writes.</summary>
        private class Repository : IPhysiciansDataRepository
        {
            /// <summary>
            /// What the lookups return; a test sets it to make a physician known or unknown to the
            /// service.
            /// </summary>
            public Physician Stored;
            /// <summary>
            /// Writes in the order made, as "create", "update id" or "hide id"; reads are not
            /// recorded.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public Task<int> UpdatePhysicianAsync(Physician physician) { Calls.Add("update " + physician.PhysicianId); return Task.FromResult(physician.PhysicianId); }
            public Task<int> CreatePhysicianAsync(Physician physician) { Calls.Add("create"); return Task.FromResult(99); }
            public Task<bool> HidePhysicianAsync(int phsycianId) { Calls.Add("hide " + phsycianId); return Task.FromResult(true); }
            public Task<Physician> GetPhysicianAsync(int phsycianId) => Task.FromResult(Stored);
            /// <summary>
            /// Returns the stored physician only when both its external id and its facility id
            /// match.
            /// </summary>
            public Task<Physician> GetPhysicianByExternalIdAndFacilityIdAsync(Physician physician) =>
                Task.FromResult(Stored != null && Stored.ExternalId == physician.ExternalId && Stored.FacilityId == physician.FacilityId ? Stored : null);
        }

        [Fact]
        public void PhysicianNeedsIdsNamesAndPlace()
        {
            var service = new PhysiciansService(new Repository());
            Assert.True(service.Validate(Valid()));
            // Each entry lacks exactly one of external id, facility id, first name, last name,
            // state and city, and each must fail.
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

            // A null physician and an invalid one both give null without any repository call.
            Assert.Null(await service.AddUpdatePhysicianAsync(null));
            Assert.Null(await service.AddUpdatePhysicianAsync(new Physician { ExternalId = 7 }));
            Assert.Empty(repository.Calls);

            // Nothing is stored yet, so the service creates and returns the id the repository
            // hands back, 99.
            Assert.Equal(99, await service.AddUpdatePhysicianAsync(Valid()));

            repository.Stored = new Physician { PhysicianId = 31, ExternalId = 7, FacilityId = 2 };
            var known = Valid();
            known.PhysicianId = 5;
            // The stored match has id 31 while the incoming physician says 5; the update is made
            // with, and returns, the stored id 31.
            Assert.Equal(31, await service.AddUpdatePhysicianAsync(known));

            // Id 0 is refused without a repository call, so the record below holds one create, one
            // update and one hide, in that order.
            Assert.False(await service.DeletePhysicianAsync(0));
            Assert.True(await service.DeletePhysicianAsync(31));
            Assert.Equal(new[] { "create", "update 31", "hide 31" }, repository.Calls);
        }

        /// <summary>Custom field repository given by the test: the physician option rows of field 40.</summary>
        private class CustomFieldsRepository : ICustomFieldsDataRepository
        {
            /// <summary>
            /// Option rows whose id is their 1-based position in the list; Create sets it from the
            /// count after adding, and Get and Hide index back by it.
            /// </summary>
            public readonly List<CustomSelectItem> Items = new List<CustomSelectItem>();
            public Task<int> CreateCustomSelectItemAsync(CustomSelectItem item) { Items.Add(item); return Task.FromResult(item.SelectValueItemId = Items.Count); }
            public Task<CustomSelectItem> GetCustomSelectItemAsync(int customSelectItemId) => Task.FromResult(Items[customSelectItemId - 1]);
            /// <summary>
            /// Hidden rows are skipped, so a hidden option is no longer found by its relation.
            /// </summary>
            public Task<CustomSelectItem> SearchCustomSelectItemByRelationIdAsync(int fieldId, int relationId) =>
                Task.FromResult(Items.FirstOrDefault(i => i.FieldID == fieldId && i.RelationId == relationId && !i.IsHidden));
            public Task<bool> HideCustomSelectItemAsync(int customSelectItemId) => Task.FromResult(Items[customSelectItemId - 1].IsHidden = true);
            /// <summary>
            /// Every field lists last name, first name and city as its display columns, in that
            /// order.
            /// </summary>
            public Task<CustomRelationalSelect> GetCustomRelationalSelectAsync(int fieldId) =>
                Task.FromResult(new CustomRelationalSelect { FieldId = fieldId, DisplayColumns = "[\"LastName\", \"FirstName\", \"City\"]" });
        }

        [Fact]
        public async Task PhysicianOptionKeepsItsIdUntilItsLabelChanges()
        {
            var physicians = new Repository { Stored = Valid() };
            var fields = new CustomFieldsRepository();
            var service = new CustomFieldsService(fields, physicians);

            // Field id 0 gives 0.
            Assert.Equal(0, await service.UpsertCustomSelectRelationalItem(0, 7));
            var first = await service.UpsertCustomSelectRelationalItem(40, 7);
            // The label joins the stored physician's display column values, in column order, with
            // a comma and a space.
            Assert.Equal("Lee, Ann, Akron", fields.Items[0].SelectValue);
            // The same label again finds the existing row and returns its id; no row is added.
            Assert.Equal(first, await service.UpsertCustomSelectRelationalItem(40, 7));

            physicians.Stored.City = "Canton";
            // A changed city changes the label: the old row is hidden and a new row is created
            // with a new id.
            Assert.NotEqual(first, await service.UpsertCustomSelectRelationalItem(40, 7));
            Assert.True(fields.Items[0].IsHidden);
            Assert.Equal("Lee, Ann, Canton", fields.Items[1].SelectValue);

            // A display column without a value leaves its part of the label empty.
            physicians.Stored.City = null;
            await service.UpsertCustomSelectRelationalItem(40, 7);
            Assert.Equal("Lee, Ann, ", fields.Items[2].SelectValue);
            // No row exists for relation 8, so nothing is deleted and the call gives false.
            Assert.False(await service.SearchDeleteCustomSelectItemAsync(0, 40, 8));

            physicians.Stored = null;
            // A physician id the repository does not know throws ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => service.UpsertCustomSelectRelationalItem(40, 8));
        }

        [Fact]
        public void ExportStatusUpdateNeedsAPatientAndAFinalStatus()
        {
            var service = new ExportService(null);

            // With patient id 1, statuses 2, 3 and 4 pass; status 1 and status 5 fall outside, and
            // id 0 fails with a valid status.
            foreach (var status in new[] { 2, 3, 4 })
                Assert.True(service.ValidateUpdateInformation(1, status));
            Assert.False(service.ValidateUpdateInformation(0, 2));
            Assert.False(service.ValidateUpdateInformation(1, 1));
            Assert.False(service.ValidateUpdateInformation(1, 5));
            // Ids below 1 are refused before the transfer queue is read.
            Assert.False(service.UpdateTranserQueueItem(0, 1, 2));
        }

        [Fact]
        public void AttachmentsCombineIntoOnePdfEndingWithTheUnconvertibleOnes()
        {
            var folder = Path.Combine(Path.GetTempPath(), "attachments-" + Guid.NewGuid().ToString("N"));
            // A 200 by 100 PNG made in memory; it is added below under an upper-case extension.
            var png = new MemoryStream();
            using (var bitmap = new Bitmap(200, 100))
            {
                bitmap.Save(png, ImageFormat.Png);
            }
            // The builder works in the given folder, which does not exist yet.
            var builder = new DocumentBuilder(folder);
            builder.AddItem("note.txt", Encoding.ASCII.GetBytes("Discharge summary"));
            builder.AddItem("scan.PNG", png.ToArray());
            builder.AddItem("letter.docx", new byte[] { 1 });
            builder.AddItem("README", new byte[] { 1 });

            // Expected: a three-page PDF, with only letter.docx named as unconvertable; the
            // extensionless README is not in that list.
            var pdf = builder.Build("b1");

            Assert.Equal(3, PdfReader.Open(pdf, PdfDocumentOpenMode.Import).PageCount);
            Assert.Equal(new[] { "letter.docx" }, builder.UnconvertableAttachments);
            // After Build only the merged PDF is left in the folder.
            Assert.Equal(new[] { pdf }, Directory.GetFiles(folder));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void VisitNeedsAPatientAndAPositiveOrUnassignedAccount()
        {
            // Built with real data access; only the checks that need no database are called.
            var service = new VisitsService(new VisitsDataAccess());

            // An empty visit passes with id 1 and fails with id 0.
            Assert.True(service.ValidateVisit(new Visit(), 1));
            Assert.False(service.ValidateVisit(new Visit(), 0));

            Assert.True(service.ValidateAccountNumber("UNASSIGNED"));
            Assert.True(service.ValidateAccountNumber("12"));
            // Refused: zero, a negative, empty, null, a lower-case "unassigned", a value with
            // letters, and an eleven-digit value above Int32.MaxValue (2147483647).
            foreach (var account in new[] { "0", "-5", "", null, "unassigned", "12a", "99999999999" })
                Assert.False(service.ValidateAccountNumber(account));
        }
    }
}
