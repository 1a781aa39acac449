/*
 * Application entry point. It prepares directories and settings, logs in, loads preferences and
 * communal users, starts the tracking-number and upload background work, removes orphaned
 * captures, and shows the main form under a single-instance host. If settings initialization or
 * login fails, it exits before any of this work starts. A later launch forwards its command line
 * to the running instance through NewInstanceHandler.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows.Forms;



namespace LandaRen.Client.PixCert
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Globalvar.InitializeUserDirectories();

            //Initialize and validate settings
            var messageSent = Globalvar.InitializeSettings();
            // A false result from settings initialization ends startup.
            if (!messageSent) { 
                Application.Exit();
                return;
            }

            // Login
            Globalvar.CurrentUser = new PixcertUser();
            var success = Globalvar.CurrentUser.Login();
            if (!success)
            {
                Application.Exit();
                return;
            }

            // This runs after Login, so it replaces any preferences that the activation path
            // already assigned with a fresh load from disk.
            Globalvar.CurrentUser.UserPreferences = UserPreferencesData.LoadFromFile();

            //Load communal users
            Globalvar.LoadCommunalUserList();

            //Initialize Tracking Numbers
            Globalvar.LaunchTrackingNumberManager();

            //Upload management
            Globalvar.LaunchUploadManager();

            //Delete Orphaned Captures
            Globalvar.DeleteCaptureOrphans();

            // get the tracking numbers.
            Globalvar.LaunchTrackingNumberDownload();

            //Start main form
            Globalvar.MainForm = new frmMain();
            Globalvar.MainForm.Initialize();
            // Blocks until the main form closes.
            SingleInstanceApplication.Run(Globalvar.MainForm, NewInstanceHandler);

        }

        public static void NewInstanceHandler(object sender, StartupNextInstanceEventArgs e)
        {
            // Only when more than one command-line element arrives is the element at index 1
            // opened as a PDF capture, using the same value for both path arguments.
            if (e.CommandLine.Count > 1)
            {
                Globalvar.MainForm.NewCapture(e.CommandLine[1], e.CommandLine[1],Trace.Common.Clients.CaptureTypes.Pdf);
            }
            e.BringToForeground = true;
        }

        /// <summary>
        /// Setting IsSingleInstance routes later launches to StartupNextInstance instead of opening
        /// a second main form.
        /// </summary>
        public class SingleInstanceApplication : WindowsFormsApplicationBase
        {

            private SingleInstanceApplication()
            {
                this.IsSingleInstance = true;
            }

            public static void Run(Form f, StartupNextInstanceEventHandler startupHandler)
            {
                // Any exception from the run is caught and discarded, so Main returns normally.
                try
                {
                    var app = new SingleInstanceApplication();
                    app.MainForm = f;
                    app.StartupNextInstance += startupHandler;
                    app.Run(Environment.GetCommandLineArgs());
                }
                catch (Exception)
                {
                }
            }
        }



    }
}
