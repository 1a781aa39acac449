using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Trace.Clients.Tracker.Quality.DataAccess;
using Trace.Clients.Tracker.Quality.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Quality
{
    /// <summary>
    /// Phonetic call search. Candidate calls are narrowed in SQL and their media ids are sent to
    /// the search API as a bitmask. The returned hits are then mapped back to the calls. RhaId
    /// scopes every query to one user.
    /// </summary>
    public class NexidiaSearch
    {
        public NexidiaSearch(string connectionString, string rhaId)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
            RhaId = rhaId;
        }

        /// <summary>
        /// String used to connect to the aldavo database
        /// </summary>
        private string ConnectionString { get; }

        /// <summary>
        /// The RHA ID of the logged in user
        /// </summary>
        private string RhaId { get; }

        /// <summary>
        /// These are the models that are sent to the Nexidia API
        /// </summary>
        class ApiSearchJob
        {
            public ApiSearchJob()
            {
            }

            /// <summary>
            /// JavaScriptSerializer writes these property names verbatim. Renaming a member of
            /// ApiSearchJob or ApiSearchTerm changes the request body the API receives.
            /// </summary>
            public List<ApiSearchTerm> SearchTerms { get; set; }
            public string TenantId { get; set; }
            public string SearchWithin { get; set; }
            public bool IsInclusiveSearch { get; set; }
            /// <summary>
            /// Milliseconds, converted from the request's minutes.
            /// </summary>
            public int? SearchWithinTime { get; set; }
            public string MediaIds { get; set; }
        }

        class ApiSearchTerm
        {
            public string SearchPhrase { get; set; }
            public float Threshold { get; set; }
            public string TenantId { get; set; }
        }

        /// <summary>
        /// This method deserializes a search request that was serialized to a byte array into an object.  This byte array is from the database.
        /// </summary>
        /// <param name="serializedRequest"></param>
        /// <returns></returns>
        public NexidiaSearchRequest Deserialize(byte[] serializedRequest)
        {
            using (MemoryStream ms = new MemoryStream(serializedRequest))
            {
                var binaryFormatter = new BinaryFormatter
                {
                    AssemblyFormat = FormatterAssemblyStyle.Simple,
                    Binder = new BinaryFormatterHelper()
                };

                // The cast throws InvalidCastException if the stored object graph's root is
                // another type.
                return (NexidiaSearchRequest)binaryFormatter.Deserialize(ms);
            }
        }

        /// <summary>
        /// This method performs a database query to retrieve the potential search results that are all calls that are available to a user to perform a search on.
        /// It then calls the Nexidia API to perform the actual phonetic search, which returns the actual results that match the search terms.
        /// The results from Nexidia are in "media items" which need to be referenced back to the calls for the response to the user.  This method references those back
        /// and completes the results to the request.
        /// </summary>
        /// <param name="searchRequest"></param>
        /// <returns></returns>
        public async Task<List<NexidiaSearchResult>> GetNexidiaSearchResults(NexidiaSearchRequest searchRequest)
        {
            NexidiaSearchDataAccess dac = new NexidiaSearchDataAccess(ConnectionString);
            // The literal "ALL" is turned into null before querying. This changes the caller's
            // request object, not a copy.
            if (searchRequest.TeamId == "ALL")
                searchRequest.TeamId = null;

            if (searchRequest.UserId == "ALL")
                searchRequest.UserId = null;

            List<NexidiaSearchResult> potentialResults = dac.GetNexidiaSearchResults(searchRequest, RhaId);
            // The duration filter runs in memory after the query. A null or 0 minimum keeps every
            // call.
            if (searchRequest.MinimumDuration.HasValue && searchRequest.MinimumDuration > 0)
            {
                potentialResults = potentialResults.Where(pr => pr.DurationInSeconds >= searchRequest.MinimumDuration.Value).ToList();
            }

            HttpClient client = new HttpClient
            {
                BaseAddress = null,
                Timeout = new TimeSpan(4, 0, 0) // the default is 100 seconds, while it says timespan, the parameters are (hours, minutes, seconds)
            }; 
            // This replaces the four-hour value set above, so the effective timeout for the search
            // post is 20 minutes.
            client.Timeout = TimeSpan.FromMinutes(20);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // One bit per media id, sized max id + 1 so the largest id is a valid index. For
            // example, ids 3 and 10 give 11 bits with bits 3 and 10 set. With no candidates the
            // array is a single false bit. A negative MediaId throws ArgumentOutOfRangeException.
            var mediaIdLookups = new BitArray((potentialResults.Any() ? potentialResults.Max(pr => pr.MediaId) : 0) + 1);

            foreach (var potentialResult in potentialResults)
            {
                mediaIdLookups[potentialResult.MediaId] = true;
            }

            // Byte count is ceil(bits / 8). CopyTo puts bit 0 in the low bit of byte 0. For
            // example, 11 bits become 2 bytes, and ids 3 and 10 give 0x08 and 0x04, which encode
            // to "CAQ=".
            var mediaIdBytes = new byte[(int)Math.Ceiling((double)mediaIdLookups.Length / 8)];
            mediaIdLookups.CopyTo(mediaIdBytes, 0);
            var base64String = Convert.ToBase64String(mediaIdBytes);

            var searchJob = new ApiSearchJob
            {
                IsInclusiveSearch = searchRequest.SearchOperator == "All" || searchRequest.SearchOperator == "NotAll",
                MediaIds = base64String,
                TenantId = "DefaultTenant",
                SearchWithin = searchRequest.SearchWithin,
                SearchWithinTime = !string.IsNullOrWhiteSpace(searchRequest.SearchWithinTime) ? int.Parse(searchRequest.SearchWithinTime) * 60 * 1000 : (int?)null,
                SearchTerms = searchRequest.SearchTerms.Select(t => new ApiSearchTerm
                {
                    SearchPhrase = t.QueryString != null && t.QueryString != t.SearchPhrase ? t.QueryString : t.SearchPhrase,
                    TenantId = "DefaultTenant",
                    Threshold = float.Parse(t.Threshold ?? "0")
                }).ToList()
            };

            // I must use the Web Script Serializer here and not the JSON Newtonsoft in order for it to be formatted to be accepted by the Nexidia API.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            StringContent httpContent = new StringContent(serializer.Serialize(searchJob), Encoding.UTF8, "application/json");
            var actualUri = UtilityExtensions.FormatUri(GlobalVar.ServerSettings.NexidiaBaseApiUrl, "/api/Media/SearchJob", false);
            // Hits are grouped per media id so each call receives all of its hits at once.
            var nexidiaResults = JsonConvert.DeserializeObject<List<MatchItem>>((await client.PostAsync(actualUri, httpContent)).Content.ReadAsStringAsync().Result).GroupBy(mi => mi.MediaId).ToList();

            // the results from Nexidia will include the "MediaID" and the search hits.
            List<NexidiaSearchResult> searchResults = new List<NexidiaSearchResult>();
            foreach (var potentialResult in potentialResults)
            {
                foreach (var nexidiaResult in nexidiaResults)
                {
                    // Groups whose media id is not among the candidates are dropped. The nested
                    // loops cost candidates times groups.
                    if (nexidiaResult.Key == potentialResult.MediaId)
                    {
                        foreach (var result in nexidiaResult)
                        {
                            // Hits are appended to the candidate objects themselves. For the NOT
                            // operators the calls kept are exactly those with no hit group, so
                            // their Hits lists stay empty.
                            potentialResult.Hits.Add(new NexidiaSearchResultHit
                            {
                                StartMilliseconds = result.StartMs,
                                EndMilliseconds = result.EndMs,
                                SearchTermId = result.SearchTermId,
                                SearchTerm = searchRequest.SearchTerms[result.SearchTermId - 1].SearchPhrase,
                                Score = result.Score
                            });
                        }

                        searchResults.Add(potentialResult);
                    }
                }
            }

            // the 2 "NOT" operators require us to invert the search results
            if (searchRequest.SearchOperator.StartsWith("Not"))
            {
                // Keeps candidates that remain after the duration filter and got no hit. A null
                // SearchOperator throws NullReferenceException at the StartsWith check.
                searchResults = potentialResults.Where(e => !searchResults.Exists(sr => sr.MediaId == e.MediaId)).ToList();
            }

            return searchResults;
        } // end GetNexidiaSearchResults()

        /// <summary>
        /// This method runs a phonetic search and stores its results for the given report schedule.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="searchRequest"></param>
        /// <param name="reportScheduleId"></param>
        /// <returns></returns>
        public async Task SaveNexidiaSearchResults(string userId, NexidiaSearchRequest searchRequest, int reportScheduleId)
        {
            // The whole search completes before anything is saved. A failed search or post saves
            // nothing.
            var searchResults = await GetNexidiaSearchResults(searchRequest);
            var dac = new NexidiaSearchDataAccess(ConnectionString);
            dac.SaveNexidiaSearchResults(userId, searchResults, reportScheduleId);
        }

        /// <summary>
        /// This method will retrieve a list of all past search runs for a user.
        /// </summary>
        public List<ScheduledAudioSearchItem> GetScheduledReportsForUser()
        {
            NexidiaSearchDataAccess dac = new NexidiaSearchDataAccess(ConnectionString);
            // Limited to the user given to the constructor.
            return dac.GetScheduledReportsForUser(RhaId);
        }

        /// <summary>
        /// This method will retrieve the results of a search run for a given user.
        /// </summary>
        public List<NexidiaSearchResult> GetScheduledReportResults(int audioAnalyticsReportId)
        {
            var dac = new NexidiaSearchDataAccess(ConnectionString);
            var serializedResults = dac.GetScheduledReportResults(audioAnalyticsReportId);

            List<NexidiaSearchResult> searchResults = new List<NexidiaSearchResult>(serializedResults.Count);
            foreach (var sr in serializedResults)
            {
                // Each stored row is one JSON-serialized NexidiaSearchResult. Rows keep the order
                // the data access returns them in.
                searchResults.Add(JsonConvert.DeserializeObject<NexidiaSearchResult>(sr));
            }

            return searchResults;
        }
    }
}

