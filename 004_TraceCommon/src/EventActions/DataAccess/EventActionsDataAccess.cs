using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Servers;

namespace Trace.Common.EventActions.DataAccess
{
    /// <summary>
    /// Contains all the data access methods for the Event Action engine.
    /// </summary>
    public class EventActionsDataAccess
    {
        /// <summary>
        /// Every method opens its own connection to the server's AldavoDb.
        /// </summary>
        public EventActionsDataAccess(Server server)
        {
            CurrentServer = server;
        }

        private Server CurrentServer { get; set; }

        /// <summary>
        /// Inserts a new event item in the queue.
        /// </summary>
        /// <param name="eventName">Type of event that triggered the subscription audit.</param>
        /// <param name="eventSource">Application that initiated the subscription.</param>
        /// <param name="targetTrackingNumber">Tracking number of the work item that instigated the event.</param>
        /// <param name="targetUserId">User ID for the individual on the receiving end of the event.</param>
        /// <param name="targetTeamId">Team ID for the individual on the receiving end of the event.</param>
        public void InsertEventQueueItem(string eventName, string eventSource, int? targetTrackingNumber, string targetUserId, string targetTeamId)
        {
            // EventTimestamp is not supplied here, so its value comes from the table definition.
            string query = @"INSERT INTO [EventActionQueue] ([EventName], [EventSourceApp], [TargetTrackingNumber], [TargetUserId], [TargetTeamId]) VALUES(@eventName, @eventSource, @targetTrackingNumber, @targetUserId, @targetTeamId)";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                conn.Execute(query, new { eventName, eventSource, targetTrackingNumber, targetUserId, targetTeamId });
            }
        }

