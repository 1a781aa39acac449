using System;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.CustomFields.DataAccess;
using Trace.Common.CustomFields.Models;

namespace Trace.Common.EventActions
{
    /// <summary>
    /// The purpose of this class is to provide all Rule Engines a common place for performing actions.
    /// This was first built to hold Rule Engine helper methods for Custom Fields, but will in time
    /// hold more helper methods for things like FtL and SmartFlows once they switch to the common 
    /// rule engine.
    /// </summary>
    public static class EventActionHelper
    {
        /// <summary>
        /// Cached separately from EventActionEngine's flag but read from the same
        /// IS_RULE_ENGINE_ENABLED setting, once per process.
        /// </summary>
        private static bool? _isRuleSystemEnabled;

        /// <summary>
        /// Method that is used in all Rule Engines (FaxOut.RuleEngine, Trace.Service.RuleEngine) to
        /// lookup the existing value of a custom field. This method will take in a tracking number and 
        /// a custom field id and determine the type of the custom field, and then look up the existing
        /// value in the database and retrieve it as a string.
        /// 
        /// **********************************************************************************************
        ///     After this method is used in code, the current and previous values of the custom field
        ///     can be sent into the method: EventActionEngine.CustomFieldValueChanged
        /// **********************************************************************************************
        /// </summary>
        /// <param name = "fieldId">
        /// The ID of the custom field that you are wanting to look up
        /// </param>
        /// <param name = "trackingNumber">
        /// The tracking number of the custom field that you are looking up
        /// </param>
        /// <param name = "patientNumber">
        /// The patient number of the work form that the custom field value is from.
        /// </param>
        /// <param name = "aldavoConnectionString">
        /// The connection string to the aldavo database
        /// </param>
        /// <param name = "fieldType">
        /// The type of custom field that we are looking up... if this value is passed in,
        /// then a special DB call is not necessary to determine the field type, and
        /// one less DB hit is made.
        /// </param>
        /// <returns></returns>
        public static string GetExistingCustomFieldValueAsString(int fieldId, int trackingNumber, int patientNumber, string aldavoConnectionString, string fieldType = null)
        {
            
            // Any lookup failure is logged and turned into null, so callers cannot tell an error
            // from an unset value.
            try
            {
                // The setting is read lazily on the first call and reused afterwards.
                if (!_isRuleSystemEnabled.HasValue)
                {
                    ApplicationConfig applicationConfig = new ApplicationConfig(new LandaRen.Core.Servers.Server());
                    _isRuleSystemEnabled = applicationConfig.GetSettingValue(ApplicationConfigTypes.SystemVariables, "IS_RULE_ENGINE_ENABLED", "false").ToBool();
                }

                // Returns null without touching the database when the rule engine is off.
                if (!_isRuleSystemEnabled.Value) return null;

                var dataAccess = new CustomFieldsDataAccess(aldavoConnectionString);

                // A null fieldType costs one extra query to load the field definition; passing it
                // in skips that query.
                if (fieldType == null)
                {
                    //Check to make sure this field actually exists
                    CustomFieldsAssignedtem singleField = dataAccess.GetSingleField(fieldId);
                    // An unknown field id yields null instead of an exception.
                    if (singleField == null) return null;

                    fieldType = singleField.FieldType;
                }
                
                // Matching is case-insensitive, so "t" and "T" both map to text.
                switch (fieldType.ToUpper())
                {
                    case "T":
                        return dataAccess.GetText(fieldId, trackingNumber, patientNumber);
                    // Dates are formatted with the current culture's default ToString, so the
                    // string depends on the server's culture.
                    case "D":
                        var date = dataAccess.GetDate(fieldId, trackingNumber, patientNumber);
                        // A missing value stays null rather than becoming an empty string.
                        return date == null ? null : date.ToString();
                    case "B":
                        var boolean = dataAccess.GetBoolean(fieldId, trackingNumber, patientNumber);
                        return boolean == null ? null : boolean.ToString();
                    // "S" and "L" share the dropdown lookup.
                    case "S":
                    case "L":
                        return dataAccess.GetDropdown(fieldId, trackingNumber, patientNumber);
                    // Numbers are also formatted with the current culture.
                    case "N":
                        var numeric = dataAccess.GetNumeric(fieldId, trackingNumber, patientNumber);
                        return numeric == null ? null : numeric.ToString();
                    // Unrecognised types are logged as a warning and return null.
                    default:
                        Log.LogDetail(ApplicationEnum.CoreLibrary,
                                      "EventActionHelper.GetExistingCustomFieldValueAsString",
                                      "Unexpected custom field type of '" + fieldType + "' passed in, unable to find matching custom field.",
                                      null,
                                      System.Diagnostics.TraceEventType.Warning);
                        return null;
                }

            }
            catch (Exception ex)
            {
                // The tracking number is passed to the log to identify the affected work item.
                Log.LogException(ApplicationEnum.CoreLibrary,
                                 "EventActionHelper.GetExistingCustomFieldValueAsString",
                                 "Unable to lookup previous custom field value. See detail.",
                                 trackingNumber,
                                 ex);
                
                // Null here means the lookup failed; callers treat it the same as no existing
                // value.
                return null;
            }
        }
    }
}
