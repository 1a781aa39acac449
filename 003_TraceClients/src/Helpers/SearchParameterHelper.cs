/*
 * Collects named SQL parameters for a query. Values added one at a time get generated names, and
 * the live dictionary is handed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Trace.Clients.Helpers
{
    public class SearchParameterHelper
    {
        private readonly Dictionary<string, object> _parameters;

        public SearchParameterHelper()
        {
            _parameters = new Dictionary<string, object>();
        }

        public void AddGlobalParameter<T>(string parameterName, T parameterValue)
        {
            // Sets the value under the given name, overwriting any value already there.
            _parameters[parameterName] = parameterValue;
        }

        public string AddLocalParameter<T>(T parameterValue)
        {

            // Only an exact DateTime type is checked, so DateTime? falls through as "dynamic". A
            // date earlier than the smallest SQL Server datetime stores nothing and returns null.
            if (typeof(T) == typeof(DateTime))
            {
                var dateParam = parameterValue as DateTime?;
                if (dateParam == null || dateParam.Value < (DateTime)SqlDateTime.MinValue) 
                    return null;
            }

            var basicParameterName = GetParameterDataTypeName<T>();
            // The suffix is the current count of all keys, global ones included; after one global
            // parameter, the first local int is named @intParameter1.
            var parameterName = $"@{basicParameterName}Parameter{_parameters.Keys.Count}";
            _parameters[parameterName] = parameterValue;
            return parameterName;
        }

        private string GetParameterDataTypeName<T>()
        {
            var type = typeof(T);

            if (type == typeof(string))
                return "string";
            if (type == typeof(DateTime))
                return "dateTime";
            if (type == typeof(int))
                return "int";
            if (type == typeof(float))
                return "float";
            if (type == typeof(double))
                return "double";
            if (type == typeof(bool))
                return "bool";
            return "dynamic";
        }

        public Dictionary<string, object> GetParameterDictionary()
        {
            // The same dictionary instance is returned, so later additions show up in it.
            return _parameters;
        }
    }
}
