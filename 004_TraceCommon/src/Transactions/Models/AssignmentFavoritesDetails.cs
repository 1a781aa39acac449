using System;

namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// A user's saved assignment target, pointing at a user, a group or both.
    /// </summary>
    [Serializable]
    public class AssignmentFavoritesDetails {
        /// <summary>
        /// Gets or sets the assignment favorite identifier.
        /// </summary>
        /// <value>
        /// The assignment favorite identifier.
        /// </value>
        public int AssignmentFavoriteID { get; set; }
        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public String UserID { get; set; }
        /// <summary>
        /// Gets or sets the custom server identifier.
        /// </summary>
        /// <value>
        /// The custom server identifier.
        /// </value>
        public String TeamID { get; set; }
        /// <summary>
        /// Gets or sets the assignment user identifier.
        /// </summary>
        /// <value>
        /// The assignment user identifier.
        /// </value>
        public String AssignmentUserID { get; set; }
        /// <summary>
        /// Gets or sets the assignment group identifier.
        /// </summary>
        /// <value>
        /// The assignment group identifier.
        /// </value>
        public String AssignmentGroupID { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name { get; set; }
    }
}
