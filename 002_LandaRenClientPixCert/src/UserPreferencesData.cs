/*
 * Holds the user's interface preferences and stores them as indented JSON in the users directory.
 * They cover the browse directory, communal mode, the append-auto-on option, and the capture
 * dialog's size, position and maximized state. LoadFromFile and WriteToFile are static and share
 * one mutex, created on first use, to serialize file access within the process. LoadFromFile fills
 * unset values through SetDefaults before returning.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class UserPreferencesData
    {
        /// <summary>
        /// Json.NET uses this constructor and then sets only the properties present in the file. A
        /// file that lacks IsAppendAutoOnEnabled therefore loads it as true.
        /// </summary>
        public UserPreferencesData()
        {
            IsAppendAutoOnEnabled = true;
        }

        #region Public Properties
        public static string UserPreferencesFilePath
        {
            get
            {
                return Path.Combine(Globalvar.UsersDirectory, "userpreferences.json");
            }
        }

        public string BrowseDirectory
        {
            get;
            set;
        }

        public bool IsCommunalModeEnabled
        {
            get;
            set;
        }


        public bool IsAppendAutoOnEnabled
        {
            get;
            set;
        }


        public int CaptureDialogHeight
        {
            get;
            set;
        }

        public int CaptureDialogWidth
        {
            get;
            set;
        }

        public int CaptureDialogLeft
        {
            get;
            set;
        }

        public int CaptureDialogTop
        {
            get;
            set;
        }

        public bool IsCaptureDialogMaximized
        {
            get;
            set;
        }
        #endregion

        #region Static Methods
        public static UserPreferencesData LoadFromFile()
        {
            UserPreferencesData userPreferences = null;

            // The mutex is created on first use by either static method, and both methods share
            // it.
            if (accessController == null) accessController = new Mutex();
            accessController.WaitOne();
            try
            {
                if (File.Exists(UserPreferencesFilePath))
                {
                    var json = File.ReadAllText(UserPreferencesFilePath);
                    userPreferences = JsonConvert.DeserializeObject<UserPreferencesData>(json);
                }
                // A missing file, or JSON that deserializes to null, yields a new instance. The
                // method returns null only when an exception was caught.
                if (userPreferences==null) userPreferences = new UserPreferencesData();
                userPreferences.SetDefaults();
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "UserPreferences.LoadFromFile", "UserPreferencesFilePath: " + UserPreferencesFilePath, e, System.Diagnostics.TraceEventType.Error);
                userPreferences = null;
            }
            finally
            {
                accessController.ReleaseMutex();
            }
            return userPreferences;
        }

        public static void WriteToFile(UserPreferencesData userPreferences)
        {
            if (accessController == null) accessController = new Mutex();
            accessController.WaitOne();
            try
            {
                File.WriteAllText(UserPreferencesFilePath,JsonConvert.SerializeObject(userPreferences,Newtonsoft.Json.Formatting.Indented));
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "UserPreferences.WriteToFile", "UserPreferencesFilePath: " + UserPreferencesFilePath, e, System.Diagnostics.TraceEventType.Error);
            }
            finally
            {
                accessController.ReleaseMutex();
            }
        }

        private static Mutex accessController;
        #endregion

        #region Private Methods
        /// <summary>
        /// Zero is treated as unset for height and width: a stored height of 0 loads as 620. Left
        /// and Top get no default, so 0 stays a valid position. A null or empty BrowseDirectory is
        /// replaced.
        /// </summary>
        private void SetDefaults()
        {
            if (string.IsNullOrEmpty(BrowseDirectory)) BrowseDirectory = Globalvar.DefaultBrowseDirectory;

            if (CaptureDialogHeight == 0) CaptureDialogHeight = 620;
            if (CaptureDialogWidth == 0) CaptureDialogWidth = 971;
        }
        #endregion
    }
}
