using System;

namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// IsEmpty marks a placeholder for a missing capture certificate.
    /// </summary>
    [Serializable]
    public class PixCertDetails {
        /// <summary>
        /// Gets or sets the capture date.
        /// </summary>
        /// <value>
        /// The capture date.
        /// </value>
        public DateTime? CaptureDate { get; set; }
        /// <summary>
        /// Gets or sets the page count.
        /// </summary>
        /// <value>
        /// The page count.
        /// </value>
        public int PageCount { get; set; }
        /// <summary>
        /// Gets or sets the capture origin.
        /// </summary>
        /// <value>
        /// The capture origin.
        /// </value>
        public string CaptureOrigin { get; set; }
        /// <summary>
        /// Gets or sets the last name of the entered by.
        /// </summary>
        /// <value>
        /// The last name of the entered by.
        /// </value>
        public string EnteredByLastName { get; set; }
        /// <summary>
        /// Gets or sets the first name of the entered by.
        /// </summary>
        /// <value>
        /// The first name of the entered by.
        /// </value>
        public string EnteredByFirstName { get; set; }
        /// <summary>
        /// Gets or sets the demographic user identifier.
        /// </summary>
        /// <value>
        /// The demographic user identifier.
        /// </value>
        public string DemographicUserID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an empty cert.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is an empty cert; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty { get; set; }
    }
}
