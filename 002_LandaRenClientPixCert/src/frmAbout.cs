using System;
using System.Drawing;
using System.Windows.Forms;

namespace LandaRen.Client.PixCert
{
    /// <summary>
    /// Opened from the tray menu's "About PixCert..." item; shows the program's version.
    /// </summary>
    public class frmAbout : Form
    {
        internal Label lblProduct;
        internal Label lblVersion;
        internal Button cmdOK;

        public frmAbout()
        {
            InitializeComponent();
            this.lblVersion.Text = "Version " + Application.ProductVersion;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.lblProduct = new Label();
            this.lblVersion = new Label();
            this.SuspendLayout();
            this.lblProduct.AutoSize = true;
            this.lblProduct.Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblProduct.Location = new Point(20, 20);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Text = "Trace PixCert";
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblVersion.Location = new Point(20, 52);
            this.lblVersion.Name = "lblVersion";
            this.cmdOK = FormControls.NewButton("OK", 205, 90, 75, this.cmdOK_Click);
            this.AcceptButton = this.cmdOK;
            this.BackColor = Color.White;
            this.ClientSize = new Size(300, 130);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblProduct);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Globalvar.MainForm?.Icon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAbout";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About PixCert";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
