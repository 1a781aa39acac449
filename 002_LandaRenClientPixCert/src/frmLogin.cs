/*
 * Collects a user ID or email and a password in a fixed, topmost dialog and hands them back
 * through UserID, Password and Cancelled. OK copies the text only when both boxes hold
 * non-whitespace text, then hides the form instead of closing it, so the caller can still read the
 * properties afterwards. Cancel, or Escape through CancelButton, sets Cancelled and hides the
 * form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LandaRen.Client.PixCert
{
    public class frmLogin : Form
    {
        internal Label lblMain;
        internal Label Label1;
        internal Label Label4;
        internal Label Label2;
        internal Label Label3;
        internal TextBox txtRHAID;
        internal TextBox txtPassword;
        internal Button cmdOK;
        internal Button cmdCancel;
        internal Label lblVersion;
        internal Label label5;
        private IContainer components;
        public frmLogin()
        {
            InitializeComponent();
        }
        public string UserID { get; private set; }
        public string Password { get; private set; }
        public bool Cancelled { get; private set; }
        /// <summary>
        /// Returns false and leaves UserID and Password untouched when either box is empty or
        /// whitespace; the OK handler then keeps the dialog open without showing any message.
        /// </summary>
        private bool ValidateInput()
        {
            if (string.IsNullOrWhiteSpace(this.txtRHAID.Text) || string.IsNullOrWhiteSpace(this.txtPassword.Text)) return false;
            else
            {
                this.UserID = this.txtRHAID.Text;
                this.Password = this.txtPassword.Text;
                return true;
            }
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            // Enter also lands here because AcceptButton is cmdOK, so incomplete input is ignored
            // in the same way.
            if (!this.ValidateInput()) return;
            this.Cancelled = false;
            this.Hide();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.Cancelled = true;
            this.Hide();
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            // Replaces the designer's placeholder version text with the running application's
            // product version.
            this.lblVersion.Text = Application.ProductVersion.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmLogin));
            this.lblMain = new Label();
            this.Label1 = new Label();
            this.Label4 = new Label();
            this.Label2 = new Label();
            this.Label3 = new Label();
            this.txtRHAID = new TextBox();
            this.txtPassword = new TextBox();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.lblVersion = new Label();
            this.label5 = new Label();
            this.SuspendLayout();
            this.lblMain.AutoSize = true;
            this.lblMain.Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblMain.Location = new Point(83, 81);
            this.lblMain.Name = "lblMain";
            this.lblMain.Size = new Size(176, 19);
            this.lblMain.TabIndex = 3;
            this.lblMain.Text = "Activate Trace PixCert";
            this.lblMain.TextAlign = ContentAlignment.MiddleRight;
            this.Label1.AutoSize = true;
            this.Label1.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Label1.Location = new Point(78, 97);
            this.Label1.Name = "Label1";
            this.Label1.Size = new Size(204, 16);
            this.Label1.TabIndex = 27;
            this.Label1.Text = "-------------------------------------------------";
            this.Label1.TextAlign = ContentAlignment.MiddleRight;
            this.Label4.AutoSize = true;
            this.Label4.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.Label4.Location = new Point(80, 118);
            this.Label4.Name = "Label4";
            this.Label4.Size = new Size(194, 16);
            this.Label4.TabIndex = 28;
            this.Label4.Text = "Please provide the following:";
            this.Label4.TextAlign = ContentAlignment.MiddleRight;
            this.Label2.AutoSize = true;
            this.Label2.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Label2.Location = new Point(80, 148);
            this.Label2.Name = "Label2";
            this.Label2.Size = new Size(107, 16);
            this.Label2.TabIndex = 29;
            this.Label2.Text = "User ID or Email:";
            this.Label3.AutoSize = true;
            this.Label3.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Label3.Location = new Point(80, 176);
            this.Label3.Name = "Label3";
            this.Label3.Size = new Size(69, 16);
            this.Label3.TabIndex = 30;
            this.Label3.Text = "Password:";
            this.txtRHAID.Location = new Point(190, 144);
            this.txtRHAID.MaxLength = 300;
            this.txtRHAID.Name = "txtRHAID";
            this.txtRHAID.Size = new Size(173, 20);
            this.txtRHAID.TabIndex = 39;
            this.txtPassword.Location = new Point(190, 172);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(173, 20);
            this.txtPassword.TabIndex = 40;
            this.cmdOK.BackColor = Color.FromArgb(134, 213, 235);
            this.cmdOK.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdOK.ForeColor = Color.White;
            this.cmdOK.Location = new Point(199, 207);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(75, 23);
            this.cmdOK.TabIndex = 41;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = false;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            this.cmdCancel.BackColor = Color.FromArgb(134, 213, 235);
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdCancel.FlatStyle = FlatStyle.Flat;
            this.cmdCancel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdCancel.ForeColor = Color.White;
            this.cmdCancel.Location = new Point(288, 207);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(75, 23);
            this.cmdCancel.TabIndex = 42;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = false;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new Font("Arial", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblVersion.ForeColor = Color.Black;
            this.lblVersion.Location = new Point(87, 220);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(28, 18);
            this.lblVersion.TabIndex = 44;
            this.lblVersion.Text = "2.0";
            this.lblVersion.TextAlign = ContentAlignment.MiddleCenter;
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Arial", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label5.ForeColor = Color.Black;
            this.label5.Location = new Point(19, 220);
            this.label5.Name = "label5";
            this.label5.Size = new Size(61, 18);
            this.label5.TabIndex = 43;
            this.label5.Text = "Version";
            this.label5.TextAlign = ContentAlignment.MiddleCenter;
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            this.BackgroundImageLayout = ImageLayout.None;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(428, 251);
            this.ControlBox = false;
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtRHAID);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.lblMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "frmLogin";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PixCert Activation";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmLogin_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
