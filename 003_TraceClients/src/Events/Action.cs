/*
 * Describes a configurable action whose subclasses do the real work, and round-trips it through
 * JSON so that a stored rule can be rebuilt as its concrete subclass. DisplayText fills the
 * Template placeholders from Parameters. FromJson picks the subclass named by the ActionType
 * value. AppSettings supplies a connection string read from a Server object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Trace.Common.EventActions;

namespace Trace.Clients.Events
{
    /// <summary>
    /// Allows calling clients to execute operations in response to events.
    /// </summary>
    public class Action
    {
        public List<EventActionParameter> Parameters { get; set; } = new List<EventActionParameter>();
        public string Template { get; set; }
        public string Name { get; set; }
        public string ActionType { get; set; }

        /// <summary>
        /// Computed on every read. Json.NET writes it out in ToJson but cannot set it back, because
        /// it has no setter.
        /// </summary>
        public string DisplayText => ReplaceTemplateVariables(Template, Parameters);

        /// <summary>
        /// Each parameter replaces every "{{TemplateVariable}}" with its Value, in list order; for
        /// example, Template "Call {{n}}" with n = "Bob" gives "Call Bob". A null template with a
        /// non-empty list throws.
        /// </summary>
        private string ReplaceTemplateVariables(string template, List<EventActionParameter> parameters)
        {
            var result = template;
            foreach (var parameter in parameters)
                result = result.Replace("{{" + parameter.TemplateVariable + "}}", parameter.Value);

            return result;
        }

        /// <summary>
        /// Execute the underlying action, applying the input and output parameters as necessary.
        /// </summary>
        /// <param name="properties">The properties to assign to the input action parameters.</param>
        public virtual void Execute(Dictionary<string, string> properties)
        {
        }

        public virtual void Configure()
        {

        }

        #region  Serialization
        public string ToJson() => JsonConvert.SerializeObject(this);

        public static Action FromJson(string json)
        {
            dynamic jsonObject = JsonConvert.DeserializeObject(json);
            // The match is by substring, so the first assembly type whose full name contains the
            // prefix plus this value wins, even if that type's name only starts with the value.
            var actionTypeClassName = jsonObject.ActionType;
            var typeFromClassName = Assembly.GetExecutingAssembly().GetTypes()
                .FirstOrDefault(type => type.FullName.Contains($"Trace.Clients.Events.Actions.{actionTypeClassName}"));

            if (typeFromClassName == null)
                throw new ArgumentException($"Unable to find a class with the name \"{actionTypeClassName}\".");

            // The JSON is deserialized a second time, into the found type, so that
            // subclass-specific properties are filled.
            var deserializedObject = JsonConvert.DeserializeObject(json, typeFromClassName);
            
            return (Action)deserializedObject;
        }
        #endregion
    }

    public class AppSettings
    {
        public AppSettings()
        {
            // Settings are fixed at construction, and both properties come from a single Server
            // instance.
            LoadSettings();
        }
        private void LoadSettings()
        {
            var server = new LandaRen.Core.Servers.Server();
            ConnectionString = server.AldavoDb;
            CurrentServer = server;
        }
        public LandaRen.Core.Servers.Server CurrentServer { get; private set; }
        public string ConnectionString { get; private set; }
    }
}
