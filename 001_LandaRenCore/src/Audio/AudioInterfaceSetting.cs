/*
 * Holds one named string setting linked to a profile through ProfileID, with static wrappers over
 * AudioDataAccess. A failed read gives an empty list and a failed save gives 0, because the data
 * access layer logs errors instead of throwing them.
 */
using System.Collections.Generic;
using LandaRen.Core.Audio.DataAccess;

namespace LandaRen.Core.Audio
{
    public class AudioInterfaceSetting
    {
        public int SettingID { get; set; }
        public int ProfileID { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }

        public static List<AudioInterfaceSetting> GetAllSettingsForAudioProfile(int profileId, string connectionString)
        {
            return AudioDataAccess.GetAllSettingsForAudioProfile(profileId, connectionString);
        }

        public static int SaveSetting(AudioInterfaceSetting interfaceSetting, string connectionString)
        {
            return AudioDataAccess.SaveAudioInterfaceSetting(interfaceSetting, connectionString);
        }
    }
}
