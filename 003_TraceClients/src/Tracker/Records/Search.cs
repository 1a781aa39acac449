/*
 * Provides the tracker's record-search entry points over a Server's two database connections, and
 * defines SearchQuery, the serializable description of one search. Almost every Search method
 * creates a fresh SearchDataAccess for a single call, against either AldavoDb (records, users,
 * teams, custom fields) or WeldeRioDb (saved search history and advanced-search SQL). Queries kept
 * in history are stored as Deflate-compressed BinaryFormatter bytes with a text description, and
 * DeserializeQuery turns those bytes back into a SearchQuery. SearchQuery builds its
 * human-readable description from its filters and time frame, and compares itself field by field
 * to spot identical searches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using LandaRen.Core.Servers;
using Trace.Clients.Tracker.Users;
using Trace.Clients.Tracker.Records.DataAccess;
using Trace.Clients.Tracker.Records.Models;
using Trace.Common.CustomFields;

namespace Trace.Clients.Tracker.Records
{

    /// <summary>
    /// Holds no state beyond the injected Server, so calls need no particular order and each one
    /// opens its own data-access object.
    /// </summary>
    public class Search
    {
        public Search(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        /// <summary>
        /// Supplies both connection strings; which database a method uses is fixed per method and
        /// is not chosen by the caller.
        /// </summary>
        private Server CurrentServer { get; }

        public List<QualityDataItem> QualitySearchForRecords(QualityQuery query)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.QualitySearchForRecords(query);
        }

        public bool HasPermissionsInWorklist(int traceUserId, int trackingNumber)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.HasPermissionsInWorklist(traceUserId, trackingNumber);
        }

        public List<QualityDataItem> QualitySearchForRecords(int trackingNumber, string userId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.QualitySearchForRecords(trackingNumber, userId);
        }

        public List<QualityReferenceDataItem> QualitySearchForReferenceRecords(QualityReferenceItemQuery query)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.QualitySearchForReferenceRecords(query);
        }

        /// <summary>
        /// Returns nothing to the caller: the data-access setup call, keyed by the query and the
        /// numeric user id, does all the work.
        /// </summary>
        public async Task AdvancedSearchAsync(SearchQuery query, int traceUserId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            await access.SetupAdvancedSearchTrackingResultsAsync(query, traceUserId);
        }

        /// <summary>
        /// Like AdvancedSearchAsync, this only triggers the data-access setup and hands back no
        /// results.
        /// </summary>
        public void SearchForFailedFaxes(string userId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            access.SetupSearchResultsForFailedFaxes(userId);
        }

        /// <summary>
        /// Reads the user's saved history from WeldeRioDb and returns slimmed copies carrying only
        /// the database id and description, not the full query.
        /// </summary>
        public async Task<Collection<SearchQuery>> GetSearchQueryHistoryAsync(string userId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.WeldeRioDb);
            List<SavedSearchItem> queryHistory = await access.GetSearchQueryHistoryAsync(userId);

            // Five is only the starting capacity; the list grows to fit however many history rows
            // are returned.
            List<SearchQuery> queryProjection = new List<SearchQuery>(5);

            foreach (SavedSearchItem saveItem in queryHistory)
            {
                // Entries saved without a description are rebuilt by decompressing the stored
                // query and describing it against AldavoDb, where the filter descriptions are
                // resolved. The new text is then written back, so the next read skips this step.
                if (string.IsNullOrEmpty(saveItem.SearchDescription))
                {
                    // Fix up the description
                    SearchQuery query = DeserializeQuery(saveItem.SearchEntry);
                    saveItem.SearchDescription = query.ToString(false, CurrentServer.AldavoDb);
                    access.UpdateSearchDescription(saveItem.TrackerSavedSearchID, saveItem.SearchDescription);
                }

                // Filters, dates and user fields are left unset; callers that need the full query
                // pass DatabaseId to GetRecentSearchQuery.
                SearchQuery projection = new SearchQuery()
                {
                    DatabaseId = saveItem.TrackerSavedSearchID,
                    SearchDescription = saveItem.SearchDescription
                };

                queryProjection.Add(projection);
            }

            return new Collection<SearchQuery>(queryProjection);
        }

        public string GetAdvancedSearchQuerySql(SearchQuery e)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.WeldeRioDb);
            // The second argument is passed through to the data-access layer unchanged.
            return access.GetAdvancedSearchSql(e, 1);
        }

        /// <summary>
        /// Loads one saved entry by id and rebuilds the full SearchQuery from its compressed bytes.
        /// </summary>
        public SearchQuery GetRecentSearchQuery(Guid searchId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.WeldeRioDb);
            SavedSearchItem searchItem = access.GetSearchQuery(searchId);
            return DeserializeQuery(searchItem.SearchEntry);
        }

        /// <summary>
        /// Reverses the encoding used by AddSearchToHistoryAsync and SaveUserSearchToHistory: bytes
        /// are inflated with Deflate, then read with BinaryFormatter. Input in any other format
        /// fails inside Deserialize or the cast.
        /// </summary>
        public static SearchQuery DeserializeQuery(byte[] query)
        {
            SearchQuery deserializedQuery;
            using (MemoryStream outputStream = new MemoryStream(query))
            {
                using (DeflateStream inputStream = new DeflateStream(outputStream, CompressionMode.Decompress))
                {
                    BinaryFormatter bF = new BinaryFormatter();
                    // Simple assembly style matches the style used when writing, so type lookup
                    // does not depend on the full assembly version.
                    bF.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    // Type resolution during reading goes through the binder supplied by
                    // BinaryFormatterHelper.
                    bF.Binder = new BinaryFormatterHelper();
                    deserializedQuery = (SearchQuery)bF.Deserialize(inputStream);
                }
            }

            return deserializedQuery;
        }

        /// <summary>
        /// Serializes and compresses the query, then stores it together with a plain-text
        /// description built against AldavoDb.
        /// </summary>
        public async Task AddSearchToHistoryAsync(string userId, SearchQuery query)
        {
            byte[] compressedSearch;
            BinaryFormatter bF = new BinaryFormatter();
            bF.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The DeflateStream must be disposed before ToArray is called. Disposing writes
                // the final compressed block, and reading the buffer earlier would give truncated
                // data that DeserializeQuery cannot inflate.
                using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress))
                {
                    bF.Serialize(deflateStream, query);
                }

                compressedSearch = memoryStream.ToArray();
            }

            SearchDataAccess access = new SearchDataAccess(CurrentServer.WeldeRioDb);
            await access.AddSearchToHistoryAsync(userId, compressedSearch, query.ToString(false, CurrentServer.AldavoDb));
        }

        /// <summary>
        /// Uses the same encoding as AddSearchToHistoryAsync, but runs synchronously and returns
        /// the Guid the data layer assigns to the saved entry.
        /// </summary>
        public Guid SaveUserSearchToHistory(string userId, SearchQuery query)
        {
            // The description is built before serialization; the ToString overload with a bool
            // throws for an unknown TimeFrame, in which case nothing is saved.
            string desc = query.ToString(false, CurrentServer.AldavoDb);
            byte[] compressedSearch;
            BinaryFormatter bF = new BinaryFormatter();
            bF.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress))
                {
                    bF.Serialize(deflateStream, query);
                }

                compressedSearch = memoryStream.ToArray();
            }

            SearchDataAccess access = new SearchDataAccess(CurrentServer.WeldeRioDb);
            return access.SaveUserSearchToHistory(userId, compressedSearch, desc);
        }

        /// <summary>
        /// Stores caller-supplied bytes unchanged. They must already be in the
        /// Deflate-plus-BinaryFormatter form, or GetRecentSearchQuery cannot read them back.
        /// </summary>
        public Guid SaveUserSearchToHistory(string userId, byte[] serializedQuery, string searchDescription)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.WeldeRioDb);
            return access.SaveUserSearchToHistory(userId, serializedQuery, searchDescription);
        }

        public List<CustomFieldItem> GetCustomFieldList(string userId)
        {
            // Custom fields come through TrackerClientCaching rather than a direct query against
            // the database.
            return TrackerClientCaching.GetCustomFields(userId, CurrentServer.AldavoDb);
        }

        /// <summary>
        /// Sorting defaults to ascending and the timezone offset defaults to null; both are passed
        /// to the data layer as given.
        /// </summary>
        public async Task<DataTable> GetUnifiedSearchResultsAsync(
            string userId, 
            int traceUserId, 
            bool isAscendingSort = true,
            int? timezoneOffset = null)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);

            return await access
                .GetUnifiedSearchResultsAsync(userId, traceUserId, isAscendingSort, timezoneOffset);
        }

        /// <summary>
        /// Maps a one-letter field-type code to FieldTypeEnum. Both "D" and "A" become Date, and
        /// any other code, including null, throws ArgumentOutOfRangeException.
        /// </summary>
        public static FieldTypeEnum GetAngularCustomFieldFormat(string type)
        {
            switch (type)
            {
                case "S":
                    return FieldTypeEnum.SSN;
                case "B":
                    return FieldTypeEnum.Boolean;
                case "N":
                    return FieldTypeEnum.Number;
                case "D":
                case "A":
                    return FieldTypeEnum.Date;
                case "T":
                    return FieldTypeEnum.Text;
                case "L":
                    return FieldTypeEnum.Dropdown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Reverse mapping to the one-letter code. Date and DateTime both give "D", so a round trip
        /// turns DateTime into Date: DateTime -&gt; "D" -&gt; Date. Values not listed throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetAngularCustomFieldFormat(FieldTypeEnum type)
        {
            switch (type)
            {
                case FieldTypeEnum.Text:
                    return "T";
                case FieldTypeEnum.Date:
                case FieldTypeEnum.DateTime:
                    return "D";
                case FieldTypeEnum.Boolean:
                    return "B";
                case FieldTypeEnum.SSN:
                    return "S";
                case FieldTypeEnum.Dropdown:
                    return "L";
                case FieldTypeEnum.Number:
                    return "N";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public Dictionary<string, string> GetSearchUsersList(string userId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.GetUserListValues(userId);
        }

        public Dictionary<string, string> GetSearchTeamsList(string userId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.GetTeamListValues(userId);
        }

        /// <summary>
        /// Builds a lookup of the user's custom fields for search pickers, keyed by field id and
        /// type and giving the field name.
        /// </summary>
        public Dictionary<string, string> GetSearchCustomFieldsList(string userId)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            var fields = TrackerClientCaching.GetCustomFields(userId, CurrentServer.AldavoDb);
            if (fields.Count > 0)
            {
                foreach (CustomFieldItem field in fields)
                {
                    // The key is FieldID, a semicolon, then FieldType, so field 12 of type T gives
                    // "12;T". Two fields producing the same key make Dictionary.Add throw.
                    result.Add(field.FieldID + ";" + field.FieldType, field.FieldName);
                }
            }

            return result;
        }

        public IEnumerable<(string Key, string Field)> GetSearchCustomFieldDropdownList(int fieldId)
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.GetDropdownListRows(fieldId);
        }

        public DataTable GetTranscriptionRecords()
        {
            SearchDataAccess access = new SearchDataAccess(CurrentServer.AldavoDb);
            return access.GetTranscriptionRecords();
        }
    }

    /// <summary>
    /// Marked Serializable because BinaryFormatter writes and reads whole instances for search
    /// history.
    /// </summary>
    [Serializable()]
    public class SearchQuery : IEqualityComparer<SearchQuery>, IEquatable<SearchQuery>
    {
        /// <summary>
        /// Null for a query that has not been loaded from history; the history projection fills it
        /// from TrackerSavedSearchID.
        /// </summary>
        public Guid? DatabaseId { get; set; }
        public string SearchDescription { get; set; }
        public bool IsOcrTextSearch { get; set; }
        public string UserID { get; set; }
        public string AccountID { get; set; }
        public string HomeTeamID { get; set; }
        public SearchRelativeTimeFrameEnum TimeFrame { get; set; }
        /// <summary>
        /// The begin and end dates are only shown in the description when TimeFrame is NotRelative.
        /// </summary>
        public DateTime SearchBeginDate { get; set; }
        public DateTime SearchEndDate { get; set; }
        public string[] SecurityGroups { get; set; }
        public FilterOption Filters { get; set; }

        public string ToString(string connectionString)
        {
            return ToString(false, connectionString);
        }

        /// <summary>
        /// Builds the description: a filter part (only when at least one filter exists), then
        /// "Records from", then the time frame. For example, LastWeek with no filters gives
        /// "Records from Last Week". The extended form uses the HTML filter description and wraps
        /// the time frame in strong tags.
        /// </summary>
        public string ToString(bool useExtendedDescription, string connectionString)
        {
            StringBuilder sb = new StringBuilder();

            if (Filters != null && Filters.FilterCount > 0)
            {
                if (useExtendedDescription)
                {
                    sb.Append(Filters.GetFilterDescriptionHtml(connectionString));
                    sb.Append(" <em>using</em> Records from ");
                }
                else
                {
                    sb.Append(Filters.GetFilterDescription(connectionString));
                    sb.Append(" using Records from ");
                }
            }
            else
            {
                sb.Append("Records from ");
            }

            if (useExtendedDescription)
            {
                sb.Append("<strong>");
            }

            switch (TimeFrame)
            {
                case SearchRelativeTimeFrameEnum.NotRelative:
                    // An absolute range is shown as two dates in MM/dd/yyyy HH:mm form, joined by
                    // "to".
                    sb.Append(SearchBeginDate.ToString("MM/dd/yyyy HH:mm"));
                    sb.Append(useExtendedDescription ? "</b> to <b>" : " to ");
                    sb.Append(SearchEndDate.ToString("MM/dd/yyyy HH:mm"));
                    break;
                case SearchRelativeTimeFrameEnum.TodayOnly:
                    sb.Append("Today");
                    break;
                case SearchRelativeTimeFrameEnum.LastDay:
                    sb.Append("Last Day");
                    break;
                case SearchRelativeTimeFrameEnum.LastThreeDays:
                    sb.Append("Last 3 Days");
                    break;
                case SearchRelativeTimeFrameEnum.LastWeek:
                    sb.Append("Last Week");
                    break;
                case SearchRelativeTimeFrameEnum.LastTwoWeeks:
                    sb.Append("Last 2 Weeks");
                    break;
                case SearchRelativeTimeFrameEnum.LastThirtyDays:
                    sb.Append("Last 30 Days");
                    break;
                case SearchRelativeTimeFrameEnum.LastSixtyDays:
                    sb.Append("Last 60 Days");
                    break;
                case SearchRelativeTimeFrameEnum.LastNinetyDays:
                    sb.Append("Last 90 Days");
                    break;
                case SearchRelativeTimeFrameEnum.LastOneEightyDays:
                    sb.Append("Last 180 Days");
                    break;
                case SearchRelativeTimeFrameEnum.LastYear:
                    sb.Append("Last Year");
                    break;
                case SearchRelativeTimeFrameEnum.Last18Months:
                    sb.Append("Last 18 Months");
                    break;
                case SearchRelativeTimeFrameEnum.AtAnyTime:
                    sb.Append("Any Time");
                    break;
                default:
                    // Any TimeFrame value without a case here aborts the description, and with it
                    // any save that needs one.
                    throw new ArgumentOutOfRangeException(TimeFrame.ToString(), "Unexpected timeframe specified");
            }

            if (useExtendedDescription)
            {
                sb.Append("</strong>");
            }

            return sb.ToString();
        }

        public bool Equals(SearchQuery other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Both arguments are dereferenced, so neither may be null. Checks run in stages and each
        /// stage runs only while the result is still true: the parameterless ToString results
        /// compared ordinally, then user, account, time frame and dates, then security groups, then
        /// filters. HomeTeamID, IsOcrTextSearch, DatabaseId and SearchDescription are not compared.
        /// </summary>
        public bool Equals(SearchQuery x, SearchQuery y)
        {
            bool equal = string.CompareOrdinal(x.ToString(), y.ToString()) == 0;
            if (equal)
            {
                if (x.UserID != y.UserID) equal = false;
                if (x.AccountID != y.AccountID) equal = false;
                if (x.TimeFrame != y.TimeFrame) equal = false;
                if (x.SearchBeginDate != y.SearchBeginDate) equal = false;
                if (x.SearchEndDate != y.SearchEndDate) equal = false;
            }

            // If either array is null, the queries match only when both are null.
            if (equal && (x.SecurityGroups == null || y.SecurityGroups == null)) equal = x.SecurityGroups == y.SecurityGroups;

            if (equal && x.SecurityGroups != null && y.SecurityGroups != null)
            {
                // Groups are compared position by position, so the same groups in a different
                // order count as different.
                if (x.SecurityGroups.Length != y.SecurityGroups.Length) equal = false;
                if (equal)
                {
                    for (int i = 0; i < x.SecurityGroups.Length; i++)
                    {
                        if (string.CompareOrdinal(x.SecurityGroups[i], y.SecurityGroups[i]) != 0) equal = false;
                    }
                }
            }

            // Filters follow the same rule: a null on one side matches only a null on the other.
            if (equal && (x.Filters == null || y.Filters == null)) equal = x.Filters == y.Filters;

            if (equal && x.Filters != null && y.Filters != null)
            {
                if (x.Filters.IsFiltered != y.Filters.IsFiltered) equal = false;
                if (equal && x.Filters.IsInclusive != y.Filters.IsInclusive) equal = false;
                if (equal && x.Filters.FilterCount != y.Filters.FilterCount) equal = false;

                if (equal)
                {
                    // Filters are compared by index: category first, then the custom field id when
                    // both are custom fields, then the filter's own description without a
                    // connection string. The first difference ends the loop.
                    for (int i = 0; i < x.Filters.FilterCount; i++)
                    {
                        if (x.Filters[i].Category != y.Filters[i].Category)
                        {
                            equal = false;
                            break;
                        }

                        if (x.Filters[i].Category == y.Filters[i].Category &&
                           x.Filters[i].Category == StandardSearchFieldTypeEnum.CustomField &&
                           x.Filters[i].CustomFieldID != y.Filters[i].CustomFieldID)
                        {
                            equal = false;
                            break;
                        }

                        if (string.CompareOrdinal(x.Filters[i].GetFilterDescription(null), y.Filters[i].GetFilterDescription(null)) != 0)
                        {
                            equal = false;
                            break;
                        }
                    }
                }
            }

            if (equal && x.UserID != y.UserID) equal = false;

            return equal;
        }

        /// <summary>
        /// Every SearchQuery produces the same hash, taken from its lower-cased type name, so
        /// hashed collections separate queries only through Equals.
        /// </summary>
        public int GetHashCode(SearchQuery obj)
        {
            return obj.GetType().ToString().ToLower().GetHashCode();
        }

        /// <summary>
        /// A null user changes nothing. Team, account and groups are copied only when the user has
        /// an Account, and groups only when the account has some, so existing values otherwise stay
        /// as they were. ToArray gives the query its own array of the groups.
        /// </summary>
        public void UpdateWithCurrentUser(User currentUser)
        {
            if (currentUser != null)
            {
                UserID = currentUser.UserID;
                if (currentUser.Account != null)
                {
                    HomeTeamID = currentUser.Account.HomeTeam;
                    AccountID = currentUser.Account.AccountNumber;
                    if (currentUser.Account.SecurityGroups != null)
                    {
                        SecurityGroups = currentUser.Account.SecurityGroups.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// A null, empty or whitespace id changes nothing. Groups and team are read from the Aldavo
        /// connection and the account number from the WelderRio connection, all through
        /// TrackerClientCaching. SecurityGroups keeps its previous value when the cache returns
        /// null.
        /// </summary>
        public void UpdateWithCurrentUser(string userId, string aldavoConnection, string welderioConnection)
        {
            if (!string.IsNullOrWhiteSpace(userId))
            {
                UserID = userId;
                string[] usersSecurityGroups = TrackerClientCaching.GetUserSecurityGroups(userId, aldavoConnection);
                HomeTeamID = TrackerClientCaching.GetUserTeam(userId, aldavoConnection);
                AccountID = TrackerClientCaching.GetUserAccountNumber(userId, welderioConnection);
                if (usersSecurityGroups != null)
                {
                    SecurityGroups = usersSecurityGroups;
                }
            }
        }
    }
}
