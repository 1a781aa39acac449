using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace LandaRen.Client.PixCert
{
    public partial class frmCaptureDialog
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        internal Label lblTrackingNumber;
        internal Label lblSender;
        internal ComboBox cboSender;
        internal Label lblDocuments;
        internal ListBox lstDocuments;
        internal Button cmdEditList;
        internal CheckBox chkAppendMode;
        internal GroupBox grpFax;
        internal Label lblFavorites;
        internal CheckedListBox clbFaxFavorites;
        internal Label lblDestinations;
        internal CheckedListBox clbFaxDestinations;
        internal Label lblManualFax;
        internal TextBox txtManualFax;
        internal Label lblPageRange;
        internal TextBox txtPageRange;
        internal CheckBox chkCoversheet;
        internal Label lblCoversheetNote;
        internal ComboBox cboCoversheetNote;
        internal Button cmdNoteAdd;
        internal Button cmdNoteEdit;
        internal Button cmdNoteDelete;
        internal Button cmdSend;
        internal Button cmdCancel;

        private void InitializeComponent()
        {
            lblTrackingNumber = new Label();
            lblSender = new Label();
            cboSender = new ComboBox();
            lblDocuments = new Label();
            lstDocuments = new ListBox();
            cmdEditList = new Button();
            chkAppendMode = new CheckBox();
            grpFax = new GroupBox();
            lblFavorites = new Label();
            clbFaxFavorites = new CheckedListBox();
            lblDestinations = new Label();
            clbFaxDestinations = new CheckedListBox();
            lblManualFax = new Label();
            txtManualFax = new TextBox();
            lblPageRange = new Label();
            txtPageRange = new TextBox();
            chkCoversheet = new CheckBox();
            lblCoversheetNote = new Label();
            cboCoversheetNote = new ComboBox();
            cmdNoteAdd = new Button();
            cmdNoteEdit = new Button();
            cmdNoteDelete = new Button();
            cmdSend = new Button();
            cmdCancel = new Button();
            grpFax.SuspendLayout();
            SuspendLayout();
            // 
            // lblTrackingNumber
            // 
            lblTrackingNumber.AutoSize = true;
            lblTrackingNumber.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            lblTrackingNumber.Location = new Point(12, 12);
            lblTrackingNumber.Name = "lblTrackingNumber";
            lblTrackingNumber.TabIndex = 0;
            // 
            // lblSender
            // 
            lblSender.AutoSize = true;
            lblSender.Location = new Point(12, 43);
            lblSender.Name = "lblSender";
            lblSender.TabIndex = 1;
            lblSender.Text = "Sender:";
            // 
            // cboSender
            // 
            cboSender.DropDownStyle = ComboBoxStyle.DropDownList;
            cboSender.Location = new Point(70, 40);
            cboSender.Name = "cboSender";
            cboSender.Size = new Size(382, 21);
            cboSender.TabIndex = 2;
            // 
            // lblDocuments
            // 
            lblDocuments.AutoSize = true;
            lblDocuments.Location = new Point(12, 72);
            lblDocuments.Name = "lblDocuments";
            lblDocuments.TabIndex = 3;
            lblDocuments.Text = "Captured documents:";
            // 
            // lstDocuments
            // 
            lstDocuments.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            lstDocuments.IntegralHeight = false;
            lstDocuments.Location = new Point(12, 90);
            lstDocuments.Name = "lstDocuments";
            lstDocuments.Size = new Size(440, 390);
            lstDocuments.TabIndex = 4;
            // 
            // cmdEditList
            // 
            cmdEditList.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            cmdEditList.BackColor = Color.FromArgb(134, 213, 235);
            cmdEditList.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdEditList.FlatStyle = FlatStyle.Flat;
            cmdEditList.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdEditList.ForeColor = Color.White;
            cmdEditList.Location = new Point(12, 490);
            cmdEditList.Name = "cmdEditList";
            cmdEditList.Size = new Size(100, 23);
            cmdEditList.TabIndex = 5;
            cmdEditList.Text = "Edit List...";
            cmdEditList.UseVisualStyleBackColor = false;
            cmdEditList.Click += new System.EventHandler(cmdEditList_Click);
            // 
            // chkAppendMode
            // 
            chkAppendMode.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            chkAppendMode.AutoSize = true;
            chkAppendMode.Location = new Point(12, 524);
            chkAppendMode.Name = "chkAppendMode";
            chkAppendMode.TabIndex = 6;
            chkAppendMode.Text = "Append mode: add further captures to this transaction";
            // 
            // grpFax
            // 
            grpFax.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grpFax.Controls.Add(cmdNoteDelete);
            grpFax.Controls.Add(cmdNoteEdit);
            grpFax.Controls.Add(cmdNoteAdd);
            grpFax.Controls.Add(cboCoversheetNote);
            grpFax.Controls.Add(lblCoversheetNote);
            grpFax.Controls.Add(chkCoversheet);
            grpFax.Controls.Add(txtPageRange);
            grpFax.Controls.Add(lblPageRange);
            grpFax.Controls.Add(txtManualFax);
            grpFax.Controls.Add(lblManualFax);
            grpFax.Controls.Add(clbFaxDestinations);
            grpFax.Controls.Add(lblDestinations);
            grpFax.Controls.Add(clbFaxFavorites);
            grpFax.Controls.Add(lblFavorites);
            grpFax.Location = new Point(470, 12);
            grpFax.Name = "grpFax";
            grpFax.Size = new Size(473, 500);
            grpFax.TabIndex = 7;
            grpFax.Text = "Fax";
            // 
            // lblFavorites
            // 
            lblFavorites.AutoSize = true;
            lblFavorites.Location = new Point(10, 22);
            lblFavorites.Name = "lblFavorites";
            lblFavorites.TabIndex = 0;
            lblFavorites.Text = "Favorites:";
            // 
            // clbFaxFavorites
            // 
            clbFaxFavorites.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            clbFaxFavorites.CheckOnClick = true;
            clbFaxFavorites.IntegralHeight = false;
            clbFaxFavorites.Location = new Point(10, 40);
            clbFaxFavorites.Name = "clbFaxFavorites";
            clbFaxFavorites.Size = new Size(453, 110);
            clbFaxFavorites.TabIndex = 1;
            // 
            // lblDestinations
            // 
            lblDestinations.AutoSize = true;
            lblDestinations.Location = new Point(10, 158);
            lblDestinations.Name = "lblDestinations";
            lblDestinations.TabIndex = 2;
            lblDestinations.Text = "Address book:";
            // 
            // clbFaxDestinations
            // 
            clbFaxDestinations.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            clbFaxDestinations.CheckOnClick = true;
            clbFaxDestinations.IntegralHeight = false;
            clbFaxDestinations.Location = new Point(10, 176);
            clbFaxDestinations.Name = "clbFaxDestinations";
            clbFaxDestinations.Size = new Size(453, 110);
            clbFaxDestinations.TabIndex = 3;
            // 
            // lblManualFax
            // 
            lblManualFax.AutoSize = true;
            lblManualFax.Location = new Point(10, 294);
            lblManualFax.Name = "lblManualFax";
            lblManualFax.TabIndex = 4;
            lblManualFax.Text = "Additional fax number(s), separated by ';':";
            // 
            // txtManualFax
            // 
            txtManualFax.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtManualFax.Location = new Point(10, 312);
            txtManualFax.Name = "txtManualFax";
            txtManualFax.Size = new Size(453, 20);
            txtManualFax.TabIndex = 5;
            // 
            // lblPageRange
            // 
            lblPageRange.AutoSize = true;
            lblPageRange.Location = new Point(10, 342);
            lblPageRange.Name = "lblPageRange";
            lblPageRange.TabIndex = 6;
            lblPageRange.Text = "Page range (for example 2,4,6-8):";
            // 
            // txtPageRange
            // 
            txtPageRange.Location = new Point(10, 360);
            txtPageRange.Name = "txtPageRange";
            txtPageRange.Size = new Size(200, 20);
            txtPageRange.TabIndex = 7;
            // 
            // chkCoversheet
            // 
            chkCoversheet.AutoSize = true;
            chkCoversheet.Location = new Point(10, 392);
            chkCoversheet.Name = "chkCoversheet";
            chkCoversheet.TabIndex = 8;
            chkCoversheet.Text = "Include coversheet";
            // 
            // lblCoversheetNote
            // 
            lblCoversheetNote.AutoSize = true;
            lblCoversheetNote.Location = new Point(10, 420);
            lblCoversheetNote.Name = "lblCoversheetNote";
            lblCoversheetNote.TabIndex = 9;
            lblCoversheetNote.Text = "Coversheet note:";
            // 
            // cboCoversheetNote
            // 
            cboCoversheetNote.DropDownStyle = ComboBoxStyle.DropDownList;
            cboCoversheetNote.Location = new Point(10, 438);
            cboCoversheetNote.Name = "cboCoversheetNote";
            cboCoversheetNote.Size = new Size(270, 21);
            cboCoversheetNote.TabIndex = 10;
            // 
            // cmdNoteAdd
            // 
            cmdNoteAdd.BackColor = Color.FromArgb(134, 213, 235);
            cmdNoteAdd.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdNoteAdd.FlatStyle = FlatStyle.Flat;
            cmdNoteAdd.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdNoteAdd.ForeColor = Color.White;
            cmdNoteAdd.Location = new Point(290, 437);
            cmdNoteAdd.Name = "cmdNoteAdd";
            cmdNoteAdd.Size = new Size(55, 23);
            cmdNoteAdd.TabIndex = 11;
            cmdNoteAdd.Text = "Add";
            cmdNoteAdd.UseVisualStyleBackColor = false;
            cmdNoteAdd.Click += new System.EventHandler(cmdNoteAdd_Click);
            // 
            // cmdNoteEdit
            // 
            cmdNoteEdit.BackColor = Color.FromArgb(134, 213, 235);
            cmdNoteEdit.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdNoteEdit.FlatStyle = FlatStyle.Flat;
            cmdNoteEdit.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdNoteEdit.ForeColor = Color.White;
            cmdNoteEdit.Location = new Point(350, 437);
            cmdNoteEdit.Name = "cmdNoteEdit";
            cmdNoteEdit.Size = new Size(55, 23);
            cmdNoteEdit.TabIndex = 12;
            cmdNoteEdit.Text = "Edit";
            cmdNoteEdit.UseVisualStyleBackColor = false;
            cmdNoteEdit.Click += new System.EventHandler(cmdNoteEdit_Click);
            // 
            // cmdNoteDelete
            // 
            cmdNoteDelete.BackColor = Color.FromArgb(134, 213, 235);
            cmdNoteDelete.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdNoteDelete.FlatStyle = FlatStyle.Flat;
            cmdNoteDelete.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdNoteDelete.ForeColor = Color.White;
            cmdNoteDelete.Location = new Point(410, 437);
            cmdNoteDelete.Name = "cmdNoteDelete";
            cmdNoteDelete.Size = new Size(55, 23);
            cmdNoteDelete.TabIndex = 13;
            cmdNoteDelete.Text = "Delete";
            cmdNoteDelete.UseVisualStyleBackColor = false;
            cmdNoteDelete.Click += new System.EventHandler(cmdNoteDelete_Click);
            // 
            // cmdSend
            // 
            cmdSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdSend.BackColor = Color.FromArgb(134, 213, 235);
            cmdSend.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdSend.FlatStyle = FlatStyle.Flat;
            cmdSend.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdSend.ForeColor = Color.White;
            cmdSend.Location = new Point(782, 536);
            cmdSend.Name = "cmdSend";
            cmdSend.Size = new Size(75, 23);
            cmdSend.TabIndex = 8;
            cmdSend.Text = "Send";
            cmdSend.UseVisualStyleBackColor = false;
            cmdSend.Click += new System.EventHandler(cmdSend_Click);
            // 
            // cmdCancel
            // 
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdCancel.BackColor = Color.FromArgb(134, 213, 235);
            cmdCancel.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdCancel.FlatStyle = FlatStyle.Flat;
            cmdCancel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdCancel.ForeColor = Color.White;
            cmdCancel.Location = new Point(868, 536);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 9;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = false;
            cmdCancel.Click += new System.EventHandler(cmdCancel_Click);
            // 
            // frmCaptureDialog
            // 
            BackColor = Color.FromArgb(238, 238, 238);
            CancelButton = cmdCancel;
            ClientSize = new Size(955, 571);
            Controls.Add(cmdCancel);
            Controls.Add(cmdSend);
            Controls.Add(grpFax);
            Controls.Add(chkAppendMode);
            Controls.Add(cmdEditList);
            Controls.Add(lstDocuments);
            Controls.Add(lblDocuments);
            Controls.Add(cboSender);
            Controls.Add(lblSender);
            Controls.Add(lblTrackingNumber);
            Icon = Globalvar.MainForm?.Icon;
            MinimumSize = new Size(700, 480);
            Name = "frmCaptureDialog";
            StartPosition = FormStartPosition.Manual;
            Text = "PixCert - Capture";
            FormClosed += new FormClosedEventHandler(frmCaptureDialog_FormClosed);
            grpFax.ResumeLayout(false);
            grpFax.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
