/*
 * Pairs an event with the action it triggers, and can be built from JSON or checked before saving.
 * FromJson reads the Id and hands the nested Event and Action JSON to their own parsers. Validate
 * checks that both halves exist and that every {{name}} parameter value names one of the event's
 * outputs.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Trace.Common.EventActions;

namespace Trace.Clients.Events
{
    public class EventActionRule
    {
        public int Id { get; set; }

        public Event Event { get; set; }

        public Action Action { get; set; }

        public string DisplayText => Event.DisplayText + ", " + Action.DisplayText;

        public static EventActionRule FromJson(string json)
        {
            var jsonRecord = JsonConvert.DeserializeObject<dynamic>(json);

            return new EventActionRule
            {
                Id = jsonRecord.Id,
                Event = Event.FromJson(jsonRecord.Event.ToString()),
                Action = Action.FromJson(jsonRecord.Action.ToString())
            };

        }

        /// <summary>
        /// Returns null when the rule is valid; otherwise it returns the first error message found.
        /// </summary>
        public string Validate()
        {
            if (Event == null)
            {
                return "An event must be setup to save this rule.";
            }

            if (Action == null)
            {
                return "An action must be setup to save this rule.";
            }

            foreach (var parameter in Action.Parameters)
            {
                var value = parameter.Value.Trim();

                // Values not wrapped in double braces are literals and are not checked.
                if (value.StartsWith("{{") && value.EndsWith("}}"))
                {
                    var outputParameterName = value.Replace("{{", string.Empty).Replace("}}", string.Empty);

                    // The name match ignores case, so {{trackingNumber}} is accepted against the
                    // TrackingNumber output.
                    if (!Event.Outputs.Any(o => o.Name.ToLower() == outputParameterName.ToLower()))
                    {
                        return $"The value \"{value}\" is not valid.";
                    }
                }
            }

            return null;
        }
    }
}
