/*
 * Loads a user's custom fields from ClientDataAccess rows and keeps only those whose record type
 * fits the requested application. For selection fields, marked by type "S", it then fetches the
 * allowed values and clears any default that is not among them. Any exception is logged and the
 * list collected up to that point is returned. Callers therefore get a possibly partial or empty
 * list rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LandaRen.Core;
using LandaRen.Core.Utilities;

using Trace.Common.Clients;
using Trace.Common.Clients.DataAccess;

namespace Trace.Common.Core
{
    public class CustomField
    {
        public int FieldID { get; set; }
        public string FieldType { get; set; }
        public string FieldName { get; set; }
        public string DefaultValue { get; set; }
        public string ActualValue { get; set; }
        public bool IsRequired { get; set; }
        public string RecordType { get; set; }
        public List<string> FieldValues { get; set; }

        /// <summary>
        /// Scalar properties are copied, but FieldValues is assigned by reference, so the clone and
        /// the original share one list.
        /// </summary>
        public CustomField Clone()
        {
            return new CustomField
            {
                ActualValue = ActualValue,
                DefaultValue = DefaultValue,
                FieldID = FieldID,
                FieldName = FieldName,
                FieldType = FieldType,
                FieldValues = FieldValues,
                IsRequired = IsRequired,
                RecordType = RecordType
            };
        }

        public static List<CustomField> GetCustomFields(string userId, ApplicationTypes applicationType, string connectionString)
        {
            var customFields = new List<CustomField>();

            try
            {
                foreach (var row in ClientDataAccess.GetCustomFields(userId, connectionString))
                {
                    var field = LoadFieldFromRow(row);

                    if (field == null)
                        continue;

                    // A blank RecordType passes for both application types. TVOD keeps only
                    // "RECORDING" fields and PixCert only "IMAGE" fields, compared after ToUpper,
                    // so "image" counts for PixCert. Any other application type keeps nothing.
                    switch (applicationType)
                    {
                        case ApplicationTypes.TVOD:
                            if (string.IsNullOrWhiteSpace(field.RecordType) || field.RecordType.ToUpper() == "RECORDING")
                                customFields.Add(field);
                            break;
                        case ApplicationTypes.PixCert:
                            if (string.IsNullOrWhiteSpace(field.RecordType) || field.RecordType.ToUpper() == "IMAGE")
                                customFields.Add(field);
                            break;
                    }
                }
                // This runs after filtering, so selection values are fetched only for fields that
                // were kept. Fields of other types keep FieldValues as null.
                foreach (var field in customFields)
                {
                    if (field.FieldType.ToUpper() == "S")
                    {
                        field.FieldValues = ClientDataAccess.GetSelectionFieldValues(userId, field.FieldID, connectionString);
                        // For example, a default of "Red" with values ["Blue", "Green"] becomes
                        // null. An empty default is left as the empty string.
                        if (!string.IsNullOrEmpty(field.DefaultValue) && !field.FieldValues.Any(fv => { return fv == field.DefaultValue; }))
                            field.DefaultValue = null;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "CustomField.GetCustomFields", string.Format("User ID: {0}", userId), e);
            }

            return customFields;
        }

        /// <summary>
        /// Returns null when FieldID or FieldType is missing, and the caller skips such rows. That
        /// guarantees FieldType is set for the later ToUpper. A missing DefaultValue, FieldName or
        /// RecordType becomes an empty string, and a missing Required flag becomes false.
        /// </summary>
        private static CustomField LoadFieldFromRow(Trace.Common.Clients.DataAccess.ClientDataSet.CustomFieldsRow row)
        {
            if (row == null)
                return null;

            if (row.IsFieldIDNull()) return null;
            if (row.IsFieldTypeNull()) return null;

            return new CustomField
            {
                DefaultValue = row.IsDefaultValueNull() ? string.Empty : row.DefaultValue,
                FieldID = row.FieldID,
                FieldName = row.IsFieldNameNull() ? string.Empty : row.FieldName,
                FieldType = row.FieldType,
                IsRequired = row.IsRequiredNull() ? false : row.Required,
                RecordType = row.IsRecordTypeNull() ? string.Empty : row.RecordType
            };
        }
    }
}
