using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LandaRen.Client.PixCert
{
    /// <summary>
    /// The tray menu's settings: the server address (a change goes through
    /// Globalvar.ResetForRedirect, which restarts the program), communal and append modes, and the
    /// users who may send from this machine in communal mode.
    /// </summary>
    public class frmSettings : Form
    {
        internal TextBox txtServerUrl;
        internal CheckBox chkAppendAuto;
        internal CheckBox chkCommunalMode;
        internal ListBox lstCommunalUsers;
        internal TextBox txtUserID;
        internal TextBox txtFirstName;
        internal TextBox txtLastName;
        internal Button cmdAddUser;
        internal Button cmdRemoveUser;
        internal Button cmdOK;
        internal Button cmdCancel;

        private List<CommunalUser> communalUsers;

        public frmSettings()
        {
            InitializeComponent();
        }

        public void Initialize()
        {
            this.txtServerUrl.Text = Globalvar.ApplicationSettings.ProductionBaseUri;
            this.chkAppendAuto.Checked = Globalvar.CurrentUser.UserPreferences.IsAppendAutoOnEnabled;
            this.chkCommunalMode.Checked = Globalvar.CurrentUser.UserPreferences.IsCommunalModeEnabled;
            this.communalUsers = CommunalUser.LoadUserListFromFile();
            RefreshCommunalUsers();
        }

        private void RefreshCommunalUsers()
        {
            this.lstCommunalUsers.Items.Clear();
            foreach (CommunalUser user in this.communalUsers)
            {
                this.lstCommunalUsers.Items.Add(user.UserID + " - " + user.FirstName + " " + user.LastName);
            }
            this.lstCommunalUsers.Enabled = this.txtUserID.Enabled = this.txtFirstName.Enabled = this.txtLastName.Enabled =
                this.cmdAddUser.Enabled = this.cmdRemoveUser.Enabled = this.chkCommunalMode.Checked;
        }

        private void cmdAddUser_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtUserID.Text)) return;
            this.communalUsers.Add(new CommunalUser { UserID = this.txtUserID.Text.Trim(), FirstName = this.txtFirstName.Text.Trim(), LastName = this.txtLastName.Text.Trim() });
            this.txtUserID.Text = this.txtFirstName.Text = this.txtLastName.Text = string.Empty;
            RefreshCommunalUsers();
        }

        private void cmdRemoveUser_Click(object sender, EventArgs e)
        {
            if (this.lstCommunalUsers.SelectedIndex < 0) return;
            this.communalUsers.RemoveAt(this.lstCommunalUsers.SelectedIndex);
            RefreshCommunalUsers();
        }

        private void chkCommunalMode_CheckedChanged(object sender, EventArgs e)
        {
            RefreshCommunalUsers();
        }

        /// <summary>
        /// Preferences and the communal list are saved first. A changed address is then tested by
        /// ResetForRedirect; if the test fails the dialog stays open.
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            UserPreferencesData preferences = Globalvar.CurrentUser.UserPreferences;
            preferences.IsAppendAutoOnEnabled = this.chkAppendAuto.Checked;
            preferences.IsCommunalModeEnabled = this.chkCommunalMode.Checked;
            UserPreferencesData.WriteToFile(preferences);
            CommunalUser.WriteUserListToFile(this.communalUsers);
            Globalvar.LoadCommunalUserList();

            string url = this.txtServerUrl.Text.Trim();
            if (!string.IsNullOrWhiteSpace(url) && !string.Equals(url, Globalvar.ApplicationSettings.ProductionBaseUri, StringComparison.OrdinalIgnoreCase))
            {
                Globalvar.ResetForRedirect(url);
                return;
            }
            Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.txtServerUrl = new TextBox { Location = new Point(120, 12), Size = new Size(300, 20) };
            this.chkAppendAuto = new CheckBox { AutoSize = true, Location = new Point(15, 42), Text = "Turn on append mode for each new capture" };
            this.chkCommunalMode = new CheckBox { AutoSize = true, Location = new Point(15, 66), Text = "Communal mode: other users may send from this computer" };
            this.chkCommunalMode.CheckedChanged += new EventHandler(this.chkCommunalMode_CheckedChanged);
            this.lstCommunalUsers = new ListBox { Location = new Point(15, 94), Size = new Size(405, 95) };
            this.txtUserID = new TextBox { Location = new Point(15, 212), Size = new Size(110, 20) };
            this.txtFirstName = new TextBox { Location = new Point(131, 212), Size = new Size(110, 20) };
            this.txtLastName = new TextBox { Location = new Point(247, 212), Size = new Size(110, 20) };
            this.cmdAddUser = FormControls.NewButton("Add", 363, 210, 57, this.cmdAddUser_Click);
            this.cmdRemoveUser = FormControls.NewButton("Remove Selected User", 15, 240, 150, this.cmdRemoveUser_Click);
            this.cmdOK = FormControls.NewButton("OK", 264, 280, 75, this.cmdOK_Click);
            this.cmdCancel = FormControls.NewButton("Cancel", 345, 280, 75, this.cmdCancel_Click);
            this.SuspendLayout();
            this.Controls.AddRange(new Control[]
            {
                FormControls.NewLabel("Server address:", 12, 15), this.txtServerUrl, this.chkAppendAuto, this.chkCommunalMode, this.lstCommunalUsers,
                FormControls.NewLabel("User ID", 12, 195), FormControls.NewLabel("First name", 128, 195), FormControls.NewLabel("Last name", 244, 195),
                this.txtUserID, this.txtFirstName, this.txtLastName, this.cmdAddUser, this.cmdRemoveUser, this.cmdOK, this.cmdCancel
            });
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.BackColor = Color.FromArgb(238, 238, 238);
            this.ClientSize = new Size(435, 315);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Globalvar.MainForm?.Icon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSettings";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PixCert Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