namespace Trace.Clients.Tracker.Quality.Models
{
    /// <summary>
    /// This is the generic request model
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NexidiaSearchRequest
    {
        /// <summary>
        /// [Serializable] lets Deserialize read stored requests. BinaryFormatter binds by field
        /// name, so renaming or retyping these properties breaks requests that are already stored.
        /// "ALL" in TeamId or UserId is treated as no filter.
        /// </summary>
        public string TeamId { get; set; }
        public string UserId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int? MinimumDuration { get; set; }
        /// <summary>
        /// Whole minutes as text, parsed with int.Parse when a search runs.
        /// </summary>
        public string SearchWithinTime { get; set; }
        public string SearchWithin { get; set; }
        public List<NexidiaSearchRequestTerm> SearchTerms { get; set; }
        public string SearchOperator { get; set; }
    }
    [Serializable]
    [JsonObject]
    public class NexidiaSearchRequestTerm
    {
        public string SearchPhrase { get; set; }
        /// <summary>
        /// Kept as text and parsed with float.Parse at search time. Null means 0.
        /// </summary>
        public string Threshold { get; set; }
        public string QueryString { get; set; }
    }

    /// <summary>
    /// This is the class object for results from Nexidia that designate the locations within the call when matches occur
    /// </summary>
    internal class MatchItem
    {
        /// <summary>
        /// Json.NET fills these by name from the API's response, so the names must match its
        /// fields.
        /// </summary>
        public int MediaId { get; set; }
        public int SearchTermId { get; set; }
        public float Score { get; set; }
        public int StartMs { get; set; }
        public int EndMs { get; set; }
        public override string ToString()
        {
            return $"MediaId: {MediaId}, SearchTermId: {SearchTermId}, Score: {Score}, StartMs: {StartMs}, EndMs: {EndMs}";
        }
    }

