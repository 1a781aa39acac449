/*
 * Runs the audio profile and setting stored procedures through Dapper. Each method opens its own
 * SqlConnection, runs one procedure and disposes the connection. Every exception is caught and
 * logged under CoreLibrary, so callers never see an exception. A failed read returns an empty
 * list, a failed save returns 0, and a failed delete just returns. AudioInterfaceProfile and
 * AudioInterfaceSetting call in here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Audio.DataAccess
{
    public static class AudioDataAccess
    {
        #region AudioInterfaceProfile "GET" Methods

        /// <summary>
        /// Dapper maps result columns to AudioInterfaceProfile properties by name, so the
        /// procedure's column names must match those properties.
        /// </summary>
        public static List<AudioInterfaceProfile> GetAllAudioProfiles(string connectionString)
        {
            try
            {
                using var conn = new SqlConnection(connectionString);
                return conn.Query<AudioInterfaceProfile>("AudioInterfaceProfiles_GetAllAudioProfiles", commandType: CommandType.StoredProcedure).ToList();
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "AudioDataAccess.GetAllAudioProfiles", "SQL Error", ex, TraceEventType.Error);
                // Callers cannot tell a failed query from a table with no profiles.
                return new List<AudioInterfaceProfile>();
            }
        }

        /// <summary>
        /// Uses the same mapping and error handling as GetAllAudioProfiles. Which profiles count as
        /// active is decided inside the stored procedure.
        /// </summary>
        public static List<AudioInterfaceProfile> GetActiveAudioProfiles(string connectionString)
        {
            try
            {
                using var conn = new SqlConnection(connectionString);
                return conn.Query<AudioInterfaceProfile>("AudioInterfaceProfiles_GetActiveAudioProfiles", commandType: CommandType.StoredProcedure).ToList();
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "AudioDataAccess.GetActiveAudioProfiles", "SQL Error", ex, TraceEventType.Error);
                return new List<AudioInterfaceProfile>();
            }
        }

        #endregion

        #region AudioInterfaceProfile "SAVE" Methods

        /// <summary>
        /// Returns the first column of the first row the procedure produces, which callers treat as
        /// the saved profile's id.
        /// </summary>
        public static int SaveAudioProfile(AudioInterfaceProfile audioProfile, string connectionString)
        {
            try
            {
                using var conn = new SqlConnection(connectionString);
                // The InterfaceID enum is sent as its integer value, under the parameter name
                // InterfaceTypeID.
                return conn.ExecuteScalar<int>("AudioInterfaceProfiles_SaveProfile", new { ProfileID = audioProfile.ProfileID, ProfileName = audioProfile.ProfileName, IsActive = audioProfile.IsActive, InterfaceTypeID = (int)audioProfile.InterfaceID }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "AudioDataAccess.SaveAudioProfile", "SQL Error", ex, TraceEventType.Error);
                // 0 is also what a failed save returns, so a procedure that legitimately returns 0
                // looks like a failure.
                return 0;
            }
        }

        #endregion

        #region AudioInterfaceProfile "DELETE" Methods

        public static void DeleteAudioProfile(int profileId, string connectionString)
        {
            try
            {
                using var conn = new SqlConnection(connectionString);
                // Execute discards any affected row count, so deleting a missing profile id
                // behaves the same as a successful delete.
                conn.Execute("AudioInterfaceProfiles_DeleteProfile", new { ProfileId = profileId, }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "AudioDataAccess.DeleteAudioProfile", "SQL Error", ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Called by AudioInterfaceProfile.DeleteProfile after the profile itself is deleted.
        /// </summary>
        public static void DeleteAudioProfileSettings(int profileId, string connectionString)
        {
            try
            {
                using var conn = new SqlConnection(connectionString);
                conn.Execute("AudioInterfaceSettings_DeleteProfileSettings", new { ProfileId = profileId, }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "AudioDataAccess.DeleteAudioProfileSettings", "SQL Error", ex, TraceEventType.Error);
            }
        }

        #endregion

        #region AudioInterfaceSetting "GET" Methods

        public static List<AudioInterfaceSetting> GetAllSettingsForAudioProfile(int profileId, string connectionString)
        {
            try
            {
                using var conn = new SqlConnection(connectionString);
                // Dapper maps result columns onto AudioInterfaceSetting by name. An unknown
                // profile id gives an empty list, just as an error does.
                return conn.Query<AudioInterfaceSetting>("AudioInterfaceSettings_GetAllSettingsForAudioProfile", new { ProfileId = profileId }, commandType: CommandType.StoredProcedure).ToList();
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "AudioDataAccess.GetAllSettingsForAudioProfile", "SQL Error", ex, TraceEventType.Error);
                return new List<AudioInterfaceSetting>();
            }
        }

        #endregion

        #region AudioInterfaceSetting "SAVE" Methods

        public static int SaveAudioInterfaceSetting(AudioInterfaceSetting interfaceSetting, string connectionString)
        {
            try
            {
                using var conn = new SqlConnection(connectionString);
                // Passes all four fields, and returns the procedure's scalar result as the
                // setting's id.
                return conn.ExecuteScalar<int>("AudioInterfaceSettings_SaveSetting", new { SettingID = interfaceSetting.SettingID, ProfileID = interfaceSetting.ProfileID, SettingName = interfaceSetting.SettingName, SettingValue = interfaceSetting.SettingValue }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "AudioDataAccess.SaveAudioInterfaceSetting", "SQL Error", ex, TraceEventType.Error);
                // The value 0 also means failure here, matching SaveAudioProfile.
                return 0;
            }
        }

        #endregion
    }
}
