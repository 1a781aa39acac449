namespace Trace.Common.Clients
{
    /// <summary>
    /// Holds the credentials exchanged for a user: the user ID, the current and new pass phrase,
    /// and a security token.
    /// </summary>
    public class UserToken
    {
        /// <summary>
        /// Gets or sets the user unique identifier.
        /// </summary>
        /// <value>
        /// The user unique identifier.
        /// </value>
        public string UserID { get; set; }

        /// <summary>
        /// Gets or sets the pass phrase.
        /// </summary>
        /// <value>
        /// The pass phrase.
        /// </value>
        public string PassPhrase { get; set; }

        /// <summary>
        /// Gets or sets the new pass phrase.
        /// </summary>
        /// <value>
        /// The new pass phrase.
        /// </value>
        public string NewPassPhrase { get; set; }

        /// <summary>
        /// Gets or sets the security token.
        /// </summary>
        /// <value>
        /// The security token.
        /// </value>
        public string SecurityToken { get; set; }
    }
}
