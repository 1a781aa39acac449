/*
 * Parses property bag XML into a list of typed items. The constructor parses at once, so bad XML
 * fails when the bag is built. Each matching property element adds one item made from its type
 * attribute and its text.
 */
using System.Collections.Generic;
using System.Xml;
using Trace.Common.Transactions.Models;

namespace Trace.Common.Transactions
{
    public class TransactionEventPropertyBag
    {
        private const string PropertyPath = "/propertyBag/property";
        
        public TransactionEventPropertyBag(string propertyBagXml)
        {
            Properties = new List<TransactionEventPropertyBagItem>();
            DeserializePropertyBag(propertyBagXml);
        }

        public List<TransactionEventPropertyBagItem> Properties { get; private set; }

        private void DeserializePropertyBag(string propertyBagXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(propertyBagXml);
            // The path is absolute, so only property elements directly under a root propertyBag
            // match: <propertyBag><property type="x">5</property></propertyBag> yields one item
            // ("x", "5").
            var nodes = doc.SelectNodes(PropertyPath);
            if (nodes != null)
                foreach (XmlNode node in nodes)
                {
                    var val = node.InnerText;
                    if (node.Attributes != null)
                    {
                        var type = node.Attributes["type"].Value;
                        Properties.Add(new TransactionEventPropertyBagItem(type, val));
                    }
                }
        }
    }
}
