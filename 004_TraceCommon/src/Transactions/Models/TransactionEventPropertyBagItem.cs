namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// There is no parameterless constructor, so serializers that need one cannot build this type.
    /// </summary>
    public class TransactionEventPropertyBagItem {

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionEventPropertyBagItem" /> class.
        /// </summary>
        /// <param name="propertyType">Type of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        public TransactionEventPropertyBagItem(string propertyType, string propertyValue) {
            // The values are stored as given, with no checks, and null is allowed.
            PropertyType = propertyType;
            PropertyValue = propertyValue;
        }
        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        /// <value>
        /// The type of the property.
        /// </value>
        public string PropertyType { get; set; }
        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>
        /// The property value.
        /// </value>
        public string PropertyValue { get; set; }
    }
}
