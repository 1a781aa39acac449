namespace Trace.Integration.Audio.Interfaces.Engage
{
    /// <summary>
    /// General utility methods for Engage.
    /// </summary>
    public static class Utilities_Engage
    {
        /// <summary>
        /// The connection string key for the configuration variable
        /// </summary>
        public const string ENGAGE_CONNECTION_STRING = "ENGAGE_CONNECTION_STRING";

        /// <summary>
        /// The default value for our Engage connection string
        /// </summary>
        public const string ENGAGE_CONNECTION_STRING_DEFAULT = "";

        /// <summary>
        /// The URL key for the configuration variable
        /// </summary>
        public const string ENGAGE_URL = "ENGAGE_URL";

        /// <summary>
        /// The default value for our Engage URL
        /// </summary>
        public const string ENGAGE_URL_DEFAULT = "";
    }
}
