/*
 * Wraps the Aldavo transaction records behind one method per query or stored procedure, run
 * through Dapper. Reads go either to CoreTransactionDataView by TrackNo or to named procedures,
 * and writes go to procedures. The private helpers GetColumn, Execute and GetDetailsRow hold the
 * shared single-value, no-result and first-row patterns. Only the connection string is kept, so
 * calls can come in any order, and each one opens, uses and disposes its own SqlConnection.
 * Lookups that find nothing return the type's default rather than throwing, except where noted
 * below.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Trace.Common.Clients.DataAccess;
using Trace.Common.Transactions.Models;

namespace Trace.Common.Transactions.DataAccess
{
    /// <summary>
    /// Reads and writes the core transaction records (Aldavo) for Transaction and TransactionChain.
    /// Each call opens and disposes its own connection; the connection string is used as given.
    /// </summary>
    public class TransactionDataAccess
    {
        public TransactionDataAccess(string connectionString)
        {
            ConnectionString = connectionString;
        }

        private string ConnectionString { get; }

        /// <summary>
        /// Creates the transaction record and then grants its team access under the app code.
        /// </summary>
        public void CreateTransaction(int serverId, string rensavanAppCode, string tranType, string subType, int trackingNumber,
            string userId, string tranTeam, int tranSource, string transactionStatus)
        {
            // One timestamp is taken so that TransactionDate, DateCreated, DateModified and the
            // received date and time strings all agree. It is local time, not UTC.
            var now = DateTime.Now;
            using (var conn = new SqlConnection(ConnectionString))
            {
                // DateReceived and TimeReceived are the same instant as text. The date is eight
                // digits as yyyyMMdd, and the time is six 24-hour digits, so 2:05:09 PM gives
                // "140509".
                conn.Execute("[dbo].[Import_CreateDocumentTransaction]", new
                {
                    TrackingNumber = trackingNumber,
                    TransactionType = tranType,
                    TransactionSubtype = subType,
                    TransactionStatus = transactionStatus,
                    OperatorId = userId,
                    ServerId = serverId,
                    TranSource = tranSource,
                    TransactionDate = now,
                    DateReceived = now.ToString("yyyyMMdd"),
                    TimeReceived = now.ToString("HHmmss"),
                    TransactionApplCode = rensavanAppCode,
                    HomeTeam = tranTeam,
                    DateCreated = now,
                    DateModified = now
                }, commandType: CommandType.StoredProcedure);

                // Runs only after the create call returns, on the same connection. The two calls
                // share no SQL transaction, so if this one throws, the created record stays
                // without its team's permissions.
                conn.Execute("[dbo].[AssignPermissions]", new
                {
                    TrackNo = trackingNumber,
                    TeamId = tranTeam,
                    AppType = rensavanAppCode
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Takes the next free tracking number, issued to the given user or application; -1 when none is given.
        /// </summary>
        public int GetTrackingNumber(string rhaId)
        {
            // Asks for a block of one number. DefaultIfEmpty(-1) turns an empty block into -1,
            // which callers test for; otherwise the single number is returned.
            return ClientDataAccess.GetTrackingNumberBlock(rhaId, 1, ConnectionString).DefaultIfEmpty(-1).First();
        }

        public string GetAldavoTransactionType(int trackingNumber)
        {
            return GetTransactionAndSubTransactionType(trackingNumber).Item1;
        }

        /// <summary>
        /// Both parts are null when the transaction is not found.
        /// </summary>
        public Tuple<string, string> GetTransactionAndSubTransactionType(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Dapper maps the two columns to the value tuple by position, not by name. When no
                // row matches, FirstOrDefault gives the default tuple, so both items are null
                // rather than an exception being thrown.
                var row = conn.Query<(string TranType, string SubTranType)>(
                    "SELECT TranType, SubTranType FROM CoreTransactionDataView WHERE TrackNo = @TrackNo",
                    new { TrackNo = trackingNumber }).FirstOrDefault();
                return Tuple.Create(row.TranType, row.SubTranType);
            }
        }

        public async Task<(string tranAppType, string tranSubType, string tranStatus)> GetTranAndSubTypeWithStatusAsync(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Uses the same positional mapping with three columns, so an unknown tracking
                // number yields a tuple of three nulls. The connection is disposed only after the
                // awaited query finishes.
                return (await conn.QueryAsync<(string, string, string)>(
                    "SELECT TranType, SubTranType, [Status] FROM CoreTransactionDataView WHERE TrackNo = @TrackNo",
                    new { TrackNo = trackingNumber })).FirstOrDefault();
            }
        }

        public string GetSubType(int trackingNumber)
        {
            // Runs the full two-column query and drops the type.
            return GetTransactionAndSubTransactionType(trackingNumber).Item2;
        }

        public string GetTransactionStatus(int trackingNumber)
        {
            // The bracketed name is placed into the SQL text by GetColumn, so it must be a column
            // name of the view.
            return GetColumn("[Status]", trackingNumber);
        }

        public string GetTransactionTeam(int trackingNumber)
        {
            return GetColumn("TranTeam", trackingNumber);
        }

        public async Task<string> GetTransactionTeamAsync(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Async form of GetTransactionTeam; returns null when no row matches.
                return (await conn.QueryAsync<string>("SELECT TranTeam FROM CoreTransactionDataView WHERE TrackNo = @TrackNo",
                    new { TrackNo = trackingNumber })).FirstOrDefault();
            }
        }

        public string GetTransactionUserID(int trackingNumber)
        {
            return GetColumn("DemRHA_ID", trackingNumber);
        }

        /// <summary>
        /// The home team of the user who created the transaction.
        /// </summary>
        public string GetTeamCreator(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Uses an inner join, so a transaction whose DemRHA_ID has no RHA row gives null,
                // the same as an unknown tracking number.
                return conn.Query<string>(@"SELECT R.HomeTeam FROM CoreTransactionDataView CS
INNER JOIN RHA R ON R.RHA_ID = CS.DemRHA_ID
WHERE CS.TrackNo = @TrackNo", new { TrackNo = trackingNumber }).FirstOrDefault();
            }
        }

        public void SetTeamID(int trackingNumber, string teamId)
        {
            Execute("Transaction_SetTeam", new { TrackingNumber = trackingNumber, TeamID = teamId });
        }

        public void SetUserID(int trackingNumber, string userId)
        {
            Execute("Transaction_SetUser", new { TrackingNumber = trackingNumber, UserID = userId });
        }

        public void SetHiddenValue(int trackingNumber, bool isHidden)
        {
            Execute("TransactionStatus_MarkHidden", new { TrackingNumber = trackingNumber, IsHidden = isHidden });
        }

        public void AssignSecurityGroup(int trackingNumber, string secGroupId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Single() needs the procedure to return exactly one row and throws otherwise. A
                // value above zero means the group is already on the transaction.
                var isAssigned = conn.Query<int>("Security_IsGroupAssigned", new { TrackNo = trackingNumber, SecurityGroup = secGroupId },
                    commandType: CommandType.StoredProcedure).Single() > 0;
                // The insert runs only when the check finds no assignment, so sequential repeated
                // calls do not add the group again. The check and the insert are two separate
                // commands.
                if (!isAssigned)
                {
                    conn.Execute("Security_InsertGroup", new { TrackNo = trackingNumber, SecurityGroup = secGroupId },
                        commandType: CommandType.StoredProcedure);
                }
            }
        }

        public async Task<CoreTransactionInfo> GetCoreTransactionInfoAsync(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Columns map onto CoreTransactionInfo by name; the result is null when the
                // procedure returns no row.
                return (await conn.QueryAsync<CoreTransactionInfo>("Transaction_GetCoreInfo", new { TrackingNumber = trackingNumber },
                    commandType: CommandType.StoredProcedure)).FirstOrDefault();
            }
        }

        public DocumentDetails GetDocumentDetails(int trackingNumber, string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // UserID goes to the procedure with the tracking number. The result is null when
                // no row comes back.
                return conn.Query<DocumentDetails>("Transaction_GetDocumentDetails", new { TrackingNumber = trackingNumber, UserID = userId },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// userId defaults to null, which is passed to the procedure as a null UserID parameter.
        /// </summary>
        public DataRow GetFaxCertDetails(int trackingNumber, string userId = null)
        {
            return GetDetailsRow("Transaction_GetFaxCertDetails", new { TrackingNumber = trackingNumber, UserID = userId });
        }

        /// <summary>
        /// The parameter order here is user, then tracking number, unlike GetFaxCertDetails.
        /// Because the types differ, a swapped call does not compile.
        /// </summary>
        public DataRow GetPixCertDetails(string userId, int trackingNumber)
        {
            return GetDetailsRow("Transaction_GetPixCertDetails", new { TrackingNumber = trackingNumber, UserID = userId });
        }

        public DataRow GetSelfCertDetails(int trackingNumber)
        {
            return GetDetailsRow("Transaction_GetSelfCertDetails", new { TrackingNumber = trackingNumber });
        }

        public DataRow GetVoiceAnywhereDetails(string userId, int trackingNumber)
        {
            return GetDetailsRow("Transaction_GetVoiceAnywhereDetails", new { TrackingNumber = trackingNumber, UserID = userId });
        }

        public DataRow GetVoiceAutoRecordDetails(int trackingNumber)
        {
            return GetDetailsRow("Transaction_GetVoiceAutoRecordDetails", new { TrackingNumber = trackingNumber });
        }

        public DataRow GetVoiceOnDemandDetails(string userId, int trackingNumber)
        {
            return GetDetailsRow("Transaction_GetVoiceOnDemandDetails", new { TrackingNumber = trackingNumber, UserID = userId });
        }

        /// <summary>
        /// 0 when the patient has no active consent form other than excludeTrackingNumber.
        /// </summary>
        public int GetActiveConsentFormTrackingNumber(string patientId, string siteId, int excludeTrackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // FirstOrDefault on int gives 0 when the procedure returns no row, which is the
                // "none" value the summary describes.
                return conn.Query<int>("Transaction_GetActiveConsentForm",
                    new { PatientID = patientId, SiteID = siteId, ExcludeTrackingNumber = excludeTrackingNumber },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// The transaction that childTrackingNumber was split from, or null.
        /// </summary>
        public int? GetTransactionSplitParent(int childTrackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Querying as int? lets both a missing row and a NULL ParentTrackNo come back as
                // null.
                return conn.Query<int?>("SELECT ParentTrackNo FROM VCSplitLookup WHERE TrackNo = @TrackNo",
                    new { TrackNo = childTrackingNumber }).FirstOrDefault();
            }
        }

        /// <summary>
        /// The transaction this one was split or annotated from, or null for an originator.
        /// </summary>
        public int? GetParentTrackingNumber(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<int?>("Transaction_GetParentTrackingNumber", new { TrackingNumber = trackingNumber },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Every transaction made from this one, directly or through its children.
        /// </summary>
        public List<int> GetDescendantTrackingNumbers(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // ToList reads all rows before the connection is disposed. The result is an empty
                // list, never null, when there are no descendants.
                return conn.Query<int>("Transaction_GetDescendantTrackingNumbers", new { TrackingNumber = trackingNumber },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public void UpdatePageCountForTransaction(int trackingNumber, int pageCount)
        {
            Execute("Transaction_UpdatePageCount", new { TrackingNumber = trackingNumber, PageCount = pageCount });
        }

        /// <summary>
        /// The folder under which the server keeps its transaction files.
        /// </summary>
        public string GetMediaFilePath(int serverId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Returns null when the procedure returns no row for the server.
                return conn.Query<string>("Server_GetMediaFilePath", new { ServerID = serverId },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Whether a screen recording movie was built for the transaction.
        /// </summary>
        public bool TransactionHasMovie(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Returns false when the procedure returns no row.
                return conn.Query<bool>("Transaction_HasMovie", new { TrackingNumber = trackingNumber },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Unknown when no status is stored for the page.
        /// </summary>
        public TransactionDocumentIndexingTrainingStatus GetTransactionDocumentIndexingTrainingStatus(int trackingNumber, int page)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Reading as int? lets both a missing row and a stored NULL map to Unknown.
                var status = conn.Query<int?>("DocumentIndexingTraining_GetStatus", new { TrackingNumber = trackingNumber, Page = page },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();
                // The cast does not check the value, so a stored number with no matching member
                // comes back as that raw enum value.
                return status.HasValue ? (TransactionDocumentIndexingTrainingStatus)status.Value : TransactionDocumentIndexingTrainingStatus.Unknown;
            }
        }

        public void SetTransactionDocumentIndexingTrainingStatus(string userId, int trackingNumber, int page, TransactionDocumentIndexingTrainingStatus status)
        {
            // The enum is sent as its int value, the form
            // GetTransactionDocumentIndexingTrainingStatus casts back.
            Execute("DocumentIndexingTraining_SetStatus", new { UserID = userId, TrackingNumber = trackingNumber, Page = page, Status = (int)status });
        }

        private string GetColumn(string column, int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // The column name is put into the SQL text as is, so every caller passes a fixed
                // column name of CoreTransactionDataView; only trackingNumber is a parameter.
                // Dapper converts the first column of the first row to string, or gives null when
                // nothing matches.
                return conn.Query<string>($"SELECT {column} FROM CoreTransactionDataView WHERE TrackNo = @TrackNo",
                    new { TrackNo = trackingNumber }).FirstOrDefault();
            }
        }

        private void Execute(string procedure, object parameters)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // This is the shared write path for procedures with no result. The affected-row
                // count that Execute returns is dropped.
                conn.Execute(procedure, parameters, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The first row the procedure returns, or null when it returns none.
        /// </summary>
        private DataRow GetDetailsRow(string procedure, object parameters)
        {
            // The using order disposes the reader before the connection.
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(procedure, parameters, commandType: CommandType.StoredProcedure))
            {
                var table = new DataTable();
                // Load copies every row into the table, so the returned DataRow stays readable
                // after the reader and connection are gone. Its Table property gives the column
                // schema.
                table.Load(reader);
                return table.Rows.Count == 0 ? null : table.Rows[0];
            }
        }
    }
}
