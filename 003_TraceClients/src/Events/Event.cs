using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Trace.Common.EventActions;

namespace Trace.Clients.Events
{
    /// <summary>
    /// Provides descriptors for automated calling client events.
    /// </summary>
    public class Event
    {
        public List<EventActionParameter> Parameters { get; set; } = new List<EventActionParameter>();
        public List<EventActionOutput> Outputs { get; set; } = new List<EventActionOutput>();

        public string Template { get; set; }
        public string Name { get; set; }
        public EventTrigger Trigger { get; set; }
        public string EventType { get; set; }

        /// <summary>
        /// Same behaviour as Action.DisplayText: list-order replacement, and a null Template throws
        /// once any parameter exists.
        /// </summary>
        public string DisplayText => ReplaceTemplateVariables(Template, Parameters);

        private string ReplaceTemplateVariables(string template, List<EventActionParameter> parameters)
        {
            var result = template;
            foreach (var parameter in parameters)
                result = result.Replace("{{" + parameter.TemplateVariable + "}}", parameter.Value);

            return result;
        }

        /// <summary>
        /// Attempts to execute the underlying action.  Validate performs some form of checking to know whether this action should be attempted.
        /// </summary>
        /// <param name="properties">Properties to perform validation in the underlying datastore.</param>
        /// <returns>True if the action should be executed.</returns>
        public virtual bool ShouldExecuteAction(Dictionary<EventProperty, string> properties, out Dictionary<string, string> outputs)
        {
            outputs = null;
            return false;
        }

        public virtual void Configure()
        {
        }

        #region Serializing\Deserializing
        public string ToJson() => JsonConvert.SerializeObject(this);

        public static Event FromJson(string json)
        {
            dynamic jsonObject = JsonConvert.DeserializeObject(json);
            var eventTypeClassName = jsonObject.EventType;
            // Only types under the Events.Events namespace qualify, so an action class name never
            // resolves here. Matching is by substring, and the first hit wins.
            var typeFromClassName = Assembly.GetExecutingAssembly().GetTypes()
                .FirstOrDefault(type => type.FullName.Contains($"Trace.Clients.Events.Events.{eventTypeClassName}"));
            if (typeFromClassName == null)
                throw new ArgumentException($"Unable to find a class with the name \"{eventTypeClassName}\".");

            // The concrete type is needed so subclass properties and overrides are used.
            var deserializedObject = JsonConvert.DeserializeObject(json, typeFromClassName);

            return (Event) deserializedObject;
        }
        #endregion

    }
}
