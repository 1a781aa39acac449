/*
 * Reads and changes transfer queue records through SQL Server stored procedures called with
 * Dapper. Each call opens a new SqlConnection from ConnectionString and disposes it before
 * returning. The query methods return lists or a flag, while Create, Update and SetFailureMessage
 * each act on one queue entry. The four Populate methods turn a comma-separated list of
 * TransactionTypes names into one code per stored-procedure parameter and leave
 * ENSURE_NOTHING_RETURNED in the rest. They then fill the queue in bulk through PopulateWithRetry,
 * which retries deadlocked runs, and send an empty profile Guid or a zero-tick start date as SQL
 * null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Transfer.DataAccess
{
    public class TransferQueueDataAccess
    {
		/// <summary>
		/// Sent for every transaction type the caller did not request; it equals none of the codes
		/// this class assigns (FCI, FCA, FC, SK, DOC, MC, CCM, AV).
		/// </summary>
		const string ENSURE_NOTHING_RETURNED = "N1S";


		#region CONSTRUCTION

		public TransferQueueDataAccess(string connectionString)
	    {
		    // SanitizeConnectionString runs only here, so a later assignment to ConnectionString
		    // skips it and is used as given by the next call.
		    ConnectionString = connectionString.SanitizeConnectionString();
	    }
		#endregion

		#region PROPERTIES

		public string ConnectionString { get; set; }

		#endregion


		#region PUBLIC METHODS
		#region GET

		/// <summary>
		/// Sends status, batchSize as the batch parameter and a null profile for Guid.Empty; ToList
		/// builds the list while the connection is open, so the result stays usable after the using
		/// block disposes it.
		/// </summary>
		public List<TransferQueueItem> GetTransferQueueRecordsByStatus(int status, Guid transferProfileId, int batchSize)
	    {
		    // need to use the using statement or else errors when closing
		    using (var conn = new SqlConnection(ConnectionString))
		    {
			    return conn.Query<TransferQueueItem>("TransferQueue_RetrieveStatus",
				    new
				    {
					    status,
					    transferProfileId = (transferProfileId != Guid.Empty) ? (Guid?)transferProfileId : null,
						batch = batchSize
					},
					commandType: CommandType.StoredProcedure).ToList();
		    }
	    }

		/// <summary>
		/// Single() needs exactly one row, so an empty or multi-row result throws
		/// InvalidOperationException instead of returning false.
		/// </summary>
		public bool IsAlreadyExported(int trackingNumber, int? patientNumber)
		{
			// need to use the using statement or else errors when closing
			using (var conn = new SqlConnection(ConnectionString))
			{
				return conn.Query<bool>("TransferQueue_IsAlreadyExported",
						new
						{
							trackingNumber,
							patientNumber
						},
						commandType: CommandType.StoredProcedure).Single();
			}
		}

		/// <summary>
		/// Returns every row the procedure yields for one tracking number and optional patient
		/// number, possibly an empty list, mapped by column name onto TransferQueueTransactionItem.
		/// </summary>
		public List<TransferQueueTransactionItem> GetTransferQueueRecordsByTransaction(int trackingNumber, int? patientNumber)
		{
			// need to use the using statement or else errors when closing
			using (var conn = new SqlConnection(ConnectionString))
			{
				return conn.Query<TransferQueueTransactionItem>("TransferQueue_RetrieveTransaction",
						new
						{
							trackingNumber,
							patientNumber
						},
						commandType: CommandType.StoredProcedure).ToList();
			}
		}
		#endregion
		/// <summary>
		/// Runs TransferQueue_SetFailureReason for one queue id; because it is internal, only code
		/// in this assembly can record a failure text this way.
		/// </summary>
		internal void SetFailureMessage(int transferQueueId, string failureMessage)
		{
			// need to use the using statement or else errors when closing
			using (var conn = new SqlConnection(ConnectionString))
			{
				conn.Execute("TransferQueue_SetFailureReason", new {transferQueueId, failureMessage}, commandType: CommandType.StoredProcedure);
			}
		}
		/// <summary>
		/// Runs TransferQueue_Create with dateFailed and dateProcessed sent as null; the caller
		/// supplies the numeric status, and a null patientNumber is passed through.
		/// </summary>
		public void CreateTransferQueueEntry(int status, string submittedByUserId, int trackingNumber,
			int? patientNumber, Guid transferProfileId)
		{
			using (var conn = new SqlConnection(ConnectionString))
			{
				conn.Execute("TransferQueue_Create",
					new
					{
						status,
						dateFailed = (DateTime?)null,
						dateProcessed = (DateTime?)null,
						submittedByUserId,
						trackingNumber,
						patientNumber,
						transferProfileId = (transferProfileId != Guid.Empty) ? (Guid?)transferProfileId : null
					}, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Forwards status, both dates and pageCount (as the pages parameter) exactly as given, so
		/// a null argument reaches the procedure as SQL null.
		/// </summary>
		public void UpdateTransferQueueEntry(int status, int transferQueueId, DateTime? dateFailed, DateTime? dateProcessed, int? pageCount)
		{
			// need to use the using statement or else errors when closing
			using (var conn = new SqlConnection(ConnectionString))
			{
				conn.Execute("TransferQueue_Update", new
				{
					transferQueueId,
					status,
					dateFailed,
					dateProcessed,
					pages = pageCount
				}, commandType: CommandType.StoredProcedure);
			}
		}

	    /// <summary>
	    /// Example: transactionTypes "FaxCertInbound,VoiceAnywhere" sets tranTypeFaxCertInbound to
	    /// FCI, tranTypeFaxCertInboundAccepted to FCA and tranTypeVoiceAnywhere to MC, while the
	    /// other seven type parameters keep ENSURE_NOTHING_RETURNED; includeOrphans comes from
	    /// GlobalVar.Settings.IncludeUnassignedPatients.
	    /// </summary>
	    public void PopulateTransferQueueHl7Data(Guid transferProfileId, DateTime beginDate, string submittedByUserId, string transactionTypes)
	    {
		    // Every type starts as the placeholder, so only requested types reach the procedure
		    // with a real code.
		    var faxCertInbound = ENSURE_NOTHING_RETURNED;
		    var faxCertInboundAccepted = ENSURE_NOTHING_RETURNED;
		    var faxCertOutbound = ENSURE_NOTHING_RETURNED;
		    var pixCert = ENSURE_NOTHING_RETURNED;
		    var document = ENSURE_NOTHING_RETURNED;
		    var voiceOnDemand = ENSURE_NOTHING_RETURNED;
		    var voiceAnywhere = ENSURE_NOTHING_RETURNED;
		    var voiceAutoRecord = ENSURE_NOTHING_RETURNED;
		    var voiceFaceToFace = ENSURE_NOTHING_RETURNED;
		    var voiceImported = ENSURE_NOTHING_RETURNED;

		    // Names must match TransactionTypes members case-sensitively. An unknown or empty
		    // entry, such as the one a trailing comma produces, makes Enum.Parse throw before the
		    // database is touched, while a repeated name only assigns the same code again.
		    foreach (var tranTypeString in transactionTypes.Split(','))
		    {
			    var transType = (TransactionTypes)Enum.Parse(typeof(TransactionTypes), tranTypeString);
			    // A parsed value with no case here is ignored and changes no parameter.
			    switch (transType)
			    {
				    case TransactionTypes.FaxCertInbound:
					    {
						    // One FaxCertInbound entry fills two parameters, with FCI and FCA.
						    faxCertInbound = "FCI";
						    faxCertInboundAccepted = "FCA";
						    break;
					    }
				    case TransactionTypes.FaxCertOutbound:
					    {
						    faxCertOutbound = "FC";
						    break;
					    }
				    case TransactionTypes.PixCert:
					    {
						    pixCert = "SK";
						    break;
					    }
				    case TransactionTypes.Document:
					    {
						    document = "DOC";
						    break;
					    }
				    case TransactionTypes.VoiceAnywhere:
					    {
						    voiceAnywhere = "MC";
						    break;
					    }
				    // VoiceAutoRecord and VoiceImported both send CCM, and VoiceFaceToFace and
				    // VoiceOnDemand both send AV, each through its own parameter.
				    case TransactionTypes.VoiceAutoRecord:
					    {
						    voiceAutoRecord = "CCM";
						    break;
					    }
				    case TransactionTypes.VoiceFaceToFace:
					    {
						    voiceFaceToFace = "AV";
						    break;
					    }
				    case TransactionTypes.VoiceImported:
					    {
						    voiceImported = "CCM";
						    break;
					    }
				    case TransactionTypes.VoiceOnDemand:
					    {
						    voiceOnDemand = "AV";
						    break;
					    }
			    }
		    }

			// execute the stored procedure
		    PopulateWithRetry("TransferQueue_FillQueueWithIndexedHL7",
			    new
			    {
				    transferProfileId = (transferProfileId != Guid.Empty) ? (Guid?)transferProfileId : null,
				    startDate = (beginDate.Ticks != 0) ? (DateTime?)beginDate : null,
				    submittedByUserId = submittedByUserId,
				    tranTypeFaxCertInbound = faxCertInbound,
				    tranTypeFaxCertInboundAccepted = faxCertInboundAccepted,
				    tranTypeFaxCert = faxCertOutbound,
				    tranTypeSecureKey = pixCert,
				    tranTypeDocument = document,
				    tranTypeVoiceAnywhere = voiceAnywhere,
				    tranTypeVcr = voiceAutoRecord,
				    tranTypeVoiceAV = voiceFaceToFace,
				    tranTypeVcrImported = voiceImported,
				    tranTypeVoiceAudio = voiceOnDemand,
				    includeOrphans = GlobalVar.Settings.IncludeUnassignedPatients
			    });
	    }

	    /// <summary>
	    /// Same parsing and mapping as PopulateTransferQueueHl7Data, but it runs
	    /// TransferQueue_FillQueueWithIndexedPatient and sends no includeOrphans value.
	    /// </summary>
	    public void PopulateTransferQueuePatientData(Guid transferProfileId, DateTime beginDate, string submittedByUserId, string transactionTypes)
	    {
		    var faxCertInbound = ENSURE_NOTHING_RETURNED;
		    var faxCertInboundAccepted = ENSURE_NOTHING_RETURNED;
		    var faxCertOutbound = ENSURE_NOTHING_RETURNED;
		    var pixCert = ENSURE_NOTHING_RETURNED;
		    var document = ENSURE_NOTHING_RETURNED;
		    var voiceOnDemand = ENSURE_NOTHING_RETURNED;
		    var voiceAnywhere = ENSURE_NOTHING_RETURNED;
		    var voiceAutoRecord = ENSURE_NOTHING_RETURNED;
		    var voiceFaceToFace = ENSURE_NOTHING_RETURNED;
		    var voiceImported = ENSURE_NOTHING_RETURNED;

			foreach (var tranTypeString in transactionTypes.Split(','))
			{
				var transType = (TransactionTypes)Enum.Parse(typeof(TransactionTypes), tranTypeString);
				switch (transType)
				{
					case TransactionTypes.FaxCertInbound:
						{
							faxCertInbound = "FCI";
							faxCertInboundAccepted = "FCA";
							break;
						}
					case TransactionTypes.FaxCertOutbound:
						{
							faxCertOutbound = "FC";
							break;
						}
					case TransactionTypes.PixCert:
						{
							pixCert = "SK";
							break;
						}
					case TransactionTypes.Document:
						{
							document = "DOC";
							break;
						}
					case TransactionTypes.VoiceAnywhere:
						{
							voiceAnywhere = "MC";
							break;
						}
					case TransactionTypes.VoiceAutoRecord:
						{
							voiceAutoRecord = "CCM";
							break;
						}
					case TransactionTypes.VoiceFaceToFace:
						{
							voiceFaceToFace = "AV";
							break;
						}
					case TransactionTypes.VoiceImported:
						{
							voiceImported = "CCM";
							break;
						}
					case TransactionTypes.VoiceOnDemand:
						{
							voiceOnDemand = "AV";
							break;
						}
				}
			}

			// execute the stored procedure
		    PopulateWithRetry("TransferQueue_FillQueueWithIndexedPatient",
			    new
			    {
					transferProfileId = (transferProfileId != Guid.Empty) ? (Guid?)transferProfileId : null,
				    startDate = (beginDate.Ticks != 0) ? (DateTime?)beginDate : null,
				    submittedByUserId = submittedByUserId,
				    tranTypeFaxCertInbound = faxCertInbound,
				    tranTypeFaxCertInboundAccepted = faxCertInboundAccepted,
				    tranTypeFaxCert = faxCertOutbound,
				    tranTypeSecureKey = pixCert,
				    tranTypeDocument = document,
				    tranTypeVoiceAnywhere = voiceAnywhere,
				    tranTypeVcr = voiceAutoRecord,
				    tranTypeVoiceAV = voiceFaceToFace,
				    tranTypeVcrImported = voiceImported,
				    tranTypeVoiceAudio = voiceOnDemand,
				});
		}

	    /// <summary>
	    /// Same mapping again, for TransferQueue_FillQueueWithIndexedAll; like the HL7 variant, it
	    /// passes includeOrphans from GlobalVar.Settings.IncludeUnassignedPatients.
	    /// </summary>
	    public void PopulateTransferQueueAllData(Guid transferProfileId, DateTime beginDate, string submittedByUserId, string transactionTypes)
		{
			var faxCertInbound = ENSURE_NOTHING_RETURNED;
			var faxCertInboundAccepted = ENSURE_NOTHING_RETURNED;
			var faxCertOutbound = ENSURE_NOTHING_RETURNED;
			var pixCert = ENSURE_NOTHING_RETURNED;
		    var document = ENSURE_NOTHING_RETURNED;
		    var voiceOnDemand = ENSURE_NOTHING_RETURNED;
		    var voiceAnywhere = ENSURE_NOTHING_RETURNED;
		    var voiceAutoRecord = ENSURE_NOTHING_RETURNED;
		    var voiceFaceToFace = ENSURE_NOTHING_RETURNED;
		    var voiceImported = ENSURE_NOTHING_RETURNED;

			foreach (var tranTypeString in transactionTypes.Split(','))
			{
				var transType = (TransactionTypes)Enum.Parse(typeof(TransactionTypes), tranTypeString);
				switch (transType)
				{
					case TransactionTypes.FaxCertInbound:
						{
							faxCertInbound = "FCI";
							faxCertInboundAccepted = "FCA";
							break;
						}
					case TransactionTypes.FaxCertOutbound:
						{
							faxCertOutbound = "FC";
							break;
						}
					case TransactionTypes.PixCert:
						{
							pixCert = "SK";
							break;
						}
					case TransactionTypes.Document:
						{
							document = "DOC";
							break;
						}
					case TransactionTypes.VoiceAnywhere:
						{
							voiceAnywhere = "MC";
							break;
						}
					case TransactionTypes.VoiceAutoRecord:
						{
							voiceAutoRecord = "CCM";
							break;
						}
					case TransactionTypes.VoiceFaceToFace:
						{
							voiceFaceToFace = "AV";
							break;
						}
					case TransactionTypes.VoiceImported:
						{
							voiceImported = "CCM";
							break;
						}
					case TransactionTypes.VoiceOnDemand:
						{
							voiceOnDemand = "AV";
							break;
						}
				}
			}

			// execute the stored procedure
		    PopulateWithRetry("TransferQueue_FillQueueWithIndexedAll",
			    new
			    {
				    transferProfileId = (transferProfileId != Guid.Empty) ? (Guid?)transferProfileId : null,
				    startDate = (beginDate.Ticks != 0) ? (DateTime?)beginDate : null,
				    submittedByUserId = submittedByUserId,
				    tranTypeFaxCertInbound = faxCertInbound,
				    tranTypeFaxCertInboundAccepted = faxCertInboundAccepted,
				    tranTypeFaxCert = faxCertOutbound,
				    tranTypeSecureKey = pixCert,
				    tranTypeDocument = document,
				    tranTypeVoiceAnywhere = voiceAnywhere,
				    tranTypeVcr = voiceAutoRecord,
				    tranTypeVoiceAV = voiceFaceToFace,
				    tranTypeVcrImported = voiceImported,
				    tranTypeVoiceAudio = voiceOnDemand,
					includeOrphans = GlobalVar.Settings.IncludeUnassignedPatients
			    });
		}

	    /// <summary>
	    /// Maps only the fax, PixCert and Document types; voice names must still parse as
	    /// TransactionTypes members but set nothing, and no voice or includeOrphans parameters are
	    /// sent.
	    /// </summary>
	    public void PopulateTransferQueueOnCreate(Guid transferProfileId, DateTime beginDate, string submittedByUserId, string transactionTypes)
	    {
		    var faxCertInbound = ENSURE_NOTHING_RETURNED;
		    var faxCertInboundAccepted = ENSURE_NOTHING_RETURNED;
		    var faxCertOutbound = ENSURE_NOTHING_RETURNED;
		    var pixCert = ENSURE_NOTHING_RETURNED;
		    var document = ENSURE_NOTHING_RETURNED;

		    foreach (var tranTypeString in transactionTypes.Split(','))
		    {
			    var transType = (TransactionTypes)Enum.Parse(typeof(TransactionTypes), tranTypeString);
			    switch (transType)
			    {
				    case TransactionTypes.FaxCertInbound:
					    {
						    faxCertInbound = "FCI";
						    faxCertInboundAccepted = "FCA";
						    break;
					    }
				    case TransactionTypes.FaxCertOutbound:
					    {
						    faxCertOutbound = "FC";
						    break;
					    }
				    case TransactionTypes.PixCert:
					    {
						    pixCert = "SK";
						    break;
					    }
				    case TransactionTypes.Document:
					    {
						    document = "DOC";
						    break;
					    }
			    }
		    }
		    PopulateWithRetry("TransferQueue_FillQueueOnCreate",
				new
				{
					transferProfileId = (transferProfileId != Guid.Empty) ? (Guid?)transferProfileId : null,
					startDate = (beginDate.Ticks != 0) ? (DateTime?)beginDate : null,
					submittedByUserId = submittedByUserId,
					tranTypeFaxCertInbound = faxCertInbound,
					tranTypeFaxCertInboundAccepted = faxCertInboundAccepted,
					tranTypeFaxCert = faxCertOutbound,
					tranTypeSecureKey = pixCert,
					tranTypeDocument = document
				});
	    }

	    /// <summary>
	    /// This is not ideal but it's a known problem that the QL_Index table is subject to deadlock exceptions
	    /// if another user is using the software at "the same time".  It was either retry in SQL and risk a 60+ second
	    /// timeout or retry at this level for a quicker fail/retry
	    /// </summary>
	    private void PopulateWithRetry(string storedProc, object parameters)
	    {
		    // Makes up to three attempts with no delay between them. Only SQL Server error 1205, a
		    // deadlock victim, is retried; any other SqlException or non-SQL exception leaves on
		    // its first occurrence.
		    var finished = false;
		    var tryNumber = 0;
		    // Trace: deadlocks on the first two attempts log and loop with tryNumber at 1 and then
		    // 2; a third deadlock raises tryNumber to 3 and rethrows without a log entry.
		    while (tryNumber < 3 && !finished)
		    {
			    try
			    {
				    using (var conn = new SqlConnection(ConnectionString))
				    {
					    // The 360-second timeout applies to each attempt; a timeout arrives as a
					    // SqlException with a different number, so it is not retried.
					    conn.Execute(storedProc, parameters, commandTimeout: 360,
						    commandType: CommandType.StoredProcedure);
				    }
				    finished = true;
			    }
			    catch (SqlException ex)
			    {
				    if (ex.Number == 1205)
				    {
					    tryNumber++;
					    // throw; rethrows the caught exception with its original stack trace.
					    if (tryNumber >= 3) throw;
					    // Logged at Error level under DailyExport even though another attempt
					    // follows.
					    Log.LogException(ApplicationEnum.DailyExport, "PopulateWithRetry",
						    "A deadlock exception occurred while attempting stored procedure " + storedProc + ". Retrying.", ex, System.Diagnostics.TraceEventType.Error);
				    }
				    else throw;
			    }
		    }
	    }
		#endregion
	}

	/// <summary>
	/// Row shape for TransferQueue_RetrieveTransaction results: the queue columns plus name, team,
	/// description, type, notes and failure text, filled by Dapper from columns with the same
	/// names.
	/// </summary>
	public class TransferQueueTransactionItem
	{
		public int TransferQueueID { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateFailed { get; set; }

		public DateTime? DateProcessed { get; set; }

		public int Status { get; set; }

		public string UserID_SubmittedBy { get; set; }

		public int TrackingNumber { get; set; }

		public int? PatientNumber { get; set; }

		public Guid TransferProfileID { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string HomeTeam { get; set; }

		public string Description { get; set; }

		public string TranType { get; set; }

		public string SubTranType { get; set; }

		public string TransferNotes { get; set; }
		public string FailureReason { get; set; }
	}
}
