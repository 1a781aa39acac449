/*
 * Reads and writes fax transaction data in SQL Server through Dapper, mostly by calling stored
 * procedures and in a few places by running inline SQL. FaxDataAccess keeps one connection string
 * for its instance methods and cleans it once in its constructor. Its static members, and the
 * static FaxInterfaceAccountsDataAccess class, take a connection string on every call and clean it
 * each time. Every method opens its own SqlConnection in a using block, so no connection or
 * transaction spans two calls, and a failure partway through leaves earlier writes in place.
 * SubmitFax is the main write path: it takes one new tracking number per destination and queues
 * one fax row for each.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using Trace.Common.Transactions.Faxes.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes.DataAccess
{
    public class FaxDataAccess
    {
        #region Constructors

        /// <summary>
        /// The connection string is cleaned here once. Instance methods use ConnectionString as
        /// stored, so a value assigned later through the public setter is used without that
        /// cleaning.
        /// </summary>
        public FaxDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        #endregion Constructors

        #region Properties

        public string ConnectionString { get; set; }

        #endregion Properties

        #region Methods
	
		/// <summary>
		/// Runs the coversheet procedure with the team as its only parameter and copies every row
		/// into a list before the connection is disposed.
		/// </summary>
		public static List<CoversheetDataElement> GetCoversheetDataElements(string team, string userid, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
				{
					return cn.Query<CoversheetDataElement>("Fax_GetCoversheetDataElements", new { @Team = team }, commandType: CommandType.StoredProcedure).ToList();
				}
		}

		/// <summary>
		/// Returns every setting row for one interface as a list, which is empty when the procedure
		/// yields no rows.
		/// </summary>
		public static List<FaxInterfaceSettingData> GetAllSettingForFaxInterface(int faxInterfaceId, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
			{
				return cn.Query<FaxInterfaceSettingData>("FaxInterfaceSettings_GetAllSettingsForInterface",
					new
					{
						@FaxInterfaceId = faxInterfaceId
					},
					commandType: CommandType.StoredProcedure).ToList();
			}
		}
		/// <summary>
		/// Sends all four fields of the setting to the save procedure in one call; nothing is read
		/// back.
		/// </summary>
		public static void SaveFaxInterfaceSetting(FaxInterfaceSetting interfaceSetting, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
				{
					cn.Execute("FaxInterfaceSettings_SaveSetting",
						new
							{
								@SettingID = interfaceSetting.SettingID,
								@InterfaceID = interfaceSetting.InterfaceID,
								@SettingName = interfaceSetting.SettingName,
								@SettingValue = interfaceSetting.SettingValue
							},
						commandType: CommandType.StoredProcedure);
				}
		}

		/// <summary>
		/// The procedure's single value decides the result. No row gives SingleOrDefault's 0 and so
		/// false, any value above zero gives true, and more than one row makes SingleOrDefault
		/// throw.
		/// </summary>
		public static bool FaxInterfaceSettingExists(Guid settingId, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
			{
				return cn.Query<int>("FaxInterfaceSettings_SettingExists",
					new
						{
							@SettingID = settingId
						},
					commandType: CommandType.StoredProcedure).SingleOrDefault() > 0;
			}
		}

        /// <summary>
        /// For each destination number, takes a fresh tracking number and queues one fax row linked
        /// back to trackingNumber, then returns a map from each number to its new tracking number.
        /// An empty collection queues nothing and returns an empty map.
        /// </summary>
        public Dictionary<string, int> SubmitFax(Int32 trackingNumber, Collection<String> numbers, String source, String userId, String pageCount,
			FaxCoverSheet coverSheet, string faxCommand = "FC-FORWARD")
        {
			// The coversheet is included only when one is given and marked as selected. A null
			// coversheet is replaced by a default FaxCoverSheet so the property reads further down
			// don't fail, and its default field values go to the procedure.
			var includeCoversheet = false;
			if (coverSheet != null)
			{
				if (coverSheet.IsCoversheetSelected)
				{
					includeCoversheet = true;
				}
			}
            else
            {
				coverSheet = new FaxCoverSheet();
            }

	        // Keys are destination numbers. If the same number appears twice, Add throws
	        // ArgumentException after a tracking number has already been taken for the repeat and
	        // the earlier numbers have already been queued.
	        var newTrackingItems = new Dictionary<string, int>();

	        foreach (var number in numbers)
	        {
		        var currentTrackingNumber = Transaction.GetTrackingNumber(userId, ConnectionString);
		        // A value of -1 from GetTrackingNumber signals failure. Throwing here stops the
		        // loop, but rows already queued for earlier numbers stay, because each number is
		        // written on its own connection.
		        if (currentTrackingNumber == -1)
		        {
			        throw new InvalidOperationException("Could not get a new tracking number!");
		        }

				// Save the new generated tracking number with the phone number
		        newTrackingItems.Add(number, currentTrackingNumber);
				// Uses the stored ConnectionString as is, with no cleaning on this path.
				using (var cn = new SqlConnection(ConnectionString))
				{
					// TrackingNumber carries the original transaction and NewTrackingNumber the
					// one just issued. RecipientID joins user and number, so userId "u1" with
					// number "5550100" gives "u1#5550100". DateQueued is this machine's local
					// time, taken separately for each row.
					cn.Execute("Fax_SubmitFax",
						new
							{
								@Source = source,
								@UserID = userId,
								@TrackingNumber = trackingNumber,
								@NewTrackingNumber = currentTrackingNumber,
								@RecipientID = string.Format("{0}#{1}", userId, number),
								@PageCount = pageCount,
								@DestFaxNo = coverSheet.FaxDestination,
								@ToLocation = coverSheet.ToLocation,
								@FaxSender = coverSheet.FaxSender,
								@Subject = coverSheet.Subject,
								@Company = coverSheet.Company,
								@DateQueued = DateTime.Now,
								@Notes = coverSheet.Notes,
								@IncludeCoversheet = includeCoversheet,
								@Command = faxCommand
							},
						commandType: CommandType.StoredProcedure);
				}
	        }
	        
			return newTrackingItems;
        }

        /// <summary>
        /// Queues an interproc request for the image agent to flip the transaction, then writes an
        /// audit entry. Both run on one connection but not in a transaction, so a failed audit
        /// insert leaves the flip request queued. The degrees value travels in the NumberOfPages
        /// parameter.
        /// </summary>
        public void RotateFax(String userId, String source, Int32 trackingNumber, Int32 degrees)
        {
			using (var cn = new SqlConnection(ConnectionString))
			{
				cn.Execute("InsertInterprocRecord",
					new
						{
							@FormSig = source,
							@ProcTo = "ImageAgent",
							@Command = "Flip",
							@CoverPage = string.Empty,
							@TrackingNumber = trackingNumber,
							@NumberOfPages = degrees,
							@Response = "N"
						},
					commandType: CommandType.StoredProcedure);

				cn.Execute("Auditing_Insert",
					new
						{
							@UserObjectType = (short) Auditing.UserObjectType.FaxcertUser,
							@GroupObjectType = false,
							@UserId = userId,
							@ObjectId = trackingNumber,
							@ChangeXml = "<Changes><Change group=\"Transaction\"/><Notes>Rotated transaction</Notes></Changes>"
						},
					commandType: CommandType.StoredProcedure);
			}
        }

		/// <summary>
		/// SingleOrDefault yields null when no fax item has this tracking number, and appending
		/// string.Empty turns that null into "", so callers never get null. Two matching rows make
		/// it throw.
		/// </summary>
		public string GetPreviousFaxDestination(Int32 trackingNumber)
		{
			using (var cn = new SqlConnection(ConnectionString))
			{
				return cn.Query<string>
					("SELECT [DestFaxNo] FROM [Aldavo].[dbo].[FC_FaxItems] WHERE TrackNo=@TrackingNumber", 
					new 
						{
							@TrackingNumber = trackingNumber
						})
						.SingleOrDefault() + string.Empty;
			}
		}

		/// <summary>
		/// Passes the tracking number and failover flag to the procedure; no result is read back.
		/// </summary>
		public void UpdateFailoverFlag(Int32 trackingNumber, Boolean processedByFailoverSystem)
		{
			using (var cn = new SqlConnection(ConnectionString))
				{
					cn.Execute("OutgoingFaxAttempts_UpdateFailoverFlag", new
						{
							TrackingNumber = trackingNumber,
							IsFailover = processedByFailoverSystem
						}, commandType: CommandType.StoredProcedure);
				}
		}

		/// <summary>
		/// DataTable.Load reads every row before the reader and then the connection are disposed
		/// (inner using first). The returned table therefore stays usable after the connection
		/// closes.
		/// </summary>
		public DataTable GetFailedFaxesToRetry()
		{
			using (var cn = new SqlConnection(ConnectionString))
			using (var dr = cn.ExecuteReader("FCU_GetFailedFaxesToRetry", null, commandType: CommandType.StoredProcedure))
			{
				var table = new DataTable();
				table.Load(dr);
				return table;
			}
		}

		/// <summary>
		/// Same load-then-dispose pattern as GetFailedFaxesToRetry, applied to the ready-to-send
		/// procedure.
		/// </summary>
		public DataTable GetFaxesReadyToSend()
		{
			using (var cn = new SqlConnection(ConnectionString))
			using (var dr = cn.ExecuteReader("FCU_GetFaxesReadyToSend", null, commandType: CommandType.StoredProcedure))
			{
				var table = new DataTable();
				table.Load(dr);
				return table;
			}
		}

		/// <summary>
		/// Same load-then-dispose pattern, applied to the interproc forwards procedure.
		/// </summary>
		public DataTable GetFaxcertForwardsInterproc()
		{
			using (var cn = new SqlConnection(ConnectionString))
			using (var dr = cn.ExecuteReader("FCU_GetFaxcertForwardsInterproc", null, commandType: CommandType.StoredProcedure))
			{
				var table = new DataTable();
				table.Load(dr);
				return table;
			}
		}

		/// <summary>
		/// Loads all status rows for one tracking number and returns the first, or null when there
		/// are none; any further rows are dropped. The returned row stays attached to its
		/// DataTable, which it keeps reachable.
		/// </summary>
		public DataRow GetAldavoInfo(Int32 trackingNumber)
		{
			using (var cn = new SqlConnection(ConnectionString))
			using (var dr = cn.ExecuteReader("VC_GetAldavoStatus",
			                                 new
				                                 {
					                                 @TrackingNumber = trackingNumber
				                                 },
			                                 commandType: CommandType.StoredProcedure))
			{
				var table = new DataTable();
				table.Load(dr);

				return table.Rows.Count == 0 ? null : table.Rows[0];
			}
		}

		/// <summary>
		/// Sends the tracking number with both the old and the new status in a single procedure
		/// call.
		/// </summary>
		public void FC_UpdateAldavo(Int32 trackNo, String oldStatus, String newStatus)
		{
			using (var cn = new SqlConnection(ConnectionString))
			{
				cn.Execute("Aldavo_UpdateByTrackingNumberAndStatus", new
					{
						TrackingNumber = trackNo,
						NewStatus = newStatus,
						OldStatus = oldStatus
					}, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Static variant that sends only a new status, cleaning the given connection string on
		/// each call.
		/// </summary>
		public static void UpdateTransactionStatus(int trackNo, string newStatus, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
			{
				cn.Execute("Aldavo_UpdateStatus", new
				{
					TrackingNumber = trackNo,
					NewStatus = newStatus
				}, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Errors from opening the connection or from the update are logged and not rethrown, so
		/// the caller never learns that DateSent was not written. A tracking number that matches no
		/// row also passes silently.
		/// </summary>
		public void UpdateDateSent(Int32 trackingnumber, DateTime dateSent)
		{
			try
			{
				using (var cn = new SqlConnection(ConnectionString))
				{
					const string SQL = "UPDATE FC_FaxItems SET DateSent = @DateSent WHERE TrackNo = @TrackingNumber";
					cn.Execute(SQL,
					           new
						           {
							           @TrackingNumber = trackingnumber,
							           @DateSent = dateSent
						           },
					           commandType: CommandType.Text);
				}
			}
			catch (Exception ex)
			{
				Log.LogException(ApplicationEnum.TwainLibrary, "FaxDataAccess.UpdatePageCountAndDateSent", "SQL Error", ex, System.Diagnostics.TraceEventType.Error);
			}
		}

		/// <summary>
		/// Copies indexing data from the old tracking number to the new one. The argument order
		/// decides which is the source, so swapping them copies the wrong way.
		/// </summary>
		public void CopyIndexingData(Int32 oldTrackingNumber, Int32 newTrackingNumber)
		{
			using (var cn = new SqlConnection(ConnectionString))
			{
				cn.Execute("VCCopyIndexingData", new
					{
						OldTrackingNumber = oldTrackingNumber,
						NewTrackingNumber = newTrackingNumber
					}, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Copies notes from the old tracking number to the new one, with the same source-first
		/// order as CopyIndexingData.
		/// </summary>
		public void CopyPatientNotes(Int32 oldTrackingNumber, Int32 newTrackingNumber)
		{
			using (var cn = new SqlConnection(ConnectionString))
			{
				cn.Execute("VCNotes_Copy", new
					{
						OldTrackingNumber = oldTrackingNumber,
						NewTrackingNumber = newTrackingNumber
					}, commandType: CommandType.StoredProcedure);
			}

		}

		/// <summary>
		/// Copies BundledWith from the source row to the inbound row in one statement. If no row
		/// has the source tracking number, the scalar subquery yields NULL and the inbound row's
		/// BundledWith becomes NULL. More than one source row makes the statement fail.
		/// </summary>
		public void SetInboundMagicFaxBundledWithValue(Int32 inboundFaxTrackingNumber, Int32 sourceFaxTrackingNumber)
		{
			const string query = @"UPDATE Aldavo.dbo.Aldavo 
								   SET BundledWith = (SELECT BundledWith 
													  FROM Aldavo.dbo.Aldavo 
													  WHERE TrackNo = @SourceFaxTrackingNumber) 
								   WHERE TrackNo = @InboundFaxTrackingNumber";
			
			using (var cn = new SqlConnection(ConnectionString))
			{
				cn.Execute(query,
						  new 
							  { 
								  InboundFaxTrackingNumber = inboundFaxTrackingNumber, 
								  SourceFaxTrackingNumber = sourceFaxTrackingNumber,
							  }, 
						  commandType: CommandType.Text);
			}
		}

		/// <summary>
		/// Passes the tracking number, team and app to the permissions procedure in one call.
		/// </summary>
		public void AssignPermissions(Int32 trackingNumber, String tranTeam, String twsgApp)
		{
			using (var cn = new SqlConnection(ConnectionString))
			{
				cn.Execute("AssignPermissions",
						   new
							   {
								   TrackingNumber = trackingNumber,
								   TranTeam = tranTeam,
								   TwsgApp = twsgApp
							   },
						   commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// reasonCode and reasonDescription default to 0 and null, and Dapper sends the null
		/// description as a database NULL.
		/// </summary>
		public void FailedFaxListCreate(Int32 trackingNumber, DateTime dateFailed, String sendingUserId, String sendingTeamId, String recipientId,
			int reasonCode = 0, string reasonDescription = null)
		{
			using (var cn = new SqlConnection(ConnectionString))
			{
				cn.Execute("FailedFaxList_Create", new
					{
						TrackingNumber = trackingNumber,
						DateFailed = dateFailed,
						SendingUserID = sendingUserId,
						SendingTeamID = sendingTeamId,
						RecipientID = recipientId,
						ReasonCode = reasonCode,
						ReasonDescription = reasonDescription
					}, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Marks one tracking number complete through the procedure; nothing is returned.
		/// </summary>
		public void MarkFaxCertDone(Int32 trackingNumber)
		{
			using (var cn = new SqlConnection(ConnectionString))
				{
					cn.Execute("Fax_MarkComplete",
					           new 
						           {
							           TrackingNumber = trackingNumber
						           },
					           commandType:
						           System.Data.CommandType.StoredProcedure);
				}
		}

		/// <summary>
		/// COUNT(1) always returns exactly one row, so the result is true when at least one DNIS
		/// setting row equals phoneNumber by SQL equality. A number stored in a different format
		/// does not match.
		/// </summary>
		public bool IsMagicFaxNumber(String phoneNumber)
		{
			const string query = @"SELECT COUNT(1) FROM DNISFaxSettings WHERE Dnis = @DestFaxNo";

			using (var cn = new SqlConnection(ConnectionString))
			{
				return cn.Query<int>(query, new { DestFaxNo = phoneNumber }, commandType: CommandType.Text).SingleOrDefault() > 0;
			}
		}

		/// <summary>
		/// Same count check, run against the blacklist and counting only entries whose
		/// BlacklistTypeID is 1.
		/// </summary>
		public bool IsBlacklistedFaxNumber(String phoneNumber)
		{
			const string query = @"SELECT COUNT(1) FROM [Aldavo].[dbo].[FC_Blacklist] WHERE BlacklistTypeID = 1 AND FaxNumber = @DestFaxNo";

			using (var cn = new SqlConnection(ConnectionString))
			{
				return cn.Query<int>(query, new {DestFaxNo = phoneNumber}).SingleOrDefault() > 0;
			}
		}

		/// <summary>
		/// Returns the remote id, or null when the procedure returns no row. Unlike
		/// GetPreviousFaxDestination, null is not replaced by an empty string.
		/// </summary>
		public string GetRemoteId(int trackingNumber)
		{
			using (var cn = new SqlConnection(ConnectionString))
				{
					return cn.Query<string>("Fax_GetRemoteId",
							new
								{
									@TrackingNumber = trackingNumber
								},
							commandType: CommandType.StoredProcedure)
						.SingleOrDefault();
				}
		}

		/// <summary>
		/// Returns the DNIS the item was received on, which is null when no item has this tracking
		/// number or the column holds NULL.
		/// </summary>
		public string GetDnis(int trackingNumber)
		{
			const string query = "SELECT DNISReceived FROM FC_FaxItems WHERE TrackNo = @TrackingNumber";
			
			using (var cn = new SqlConnection(ConnectionString))
			{
				return cn.Query<string>(query,
					new
						{
							@TrackingNumber = trackingNumber
						},
					commandType: CommandType.Text)
						.SingleOrDefault();
			}
		}

		#endregion Methods
    }

	/// <summary>
	/// Static helpers for fax interface account rows; each call cleans the supplied connection
	/// string and opens its own connection.
	/// </summary>
	public static class FaxInterfaceAccountsDataAccess
	{
		/// <summary>
		/// Probes the accounts table with a one-row query. Success returns true even with no rows,
		/// since SingleOrDefault then gives 0. Any exception, whether from a missing table or a
		/// failed connection, returns false.
		/// </summary>
		public static bool IsFaxInterfaceAccountsTableSetup(string connectionString)
		{
			try
				{
					using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
					{
						cn.Query<int>("SELECT TOP 1 AccountID FROM [Aldavo].[dbo].[FaxInterfaceAccounts]", commandType: CommandType.Text).SingleOrDefault();
						return true;
					}
				}
				catch
				{
					return false;
				}
		}

		/// <summary>
		/// The interface enum is cast to its int value for FaxInterfaceID, and the other fields go
		/// to the save procedure exactly as given.
		/// </summary>
		public static void SaveAccount(int accountId, String faxInterfaceUserId, String faxInterfacePassword, String teamId, string dnis, bool isActive, 
			bool isDefaultSendingAccount, FaxInterfaceTypes faxInterfaceId, String connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
			{
				cn.Execute("FaxInterfaceAccounts_SaveAccount",
					new
						{
							@AccountID = accountId,
							@FaxInterfaceUserId = faxInterfaceUserId,
							@FaxInterfacePassword = faxInterfacePassword,
							@TWSGTeam = teamId,
							@DNIS = dnis,
							@IsActive = isActive,
							@IsDefaultSendingAccount = isDefaultSendingAccount,
							@FaxInterfaceID = (int)faxInterfaceId,
						},
					commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Returns the procedure's rows for one interface as a list; Dapper sends the enum by its
		/// underlying value.
		/// </summary>
		public static List<FaxInterfaceAccountData> GetActiveAccounts(FaxInterfaceTypes faxInterfaceId, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
				{
					return cn.Query<FaxInterfaceAccountData>("FaxInterfaceAccounts_GetActiveAccounts",
						new
							{
								@FaxInterfaceID = faxInterfaceId
							},
						commandType: CommandType.StoredProcedure).ToList();
				}
		}

		/// <summary>
		/// Same as GetActiveAccounts but calls the all-accounts procedure, still filtered by
		/// interface.
		/// </summary>
		public static List<FaxInterfaceAccountData> GetAllAccounts(FaxInterfaceTypes faxInterfaceId, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
			{
				return cn.Query<FaxInterfaceAccountData>("FaxInterfaceAccounts_GetAllAccounts",
					new
						{
							@FaxInterfaceID = faxInterfaceId
						},
					commandType: CommandType.StoredProcedure).ToList();
			}
		}

		/// <summary>
		/// Returns null when no account matches the team and interface; more than one match makes
		/// SingleOrDefault throw.
		/// </summary>
		public static FaxInterfaceAccountData GetAccountByTeam(string teamId, FaxInterfaceTypes faxInterfaceId, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
			{
				return cn.Query<FaxInterfaceAccountData>("FaxInterfaceAccounts_GetAccountByTeam",
					new
						{
							FaxInterfaceID = faxInterfaceId,
							TWSGTeam = teamId
						},
					commandType: CommandType.StoredProcedure).SingleOrDefault();
			}
		}

		/// <summary>
		/// Same single-row rule: null when there is no default account, an exception when the
		/// procedure returns several.
		/// </summary>
		public static FaxInterfaceAccountData GetDefaultSendingAccount(FaxInterfaceTypes faxInterfaceId, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
			{
				return cn.Query<FaxInterfaceAccountData>("FaxInterfaceAccounts_GetDefaultSendingAccount",
					new
						{
							@FaxInterfaceID = faxInterfaceId
						},
					commandType: CommandType.StoredProcedure).SingleOrDefault();
			}
		}

	    /// <summary>
	    /// Deletes by id with inline SQL; an id that matches no row deletes nothing and raises no
	    /// error.
	    /// </summary>
	    public static void DeleteAccount(int accountId, string connectionString)
	    {
            const string sqlCommandString = @"DELETE FROM Aldavo.dbo.FaxInterfaceAccounts WHERE AccountID = @AccountID";
		    using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
		    {
		        cn.Execute(sqlCommandString, new {AccountID = accountId}, commandType: CommandType.Text);
		    }
	    }

		/// <summary>
		/// Sets or clears the invalid flag for one account through the procedure.
		/// </summary>
		public static void UpdateAccountInvalidStatus(int accountId, bool isInvalid, string connectionString)
		{
			using (var cn = new SqlConnection(connectionString.SanitizeConnectionString()))
				{
					cn.Execute("FaxInterfaceAccounts_UpdateInvalidStatus",
						new
							{
								@AccountID = accountId,
								@IsInvalid =isInvalid
							},
						commandType: CommandType.StoredProcedure);
				}
		}
	}
}
