/*
 * UI tests of the desktop capture client: opening captures, the capture dialog's send, cancel and
 * list edits, alerts, the tray menu, settings, redirect, login and the background upload manager.
 * Each test runs on its own STA thread through RunOnUiThread, which first rebuilds the static
 * Globalvar state with StartAfterLogin and runs a WinForms timer that closes or hands over each
 * modal window, so a test can click a button that opens a message box or dialog without blocking.
 * A test registers a dialog action with OnDialog before the click that opens the window, and reads
 * the texts of closed windows from closedMessageBoxes afterwards. The tracking-number pool is
 * seeded with 1001 and 1002, so a test's first capture gets 1001 and the next 1002.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LandaRen.Client.PixCert;
using Enterprise.Tests.Common;
using LandaRen.Core.Utilities;
using Newtonsoft.Json;
using Trace.Common.Clients;
using Trace.Common.Transactions.Faxes.Notes;
using Xunit;
using AppSettings = LandaRen.Client.PixCert.AppSettings;
using StartupNextInstanceEventArgs = Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs;

namespace Enterprise.Tests.PixCert
{
    /// <summary>
    /// The tests move the user folders (XDG_CONFIG_HOME, XDG_DATA_HOME) for the whole process, so
    /// they run alone, after the tests that run in parallel. The collection starts the Trace Client
    /// API stand-in that some of them talk to.
    /// </summary>
    [CollectionDefinition("PixCert", DisableParallelization = true)]
    public class PixCertCollection : ICollectionFixture<TraceClientApiFixture>
    {
    }

    /// <summary>
    /// PixCert's capture jobs on an STA thread, with the program's state as Program.Main leaves it
    /// after login: the cached profile file (an unlicensed user: these tests begin behind the
    /// licence check and never pass it), preferences, the tracking-number pool file and the main
    /// form. The server address is a closed port on this machine, so the profile refresh on each
    /// capture fails and the capture goes on, as the program does when the server is unreachable;
    /// the tests of the server's jobs point it at the Trace Client API stand-in.
    /// </summary>
    [Collection("PixCert")]
    public class CaptureTests : IDisposable
    {
        /// <summary>
        /// Per-test folder that holds the redirected config and data folders; Dispose deletes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "pixcert-tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read in the field initializer, before the constructor changes the variables, so Dispose
        /// can restore the values the process had.
        /// </summary>
        private readonly string[] savedFolders = { Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Environment.GetEnvironmentVariable("XDG_DATA_HOME") };
        /// <summary>
        /// Texts of message boxes, or titles of other windows, that the timer in RunOnUiThread
        /// closed, in the order it closed them.
        /// </summary>
        private readonly List<string> closedMessageBoxes = new List<string>();
        /// <summary>
        /// Actions by window type, set through OnDialog; an action stays in force for every later
        /// modal window of that type in the same test.
        /// </summary>
        private readonly Dictionary<Type, Action<Form>> dialogActions = new Dictionary<Type, Action<Form>>();

        private readonly TraceClientApiFixture server;

        public CaptureTests(TraceClientApiFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(root);
            // Redirects the per-user folders, so everything the client writes lands under root.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedFolders[0]);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedFolders[1]);
            // A failed delete is ignored, so cleanup cannot fail a test after its checks have
            // passed.
            try { Directory.Delete(root, true); } catch { }
        }

        [Fact]
        public void SecondInstance_CommandLinePdfOpensTheCaptureDialogWithTheStagedPdf()
        {
            RunOnUiThread(() =>
            {
                // Only the program path, no file argument: the handler must not open a dialog.
                var withoutFile = new StartupNextInstanceEventArgs(new ReadOnlyCollection<string>(new[] { "PixCert.exe" }), false);
                Program.NewInstanceHandler(null, withoutFile);
                Assert.Null(Globalvar.CurrentCaptureDialog);

                string pdf = MakePdf("referral.pdf", root);
                var withFile = new StartupNextInstanceEventArgs(new ReadOnlyCollection<string>(new[] { "PixCert.exe", pdf }), false);
                // With a PDF path the handler stages a copy in the working directory and opens a
                // dialog with the first pooled number.
                Program.NewInstanceHandler(null, withFile);

                Assert.True(withFile.BringToForeground);
                frmCaptureDialog dialog = Globalvar.CurrentCaptureDialog;
                Assert.True(dialog.Visible);
                Assert.Equal("Tracking number: 1001", dialog.lblTrackingNumber.Text);
                Assert.Equal(new[] { "referral.pdf" }, dialog.lstDocuments.Items.Cast<string>());
                Assert.True(File.Exists(Path.Combine(Globalvar.WorkingDirectory, "referral.pdf")));
            });
        }

        [Fact]
        public void NewCapture_InAppendModeAddsToTheOpenDialog_OtherwiseOpensANewOne()
        {
            RunOnUiThread(() =>
            {
                // Append mode is on in the first dialog, so the second capture is added to the
                // same dialog, after the first.
                Globalvar.MainForm.NewCapture(MakePdf("page1.pdf", root), "page1.pdf", CaptureTypes.Import);
                frmCaptureDialog first = Globalvar.CurrentCaptureDialog;
                Assert.True(first.IsAppendModeOn);
                Globalvar.MainForm.NewCapture(MakePdf("page2.pdf", root), "page2.pdf", CaptureTypes.Import);
                Assert.Same(first, Globalvar.CurrentCaptureDialog);
                Assert.Equal(new[] { "page1.pdf", "page2.pdf" }, first.lstDocuments.Items.Cast<string>());

                // Turning append mode off makes the next capture open a new dialog, which takes
                // the next pooled number, 1002.
                first.chkAppendMode.Checked = false;
                Globalvar.MainForm.NewCapture(MakePdf("page3.pdf", root), "page3.pdf", CaptureTypes.Import);
                Assert.NotSame(first, Globalvar.CurrentCaptureDialog);
                Assert.Equal("Tracking number: 1002", Globalvar.CurrentCaptureDialog.lblTrackingNumber.Text);
            });
        }

        [Fact]
        public void Send_WritesTheGuidNamedDocumentAndMetadataForTheUploadManager()
        {
            RunOnUiThread(() =>
            {
                string pdf = MakePdf("referral.pdf", root);
                Globalvar.MainForm.NewCapture(pdf, pdf, CaptureTypes.Import);
                frmCaptureDialog dialog = Globalvar.CurrentCaptureDialog;
                // Checks the first fax favorite of the cached profile; its number is the one
                // expected in the metadata.
                dialog.clbFaxFavorites.SetItemChecked(0, true);
                // Spaces in the page range are dropped before it is stored, so "1 - 2" is saved as
                // "1-2".
                dialog.txtPageRange.Text = "1 - 2";
                dialog.cmdSend.PerformClick();

                Assert.Null(Globalvar.CurrentCaptureDialog);
                string[] files = Directory.GetFiles(Globalvar.DocumentDirectory);
                // One metadata JSON file and one PDF.
                Assert.Equal(2, files.Length);
                // TransactionUploadManager reads every file name as a GUID.
                Assert.All(files, f => Guid.Parse(Path.GetFileNameWithoutExtension(f)));
                TransactionMetadata metadata = TransactionMetadata.LoadFromFile(files.Single(f => f.EndsWith(".json")));
                // The metadata file is named after its TransactionGuid, and the PDF after its
                // document's id.
                Assert.Equal(metadata.TransactionGuid + ".json", Path.GetFileName(files.Single(f => f.EndsWith(".json"))));
                Assert.Equal(1001, metadata.TrackingNumber);
                Assert.Equal("anurse", metadata.UserID);
                Assert.Equal("SK", metadata.TransactionType);
                TransactionDocument document = metadata.DocumentList.Single();
                Assert.Equal(document.GetFileNameByID(), Path.GetFileName(files.Single(f => f.EndsWith(".pdf"))));
                Assert.Equal("referral.pdf", document.DocumentLabel);
                Assert.Equal(new[] { "5551234567" }, metadata.FaxFields.FaxNumbers);
                Assert.Equal("1-2", metadata.FaxFields.PageRange);
                // Sending empties the working directory and uses one pooled number, leaving one in
                // the pool.
                Assert.Empty(Directory.GetFiles(Globalvar.WorkingDirectory));
                Assert.Equal(1, Globalvar.TrackingNumberManager.Count);
            });
        }

        [Fact]
        public void Send_RefusesAManualFaxNumberThatFailsValidation()
        {
            RunOnUiThread(() =>
            {
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);
                frmCaptureDialog dialog = Globalvar.CurrentCaptureDialog;
                // Seven digits; then a number on the profile's blacklist, bare and with hyphens.
                foreach (string refused in new[] { "555-1234", "5550000000", "555-000-0000" })
                {
                    // For each refused number the dialog stays open and nothing reaches the
                    // document directory.
                    dialog.txtManualFax.Text = refused;
                    dialog.cmdSend.PerformClick();
                    Assert.Same(dialog, Globalvar.CurrentCaptureDialog);
                    Assert.Empty(Directory.GetFiles(Globalvar.DocumentDirectory));
                }
                // The timer closed one message box per refusal: a seven-digit number is invalid,
                // and the blacklisted number is refused both bare and with hyphens.
                Assert.Collection(closedMessageBoxes,
                    message => Assert.StartsWith("The number entered (555-1234) in the \"Additional Fax Number\" field is not valid.", message),
                    message => Assert.StartsWith("The number entered (5550000000) in the \"Additional Fax Number\" field has been listed as a prohibited number", message),
                    message => Assert.StartsWith("The number entered (555-000-0000) in the \"Additional Fax Number\" field has been listed as a prohibited number", message));

                // Recipients the user must confirm: declined, then confirmed.
                Globalvar.CurrentUser.UserSettings.UserFlags["VCT-IsFaxValidationRequired"] = "1";
                // Two numbers separated by a semicolon; both are kept, in order, in the metadata.
                dialog.txtManualFax.Text = "5559876543;1234";
                dialog.cmdSend.PerformClick();
                Assert.Same(dialog, Globalvar.CurrentCaptureDialog);
                // With no action registered yet, the timer closed the confirmation window, which
                // declined the send; the window's title is the last text recorded.
                Assert.Equal("PixCert Fax Confirmation", closedMessageBoxes.Last());
                // Registered before the next click, so the confirmation that click opens is
                // answered Yes.
                OnDialog<frmFaxConfirm>(confirm => confirm.cmdYes.PerformClick());
                dialog.cmdSend.PerformClick();
                Assert.Null(Globalvar.CurrentCaptureDialog);
                TransactionMetadata metadata = TransactionMetadata.LoadFromFile(Directory.GetFiles(Globalvar.DocumentDirectory, "*.json").Single());
                Assert.Equal(new[] { "5559876543", "1234" }, metadata.FaxFields.FaxNumbers);
            });
        }

        [Fact]
        public void Send_AfterUncheckingTheRecipientsOfASendThatFoundNoTrackingNumber_CarriesNoFaxNumbers()
        {
            RunOnUiThread(() =>
            {
                // Draws both seeded numbers, so the pool is empty when the dialog opens.
                Globalvar.TrackingNumberManager.GetNextTrackingNumber();
                Globalvar.TrackingNumberManager.GetNextTrackingNumber();
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);
                frmCaptureDialog dialog = Globalvar.CurrentCaptureDialog;
                dialog.clbFaxFavorites.SetItemChecked(0, true);
                dialog.cmdSend.PerformClick();
                // With the pool empty, the send stops with a message and the dialog stays open.
                Assert.StartsWith("No tracking number has been received from the server yet.", closedMessageBoxes.Single());

                dialog.clbFaxFavorites.SetItemChecked(0, false);
                // Puts 1001 back in the pool so that the second send can go through.
                Globalvar.TrackingNumberManager.RequeueTrackingNumber(1001);
                dialog.cmdSend.PerformClick();
                Assert.Null(Globalvar.CurrentCaptureDialog);
                TransactionMetadata metadata = TransactionMetadata.LoadFromFile(Directory.GetFiles(Globalvar.DocumentDirectory, "*.json").Single());
                // The recipient was unchecked before the second send, so neither fax numbers nor a
                // To value are carried over from the first attempt.
                Assert.Null(metadata.FaxFields.FaxNumbers);
                Assert.Null(metadata.FaxFields.To);
            });
        }

        [Fact]
        public void Cancel_RequeuesTheTrackingNumberAndDeletesTheStagedFile()
        {
            RunOnUiThread(() =>
            {
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);
                frmCaptureDialog dialog = Globalvar.CurrentCaptureDialog;
                // Opening the dialog took 1001 from the pool, leaving 1002.
                Assert.Equal(1, Globalvar.TrackingNumberManager.Count);
                // A new width, so the test can check that it is saved when the dialog closes.
                dialog.Width = 800;
                dialog.cmdCancel.PerformClick();

                Assert.Null(Globalvar.CurrentCaptureDialog);
                string poolFile = Path.Combine(Globalvar.TrackingNumberDirectory, "7.json");
                // Cancelling puts 1001 back at the end of the pool file, after 1002.
                Assert.Equal(new[] { 1002, 1001 }, JsonConvert.DeserializeObject<int[]>(File.ReadAllText(poolFile)));
                Assert.Empty(Directory.GetFiles(Globalvar.WorkingDirectory));
                Assert.Equal(800, UserPreferencesData.LoadFromFile().CaptureDialogWidth);
            });
        }

        [Fact]
        public void NewCapture_ProfileRefreshFromTheServerClosesPixCertForTheUnlicensedUser()
        {
            RunOnUiThread(() =>
            {
                // Pointing the client at the fixture lets the profile refresh on capture succeed,
                // and the fixture's user is unlicensed.
                Globalvar.ApplicationSettings.ProductionBaseUri = server.BaseUri;
                Globalvar.CurrentUser.UserSettings.UserID = TraceClientApiFixture.UserId;
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);

                Assert.Equal(new[] { "We're sorry, but a profile update shows that the logged in user is not licensed to use PixCert. PixCert will now close." }, closedMessageBoxes);
                // The cached profile is deleted and the shared cancellation source is cancelled,
                // which is how the program closes.
                Assert.False(File.Exists(PixcertUser.UserProfileFilePath));
                Assert.True(Globalvar.CancellationTrigger.IsCancellationRequested);
            });
        }

        [Fact]
        public void DownloadTrackingNumbers_FillsThePoolThatHandsThemOut()
        {
            RunOnUiThread(() =>
            {
                Globalvar.ApplicationSettings.ProductionBaseUri = server.BaseUri;
                // The client is asked to keep at least five numbers in the pool.
                Globalvar.ApplicationSettings.MinimumTrackingNumberCount = 5;
                Globalvar.CurrentUser.UserSettings.UserID = TraceClientApiFixture.UserId;
                Globalvar.DownloadTrackingNumbers();

                int[] pool = JsonConvert.DeserializeObject<int[]>(File.ReadAllText(Path.Combine(Globalvar.TrackingNumberDirectory, "7.json")));
                // The two seeded numbers stay first, and seven distinct numbers are expected in
                // all.
                Assert.Equal(7, pool.Distinct().Count());
                Assert.Equal(new[] { 1001, 1002 }, pool.Take(2));
                // The manager hands the numbers out in file order, then gives 0 once the pool is
                // empty.
                Assert.Equal(pool, pool.Select(n => Globalvar.TrackingNumberManager.GetNextTrackingNumber()));
                Assert.Equal(0, Globalvar.TrackingNumberManager.GetNextTrackingNumber());
            });
        }

        [Fact]
        public void UploadManager_SendsTheSentPackageToTheServerAndRemovesTheWorkingCopy()
        {
            RunOnUiThread(() =>
            {
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);
                // The send leaves the package in the document directory; the statics it set
                // outlive the UI thread, so the upload runs from the test thread.
                Globalvar.CurrentCaptureDialog.cmdSend.PerformClick();
            });
            string[] package = Directory.GetFiles(Globalvar.DocumentDirectory).Select(Path.GetFileName).ToArray();
            string uploads = Path.Combine(server.DataDirectory, "uploads");
            Globalvar.ApplicationSettings.ProductionBaseUri = server.BaseUri;
            // StartProcess loops until the token is cancelled, so it runs on a pool thread while
            // the test waits.
            Task upload = Task.Run(() => new TransactionUploadManager().StartProcess(Globalvar.CancellationTrigger.Token));
            DateTime end = DateTime.Now.AddSeconds(30);
            // Waits up to 30 seconds for the working copy to be gone and for both package files to
            // reach the fixture's uploads folder.
            while (DateTime.Now < end && (Directory.GetFiles(Globalvar.WorkingDirectory).Length > 0 || !package.All(f => File.Exists(Path.Combine(uploads, f)))))
                Thread.Sleep(200);
            // Cancelling ends the manager's loop; Wait then lets any failure of the task surface
            // before the checks.
            Globalvar.CancellationTrigger.Cancel();
            upload.Wait();

            Assert.Equal(2, package.Length);
            Assert.Equal(1001, TransactionMetadata.LoadFromFile(Path.Combine(uploads, package.Single(f => f.EndsWith(".json")))).TrackingNumber);
            Assert.True(File.Exists(Path.Combine(uploads, package.Single(f => f.EndsWith(".pdf")))));
            Assert.Empty(Directory.GetFiles(Globalvar.DocumentDirectory));
            Assert.Empty(Directory.GetFiles(Globalvar.WorkingDirectory));
        }

        [Fact]
        public void UploadManager_PutsAPackageTheServerCannotTakeBackForTheNextRound()
        {
            RunOnUiThread(() =>
            {
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);
                Globalvar.CurrentCaptureDialog.cmdSend.PerformClick();
            });
            string[] package = Directory.GetFiles(Globalvar.DocumentDirectory).Select(Path.GetFileName).ToArray();
            // Nothing listens on port 1: each upload fails at once.
            Globalvar.ApplicationSettings.ProductionBaseUri = "https://127.0.0.1:1/";
            // The manager's first round comes after 9 seconds and the next after 18.
            DateTime start = DateTime.Now;
            Task upload = Task.Run(() => new TransactionUploadManager().StartProcess(Globalvar.CancellationTrigger.Token));
            // Sleeps until 12 seconds after start, past the first round at 9 and before the second
            // at 18.
            Thread.Sleep(start.AddSeconds(12) - DateTime.Now);
            // Then waits until at most the 16-second mark for the working copy to be cleared,
            // still before the second round.
            while (DateTime.Now < start.AddSeconds(16) && Directory.GetFiles(Globalvar.WorkingDirectory).Length > 0)
                Thread.Sleep(200);
            Globalvar.CancellationTrigger.Cancel();
            upload.Wait();

            Assert.Equal(2, package.Length);
            // The failed package is back in the document directory under its own names, ready for
            // the next round.
            Assert.Equal(package.OrderBy(f => f), Directory.GetFiles(Globalvar.DocumentDirectory).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Empty(Directory.GetFiles(Globalvar.WorkingDirectory));
        }

        [Fact]
        public void GroupFileInTheOutputFolder_ReachesNewCaptureThroughThePrinter()
        {
            RunOnUiThread(() =>
            {
                // The group file in the output folder is only picked up once the main form is
                // initialized.
                Globalvar.MainForm.Initialize();
                string pdf = MakePdf("job1.pdf", Globalvar.OutputDirectory);
                string groupFile = Path.Combine(Globalvar.OutputDirectory, "job1.ini");
                // Written under a .part name and then renamed, so the .ini appears complete at
                // once and is never read half written.
                File.WriteAllText(groupFile + ".part", "[PixCert]\nDocument name=Lab result A=B\nTotal number of pages=2\nPrint status=Print Success\n[Page 1]\nFileName=" + pdf + "\n");
                File.Move(groupFile + ".part", groupFile);
                try
                {
                    // Pumps this thread's message loop for up to 10 seconds, so the work that
                    // opens the dialog can run here.
                    Assert.True(PumpUntil(() => Globalvar.CurrentCaptureDialog != null, 10000));
                    // The name is the whole rest of the line, an "=" in it included.
                    Assert.Equal(new[] { "Lab result A=B" }, Globalvar.CurrentCaptureDialog.lstDocuments.Items.Cast<string>());
                    // The alert form is not left showing once the dialog is up.
                    Assert.False(Globalvar.AlertForm.Visible);
                }
                finally
                {
                    // Both files are removed even when a check above fails.
                    File.Delete(pdf);
                    File.Delete(groupFile);
                }
            });
        }

        [Fact]
        public void Alert_ForcedStaysUntilClosed_TimedClosesItself()
        {
            RunOnUiThread(() =>
            {
                // A forced alert with 0 stays visible through the whole half-second pump, and
                // UpdateAlert changes its text in place.
                Utilities.ShowAlert("Capturing page 1...", AlertTypes.Forced, 0);
                Utilities.UpdateAlert("Capturing page 2...");
                frmAlert alert = Globalvar.AlertForm;
                Assert.False(PumpUntil(() => !alert.Visible, 500));
                Assert.Equal("Capturing page 2...", alert.lblAlert.Text);
                Utilities.CloseAlert();
                Assert.False(alert.Visible);

                // A timed alert of 200 shows at once and is expected to hide itself within 5
                // seconds.
                Utilities.ShowAlert("Sent", AlertTypes.Timed, 200);
                Assert.True(Globalvar.AlertForm.Visible);
                Assert.True(PumpUntil(() => !Globalvar.AlertForm.Visible, 5000));
            });
        }

        [Fact]
        public void TrayMenu_PasteAndPrintScreenStageTheirCapturesInTheDialog()
        {
            RunOnUiThread(() =>
            {
                // The formats Paste takes after a bitmap, which Mono's X11 clipboard does not hand
                // back: HTML, then text.
                Clipboard.SetText("<html><body><p>Potassium 4.1</p></body></html>", TextDataFormat.Html);
                // Each Paste takes the clipboard's current content, and both land in the open
                // dialog under the name "Clipboard".
                ClickTrayItem("Paste...");
                Clipboard.SetText("Patient called back", TextDataFormat.Text);
                ClickTrayItem("Paste...");
                // Print Screen adds a third document to the same dialog.
                ClickTrayItem("Print Screen...");

                Assert.Empty(closedMessageBoxes);
                Assert.Equal(new[] { "Clipboard", "Clipboard", "Print Screen" }, Globalvar.CurrentCaptureDialog.lstDocuments.Items.Cast<string>());
                string[] staged = Directory.GetFiles(Globalvar.WorkingDirectory);
                Assert.Equal(3, staged.Length);
                // Every staged file is a PDF, whatever the source format was.
                Assert.All(staged, f => Assert.StartsWith("%PDF", File.ReadAllText(f)));
                // The converted sources are deleted from the output folder.
                Assert.Empty(Directory.GetFiles(Globalvar.OutputDirectory));
            });
        }

        [Fact]
        public void CaptureDialog_EditListMovesAndDeletesDocuments()
        {
            RunOnUiThread(() =>
            {
                // Two captures in a row go to one dialog, since append mode is on.
                Globalvar.MainForm.NewCapture(MakePdf("page1.pdf", root), "page1.pdf", CaptureTypes.Import);
                Globalvar.MainForm.NewCapture(MakePdf("page2.pdf", root), "page2.pdf", CaptureTypes.Import);
                frmCaptureDialog dialog = Globalvar.CurrentCaptureDialog;
                // Registered first because the edit-list window is modal: the click below does not
                // return until the window closes.
                OnDialog<frmEditDocList>(list =>
                {
                    // Index 1 is page2; moving it up gives page2, page1, so index 1 is then page1,
                    // which is deleted.
                    list.lstDocList.SelectedIndex = 1;
                    list.tsbtnMoveUp.PerformClick();
                    list.lstDocList.SelectedIndex = 1;
                    list.tsbtnDelete.PerformClick();
                    list.cmdOK.PerformClick();
                });
                dialog.cmdEditList.PerformClick();

                Assert.Equal(new[] { "page2.pdf" }, dialog.lstDocuments.Items.Cast<string>());
                // The deleted document's staged file is removed as well.
                Assert.Equal(new[] { "page2.pdf" }, Directory.GetFiles(Globalvar.WorkingDirectory).Select(Path.GetFileName));
                dialog.cmdSend.PerformClick();
                TransactionMetadata metadata = TransactionMetadata.LoadFromFile(Directory.GetFiles(Globalvar.DocumentDirectory, "*.json").Single());
                Assert.Equal("page2.pdf", metadata.DocumentList.Single().DocumentLabel);
            });
        }

        [Fact]
        public void CaptureDialog_CoversheetNoteIsSavedOnTheServerAndDeleted()
        {
            RunOnUiThread(() =>
            {
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);
                frmCaptureDialog dialog = Globalvar.CurrentCaptureDialog;
                // Set after the dialog opened, so only the note calls reach the fixture.
                Globalvar.ApplicationSettings.ProductionBaseUri = server.BaseUri;
                Globalvar.CurrentUser.UserSettings.UserID = TraceClientApiFixture.UserId;
                // A separate client that reads the user's data from the fixture directly.
                var api = new ApiBridge(server.BaseUri, 1, null, TraceClientApiFixture.SecurityId);
                OnDialog<frmCoversheetNotesEdit>(edit =>
                {
                    edit.txtSubject.Text = "Lab results";
                    edit.txtBody.Text = "Please call the ward";
                    edit.cmdOK.PerformClick();
                });
                // The add button opens the note editor, which the action fills and confirms.
                dialog.cmdNoteAdd.PerformClick();

                Assert.Empty(closedMessageBoxes);
                Assert.Equal("Lab results", dialog.cboCoversheetNote.SelectedItem);
                // The note kept in the cached profile and the one on the fixture share the same
                // id.
                Note kept = User.LoadFromFile(PixcertUser.UserProfileFilePath).FaxSettings.CoversheetNotes.Single();
                Note saved = api.GetUserData(TraceClientApiFixture.UserId, ApplicationTypes.PixCert).FaxSettings.CoversheetNotes.Single(n => n.NoteID == kept.NoteID);
                Assert.Equal("Please call the ward", saved.Body);

                dialog.cmdNoteDelete.PerformClick();
                Assert.Empty(closedMessageBoxes);
                // After the delete only the "(no note)" entry is left.
                Assert.Equal(new[] { "(no note)" }, dialog.cboCoversheetNote.Items.Cast<string>());
                Assert.DoesNotContain(api.GetUserData(TraceClientApiFixture.UserId, ApplicationTypes.PixCert).FaxSettings.CoversheetNotes, n => n.NoteID == saved.NoteID);
                Assert.Empty(User.LoadFromFile(PixcertUser.UserProfileFilePath).FaxSettings.CoversheetNotes);
            });
        }

        [Fact]
        public void TraySettings_SaveTheModesAndCommunalUsers_ABadServerAddressIsRefused()
        {
            RunKeepingTheSettingsFile(() =>
            {
                Globalvar.ApplicationSettings.ProductionBaseUri = server.BaseUri;
                // A GUID-named unsent package, which must survive the refused address change.
                string unsent = Path.Combine(Globalvar.DocumentDirectory, Guid.NewGuid() + ".json");
                File.WriteAllText(unsent, "{}");
                bool stayedOpen = false;
                OnDialog<frmSettings>(settings =>
                {
                    // Every change is made inside the settings dialog, which is modal and opened
                    // by the tray item below.
                    settings.chkAppendAuto.Checked = false;
                    settings.chkCommunalMode.Checked = true;
                    settings.txtUserID.Text = TraceClientApiFixture.UserId;
                    settings.txtFirstName.Text = "Jane";
                    settings.txtLastName.Text = "Doe";
                    settings.cmdAddUser.PerformClick();
                    // An address the dialog refuses; OK is expected to show a message and leave
                    // the dialog open.
                    settings.txtServerUrl.Text = "https://localhost:9/";
                    settings.cmdOK.PerformClick();
                    // Read right after OK, while the dialog is still up; Cancel then closes it.
                    stayedOpen = settings.Visible;
                    settings.cmdCancel.PerformClick();
                });
                ClickTrayItem("Settings...");

                UserPreferencesData preferences = UserPreferencesData.LoadFromFile();
                Assert.False(preferences.IsAppendAutoOnEnabled);
                Assert.True(preferences.IsCommunalModeEnabled);
                Assert.Equal(TraceClientApiFixture.UserId, CommunalUser.LoadUserListFromFile().Single().UserID);
                Assert.Equal(TraceClientApiFixture.UserId, Globalvar.CommunalUserList.Single().UserID);
                // The bad address: the message, the dialog stays open, nothing is deleted or saved.
                Assert.StartsWith("It appears the URL entered is invalid.", closedMessageBoxes.Single());
                Assert.True(stayedOpen);
                // The refused address leaves the settings, the profile, the pool and the unsent
                // file as they were.
                Assert.Equal(server.BaseUri, Globalvar.ApplicationSettings.ProductionBaseUri);
                Assert.False(Globalvar.CancellationTrigger.IsCancellationRequested);
                Assert.True(File.Exists(PixcertUser.UserProfileFilePath));
                Assert.True(File.Exists(Path.Combine(Globalvar.TrackingNumberDirectory, "7.json")));
                Assert.True(File.Exists(unsent));

                // The next capture opens without append mode, and asks the server about each
                // communal user, then the signed-in user: the unlicensed one is dropped from the list.
                var profileRequests = new RequestRecorder();
                // Requests under the user API prefix are recorded and still sent, so the order of
                // profile lookups can be checked.
                WebRequest.RegisterPrefix(server.BaseUri + "api/user/", profileRequests);
                Globalvar.MainForm.NewCapture(MakePdf("referral.pdf", root), "referral.pdf", CaptureTypes.Import);
                Assert.False(Globalvar.CurrentCaptureDialog.IsAppendModeOn);
                Assert.False(Globalvar.CurrentCaptureDialog.cboSender.Visible);
                Assert.Empty(CommunalUser.LoadUserListFromFile());
                // The user id of each request is read from its encrypted token header: the
                // communal user first, then the signed-in user.
                Assert.Equal(new[] { TraceClientApiFixture.UserId, "anurse" }, profileRequests.Requests.Select(request =>
                    JsonConvert.DeserializeObject<UserToken>(AesEncryption.Decrypt256(request.Headers["X-Trace-User-Token"])).UserID));
            });
        }

        [Fact]
        public void ResetForRedirect_ToAWorkingServerDeletesTheUserFilesSavesTheAddressAndRestarts()
        {
            RunKeepingTheSettingsFile(() =>
            {
                string unsent = Path.Combine(Globalvar.DocumentDirectory, Guid.NewGuid() + ".json");
                File.WriteAllText(unsent, "{}");
                // A printed file in the output folder, which the redirect must delete.
                string printed = MakePdf("job1.pdf", Globalvar.OutputDirectory);
                Globalvar.CurrentUser.UserSettings.UserID = TraceClientApiFixture.UserId;

                // Application.Restart starts the program again and exits; the test host has no
                // entry assembly, so Mono's Restart refuses here, after all the rest is done.
                Assert.Contains("Restart", Assert.Throws<NotSupportedException>(() => Globalvar.ResetForRedirect(server.BaseUri)).Message);

                // Everything before the restart has happened: the program is cancelled, the
                // profile, pool, unsent package and printed file are gone, and the new address is
                // saved in the settings file.
                Assert.True(Globalvar.CancellationTrigger.IsCancellationRequested);
                Assert.False(File.Exists(PixcertUser.UserProfileFilePath));
                Assert.Empty(Directory.GetFiles(Globalvar.TrackingNumberDirectory));
                Assert.False(File.Exists(unsent));
                Assert.False(File.Exists(printed));
                Assert.Equal(server.BaseUri, AppSettings.LoadFromFile().ProductionBaseUri);
                Assert.Empty(closedMessageBoxes);
            });
        }

        [Fact]
        public void Login_WithoutACachedProfileFindsTheServerAndRefusesAWrongPassPhraseAndTheUnlicensedUser()
        {
            RunOnUiThread(() =>
            {
                // Removes the cached profile, so Login has to show the login window.
                File.Delete(PixcertUser.UserProfileFilePath);
                // Only the default address is set; the server names the address to use.
                Globalvar.ApplicationSettings = new AppSettings { DefaultBaseUri = server.BaseUri, ProductionBaseUri = "", ClientApiVersion = 1 };
                string[] passPhrases = { "wrong", TraceClientApiFixture.PassPhrase };
                int attempts = 0;
                OnDialog<frmLogin>(login =>
                {
                    // One action handles every opening of the login window: the first enters a
                    // wrong pass phrase, the second the right one, and a third opening is
                    // cancelled.
                    if (++attempts > passPhrases.Length)
                    {
                        login.cmdCancel.PerformClick();
                        return;
                    }
                    login.txtRHAID.Text = TraceClientApiFixture.UserId;
                    login.txtPassword.Text = passPhrases[attempts - 1];
                    login.cmdOK.PerformClick();
                });
                var user = new PixcertUser();

                // The right pass phrase is followed by the not-licensed message and a third
                // opening, whose cancel makes Login return false.
                Assert.False(user.Login());
                Assert.Equal(3, attempts);
                // Signed in at the address the server named, then refused: nothing is kept.
                Assert.Equal(TraceClientApiFixture.UserId, user.UserSettings.UserID);
                Assert.False(user.UserSettings.IsLicensed);
                Assert.Equal(new[] { "PixCert activation failed with the credentials provided.", "We're sorry, but you are not currently licensed to use PixCert." }, closedMessageBoxes);
                // The production address stays empty and no profile file is written.
                Assert.Equal("", Globalvar.ApplicationSettings.ProductionBaseUri);
                Assert.False(File.Exists(PixcertUser.UserProfileFilePath));
            });
        }

        /// <summary>
        /// The start Program.Main makes after a successful login, less the server calls: the
        /// settings file is replaced by settings in memory so that a real pixcert.json on this
        /// machine is left alone.
        /// </summary>
        private static void StartAfterLogin()
        {
            // Creates the user folders under the redirected config and data folders before any
            // file is written into them.
            Globalvar.InitializeUserDirectories();
            Globalvar.DeleteCaptureOrphans();
            // The cached profile comes from a file copied with the test output; it belongs to an
            // unlicensed user.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PixCert", "userprofile.json"), PixcertUser.UserProfileFilePath);
            // Seeds the pool with two numbers; the tests' expected 1001 and 1002 come from here.
            File.WriteAllText(Path.Combine(Globalvar.TrackingNumberDirectory, "7.json"), "[1001,1002]");
            // A new source each run, since some tests cancel the static one.
            Globalvar.CancellationTrigger = new CancellationTokenSource();
            // Port 9 by default, so server calls fail; tests that need the fixture replace the
            // address.
            Globalvar.ApplicationSettings = new AppSettings { ProductionBaseUri = "https://localhost:9/", MinimumTrackingNumberCount = 1, ClientApiVersion = 1 };
            // Built from the profile just copied and from the preferences in the redirected
            // folder.
            Globalvar.CurrentUser = new PixcertUser { UserSettings = User.LoadFromFile(PixcertUser.UserProfileFilePath), UserPreferences = UserPreferencesData.LoadFromFile() };
            Globalvar.LoadCommunalUserList();
            // Started only after the pool file is written, so it begins with the two seeded
            // numbers.
            Globalvar.LaunchTrackingNumberManager();
            // Clears what an earlier test on another thread left in the statics.
            Globalvar.CurrentCaptureDialog = null;
            Globalvar.AlertForm = null;
            // A new main form on this thread; it owns the tray icon that ClickTrayItem uses.
            Globalvar.MainForm = new frmMain();
        }

        /// <summary>
        /// RunOnUiThread for a test that may redirect PixCert, which writes the machine-wide
        /// settings file (under Mono /usr/share/pixcert/pixcert.json): it is kept and put back.
        /// </summary>
        private void RunKeepingTheSettingsFile(Action body)
        {
            string settingsFile = AppSettings.SettingsFilePath;
            // Null records that no file existed, so finally deletes any file the test creates.
            string savedSettings = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null;
            // Created so that a redirect can write the file even where its folder was missing.
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            try
            {
                RunOnUiThread(body);
            }
            finally
            {
                if (savedSettings == null) File.Delete(settingsFile);
                else File.WriteAllText(settingsFile, savedSettings);
            }
        }

        /// <summary>
        /// Runs the body on an STA thread as the program's UI thread. Modal windows it opens are
        /// handed to the test's action for their type (see OnDialog), or else closed by a timer and
        /// recorded: a message box by its text (Mono's message box draws it, from a field of its
        /// own), another window by its title.
        /// </summary>
        private void RunOnUiThread(Action body)
        {
            // The first exception from the body or from a dialog action; it is rethrown on the
            // calling thread after Join.
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                // A WinForms timer ticks on this thread, and only while messages are pumped, which
                // includes the inner loops of modal windows; that is how a modal window gets
                // handled while the body is blocked in it.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
                // Windows already given to an action, so the timer does not hand them over twice.
                HashSet<Form> handled = new HashSet<Form>();
                closer.Tick += (sender, e) =>
                {
                    // The newest open modal window that has not been handed over yet.
                    Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !handled.Contains(f));
                    if (modal == null) return;
                    if (dialogActions.TryGetValue(modal.GetType(), out Action<Form> act))
                    {
                        // Run after this tick, so that a message box the action opens is closed in
                        // turn. A failing action closes its window and fails the test.
                        handled.Add(modal);
                        modal.BeginInvoke((Action)(() =>
                        {
                            try { act(modal); }
                            catch (Exception ex) { failure = failure ?? ex; modal.Close(); }
                        }));
                        return;
                    }
                    // Reads the private msgbox_text field where the window has one, otherwise the
                    // window title.
                    closedMessageBoxes.Add(modal.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(modal) as string ?? modal.Text);
                    modal.Close();
                };
                // Started before the body, so a modal window the body opens at once is still
                // handled.
                closer.Start();
                try
                {
                    // The state is rebuilt on this thread, so the forms it makes belong to it.
                    StartAfterLogin();
                    body();
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                }
                finally
                {
                    closer.Dispose();
                    // Copied to a list first, since disposing a form removes it from OpenForms
                    // during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                }
            });
            // WinForms and the clipboard need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // Rethrows with the original stack trace kept.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Modal windows of this type are handed to the action instead of being closed.
        /// </summary>
        private void OnDialog<T>(Action<T> action) where T : Form
        {
            // Replaces any earlier action for the same type.
            dialogActions[typeof(T)] = form => action((T)form);
        }

        /// <summary>
        /// Clicks an item of the tray icon's menu, as the user does.
        /// </summary>
        private static void ClickTrayItem(string text)
        {
            // The tray icon is a private field of the main form, read by reflection.
            var sysTray = (NotifyIcon)typeof(frmMain).GetField("sysTray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Globalvar.MainForm);
            // Finds the item by its exact text; Single throws if it is missing or appears twice.
            sysTray.ContextMenu.MenuItems.Cast<MenuItem>().Single(item => item.Text == text).PerformClick();
        }

        /// <summary>
        /// Keeps the requests made to the addresses it is registered for (WebRequest.RegisterPrefix),
        /// which go on as usual.
        /// </summary>
        private sealed class RequestRecorder : IWebRequestCreate
        {
            public List<WebRequest> Requests { get; } = new List<WebRequest>();

            public WebRequest Create(Uri uri)
            {
                // CreateDefault builds the request with the standard handler for its scheme, not
                // through the registered prefixes, so the recorder does not call itself.
                WebRequest request = WebRequest.CreateDefault(uri);
                Requests.Add(request);
                return request;
            }
        }

        private static bool PumpUntil(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // Pumps with DoEvents so that timers and posted work on this thread run while waiting.
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checks once more at the end, so a condition met at the deadline still counts.
            return condition();
        }

        private static string MakePdf(string name, string folder)
        {
            string path = Path.Combine(folder, name);
            // A minimal one-page PDF with a letter-size media box of 612 by 792 points; the
            // content does not depend on the name.
            File.WriteAllText(path, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n" +
                "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
            return path;
        }
    }
}
