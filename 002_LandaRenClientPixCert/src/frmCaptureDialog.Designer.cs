using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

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
        internal ListBox lstDocuments;
        internal Button cmdEditList;
        internal CheckBox chkAppendMode;
        internal GroupBox grpFax;
        internal CheckedListBox clbFaxFavorites;
        internal CheckedListBox clbFaxDestinations;
        internal TextBox txtManualFax;
        internal TextBox txtPageRange;
        internal CheckBox chkCoversheet;
        internal ComboBox cboCoversheetNote;
        internal Button cmdNoteAdd;
        internal Button cmdNoteEdit;
        internal Button cmdNoteDelete;
        internal Button cmdSend;
        internal Button cmdCancel;

        private void InitializeComponent()
        {
            lblTrackingNumber = new Label { AutoSize = true, Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0), Location = new Point(12, 12) };
            lblSender = FormControls.NewLabel("Sender:", 12, 43);
            cboSender = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(70, 40), Size = new Size(382, 21) };
            lstDocuments = new ListBox { Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left, IntegralHeight = false, Location = new Point(12, 90), Size = new Size(440, 390) };
            cmdEditList = FormControls.NewButton("Edit List...", 12, 490, 100, cmdEditList_Click);
            cmdEditList.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            chkAppendMode = new CheckBox { Anchor = AnchorStyles.Bottom | AnchorStyles.Left, AutoSize = true, Location = new Point(12, 524), Text = "Append mode: add further captures to this transaction" };
            grpFax = new GroupBox { Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(470, 12), Size = new Size(473, 500), Text = "Fax" };
            clbFaxFavorites = new CheckedListBox { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, CheckOnClick = true, IntegralHeight = false, Location = new Point(10, 40), Size = new Size(453, 110) };
            clbFaxDestinations = new CheckedListBox { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, CheckOnClick = true, IntegralHeight = false, Location = new Point(10, 176), Size = new Size(453, 110) };
            txtManualFax = new TextBox { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(10, 312), Size = new Size(453, 20) };
            txtPageRange = new TextBox { Location = new Point(10, 360), Size = new Size(200, 20) };
            chkCoversheet = new CheckBox { AutoSize = true, Location = new Point(10, 392), Text = "Include coversheet" };
            cboCoversheetNote = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 438), Size = new Size(270, 21) };
            cmdNoteAdd = FormControls.NewButton("Add", 290, 437, 55, cmdNoteAdd_Click);
            cmdNoteEdit = FormControls.NewButton("Edit", 350, 437, 55, cmdNoteEdit_Click);
            cmdNoteDelete = FormControls.NewButton("Delete", 410, 437, 55, cmdNoteDelete_Click);
            cmdSend = FormControls.NewButton("Send", 782, 536, 75, cmdSend_Click);
            cmdSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdCancel = FormControls.NewButton("Cancel", 868, 536, 75, cmdCancel_Click);
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            grpFax.SuspendLayout();
            SuspendLayout();
            grpFax.Controls.AddRange(new Control[]
            {
                FormControls.NewLabel("Favorites:", 10, 22), clbFaxFavorites,
                FormControls.NewLabel("Address book:", 10, 158), clbFaxDestinations,
                FormControls.NewLabel("Additional fax number(s), separated by ';':", 10, 294), txtManualFax,
                FormControls.NewLabel("Page range (for example 2,4,6-8):", 10, 342), txtPageRange,
                chkCoversheet, FormControls.NewLabel("Coversheet note:", 10, 420), cboCoversheetNote, cmdNoteAdd, cmdNoteEdit, cmdNoteDelete
            });
            Controls.AddRange(new Control[]
            {
                lblTrackingNumber, lblSender, cboSender, FormControls.NewLabel("Captured documents:", 12, 72), lstDocuments,
                cmdEditList, chkAppendMode, grpFax, cmdSend, cmdCancel
            });
            BackColor = Color.FromArgb(238, 238, 238);
            CancelButton = cmdCancel;
            ClientSize = new Size(955, 571);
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
