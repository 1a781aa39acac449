/*
 * Describes an audio interface profile and offers static calls that pass straight through to
 * AudioDataAccess with the caller's connection string. No state is shared between calls, because
 * each data access call opens its own connection. Database errors are logged there rather than
 * thrown, so reads yield an empty list and saves yield 0.
 */
using System.Collections.Generic;
using LandaRen.Core.Audio.DataAccess;

namespace LandaRen.Core.Audio
{
    public class AudioInterfaceProfile
    {
        public int ProfileID { get; set; }
        public string ProfileName { get; set; }
        public AudioInterfaceTypes InterfaceID { get; set; }
        public bool IsActive { get; set; }

        public static List<AudioInterfaceProfile> GetAllProfiles(string connectionString)
        {
            return AudioDataAccess.GetAllAudioProfiles(connectionString);
        }

        public static List<AudioInterfaceProfile> GetActiveProfiles(string connectionString)
        {
            return AudioDataAccess.GetActiveAudioProfiles(connectionString);
        }

        /// <summary>
        /// Returns the scalar result of the save procedure, or 0 when the save throws.
        /// </summary>
        public static int SaveProfile(AudioInterfaceProfile profileToSave, string connectionString)
        {
            return AudioDataAccess.SaveAudioProfile(profileToSave, connectionString);
        }

        public static void DeleteProfile(int profileId, string connectionString)
        {
            // The profile row goes first, then its settings. Each step catches and logs its own
            // errors, so the settings delete still runs if the profile delete fails.
            AudioDataAccess.DeleteAudioProfile(profileId, connectionString);
            AudioDataAccess.DeleteAudioProfileSettings(profileId, connectionString);
        }
    }
}
