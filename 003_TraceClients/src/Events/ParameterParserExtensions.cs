/*
 * Resolves a rule parameter to a typed value. GetValue finds the parameter by its template
 * variable, ignoring case. A value starting with {{ is treated as a reference to an event output
 * and looked up in the properties by its lowercased name; any other value is converted directly. A
 * missing parameter, a null value, a missing property or a failed conversion yields default(T).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Trace.Common.EventActions;

namespace Trace.Clients.Events
{
    public static class ParameterParserExtensions
    {
        public static T GetValue<T>(
            this List<EventActionParameter> parameters,
            string parameterName,
            Dictionary<string, string> properties)
        {
            // SingleOrDefault throws if two parameters share the name, so that case is not turned
            // into a default.
            var parameter = parameters.SingleOrDefault(p => string.Equals(p.TemplateVariable, parameterName, StringComparison.InvariantCultureIgnoreCase));

            if (parameter == null)
            {
                return default(T);
            }

            var value = parameter.Value;

            if (value == null)
            {
                return default(T);
            }

            if (value.StartsWith("{{"))
            {
                var propertyName = value.Replace("{{", "").Replace("}}", "").ToLower();

                if (!properties.ContainsKey(propertyName))
                {
                    return default(T);
                }

                var propertyValue = properties[propertyName];

                try
                {
                    // For example, {{CurrentValue}} reads properties["currentvalue"]. Converting
                    // "12" to int gives 12, while "abc" gives 0.
                    return (T)Convert.ChangeType(propertyValue, typeof(T), CultureInfo.InvariantCulture);
                }
                catch
                {
                    return default(T);
                }
            }
            else
            {
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch
                {
                    return default(T);
                }
            }

        }
    }
}
