using System;

namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// Holds just completion state and status. IsEmpty marks a placeholder.
    /// </summary>
    [Serializable]
    public class SelfCertDetails {

        /// <summary>
        /// Gets or sets a value indicating whether this instance is complete.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        public bool IsComplete { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an empty cert.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is an empty cert; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty { get; set; }
    }
}
