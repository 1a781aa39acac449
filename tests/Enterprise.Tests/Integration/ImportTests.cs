/*
 * Integration tests for the import side, where files dropped into a share folder are parsed into
 * ImportFileInfo objects by the parser an import profile selects, and then turned into
 * transactions or moved aside. Several parser classes are driven directly through Parse on files
 * made by Write, and ImportProcessor.ProcessProfile is driven on a whole share to check which
 * parser it picks and where failed files go. No database or server is reachable here, so each full
 * import fails when it asks for a tracking number; the tests use that to check the failure path,
 * the Failover folder and the logging of a post-processor's error. One post-processor is also
 * called directly to check the feedback file it writes.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using LandaRen.Core.Utilities;
using Trace.Integration.Import;
using Trace.Integration.Import.BaseClasses;
using Trace.Integration.Import.ImportFileInfoDerivations;
using Trace.Integration.Import.ImportPostProcessorDerivations;
using Trace.Integration.Import.ImportProfiles;
using Xunit;

namespace Enterprise.Tests.Integration
{
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// A unique temporary share per test instance; the constructor creates it and Dispose
        /// deletes it recursively, Failover and feedback subfolders included.
        /// </summary>
        private readonly string share = Path.Combine(Path.GetTempPath(), "import-tests-" + Guid.NewGuid().ToString("N"));

        public ImportTests()
        {
            Directory.CreateDirectory(share);
        }

        public void Dispose()
        {
            Directory.Delete(share, true);
        }

        /// <summary>
        /// Writes a file into the share and returns its full path, which is what both the parsers
        /// and the processor take.
        /// </summary>
        private string Write(string name, string content)
        {
            var path = Path.Combine(share, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void DefaultMetadataFileFillsAssignmentNotificationsDestinationsAndPatients()
        {
            // A verbatim string with single-quoted attributes, so the XML needs no escaping inside
            // the C# literal.
            var path = Write("scan01.xml", @"<Import>
  <ImageFile name='scan01.pdf' />
  <TransactionDate value='2024-03-05 10:30' duration='42' />
  <RelatedTrackingNumber value='1234' />
  <Hospital facility='General' siteid='S1' />
  <Assignment userid='u1' teamid='t1' />
  <Notifications><Recipient type='user' id='u2' /><Recipient type='group' id='g1' /></Notifications>
  <Destinations>
    <Destination type='Email' number='ward@example.org' />
    <Destination type='fax' number='5551234'><Coversheet to='Dr Roe' tolocation='Ward 3' from='Clinic' subject='Results' company='General' message='See attached' /></Destination>
  </Destinations>
  <PatientData><Patient id='P1' mrn='M1' account='A1' firstname='Jane' lastname='Doe' dob='1980-01-02'>
    <AdditionalData><Data id='5' name='Room' value='12' /></AdditionalData>
  </Patient></PatientData>
</Import>");
            var info = new ImportFileInfoDefault();

            // Parse reports failure by returning false and keeping the exception in LastException,
            // so the exception text becomes the assertion's message.
            Assert.True(info.Parse(path, null), info.LastException?.ToString());
            // InfoFileName holds only the file name of the metadata file, not its full path.
            Assert.Equal("scan01.xml", info.InfoFileName);
            Assert.Equal("scan01.pdf", info.ImageFileName);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 30, 0), info.TransactionDate);
            Assert.Equal(42, info.RecordingDuration);
            Assert.Equal(1234, info.RelatedTrackingNumber);
            Assert.Equal(("General", "S1", "u1", "t1"), (info.SiteName, info.SiteID, info.AssignmentUserID, info.AssignmentTeamID));

            // The recipient type "user" maps to User and "group" to TraceTeam; the order of the
            // XML elements is kept.
            Assert.Equal(new[] { (ImportNotificationRecipientTypes.User, "u2"), (ImportNotificationRecipientTypes.TraceTeam, "g1") },
                info.NotificationList.Select(n => (n.NotificationRecipientType, n.NotificationRecipientID)));

            // Destination types are matched without regard to case, as the "Email" and "fax"
            // spellings show.
            Assert.Equal(new[] { (ImportDestinationTypes.Email, "ward@example.org"), (ImportDestinationTypes.Fax, "5551234") },
                info.DestinationList.Select(d => (d.DestinationType, d.Destination)));
            // A destination without a Coversheet child gets a null coversheet; one with it gets a
            // selected coversheet whose to, tolocation, from, subject, company and message
            // attributes fill the fields in the order compared below.
            Assert.Null(info.DestinationList[0].Coversheet);
            var cover = info.DestinationList[1].Coversheet;
            Assert.True(cover.IsCoversheetSelected);
            Assert.Equal(("Dr Roe", "Ward 3", "Clinic", "Results", "General", "See attached"),
                (cover.FaxDestination, cover.ToLocation, cover.FaxSender, cover.Subject, cover.Company, cover.Notes));

            var patient = Assert.Single(info.PatientList);
            Assert.Equal(("P1", "M1", "A1", "Jane", "Doe", new DateTime(1980, 1, 2)),
                (patient.PrimaryPatientID, patient.MedicalRecordNumber, patient.AccountNumber, patient.FirstName, patient.LastName, patient.DOB));
            // Each Data element under AdditionalData becomes one field with its numeric id, its
            // name and its value.
            var field = Assert.Single(patient.FieldList);
            Assert.Equal((5, "Room", "12"), (field.FieldID, field.FieldName, field.FieldValue));
        }

        [Fact]
        public void CapAlertFileGivesUserFaxDestinationImageAndAccessionField()
        {
            // A CAP alert in its XML namespace: instructions carries the user, the eventCode value
            // the fax number and the resource uri the image.
            var path = Write("alert.xml", @"<alert xmlns='http://www.incident.com/cap/1.1'><info>
  <instructions>u7</instructions>
  <eventCode><value>5550100</value></eventCode>
  <resource><uri>/share/in/doc7.pdf</uri></resource>
</info></alert>");
            var info = new ImportFileInfo411();

            Assert.True(info.Parse(path, null), info.LastException?.ToString());
            Assert.Equal("u7", info.AssignmentUserID);
            var destination = Assert.Single(info.DestinationList);
            Assert.Equal((ImportDestinationTypes.Fax, "5550100"), (destination.DestinationType, destination.Destination));
            // Only the file name of the uri is kept, and its extension decides the image type.
            Assert.Equal(("doc7.pdf", ImportImageFileTypes.PDF), (info.ImageFileName, info.ImageFileType));
            var field = Assert.Single(Assert.Single(info.PatientList).FieldList);
            // This parser adds one patient carrying an empty field 18 named AccessionNumber,
            // although the alert holds no patient data.
            Assert.Equal((18, "AccessionNumber", string.Empty), (field.FieldID, field.FieldName, field.FieldValue));
        }

        [Fact]
        public void FileNameProfilesReadTheImageName()
        {
            var raw = new ImportFileInfoRaw();
            // The content only has to exist, since these profiles read the file name; the
            // upper-case extension still maps to TIFF.
            Assert.True(raw.Parse(Write("scan.TIF", "II*"), null));
            Assert.Equal(("scan.TIF", ImportImageFileTypes.TIFF, false), (raw.ImageFileName, raw.ImageFileType, raw.UsesMetadataFile));

            var user = new ImportFileInfo540User1879227();
            Assert.True(user.Parse(Write("dictation.wav", "RIFF"), null));
            // A .wav file maps to the AV type, and the assignment user is one the class sets
            // itself, not a part of the file name.
            Assert.Equal(("dictation.wav", ImportImageFileTypes.AV, "1879227"), (user.ImageFileName, user.ImageFileType, user.AssignmentUserID));

            var named = new ImportFileInfo210();
            // The name is split on underscores: after the leading part come the last name, the
            // first name and a year-month-day birth date; the trailing part is not checked.
            Assert.True(named.Parse(Write("X_Doe_Jane_1980-01-02_1.pdf", "%PDF"), null));
            var patient = Assert.Single(named.PatientList);
            Assert.Equal(("Jane", "Doe", new DateTime(1980, 1, 2)), (patient.FirstName, patient.LastName, patient.DOB));

            var grouped = new ImportFileInfo276();
            // The part before the first underscore is split on hyphens, and each piece becomes a
            // security-group notification, in order.
            Assert.True(grouped.Parse(Write("Billing-Records_scan.pdf", "%PDF"), null));
            Assert.Equal(new[] { (ImportNotificationRecipientTypes.SecurityGroup, "Billing"), (ImportNotificationRecipientTypes.SecurityGroup, "Records") },
                grouped.NotificationList.Select(n => (n.NotificationRecipientType, n.NotificationRecipientID)));
        }

        [Theory]
        [InlineData("default", "bad.xml", "<Import><ImageFile name='scan.pdf'>")]
        [InlineData("default", "blank.xml", "<Import><ImageFile name=' ' /></Import>")]
        [InlineData("411", "bad.xml", "not xml")]
        [InlineData("210", "X_Doe_Jane_notadate_1.pdf", "%PDF")]
        public void MalformedFilesAreRefused(string profile, string name, string content)
        {
            // Picks the parser from the profile string; the cast on the last branch gives the
            // nested conditional a common type.
            ImportFileInfo info = profile == "default" ? new ImportFileInfoDefault() : profile == "411" ? new ImportFileInfo411() : (ImportFileInfo)new ImportFileInfo210();

            // Each malformed case is refused by returning false, not by throwing: unclosed XML, a
            // blank image name, text that is no XML, and a birth date that does not parse.
            Assert.False(info.Parse(Write(name, content), null));
            Assert.NotNull(info.LastException);
        }

        [Theory]
        [InlineData("09993679-3FF7-42D9-8147-33ECDB3EA0DF", ImportProfileTypes.Custom, typeof(ImportFileInfo210), 1)]
        [InlineData("0F0F0F0F-0000-0000-0000-000000000001", ImportProfileTypes.Raw, typeof(ImportFileInfoRaw), 0)]
        public void ImportLoopParsesADroppedFileWithTheProfilesParser(string profileId, ImportProfileTypes profileType, Type parser, int patients)
        {
            Write("X_Doe_Jane_1980-01-02_1.pdf", "%PDF");
            // Only files matching MetadataFileFilter are picked up; the profile type and, for a
            // custom profile, its id choose the parser class.
            var profile = new ImportProfile { ProfileID = new Guid(profileId), ProfileType = profileType, ShareDirectory = share, MetadataFileFilter = "*.pdf" };

            // The PDF is the only file in the share, so ProcessProfile yields exactly one parsed
            // info.
            var info = Assert.Single(new ImportProcessor(null).ProcessProfile(profile));

            Assert.IsType(parser, info);
            // The custom parser reads one patient from the name; the raw parser reads none.
            Assert.Equal(("X_Doe_Jane_1980-01-02_1.pdf", patients), (info.ImageFileName, info.PatientList.Count));
            // Without a server the import fails when it asks for a tracking number, and the file goes to Failover.
            Assert.NotNull(info.LastException);
            // A failed file leaves the top of the share empty and is found again in its Failover
            // subfolder.
            Assert.Empty(Directory.GetFiles(share));
            Assert.True(File.Exists(Path.Combine(share, "Failover", "X_Doe_Jane_1980-01-02_1.pdf")));
        }

        [Fact]
        public void AFailedImportMovesTheMetadataFileAndItsImageToFailoverAndAMissingImageFailsBeforeATransaction()
        {
            // a.xml names an image that exists and one fax destination; b.xml names an image that
            // is never written.
            Write("a.xml", "<Import><ImageFile name='a.pdf' /><Destinations><Destination type='fax' number='5551234' /></Destinations></Import>");
            Write("a.pdf", "%PDF");
            Write("b.xml", "<Import><ImageFile name='b.pdf' /></Import>");
            var profile = new ImportProfile { ProfileID = Guid.NewGuid(), ProfileType = ImportProfileTypes.Default, ShareDirectory = share, MetadataFileFilter = "*.xml" };

            // Keyed by metadata file name, so the checks do not depend on the order in which files
            // are processed.
            var infos = new ImportProcessor(null).ProcessProfile(profile).ToDictionary(i => i.InfoFileName);

            // a.xml fails without a server at its tracking number; b.xml fails before it, reading the image it names.
            Assert.Equal("5551234", Assert.Single(infos["a.xml"].DestinationList).Destination);
            Assert.NotNull(infos["a.xml"].LastException);
            // The missing image is reported as a FileNotFoundException, kept in LastException like
            // any other failure.
            Assert.IsType<FileNotFoundException>(infos["b.xml"].LastException);
            Assert.Empty(Directory.GetFiles(share));
            // a.pdf moves with its metadata file; b.pdf never existed, so only b.xml joins them,
            // and the names are sorted so directory listing order does not matter.
            Assert.Equal(new[] { "a.pdf", "a.xml", "b.xml" }, Directory.GetFiles(Path.Combine(share, "Failover")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void AFailedTranscriptionImportRunsTheTrxPostProcessorToCloseItsRequest()
        {
            Write("job.json", "{ \"TrackingNumber\": 4711, \"UserID\": \"u1\" }");
            Write("job.pdf", "%PDF");
            var profile = new ImportProfile { ProfileID = Guid.NewGuid(), ProfileType = ImportProfileTypes.Transcription, ShareDirectory = share, MetadataFileFilter = "*.json" };
            // The log path comes from the test configuration; its current length is taken first so
            // that the check below reads only text written by this import.
            var log = FileUtility.ResolveKeyedPath(ConfigurationManager.AppSettings["LogTargetPath"]);
            // ReadShared is used because the logger may still hold the file open.
            var logLength = File.Exists(log) ? UtilityTests.ReadShared(log).Length : 0;

            var info = Assert.Single(new ImportProcessor(null).ProcessProfile(profile));

            // Without a server the parse fails at the user's home team, after reading the request's
            // number; the post-processor then fails too, and its error is logged with its stack.
            Assert.IsType<ImportFileInfoTrx>(info);
            // The number is read from the JSON before the parse fails, so it is already set on the
            // info.
            Assert.Equal(4711, info.RelatedTrackingNumber);
            // The post-processor's method name must appear in the new log text, showing that its
            // stack trace was logged.
            Assert.Contains("ImportPostProcessorTrx.DoPostProcessing", UtilityTests.ReadShared(log).Substring(logLength));
            Assert.True(File.Exists(Path.Combine(share, "Failover", "job.json")));
        }

        [Fact]
        public void SfrPostProcessorWritesTheTrackingNumberFeedbackFile()
        {
            var info = new ImportFileInfoRaw();
            Assert.True(info.Parse(Write("consent01.pdf", "%PDF"), null));

            // The raw info goes straight to the post-processor with tracking number 4321 and a
            // profile that gives only the share.
            Assert.True(new ImportPostProcessor586Sfr().Process(info, new ImportProfile { ShareDirectory = share }, 4321, null));

            // The feedback file goes to a feedback subfolder, is named after the image without its
            // extension, and holds only the number.
            Assert.Equal("4321", File.ReadAllText(Path.Combine(share, "feedback", "consent01.txt")));
        }
    }
}
