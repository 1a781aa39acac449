/*
 * Serializable pair of a remote ID and its description.
 */
using System;

namespace Trace.Clients.Tracker.Admin.Models
{
    [Serializable]
    public class RemoteIdItem
    {
        public string RemoteID { get; set; }
        public string Description { get; set; }
    }
}
