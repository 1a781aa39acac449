using System;
using System.Collections.Generic;
using Trace.Common.EventActions.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Common.EventActions
{
    /// <summary>
    /// Facade over EventActionsDataAccess for the event queue, subscriptions and trusted-domain
    /// checks.
    /// </summary>
    public class EventActions
    {
        public EventActions(Server server)
        {
            CurrentServer = server;
            this.DataAccess = new EventActionsDataAccess(CurrentServer);
        }

        private Server CurrentServer { get; set; }

        private EventActionsDataAccess DataAccess { get; set; }

        /// <summary>
        /// Adds a single user performed event to the queue. From the queue actions will be taken
        /// based on user subscriptions.
        /// </summary>
        /// <param name="eventName">Type of event that triggered the subscription audit.</param>
        /// <param name="eventSource">Application that initiated the subscription.</param>
        /// <param name="targetTrackingNumber">Tracking number of the work item that instigated the event.</param>
        /// <param name="targetUserId">User ID for the individual on the receiving end of the event.</param>
        /// <param name="targetTeamId">Team ID for the individual on the receiving end of the event.</param>
        public void TriggerEvent(string eventName, string eventSource, int? targetTrackingNumber, string targetUserId, string targetTeamId)
        {
            // A user target takes precedence, so any team id is dropped whenever a user id is
            // given.
            if (!string.IsNullOrEmpty(targetUserId))
            {
                // Only one target is stored: with both ids set, the event reaches the user alone.
                targetTeamId = null;
            }

            // Both ids may be null when neither is supplied; the row is still inserted.
            this.DataAccess.InsertEventQueueItem(eventName, eventSource, targetTrackingNumber, targetUserId, targetTeamId);
        }

        /// <summary>
        /// Gets all queued subscription events from the queue.
        /// </summary>
        /// <returns>List of event queue items.</returns>
        public List<EventActionQueueItem> GetAll()
        {
            // Returns every queued item ordered by event timestamp, oldest first.
            return this.DataAccess.GetAll();
        }

        /// <summary>
        /// Removes a subscription event from the queue.
        /// </summary>
        /// <param name="id">The subscription queue item ID.</param>
        public void Remove(int id)
        {
            // Removes the queued item whose id matches; an unknown id deletes nothing.
            this.DataAccess.Remove(id);
        }

        /// <summary>
        /// Gets subscribers for the team and the event type.
        /// </summary>
        /// <param name="eventName">The event type.</param>
        /// <param name="teamId">The team ID to target.</param>
        /// <returns>A list of subscriptions.</returns>
        public List<Subscription> GetEventSubscriptionsForTeam(string eventName, string teamId)
        {
            // Subscribers are found through the team's security-group membership.
            return this.DataAccess.GetEventSubscriptionsForTeam(eventName, teamId);
        }

        /// <summary>
        /// Gets subscribers for the user and the event type.
        /// </summary>
        /// <param name="eventName">The event type.</param>
        /// <param name="userId">The User ID to target.</param>
        /// <returns>A list of subscriptions.</returns>
        public List<Subscription> GetEventSubscriptionsForUser(string eventName, string userId)
        {
            return this.DataAccess.GetEventSubscriptionsForUser(eventName, userId);
        }

        /// <summary>
        /// Gets all subscriptions for a particular user.
        /// </summary>
        /// <param name="userId">The user ID to target.</param>
        /// <returns>A list of subscriptions.</returns>
        public List<Subscription> GetAllSubscriptionsForUser(string userId)
        {
            return this.DataAccess.GetAllSubscriptionsForUser(userId);
        }

        /// <summary>
        /// Deletes a single subscription for the specified user and event.
        /// </summary>
        /// <param name="id">Id of the subscription to be deleted.</param>
        public void DeleteSubscription(int id)
        {
            this.DataAccess.DeleteSubscription(id);
        }

        /// <summary>
        /// Creates a single subscription for the specified user and event type.
        /// </summary>
        /// <param name="userId">The user to be subscribed.</param>
        /// <param name="eventType">The event type to be subscribed to.</param>
        /// <param name="action">The method of notification, e.g. Email.</param>
        public void CreateSubscription(string userId, string eventType, string action)
        {
            this.DataAccess.CreateSubscription(userId, eventType, action);
        }

        /// <summary>
        /// Tells whether the given email address is in a trusted domain.
        /// </summary>
        /// <param name="address">The email address to check.</param>
        /// <returns>A flag stating whether or not the domain is trusted.</returns>
        public bool IsInTrustedDomain(string address)
        {
            // Null, empty or whitespace addresses are never trusted and cause no database call.
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }

            // The address is split on every "@", not just the last one.
            string[] addressPieces = address.Split(new string[] { "@" }, StringSplitOptions.None);

            // An address with no "@" is not trusted.
            if (addressPieces.Length < 2)
            {
                return false;
            }

            // Only the text between the first and second "@" is checked, so "a@b@c" checks "b".
            return this.DataAccess.IsInTrustedDomain(addressPieces[1]);
        }

        /// <summary>
        /// True only when the EventActions table exists in the database.
        /// </summary>
        public bool IsEventActionAvailable()
        {
            return this.DataAccess.IsEventActionAvailable();
        }
    }
}
