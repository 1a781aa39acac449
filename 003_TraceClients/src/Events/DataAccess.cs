/*
 * Reads and writes event-action rules and custom field definitions in SQL Server through Dapper,
 * opening a fresh connection for each call. Each rule is one row, with its Event and its Action
 * each held as a JSON string. GetEventActionRules reads rows into SerializedEventActionRule and
 * rebuilds them with Event.FromJson and Action.FromJson, while create and update turn them back
 * into JSON with ToJson. CustomFieldDataItem and SerializedEventActionRule are plain row shapes
 * whose property names must match the selected column names for Dapper to fill them.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common.EventActions;

namespace Trace.Clients.Events
{
    public class DataAccess
    {
        public DataAccess(string connectionString)
        {
            ConnectionString = connectionString;
        }
        private string ConnectionString { get; }

        public List<CustomFieldDataItem> GetCustomFields()
        {
            using (var connection = new SqlConnection(ConnectionString))
                return connection.Query<CustomFieldDataItem>(
                    @"SELECT FieldId, FieldType, FieldName FROM Custom.FieldMaster", commandType: CommandType.Text).ToList();
        }

        public List<EventActionRule> GetEventActionRules()
        {
            var serializedEARs = new List<SerializedEventActionRule>();
            using (var connection = new SqlConnection(ConnectionString))
                serializedEARs = connection
                    .Query<SerializedEventActionRule>(
                        @"SELECT [EventActionRuleId], [Event], [Action] FROM EventActionRules",
                        commandType: CommandType.Text).ToList();

            // Conversion runs after the connection is closed. A single row naming an unknown type
            // throws ArgumentException, and then no rules are returned.
            return serializedEARs.Select(sear => new EventActionRule
            {
                Id = sear.EventActionRuleId,
                Action = Action.FromJson(sear.Action),
                Event = Event.FromJson(sear.Event)
            }).ToList();
        }

        /// <summary>
        /// An id with no matching row deletes nothing and raises no error.
        /// </summary>
        public void DeleteEventActionRule(int id)
        {
            using (var connection = new SqlConnection(ConnectionString))
                connection.Execute(@"DELETE FROM EventActionRules WHERE EventActionRuleId = @id",
                    new {id},
                    commandType: CommandType.Text);
        }

        /// <summary>
        /// The rule's Id is not written; only the two JSON columns are inserted.
        /// </summary>
        public void CreateEventActionRule(EventActionRule ear)
        {
            var eventJson = ear.Event.ToJson();
            var actionJson = ear.Action.ToJson();

            using (var connection = new SqlConnection(ConnectionString))
                connection.Execute(
                    @"INSERT INTO EventActionRules ([Event], [Action]) VALUES(@eventJson, @actionJson)",
                    new {eventJson, actionJson}, commandType: CommandType.Text);
        }

        /// <summary>
        /// Rows are matched on ear.Id. If no row has that id, nothing changes and no error is
        /// raised.
        /// </summary>
        public void UpdateEventActionRule(EventActionRule ear)
        {
            var eventJson = ear.Event.ToJson();
            var actionJson = ear.Action.ToJson();

            using (var connection = new SqlConnection(ConnectionString))
                connection.Execute(
                    @"UPDATE EventActionRules SET [Event] = @eventJson, [Action] = @actionJson WHERE EventActionRuleId = @id",
                    new {eventJson, actionJson, id = ear.Id},
                    commandType: CommandType.Text);
        }
    }

    public class SerializedEventActionRule
    {
        public int EventActionRuleId { get; set; }
        public string Event { get; set; }
        public string Action { get; set; }
    }

    public class CustomFieldDataItem
    {
        public int FieldId { get; set; }
        public string FieldType { get; set; }
        public string FieldName { get; set; }
    }
}
