/*
 * Runs the tracker's record searches and their lookups against SQL Server through Dapper. Each
 * public method opens its own connection from the connection string sanitized in the constructor,
 * so calls share no state beyond that string and the server settings read from GlobalVar. The
 * advanced search first resolves a date range, then builds a statement from RecordFilterHelper
 * fragments, while a SearchParameterHelper gathers every parameter value; running it rewrites the
 * caller's rows in the search results table. The unified and reporting paths pivot the user's
 * custom fields into a CTE, a select list and a join clause, then load the combined query into a
 * DataTable. The remaining methods wrap single stored procedures for dropdowns, saved searches and
 * quality records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Trace.Clients.Helpers;
using Trace.Clients.Tracker.Records.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Records.DataAccess
{
    /// <summary>
    /// Holds no state beyond the sanitized connection string. Every method creates and disposes its
    /// own SqlConnection, so instances can be reused across calls in any order.
    /// </summary>
    public class SearchDataAccess
    {
        /// <summary>
        /// The connection string is sanitized once here, and every method below uses only the
        /// sanitized value.
        /// </summary>
        public SearchDataAccess(string connection)
        {
            ConnectionString = StringExtensions.SanitizeConnectionString( connection );
        }
        private string ConnectionString { get; }

        /// <summary>
        /// Only the stored procedure's side effects matter here, because nothing is read back.
        /// DateTime.Today has a time of 00:00, so with FailedFaxCheckDaysBack set to 3 the FaxDate
        /// is midnight three days before today.
        /// </summary>
        public void SetupSearchResultsForFailedFaxes(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);

            conn.Execute( "FailedFaxList_SetBaseSearch", new
            {
                FaxDate = DateTime.Today.AddDays( -1 * GlobalVar.ServerSettings.FailedFaxCheckDaysBack ),
                UserId = userId
            }, commandType: CommandType.StoredProcedure );
        }

        /// <summary>
        /// Checks to see if a trackingNumber access is in the work list for a user
        /// </summary>
        /// <param name="traceUserId">The Trace User ID</param>
        /// <param name="trackingNumber">The tracking number ID</param>
        /// <returns>True if present in searched worklist, false if not</returns>
        internal bool HasPermissionsInWorklist(int traceUserId, int trackingNumber)
        {
            using var conn = new SqlConnection(ConnectionString);

            // Single() requires the procedure to return exactly one row, and throws on zero or
            // several rows. The first column of that row is mapped to the bool result.
            var result = conn.Query<bool>("Tracker_SearchResults_HasAccess", new
            {
                TraceUserId = traceUserId,
                TrackNo = trackingNumber
            }, commandType: CommandType.StoredProcedure).Single();

            return result;
        }

        /// <summary>
        /// Sets up the Search Results Table for the Advanced search
        /// </summary>
        public async Task SetupAdvancedSearchTrackingResultsAsync(SearchQuery searchParams, int traceUserId)
        {
            // The range is resolved first because PerformAdvancedSearchAsync takes begin and end
            // as separate arguments and does not read the time frame itself.
            var dateRange = ProcessSearchDateRange(searchParams);
            await PerformAdvancedSearchAsync(searchParams, traceUserId, dateRange.BeginDate, dateRange.EndDate);
        }

        /// <summary>
        /// Processes the search date range, converting relative time frames to absolute dates
        /// </summary>
        /// <param name="searchParams">The search query parameters</param>
        /// <returns>The processed date range with BeginDate and EndDate</returns>
        private Models.SearchDateRange ProcessSearchDateRange(SearchQuery searchParams)
        {
            // A configured hour offset is added to server local time, so "now" for every relative
            // range is the shifted time, not the raw server clock.
            var timeZoneOffset = GlobalVar.ServerSettings.TimeZoneOffsetHours;
            var result = new Models.SearchDateRange();
            
            // End defaults to the shifted now. Begin defaults to one day earlier, and that default
            // stays in place for any time frame the switch does not list, because the switch has
            // no default case. With an offset of -5 and a server time of 14:00, the range runs
            // from 09:00 the previous day to 09:00 today.
            var endSearchDate = System.DateTime.Now.AddHours(timeZoneOffset);
            var beginSearchDate = endSearchDate.AddDays(-1);

            switch (searchParams.TimeFrame)
            {
                case SearchRelativeTimeFrameEnum.NotRelative:
                    // NotRelative discards the computed now and uses the query's explicit begin
                    // and end dates as given.
                    beginSearchDate = searchParams.SearchBeginDate;
                    endSearchDate = searchParams.SearchEndDate;
                    break;
                case SearchRelativeTimeFrameEnum.TodayOnly:
                    // Only the begin moves here. It comes from GetStartOfDay on the shifted end,
                    // and the end stays at the shifted current time.
                    beginSearchDate = endSearchDate.GetStartOfDay();
                    break;
                case SearchRelativeTimeFrameEnum.LastDay:
                    beginSearchDate = endSearchDate.AddDays(-1);
                    break;
                case SearchRelativeTimeFrameEnum.LastThreeDays:
                    beginSearchDate = endSearchDate.AddDays(-3);
                    break;
                case SearchRelativeTimeFrameEnum.LastWeek:
                    beginSearchDate = endSearchDate.AddDays(-7);
                    break;
                case SearchRelativeTimeFrameEnum.LastTwoWeeks:
                    beginSearchDate = endSearchDate.AddDays(-14);
                    break;
                case SearchRelativeTimeFrameEnum.LastThirtyDays:
                    beginSearchDate = endSearchDate.AddDays(-30);
                    break;
                case SearchRelativeTimeFrameEnum.LastSixtyDays:
                    beginSearchDate = endSearchDate.AddDays(-60);
                    break;
                case SearchRelativeTimeFrameEnum.LastNinetyDays:
                    beginSearchDate = endSearchDate.AddDays(-90);
                    break;
                case SearchRelativeTimeFrameEnum.LastOneEightyDays:
                    beginSearchDate = endSearchDate.AddDays(-180);
                    break;
                case SearchRelativeTimeFrameEnum.LastYear:
                    beginSearchDate = endSearchDate.AddYears(-1);
                    break;
                case SearchRelativeTimeFrameEnum.Last18Months:
                    // A fixed count of 548 days is used, so this range does not follow calendar
                    // month lengths the way AddMonths would.
                    beginSearchDate = endSearchDate.AddDays(-548); //18 months
                    break;
                case SearchRelativeTimeFrameEnum.AtAnyTime:
                    // Moving the begin 100 years back makes the range cover any record dated
                    // within that span, up to the shifted now.
                    beginSearchDate = endSearchDate.AddYears(-100); //100 years
                    break;
            }

            result.BeginDate = beginSearchDate;
            result.EndDate = endSearchDate;
            return result;
        }

        /// <summary>
        /// Builds the advanced search SQL without executing it (for export purposes)
        /// </summary>
        /// <param name="searchParams">The search parameters</param>
        /// <param name="traceUserId">The trace user ID</param>
        /// <returns>The SQL string without execution</returns>
        public string GetAdvancedSearchSql(SearchQuery searchParams, int traceUserId)
        {
            // Follows the same steps as SetupAdvancedSearchTrackingResultsAsync and
            // PerformAdvancedSearchAsync, but returns the text instead of running it. The builder
            // registers filter parameters into the helper first, and the four global parameters
            // are added after it in the same order as the executing path.
            var dateRange = ProcessSearchDateRange(searchParams);
            var searchParameterHelper = new SearchParameterHelper();
            var sql = BuildAdvancedSearchSql(searchParams, searchParameterHelper);
            
            searchParameterHelper.AddGlobalParameter( "@BeginDate", dateRange.BeginDate );
            searchParameterHelper.AddGlobalParameter( "@EndDate", dateRange.EndDate );
            searchParameterHelper.AddGlobalParameter( "@UserId", searchParams.UserID );
            searchParameterHelper.AddGlobalParameter( "@TraceUserId", traceUserId );
            
            // Create a readable copy of the SQL with its parameter values declared
            var parameterizedSql = new System.Text.StringBuilder();
            
            // Add parameter declarations at the top
            foreach ( var param in searchParameterHelper.GetParameterDictionary() )
            {
                // Each parameter is written with its value's default string form, without a type
                // or quotes. The result is readable text for export and is not executed by this
                // class.
                parameterizedSql.AppendLine( $"DECLARE @{param.Key} = {param.Value}" );
            }
            parameterizedSql.AppendLine();
            
            // Add the main SQL
            parameterizedSql.Append(sql);
            
            return parameterizedSql.ToString();
        }

        /// <summary>
        /// Performs the actual advanced search execution with logic to account for more advanced search parameters
        /// </summary>
        /// <param name="searchParams"></param>
        /// <param name="traceUserId">The string identifier for the Trace User ID</param>
        /// <param name="beginSearchDate"></param>
        /// <param name="endSearchDate"></param>
        private async Task PerformAdvancedSearchAsync(SearchQuery searchParams, int traceUserId, DateTime beginSearchDate, DateTime endSearchDate)
        {
            // The where-clause builder registers its filter parameters in this helper. The global
            // parameters are then added to the same helper, so one dictionary holds everything the
            // statement references.
            var searchParameterHelper = new SearchParameterHelper();
            var sql = BuildAdvancedSearchSql(searchParams, searchParameterHelper);

            searchParameterHelper.AddGlobalParameter( "@BeginDate", beginSearchDate );
            searchParameterHelper.AddGlobalParameter( "@EndDate", endSearchDate );
            searchParameterHelper.AddGlobalParameter( "@UserId", searchParams.UserID );
            searchParameterHelper.AddGlobalParameter( "@TraceUserId", traceUserId );

            // The parameter object is built only after all four globals are added; otherwise
            // @BeginDate, @EndDate, @UserId or @TraceUserId would be missing when the statement
            // runs.
            var parameterObject = new DynamicParameters( searchParameterHelper.GetParameterDictionary() );

            // One connection object serves both the first attempt and the single retry below.
            using var conn = new SqlConnection( ConnectionString );
            try
            {
                // The statement is sent as plain text with a 240 second timeout. It returns no
                // rows, because its effect is the rewrite of this user's rows in the search
                // results table.
                await conn.ExecuteAsync( sql, parameterObject, commandTimeout: 240, commandType: CommandType.Text );
            }
            catch (SqlException ex)
            {
                // The summary of user and dates is built before the retry so it can go into the
                // error message if the second attempt also fails.
                var sqlParams = $"UserID: {searchParams.UserID}; Begin: {beginSearchDate}; End: {endSearchDate}";
                // Only a SqlException on the first attempt leads to a retry. The same statement
                // and parameter object are run once more after the first failure is logged.
                Log.LogException(ApplicationEnum.Trace, "SearchDataAccess.PerformAdvancedSearchAsync", $"Error on try 1; retrying once", ex);
                // We're having a lot of deadlocks due to sql statement locking, lets give it a retry and see how that goes
                try
                {
                    await conn.ExecuteAsync( sql, parameterObject, commandTimeout: 240, commandType: CommandType.Text );
                }
                catch (Exception ex2)
                {
                    // A second failure is wrapped with the parameter summary and the full SQL
                    // text, then logged and thrown. It is thrown from inside the SqlException
                    // handler, so the general catch below does not catch it again.
                    var e2 = new InvalidOperationException( $"AdvancedSearch SQL params {sqlParams}; Statement: {sql}", ex2 );
                    Log.LogException(ApplicationEnum.Trace, "SearchDataAccess.PerformAdvancedSearchAsync", "Error on try 2", e2);
                    throw e2;
                }
            }
            catch (Exception ex)
            {
                // Failures other than SqlException are not retried. They are wrapped with the same
                // summary and statement text, then logged and rethrown.
                var sqlParams = $"UserID: {searchParams.UserID}; Begin: {beginSearchDate}; End: {endSearchDate}";
                var newEx = new InvalidOperationException( $"AdvancedSearch SQL params {sqlParams}; Statement: {sql}", ex );
                Log.LogException( ApplicationEnum.Trace, "SearchDataAccess.PerformAdvancedSearchAsync", "Error executing search", newEx );
                throw newEx;
            }
        }

        private string BuildAdvancedSearchSql(SearchQuery searchParams, SearchParameterHelper searchParameterHelper)
        {
            var whereClause = RecordFilterHelper.GetAdvancedSearchWhereClause( searchParams, searchParameterHelper );
            var tracking = RecordFilterHelper.GetAdvancedSearchTrackerSelectStatement( whereClause, searchParameterHelper );

            if ( GlobalVar.ServerSettings.IsAdvancedSearchUsingMerge )
            {
                // The MERGE inserts search pairs that are not already stored and deletes this
                // user's stored rows that the search no longer returns. Matched rows stay
                // untouched, and other users' rows are protected by the TraceUserId condition on
                // the delete. The semicolon after DELETE closes the MERGE, which T-SQL requires
                // before COMMIT.
                return $"\r\nBEGIN TRANSACTION\r\n" +
                       $"MERGE INTO [AldaVo].[dbo].Tracker_SearchResults AS dest\r\n" +
                       $"USING\r\n" +
                       $"({tracking}) as src\r\n" +
                       $"ON dest.TraceUserId = src.TraceUserId AND dest.TrackNo = src.TrackNo\r\n" +
                       $"WHEN NOT MATCHED BY TARGET THEN\r\n" +
                       $"INSERT VALUES (src.TraceUserId, src.TrackNo)\r\n" +
                       $"WHEN NOT MATCHED BY SOURCE AND dest.TraceUserId = @TraceUserId THEN\r\n" +
                       $"DELETE;\r\n" +
                       $"COMMIT TRANSACTION";
            }
            // This path fills a temp table, deletes every stored row for @TraceUserId, and
            // reinserts the new track numbers under @TraceUserId. For example, stored {10, 11} and
            // a search returning {11, 12} ends with {11, 12} on either path, but only this one
            // removes and re-adds 11.
            return $"BEGIN TRANSACTION\r\n" +
                   $"CREATE TABLE #TempUserAccess (TraceUserId int, TrackNo int);\r\n" +
                   $"INSERT INTO #TempUserAccess\r\n" +
                   $"(TraceUserId, TrackNo)\r\n" +
                   $"{tracking}\r\n" +
                   $"DELETE FROM [AldaVo].[dbo].Tracker_SearchResults WHERE TraceUserId = @TraceUserId\r\n" +
                   $"INSERT INTO [AldaVo].[dbo].Tracker_SearchResults\r\n" +
                   $"SELECT  @TraceUserId,\r\n" +
                   $"        TrackNo\r\n" +
                   $"        FROM #TempUserAccess\r\n" +
                   $"DROP TABLE #TempUserAccess;\r\n" +
                   $"COMMIT TRANSACTION";
        }

        /// <summary>
        /// Gets the list of authors by quering the db and converting the value for only the information we want to display on the screen
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetUserListValues(string userId)
        {
            using var conn = new SqlConnection( ConnectionString );
            // Each row's RHA_ID becomes the key and "LastName, FirstName" becomes the value.
            // ToDictionary throws if two rows share an RHA_ID. A null name part concatenates as an
            // empty string, so a null last name gives ", FirstName".
            var query = conn.Query<dynamic>( "User_GetUsersInSameSecurityGroup", new
            {
                UserID = userId
            }, commandType: CommandType.StoredProcedure )
                .ToDictionary( row => ( string ) row.RHA_ID , row => ( string ) row.LastName + ", " + ( string ) row.FirstName );
            return query;
        }

        /// <summary>
        /// Gets the list of Selection option values by quering the db and converting the value for only the information we want to display on the screen
        /// </summary>
        /// <param name="fieldId"></param>
        /// <returns></returns>
        public IEnumerable<(string, string)> GetDropdownListRows(int fieldId)
        {
            using var conn = new SqlConnection(ConnectionString);
            // Tuple columns are mapped by position, and only Value is kept, as both members of
            // each pair. ToList reads every row before the connection is disposed. The deferred
            // Select that follows runs over that in-memory list, so enumerating the result after
            // return does not need the connection.
            var query = conn.Query<(int ValueID, string Value, int FieldID)>( "Custom.GetSelectFieldValues", new
            {
                FieldID = fieldId
            }, commandType: CommandType.StoredProcedure ).ToList().Select(row => (row.Value, row.Value) );
            return query;
        }

        /// <summary>
        /// Gets the list of previous search queries by retrieving from db.  This is for the Advanced Search list
        /// </summary>
        /// <returns></returns>
        public async Task<List<SavedSearchItem>> GetSearchQueryHistoryAsync(string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            // The rows are materialized into a list before the using block disposes the
            // connection.
            return (await conn.QueryAsync<SavedSearchItem>( "TrackerSearches_Retrieve", new
            {
                userId = userId
            }, commandType: CommandType.StoredProcedure )).ToList();
        }

        /// <summary>
        /// Gets the query for the passed in id. This is for the Advanced Search List when a History item is selected
        /// </summary>
        /// <param name="searchId"></param>
        /// <returns></returns>
        public SavedSearchItem GetSearchQuery(Guid searchId)
        {
            using var conn = new SqlConnection(ConnectionString);
            // Single() throws when no saved search has this id, or when the procedure returns more
            // than one row.
            return conn.Query<SavedSearchItem>("TrackerSearches_RetrieveItem", new
            {
                searchID = searchId
            }, commandType: CommandType.StoredProcedure).Single();
        }

        /// <summary>
        /// Adds a search query to the history used on the Advanced Search Page
        /// </summary>
        /// <param name="userId">Userid</param>
        /// <param name="query">The query statement</param>
        /// <param name="searchDescription">The plain english search description</param>
        public async Task AddSearchToHistoryAsync( string userId, byte[] query, string searchDescription )
        {
            // The search is stored as a byte array with its description. Nothing is returned,
            // unlike SaveUserSearchToHistory, which hands back an id.
            using var conn = new SqlConnection( ConnectionString );
            await conn.ExecuteAsync( "TrackerSearches_Insert", new
            {
                SearchQuery = query,
                UserID = userId,
                SearchDescription = searchDescription
            }, commandType: CommandType.StoredProcedure );
        }

        /// <summary>
        /// Saves the user's search in history with a GUID that can be used to reference it later
        /// </summary>
        /// <param name="userId">Userid</param>
        /// <param name="query">The query statement</param>
        /// <param name="searchDescription">The plain english search description</param>
        public Guid SaveUserSearchToHistory( string userId, byte[] query, string searchDescription )
        {
            // The id is created on the client before the insert, so the caller gets it without
            // reading anything back from the database.
            var searchId = Guid.NewGuid();
            using var conn = new SqlConnection( ConnectionString );
            conn.Execute("TrackerSearches_InsertAdvancedSearch", new
            {
                trackerSearchId = searchId,
                searchQuery = query,
                userId = userId,
                searchDescription = searchDescription
            } ,commandType: CommandType.StoredProcedure);
            return searchId;
        }

        /// <summary>
        /// Gets the list of team options by quering the db and converting the value for only the information we want to display on the screen
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetTeamListValues(string userId)
        {
            using var conn = new SqlConnection( ConnectionString );

            // The anonymous member userId becomes a parameter of that name. The casts to string
            // require TeamID and TeamName to come back as strings, because a value of another type
            // makes the dynamic cast throw at runtime. Duplicate TeamIDs make ToDictionary throw.
            var query = conn.Query<dynamic>( "Teams_GetUserAccessibleTeams", new {
                    userId
                }, commandType: CommandType.StoredProcedure )
                .ToDictionary( row => ( string ) row.TeamID , row => ( string ) row.TeamName );
            return query;
        }

        /// <summary>
        /// Gets the Unified View Search results from the database
        /// </summary>
        /// <param name="userId">The user id of the unified view</param>
        /// <param name="traceUserId">Tracker Trace User ID</param>
        /// <param name="isAscendingSort">Wehther or not the record to select for the most recent record to select</param>
        /// <param name="timezoneOffset">Timezone offset value in hours</param>
        /// <returns>Data table with results</returns>
        public async Task<System.Data.DataTable> GetUnifiedSearchResultsAsync( string userId, int traceUserId, bool isAscendingSort, int? timezoneOffset )
        {
            // The CTE, select list and join clause are all built from this same list, which keeps
            // their CST aliases and CTE names consistent with each other.
            var customFields = TrackerClientCaching.GetCustomFields( userId, ConnectionString );
            var customFieldCte = BuildCustomFieldCte( customFields );
            var customFieldSelect = BuildCustomFieldSelectClause( customFields );
            var customFieldJoin = BuildCustomFieldJoinClause( customFields );
            var unifiedSelectStatement = RecordFilterHelper.GetUnifiedSearchSelectStatement( customFieldCte, customFieldSelect, customFieldJoin, isAscendingSort, timezoneOffset: timezoneOffset );
            using var conn = new SqlConnection( ConnectionString );
            // The statement gets only UserID and TraceUserID as parameters, so any other parameter
            // it references must already be resolved in the text built by RecordFilterHelper.
            using var details =
                await conn.ExecuteReaderAsync( unifiedSelectStatement, new
                {
                    UserID = userId, TraceUserID = traceUserId
                }, commandTimeout: 240, commandType: CommandType.Text );
            var dt = new System.Data.DataTable();
            // Load reads every row into the table before the reader and connection are disposed at
            // the end of the method.
            dt.Load( details );
            return dt;
        }

        /// <summary>
        /// Updates the Search Query filters that are relative dates, adjusting them to be time specific
        /// </summary>
        /// <param name="filterOptionItem">The filter item to check and potentially update for relative timestamp comparisons</param>
        private void UpdateSearchQueryRelativeFilter( FilterOptionItem filterOptionItem )
        {
            // Changes the filter item in place. Items without a timespan are left as they are. For
            // relative items, the end becomes the shifted now and the begin is derived from it
            // with the same day counts as ProcessSearchDateRange, but any unlisted value,
            // NotRelative included, throws instead of falling back to one day.
            if ( filterOptionItem.ComparisonTimespanValue.HasValue )
            {
                var timeZoneOffset = GlobalVar.ServerSettings.TimeZoneOffsetHours;
                
                filterOptionItem.ComparisonDateEndValue = DateTime.Now.AddHours( timeZoneOffset );
                switch ( filterOptionItem.ComparisonTimespanValue )
                {
                    case SearchRelativeTimeFrameEnum.TodayOnly:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.GetStartOfDay();
                        break;
                    case SearchRelativeTimeFrameEnum.LastDay:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -1 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastThreeDays:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -3 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastWeek:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -7 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastTwoWeeks:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -14 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastThirtyDays:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -30 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastSixtyDays:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -60 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastNinetyDays:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -90 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastOneEightyDays:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -180 );
                        break;
                    case SearchRelativeTimeFrameEnum.LastYear:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddYears( -1 );
                        break;
                    case SearchRelativeTimeFrameEnum.Last18Months:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddDays( -548 ); //18 months
                        break;
                    case SearchRelativeTimeFrameEnum.AtAnyTime:
                        filterOptionItem.ComparisonDateValue =
                            filterOptionItem.ComparisonDateEndValue.AddYears( -100 ); //100 years
                        break;
                    default:
                        // The enum value's name is passed as the exception's parameter name, so
                        // the log shows which time frame was rejected.
                        throw new ArgumentOutOfRangeException(
                            filterOptionItem.ComparisonTimespanValue.Value.ToString(),
                            "Unexpected comparison time specified" );
                }
            }
        }

        /// <summary>
        /// Gets the unified results for the given search query for reporting when the unified record data is running
        /// </summary>
        /// <param name="searchParams">The query to use in building the actual chart results</param>
        /// <param name="userId">The user Id that is currently querying the results</param>
        /// <param name="traceUserId">The trace user id that is currently querying the results</param>
        /// <returns>System Data Table of results</returns>
        public System.Data.DataTable PrepareAndGetUnifiedResultsForReporting( SearchQuery searchParams, string userId, int traceUserId )
        {
            // Resolves the report's date range, refreshes relative filter dates, builds the
            // tracking select as a table-variable insert, and wraps it in the unified select with
            // the custom-field fragments. Unlike the advanced search, it writes nothing to the
            // search results table and returns the rows directly.
            var timeZoneOffset = GlobalVar.ServerSettings.TimeZoneOffsetHours;
            var endSearchDate = System.DateTime.Now.AddHours(timeZoneOffset);
            System.DateTime beginSearchDate;

            // An explicit range is used as given; only relative time frames are computed from the
            // shifted now.
            if ( searchParams.TimeFrame == SearchRelativeTimeFrameEnum.NotRelative )
            {
                beginSearchDate = searchParams.SearchBeginDate;
                endSearchDate = searchParams.SearchEndDate;
            }
            else
            {
                // Any time frame without a case makes this helper throw, so an unexpected value
                // fails the report instead of defaulting to one day.
                SetEndTimeForRelativeDates( searchParams.TimeFrame, timeZoneOffset, endSearchDate, out beginSearchDate );
            }

            //Ensure the filter dates include end date/time
            if ( searchParams.Filters.IsFiltered )
            {
                // This loop changes the filter items inside the caller's SearchQuery, so the
                // refreshed dates stay on that object after the call.
                foreach ( var filterOptionItem in searchParams.Filters.FilterCollection )
                {
                    UpdateSearchQueryRelativeFilter( filterOptionItem );
                }
            }

            //Step 1. Do the tracking search
            var searchParameterHelper = new SearchParameterHelper();
            // The where-clause builder registers filter parameters in the helper before the four
            // globals are added, so the parameter object built below carries all of them.
            var whereClause = RecordFilterHelper.GetAdvancedSearchWhereClause( searchParams, searchParameterHelper );
            searchParameterHelper.AddGlobalParameter( "@BeginDate", beginSearchDate );
            searchParameterHelper.AddGlobalParameter( "@EndDate", endSearchDate );
            searchParameterHelper.AddGlobalParameter( "@UserId", searchParams.UserID );
            searchParameterHelper.AddGlobalParameter( "@TraceUserId", traceUserId );
            var parameterObject = new DynamicParameters( searchParameterHelper.GetParameterDictionary() );
            // This report select is used instead of the advanced search's tracker select, and it
            // is inserted into the table variable declared below.
            var trackingSelectStatement = RecordFilterHelper.GetAdvancedSearchSelectForReporting( whereClause );

            //We define this simply to ensure the stored proc/function has the parameter it expects
            var bypassCreateTable = @"DECLARE @temporarySearchResults AS TABLE (TrackNo int)
                                                   INSERT INTO @temporarySearchResults
                                                   " + trackingSelectStatement;

            //Step 2. Compile the unified search
            var customFields = TrackerClientCaching.GetCustomFields( userId, ConnectionString );
            var customFieldCte = BuildCustomFieldCte( customFields );
            var customFieldSelect = BuildCustomFieldSelectClause( customFields );
            var customFieldJoin = BuildCustomFieldJoinClause( customFields );
            // The table variable's name and the text that fills it are passed on, so the unified
            // statement reads track numbers from @temporarySearchResults and not from the stored
            // search results.
            var unifiedSelectStatement = RecordFilterHelper.GetUnifiedSearchSelectStatement( customFieldCte,
                customFieldSelect, customFieldJoin, false, "@temporarySearchResults", bypassCreateTable );
            
            // The full statement is logged at detail level, which records the exact SQL a
            // scheduled report ran.
            Log.LogDetail( ApplicationEnum.Trace, "SearchDataAccess.PrepareAndGetUnifiedSearchResults",
                $"Preparing custom scheduled report SQL\n{unifiedSelectStatement}" );
            using var conn = new SqlConnection( ConnectionString );
            // The reader runs with the filter and global parameters gathered above and a 240
            // second timeout; Load then reads every row before disposal.
            using var unifiedData = conn.ExecuteReader( unifiedSelectStatement, parameterObject, commandTimeout: 240,
                commandType: CommandType.Text );
            var dt = new System.Data.DataTable();
            dt.Load( unifiedData );
            return dt;
        }

        /// <summary>
        /// Despite its name, this sets the begin date through the out parameter and leaves the end
        /// untouched. Every listed time frame offsets from endSearchDate with the same counts as
        /// ProcessSearchDateRange. NotRelative has no case and throws, so callers must handle it
        /// first, as PrepareAndGetUnifiedResultsForReporting does.
        /// </summary>
        private void SetEndTimeForRelativeDates( SearchRelativeTimeFrameEnum timeFrame, int timeZoneOffset, System.DateTime endSearchDate, out System.DateTime beginSearchDate )
        {
            switch ( timeFrame )
            {
                case SearchRelativeTimeFrameEnum.TodayOnly:
                    beginSearchDate = endSearchDate.GetStartOfDay();
                    break;
                case SearchRelativeTimeFrameEnum.LastDay:
                    beginSearchDate = endSearchDate.AddDays( -1 );
                    break;
                case SearchRelativeTimeFrameEnum.LastThreeDays:
                    beginSearchDate = endSearchDate.AddDays( -3 );
                    break;
                case SearchRelativeTimeFrameEnum.LastWeek:
                    beginSearchDate = endSearchDate.AddDays( -7 );
                    break;
                case SearchRelativeTimeFrameEnum.LastTwoWeeks:
                    beginSearchDate = endSearchDate.AddDays( -14 );
                    break;
                case SearchRelativeTimeFrameEnum.LastThirtyDays:
                    beginSearchDate = endSearchDate.AddDays( -30 );
                    break;
                case SearchRelativeTimeFrameEnum.LastSixtyDays:
                    beginSearchDate = endSearchDate.AddDays( -60 );
                    break;
                case SearchRelativeTimeFrameEnum.LastNinetyDays:
                    beginSearchDate = endSearchDate.AddDays( -90 );
                    break;
                case SearchRelativeTimeFrameEnum.LastOneEightyDays:
                    beginSearchDate = endSearchDate.AddDays( -180 );
                    break;
                case SearchRelativeTimeFrameEnum.LastYear:
                    beginSearchDate = endSearchDate.AddYears( -1 );
                    break;
                case SearchRelativeTimeFrameEnum.Last18Months:
                    beginSearchDate = endSearchDate.AddDays( -548 ); //18 months
                    break;
                case SearchRelativeTimeFrameEnum.AtAnyTime:
                    beginSearchDate = endSearchDate.AddYears( -100 ); //100 years
                    break;
                default:
                    throw new ArgumentOutOfRangeException( nameof(timeFrame), "Unexpected timeframe specified" );
            }
        }

        /// <summary>
        /// Builds the Common Table Expression for the custom fields so that they're easily queryable
        /// Because SQL is a limited language, we need to pivot large amounts of data to get the custom fields that a user has in a single result set
        /// </summary>
        /// <param name="customFields">A list of the custom fields for the account, used to get the type of custom field</param>
        /// <returns>String of the CTE to be appended to the query</returns>
        private string BuildCustomFieldCte( List<CustomFieldItem> customFields )
        {
            // Each field gets the alias CST{n}, where n is its index in the whole list, not within
            // its type. For fields [T id 5, D id 7, T id 9], the text CTE gets CST0 and CST2 and
            // the date CTE gets CST1, which matches the CST{i} names in
            // BuildCustomFieldSelectClause. Each MAX(CASE FieldID WHEN id ...) turns that field's
            // row into a column for each TrackNo and PatientNo group.
            var textFields = new List<string>();
            var selectFields = new List<string>();
            var dateFields = new List<string>();
            var numberFields = new List<string>();
            var boolFields = new List<string>();
            var fieldNumber = 0;
            foreach ( var customField in customFields )
            {
                switch ( customField.FieldType )
                {
                    case "T":
                        textFields.Add( $"MAX(CASE FieldID WHEN {customField.FieldID} THEN TextValue END) AS CST{fieldNumber}" );
                        break;
                    case "A":
                    case "D":
                        dateFields.Add( $"MAX(CASE FieldID WHEN {customField.FieldID} THEN DateValue END) AS CST{fieldNumber}" );
                        break;
                    case "B":
                         boolFields.Add( $"MAX(CASE FieldID WHEN {customField.FieldID} THEN BoolValue END) AS CST{fieldNumber}" );
                        break;
                    case "S":
                    case "L":
                        selectFields.Add($"MAX(CASE FieldID WHEN {customField.FieldID} THEN SelectValue END) AS CST{fieldNumber}" );
                        break;
                    case "N":
                        numberFields.Add( $"MAX(CASE FieldID WHEN {customField.FieldID} THEN NumberValue END) AS CST{fieldNumber}" );
                        break;
                    default:
                        // An unknown type code throws here. BuildCustomFieldJoinClause throws on
                        // the same codes, so the two stay in step.
                        throw new ArgumentOutOfRangeException( customField.FieldType, "Unexpected custom field type passed in: " + customField.FieldType );
                }
                fieldNumber++;
            }
            
            //Make sure we have data
            if(textFields.Count == 0 && selectFields.Count == 0 && dateFields.Count == 0 && numberFields.Count == 0 && boolFields.Count == 0) return string.Empty;
            
            var cte = new System.Text.StringBuilder(512);
            // "WITH " is five characters long, so the Length > 5 checks below tell whether an
            // earlier CTE has already been appended and a separating comma is needed.
            cte.Append( "WITH " );
            if ( textFields.Count > 0 )
            {
                cte.Append( " textFields AS ( SELECT TrackNo, PatientNo," );
                for ( var i = 0; i < textFields.Count; i++ )
                {
                    // Each column expression ends with a newline, and the separating comma is
                    // appended after it, so commas start the following line.
                    cte.AppendLine( textFields[i] );
                    if ( i < textFields.Count - 1 )
                    {
                        cte.Append( "," );
                    }
                }
                // The verbatim string carries its own newline and indentation, and the closing
                // parenthesis ends this CTE.
                cte.Append( @"FROM AldaVo.Custom.TextValue
    GROUP BY TrackNo, PatientNo)" );
            }
            
            if ( selectFields.Count > 0 )
            {
                // Without this comma, a second CTE would follow the first with no separator and
                // the WITH clause would not parse.
                if ( cte.Length > 5 )
                {
                    cte.Append( "," );
                }

                cte.Append( " selectFields AS ( SELECT TrackNo, PatientNo," );
                for ( var i = 0; i < selectFields.Count; i++ )
                {
                    cte.AppendLine( selectFields[i] );
                    if ( i < selectFields.Count - 1 )
                    {
                        cte.Append( "," );
                    }
                }
                cte.Append( @"FROM AldaVo.Custom.SelectValue
    GROUP BY TrackNo, PatientNo)" );
            }
            
            if ( dateFields.Count > 0 )
            {
                if ( cte.Length > 5 )
                {
                    cte.Append( "," );
                }
                
                cte.Append( " dateFields AS ( SELECT TrackNo, PatientNo," );
                for ( var i = 0; i < dateFields.Count; i++ )
                {
                    cte.AppendLine( dateFields[i] );
                    if ( i < dateFields.Count - 1 )
                    {
                        cte.Append( "," );
                    }
                }
                cte.Append( @"FROM AldaVo.Custom.DateValue
    GROUP BY TrackNo, PatientNo)" );
            }
            
            if ( numberFields.Count > 0 )
            {
                if ( cte.Length > 5 )
                {
                    cte.Append( "," );
                }

                cte.Append( " numberFields AS ( SELECT TrackNo, PatientNo," );
                for ( var i = 0; i < numberFields.Count; i++ )
                {
                    cte.AppendLine( numberFields[i] );
                    if ( i < numberFields.Count - 1 )
                    {
                        cte.Append( "," );
                    }
                }
                cte.Append( @"FROM AldaVo.Custom.NumberValue
    GROUP BY TrackNo, PatientNo)" );
            }
            
            if ( boolFields.Count > 0 )
            {
                if ( cte.Length > 5 )
                {
                    cte.Append( "," );
                }

                cte.Append( " boolFields AS ( SELECT TrackNo, PatientNo," );
                for ( var i = 0; i < boolFields.Count; i++ )
                {
                    cte.AppendLine( boolFields[i] );
                    if ( i < boolFields.Count - 1 )
                    {
                        cte.Append( "," );
                    }
                }
                cte.Append( @"FROM AldaVo.Custom.BoolValue
    GROUP BY TrackNo, PatientNo)" );
            }

            return cte.ToString();
        }

        /// <summary>
        /// Builds the select clause for the custom fields data
        /// </summary>
        /// <param name="customFields">The custom field list used for generating the names of the fields</param>
        /// <returns>string containing the select clause</returns>
        private string BuildCustomFieldSelectClause( List<CustomFieldItem> customFields )
        {
            var selectClause = new System.Text.StringBuilder(512);
            // With no fields, nothing is added to the unified select list.
            if(customFields.Count == 0) return string.Empty;
            for ( var i = 0; i < customFields.Count; i++ )
            {
                // Each line starts with a comma so it can follow the select list's existing
                // columns. Brackets quote the field name, and any closing bracket is doubled, so a
                // name like Dept]A becomes [Dept]]A].
                selectClause.AppendLine( $",CST{i} AS [{customFields[i].FieldName?.Replace( "]", "]]" )}]" );
            }

            return selectClause.ToString();
        }

        /// <summary>
        /// Builds the join clause for the data
        /// </summary>
        /// <param name="customFields">a list of custom fields to iterate through for the type of custom field for the join</param>
        /// <returns>string containing the join clause</returns>
        private string BuildCustomFieldJoinClause( List<CustomFieldItem> customFields )
        {
            // Adds one LEFT JOIN for each value type that appears in the list, using the CTE names
            // from BuildCustomFieldCte. The conditions refer to the aliases vc and p, which the
            // unified select from RecordFilterHelper must define. Records with no custom value
            // still appear, with null custom columns.
            var joinClause = new System.Text.StringBuilder(512);
            var hasTextJoin = false;
            var hasSelectJoin = false;
            var hasDateJoin = false;
            var hasNumberJoin = false;
            var hasBoolJoin = false;
            var fieldNumber = 0;
            foreach ( var customField in customFields )
            {
                switch ( customField.FieldType )
                {
                    case "T":
                        hasTextJoin = true;
                        break;
                    case "A":
                    case "D":
                        hasDateJoin = true;
                        break;
                    case "B":
                        hasBoolJoin = true;
                        break;
                    case "S":
                    case "L":
                        hasSelectJoin = true;
                        break;
                    case "N":
                        hasNumberJoin = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException( customField.FieldType, "Unexpected custom field type passed in: " + customField.FieldType );
                }
                fieldNumber++;
            }

            if ( hasTextJoin )
            {
                // Each type is joined at most once, however many fields share it, because its CTE
                // already holds all of that type's columns.
                joinClause.AppendLine( "LEFT JOIN textFields tv ON vc.TrackNo = tv.TrackNo AND p.PatientNo = tv.PatientNo" );
            }
            if ( hasSelectJoin )
            {
                joinClause.AppendLine( "LEFT JOIN selectFields sv ON vc.TrackNo = sv.TrackNo AND p.PatientNo = sv.PatientNo" );
            }
            if ( hasDateJoin )
            {
                joinClause.AppendLine( "LEFT JOIN dateFields dv ON vc.TrackNo = dv.TrackNo AND p.PatientNo = dv.PatientNo" );
            }
            if ( hasNumberJoin )
            {
                joinClause.AppendLine( "LEFT JOIN numberFields nv ON vc.TrackNo = nv.TrackNo AND p.PatientNo = nv.PatientNo" );
            }
            if ( hasBoolJoin )
            {
                joinClause.AppendLine( "LEFT JOIN boolFields bv ON vc.TrackNo = bv.TrackNo AND p.PatientNo = bv.PatientNo" );
            }

            return joinClause.ToString();
        }

        public List<Models.QualityDataItem> QualitySearchForRecords(QualityQuery query)
        {
            using var conn = new SqlConnection(ConnectionString);
            // When a random count is set, that count is sent to the random-selection procedure
            // together with MinimumDuration. Otherwise the other procedure is called with a fixed
            // cap of 500 rows and no minimum duration.
            if ( query.RandomSelectionCount is not null )
            {
                return conn.Query<Models.QualityDataItem>( "Quality_SearchRandom",
                    new {
                        query.StartDate,
                        query.EndDate,
                        query.UserId, 
                        query.User,
                        query.Team,
                        query.IsFlagged,
                        query.Scored,
                        query.MinimumDuration,
                        RecordCount = query.RandomSelectionCount.Value,
                        query.IsNotApplicable,
                        query.IsStatus,
                        query.IsReviewedTypeSearch,
                        query.IsRecordTypeAudio
                    }, commandType: CommandType.StoredProcedure ).ToList();
            }
            return conn.Query<Models.QualityDataItem>( "Quality_SearchAlt",
                new {
                    query.StartDate,
                    query.EndDate,
                    query.UserId, 
                    query.User,
                    query.Team,
                    query.IsFlagged,
                    query.Scored,
                    RecordCount = 500, //Default that we don't want anybody to go over
                    query.IsNotApplicable,
                    query.IsStatus,
                    query.IsReviewedTypeSearch,
                    query.IsRecordTypeAudio
                }, commandType: CommandType.StoredProcedure ).ToList();
        }

        /// <summary>
        /// Looks up quality records for one tracking number and user, with none of the date or flag
        /// filters used by the other overload.
        /// </summary>
        public List<Models.QualityDataItem> QualitySearchForRecords(int trackingNumber, string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            return conn.Query<Models.QualityDataItem>( "Quality_SearchTransaction",
                new {
                    TrackingNumber = trackingNumber,
                    userId
                }, commandType: CommandType.StoredProcedure ).ToList();
        }

        public void UpdateSearchDescription( Guid trackerSearchId, string searchDescription )
        {
            using var conn = new SqlConnection( ConnectionString );
            // Changes only the description of an existing saved search; the stored query bytes
            // stay the same.
            conn.Execute( "TrackerSearches_UpdateDescription", new
            {
                TrackerSearchId = trackerSearchId, SearchDescription = searchDescription
            }, commandType: CommandType.StoredProcedure );
        }
        public List<Models.QualityReferenceDataItem> QualitySearchForReferenceRecords(QualityReferenceItemQuery query)
        {
            using var conn = new SqlConnection(ConnectionString);
            // Quality reference items are always requested with a fixed cap of 500 rows, whatever
            // the query asks for.
            return conn.Query<Models.QualityReferenceDataItem>( "Quality_SearchReferenceItems",
                new {
                    query.StartDate,
                    query.EndDate,
                    ReferenceNumber = query.ReferenceNumber, 
                    query.IsFlagged,
                    query.Scored,
                    RecordCount = 500, //Default that we don't want anybody to go over
                    query.ScorecardTemplateId,
                    query.IsNotApplicable,
                    query.IsStatus,
                    query.IsReviewedTypeSearch,
                    query.ExternalTeamId,
                    query.ExternalUserId,
                    query.TraceTeamId,
                    query.TraceUserId,
                    query.ReferenceDate
                }, commandType: CommandType.StoredProcedure ).ToList();
        }

        /// <summary>
        /// Gets transcription record data with transcription status and audio length information
        /// </summary>
        /// <returns>DataTable with transcription data</returns>
        public System.Data.DataTable GetTranscriptionRecords()
        {
            // The first branch returns records whose select value for the given field is one of
            // the listed statuses. The second returns records with no select value for that field
            // at all, and gives them a null status. A record whose value is outside the list
            // appears in neither. Both branches need the same text value, transaction types and
            // IsHidden = 0. AudioLength is null where no audio row matches.
            var query = @"
SELECT v.TrackNo
	,v.TranDate AS Added
	,s.SelectValue AS [TranscriptionStatus]
	,a.Duration AS [AudioLength]
FROM aldavo.dbo.aldavo v
LEFT JOIN aldavo.custom.SelectValue s ON v.TrackNo = s.TrackNo
	AND s.FieldID = 11
LEFT JOIN aldavo.dbo.AudioDataView a ON v.TrackNo = a.TrackingNumber
INNER JOIN aldavo.Custom.TextValue t ON v.TrackNo = t.TrackNo
	AND t.FieldID = 9 and t.TextValue = 'Transcription Request'
WHERE v.TranType = 'CCM'
	AND v.SubTranType = 'IMP'
	AND s.SelectValue IN ('Rush', 'New', 'Jane Sample', 'Mary Example')
	AND v.IsHidden = 0

union all

SELECT v.TrackNo
	,v.TranDate AS Added
	,null AS [TranscriptionStatus]
	,a.Duration AS [AudioLength]
FROM aldavo.dbo.aldavo v
LEFT JOIN aldavo.dbo.AudioDataView a ON v.TrackNo = a.TrackingNumber
INNER JOIN aldavo.Custom.TextValue t ON v.TrackNo = t.TrackNo
	AND t.FieldID = 9 and t.TextValue = 'Transcription Request'
WHERE v.TranType = 'CCM'
	AND v.SubTranType = 'IMP'
    AND NOT EXISTS (SELECT 1 FROM aldavo.custom.SelectValue where TrackNo = v.TrackNo and FieldID = 11)
	AND v.IsHidden = 0
";
            
            using var conn = new SqlConnection( ConnectionString );
            // The statement has no parameters and uses the command's default timeout, unlike the
            // 240 seconds set for the search statements.
            using var reader = conn.ExecuteReader( query, commandType: CommandType.Text );
            var dt = new System.Data.DataTable();
            // Load reads every row from both branches into the table before the reader and
            // connection are disposed.
            dt.Load( reader );
            return dt;
        }
    }
}
