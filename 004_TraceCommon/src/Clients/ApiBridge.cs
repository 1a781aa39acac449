/*
 * Calls a remote HTTP API for a client application: update checks and file downloads,
 * base-location lookups, login and password changes, tracking numbers, patient search and photos,
 * custom-field lookups, coversheet notes and an asynchronous file upload. The constructor fixes
 * the HTTPS base URI, the API version and the encrypted client ID once. Every request builds its
 * URI from that base and sends the client ID in the X-Trace-ClientID-Token header. Payloads sent
 * in headers pass through EncryptForVersion, and several replies pass through DecryptForVersion,
 * so both directions use the scheme chosen by the same version number. Each method that returns a
 * value catches, logs and returns an empty, null or false result, and ActivateUser returns the
 * exception inside its result. The upload reports through the FileUploadCompleted event instead of
 * a return value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Trace.Common.CustomFields.Models;
using Trace.Common.Transactions.Faxes.Notes;
using LandaRen.Core;
using LandaRen.Core.Exceptions;
using LandaRen.Core.Utilities;
using AesEncryption = LandaRen.Core.Utilities.AesEncryption;
using Newtonsoft.Json;

namespace Trace.Common.Clients
{
    /// <summary>
    /// The three fields are written only in SetupUriAndSecurityForVersion, so after construction an
    /// instance keeps the same base URI, version and client ID for every call.
    /// </summary>
    public class ApiBridge
    {
        #region Module Fields
        private string _baseUri;
        /// <summary>
        /// The client ID is encrypted once at construction with the scheme for _apiVersion and then
        /// sent unchanged on every request.
        /// </summary>
        private string _securityId;
        /// <summary>
        /// Selects both the URI path prefix and the encryption scheme. A value of 1 means AES and
        /// the unversioned path, and any other value means ClientEncryption and a "v{n}" path.
        /// </summary>
        private int _apiVersion;
        #endregion

        #region Events
        /// <summary>
        /// Fires when upload is complete
        /// </summary>
        public event FileUploadCompletedEventHandler FileUploadCompleted;
        /// <summary>
        /// Upload completed handler
        /// </summary>
        /// <param name="uploadResult"></param>
        protected virtual void OnFileUploadCompleted(FileUploadResult uploadResult)
        {
            // With no subscribers, the null-conditional call does nothing instead of throwing a
            // NullReferenceException.
            FileUploadCompleted?.Invoke(uploadResult);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// API Bridge Constructor
        /// </summary>
        /// <param name="baseuri">URI of webserver API</param>
        /// <param name="proxysettings">object containing proxy settings</param>
        /// <param name="securityid">Security ID for calls to API. This is a guid in string format.</param>
        public ApiBridge(string baseuri, ApiProxySettings proxysettings, string securityid)
        {
            // Uses API version 1, so the base URI gets the unversioned "api/" suffix and the
            // client ID is encrypted with AES.
            SetupUriAndSecurityForVersion(baseuri, 1, securityid);
        }
        /// <summary>
        /// API Bridge Constructor
        /// </summary>
        /// <param name="baseuri">URI of webserver API</param>
        /// <param name="apiversion">API Version to use</param>
        /// <param name="proxysettings">object containing proxy settings</param>
        /// <param name="securityid">Security ID for calls to API. This is a guid in string format.</param>
        public ApiBridge(string baseuri, int apiversion, ApiProxySettings proxysettings, string securityid)
        {
            // Any version other than 1, including 0 or a negative number, takes the versioned
            // path. For example, version 2 gives "api/v2/".
            SetupUriAndSecurityForVersion(baseuri, apiversion, securityid);
        }

        private void SetupUriAndSecurityForVersion(string baseuri, int apiversion, string securityid)
        {
            _apiVersion = apiversion;
            // If the base URI cannot be parsed, ResolveUrlToSsl logs the error and returns empty
            // text, leaving _baseUri as "/api/" or "/api/vN/". Every later request then fails at
            // new Uri, is logged, and returns its empty result.
            var resolvedUri = ResolveUrlToSsl(baseuri);

            switch (_apiVersion)
            {
                case 1:
                    _baseUri = resolvedUri.EndsWith("/") ? resolvedUri : resolvedUri + "/";
                    _baseUri += "api/";
                    // Version 1 uses the same AES routine that EncryptForVersion and
                    // DecryptForVersion use for this version, so every header from one instance
                    // shares one scheme.
                    _securityId = AesEncryption.Encrypt256(securityid);
                    break;
                default:
                    _baseUri = resolvedUri.EndsWith("/") ? resolvedUri : resolvedUri + "/";
                    _baseUri += "api/v" + _apiVersion + "/";
                    // ClientEncryption here matches the case 2 and default branches of
                    // EncryptForVersion.
                    _securityId = ClientEncryption.EncryptString(securityid);
                    break;
            }
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// Get the latest version number for the updates of this application
        /// </summary>
        /// <param name="applicationCode">unique identifier of the application</param>
        /// <param name="serverId">if applicable, the server id of the client machine</param>
        /// <returns></returns>
        public string GetProductVersion(string applicationCode, int serverId)
        {
            try
            {
                // Both values become path segments in order. For example, code "APP" with server 7
                // requests "updaterversion/APP/7".
                var uriString = $"{_baseUri}updaterversion/{applicationCode}/{serverId}";

                // The Uri is built and turned back into a string, which validates the address
                // first. A malformed address throws UriFormatException into the catch.
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "GET";

                var answer = string.Empty;
                // GetResponse throws WebException for error statuses such as 404 or 500, so those
                // reach the catch. The OK check only turns another success code, such as 204, into
                // the empty string.
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    // The reply body is returned as plain text, without
                                    // decryption, unlike the location and user endpoints.
                                    answer = reader.ReadToEnd();
                                }
                        }
                        finally
                        {
                            // The finally also disposes the stream when an exception is thrown
                            // before the StreamReader exists. Disposing again after the reader has
                            // closed the stream has no further effect.
                            receiveStream?.Dispose();
                        }
                    }
                }

                return answer;
            }
            catch (Exception ex)
            {
                // Returns the empty string rather than throwing, so a caller sees a network
                // failure and an empty version reply the same way.
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetProductVersion", string.Empty, ex,
                    TraceEventType.Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the list of file names associated with a product update
        /// </summary>
        /// <param name="applicationCode">unique identifier of the application</param>
        /// <param name="serverId">if applicable, the server id of the client machine</param>
        /// <returns></returns>
        public List<string> GetUpdateFileList(string applicationCode, int serverId)
        {
            try
            {
                var uriString = $"{_baseUri}updaterfilelist/{applicationCode}/{serverId}";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Method = "GET";
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);

                var answer = new List<string>();
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    // The reply is plain JSON such as ["a.dll","b.exe"] and is not
                                    // encrypted. A body of "null" deserializes to null, so this
                                    // method can return null as well as an empty list.
                                    answer = JsonConvert.DeserializeObject<List<string>>(reader.ReadToEnd());
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return answer;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetUpdateFileList", string.Empty, ex,
                    TraceEventType.Error);
                // A failure returns a new empty list, the same shape as an update with no files.
                return new List<string>();
            }
        }

        /// <summary>
        /// Given a file name, grab the file data for this file from the server
        /// </summary>
        /// <param name="applicationCode">unique identifier of the application</param>
        /// <param name="serverId">if applicable, the server id of the client machine</param>
        /// <param name="fileName">file name to be retrieved</param>
        /// <returns></returns>
        public byte[] GetUpdateSingleFile(string applicationCode, int serverId, string fileName)
        {
            try
            {
                // The three values become path segments in order, for example
                // "updaterfile/APP/7/a.dll".
                var uriString = $"{_baseUri}updaterfile/{applicationCode}/{serverId}/{fileName}";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Method = "GET";
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);

                var answer = new byte[0];
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var memStream = new MemoryStream())
                        {
                            using (var receiveStream = response.GetResponseStream())
                            {
                                // A null stream leaves memStream empty, so the result is a
                                // zero-length array rather than null.
                                receiveStream?.CopyTo(memStream);
                                answer = memStream.ToArray();
                            }
                        }
                    }
                }

                return answer;
            }
            catch (Exception ex)
            {
                // This call passes the exception as formatted text, together with the request
                // values, and passes null as the exception argument. The log entry therefore
                // records the application code, server ID and file name.
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetUpdateSingleFile",
                    $"Application Code: {applicationCode}; Server ID: {serverId}; File Name: {fileName}; Error: {ExceptionHelper.ExceptionAsText(ex)}",
                    null, TraceEventType.Error);
                return new byte[0];
            }
        }

        /// <summary>
        /// Get the base URI from the API for Screen Recording with Appended UserName
        /// </summary>
        /// <param name="userId"> Current Logged in username </param>
        /// <returns></returns>
        public string GetScreenRecordingBaseProductionUri(string userId)
        {
            try
            {
                // The userId is appended by concatenation, and the reply is decrypted with the
                // version's scheme before it is returned.
                var uriString = _baseUri + "srlocation/" + userId;
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Method = "GET";
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);

                var answer = string.Empty;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    answer = DecryptForVersion(reader.ReadToEnd());
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return answer;
            }
            catch (Exception ex)
            {
                // The log label names GetBaseProductionUri, so entries from this method and from
                // GetBaseProductionUri carry the same text.
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetBaseProductionUri", string.Empty, ex,
                    TraceEventType.Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the base URI from the API. Should always be aligned with what the Web is pointing to
        /// </summary>
        /// <param name="userId">Current Logged in username </param>
        /// <returns></returns>
        public string GetBaseProductionUri(string userId)
        {
            try
            {
                // TestUrl calls the same "location/" endpoint. Here the body is decrypted and
                // returned, while TestUrl only checks the status.
                var uriString = _baseUri + "location/" + userId;

                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Method = "GET";
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);


                var answer = string.Empty;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    answer = DecryptForVersion(reader.ReadToEnd());
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return answer;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetBaseProductionUri", string.Empty, ex,
                    TraceEventType.Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Test the base URI that was passed on construction
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool TestUrl(string userId)
        {
            try
            {
                var uriString = _baseUri + "location/" + userId;
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Method = "GET";
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);

                // A non-OK status that does not throw, such as 204, gives false, the same as a
                // network failure.
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.TestUrl", string.Empty, ex,
                    TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Logs in by sending the user ID and password as an encrypted JSON UserToken in
        /// X-Trace-User-Token, on a GET to "login/{type}" with the application type as its integer
        /// value. The result covers three cases: a User on OK; null UserData with no exception when
        /// the reply is not OK or has no stream; and null UserData with the caught exception on
        /// failure.
        /// </summary>
        public ActivationResult ActivateUser(string userId, string password, ApplicationTypes applicationType)
        {
            try
            {
                var uriString = $"{_baseUri}login/{(int)applicationType}";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                var token = new UserToken { UserID = userId, PassPhrase = password, SecurityToken = string.Empty };
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                // The token is serialized to JSON first and then encrypted, so the header value is
                // the ciphertext of the whole object.
                webRequest.Headers.Add("X-Trace-User-Token", EncryptForVersion(JsonConvert.SerializeObject(token)));
                webRequest.Method = "GET";

                User responseUser = null;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    // The body is decrypted before it is deserialized, because it
                                    // holds the encrypted JSON form of a User.
                                    responseUser =
                                        JsonConvert.DeserializeObject<User>(DecryptForVersion(reader.ReadToEnd()));
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }

                    return new ActivationResult
                    {
                        UserData = responseUser,
                        ActivationException = null
                    };
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.ActivateUser", string.Empty, ex,
                    TraceEventType.Error);
                return new ActivationResult
                {
                    UserData = null,
                    ActivationException = ex
                };
            }
        }

        /// <summary>
        /// Query for user data and return it as a user object
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="applicationType"></param>
        /// <returns></returns>
        public User GetUserData(string userId, ApplicationTypes applicationType)
        {
            try
            {
                CheckForSessionID();
                var uriString = $"{_baseUri}user/{(int)applicationType}";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                // Uses the same token shape as ActivateUser, but with an empty PassPhrase and the
                // "user/" endpoint instead of "login/".
                var token = new UserToken { UserID = userId, PassPhrase = string.Empty, SecurityToken = string.Empty };
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Headers.Add("X-Trace-User-Token", EncryptForVersion(JsonConvert.SerializeObject(token)));
                webRequest.Method = "GET";

                User responseUser = null;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;
                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    responseUser =
                                        JsonConvert.DeserializeObject<User>(DecryptForVersion(reader.ReadToEnd()));
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }

                    return responseUser;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetUserData", string.Empty, ex,
                    TraceEventType.Error);
                // Returns null on failure and also when the reply is not OK, so callers must check
                // for null.
                return null;
            }
        }

        /// <summary>
        /// Sends the old and new passwords together in one encrypted UserToken header on a PUT to
        /// "login". No request body is written, and true means the server answered OK.
        /// </summary>
        public bool ChangePassword(string userId, string oldPassword, string newPassword)
        {
            try
            {
                CheckForSessionID();
                var uriString = $"{_baseUri}login";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                var token = new UserToken
                {
                    UserID = userId,
                    PassPhrase = oldPassword,
                    NewPassPhrase = newPassword,
                    SecurityToken = string.Empty
                };
                webRequest.Headers.Add("X-Trace-User-Token", EncryptForVersion(JsonConvert.SerializeObject(token)));
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "PUT";


                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.ChangePassword", string.Empty, ex,
                    TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Uses the same "login" endpoint as ChangePassword, but with POST and a token that sets
        /// only UserID. The other token fields keep their default values when serialized.
        /// </summary>
        public bool ResetPassword(string userId)
        {
            try
            {
                CheckForSessionID();
                var uriString = $"{_baseUri}login";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                var token = new UserToken { UserID = userId };
                webRequest.Headers.Add("X-Trace-User-Token", EncryptForVersion(JsonConvert.SerializeObject(token)));
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "POST";


                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.ResetPassword", string.Empty, ex,
                    TraceEventType.Error);
                return false;
            }
        }


        /// <summary>
        /// Get the specified number of tracking numbers from the API
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="count">count of numbers needed</param>
        /// <returns></returns>
        public List<int> GetTrackingNumbers(string userId, int count)
        {
            try
            {
                CheckForSessionID();
                // The count is sent as given. For example, a count of 3 for user "u1" requests
                // "trackingnumber/u1/3", and the decrypted reply is read as a JSON array of
                // integers.
                var uriString = $"{_baseUri}trackingnumber/{userId}/{count}";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "GET";

                var trackingNumbers = new List<int>();
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    // A decrypted "null" deserializes to null rather than an empty
                                    // list.
                                    trackingNumbers = JsonConvert.DeserializeObject<List<int>>(
                                        DecryptForVersion(reader.ReadToEnd()));
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return trackingNumbers;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetTrackingNumbers", string.Empty, ex,
                    TraceEventType.Error);
                return new List<int>();
            }
        }

        /// <summary>
        /// Get the Trace help URL from the API. Returns a string with the URL.
        /// </summary>
        /// <returns></returns>
        public string GetHelpUrl()
        {
            try
            {
                CheckForSessionID();
                // The reply body is returned as plain text without decryption. The log label in
                // the catch reads GetHelpUri.
                var uriString = _baseUri + "help";

                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "GET";

                var answer = string.Empty;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    answer = reader.ReadToEnd();
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return answer;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetHelpUri", string.Empty, ex,
                    TraceEventType.Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the patient photo for a visit as raw bytes
        /// </summary>
        /// <param name="hl7VisitId">hl7 visit id</param>
        /// <param name="visitId"> visit id</param>
        /// <returns></returns>
        public byte[] GetPatientPhoto(int hl7VisitId, int visitId)
        {
            try
            {
                CheckForSessionID();
                // Both IDs become path segments, with hl7VisitId first, for example
                // "patientphoto/12/34".
                var uriString = $"{_baseUri}patientphoto/{hl7VisitId}/{visitId}";

                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "GET";

                var answer = new byte[0];
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var memStream = new MemoryStream())
                                {
                                    // The whole body is buffered in memory before ToArray copies
                                    // it out, so the photo size sets the memory used.
                                    receiveStream.CopyTo(memStream);
                                    answer = memStream.ToArray();
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return answer;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.GetPatientPhoto", string.Empty, ex,
                    TraceEventType.Error);
                // A zero-length array stands for both a failure and a reply with no photo body.
                return new byte[0];
            }
        }

        /// <summary>
        /// Given a semi-rich obj, invoke the patient query and send back results as a list
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public List<Patient> SearchPatients(string userId, Patient searchCriteria)
        {
            try
            {
                CheckForSessionID();
                // The search criteria travel as encrypted JSON in the X-Trace-Search-Token header
                // rather than in the URI or a body. The reply is decrypted and read as a JSON list
                // of patients.
                var uriString = _baseUri + "search/" + userId;
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Headers.Add("X-Trace-Search-Token",
                    EncryptForVersion(JsonConvert.SerializeObject(searchCriteria)));
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "GET";

                var patientResults = new List<Patient>();
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    patientResults = JsonConvert.DeserializeObject<List<Patient>>(
                                        DecryptForVersion(reader.ReadToEnd()));
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return patientResults;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.SearchPatients", string.Empty, ex,
                    TraceEventType.Error);
                return new List<Patient>();
            }
        }

        /// <summary>
        /// The fieldId and searchCriteria form the path, while userId goes in an encrypted
        /// UserToken header. The reply is decrypted and read as a list of drop-down items.
        /// </summary>
        public List<CustomFieldDropDownItem> SearchCustomFieldLongList(string userId, int fieldId, string searchCriteria)
        {
            try
            {
                CheckForSessionID();
                var uriString = $"{_baseUri}customlonglist/{fieldId}/{searchCriteria}";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                var token = new UserToken { UserID = userId };
                webRequest.Headers.Add("X-Trace-User-Token", EncryptForVersion(JsonConvert.SerializeObject(token)));
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                webRequest.Method = "GET";

                var items = new List<CustomFieldDropDownItem>();
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = null;

                        try
                        {
                            receiveStream = response.GetResponseStream();
                            if (receiveStream != null)
                                using (var reader = new StreamReader(receiveStream))
                                {
                                    items = JsonConvert.DeserializeObject<List<CustomFieldDropDownItem>>(
                                        DecryptForVersion(reader.ReadToEnd()));
                                }
                        }
                        finally
                        {
                            receiveStream?.Dispose();
                        }
                    }
                }

                return items;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.SearchCustomFieldLongList", string.Empty, ex,
                    TraceEventType.Error);
                return new List<CustomFieldDropDownItem>();
            }
        }

        /// <summary>
        ///  Saves the coversheet notes to the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="coversheetNotes"></param>
        /// <returns></returns>
        public bool SaveCoversheetNotes(string userId, List<Note> coversheetNotes)
        {
            try
            {
                CheckForSessionID();
                var uriString = _baseUri + "coversheetnotes/" + userId;
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                // The whole note list is serialized to JSON and encrypted into a header on a POST
                // with no body, so the header grows with the number and length of the notes.
                webRequest.Headers.Add("X-Trace-CSNotes-Token", EncryptForVersion(JsonConvert.SerializeObject(coversheetNotes)));
                webRequest.Method = "POST";

                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.SaveCoversheetNotes", string.Empty, ex,
                    TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Deletes a single coversheet note from the database
        /// </summary>
        /// <param name="noteId"></param>
        /// <returns></returns>
        public bool DeleteCoversheetNote(Guid noteId)
        {
            try
            {
                CheckForSessionID();
                var uriString = $"{_baseUri}coversheetnotes";
                var webRequest = WebRequest.Create(new Uri(uriString).ToString());
                webRequest.Headers.Add("X-Trace-ClientID-Token", _securityId);
                // Only the GUID text is encrypted here, not JSON. The default ToString gives the
                // 36-character hyphenated form.
                webRequest.Headers.Add("X-Trace-CSNotes-Token", EncryptForVersion(noteId.ToString()));
                webRequest.Method = "DELETE";

                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.DeleteCoversheetNote", string.Empty, ex,
                    TraceEventType.Error);
                return false;
            }
        }

        #endregion

        #region File Methods

        /// <summary>
        /// The raw byte upload was too big to manage. Shifting to a file based upload. The
        /// only way to support an async upload with progress is to use the web client class.
        /// </summary>
        /// <param name="filePath">file to upload</param>
        /// <param name="documentId">the transaction id of the file</param>
        public void UploadTransactionFile(string filePath, Guid documentId)
        {
            // Returns as soon as the upload starts. The outcome reaches callers only through
            // FileUploadCompleted, which UploadFileCompleteCallback raises.
            using (var client = new WebClient())
            {
                // The handler is attached before the upload starts, so the completion notification
                // cannot arrive before anything is listening.
                client.UploadFileCompleted += UploadFileCompleteCallback;
                CheckForSessionID();
                var uriString = $"{_baseUri}fileupload/{documentId}";
                var uri = new Uri(uriString);
                client.Headers.Add("X-Trace-ClientID-Token", _securityId);
                // The document ID appears both in the URI path and in the X-Trace-File-Token
                // header.
                client.Headers.Add("X-Trace-File-Token", documentId.ToString());
                // The file path is the user token, so a failed upload can still name its file. The
                // token is not sent to the server.
                client.UploadFileAsync(uri, "POST", filePath, filePath);
            }
        }

        /// <summary>
        /// Called on completion or error of the uploadasync method in the web client
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UploadFileCompleteCallback(object sender, UploadFileCompletedEventArgs e)
        {
            // Records whether the event has already fired. If a subscriber throws during the
            // success path, the exception is only logged, and subscribers do not receive a second,
            // failure result.
            var raised = false;
            try
            {
                // Reading e.Result throws when the upload failed or was cancelled. That case is
                // logged and the event is raised with UploadException set and the file's name.
                var results =
                    JsonConvert.DeserializeObject<FileUploadResult>(System.Text.Encoding.UTF8.GetString(e.Result));

                raised = true;
                OnFileUploadCompleted(results);
            }
            catch (Exception ex)
            {
                // Invalid JSON in the reply is also caught here and reaches subscribers as an
                // UploadException.
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.UploadFileCompleteCallback", string.Empty, ex,
                    TraceEventType.Error);
                // Reports e.Error when present. When e.Error is null, as with a cancelled upload
                // or a bad JSON reply, the caught exception is reported instead. Path.GetFileName
                // reduces the full path from UserState to a bare name, so "C:\docs\a.pdf" becomes
                // "a.pdf".
                if (!raised)
                    OnFileUploadCompleted(new FileUploadResult { UploadException = e.Error ?? ex, FileName = Path.GetFileName(e.UserState as string) });
            }
        }

        #endregion

        #region Module Methods

        private void CheckForSessionID()
        {
            if (string.IsNullOrWhiteSpace(_securityId))
            {
                return;
            }
        }

        private string ResolveUrlToSsl(string url)
        {
            try
            {
                var uri = new Uri(url);
                return uri.Scheme == Uri.UriSchemeHttp ? ForceHttps(url) : url;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ApiBridge, "ApiBridge.ResolveUriToSsl", string.Empty, ex,
                    TraceEventType.Error);
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Make the program run on ssl if a specific port is NOT provided (meaning "use the default port"
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private static string ForceHttps(string requestUrl)
        {
            var builder = new UriBuilder(requestUrl);
            // IsDefaultPort must be read before the scheme changes, because once the scheme is
            // https, port 80 is no longer its default.
            var originalUriIsDefaultPort = builder.Uri.IsDefaultPort;
            builder.Scheme = Uri.UriSchemeHttps;
            builder.Port = originalUriIsDefaultPort ? -1 : builder.Port;
            return builder.ToString();
        }

        /// <summary>
        /// Encrypt a string in a nomenclature that is decipherable by the backend based on the api version being used
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        private string EncryptForVersion(string stringValue)
        {
            // Cases 2 and default are identical, so every version other than 1 uses
            // ClientEncryption, matching the scheme chosen for _securityId.
            switch (_apiVersion)
            {
                case 1:
                    return AesEncryption.Encrypt256(stringValue);
                case 2:
                    return ClientEncryption.EncryptString(stringValue);
                default:
                    return ClientEncryption.EncryptString(stringValue);
            }
        }

        /// <summary>
        /// Decrypt a string in a nomenclature that is decipherable by the client based on the api version being used
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        private string DecryptForVersion(string stringValue)
        {
            // Mirrors EncryptForVersion version by version. Any exception from decryption
            // propagates to the calling request method, whose catch logs it and returns that
            // method's empty result.
            switch (_apiVersion)
            {
                case 1:
                    return AesEncryption.Decrypt256(stringValue);
                case 2:
                    return ClientEncryption.DecryptString(stringValue);
                default:
                    return ClientEncryption.DecryptString(stringValue);
            }
        }
        
        #endregion
    }
}
