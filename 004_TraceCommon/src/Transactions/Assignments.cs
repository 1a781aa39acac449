/*
 * Routes assignment work on tracking numbers to AssignmentDataAccess and
 * AssignmentFavoritesDataAccess. Both are created once in the constructor and reused by every
 * call. Blank user and group IDs are turned into null before they reach data access. Favourites
 * pass IDs through unchanged. Only CreateAssignment with a user fires an EventActions
 * "IndividualAssignment" event, after the assignment is written.
 */
using System.Collections.Generic;

using LandaRen.Core;
using LandaRen.Core.Servers;

using Trace.Common.EventActions;
using Trace.Common.Transactions.DataAccess;
using Trace.Common.Transactions.Models;

namespace Trace.Common.Transactions
{
    /// <summary>
    /// Both data access objects and the event triggers use CurrentServer.AldavoDb, so one
    /// Assignments instance works against a single database.
    /// </summary>
    public class Assignments
    {
        //Constructor
        //All assignments should be routed through this object
        public Assignments(Server curServer)
        {
            // Kept so that CreateAssignment can build EventActions against the same server later.
            CurrentServer = curServer;
            AssignmentDataAccess = new AssignmentDataAccess(CurrentServer.AldavoDb);
            FavoritesDataAccess = new AssignmentFavoritesDataAccess(CurrentServer.AldavoDb);
        }

        //Data Access Properties
        protected AssignmentDataAccess AssignmentDataAccess { get; set; }
        protected Server CurrentServer { get; set; }
        protected AssignmentFavoritesDataAccess FavoritesDataAccess { get; set; }

        public void CreateAssignment(int trackingNumber, string userId, string groupId)
        {
            // Whitespace or empty IDs become null. For example, CreateAssignment(5, " ", "G1")
            // stores only the group and fires no event.
            userId = string.IsNullOrWhiteSpace(userId) ? null : userId;
            groupId = string.IsNullOrWhiteSpace(groupId) ? null : groupId;

            this.AssignmentDataAccess.CreateAssignment(trackingNumber, userId, groupId);

            // The event is raised only after the write returns, so an exception from
            // CreateAssignment means no event. A group-only assignment never triggers it.
            if (userId != null)
            {
                var eventActions = new Trace.Common.EventActions.EventActions(CurrentServer);
                eventActions.TriggerEvent("IndividualAssignment", "!ALL", trackingNumber, userId, null);
            }
        }

        /// <summary>
        /// Unlike the assignment methods, blank IDs are passed through as given.
        /// </summary>
        public void CreateFavorite(string userId, string teamId, string assignmentUserId, string assignmentGroupId)
        {
            this.FavoritesDataAccess.CreateAssignmentFavorite(userId, teamId, assignmentUserId, assignmentGroupId);
        }

        public void DeleteTrackingNumber(int trackingNumber)
        {
            this.AssignmentDataAccess.DeleteTrackingNumber(trackingNumber);
        }

        public void DeleteAssignedUser(int trackingNumber, string userId)
        {
            // A blank userId reaches DeleteAssignedUser as null rather than as an empty string.
            userId = string.IsNullOrWhiteSpace(userId) ? null : userId;

            this.AssignmentDataAccess.DeleteAssignedUser(trackingNumber, userId);
        }

        public void DeleteAssignedGroup(int trackingNumber, string groupId)
        {
            // A blank groupId is normalized to null the same way as in CreateAssignment.
            groupId = string.IsNullOrWhiteSpace(groupId) ? null : groupId;

            this.AssignmentDataAccess.DeleteAssignedGroup(trackingNumber, groupId);
        }

        public void DeleteFavorite(int assignmentFavoriteId)
        {
            this.FavoritesDataAccess.DeleteAssignmentFavorite(assignmentFavoriteId);
        }

        public List<AssignmentFavoritesDetails> GetAssignmentFavorites(string userId, string teamId)
        {
            return this.FavoritesDataAccess.GetAssignmentFavoritesByUserAndTeam(userId, teamId);
        }

        public List<AssignmentDetails> GetAssignmentsForTrackingNumber(int trackingNumber)
        {
            return this.AssignmentDataAccess.GetAssignmentByTrackingNumber(trackingNumber);
        }

        public string GetUserName(string userId)
        {
            return this.AssignmentDataAccess.GetUserName(userId);
        }

        public string GetGroupName(string groupId)
        {
            return this.AssignmentDataAccess.GetGroupName(groupId);
        }
    }
}
