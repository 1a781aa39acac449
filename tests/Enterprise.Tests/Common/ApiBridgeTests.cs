using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Trace.Common.Clients;
using Trace.Common.Transactions.Faxes.Notes;
using Xunit;

namespace Enterprise.Tests.Common
{
    [Collection("PixCert")]
    public class ApiBridgeTests
    {
        private readonly ApiBridge api;

        public ApiBridgeTests(TraceClientApiFixture server)
        {
            api = new ApiBridge(server.BaseUri, 1, null, TraceClientApiFixture.SecurityId);
        }

        [Fact]
        public void ActivateUserReturnsTheUnlicensedProfileForTheRightPassPhraseOnly()
        {
            var signedIn = api.ActivateUser(TraceClientApiFixture.UserId, TraceClientApiFixture.PassPhrase, ApplicationTypes.PixCert);
            var refused = api.ActivateUser(TraceClientApiFixture.UserId, "wrong", ApplicationTypes.PixCert);

            Assert.Equal(TraceClientApiFixture.UserId, signedIn.UserData.UserID);
            Assert.True(signedIn.UserData.IsActive);
            Assert.False(signedIn.UserData.IsLicensed);
            Assert.NotNull(signedIn.UserData.FaxSettings.FaxFavorites);
            Assert.Null(refused.UserData);
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)Assert.IsType<WebException>(refused.ActivationException).Response).StatusCode);
        }

        [Fact]
        public void CoversheetNotesAreSavedToTheUserAndDeleted()
        {
            var note = new Note { NoteID = Guid.NewGuid(), NoteTypeID = NoteTypes.FaxCoversheetNote, Subject = "Results", Body = "Please call back" };

            Assert.True(api.SaveCoversheetNotes(TraceClientApiFixture.UserId, new List<Note> { note }));
            var saved = api.GetUserData(TraceClientApiFixture.UserId, ApplicationTypes.PixCert).FaxSettings.CoversheetNotes.Single(n => n.NoteID == note.NoteID);
            Assert.Equal("Please call back", saved.Body);
            Assert.Equal(TraceClientApiFixture.UserId, saved.UserID);

            Assert.True(api.DeleteCoversheetNote(note.NoteID));
            Assert.DoesNotContain(api.GetUserData(TraceClientApiFixture.UserId, ApplicationTypes.PixCert).FaxSettings.CoversheetNotes, n => n.NoteID == note.NoteID);
            Assert.False(api.DeleteCoversheetNote(note.NoteID));
        }
    }
}
