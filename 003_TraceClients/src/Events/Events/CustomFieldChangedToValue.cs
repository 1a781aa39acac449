/*
 * Fires on a custom field value change when the changed field and its new value match those
 * configured on the rule. ShouldExecuteAction first checks that all five required event properties
 * are present. It then compares the field id and value with the customField and customFieldValue
 * parameters. On a match it returns the tracking number, patient number and current value under
 * lowercased keys for the action to read.
 */
using System.Collections.Generic;
using System.Linq;
using Trace.Common.EventActions;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Events.Events
{
    public class CustomFieldChangedToValue : Event
    {
        public override void Configure()
        {
            Trigger = EventTrigger.CustomFieldValueChanged;
            Template = "If custom field {{customField}} is changed to {{customFieldValue}}";
            Name = "Custom Field Changed to Value";
            Outputs = new List<EventActionOutput>
            {
                new EventActionOutput { Name = "TrackingNumber", Description = "The tracking number that was changed." },
                new EventActionOutput { Name = "PatientNumber", Description = "The patient number indexed with the changed custom field." },
                new EventActionOutput { Name = "CurrentValue", Description = "The current value of the custom field after the change." }
            };
            Parameters = new List<EventActionParameter>
            {
                new EventActionParameter { ParameterType = EventActionParameterType.CustomField, TemplateVariable = "customField" },
                new EventActionParameter { ParameterType = EventActionParameterType.CustomFieldValue, TemplateVariable = "customFieldValue" }
            };
            EventType = "CustomFieldChangedToValue";
        }

        /// <summary>
        /// Returns false with null outputs whenever a property is missing or the match fails.
        /// </summary>
        public override bool ShouldExecuteAction(
            Dictionary<EventProperty, string> properties,
            out Dictionary<string, string> outputs)
        {
            var requiredProperties = new List<EventProperty>
            {
                EventProperty.TrackingNumber,
                EventProperty.PatientNumber,
                EventProperty.CurrentValue,
                EventProperty.CustomFieldId,
                EventProperty.CustomFieldValue
            };

            // The count test is a quick reject before the per-key loop. Extra properties beyond
            // the five are allowed, since only presence is checked.
            if (properties == null || properties.Count < requiredProperties.Count)
            {
                outputs = null;
                return false;
            }

            foreach (var requiredProperty in requiredProperties)
            {
                if (!properties.ContainsKey(requiredProperty))
                {
                    outputs = null;
                    return false;
                }
            }

            var trackingNumber = Change.ToInt(properties[EventProperty.TrackingNumber]);
            var patientNumber = Change.ToInt(properties[EventProperty.PatientNumber]);
            var currentValue = properties[EventProperty.CurrentValue];
            // CustomFieldId arrives as text and is compared as an integer against the customField
            // parameter value.
            var columnName = Change.ToInt(properties[EventProperty.CustomFieldId]);
            var changedToValue = properties[EventProperty.CustomFieldValue];

            // Single throws if either parameter is missing or appears twice. In the queue
            // processor that exception is logged and the message is skipped.
            var customFieldParameter = Parameters.Single(p => p.TemplateVariable == "customField");
            var customFieldValueParameter = Parameters.Single(p => p.TemplateVariable == "customFieldValue");

            // The value comparison is exact and case-sensitive. Note that the column name is
            // compared to the parameter, while the value compared is CustomFieldValue, not
            // CurrentValue.
            if (columnName != Change.ToInt(customFieldParameter.Value)
                || changedToValue != customFieldValueParameter.Value)
            {
                outputs = null;
                return false;
            }

            // The keys are lowercased to match how GetValue looks up references. For example, a
            // parameter value of {{TrackingNumber}} reads the key "trackingnumber".
            outputs = new Dictionary<string, string>
            {
                { "TrackingNumber".ToLower(), trackingNumber.ToString() },
                { "PatientNumber".ToLower(), patientNumber.ToString() },
                { "CurrentValue".ToLower(), currentValue }
            };
            return true;
        }
    }
}
