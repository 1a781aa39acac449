using Newtonsoft.Json;
using System;

namespace Trace.Clients.Tracker.Fax.DataAccess
{
    /// <summary>
    /// Defines the DNIS Fax Settings table object.
    /// </summary>
    [Serializable]
    public class DnisFaxSetting
    {
        public int DnisFaxSettingID { get; set; }

        public string Dnis { get; set; }
        public string AssignedUserID { get; set; }
        public string AssignedTeamID { get; set; }
        public int DtmfTimeout { get; set; }
        /// <summary>
        /// Returns the assigned settings if present. Otherwise it parses LineSettingsString on
        /// first read and caches the result.
        /// </summary>
        public LineSettings LineSettings
        {
            get
            {
                if (_lineSettings != null)
                {
                    return _lineSettings;
                }
                else
                {
                    // A null or empty string yields null and nothing is cached, so later reads try
                    // the string again.
                    return GetLineSettingsFromString();
                }
            }
            set
            {
                _lineSettings = value;
            }
        }

        private LineSettings _lineSettings { get; set; }
        /// <summary>
        /// Raw JSON for the line settings, mapped straight from the DNISFaxSettings column.
        /// </summary>
        public string LineSettingsString { get; set; }

        /// <summary>
        /// Retrieves line settings from json string, then stores in _lineSettings.
        /// </summary>
        /// <returns></returns>
        private LineSettings GetLineSettingsFromString()
        {
            if (string.IsNullOrEmpty(LineSettingsString))
            {
                return null;
            }

            // Malformed JSON throws here, on first access of LineSettings, not when the row is
            // loaded.
            _lineSettings = JsonConvert.DeserializeObject<LineSettings>(LineSettingsString);
            return _lineSettings;
        }

        /// <summary>
        /// Signifies whether or not document indexing is active. Default is false,
        /// so if run before another query, it will always be false.
        /// </summary>
        public bool DocumentIndexingIsActive => System.Convert.ToBoolean(this.LineSettings?.DocumentIndexingSettings?.Active);
        
        /// <summary>
        /// Signifies whether or not document hl7 indexing is active. Default is false,
        /// so if run before another query it will always be false.
        /// </summary>
        public bool DocumentIndexingAllowHl7Indexing => System.Convert.ToBoolean(this.LineSettings?.DocumentIndexingSettings?.AllowHl7Indexing);

    }
}
