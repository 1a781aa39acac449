/*
 * Holds the client's process-wide state (forms, current user, settings, cancellation source,
 * background managers), the per-user folder paths, and the startup and teardown helpers that use
 * them. InitializeSettings must run first, because it creates the cancellation source and loads
 * the settings that the upload, tracking-number and redirect code read later. CurrentUser must be
 * set before LoadCommunalUserList, LaunchTrackingNumberManager, DownloadTrackingNumbers or
 * ResetForRedirect are called. ResetForRedirect checks a new server URL, signals cancellation to
 * background work, clears cached files, saves the new base URI and restarts the process.
 */
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using Trace.Common.Clients;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
	public static class Globalvar
	{
		#region [ Public Properties ]

		/// <summary>
		/// Paths are rebuilt on every access. Working and document folders sit under local app
		/// data, tracking numbers and users under roaming app data, and legacy users and output
		/// under common app data, which all Windows users on the machine share.
		/// </summary>
		public static string WorkingDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"pixcert\working");
		public static string DocumentDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"pixcert\documents");
		public static string TrackingNumberDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"pixcert\trackno");
		public static string UsersDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"pixcert");
		public static string LegacyUsersDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"pixcert\users");
		public static string OutputDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"pixcert\output");
		public static string DefaultBrowseDirectory => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		public static frmMain MainForm { get; set; }
		public static frmAlert AlertForm { get; set; }
		public static PixcertUser CurrentUser { get; set; }
		public static AppSettings ApplicationSettings { get; set; }
		public static frmCaptureDialog CurrentCaptureDialog { get; set; }
		/// <summary>
		/// One source is shared by the upload task and cancelled by ResetForRedirect; it stays null
		/// until InitializeSettings runs.
		/// </summary>
		public static CancellationTokenSource CancellationTrigger { get; set; }
		public static TrackingNumberManager TrackingNumberManager { get; set; }
		public static TransactionUploadManager UploadManager { get; set; }
		public static UserDataUpdater UserUpdater { get; set; }
		public static List<CommunalUser> CommunalUserList { get; set; }

		#endregion

		#region [ Public Methods ]

		public static void ResetForRedirect(string newUrl)
		{
			// Test url
			ApiBridge apiBridge = Utilities.GetApiConnection(newUrl);
			// If the test fails, the user sees a warning and nothing is cancelled, deleted or
			// saved.
			if (!apiBridge.TestUrl(Globalvar.CurrentUser.UserSettings.UserID))
			{
				string Msg = "It appears the URL entered is invalid. Enter a valid URL and try again.";
				Msg += System.Environment.NewLine;
				Msg += System.Environment.NewLine;
				Msg += "If you believe the URL is valid, check server setup, and then try again.";
				MessageBox.Show(Msg, "PixCert", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// Cancel async operations
			Globalvar.CancellationTrigger.Cancel();

			// Cleanup files
			Globalvar.DeleteCaptureOrphans();
			// Cancel only signals the token and does not wait, so these deletes can run while the
			// upload task is still finishing.
			Globalvar.DeleteUploadOrphans();
			Globalvar.DeleteTrackingNumberFiles();
			// With the profile file gone, the restarted process cannot read the old user's profile
			// from disk.
			Globalvar.DeleteUserFile();

			// Update settings and restart application
			Globalvar.ApplicationSettings.ProductionBaseUri = newUrl;
			// Settings are saved before Restart so that the new process picks up the new base URI
			// through LoadFromFile.
			AppSettings.WriteToFile(Globalvar.ApplicationSettings);
			Application.Restart();
		}

		public static bool InitializeSettings()
		{
			try
			{
				// The token source is created before loading, so it exists even when this method
				// returns false.
				Globalvar.CancellationTrigger = new CancellationTokenSource();
				Globalvar.ApplicationSettings = AppSettings.LoadFromFile();
				return Globalvar.ApplicationSettings != null;
			}
			catch (System.Exception ex)
			{
				Log.LogException(ApplicationEnum.PixCert, "Globalvar.InitializeSettings", "", ex, TraceEventType.Error);
				return false;
			}
		}

		/// <summary>
		/// Each directory is created separately, so one failure is logged and the others are still
		/// attempted. The legacy users folder is not created here.
		/// </summary>
		public static void InitializeUserDirectories()
		{
			// Create all directories if they don't already exist
			Globalvar.SafeCreateDirectory(Globalvar.UsersDirectory);
			Globalvar.SafeCreateDirectory(Globalvar.WorkingDirectory);
			Globalvar.SafeCreateDirectory(Globalvar.DocumentDirectory);
			Globalvar.SafeCreateDirectory(Globalvar.TrackingNumberDirectory);
			Globalvar.SafeCreateDirectory(Globalvar.OutputDirectory);
		}

		public static void LoadCommunalUserList()
        {
			try
			{
				// When communal mode is off, the list is set to an empty list rather than null. If
				// this throws, the list keeps its previous value, which may be null.
				CommunalUserList = CurrentUser.UserPreferences.IsCommunalModeEnabled ? CommunalUser.LoadUserListFromFile() : new List<CommunalUser>();
			}
			catch (System.Exception ex)
			{
				Log.LogException(ApplicationEnum.PixCert, "Globalvar.LoadCommunalUserList", "", ex, TraceEventType.Error);
			}
        }

		public static void LaunchTrackingNumberManager()
		{
			Globalvar.TrackingNumberManager = new TrackingNumberManager(Globalvar.CurrentUser.UserSettings.ServerID);
		}

		public static void LaunchTrackingNumberDownload()
		{
			// This needs to be asynchronous
			DownloadTrackingNumbersDelegate del = new DownloadTrackingNumbersDelegate(Globalvar.DownloadTrackingNumbers);
			// BeginInvoke runs the download on a thread-pool thread with no callback, so the
			// caller returns at once.
			del.BeginInvoke(null, null);
		}

		public static void DownloadTrackingNumbers()
		{
			// The list is refilled only below the threshold. For example, with a minimum of 50, a
			// count of 50 returns here. A count of 49 requests a full block of 50, not the
			// shortfall of 1, so the count can reach 99.
			if (Globalvar.TrackingNumberManager.Count >= Globalvar.ApplicationSettings.MinimumTrackingNumberCount)
				return;
			try
			{
				ApiBridge apiBridge = Utilities.GetApiConnection("");
				List<int> trackingNumberList = apiBridge.GetTrackingNumbers(Globalvar.CurrentUser.UserSettings.UserID, Globalvar.ApplicationSettings.MinimumTrackingNumberCount);
				// An empty reply adds nothing.
				if (trackingNumberList.Count > 0)
					Globalvar.TrackingNumberManager.AddBlock(trackingNumberList);
			}
			catch (System.Exception ex)
			{
				Log.LogException(ApplicationEnum.PixCert, "GlobalVar.DownloadTrackingNumbers", "", ex, TraceEventType.Error);
			}
		}

		public static void LaunchUploadManager()
		{
			Globalvar.UploadManager = new TransactionUploadManager();
			// Passing the token to the Task constructor stops the task from running if
			// cancellation comes before Start. StartProcess gets the same token so it can stop on
			// its own. LongRunning hints that the task should get a dedicated thread.
			Task UploadTask = new Task(() => Globalvar.UploadManager.StartProcess(CancellationTrigger.Token), CancellationTrigger.Token, TaskCreationOptions.LongRunning);
			UploadTask.Start();
		}

		/// <summary>
		/// A new updater is built on each call; the UserUpdater property is not used.
		/// </summary>
		public static bool UpdateUserData()
		{
			UserDataUpdater updater = new UserDataUpdater();
			return updater.UpdateUserData();
		}

		#endregion [ Public Methods ]

		#region [ Private Methods ]

		private static void SafeCreateDirectory(string directoryPath)
		{
			try
			{
				if (!Directory.Exists(directoryPath))
					Directory.CreateDirectory(directoryPath);
			}
			catch (System.Exception ex)
			{
				// Errors are logged under the name InitializeDirectory, not SafeCreateDirectory.
				Log.LogException(ApplicationEnum.PixCert, "Globalvar.InitializeDirectory", "Directory: " + directoryPath, ex, TraceEventType.Error);
			}
		}

		private static void DeleteLegacyUserFiles()
		{
			//Clean up legacy user files
			string fileName = SystemInformation.UserName + ".json";
			string filePath = Path.Combine(Globalvar.LegacyUsersDirectory, fileName);
			try { File.Delete(filePath); } catch { }
		}

		private static void DeleteUserFile()
		{
			try { File.Delete(PixcertUser.UserProfileFilePath); }
			catch { }
		}

		private static void DeleteTrackingNumberFiles()
		{
			// GetFiles sits outside any try, so a missing directory throws to the caller; only
			// failures on single files are ignored. Only top-level files are deleted, and
			// subfolders are left in place.
			string[] fileNames = Directory.GetFiles(Globalvar.TrackingNumberDirectory, "*.*");
			foreach (string fileName in fileNames)
			{
				try { File.Delete(fileName); }
				catch { }
			}
		}

		private static void DeleteUploadOrphans()
		{
			string[] fileNames = Directory.GetFiles(Globalvar.DocumentDirectory, "*.*");
			foreach (string fileName in fileNames)
			{
				try { File.Delete(fileName); }
				catch { }
			}
		}

		/// <summary>
		/// Clears both the output folder and the working folder, top-level files only.
		/// </summary>
		public static void DeleteCaptureOrphans()
		{
			//Delete Stale Output Directory Files
			string[] fileNames = Directory.GetFiles(Globalvar.OutputDirectory, "*.*");
			foreach (string fileName in fileNames)
			{
				try { File.Delete(fileName); }
				catch { }
			}

			//Delete Stale Working Directory Files
			fileNames = Directory.GetFiles(Globalvar.WorkingDirectory, "*.*");
			foreach (string fileName in fileNames)
			{
				try { File.Delete(fileName); }
				catch { }
			}
		}

        #endregion [ Private Methods ]

        #region "Delegates"

        /// <summary>
        /// Has the same signature as DownloadTrackingNumbers so that it can run it through
        /// BeginInvoke.
        /// </summary>
        public delegate void DownloadTrackingNumbersDelegate();

        #endregion

    }
}
