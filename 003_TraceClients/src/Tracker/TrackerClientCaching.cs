/*
 * Keeps per-process copies of saved tracker searches and of a user's custom fields, security
 * groups, team and account number in MemoryCache.Default. Each entry expires five minutes after it
 * is stored, so repeated lookups within that window skip the database. The per-user getters go
 * through GetOrAdd, which calls the given loader only on a miss. Saved searches are read and
 * written by separate Get and Set calls that the caller has to pair. Each kind of entry has its
 * own key prefix followed by the user id or search id, so kinds never collide.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using Trace.Clients.Tracker.Patients.DataAccess;
using Trace.Clients.Tracker.Records;
using Trace.Clients.Tracker.Records.Models;
using Trace.Clients.Tracker.Users.DataAccess;

namespace Trace.Clients.Tracker
{
    /// <summary>
    /// Short-lived in-process cache of saved searches and per-user lookups the Tracker repeats on
    /// every search.
    /// </summary>
    public static class TrackerClientCaching
    {
        private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// A null from load is returned but not stored, so a user with no value is queried again on
        /// every call. An entry under the key that is not a T also counts as a miss and gets
        /// overwritten.
        /// </summary>
        private static T GetOrAdd<T>(string key, Func<T> load) where T : class
        {
            if (MemoryCache.Default.Get(key) is T cached)
            {
                return cached;
            }

            var value = load();
            if (value != null)
            {
                MemoryCache.Default.Set(key, value, DateTimeOffset.Now.Add(CacheLifetime));
            }

            return value;
        }

        /// <summary>
        /// A miss returns (false, null). The caller then loads the search itself and stores it with
        /// SetSavedTrackerSearch, which restarts the five-minute lifetime.
        /// </summary>
        public static (bool, SearchQuery) GetSavedTrackerSearch(Guid trackerSavedSearchId)
        {
            var searchQuery = MemoryCache.Default.Get("TrackerSavedSearch:" + trackerSavedSearchId) as SearchQuery;
            return (searchQuery != null, searchQuery);
        }

        public static void SetSavedTrackerSearch(Guid trackerSavedSearchId, SearchQuery searchQuery)
        {
            MemoryCache.Default.Set("TrackerSavedSearch:" + trackerSavedSearchId, searchQuery, DateTimeOffset.Now.Add(CacheLifetime));
        }

        public static List<CustomFieldItem> GetCustomFields(string userId, string aldavoConnection)
        {
            return GetOrAdd("TrackerCustomFields:" + userId, () => new PatientsDataAccess(aldavoConnection).GetCustomFieldList(userId));
        }

        public static string[] GetUserSecurityGroups(string userId, string aldavoConnection)
        {
            return GetOrAdd("TrackerSecurityGroups:" + userId, () => new UserDataAccess(aldavoConnection).GetUserSecurityGroups(userId));
        }

        public static string GetUserTeam(string userId, string aldavoConnection)
        {
            // Only the Team part of the tuple is cached. A user whose team comes back null is
            // looked up again on the next call.
            return GetOrAdd("TrackerUserTeam:" + userId, () => new UserDataAccess(aldavoConnection).GetUserTeamAndHospital(userId).Team);
        }

        public static string GetUserAccountNumber(string userId, string welderioConnection)
        {
            return GetOrAdd("TrackerUserAccountNumber:" + userId, () => new UserDataAccess(welderioConnection).GetUserAccountNumber(userId));
        }
    }
}
