/*
 * Runs as a hidden form whose tray icon and printer handlers turn each capture into a file, then
 * hand it to NewCapture. The captures come from the printer driver events wired in Initialize and
 * from the tray menu: full screen, screen region, clipboard paste and file browse. NewCapture
 * reuses the shared Globalvar.CurrentCaptureDialog while it is in append mode. Otherwise it builds
 * a new dialog from the user's saved preferences, and in both cases it adds the document and
 * starts a tracking-number download. The tray text and menu read Globalvar.CurrentUser in the
 * constructor, and Initialize must be called afterwards to start printer capture.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using LandaRen.Core.Utilities;

using Trace.Common.Clients;

namespace LandaRen.Client.PixCert
{
    public class frmMain : Form
    {
        /// <summary>
        /// Created in Initialize; until then no print events reach this form.
        /// </summary>
        BIPRNDRVLib.BiPrnDrv pdfPrinter;

        internal PictureBox pbPixcertIcon;
        internal Label Label1;
        internal Button cmdOK;
        private NotifyIcon sysTray;
        private Timer splashTimer;
        private PictureBox picClipboard;
        private IContainer components;

        /// <summary>
        /// Index of the Paste item, recorded while the menu is built so TrayPopup can enable or
        /// disable that entry.
        /// </summary>
        private int pasteMenuIndex = 0;

        public frmMain()
        {
            InitializeComponent();
            // The form is not meant to be seen; the tray icon is the user's way in.
            Hide();
            InitializeSysTray();
        }

        /// <summary>
        /// Starts the printer capture: each document printed to PixCert reaches NewCapture through
        /// the handlers in the "pdf printer" region.
        /// </summary>
        public void Initialize()
        {
            // Handlers are attached before StartCapture so the first document's StartDoc and page
            // events are not missed.
            this.pdfPrinter = new BIPRNDRVLib.BiPrnDrv { OutputDirectory = Globalvar.OutputDirectory };
            this.pdfPrinter.StartDoc += this.pdfPrinter_StartDoc;
            this.pdfPrinter.StartPage += this.pdfPrinter_StartPage;
            this.pdfPrinter.EndDoc += this.pdfPrinter_EndDoc;
            this.pdfPrinter.StartCapture("PixCert");
        }

        #region "prints"

        /// <summary>
        /// filePath is the file already on disk; captureSource is a label such as a file path,
        /// document name or fixed text like "Clipboard".
        /// </summary>
        public void NewCapture(string filePath, string captureSource, CaptureTypes captureType)
        {
            bool isNewDialog = false;
            // A fresh dialog is built when none exists or the current one is not appending;
            // otherwise the capture is added to the open dialog.
            if (Globalvar.CurrentCaptureDialog == null || !Globalvar.CurrentCaptureDialog.IsAppendModeOn)
            {
              isNewDialog = true;
                //refresh userdata in case changes
                Globalvar.UpdateUserData();

                Globalvar.CurrentCaptureDialog = new frmCaptureDialog();

                if (Globalvar.CurrentUser.UserPreferences.IsCaptureDialogMaximized)
                {
                    Globalvar.CurrentCaptureDialog.WindowState = FormWindowState.Maximized;
                }
                else
                {
                    Globalvar.CurrentCaptureDialog.Height = Globalvar.CurrentUser.UserPreferences.CaptureDialogHeight;
                    Globalvar.CurrentCaptureDialog.Width = Globalvar.CurrentUser.UserPreferences.CaptureDialogWidth;
                    // Height and Width are set first because GetDialogTop and GetDialogLeft add
                    // the saved size to the saved position.
                    Globalvar.CurrentCaptureDialog.Top = this.GetDialogTop();
                    Globalvar.CurrentCaptureDialog.Left = this.GetDialogLeft();
                }
                Globalvar.CurrentCaptureDialog.Show();
            }
            Globalvar.CurrentCaptureDialog.Activate();
            Globalvar.CurrentCaptureDialog.BringToFront();

            // InitializeDialog runs only once per dialog, after Show and Activate, so appended
            // captures do not reset it.
            if(isNewDialog)
            {
                Globalvar.CurrentCaptureDialog.InitializeDialog();
            }

            Globalvar.CurrentCaptureDialog.AddDocument(filePath, captureSource, captureType);

            Globalvar.LaunchTrackingNumberDownload();
        }

        /// <summary>
        /// Falls back to 0 when the saved top plus height runs past the working-area height. For
        /// example, top 700 plus height 400 on a 1040-high area gives 1100 &gt; 1040, so the result
        /// is 0; top 500 gives 900 and keeps 500.
        /// </summary>
        private int GetDialogTop()
        {
            int screenHeight = Screen.FromControl(Globalvar.CurrentCaptureDialog).WorkingArea.Height;
            if (Globalvar.CurrentUser.UserPreferences.CaptureDialogTop + Globalvar.CurrentUser.UserPreferences.CaptureDialogHeight > screenHeight)
            {
                return 0;
            }
            else return Globalvar.CurrentUser.UserPreferences.CaptureDialogTop;
        }

        /// <summary>
        /// Same rule horizontally: a saved left plus width beyond the working-area width places the
        /// dialog at 0.
        /// </summary>
        private int GetDialogLeft()
        {
            int screenWidth = Screen.FromControl(Globalvar.CurrentCaptureDialog).WorkingArea.Width;
            if (Globalvar.CurrentUser.UserPreferences.CaptureDialogLeft + Globalvar.CurrentUser.UserPreferences.CaptureDialogWidth > screenWidth)
            {
                return 0;
            }
            else return Globalvar.CurrentUser.UserPreferences.CaptureDialogLeft;
        }

        #endregion

        #region "sys tray menu"

        /// <summary>
        /// If reading the user's name throws, the error is logged and the tray icon is left without
        /// this menu.
        /// </summary>
        private void InitializeSysTray()
        {
            try
            {
                this.sysTray.Text = "PixCert - " + Globalvar.CurrentUser.UserSettings.FirstName + " " + Globalvar.CurrentUser.UserSettings.LastName + " is logged in.";
                this.sysTray.Visible = true;

                ContextMenu trayMenu = new ContextMenu();

                trayMenu.Popup += TrayPopup;
                trayMenu.MenuItems.Add(new MenuItem("About PixCert...", new EventHandler(AboutSelect)));
                trayMenu.MenuItems.Add(new MenuItem("Help...", new EventHandler(HelpSelect)));
                trayMenu.MenuItems.Add(new MenuItem("Tell Us!...", new EventHandler(TellUsSelect)));
                trayMenu.MenuItems.Add(new MenuItem("-"));

                trayMenu.MenuItems.Add(new MenuItem("Settings...", new EventHandler(SettingsSelect)));

                trayMenu.MenuItems.Add(new MenuItem("-"));
                trayMenu.MenuItems.Add(new MenuItem("Print Screen...", new EventHandler(PrintScreenSelect)));
                trayMenu.MenuItems.Add(new MenuItem("Select Screen Region...", new EventHandler(PrintScreenRegionSelect)));
                // MenuItems.Add returns the new item's position, which is kept for TrayPopup.
                this.pasteMenuIndex = trayMenu.MenuItems.Add(new MenuItem("Paste...", new EventHandler(PasteSelect)));
                trayMenu.MenuItems.Add(new MenuItem("Browse...", new EventHandler(BrowseSelect)));
                trayMenu.MenuItems.Add(new MenuItem("-"));
                trayMenu.MenuItems.Add(new MenuItem("Exit PixCert", new EventHandler(ExitSelect)));

                this.sysTray.ContextMenu = trayMenu;
            }
            catch (Exception exc)
            {
                Log.LogException(LandaRen.Core.ApplicationEnum.PixCert, "frmMain.InitializeSysTray", "", exc, System.Diagnostics.TraceEventType.Error);
            }
        }
        /// <summary>
        /// Runs each time the menu opens. Paste is enabled only when the clipboard holds a bitmap,
        /// plain text or HTML, the same formats PasteSelect handles.
        /// </summary>
        private void TrayPopup(object sender, EventArgs e)
        {
            this.sysTray.ContextMenu.MenuItems[this.pasteMenuIndex].Enabled =
                Clipboard.GetDataObject().GetDataPresent(DataFormats.Bitmap) ||
                Clipboard.ContainsText(TextDataFormat.Text) ||
                Clipboard.ContainsText(TextDataFormat.Html);
        }

        private void ExitSelect(object sender, EventArgs e)
        {
            string msg = "Stopping the PixCert application will cause print captures to stop until PixCert is restarted. Do you still wish to exit?";
            // Only Yes continues; No, Cancel or closing the box leaves the application running.
            if (MessageBox.Show(msg, "Confirm Exit", MessageBoxButtons.YesNoCancel) != DialogResult.Yes) 
            { return; }

            // Orphan cleanup happens on this menu exit only, not inside CloseApplication.
            Globalvar.DeleteCaptureOrphans();
            this.CloseApplication();
        }

        /// <summary>
        /// Hides the tray icon, signals the shared cancellation token for background work, then
        /// closes the form and ends the message loop.
        /// </summary>
        public void CloseApplication()
        {
            this.sysTray.Visible = false;
            Globalvar.CancellationTrigger.Cancel();
            Close();
            Application.Exit();
        }

        private void SettingsSelect(object sender, EventArgs e)
        {
            Utilities.ShowSettings();
        }

        private void TellUsSelect(object sender, EventArgs e)
        {
            Utilities.ShowTellUs();
        }

        private void BrowseSelect(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "PDF Files|*.pdf|Image Files|*.tif;*.jpg;*.png";
                openFileDialog.FilterIndex = 1;
                openFileDialog.InitialDirectory = Globalvar.CurrentUser.UserPreferences.BrowseDirectory;
                openFileDialog.Multiselect = true;

                // The folder is saved to preferences before any capture runs, so it is kept even
                // if a capture fails. Each selected file goes through NewCapture separately, with
                // its path as the source label.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // remember the directory in case we go back to this
                    Globalvar.CurrentUser.UserPreferences.BrowseDirectory =
                        Path.GetDirectoryName(openFileDialog.FileNames[0]);
                    UserPreferencesData.WriteToFile(Globalvar.CurrentUser.UserPreferences);

                    foreach (string s in openFileDialog.FileNames)
                    {
                        NewCapture(s, s, CaptureTypes.Import);
                    }
                }
            }
        }
        private void PrintScreenSelect(object sender, EventArgs e)
        {
            try
            {
                // The bitmap takes the primary screen's size, and CopyFromScreen starts at (0,0),
                // so only that screen's area is captured.
                System.Drawing.Graphics graphics = this.CreateGraphics();
                // A GUID file name keeps each capture distinct inside the shared output directory.
                string printScreenFile = Path.Combine(Globalvar.OutputDirectory, string.Format("{0}.tif", Guid.NewGuid()));
                Bitmap screenshotBitmap = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, graphics);
                Graphics memoryGraph = Graphics.FromImage(screenshotBitmap);
                memoryGraph.CopyFromScreen(0, 0, 0, 0, screenshotBitmap.Size);
                screenshotBitmap.Save(printScreenFile, ImageFormat.Tiff);

                // The capture is passed on only if the file is really on disk; otherwise the user
                // gets the error message.
                if (File.Exists(printScreenFile))
                {
                    this.NewCapture(printScreenFile, "Print Screen", CaptureTypes.PrintScreen); 
                }
                else
                {
                      MessageBox.Show("An error was encountered during the print screen operation. Contact customer support if this problem persists.", "PixCert");
                    
                }
            }
            catch (Exception exc)
            {
                Log.LogException(LandaRen.Core.ApplicationEnum.PixCert, "frmMain.PrintScreenSelect", "", exc, System.Diagnostics.TraceEventType.Error);
                MessageBox.Show("An error was encountered during the print screen operation. Contact customer support if this problem persists.", "PixCert");
            }
            
        }

        private void PrintScreenRegionSelect(object sender, EventArgs e)
        {
            try
            {
                string printScreenFile = Path.Combine(Globalvar.OutputDirectory, string.Format("{0}.tif", Guid.NewGuid()));
                frmCaptureRegion dialog = new frmCaptureRegion();
                dialog.ShowDialog();
                // Closing the region dialog without a usable selection leaves a null or empty
                // image, and the method returns without a message.
                if (dialog.CapturedImage == null || dialog.CapturedImage.Size.IsEmpty)
                {
                    return;
                }
                Bitmap capturedBitmap = (Bitmap)dialog.CapturedImage;
                capturedBitmap.Save(printScreenFile, ImageFormat.Tiff);

                if (File.Exists(printScreenFile))
                {
                    this.NewCapture(printScreenFile, "Select Screen Region", CaptureTypes.Screenshot);
                }
                else
                {
                    MessageBox.Show("An error was encountered during the select screen region operation. Contact customer support if this problem persists.", "PixCert");
                    return;
                }
            }
            catch (Exception exc)
            {
                Log.LogException(LandaRen.Core.ApplicationEnum.PixCert, "frmMain.PrintScreenRegionSelect", "", exc, System.Diagnostics.TraceEventType.Error);
                MessageBox.Show("An error was encountered during the select screen region operation. Contact customer support if this problem persists.", "PixCert");
            }

        }

        /// <summary>
        /// Tries the clipboard in a fixed order: bitmap, then HTML, then plain text. Content
        /// offered in several formats is saved once, in the first match. If nothing matches,
        /// clipboardFile stays empty and no capture is made.
        /// </summary>
        private void PasteSelect(object sender, EventArgs e)
        {
            string clipboardFile = string.Empty;
            try
            {
                IDataObject data = Clipboard.GetDataObject();
                if (data != null && data.GetDataPresent(DataFormats.Bitmap))
                {
                    using (var img = (Bitmap)Clipboard.GetDataObject()?.GetData(DataFormats.Bitmap))
                    {
                        // A null format means the image type is not supported, so nothing is
                        // written. TIFF images get a .tif name and every other accepted format a
                        // .bmp name, while Save writes the data in the format fmt names.
                        var fmt = PixCert.Utilities.GetImageFormat(img);
                        if (fmt == null)
                        {
                            MessageBox.Show("The copied image is of a format not supported by PixCert.");
                            return;
                        }

                        clipboardFile = Equals(fmt, ImageFormat.Tiff)
                            ? Path.Combine(Globalvar.OutputDirectory, string.Format("{0}.tif", Guid.NewGuid()))
                            : Path.Combine(Globalvar.OutputDirectory, string.Format("{0}.bmp", Guid.NewGuid()));

                        img?.Save(clipboardFile, fmt);
                    }
                }
                else if (Clipboard.ContainsText(TextDataFormat.Html))
                {
                    clipboardFile = Path.Combine(Globalvar.OutputDirectory, string.Format("{0}.html", Guid.NewGuid()));
                    // The HTML clipboard text is written as-is to a .html file.
                    File.WriteAllText(clipboardFile, Clipboard.GetText(TextDataFormat.Html));
                }
                else if (Clipboard.ContainsText(TextDataFormat.Text))
                {
                    clipboardFile = Path.Combine(Globalvar.OutputDirectory, string.Format("{0}.txt", Guid.NewGuid()));
                    File.WriteAllText(clipboardFile, Clipboard.GetText(TextDataFormat.Text));
                }

                if (!string.IsNullOrWhiteSpace(clipboardFile) && File.Exists(clipboardFile))
                {
                    this.NewCapture(clipboardFile, "Clipboard", CaptureTypes.Clipboard);
                }
            }
            catch (Exception exc)
            {
                Log.LogException(LandaRen.Core.ApplicationEnum.PixCert, "frmMain.PasteSelect", "", exc, System.Diagnostics.TraceEventType.Error);
                MessageBox.Show("An unexpected error was encountered while processing the clipboard data. Contact customer support if this problem persists.", "PixCert");
            }

        }

        private void AboutSelect(object sender, EventArgs e)
        {
            frmAbout frm = new frmAbout();
            frm.Show();
            frm.Activate();
        }
        private void HelpSelect(object sender, EventArgs e)
        {
            Utilities.ShowHelp();
        }

        #endregion


        #region "pdf printer"

        /// <summary>
        /// Opens a forced alert at page 1; StartPage rewrites its text for each page and EndDoc
        /// closes it.
        /// </summary>
        private void pdfPrinter_StartDoc(string groupFileName)
        {
            Utilities.ShowAlert("Capturing page 1...", AlertTypes.Forced, 0);
        }

        private void pdfPrinter_StartPage(int pageNumber)
        {
            Utilities.UpdateAlert(string.Format("Capturing page {0}...", pageNumber));
        }

        /// <summary>
        /// The alert closes before the group file is read, so it disappears whatever the outcome. A
        /// group file that reads but whose status is not SUCCESS (compared after ToUpper) is
        /// dropped without a message. Only a failed read shows an error.
        /// </summary>
        private void pdfPrinter_EndDoc(string groupFileName)
        {
            Utilities.CloseAlert();

            BlackIceGroupFile bigroup = new BlackIceGroupFile();
            if (bigroup.Read(groupFileName))
            {
                if (bigroup.PrintStatus.ToUpper() == "SUCCESS")
                {
                    this.NewCapture(bigroup.ImageFilePath, bigroup.DocumentName, CaptureTypes.Print);
                }

            }
            else
            {
                MessageBox.Show("An error was encountered during the capture operation. Contact customer support if this problem persists.", "PixCert");
            }
        }

        #endregion

        #region "event handlers"

        /// <summary>
        /// Load enables the splash timer, and its first tick disables it and hides the form again,
        /// so the form is shown only briefly.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            this.splashTimer.Enabled = true;
        }

        private void splashTimer_Tick(object sender, EventArgs e)
        {
            this.splashTimer.Enabled = false;
            this.Hide();
        }

        #endregion

        /// <summary>
        /// components owns sysTray and splashTimer, since both are created with that container, so
        /// disposing it releases the tray icon and the timer.
        /// </summary>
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
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMain));
            this.pbPixcertIcon = new PictureBox();
            this.Label1 = new Label();
            this.cmdOK = new Button();
            this.sysTray = new NotifyIcon(this.components);
            this.splashTimer = new Timer(this.components);
            this.picClipboard = new PictureBox();
            ((ISupportInitialize)this.pbPixcertIcon).BeginInit();
            ((ISupportInitialize)this.picClipboard).BeginInit();
            this.SuspendLayout();
            this.pbPixcertIcon.Image = (Image)resources.GetObject("pbPixcertIcon.Image");
            this.pbPixcertIcon.Location = new Point(27, 134);
            this.pbPixcertIcon.Margin = new Padding(4);
            this.pbPixcertIcon.Name = "pbPixcertIcon";
            this.pbPixcertIcon.Size = new Size(32, 32);
            this.pbPixcertIcon.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbPixcertIcon.TabIndex = 9;
            this.pbPixcertIcon.TabStop = false;
            this.Label1.Location = new Point(84, 148);
            this.Label1.Margin = new Padding(4, 0, 4, 0);
            this.Label1.Name = "Label1";
            this.Label1.Size = new Size(271, 34);
            this.Label1.TabIndex = 10;
            this.Label1.Text = "Thank you for using Trace PixCert.";
            this.cmdOK.BackColor = Color.FromArgb(94, 147, 201);
            this.cmdOK.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.cmdOK.ForeColor = Color.White;
            this.cmdOK.Location = new Point(497, 190);
            this.cmdOK.Margin = new Padding(4);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(100, 28);
            this.cmdOK.TabIndex = 11;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = false;
            this.cmdOK.Visible = false;
            this.sysTray.Icon = (Icon)resources.GetObject("sysTray.Icon");
            this.sysTray.Text = "notifyIcon1";
            this.sysTray.Visible = true;
            this.splashTimer.Tick += new EventHandler(this.splashTimer_Tick);
            this.picClipboard.BackgroundImageLayout = ImageLayout.None;
            this.picClipboard.Location = new Point(155, 203);
            this.picClipboard.Margin = new Padding(4);
            this.picClipboard.Name = "picClipboard";
            this.picClipboard.Size = new Size(133, 62);
            this.picClipboard.TabIndex = 12;
            this.picClipboard.TabStop = false;
            this.AutoScaleDimensions = new SizeF(8f, 16f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(251, 244, 225);
            this.BackgroundImage = (Image)Properties.Resources._500x50;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(649, 279);
            this.ControlBox = false;
            this.Controls.Add(this.picClipboard);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.pbPixcertIcon);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4);
            this.Name = "frmMain";
            this.Opacity = 0.1;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TransparencyKey = Color.Red;
            this.Load += new EventHandler(this.frmMain_Load);
            ((ISupportInitialize)this.pbPixcertIcon).EndInit();
            ((ISupportInitialize)this.picClipboard).EndInit();
            this.ResumeLayout(false);
        }
    }
}
