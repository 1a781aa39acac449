using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SqlClient;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.Core;
using Trace.Common.Clients.DataAccess;
using System.Globalization;

namespace Trace.Common.Clients
{
    /// <summary>
    /// One inbound event from an external system. CreateAutoIndexEventRecords writes each one as a
    /// single record, followed by its custom fields.
    /// </summary>
    public class AutoIndexEvent
    {

        /// <summary>
        /// Timestamp of when the user logged in, or created the session.
        /// </summary>
        public string DateStamp { get; set; }

        /// <summary>
        /// Std Trace MRN of the patient created by the calling external system.
        /// </summary>
        public string Mrn { get; set; }

        /// <summary>
        /// The user's username (no domain.)
        /// This is done for legacy purposes.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Unique identifier for the user in the calling system.
        /// This is what we store.  This allows a client simply to send
        /// a username and the external event service to set the appropriate
        /// User ID.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Std Trace Account Number of the patient/visit created by the calling external system.
        /// This will take priority over MRN.  If both MRN and Account Number are sent, then Trace
        /// will associate the event with the visit activity pertaining to the supplied Account Number.
        /// </summary>
        public string AccountNumber { get; set; }

        /// <summary>
        /// Zero or more Custom Fields that will be attached to the External Event record on the Client.
        /// </summary>
        public List<AutoIndexCustomField> CustomFields { get; set; }

        /// <summary>
        /// When this is set and ConvertAutoIndexTimestampToServerTimezone is on, it is shifted to
        /// server time and replaces DateStamp before the record is written. Otherwise DateStamp is
        /// used exactly as sent.
        /// </summary>
        public DateTime? DateStampUtc { get; set; }

        public TimeSpan? LocalTimeOffset { get; set; }

        /// <summary>
        /// Each event is written on its own. An exception on one event is logged and the loop moves
        /// on, so the return value counts only events that finished without an exception.
        /// inboundEvents must not be null, because Count is read before the loop.
        /// </summary>
        public static int CreateAutoIndexEventRecords(List<AutoIndexEvent> inboundEvents, string connectionString = null)
        {
            int ctr = 0;
            Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:CreateAutoIndexEventRecords", $"(AutoIndexEventToDB) {inboundEvents.Count} number of events to be added.", null, TraceEventType.Information);
            // A null connectionString falls back to the current server's database for every event
            // in the batch.
            var cstr = connectionString ?? GlobalVar.Settings.CurrentServer.AldavoDb;

            foreach (var x in inboundEvents)
            {

                // If the setting IS present and there is text that says true, then
                // convert the timestamp into the server's local time.
                // THEN create the record as you normally would.
                if (GlobalVar.Settings != null && GlobalVar.Settings.ConvertAutoIndexTimestampToServerTimezone)
                {
                    if (x.DateStampUtc != null)
                    {
                        var utc = x.DateStamp;
                        var localDateAndTime = x.DateStampUtc.Value;
                        // The offset is taken for the current moment. For example, DateStampUtc
                        // 14:00 with a server offset of -05:00 gives 09:00.
                        var offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                        localDateAndTime = localDateAndTime.Add(offset);
                        Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:CreateAutoIndexEventRecords", $"(AutoIndexEventToDB) Converting local client date {utc} to server local date {localDateAndTime}.", null, TraceEventType.Information);
                        // The "s" pattern writes yyyy-MM-ddTHH:mm:ss with no offset, so the parse
                        // below reads it as wall-clock time.
                        x.DateStamp = localDateAndTime.ToString("s", CultureInfo.InvariantCulture);
                    }
                }

                Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:CreateAutoIndexEventRecords", "(AutoIndexEventToDB) Calling stored proc on object: " + x.Mrn + ", " + x.AccountNumber + ", " + x.DateStamp + ", " + x.UserName + ", " + x.UserId + ".", null, TraceEventType.Information);

                // 8/21/2015 - the method signature was updated to account for an incorrectly-set Username.
                // The documented "expectation" was that the UserName would be the encrypted postfix of the
                // RhaId, which would be used to retrieve the username from provider_logon.  In the event of
                // some external mode, this was not being populated.  So instead of the lookup, we'll allow
                // this to come in through the adapter.  Also allow for an empty string as the UserName, and
                // allow this value to be processed by the stored procedure.
                try
                {
                    // A null or unparseable DateStamp throws into the catch, and that event is
                    // skipped. Only the DateTime part is passed on, so any offset in the string is
                    // dropped and the wall-clock time is stored as sent.
                    var eventDate = DateTimeOffset.Parse(x.DateStamp);

                    var rowId = ServerDataAccess.CreateRecord(x.UserName, x.Mrn, x.AccountNumber, x.UserId, eventDate.DateTime, cstr);

                    var numberOfCustomFields = x.CustomFields == null ? 0 : x.CustomFields.Count;
                    Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:CreateAutoIndexEventRecords", $"{numberOfCustomFields} custom fields to index for this event. Event Id: {rowId}", null, TraceEventType.Information);

                    if (x.CustomFields != null)
                    {
                        foreach (var customField in x.CustomFields)
                        {
                            // Each custom field must carry the new record's id before it is
                            // written, or it is not tied to this event.
                            customField.AutoIndexEventId = rowId;
                            ServerDataAccess.CreateAutoIndexCustomField(customField, cstr);
                        }
                    }
                    // The count goes up only after the record and all of its custom fields are
                    // written. If a custom field fails, the record is left in place but is not
                    // counted.
                    ctr++;
                }
                catch (Exception ex)
                {
                    Log.LogException(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:CreateAutoIndexEventRecords", "Error, see details", ex, TraceEventType.Error);
                }

                // This also runs for events that failed above.
                Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:CreateAutoIndexEventRecords", "(AutoIndexEventToDB) Done with " + x.Mrn + "," + x.DateStamp + ".", null, TraceEventType.Verbose);
            }

            Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:CreateAutoIndexEventRecords", $"(AutoIndexEventToDB) Done creating records. {ctr} created.", null, TraceEventType.Verbose);
            return ctr;
        }
        /// <summary>
        /// Validates and returns an RHA ID.
        /// </summary>
        /// <param name="userId">UserName for a user OR should have the format AD, E or N:userId.</param>
        public static string ValidateUserName(string userId)
        {
            Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:ValidateUserName", "UserId is " + userId + ".", null, TraceEventType.Information);

            try
            {
                var cstr = GlobalVar.Settings.CurrentServer.AldavoDb;

                Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:ValidateUserName", "Connection string to DB is " + (string.IsNullOrEmpty(cstr) ? "empty" : "set") + "., severity: System.Diagnostics.TraceEventType.Verbose", null, TraceEventType.Information);
                var rhaId = ServerDataAccess.GetRhaIdFromAnonymousUserInfo(userId, cstr);
                Log.LogDetail(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:ValidateUserName", "Retrieved RHA ID is " + rhaId + "., severity: System.Diagnostics.TraceEventType.Verbose", null, TraceEventType.Information);
                // This never returns null. A lookup that finds nothing, or one that throws, gives
                // the literal "failure", so callers must compare against that string.
                return rhaId ?? "failure";
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.TraceExternalEvents, "AutoIndexEvent:ValidateUserName", @"Exception while processing user info: " + userId + ", see details", ex, TraceEventType.Error);
                return "failure";
            }
        }

    }

}
