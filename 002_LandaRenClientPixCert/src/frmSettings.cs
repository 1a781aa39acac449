/*
 * Edits settings in a window. Initialize copies the current address, both mode flags and the
 * communal user list from file into the controls and a private list. Add and Remove change only
 * that list, and the communal checkbox turns the list editors on and off through
 * RefreshCommunalUsers. OK writes the preferences and the list to file and calls
 * Globalvar.LoadCommunalUserList. It then either hands a changed address to ResetForRedirect or
 * closes.
 */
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
        internal Label lblServerUrl;
        internal TextBox txtServerUrl;
        internal CheckBox chkAppendAuto;
        internal CheckBox chkCommunalMode;
        internal ListBox lstCommunalUsers;
        internal Label lblUserID;
        internal Label lblFirstName;
        internal Label lblLastName;
        internal TextBox txtUserID;
        internal TextBox txtFirstName;
        internal TextBox txtLastName;
        internal Button cmdAddUser;
        internal Button cmdRemoveUser;
        internal Button cmdOK;
        internal Button cmdCancel;

        /// <summary>
        /// A working copy from LoadUserListFromFile. Nothing reaches the file until OK, so Cancel
        /// drops the edits.
        /// </summary>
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
            // The editors follow the communal checkbox, so the list cannot be changed while
            // communal mode is off.
            this.lstCommunalUsers.Enabled = this.txtUserID.Enabled = this.txtFirstName.Enabled = this.txtLastName.Enabled =
                this.cmdAddUser.Enabled = this.cmdRemoveUser.Enabled = this.chkCommunalMode.Checked;
        }

        private void cmdAddUser_Click(object sender, EventArgs e)
        {
            // Only the user ID is required, and blank names are kept as empty strings. An ID
            // already in the list is added again as a second entry.
            if (string.IsNullOrWhiteSpace(this.txtUserID.Text)) return;
            this.communalUsers.Add(new CommunalUser { UserID = this.txtUserID.Text.Trim(), FirstName = this.txtFirstName.Text.Trim(), LastName = this.txtLastName.Text.Trim() });
            this.txtUserID.Text = this.txtFirstName.Text = this.txtLastName.Text = string.Empty;
            RefreshCommunalUsers();
        }

        private void cmdRemoveUser_Click(object sender, EventArgs e)
        {
            if (this.lstCommunalUsers.SelectedIndex < 0) return;
            // List positions match communalUsers because RefreshCommunalUsers rebuilds the list
            // from it in the same order.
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
            // Called only after the list file has been written.
            Globalvar.LoadCommunalUserList();

            string url = this.txtServerUrl.Text.Trim();
            // The comparison ignores letter case and surrounding spaces, so those changes alone
            // count as unchanged. A blank box keeps the current address.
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
            this.lblServerUrl = new Label();
            this.txtServerUrl = new TextBox();
            this.chkAppendAuto = new CheckBox();
            this.chkCommunalMode = new CheckBox();
            this.lstCommunalUsers = new ListBox();
            this.lblUserID = new Label();
            this.lblFirstName = new Label();
            this.lblLastName = new Label();
            this.txtUserID = new TextBox();
            this.txtFirstName = new TextBox();
            this.txtLastName = new TextBox();
            this.cmdAddUser = new Button();
            this.cmdRemoveUser = new Button();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            // 
            // lblServerUrl
            // 
            this.lblServerUrl.AutoSize = true;
            this.lblServerUrl.Location = new Point(12, 15);
            this.lblServerUrl.Name = "lblServerUrl";
            this.lblServerUrl.TabIndex = 0;
            this.lblServerUrl.Text = "Server address:";
            // 
            // txtServerUrl
            // 
            this.txtServerUrl.Location = new Point(120, 12);
            this.txtServerUrl.Name = "txtServerUrl";
            this.txtServerUrl.Size = new Size(300, 20);
            this.txtServerUrl.TabIndex = 1;
            // 
            // chkAppendAuto
            // 
            this.chkAppendAuto.AutoSize = true;
            this.chkAppendAuto.Location = new Point(15, 42);
            this.chkAppendAuto.Name = "chkAppendAuto";
            this.chkAppendAuto.TabIndex = 2;
            this.chkAppendAuto.Text = "Turn on append mode for each new capture";
            // 
            // chkCommunalMode
            // 
            this.chkCommunalMode.AutoSize = true;
            this.chkCommunalMode.Location = new Point(15, 66);
            this.chkCommunalMode.Name = "chkCommunalMode";
            this.chkCommunalMode.TabIndex = 3;
            this.chkCommunalMode.Text = "Communal mode: other users may send from this computer";
            this.chkCommunalMode.CheckedChanged += new System.EventHandler(this.chkCommunalMode_CheckedChanged);
            // 
            // lstCommunalUsers
            // 
            this.lstCommunalUsers.Location = new Point(15, 94);
            this.lstCommunalUsers.Name = "lstCommunalUsers";
            this.lstCommunalUsers.Size = new Size(405, 95);
            this.lstCommunalUsers.TabIndex = 4;
            // 
            // lblUserID
            // 
            this.lblUserID.AutoSize = true;
            this.lblUserID.Location = new Point(12, 195);
            this.lblUserID.Name = "lblUserID";
            this.lblUserID.TabIndex = 5;
            this.lblUserID.Text = "User ID";
            // 
            // lblFirstName
            // 
            this.lblFirstName.AutoSize = true;
            this.lblFirstName.Location = new Point(128, 195);
            this.lblFirstName.Name = "lblFirstName";
            this.lblFirstName.TabIndex = 6;
            this.lblFirstName.Text = "First name";
            // 
            // lblLastName
            // 
            this.lblLastName.AutoSize = true;
            this.lblLastName.Location = new Point(244, 195);
            this.lblLastName.Name = "lblLastName";
            this.lblLastName.TabIndex = 7;
            this.lblLastName.Text = "Last name";
            // 
            // txtUserID
            // 
            this.txtUserID.Location = new Point(15, 212);
            this.txtUserID.Name = "txtUserID";
            this.txtUserID.Size = new Size(110, 20);
            this.txtUserID.TabIndex = 8;
            // 
            // txtFirstName
            // 
            this.txtFirstName.Location = new Point(131, 212);
            this.txtFirstName.Name = "txtFirstName";
            this.txtFirstName.Size = new Size(110, 20);
            this.txtFirstName.TabIndex = 9;
            // 
            // txtLastName
            // 
            this.txtLastName.Location = new Point(247, 212);
            this.txtLastName.Name = "txtLastName";
            this.txtLastName.Size = new Size(110, 20);
            this.txtLastName.TabIndex = 10;
            // 
            // cmdAddUser
            // 
            this.cmdAddUser.BackColor = Color.FromArgb(134, 213, 235);
            this.cmdAddUser.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdAddUser.FlatStyle = FlatStyle.Flat;
            this.cmdAddUser.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdAddUser.ForeColor = Color.White;
            this.cmdAddUser.Location = new Point(363, 210);
            this.cmdAddUser.Name = "cmdAddUser";
            this.cmdAddUser.Size = new Size(57, 23);
            this.cmdAddUser.TabIndex = 11;
            this.cmdAddUser.Text = "Add";
            this.cmdAddUser.UseVisualStyleBackColor = false;
            this.cmdAddUser.Click += new System.EventHandler(this.cmdAddUser_Click);
            // 
            // cmdRemoveUser
            // 
            this.cmdRemoveUser.BackColor = Color.FromArgb(134, 213, 235);
            this.cmdRemoveUser.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdRemoveUser.FlatStyle = FlatStyle.Flat;
            this.cmdRemoveUser.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdRemoveUser.ForeColor = Color.White;
            this.cmdRemoveUser.Location = new Point(15, 240);
            this.cmdRemoveUser.Name = "cmdRemoveUser";
            this.cmdRemoveUser.Size = new Size(150, 23);
            this.cmdRemoveUser.TabIndex = 12;
            this.cmdRemoveUser.Text = "Remove Selected User";
            this.cmdRemoveUser.UseVisualStyleBackColor = false;
            this.cmdRemoveUser.Click += new System.EventHandler(this.cmdRemoveUser_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = Color.FromArgb(134, 213, 235);
            this.cmdOK.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdOK.ForeColor = Color.White;
            this.cmdOK.Location = new Point(264, 280);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(75, 23);
            this.cmdOK.TabIndex = 13;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = false;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = Color.FromArgb(134, 213, 235);
            this.cmdCancel.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdCancel.FlatStyle = FlatStyle.Flat;
            this.cmdCancel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdCancel.ForeColor = Color.White;
            this.cmdCancel.Location = new Point(345, 280);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(75, 23);
            this.cmdCancel.TabIndex = 14;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = false;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // frmSettings
            // 
            this.AcceptButton = this.cmdOK;
            this.BackColor = Color.FromArgb(238, 238, 238);
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(435, 315);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdRemoveUser);
            this.Controls.Add(this.cmdAddUser);
            this.Controls.Add(this.txtLastName);
            this.Controls.Add(this.txtFirstName);
            this.Controls.Add(this.txtUserID);
            this.Controls.Add(this.lblLastName);
            this.Controls.Add(this.lblFirstName);
            this.Controls.Add(this.lblUserID);
            this.Controls.Add(this.lstCommunalUsers);
            this.Controls.Add(this.chkCommunalMode);
            this.Controls.Add(this.chkAppendAuto);
            this.Controls.Add(this.txtServerUrl);
            this.Controls.Add(this.lblServerUrl);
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
