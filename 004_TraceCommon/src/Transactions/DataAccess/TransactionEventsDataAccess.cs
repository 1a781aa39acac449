/*
 * Reads and writes transaction event rules, their properties and the open event queue in SQL
 * Server through Dapper. The constructor sanitizes the connection string once, and every method
 * then opens its own short-lived connection that is disposed when the call returns. Rules and
 * properties are handled through stored procedures. The queue is read with one inline query.
 * Single-row lookups return null when nothing matches, and list lookups return an empty list.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common.Transactions.Models;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.DataAccess
{
    public class TransactionEventsDataAccess
    {
        public string ConnectionString { get; set; }

        public TransactionEventsDataAccess(string connectionstring)
        {
            // Only this constructor sanitizes. A value assigned to ConnectionString later is used
            // exactly as given.
            ConnectionString = connectionstring.SanitizeConnectionString();
        }

        /// <summary>
        /// Queue items that are neither processed nor errored, oldest first.
        /// </summary>
        public List<TransactionEventQueue> GetOpenQueueItems()
        {
            // This is inline SQL, while every other method here calls a stored procedure. Dapper
            // maps the selected columns onto TransactionEventQueue by name.
            const string query = @"SELECT TransactionQueueID, TrackingNumber, TransactionEventRuleID, DateCreated, DateProcessed, DateErrored, ProcessingResult
FROM TransactionEventQueue
WHERE DateProcessed IS NULL AND DateErrored IS NULL
ORDER BY DateCreated";
            // Each call gets a fresh connection, and the using block disposes it however the call
            // ends.
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Query buffers by default, and ToList finishes the list before the connection is
                // disposed, so callers never read from a closed reader.
                return conn.Query<TransactionEventQueue>(query).ToList();
            }
        }

        public void UpdateTransactionEventProperty(TransactionEventProperty property)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // The row is chosen by TransactionEventPropertyID. The rule ID and the value are
                // sent with it.
                conn.Execute("TransactionEventProperties_UpdateByID", new { TransactionEventPropertyID = property.TransactionEventPropertyID, TransactionEventRuleID = property.TransactionEventRuleID, PropertyValue = property.PropertyValue }, commandType: CommandType.StoredProcedure);
            }
        }

        public void InsertTransactionEventProperty(TransactionEventProperty property)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // No property ID is sent and nothing is returned, so the caller does not learn the
                // ID of the new row.
                conn.Execute("TransactionEventProperties_Insert", new { TransactionEventRuleID = property.TransactionEventRuleID, PropertyValue = property.PropertyValue }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The argument is sent as TransactionEventPropertyID, not as a rule ID.
        /// </summary>
        public TransactionEventProperty GetPropertyById(int ruleId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // FirstOrDefault gives null when the procedure returns no row.
                return conn.Query<TransactionEventProperty>("TransactionEventProperties_RetrieveByID", new { TransactionEventPropertyID = ruleId }, buffered: true, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        internal List<TransactionEventRuleData> GetTransactionEventRulesByTranTypeSubTranTypeEventTypeAction(TransactionEventRule rule)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // An empty SubTransactionType is turned into null here, so "" and null reach the
                // procedure the same way. The insert and update methods pass it unchanged.
                return conn.Query<TransactionEventRuleData>("TransactionEventRules_RetrieveByTranTypeSubTranTypeEventTypeAction", new { TransactionType = rule.TransactionType, SubTransactionType = string.IsNullOrEmpty(rule.SubTransactionType) ? null : rule.SubTransactionType, EventType = rule.EventType, EventAction = rule.EventAction }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public void InsertTransactionEventRule(TransactionEventRule rule)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // SubTransactionType is passed exactly as the caller set it.
                conn.Execute("TransactionEventRules_Insert", new { TransactionType = rule.TransactionType, SubTransactionType = rule.SubTransactionType, EventType = rule.EventType, EventAction = rule.EventAction }, commandType: CommandType.StoredProcedure);
            }
        }

        public void DeleteTransactionEventRule(int ruleId)
        {

            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TransactionEventRules_DeleteByID", new { TransactionEventRuleID = ruleId }, commandType: CommandType.StoredProcedure);
            }

        }
        public void DeleteTransactionEventProperty(int propertyId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TransactionEventProperties_DeleteByID", new { TransactionEventPropertyID = propertyId }, commandType: CommandType.StoredProcedure);
            }

        }

        public void UpdateTransactionEventRule(TransactionEventRule rule)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // The rule is found by TransactionEventRuleID, and all four matching fields are
                // overwritten.
                conn.Execute("TransactionEventRules_UpdateByID", new { TransactionEventRuleID = rule.TransactionEventRuleID, TransactionType = rule.TransactionType, SubTransactionType = rule.SubTransactionType, EventType = rule.EventType, EventAction = rule.EventAction }, commandType: CommandType.StoredProcedure);
            }
        }


        internal TransactionEventRuleData GetTransactionEventRule(int ruleId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Returns null when no rule has this ID.
                return conn.Query<TransactionEventRuleData>("TransactionEventRules_RetrieveByID", new { TransactionEventRuleID = ruleId }, buffered: true, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        internal List<TransactionEventRuleData> GetAllEventRules()
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Takes no parameters and returns every rule the procedure yields.
                return conn.Query<TransactionEventRuleData>("TransactionEventRules_RetrieveAll", buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        internal List<TransactionEventRuleData> GetEventRules(string tranType, string subTranType)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // subTranType is passed as given. Unlike the four-field lookup above, an empty
                // string is not turned into null here.
                return conn.Query<TransactionEventRuleData>("TransactionEventRules_RetrieveByTranTypeSubTranType", new { TransactionType = tranType, SubTransactionType = subTranType }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public List<TransactionEventProperty> GetPropertiesForRule(int ruleId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Returns an empty list when the rule has no properties.
                return conn.Query<TransactionEventProperty>("TransactionEventProperties_RetrieveByRuleID", new { TransactionEventRuleID = ruleId }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
