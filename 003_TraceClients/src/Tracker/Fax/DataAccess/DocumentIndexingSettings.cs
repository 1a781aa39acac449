using System;

namespace Trace.Clients.Tracker.Fax.DataAccess
{
    /// <summary>
    /// Defines the document indexing line settings object.
    /// </summary>
    [Serializable]
    public class DocumentIndexingSettings
    {
        public bool Active { get; set; }
        public bool AllowHl7Indexing { get; set; }
    }
}
