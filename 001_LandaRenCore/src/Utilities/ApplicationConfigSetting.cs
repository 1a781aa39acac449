/*
 * A plain data holder for one stored setting: its id, owning application code, name and value.
 */
namespace LandaRen.Core.Utilities
{
    public class ApplicationConfigSetting
    {
        public int ApplicationConfigID { get; set; }
        public ApplicationConfigTypes ApplicationCode { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }

}
