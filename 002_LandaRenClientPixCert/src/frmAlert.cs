/*
 * Fills a borderless, always-on-top notice with a message and sets how it will close. ShowAlert
 * does not display the form itself, so it must be shown separately.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LandaRen.Client.PixCert
{
    /// <summary>
    /// The small notice that Utilities.ShowAlert slides in at the bottom right of the screen.
    /// Standard alerts are closed by the user, Timed alerts close themselves after the timeout (in
    /// milliseconds), and Forced alerts stay until Utilities.CloseAlert.
    /// </summary>
    public class frmAlert : Form
    {
        internal Label lblAlert;
        internal Button cmdClose;
        private Timer closeTimer;
        private IContainer components;

        public frmAlert()
        {
            InitializeComponent();
        }

        public void ShowAlert(string alertMessage, AlertTypes alertType, int timeout)
        {
            this.lblAlert.Text = alertMessage;
            // Only Standard alerts get the X button; Forced alerts have neither button nor timer,
            // so only code can close them.
            this.cmdClose.Visible = alertType == AlertTypes.Standard;
            if (alertType == AlertTypes.Timed)
            {
                // Timer.Interval must be positive, so a timeout of 0 or below becomes 1 ms; for
                // example, 0 closes the alert on the first tick.
                this.closeTimer.Interval = Math.Max(1, timeout);
                this.closeTimer.Enabled = true;
            }
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            // Stopped before closing so no further tick reaches a closed form.
            this.closeTimer.Enabled = false;
            Close();
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // components owns closeTimer, so this also disposes the timer.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.lblAlert = new Label();
            this.cmdClose = new Button();
            this.closeTimer = new Timer(this.components);
            this.SuspendLayout();
            this.lblAlert.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblAlert.Location = new Point(12, 12);
            this.lblAlert.Name = "lblAlert";
            this.lblAlert.Size = new Size(240, 56);
            this.lblAlert.TextAlign = ContentAlignment.MiddleLeft;
            this.cmdClose.FlatStyle = FlatStyle.Flat;
            this.cmdClose.Location = new Point(258, 4);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new Size(24, 24);
            this.cmdClose.Text = "X";
            this.cmdClose.Click += new EventHandler(this.cmdClose_Click);
            this.closeTimer.Tick += new EventHandler(this.closeTimer_Tick);
            this.BackColor = Color.FromArgb(251, 244, 225);
            this.ClientSize = new Size(288, 80);
            this.Controls.Add(this.cmdClose);
            this.Controls.Add(this.lblAlert);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmAlert";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "PixCert";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
