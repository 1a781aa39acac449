using System;

namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// IsEmpty marks a placeholder that stands for a missing form record.
    /// </summary>
    [Serializable]
    public class FormsDetails {
        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>
        /// The create date.
        /// </value>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// Gets or sets the page count.
        /// </summary>
        /// <value>
        /// The page count.
        /// </value>
        public int PageCount { get; set; }
        /// <summary>
        /// Gets or sets the first name of the entered by.
        /// </summary>
        /// <value>
        /// The first name of the entered by.
        /// </value>
        public string EnteredByFirstName { get; set; }
        /// <summary>
        /// Gets or sets the last name of the entered by.
        /// </summary>
        /// <value>
        /// The last name of the entered by.
        /// </value>
        public string EnteredByLastName { get; set; }
        /// <summary>
        /// Gets or sets the demographic user identifier.
        /// </summary>
        /// <value>
        /// The demographic user identifier.
        /// </value>
        public string DemographicUserID { get; set; }
        /// <summary>
        /// Gets or sets the name of the form.
        /// </summary>
        /// <value>
        /// The name of the form.
        /// </value>
        public string FormName { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is an empty certification.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty { get; set; }
    }
}