    /// <summary>
    /// This is the class object for the results of a search returned back from the API
    /// </summary>
    public class NexidiaSearchResult
    {
        public NexidiaSearchResult()
        {
            // Starts as an empty list so the search code can add hits without a null check.
            Hits = new List<NexidiaSearchResultHit>();
        }

        /// <summary>
        /// The reference tracking number
        /// </summary>
        public int TrackingNumber { get; set; }

        /// <summary>
        /// The date and time of the call
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// The Team name of the agent
        /// </summary>
        public string TeamName { get; set; }

        /// <summary>
        /// The name of the agent that handled the call
        /// </summary>
        public string AgentName { get; set; }

        /// <summary>
        /// The duration of the call
        /// </summary>
        public int DurationInSeconds { get; set; }

        /// <summary>
        /// The aggregated relevance of all matches for the call
        /// </summary>
        public float Relevance { get; set; }

        /// <summary>
        /// The internal voice recording (vox) id.  We store this in order to generate the search links for this call when this is just a retrieval search.
        /// </summary>
        public int MediaId { get; set; }

        /// <summary>
        /// This flags the call as having been archived in Nexdidia.  
        /// </summary>
        public bool IsArchived { get; set; }

        public List<NexidiaSearchResultHit> Hits { get; set; }
    }

    public class NexidiaSearchResultHit
    {
        /// <summary>
        /// The start point of the hit in the call in milliseconds
        /// </summary>
        public int StartMilliseconds { get; set; }

        /// <summary>
        /// The end point of the hit in the call in milliseconds
        /// </summary>
        public int EndMilliseconds { get; set; }

        /// <summary>
        /// The index of the search term that was the cause of the hit
        /// </summary>
        public int SearchTermId { get; set; }

        public string SearchTerm { get; set; }

        /// <summary>
        /// The score of this hit
        /// </summary>
        public float Score { get; set; }
    }

    public class ScheduledAudioSearchItem
    {
        public int AudioAnalyticsReportID { get; set; }
        public string ReportName { get; set; }
        public DateTime DateGenerated { get; set; }
    }
}
