using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Trace.Common.Queues;
using Trace.Common.Queues.Messages;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.EventActions
{
    /// <summary>
    /// The purpose of this class is to provide all Rule Engines a common place for performing actions.
    /// This was first built to hold Rule Engine helper methods for Custom Fields, but will in time
    /// hold more helper methods for things like FtL and SmartFlows once they switch to the common 
    /// rule engine.
    /// </summary>
    public class EventActionEngine
    {
        /// <summary>
        /// Connection string for the message queue that receives the serialized events.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Static, so the enabled flag is read from application config once per process and shared
        /// by every instance; a config change needs a restart to take effect.
        /// </summary>
        private static bool? _isEnabled;

        public EventActionEngine(string connectionString)
        {
            _connectionString = connectionString;

            // Only the first constructed instance reads the setting; later instances reuse the
            // cached value.
            if (!_isEnabled.HasValue)
            {
                ApplicationConfig applicationConfig = new ApplicationConfig(new LandaRen.Core.Servers.Server());
                // A missing setting falls back to "false", so the rule engine stays off unless
                // explicitly enabled.
                _isEnabled = applicationConfig.GetSettingValue(ApplicationConfigTypes.SystemVariables, "IS_RULE_ENGINE_ENABLED", "false").ToBool();
            }
        }

        /// <summary>
        /// Used when a work form custom fields value changes so that Rule Engines in the
        /// system can be aware of the change.
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <param name="customFieldId"></param>
        /// <param name="newCustomFieldValue"></param>
        /// <param name="previousCustomFieldValue"></param>
        public void CustomFieldValueChanged(int trackingNumber, int patientNumber, int customFieldId, string newCustomFieldValue, string previousCustomFieldValue)
        {
            //Check applicationconfig if rule engine isn't enabled, exit.

            if (!_isEnabled.Value) return;

            // Null, empty and whitespace-only values are all normalised to empty so that, for
            // example, null to "  " counts as no change.
            newCustomFieldValue = string.IsNullOrWhiteSpace(newCustomFieldValue) ? string.Empty : newCustomFieldValue;
            // Normalised the same way as the new value so the equality check below compares like
            // with like.
            previousCustomFieldValue = string.IsNullOrWhiteSpace(previousCustomFieldValue) ? string.Empty : previousCustomFieldValue;

            //Exit the method, new value and old value are already equal
            if (newCustomFieldValue == previousCustomFieldValue) return;

            // Failures building or queuing the event are logged and swallowed so a custom field
            // save never fails because of the rule engine.
            try
            {
                // The new value is sent under both CurrentValue and CustomFieldValue, so consumers
                // reading either key get the same string.
                var systemEventMsg =
                    new EventMessage
                    {
                        Trigger = EventTrigger.CustomFieldValueChanged,
                        Properties = new Dictionary<EventProperty, string>
                                     {
                                         {EventProperty.TrackingNumber, trackingNumber.ToString()},
                                         {EventProperty.PatientNumber, patientNumber.ToString()},
                                         {EventProperty.PreviousValue, previousCustomFieldValue},
                                         {
                                             EventProperty.CurrentValue,
                                             newCustomFieldValue
                                         },
                                         {EventProperty.CustomFieldId, customFieldId.ToString()},
                                         {EventProperty.CustomFieldValue, newCustomFieldValue}
                                     }
                    };

                // Queuing re-checks the enabled flag; with the flag off nothing is sent.
                AddToEventQueue(systemEventMsg);
            }
            catch (Exception ex)
            {
                // The tracking number is passed to the log so the failure can be tied to a work
                // item.
                Log.LogException(ApplicationEnum.CoreLibrary, 
                                 "EventActionEngine.CustomFieldValueChanged",
                                 "Error generating custom field value changed system event queue item.",
                                 trackingNumber,
                                 ex);
            }
        }

        /// <summary>
        /// Used to store the event in the custom queue.
        /// </summary>
        /// <param name="message"></param>
        private void AddToEventQueue(EventMessage message)
        {
            //Check applicationconfig if rule engine isn't enabled, exit.
            if (!_isEnabled.Value) return;

            // Events go to the queue named "systemevents" on the configured connection.
            var queue = MessageQueue.GetMessageQueue("systemevents", _connectionString);

            // When that queue does not exist the event is dropped silently rather than raising an
            // error.
            if (queue == null)
            {
                return;
            }

            //Send message
            string serializedMessage = JsonConvert.SerializeObject(message);

            // The event is sent as a JSON string with the queue's own hide and live times.
            queue.SendMessage(serializedMessage);
        }
    }
}
