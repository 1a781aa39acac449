namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// A general-purpose string pair. Both values may be null.
    /// </summary>
    public class NameValueItem {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }
    }
}
