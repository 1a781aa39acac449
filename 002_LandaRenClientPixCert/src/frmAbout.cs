/*
 * Shows a fixed-size About dialog with the product name and running version, closed by OK or the
 * Enter key.
 */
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
            // Set after InitializeComponent, since the label exists only once that has run.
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
            this.cmdOK = new Button();
            this.SuspendLayout();
            // 
            // lblProduct
            // 
            this.lblProduct.AutoSize = true;
            this.lblProduct.Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblProduct.Location = new Point(20, 20);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.TabIndex = 0;
            this.lblProduct.Text = "Trace PixCert";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblVersion.Location = new Point(20, 52);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.TabIndex = 1;
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = Color.FromArgb(134, 213, 235);
            this.cmdOK.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdOK.ForeColor = Color.White;
            this.cmdOK.Location = new Point(205, 90);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(75, 23);
            this.cmdOK.TabIndex = 2;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = false;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // frmAbout
            // 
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
