/*
 * TransactionEventRuleData is the raw rule row, with the event type and action stored as integers.
 * The static managers on TransactionEventRule each build a TransactionEventsDataAccess over a
 * sanitized connection string. Read paths pass each row through LoadDetailsFromDataRow, which
 * turns missing rows and rows with no transaction type into null. GetAllEventRules, the filtered
 * query and GetRulesWithProperties drop those nulls. GetTransactionEventRule returns the null as
 * is. Only GetRulesWithProperties also loads each rule's properties.
 */
using System.Collections.Generic;
using LandaRen.Core.Utilities;
using Trace.Common.Transactions.DataAccess;

namespace Trace.Common.Transactions
{
    /// <summary>
    /// This row shape is internal to the assembly; callers only ever see TransactionEventRule built
    /// from it.
    /// </summary>
    class TransactionEventRuleData
    {
        public int TransactionEventRuleID { get; set; }
        public string TranType { get; set; }
        public string SubTranType { get; set; }
        public int EventType { get; set; }
        public int Action { get; set; }
    }

    public class TransactionEventRule
    {
        #region Properties

        public int TransactionEventRuleID { get; set; }
        public string TransactionType { get; set; }
        public string SubTransactionType { get; set; }
        public TransactionEventTypes EventType { get; set; }
        public TransactionEventActions EventAction { get; set; }
        /// <summary>
        /// Only GetRulesWithProperties fills this list; every other loader leaves it null.
        /// </summary>
        public List<TransactionEventProperty> EventProperties { get; set; }

        #endregion

        #region Managers

        public static void DeleteEventRule(int ruleID, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            dataAccess.DeleteTransactionEventRule(ruleID);
        }

        public static void UpdateTransactionEventRule(TransactionEventRule rule, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            dataAccess.UpdateTransactionEventRule(rule);
        }

        public static void InsertTransactionEventRule(TransactionEventRule rule, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            dataAccess.InsertTransactionEventRule(rule);
        }

        public static TransactionEventRule GetTransactionEventRule(int ruleID, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            // The result is null when no row comes back or the row's transaction type is null or
            // empty.
            return LoadDetailsFromDataRow(dataAccess.GetTransactionEventRule(ruleID));
        }

        public static List<TransactionEventRule> GetAllEventRules(string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            var rules = dataAccess.GetAllEventRules();

            var ret = new List<TransactionEventRule>();
            // Rows that map to null are skipped, so the result can be shorter than the row set,
            // and it is an empty list rather than null when nothing qualifies.
            foreach (var row in rules)
            {
                var item = LoadDetailsFromDataRow(row);
                if(item != null)
                    ret.Add(item);
            }

            return ret;
        }

        public static List<TransactionEventRule> GetTransactionEventRulesByTranTypeSubTranTypeEventTypeAction(TransactionEventRule newRule, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            // The whole rule is handed to the data access as a filter; which of its fields take
            // part is decided there.
            var rules = dataAccess.GetTransactionEventRulesByTranTypeSubTranTypeEventTypeAction(newRule);
            var ret = new List<TransactionEventRule>();
            foreach (var row in rules)
            {
                var item = LoadDetailsFromDataRow(row);
                if (item != null)
                    ret.Add(item);
            }

            return ret;
            
        }

        public static List<TransactionEventRule> GetRulesWithProperties(string tranType, string subTranType, string connectionString)
        {
            var rules = new List<TransactionEventRule>();
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            // One more properties query runs for each rule that is kept, so n usable rules cost n
            // + 1 data access calls.
            var eventRules = dataAccess.GetEventRules(tranType, subTranType);


            foreach (var rule in eventRules)
            {
                var ruleItem = LoadDetailsFromDataRow(rule);
                if (ruleItem != null)
                {
                    // The raw connection string is passed on because GetPropertiesForRule
                    // sanitizes it itself.
                    ruleItem.EventProperties = TransactionEventProperty.GetPropertiesForRule(ruleItem.TransactionEventRuleID, connectionString);
                    rules.Add(ruleItem);
                }
            }

            return rules;
        }

        
        #endregion
        private static TransactionEventRule LoadDetailsFromDataRow(TransactionEventRuleData rule)
        {
            if (rule != null)
            {
                var item = new TransactionEventRule
                {
                    EventAction = (TransactionEventActions) rule.Action,
                    EventType = (TransactionEventTypes) rule.EventType,
                    SubTransactionType = (rule.SubTranType) + "",
                    TransactionEventRuleID = rule.TransactionEventRuleID,
                    TransactionType = (rule.TranType) + ""
                };

                // Because null was turned into an empty string above, a rule with a null or empty
                // transaction type is rejected; TranType null becomes "" here and the method
                // returns null.
                if (!string.IsNullOrEmpty(item.TransactionType))
                    return item;
            }
            return null;
        }

    }
}
