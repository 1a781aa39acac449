/*
 * Reads custom field definitions through CustomFieldsDataAccess and turns each returned row into a
 * CustomField. Each public lookup builds its own data access object from the sanitized connection
 * string, fetches one or more rows, and passes each row through LoadFromRow, the only place where
 * rows become objects.
 */
using System;
using System.Collections.Generic;
using Trace.Common.CustomFields.DataAccess;
using Trace.Common.CustomFields.Models;
using LandaRen.Core.Utilities;

namespace Trace.Common.CustomFields
{
    public class CustomField
    {

        public int FieldID { get; set; }
        public string FieldType { get; set; }
        public string FieldName { get; set; }
        public string DefaultValue { get; set; }
        public bool IsRequired { get; set; }
        public string RecordType { get; set; }

        /// <summary>
        /// Returns a CustomField by its' ID
        /// </summary>
        public static CustomField GetCustomFieldByID(int fieldId, string connectionString)
        {
            // A single lookup passes the row straight to LoadFromRow, so a null row gives a null
            // result here rather than an exception.
            var dao = new CustomFieldsDataAccess(connectionString.SanitizeConnectionString());
            return LoadFromRow(dao.GetSingleField(fieldId));
        }

        /// <summary>
        /// Get's the Custom Fields for the Specified User / Team
        /// </summary>
        public static List<CustomField> GetCustomFieldsByUser(string userId, string connectionString)
        {
            List<CustomField> Fields = new List<CustomField>();
            var dao = new CustomFieldsDataAccess(connectionString.SanitizeConnectionString());
            // The second argument is passed as null. Rows that come back null are dropped by the
            // check below, so the list may be empty but is never null.
            foreach (var rowitem in dao.GetFieldList(userId, null))
            {
                var field = LoadFromRow(rowitem);
                if (field != null)
                {
                    Fields.Add(field);
                }
            }
            return Fields;
        }

        public static List<CustomField> GetCustomFieldsByTeam(string teamId, string connectionString)
        {
            List<CustomField> Fields = new List<CustomField>();
            var dao = new CustomFieldsDataAccess(connectionString.SanitizeConnectionString());
            // Team lookups use the confirmation field query rather than the general field list,
            // and null rows are skipped in the same way.
            foreach (var rowitem in dao.GetConfirmationFieldListByTeam(teamId))
            {
                var field = LoadFromRow(rowitem);
                if (field != null)
                {
                    Fields.Add(field);
                }
            }
            return Fields;
        }

        /// <summary>
        /// Loads the Fields based on the passed in field item
        /// </summary>
        private static CustomField LoadFromRow(CustomFieldsAssignedtem field)
        {
            if (field == null)
            {
                return null;
            }
            else
            {
                // DefaultValue and RecordType are normalised so that null becomes String.Empty.
                // FieldName and FieldType are copied as they are and may stay null.
                return new CustomField
                {
                    DefaultValue = String.IsNullOrEmpty(field.DefaultValue) ? String.Empty : field.DefaultValue,
                    FieldID = field.FieldID,
                    FieldName = field.FieldName,
                    FieldType = field.FieldType,
                    IsRequired = field.Required,
                    RecordType = String.IsNullOrEmpty(field.RecordType) ? String.Empty : field.RecordType,
                };
            }
        }
    }
}
