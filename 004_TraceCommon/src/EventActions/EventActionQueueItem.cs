/*
 * Holds one row returned by EventActionsDataAccess.GetAll, which reads the EventActionQueue table
 * left-joined to work item and fax tables; Dapper fills each property from the column of the same
 * name or alias.
 */
using System;

namespace Trace.Common.EventActions
{
    public class EventActionQueueItem
    {
        public int Id { get; set; }

        public string EventName { get; set; }

        public DateTime EventTimestamp { get; set; }

        public string EventSourceApp { get; set; }

        public int? TargetTrackingNumber { get; set; }

        public string TargetUserId { get; set; }

        public string TargetTeamId { get; set; }
        /// <summary>
        /// The fax columns come from left joins, so they are null when no fax row matches.
        /// </summary>
        public string DestinationFaxNumber { get; set; }
        /// <summary>
        /// The query always selects an empty string here.
        /// </summary>
        public string DestinationName { get; set; }
        public string RemoteID { get; set; }
        public string RemoteIDDescription { get; set; }
        /// <summary>
        /// Taken from AldaVo.CreateDate; null when no AldaVo row matches.
        /// </summary>
        public DateTime? RecordDate { get; set; }

        public string ApplicationType { get; set; }
    }
}
