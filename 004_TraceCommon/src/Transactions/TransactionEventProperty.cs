/*
 * Holds one stored event property whose PropertyValue is read as property bag XML, plus static
 * managers for that row. Each manager builds a TransactionEventsDataAccess over a sanitized
 * connection string and forwards a single call, keeping no state between calls. The two read
 * methods turn a null PropertyValue into an empty string before returning.
 */
using System.Collections.Generic;
using System.Linq;
using LandaRen.Core.Utilities;
using Trace.Common.Transactions.DataAccess;

namespace Trace.Common.Transactions
{
    public class TransactionEventProperty
    {
        #region Properties

        public int TransactionEventPropertyID { get; set; }
        public int TransactionEventRuleID { get; set; }
        public string PropertyValue { get; set; }

        #endregion

        #region Managers

        public TransactionEventPropertyBag GetPropertyBag()
        {
            // A new bag is built on each call, so the XML in PropertyValue is parsed again every
            // time.
            return new TransactionEventPropertyBag(PropertyValue);
        }

        public static void UpdateTransactionEventProperty(TransactionEventProperty property, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            dataAccess.UpdateTransactionEventProperty(property);
        }

        public static void InsertTransactionEventProperty(TransactionEventProperty property, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            dataAccess.InsertTransactionEventProperty(property);
        }

        public static void DeleteEventProperty(int propertyID, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            dataAccess.DeleteTransactionEventProperty(propertyID);
        }

        public static TransactionEventProperty GetPropertyByID(int ruleID, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            // The argument named ruleID is passed as the property's own id.
            var ret = dataAccess.GetPropertyById(ruleID);
            // Concatenating with an empty string turns a null PropertyValue into an empty string,
            // while any other value is unchanged.
            ret.PropertyValue = ret.PropertyValue + "";
            return ret;
        }
        
        public static List<TransactionEventProperty> GetPropertiesForRule(int ruleID, string connectionString)
        {
            var dataAccess = new TransactionEventsDataAccess(StringExtensions.SanitizeConnectionString(connectionString));
            var rules = dataAccess.GetPropertiesForRule(ruleID);
            // Select changes the same objects the data access returned, and ToList forces the
            // change to run here rather than later.
            return rules.Select(p =>
                {
                    p.PropertyValue = p.PropertyValue + "";
                    return p;
                }).ToList();

        }

        #endregion
    }
}
