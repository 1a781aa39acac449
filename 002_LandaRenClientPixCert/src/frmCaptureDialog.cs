/*
 * Builds one capture transaction in a form. metadata stays null until InitializeDialog runs, and
 * AddDocument, the list, note and fax handlers and Send all read and change it. Each capture is
 * staged and appended to metadata.DocumentList, and the list's order also sets each document's
 * ordinal position. Send checks the documents, the fax entries and the tracking number, moves the
 * files into the documents folder and sets isSent. FormClosed then uses that flag to tell a sent
 * transaction from an abandoned one. Coversheet notes live in the user's settings list, so the
 * note combo, the edit dialogs and the server save all work on that one shared list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.Clients;
using Trace.Common.Clients.Fax;
using Trace.Common.Transactions.Faxes.Notes;

namespace LandaRen.Client.PixCert
{
    /// <summary>
    /// One transaction: its documents (staged as PDFs in the working folder), its sender, fax
    /// recipients and coversheet. Send hands it to the upload manager as GUID-named files in the
    /// documents folder; Cancel or closing gives the tracking number back to the pool and deletes
    /// the staged files. The size and position are kept in the user's preferences.
    /// </summary>
    public partial class frmCaptureDialog : Form
    {
        /// <summary>
        /// Null until InitializeDialog runs; while it is null, FormClosed skips giving back the
        /// number and deleting files.
        /// </summary>
        private TransactionMetadata metadata;
        /// <summary>
        /// Set only after every document and the metadata JSON have been moved, so FormClosed keeps
        /// the files and the tracking number only when it is true.
        /// </summary>
        private bool isSent;
        /// <summary>
        /// Index i matches cboSender item i. Entry 0 is the signed-in user, added first in
        /// InitializeDialog.
        /// </summary>
        private List<CommunalUser> senders = new List<CommunalUser>();
        /// <summary>
        /// Index i matches clbFaxFavorites item i, so PrepareFax can map checked indices back
        /// through this list.
        /// </summary>
        private List<FaxFavorite> faxFavorites = new List<FaxFavorite>();
        /// <summary>
        /// Index i matches clbFaxDestinations item i, in the same way as faxFavorites.
        /// </summary>
        private List<FaxAddressBook> faxDestinations = new List<FaxAddressBook>();

        public frmCaptureDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While on, NewCapture adds further captures to this dialog instead of opening a new one.
        /// </summary>
        public bool IsAppendModeOn => chkAppendMode.Checked;

        private User UserSettings => Globalvar.CurrentUser.UserSettings;

        private List<Note> CoversheetNotes => UserSettings.FaxSettings.CoversheetNotes;

        /// <summary>
        /// A SelectedIndex of -1 (nothing selected) falls back to entry 0, the signed-in user.
        /// </summary>
        private CommunalUser Sender => senders[Math.Max(0, cboSender.SelectedIndex)];

        /// <summary>
        /// Runs once for a new dialog: takes a tracking number from the pool (0 while the pool is
        /// empty; Send tries again) and fills the sender and fax choices from the user's profile.
        /// </summary>
        public void InitializeDialog()
        {
            metadata = new TransactionMetadata
            {
                UserID = UserSettings.UserID,
                ServerID = UserSettings.ServerID,
                TrackingNumber = Globalvar.TrackingNumberManager.GetNextTrackingNumber(),
                TransactionType = Trace.Common.Clients.Enumerations.GetApplicationCodeFromEnumeration(ApplicationTypes.PixCert),
                TransactionDate = DateTime.Now,
                PayloadDate = DateTime.Now,
                SourceVersion = Application.ProductVersion
            };
            ShowTrackingNumber();
            // Append mode starts from the saved preference, and the user can still change it for
            // this dialog.
            chkAppendMode.Checked = Globalvar.CurrentUser.UserPreferences.IsAppendAutoOnEnabled;

            // In communal mode the person sending picks themselves from this machine's user list.
            senders.Add(new CommunalUser { UserID = UserSettings.UserID, FirstName = UserSettings.FirstName, LastName = UserSettings.LastName });
            if (Globalvar.CurrentUser.UserPreferences.IsCommunalModeEnabled && Globalvar.CommunalUserList != null)
            {
                senders.AddRange(Globalvar.CommunalUserList);
            }
            foreach (CommunalUser user in senders)
            {
                cboSender.Items.Add(user.FirstName + " " + user.LastName + " (" + user.UserID + ")");
            }
            // The picker is shown only when there is someone besides the signed-in user to choose;
            // with one entry, Sender stays that user.
            cboSender.SelectedIndex = 0;
            lblSender.Visible = cboSender.Visible = senders.Count > 1;

            ClientFaxSettings faxSettings = UserSettings.FaxSettings;
            // PrepareFax also reads this visibility: a hidden fax group means the fax fields are
            // left empty.
            grpFax.Visible = faxSettings != null && !IsFlagSet("IsFaxDisabled");
            if (!grpFax.Visible) return;

            // A null list becomes empty so that the index lookups in PrepareFax stay aligned with
            // the checked list.
            faxFavorites = faxSettings.FaxFavorites ?? new List<FaxFavorite>();
            foreach (FaxFavorite favorite in faxFavorites)
            {
                clbFaxFavorites.Items.Add(favorite.DestinationName + " (" + favorite.PhoneNumber + ")");
            }
            faxDestinations = faxSettings.FaxDestinations ?? new List<FaxAddressBook>();
            foreach (FaxAddressBook addressBook in faxDestinations)
            {
                // An address book with two numbers shows both, comma-separated, and PrepareFax
                // adds all of its numbers when it is checked.
                clbFaxDestinations.Items.Add(addressBook.FaxDestination + " (" + string.Join(", ", addressBook.FaxNumbers) + ")");
            }
            // The list is created on the settings object itself, because CoversheetNotes and
            // SelectedNote read that object and the note handlers add to it.
            if (faxSettings.CoversheetNotes == null) faxSettings.CoversheetNotes = new List<Note>();
            RefreshCoversheetNotes();

            txtManualFax.Enabled = IsFlagSet("VCT-IsManualFaxEntryAvailable");
            // A required coversheet is checked and locked so the user cannot clear it.
            if (IsFlagSet("VCT-IsFaxCoversheetRequired"))
            {
                chkCoversheet.Checked = true;
                chkCoversheet.Enabled = false;
            }
        }

        /// <summary>
        /// Stages the file as a PDF in the working folder and adds it to the transaction. A file
        /// that cannot be staged is reported and left out.
        /// </summary>
        public void AddDocument(string filePath, string captureSource, CaptureTypes captureType)
        {
            // Staging may delete a converted source, so the label is taken first.
            string label = File.Exists(captureSource) ? Path.GetFileName(captureSource) : captureSource;
            // Stays empty when ConvertAndStageImage throws, so a thrown error and a blank return
            // both reach the same message below.
            string stagedPath = string.Empty;
            try
            {
                stagedPath = Utilities.ConvertAndStageImage(filePath);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.PixCert, "frmCaptureDialog.AddDocument", "File: " + filePath, ex, TraceEventType.Error);
            }
            if (string.IsNullOrWhiteSpace(stagedPath))
            {
                MessageBox.Show("An error was encountered while adding the capture to this transaction. Contact customer support if this problem persists.", "PixCert");
                return;
            }

            // The size is the staged file's length in bytes, cast to int. Last() is read right
            // after the add to reach the entry that was just created.
            metadata.AddDocument(stagedPath, captureType, (int)new FileInfo(stagedPath).Length);
            TransactionDocument document = metadata.DocumentList.Last();
            document.DocumentSource = captureSource;
            document.DocumentLabel = label;
            // The extension without its dot, e.g. "pdf" from "scan.pdf", picks the MIME type.
            document.MimeType = FileUtility.GenerateMimeType(Path.GetExtension(stagedPath).TrimStart('.'));
            // The first capture's source becomes the payload source, and later captures leave it
            // unchanged.
            if (string.IsNullOrEmpty(metadata.PayloadSource)) metadata.PayloadSource = captureSource;
            RefreshDocumentList();
        }

        private static bool IsFlagSet(string flagName)
        {
            return Globalvar.CurrentUser.GetUserFlagValue(flagName).ToBool(false);
        }

        private void ShowTrackingNumber()
        {
            // Both the label and the window title use a text without the number while it is 0.
            // Send calls this again once a number arrives.
            lblTrackingNumber.Text = metadata.TrackingNumber > 0
                ? "Tracking number: " + metadata.TrackingNumber
                : "Tracking number: waiting for the server";
            Text = metadata.TrackingNumber > 0 ? "PixCert - Capture " + metadata.TrackingNumber : "PixCert - Capture";
        }

        /// <summary>
        /// The list order is the documents' order in the transaction.
        /// </summary>
        private void RefreshDocumentList()
        {
            lstDocuments.Items.Clear();
            for (int i = 0; i < metadata.DocumentList.Count; i++)
            {
                TransactionDocument document = metadata.DocumentList[i];
                // Ordinals are rewritten from 1 on every refresh, so they follow the list after
                // frmEditDocList reorders it. For example, deleting the first of three documents
                // renumbers the other two as 1 and 2.
                document.DocumentOrdinalPosition = i + 1;
                // A blank label falls back to the source.
                lstDocuments.Items.Add(string.IsNullOrWhiteSpace(document.DocumentLabel) ? document.DocumentSource : document.DocumentLabel);
            }
        }

        /// <summary>
        /// Item 0 is "no note"; item n is CoversheetNotes[n - 1].
        /// </summary>
        private void RefreshCoversheetNotes()
        {
            cboCoversheetNote.Items.Clear();
            cboCoversheetNote.Items.Add("(no note)");
            foreach (Note note in CoversheetNotes)
            {
                cboCoversheetNote.Items.Add(note.Subject);
            }
            cboCoversheetNote.SelectedIndex = 0;
        }

        /// <summary>
        /// Index 0 maps to null, so callers test for null to mean "no note".
        /// </summary>
        private Note SelectedNote => cboCoversheetNote.SelectedIndex > 0 ? CoversheetNotes[cboCoversheetNote.SelectedIndex - 1] : null;

        /// <summary>
        /// These dialogs end by hiding. Mono enables the windows that ShowDialog disabled again
        /// only when the dialog closes, so this one is enabled here.
        /// </summary>
        private void ShowOwnedDialog(Form dialog)
        {
            dialog.ShowDialog(this);
            Enabled = true;
        }

        private void cmdEditList_Click(object sender, EventArgs e)
        {
            using (frmEditDocList frm = new frmEditDocList())
            {
                // The edit dialog returns a new list. On cancel, the current list and its files
                // stay as they were.
                frm.Initialize(metadata.DocumentList, metadata.TrackingNumber);
                ShowOwnedDialog(frm);
                if (frm.IsCanceled) return;

                metadata.DocumentList = frm.DocumentList;
                // Files of removed documents are deleted only after the new list is taken, so a
                // canceled edit deletes nothing.
                foreach (TransactionDocument document in frm.DeletionList)
                {
                    Utilities.SafeDeleteFile(document.FileName);
                }
            }
            // Reached only when the edit is kept, because a cancel returns from inside the using
            // block.
            RefreshDocumentList();
        }

        private void cmdNoteAdd_Click(object sender, EventArgs e)
        {
            using (frmCoversheetNotesEdit frm = new frmCoversheetNotesEdit())
            {
                frm.InitializeAdd();
                ShowOwnedDialog(frm);
                if (frm.IsCanceled) return;

                // The server saves a note with a known ID as an update, so the ID is made here
                // and a later delete can name it.
                Note note = frm.CoversheetNote;
                note.NoteID = Guid.NewGuid();
                note.NoteTypeID = NoteTypes.FaxCoversheetNote;
                note.NoteSource = NoteSources.User;
                note.UserID = UserSettings.UserID;
                CoversheetNotes.Add(note);
            }
            // The new note is last in CoversheetNotes, and combo item 0 is "(no note)", so its
            // combo index equals Count. With two earlier notes, the new one becomes item 3.
            SaveCoversheetNotes(CoversheetNotes.Count);
        }

        private void cmdNoteEdit_Click(object sender, EventArgs e)
        {
            if (SelectedNote == null) return;
            // The index is kept before the dialog opens, because SaveCoversheetNotes rebuilds the
            // combo, which resets the selection to 0.
            int selectedIndex = cboCoversheetNote.SelectedIndex;
            using (frmCoversheetNotesEdit frm = new frmCoversheetNotesEdit())
            {
                frm.InitializeEdit(SelectedNote);
                ShowOwnedDialog(frm);
                if (frm.IsCanceled) return;
            }
            SaveCoversheetNotes(selectedIndex);
        }

        private void cmdNoteDelete_Click(object sender, EventArgs e)
        {
            Note note = SelectedNote;
            if (note == null) return;
            ApiBridge api = Utilities.GetApiConnection(string.Empty);
            // The note is removed locally only after the server reports the delete. On failure,
            // the list and the combo stay unchanged.
            if (api == null || !api.DeleteCoversheetNote(note.NoteID))
            {
                MessageBox.Show("The coversheet note could not be deleted. Contact customer support if this problem persists.", "PixCert");
                return;
            }
            CoversheetNotes.Remove(note);
            // The local settings are saved after the removal, and the refresh then selects "(no
            // note)".
            Globalvar.CurrentUser.SaveUserSettings();
            RefreshCoversheetNotes();
        }

        private void SaveCoversheetNotes(int selectedIndex)
        {
            ApiBridge api = Utilities.GetApiConnection(string.Empty);
            // A failed server save is only reported. The local settings are saved and the combo is
            // refreshed either way, so the local list keeps the change.
            if (api == null || !api.SaveCoversheetNotes(UserSettings.UserID, CoversheetNotes))
            {
                MessageBox.Show("The coversheet notes could not be saved on the server. Contact customer support if this problem persists.", "PixCert");
            }
            Globalvar.CurrentUser.SaveUserSettings();
            RefreshCoversheetNotes();
            // Restores the selection that the refresh cleared. Callers pass a combo index, which
            // is the list index plus one.
            cboCoversheetNote.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Checks the fax entries and fills the transaction's fax fields. False means the user must
        /// correct something or did not confirm the recipients, and nothing is sent.
        /// </summary>
        private bool PrepareFax()
        {
            // A fresh FaxMetadata is set before any check, so fields from an earlier attempt never
            // carry over. A hidden fax group returns with it empty.
            metadata.FaxFields = new FaxMetadata();
            if (!grpFax.Visible) return true;

            // CheckedIndices line up with faxFavorites because both were filled in the same order
            // in InitializeDialog.
            List<FaxFavorite> favorites = clbFaxFavorites.CheckedIndices.Cast<int>().Select(i => faxFavorites[i]).ToList();
            List<FaxAddressBook> addressBooks = clbFaxDestinations.CheckedIndices.Cast<int>().Select(i => faxDestinations[i]).ToList();
            // Typed text counts only while the box is enabled; a disabled box that holds text is
            // ignored.
            string manual = txtManualFax.Enabled && !string.IsNullOrWhiteSpace(txtManualFax.Text) ? txtManualFax.Text : string.Empty;

            if (!Utilities.ValidateManualFaxNumberEntry(manual, true)) return false;
            if (!Utilities.ConfirmPageRangeValues(txtPageRange.Text)) return false;

            List<string> faxNumbers = favorites.Select(f => f.PhoneNumber).Concat(addressBooks.SelectMany(a => a.FaxNumbers)).ToList();
            // The manual entry is split on ';', so "A;B" adds two numbers.
            if (manual.Length > 0) faxNumbers.AddRange(manual.Split(';'));
            // With nothing checked or typed, the send goes ahead with empty fax fields and no
            // confirmation dialog.
            if (faxNumbers.Count == 0) return true;

            if (IsFlagSet("VCT-IsFaxValidationRequired"))
            {
                using (frmFaxConfirm frm = new frmFaxConfirm())
                {
                    frm.Initialize(favorites, addressBooks, manual);
                    ShowOwnedDialog(frm);
                    if (!frm.IsConfirmed) return false;
                }
            }

            FaxMetadata fax = metadata.FaxFields;
            fax.UserID = Sender.UserID;
            fax.FaxNumbers = faxNumbers;
            // To lists names only, favorites first and then address books; manual numbers add no
            // name.
            fax.To = string.Join("; ", favorites.Select(f => f.DestinationName).Concat(addressBooks.Select(a => a.FaxDestination)));
            fax.From = Sender.FirstName + " " + Sender.LastName;
            fax.DateCreated = DateTime.Now;
            fax.IncludeCoversheet = chkCoversheet.Checked;
            fax.PageRange = Utilities.ResolvePageRangeValues(txtPageRange.Text);
            // With "(no note)" chosen, Subject and Comments stay unset.
            if (SelectedNote != null)
            {
                fax.Subject = SelectedNote.Subject;
                fax.Comments = SelectedNote.Body;
            }
            return true;
        }

        /// <summary>
        /// Moves each staged document to the documents folder as {DocumentID}.pdf, then adds the
        /// metadata as {TransactionGuid}.json, written in the working folder first so that the
        /// upload manager never takes a half-written file.
        /// </summary>
        private void cmdSend_Click(object sender, EventArgs e)
        {
            if (metadata.DocumentList.Count == 0)
            {
                MessageBox.Show("At least one document is required for a transaction.", "PixCert");
                return;
            }
            // PrepareFax runs before the tracking number is retried, so a fax entry error stops
            // the send before another number is taken.
            if (!PrepareFax()) return;

            // A dialog opened while the pool was empty gets its number here.
            if (metadata.TrackingNumber == 0)
            {
                metadata.TrackingNumber = Globalvar.TrackingNumberManager.GetNextTrackingNumber();
                ShowTrackingNumber();
            }
            if (metadata.TrackingNumber == 0)
            {
                // The dialog stays open after this call, so the user can press Send again.
                Globalvar.LaunchTrackingNumberDownload();
                MessageBox.Show("No tracking number has been received from the server yet. Wait a moment and send again. Contact customer support if this problem persists.", "PixCert");
                return;
            }

            // The sender chosen in communal mode replaces the owner's ID that was set in
            // InitializeDialog.
            metadata.UserID = Sender.UserID;
            metadata.TransactionDate = DateTime.Now;
            try
            {
                foreach (TransactionDocument document in metadata.DocumentList)
                {
                    string fileName = document.GetFileNameByID();
                    File.Move(document.FileName, Path.Combine(Globalvar.DocumentDirectory, fileName));
                    // After the move, FileName holds only the bare file name, without a folder.
                    document.FileName = fileName;
                }
                string metadataPath = Path.Combine(Globalvar.WorkingDirectory, metadata.TransactionGuid + ".json");
                TransactionMetadata.WriteToFile(metadata, metadataPath);
                File.Move(metadataPath, Path.Combine(Globalvar.DocumentDirectory, Path.GetFileName(metadataPath)));
            }
            catch (Exception ex)
            {
                // On failure isSent stays false and the dialog stays open.
                Log.LogException(ApplicationEnum.PixCert, "frmCaptureDialog.cmdSend_Click", "Tracking number: " + metadata.TrackingNumber, ex, TraceEventType.Error);
                MessageBox.Show("An error was encountered while sending this transaction. Contact customer support if this problem persists.", "PixCert");
                return;
            }

            isSent = true;
            // Close raises FormClosed, which now keeps the moved files and the tracking number.
            Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmCaptureDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!isSent && metadata != null)
            {
                // This runs for Cancel, for the window's close box and for any other close before
                // a send.
                Globalvar.TrackingNumberManager.RequeueTrackingNumber(metadata.TrackingNumber);
                foreach (TransactionDocument document in metadata.DocumentList)
                {
                    Utilities.SafeDeleteFile(document.FileName);
                }
            }

            UserPreferencesData preferences = Globalvar.CurrentUser.UserPreferences;
            preferences.IsCaptureDialogMaximized = WindowState == FormWindowState.Maximized;
            // Size and position are stored only in the normal state, so closing while maximized or
            // minimized keeps the last normal bounds.
            if (WindowState == FormWindowState.Normal)
            {
                preferences.CaptureDialogHeight = Height;
                preferences.CaptureDialogWidth = Width;
                preferences.CaptureDialogLeft = Left;
                preferences.CaptureDialogTop = Top;
            }
            UserPreferencesData.WriteToFile(preferences);

            // The global reference is cleared only if it still points at this dialog, so a newer
            // dialog stored there is left alone.
            if (Globalvar.CurrentCaptureDialog == this) Globalvar.CurrentCaptureDialog = null;
        }
    }
}
