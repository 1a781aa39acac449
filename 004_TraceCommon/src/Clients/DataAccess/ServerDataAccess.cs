/*
 * Writes transaction, item, visit, note, custom-field, permission and auto-index data to SQL
 * Server through Dapper, mostly by calling stored procedures. No state is shared between methods.
 * Each method opens its own SqlConnection in a using block, runs one command and disposes the
 * connection. Most methods pass the connection string through SanitizeConnectionString first.
 * Failure handling differs between methods: those wrapped in try/catch log the exception and
 * return normally, while the rest let exceptions reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Trace.Common.Documents;
using Trace.Common.EventActions;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Clients.DataAccess
{
    /// <summary>
    /// The callers supply the connection string on every call, and nothing is cached between calls.
    /// </summary>
    public static class ServerDataAccess
    {
        /// <summary>
        /// Looks up the user's home team before opening its own connection, then calls
        /// Transaction_CreateNewBaseTransaction with the metadata fields. Exceptions from the
        /// lookup or from the procedure reach the caller. The status comes from the caller, and
        /// Active is always sent as "Y".
        /// </summary>
        public static void CreateAldavoTransactionRecord(TransactionMetadata transactionMetadata, string initialStatus, string connectionString)
        {
            string homeTeam = ClientDataAccess.GetHomeTeamForUser(transactionMetadata.UserID, connectionString);

            // The clock is read once so the date and time strings below come from the same
            // instant, and the local clock is used rather than UTC. For example, 14:05:09 becomes
            // TransactionTime "140509", and the date becomes an eight-digit year-month-day string.
            DateTime transactionDateTime = DateTime.Now;

            const string sql = "Transaction_CreateNewBaseTransaction";
            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // TransactionDate and TransactionTime record the moment of processing. ArrivalTime
                // carries the metadata's own TransactionDate, and PayloadDate is passed through
                // unchanged.
                var r = connection.Execute(sql, new
                {
                    TrackingNumber = transactionMetadata.TrackingNumber,
                    HomeTeam = homeTeam,
                    UserId = transactionMetadata.UserID,
                    Status = initialStatus,
                    TransactionType = transactionMetadata.TransactionType,
                    TransactionSubType = transactionMetadata.TransactionSubType,
                    PayloadSource = transactionMetadata.PayloadSource,
                    ServerId = transactionMetadata.ServerID,
                    PayloadDate = transactionMetadata.PayloadDate,
                    TransactionDate = $"{transactionDateTime:yyyyMMdd}",
                    TransactionTime = $"{transactionDateTime:HHmmss}",
                    Active = "Y",
                    ArrivalTime = transactionMetadata.TransactionDate
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Records only the first document of the transaction: its source becomes the SKU and its
        /// capture type becomes the numeric capture code. An empty DocumentList throws before any
        /// connection is opened.
        /// </summary>
        public static void CreateSkateItemsRecord(TransactionMetadata transactionMetadata, string connectionString)
        {
            string sku = transactionMetadata.DocumentList[0].DocumentSource;
            // The capture type enum is sent as its underlying integer, so renumbering that enum
            // changes what is stored.
            int captureCode = (int)transactionMetadata.DocumentList[0].CaptureType;
            // A null, empty or whitespace source is stored as "Unavailable", so the SKU parameter
            // is never blank.
            if (string.IsNullOrWhiteSpace(sku))
            {
                sku = "Unavailable";
            }

            const string sql = "SkateItems_InsertNew";
            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // BatchGUID is sent as the GUID's default string form, and EventDate reuses the
                // payload date rather than the current time.
                var r = connection.Execute(sql, new
                {
                    TrackingNumber = transactionMetadata.TrackingNumber,
                    EventDate = transactionMetadata.PayloadDate,
                    SKU = sku,
                    BatchGUID = transactionMetadata.TransactionGuid.ToString(),
                    CaptureCode = captureCode,
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Sends the totals from GetTotalDocumentLength and GetTotalDocumentAltLength as strings.
        /// Both are computed before the procedure runs, so an exception in either one stops the
        /// insert.
        /// </summary>
        public static void CreateAvItemsRecord(TransactionMetadata transactionMetadata, string connectionString)
        {
            const string sql = "AV_Items_Insert";
            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                var r = connection.Execute(sql, new
                {
                    TrackingNumber = transactionMetadata.TrackingNumber,
                    ChartLength = transactionMetadata.GetTotalDocumentLength().ToString(),
                    ChartAltLength = transactionMetadata.GetTotalDocumentAltLength().ToString(),
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Creates a visit for an indexed patient through CreateVisit, choosing one of four
        /// parameter sets depending on which of DOB and AdmitDate are set. A date counts as set
        /// only when its year is above 1. DateTime.MinValue, or any other year-1 value, is treated
        /// as missing, and that parameter is left out of the call instead of being sent.
        /// </summary>
        public static void CreatePatientVisitIndex(int trackingNumber, PatientAssignment patientAssignment,
            int patientNumber, string connectionString)
        {
            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The outer branch tests DOB, and the inner branches test AdmitDate. For example,
                // a set DOB with a default AdmitDate takes the second block, which sends DOB but
                // no AdmitDate. All four blocks repeat the same remaining parameters, so a new
                // field has to be added to each of them.
                if (patientAssignment.IndexedPatient.DOB.Year > 1)
                {
                    if (patientAssignment.IndexedPatient.AdmitDate.Year > 1)
                    {
                        const string sql = "Aldavo.dbo.CreateVisit";
                        var r = connection.Execute(sql, new
                            {
                                LastName = patientAssignment.IndexedPatient.LastName,
                                FirstName = patientAssignment.IndexedPatient.FirstName,
                                AccountNumber = patientAssignment.IndexedPatient.AccountNumber,
                                MRN = patientAssignment.IndexedPatient.MRN,
                                DOB = patientAssignment.IndexedPatient.DOB,
                                InsuranceID = patientAssignment.IndexedPatient.InsuranceID,
                                Payer = patientAssignment.IndexedPatient.Payer,
                                AdmitDate = patientAssignment.IndexedPatient.AdmitDate,
                                TrackingNumber = trackingNumber,
                                PatientNumber = patientNumber,
                                UserID = patientAssignment.UserID
                            },
                            commandType: CommandType.StoredProcedure);
                    }
                    else
                    {
                        const string sql = "Aldavo.dbo.CreateVisit";
                        var r = connection.Execute(sql, new
                            {
                                LastName = patientAssignment.IndexedPatient.LastName,
                                FirstName = patientAssignment.IndexedPatient.FirstName,
                                AccountNumber = patientAssignment.IndexedPatient.AccountNumber,
                                MRN = patientAssignment.IndexedPatient.MRN,
                                DOB = patientAssignment.IndexedPatient.DOB,
                                InsuranceID = patientAssignment.IndexedPatient.InsuranceID,
                                Payer = patientAssignment.IndexedPatient.Payer,
                                TrackingNumber = trackingNumber,
                                PatientNumber = patientNumber,
                                UserID = patientAssignment.UserID
                            },
                            commandType: CommandType.StoredProcedure);
                    }
                }
                else
                {
                    // DOB is missing here, so both blocks below leave DOB out; this first block
                    // still sends AdmitDate.
                    if (patientAssignment.IndexedPatient.AdmitDate.Year > 1)
                    {
                        const string sql = "Aldavo.dbo.CreateVisit";
                        var r = connection.Execute(sql, new
                            {
                                LastName = patientAssignment.IndexedPatient.LastName,
                                FirstName = patientAssignment.IndexedPatient.FirstName,
                                AccountNumber = patientAssignment.IndexedPatient.AccountNumber,
                                MRN = patientAssignment.IndexedPatient.MRN,
                                InsuranceID = patientAssignment.IndexedPatient.InsuranceID,
                                Payer = patientAssignment.IndexedPatient.Payer,
                                AdmitDate = patientAssignment.IndexedPatient.AdmitDate,
                                TrackingNumber = trackingNumber,
                                PatientNumber = patientNumber,
                                UserID = patientAssignment.UserID
                            },
                            commandType: CommandType.StoredProcedure);
                    }
                    else
                    {
                        // Neither date is set, so only names, identifiers, payer, tracking number,
                        // patient number and user are sent.
                        const string sql = "Aldavo.dbo.CreateVisit";
                        var r = connection.Execute(sql, new
                            {
                                LastName = patientAssignment.IndexedPatient.LastName,
                                FirstName = patientAssignment.IndexedPatient.FirstName,
                                AccountNumber = patientAssignment.IndexedPatient.AccountNumber,
                                MRN = patientAssignment.IndexedPatient.MRN,
                                InsuranceID = patientAssignment.IndexedPatient.InsuranceID,
                                Payer = patientAssignment.IndexedPatient.Payer,
                                TrackingNumber = trackingNumber,
                                PatientNumber = patientNumber,
                                UserID = patientAssignment.UserID
                            },
                            commandType: CommandType.StoredProcedure);
                    }
                }
            }
        }

        /// <summary>
        /// Links a tracking number and patient number to an existing visit through IndexToVisit.
        /// The two visit identifiers are optional parameters, each added only when positive, so the
        /// procedure may receive both of them, one, or neither.
        /// </summary>
        public static void IndexToExistingPatient(int trackingNumber, PatientAssignment patientAssignment, 
            int patientNumber, string applicationCode, string connectionString)
        {
            DynamicParameters queryParams = new DynamicParameters();
            // A zero or negative ID counts as absent. For example, HL7VisitID 0 with VisitID 42
            // sends only VisitID.
            if (patientAssignment.IndexedPatient.HL7VisitID > 0)
            {
                queryParams.Add("HL7_VisitID", patientAssignment.IndexedPatient.HL7VisitID, DbType.Int32,
                    ParameterDirection.Input);
            }

            if (patientAssignment.IndexedPatient.VisitID > 0)
            {
                queryParams.Add("VisitID", patientAssignment.IndexedPatient.VisitID, DbType.Int32,
                    ParameterDirection.Input);
            }

            // These parameter names (TrackNo, PatientNo, IndexedByRHA_ID) differ from those used
            // elsewhere in this class. Stored procedure parameters bind by name, so they must
            // match IndexToVisit's own names.
            queryParams.Add("TrackNo", trackingNumber, DbType.Int32, ParameterDirection.Input);
            queryParams.Add("PatientNo", patientNumber, DbType.Int32, ParameterDirection.Input);
            // The user ID is typed as AnsiString, so it is sent as a non-Unicode varchar rather
            // than nvarchar.
            queryParams.Add("IndexedByRHA_ID", patientAssignment.UserID, DbType.AnsiString, ParameterDirection.Input);

            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                const string sql = "aldavo.dbo.IndexToVisit";
                var r = connection.Execute(sql, queryParams, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Stores one note for a patient under a tracking number. A blank body returns without
        /// touching the database, and errors from the procedure propagate to the caller.
        /// </summary>
        public static void SavePatientNotes(int trackingNumber, int patientNumber,
                           string noteType, string noteBody, string userId, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(noteBody))
            {
                return;
            }

            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                const string sql = "Aldavo.dbo.VCNotes_Create";
                // The anonymous member names become the procedure's parameter names, so notetext
                // and user_id must stay spelled as VCNotes_Create expects.
                connection.Execute(sql, new
                    {
                        trackingNumber = trackingNumber,
                        patientNumber = patientNumber,
                        noteType = noteType,
                        notetext = noteBody,
                        user_id = userId
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Saves a page range for a patient unless it is blank or the word ALL in any letter case.
        /// For example, "all" returns early while "3-7" is passed on unchanged. The comparison uses
        /// the whole string without trimming, so " ALL " with spaces is still written.
        /// </summary>
        public static void SavePatientIndexingPageRange(int trackingNumber, int patientNumber,
                        string pageRange, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(pageRange) || pageRange.ToUpper() == "ALL")
            {
                return;
            }

            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                const string sql = "Aldavo.dbo.VCPatientPages_Update";
                connection.Execute(sql, new
                    {
                        trackingNumber = trackingNumber,
                        patientNumber = patientNumber,
                        pageRange = pageRange
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Sets a text custom field and then raises CustomFieldValueChanged with the original
        /// string. The write and the event share one try block, so a failure in either is logged
        /// and swallowed, and a failed write means the event is never raised. A blank value returns
        /// early, so it neither clears the field nor raises the event.
        /// </summary>
        public static void InsertCustomFieldTextValue(int fieldId, int trackingNumber, int patientNumber,
                          string fieldValue, string userId, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                return;
            }

            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "Custom.SetFieldValue";
                    // ValueType is a one-character code sent alongside Value. The sibling methods
                    // call the same procedure with 'D', 'B', 'N' and 'S'.
                    connection.Execute(sql, new
                        {
                            TrackingNumber = trackingNumber,
                            PatientNumber = patientNumber,
                            FieldID = fieldId,
                            ValueType = 'T',
                            Value = fieldValue,
                            UserID = userId
                        },
                        commandType: CommandType.StoredProcedure);
                }

                // The engine is built with the sanitised connection string after the write's
                // connection has been disposed. The last argument passed here is always an empty
                // string.
                var eventActionEngine = new EventActionEngine(connectionString.SanitizeConnectionString());
                eventActionEngine.CustomFieldValueChanged(trackingNumber, patientNumber, fieldId, fieldValue, string.Empty);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.InsertCustomFieldTextValue", $"Tracking Number: {trackingNumber}; Field ID: {fieldId}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Follows the same flow as the text variant, but first converts the value with
        /// DateTime.Parse under the current culture. An unparsable string throws FormatException
        /// inside the try, so the error is logged, nothing is stored and no event is raised. The
        /// event receives the original string, not the parsed date.
        /// </summary>
        public static void InsertCustomFieldDateValue(int fieldId, int trackingNumber, int patientNumber,
                          string fieldValue, string userId, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                return;
            }

            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "Custom.SetFieldValue";
                    connection.Execute(sql, new
                        {
                            TrackingNumber = trackingNumber,
                            PatientNumber = patientNumber,
                            FieldID = fieldId,
                            ValueType = 'D',
                            Value = DateTime.Parse(fieldValue),
                            UserID = userId
                        },
                        commandType: CommandType.StoredProcedure);
                }

                var eventActionEngine = new EventActionEngine(connectionString.SanitizeConnectionString());
                eventActionEngine.CustomFieldValueChanged(trackingNumber, patientNumber, fieldId, fieldValue, string.Empty);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.InsertCustomFieldDateValue", $"Tracking Number: {trackingNumber}; Field ID: {fieldId}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Follows the same flow, converting the value with the ToBool extension before sending.
        /// The event still receives the raw string.
        /// </summary>
        public static void InsertCustomFieldBooleanValue(int fieldId, int trackingNumber, int patientNumber,
                          string fieldValue, string userId, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                return;
            }

            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "Custom.SetFieldValue";
                    connection.Execute(sql, new
                        {
                            TrackingNumber = trackingNumber,
                            PatientNumber = patientNumber,
                            FieldID = fieldId,
                            ValueType = 'B',
                            Value = fieldValue.ToBool(),
                            UserID = userId
                        },
                        commandType: CommandType.StoredProcedure);
                }

                var eventActionEngine = new EventActionEngine(connectionString.SanitizeConnectionString());
                eventActionEngine.CustomFieldValueChanged(trackingNumber, patientNumber, fieldId, fieldValue, string.Empty);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.InsertCustomFieldBooleanValue", $"Tracking Number: {trackingNumber}; Field ID: {fieldId}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Follows the same flow, but no conversion happens in this method. The string is sent as
        /// is with code 'N', so a non-numeric string is not rejected here.
        /// </summary>
        public static void InsertCustomFieldNumberValue(int fieldId, int trackingNumber, int patientNumber,
                                  string fieldValue, string userId, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                return;
            }

            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "Custom.SetFieldValue";
                    connection.Execute(sql, new
                        {
                            TrackingNumber = trackingNumber,
                            PatientNumber = patientNumber,
                            FieldID = fieldId,
                            ValueType = 'N',
                            Value = fieldValue,
                            UserID = userId
                        },
                        commandType: CommandType.StoredProcedure);
                }

                var eventActionEngine = new EventActionEngine(connectionString.SanitizeConnectionString());
                eventActionEngine.CustomFieldValueChanged(trackingNumber, patientNumber, fieldId, fieldValue, string.Empty);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.InsertCustomFieldNumberValue", $"Tracking Number: {trackingNumber}; Field ID: {fieldId}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Follows the same flow with code 'S', sending the selection as the raw string.
        /// </summary>
        public static void InsertCustomFieldSelectionValue(int fieldId, int trackingNumber, int patientNumber,
                                  string fieldValue, string userId, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                return;
            }

            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "Custom.SetFieldValue";
                    connection.Execute(sql, new
                        {
                            TrackingNumber = trackingNumber,
                            PatientNumber = patientNumber,
                            FieldID = fieldId,
                            ValueType = 'S',
                            Value = fieldValue,
                            UserID = userId
                        },
                        commandType: CommandType.StoredProcedure);
                }

                var eventActionEngine = new EventActionEngine(connectionString.SanitizeConnectionString());
                eventActionEngine.CustomFieldValueChanged(trackingNumber, patientNumber, fieldId, fieldValue, string.Empty);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.InsertCustomFieldSelectionValue", $"Tracking Number: {trackingNumber}; Field ID: {fieldId}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Resolves the user's home team and passes it, with the tracking number and application
        /// code, to AssignPermissions. The lookup sits inside the try, so a failure there is logged
        /// and no permissions call is made.
        /// </summary>
        public static void AssignPermissions(int trackingNumber, string userId, string applicationCode, string connectionString)
        {
            try
            {
                string homeTeam = ClientDataAccess.GetHomeTeamForUser(userId, connectionString);

                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "Aldavo.dbo.AssignPermissions";
                    connection.Execute(sql, new
                        {
                            trackingNumber = trackingNumber,
                            hometeam = homeTeam,
                            appCode = applicationCode
                        },
                        commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.AssignPermissions", $"Tracking Number: {trackingNumber}; User ID: {userId}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Records the version a user runs for an app code, stamped with the current local time.
        /// Failures are logged and not rethrown.
        /// </summary>
        public static void UpdateRHAAppVersion(string userId, string appVersion, string appCode, string connectionString)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "RHAAppVersion_Update";
                    connection.Execute(sql, new
                        {
                            userId = userId,
                            appCode = appCode,
                            appVersion = appVersion,
                            lastUpdated = DateTime.Now
                        },
                        commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.UpdateRHAAppVersion", $"User ID: {userId}; App Version: {appVersion}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        public static void UpdateLastUsedDate(string userId, DateTime lastUsedDate, string connectionString)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "RHA_UpdateLastUsedDate";
                    // Only the date part is sent, as an eight-digit year-month-day string, so the
                    // time of lastUsedDate is dropped. The shorthand member userId becomes a
                    // parameter named userId.
                    connection.Execute(sql, new { userId, lastUsedDate = lastUsedDate.ToString("yyyyMMdd") }, commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.UpdateLastUsedDate", $"User ID: {userId}", ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Sets the status for one tracking number. On failure it uses the LogException overload
        /// that also takes the tracking number as a separate argument.
        /// </summary>
        public static void UpdateAldavoStatus(int trackingnumber, string status, string connectionString)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    const string sql = "Aldavo.dbo.Aldavo_UpdateStatus";
                    connection.Execute(sql, new { trackingnumber, status }, commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.FilingApp, "ServerDataAccess.UpdateAldavoStatus", $"Error updating aldavo status; TrackNo {trackingnumber}", trackingnumber, ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Creates an auto-index event row and returns the integer the procedure selects. Single()
        /// requires exactly one row, so zero rows or more than one throw InvalidOperationException,
        /// which is not caught here. AutoIndexed is fixed at 1, and userName is stored as
        /// AnonymousUserInfo.
        /// </summary>
        public static int CreateRecord(string userName, string mrn, string accountNumber, string userId, DateTime dateStamp, string connectionString)
        {
            const string sql = "AutoIndexEvents_Create";
            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                var r = connection.Query<int>(sql,
                    new
                    {
                        AnonymousUserInfo = userName,
                        MRN = mrn,
                        AccountNum = accountNumber,
                        IndexedByRHA_ID = userId,
                        dateStamp = dateStamp,
                        AutoIndexed = 1
                    },
                    commandType: CommandType.StoredProcedure).Single();

                return r;
            }
        }

        /// <summary>
        /// Plain parameterised INSERT against a three-part name, so the connection must be able to
        /// reach the aldavo database.
        /// </summary>
        public static void CreateAutoIndexCustomField(AutoIndexCustomField field, string connectionString)
        {
            // This is a plain text command. Dapper binds each @name to the member of the anonymous
            // object with the same name, so renaming the AutoIndexCustomField properties would
            // break the binding.
            var insertSql = @"
INSERT INTO [aldavo].[dbo].[AutoIndexEvents_CustomFields] (AutoIndexEventId, CustomFieldId, CustomFieldValue)
VALUES(@AutoIndexEventId, @CustomFieldId, @CustomFieldValue)
";

            using (var connection = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                connection.Execute(insertSql, new { field.AutoIndexEventId, field.CustomFieldId, field.CustomFieldValue });
            }
        }

        /// <summary>
        /// Returns the first string the procedure selects for the given user info, or null when the
        /// procedure returns no rows. Exceptions reach the caller.
        /// </summary>
        public static string GetRhaIdFromAnonymousUserInfo(string userInfo, string connectionString)
        {
            const string sql = "AutoIndexEvents_GetRhaIdFromAnonymousUserInfo";
            using (var connection = new SqlConnection(connectionString))
            {
                var r = connection.Query<string>(sql,
                    new
                    {
                        AnonymousUserInfo = userInfo
                    },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();

                return r;
            }
        }
    }
}
