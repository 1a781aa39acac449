/*
 * Holds one row of custom field change history; Dapper fills it by matching result column names to
 * these properties.
 */
using System;

namespace Trace.Clients.Tracker.Auditing.Models
{
    public class CustomFieldAuditData
    {
        public string FieldName { get; set; }
        public object FieldValue { get; set; }
        public string Action { get; set; }
        public DateTime DateFieldSet { get; set; }
        public string ChangedBy { get; set; }
        public string Team { get; set; }
    }
}
