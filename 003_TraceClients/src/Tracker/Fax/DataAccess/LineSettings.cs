using System;

namespace Trace.Clients.Tracker.Fax.DataAccess
{
    /// <summary>
    /// Defines the line settings object.
    /// </summary>
    [Serializable]
    public class LineSettings
    {
        /// <summary>
        /// Null when the JSON has no such object, which the indexing flags read as false.
        /// </summary>
        public DocumentIndexingSettings DocumentIndexingSettings { get; set; }
    }
}
