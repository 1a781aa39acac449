/*
 * Dialog that fills in the subject and body of a Note, either one passed in for editing or a new
 * one. The caller runs InitializeEdit or InitializeAdd before showing it, then reads IsCanceled
 * and CoversheetNote after a button hides the form. OK stays disabled until both boxes hold
 * non-blank text, and the isLoading flag keeps the programmatic fill from counting as a user
 * change.
 */
using System;
using System.Windows.Forms;
using Trace.Common.Transactions.Faxes.Notes;

namespace LandaRen.Client.PixCert
{
    public partial class frmCoversheetNotesEdit : Form
    {
        public frmCoversheetNotesEdit()
        {
            InitializeComponent();
        }

        public bool IsAddingNote { get; private set; }

        public bool IsCanceled { get; private set; }

        public Note CoversheetNote { get; private set; }

        /// <summary>
        /// True only while an Initialize method writes the text boxes, so TextChangedHandler
        /// ignores those writes and OK stays disabled.
        /// </summary>
        private bool isLoading = false;

        public void InitializeEdit(Note coversheetNote)
        {
            isLoading = true;

            // The note is kept by reference, so OK writes the new subject and body straight into
            // the caller's object; a null note fails on the next line.
            CoversheetNote = coversheetNote;

            txtSubject.Text = CoversheetNote.Subject;
            txtBody.Text = CoversheetNote.Body;

            IsAddingNote = false;
            cmdOK.Enabled = false;

            isLoading = false;
        }

        public void InitializeAdd()
        {
            isLoading = true;

            CoversheetNote = new Note();

            txtSubject.Text = string.Empty;
            txtBody.Text = string.Empty;

            IsAddingNote = true;
            cmdOK.Enabled = false;

            isLoading = false;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            IsCanceled = false;
            CoversheetNote.Subject = txtSubject.Text;
            CoversheetNote.Body = txtBody.Text;
            Hide();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            IsCanceled = true;
            Hide();
        }

        private void TextChangedHandler(object sender, EventArgs e)
        {
            if (isLoading)
                return;

            // Example: subject "Lunch" with a body of only spaces leaves OK disabled.
            cmdOK.Enabled = !string.IsNullOrWhiteSpace(txtSubject.Text) && !string.IsNullOrWhiteSpace(txtBody.Text);
        }

        private void txtBody_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+A does not select all.
            if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
            {
                // CTRL+A pressed in txtBody
                txtBody.SelectAll();
            }
        }

        private void txtSubject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
            {
                // CTRL+A pressed in txtSubject
                txtSubject.SelectAll();
            }
        }
    }
}