        /// <summary>
        /// Gets all queued subscription events from the queue.
        /// </summary>
        /// <returns>List of event queue items.</returns>
        public List<EventActionQueueItem> GetAll()
        {
            // A tracking number with several FC_FaxItems rows returns one queue item per fax row,
            // so Ids can repeat.
            string query = @"SELECT eaq.Id, eaq.EventName, eaq.EventTimestamp, eaq.EventSourceApp, eaq.TargetTrackingNumber, eaq.TargetUserId, eaq.TargetTeamId, FC_FaxItems.DestFaxNo AS DestinationFaxNumber, '' AS DestinationName, FC_FaxItems.RemoteID AS RemoteID, FC_RemoteID.Description AS RemoteIDDescription, AldaVo.CreateDate AS RecordDate, Aldavo.TranType as ApplicationType 
                             FROM [EventActionQueue] eaq
                             LEFT JOIN AldaVo AS AldaVo 
		                                                        ON eaq.TargetTrackingNumber = AldaVo.TrackNo
                             LEFT JOIN FC_FaxItems AS FC_FaxItems 
		                                                        ON eaq.TargetTrackingNumber = FC_FaxItems.TrackNo
                             LEFT JOIN FC_RemoteID AS FC_RemoteID 
		                                                        ON FC_FaxItems.RemoteID = FC_RemoteID.RemoteID
                             ORDER BY EventTimestamp";
            
            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                // Buffered, so all rows are read before the connection closes.
                return conn.Query<EventActionQueueItem>(query, buffered: true).ToList();
            }
        }

        /// <summary>
        /// Removes a subscription event from the queue.
        /// </summary>
        /// <param name="id">The subscription queue item ID.</param>
        public void Remove(int id)
        {
            string query = @"DELETE FROM [EventActionQueue] WHERE [Id] = @id";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                conn.Execute(query, new { id });
            }
        }

        /// <summary>
        /// Gets subscribers for the team and the event type.
        /// </summary>
        /// <param name="eventName">The event type.</param>
        /// <param name="teamId">The team ID to target.</param>
        /// <returns>A list of subscriptions.</returns>
        public List<Subscription> GetEventSubscriptionsForTeam(string eventName, string teamId)
        {
            // GROUP BY over every selected column removes duplicates when a user belongs to
            // several of the team's security groups.
            string query = @"SELECT ea.Id, ea.[Action], ea.UserId, r.FirstName, r.LastName, r.EmailAddr AS Email1, r.AlphaPageEmail AS Email2, r.TextMessageEmail AS Email3, ea.EventType
                             FROM TeamSecGroup tsg
                             INNER JOIN SecGroupMembers sgm ON tsg.SecGroupID = sgm.SecGroupID
                             INNER JOIN [EventActions] ea ON sgm.RHA_ID = ea.UserID
                             INNER JOIN RHA r ON ea.UserID = r.RHA_ID
                             WHERE tsg.Team = @teamId AND ea.EventType = @eventName
                             GROUP BY ea.Id, ea.[Action], ea.UserID, r.FirstName, r.LastName, r.EmailAddr, r.AlphaPageEmail, r.TextMessageEmail, ea.EventType";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                // Parameter names must match @eventName and @teamId in the query.
                return conn.Query<Subscription>(query, new { eventName, teamId }, buffered: true).ToList();
            }
        }

        /// <summary>
        /// Gets subscribers for the user and the event type.
        /// </summary>
        /// <param name="eventName">The event type.</param>
        /// <param name="userId">The User ID to target.</param>
        /// <returns>A list of subscriptions.</returns>
        public List<Subscription> GetEventSubscriptionsForUser(string eventName, string userId)
        {
            // Subscriptions whose user has no RHA row are excluded by the inner join.
            string query = @"SELECT ea.Id, ea.[Action], ea.UserID, r.FirstName, r.LastName, r.EmailAddr AS Email1, r.AlphaPageEmail AS Email2, r.TextMessageEmail AS Email3, ea.EventType
                             FROM [EventActions] ea
                             INNER JOIN RHA r ON ea.UserID = r.RHA_ID
                             WHERE ea.UserID = @userId AND ea.EventType = @eventName
                             GROUP BY ea.Id, ea.[Action], ea.UserID, r.FirstName, r.LastName, r.EmailAddr, r.AlphaPageEmail, r.TextMessageEmail, ea.EventType";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                return conn.Query<Subscription>(query, new { eventName, userId }, buffered: true).ToList();
            }
        }

        /// <summary>
        /// Gets all subscriptions for a particular user.
        /// </summary>
        /// <param name="userId">The user ID to target.</param>
        /// <returns>A list of subscriptions.</returns>
        public List<Subscription> GetAllSubscriptionsForUser(string userId)
        {
            // Same as the per-event query but without the event-type filter.
            string query = @"SELECT ea.Id, ea.[Action], ea.UserID, r.FirstName, r.LastName, r.EmailAddr AS Email1, r.AlphaPageEmail AS Email2, r.TextMessageEmail AS Email3, ea.EventType
                             FROM [EventActions] ea
                             INNER JOIN RHA r ON ea.UserID = r.RHA_ID
                             WHERE ea.UserID = @userId
                             GROUP BY ea.Id, ea.[Action], ea.UserID, r.FirstName, r.LastName, r.EmailAddr, r.AlphaPageEmail, r.TextMessageEmail, ea.EventType";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                return conn.Query<Subscription>(query, new { userId }, buffered: true).ToList();
            }
        }

        /// <summary>
        /// Deletes a single subscription for the specified user and event.
        /// </summary>
        /// <param name="id">Id of the subscription to be deleted.</param>
        public void DeleteSubscription(int id)
        {
            string query = @"DELETE FROM [EventActions] WHERE [Id] = @id";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                conn.Execute(query, new { id });
            }
        }

        /// <summary>
        /// Tells whether the given email domain is in a trusted domain.
        /// </summary>
        /// <param name="domain">The email domain to check.</param>
        /// <returns>A flag stating whether or not the domain is trusted.</returns>
        public bool IsInTrustedDomain(string domain)
        {
            // Calls FC_Blacklist_ItemExists with WLType 3; any count above zero counts as trusted.
            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
                return conn.ExecuteScalar<int>("FC_Blacklist_ItemExists", new { WLItem = domain, WLType = 3 }, commandType: System.Data.CommandType.StoredProcedure) > 0;
        }

        /// <summary>
        /// Used to determine the availability of the Event Action functionality.
        /// </summary>
        /// <returns></returns>
        public bool IsEventActionAvailable()
        {
            // Checks only the dbo schema, so an EventActions table under another schema gives 0.
            var query = @"
                IF (EXISTS (SELECT * 
                 FROM INFORMATION_SCHEMA.TABLES 
                 WHERE TABLE_SCHEMA = 'dbo' 
                 AND  TABLE_NAME = 'EventActions'))
    SELECT 1
ELSE
	SELECT 0";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                // Opened explicitly here; Dapper would also open it when needed.
                conn.Open();
                // Single() expects exactly one row, which the IF/ELSE always returns.
                return conn.Query<bool>(query, buffered: true, commandType: System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Creates a single subscription for the specified user and event type.
        /// </summary>
        /// <param name="userId">The user to be subscribed.</param>
        /// <param name="eventType">The event type to be subscribed to.</param>
        /// <param name="action">The method of notification, e.g. Email.</param>
        public void CreateSubscription(string userId, string eventType, string action)
        {
            // No duplicate check here, so repeated calls insert repeated subscriptions.
            string query = @"INSERT INTO [EventActions] ([EventType], [Action], [UserID]) VALUES(@eventType, @action, @userId)";

            using (var conn = new SqlConnection(CurrentServer.AldavoDb))
            {
                conn.Execute(query, new { eventType, action, userId });
            }
        }
    }
}
