/*
 * Wraps transaction records keyed by an integer tracking number: creating them, reading their
 * type, team, status, owner and per-application details, and setting team, owner, permissions and
 * the hidden flag. Most instance methods open a new TransactionDataAccess on the AldavoDb
 * connection of the Server given to the constructor for each call, while the static helpers take a
 * connection string directly. A set of pure switch functions translates between the stored
 * tran-type and sub-type codes, ApplicationEnum, a separate app-code family and display names.
 * GetTransactionDetails uses the enum to pick a per-application reader and flattens its model into
 * labelled name/value rows. Readers turn raw DataRow results into detail models whose IsEmpty flag
 * tells callers whether a row was found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Globalization;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using Trace.Common.Media;
using Trace.Common.Transactions.DataAccess;
using Trace.Common.Transactions.Models;


namespace Trace.Common.Transactions
{
    /// <summary>
    /// Holds no state besides the server it was built with, so one instance serves any number of
    /// tracking numbers, and the static members need no instance at all.
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// The server is stored as given and never replaced; each database-backed instance method
        /// reads its AldavoDb connection string, and the file-writing overloads hand the whole
        /// server to MediaManager.
        /// </summary>
        public Transaction(Server curServer)
        {
            this.CurrentServer = curServer;
        }
        #region Public Properties

        /// <summary>
        /// Private and get-only, so only the constructor can assign it.
        /// </summary>
        private Server CurrentServer
        {
            get;
        }
        #endregion

        /// <summary>
        /// This method is used to create a transaction that exists ready to be worked. It defaults to a status of complete
        /// but can have that overridden
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="transactionType"></param>
        /// <param name="subType"></param>
        /// <param name="trackingNumber"></param>
        /// <param name="userId"></param>
        /// <param name="tranTeam"></param>
        /// <param name="transactionStatus"></param>
        public void CreateTransaction(int serverId, ApplicationEnum transactionType, string subType, int trackingNumber, string userId, string tranTeam = null, string transactionStatus = "Complete")
        {
            // The one ApplicationEnum is converted twice: GetRensavanAppCode fills the app code
            // and GetTransactionType(ApplicationEnum) fills the tran type. So AudioImport is
            // written as app code "AV" with tran type "CCM", and FaxCertInbound as "FX" with
            // "FCI"; Tracker and Unknown produce null for both. The serverId argument and
            // tranSource, which is this server's ServerID, are sent as two separate values.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            TDA.CreateTransaction(
                serverId: serverId, 
                rensavanAppCode: GetRensavanAppCode(transactionType), 
                tranType: GetTransactionType(transactionType), 
                subType: subType, 
                trackingNumber: trackingNumber,
                userId: userId,
                tranTeam: tranTeam,
                tranSource: CurrentServer.ServerID,
                transactionStatus: transactionStatus);
        }

        /// <summary>
        /// Static form of the instance GetTrackingNumber for callers without a Server; the
        /// connection string goes through SanitizeConnectionString before use and the lookup result
        /// is returned unchanged.
        /// </summary>
        public static int GetTrackingNumber(string rhaId, string aldavoConnectionString)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(aldavoConnectionString.SanitizeConnectionString());
            return TDA.GetTrackingNumber(rhaId);
        }
        /// <summary>
        /// This method is used to convert a tracking number (int) value into its appropriate datastore path
        /// for the transaction data
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public static string GetTrackingNumberFolder(int trackingNumber)
        {
            string trackingNumFolder;
            // Values below 1000 have at most three digits, so removing three characters would
            // leave nothing, and for a negative number like -5 the start index would be negative;
            // all of them, including zero, share the fixed folder "0000".
            if (trackingNumber < 1000)
            {
                trackingNumFolder = "0000";
            }
            else
            {
                // Drops the last three characters of the decimal text and appends "000", which
                // rounds down to a multiple of 1000: 123456 gives "123" + "000" = "123000", 45999
                // gives "45000", and 1000 gives "1000".
                trackingNumFolder = trackingNumber.ToString().Remove(trackingNumber.ToString().Length - 3, 3) + "000";
            }
            return trackingNumFolder;
        }

        /// <summary>
        /// Sanitizes the connection string, then returns the data layer's team for the tracking
        /// number without further handling.
        /// </summary>
        public static string GetTransactionTeam(int trackingNumber, string connectionString)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(connectionString.SanitizeConnectionString());
            return TDA.GetTransactionTeam(trackingNumber);
        }
        /// <summary>
        /// Async counterpart of GetTransactionTeam with the same sanitizing step; the await only
        /// forwards the data-access result or its exception.
        /// </summary>
        public static async Task<string> GetTransactionTeamAsync(int trackingNumber, string connectionString)
        {
            var tda = new TransactionDataAccess(connectionString.SanitizeConnectionString());
            return await tda.GetTransactionTeamAsync(trackingNumber);
        }


        /// <summary>
        /// Returns the raw stored tran-type code, not an ApplicationEnum; pass it to
        /// GetTransactionType(string) to map it.
        /// </summary>
        public static string GetTransactionTranType(int trackingNumber, string connectionString)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(connectionString);
            return TDA.GetAldavoTransactionType(trackingNumber);
        }

        /// <summary>
        /// This method returns the ApplicationEnum which represents the specific
        /// application from the TraceApp.Lib (Core)
        /// </summary>
        /// <param name="tranType"></param>
        /// <returns></returns>
        public static ApplicationEnum GetTransactionType(string tranType, string subTranType = null)
        {
            // Null or empty codes short-circuit to Unknown; whitespace or any unlisted code
            // reaches the default branch and is also Unknown. Matching is an exact, case-sensitive
            // string switch, so "ac" or "AC " gives Unknown.
            if (string.IsNullOrEmpty(tranType))
            {
                return ApplicationEnum.Unknown;
            }
            switch (tranType)
            {
                // Both automated-call codes map to one value, which
                // GetTransactionType(ApplicationEnum) always turns back into "A", never "AC".
                case "A":
                case "AC":
                    return ApplicationEnum.AutomatedCall;
                // Besides CCM, AV is the only code whose sub-type matters: no sub-type, or any
                // sub-type other than CL and FF, gives VoiceOnDemand. Example: ("AV", "FF") is
                // AudioFaceToFace, while ("AV", "XX") is VoiceOnDemand.
                case "AV":
                    if (string.IsNullOrEmpty(subTranType))
                    {
                        return ApplicationEnum.VoiceOnDemand;
                    }
                    switch (subTranType)
                    {
                        case "CL":
                            return ApplicationEnum.AudioDischarge;
                        case "FF":
                            return ApplicationEnum.AudioFaceToFace;
                    }
                    return ApplicationEnum.VoiceOnDemand;
                case "FC":
                    return ApplicationEnum.FaxCert;
                case "FCA":
                    return ApplicationEnum.FaxCertArchive;
                case "FCI":
                    return ApplicationEnum.FaxCertInbound;
                case "MC":
                    return ApplicationEnum.TraceVoiceAnywhere;
                case "SK":
                    return ApplicationEnum.PixCert;
                // VCT maps to Tracker, but neither GetTransactionType(ApplicationEnum) nor
                // GetRensavanAppCode has a code for Tracker; both return null.
                case "VCT":
                    return ApplicationEnum.Tracker;
                case "CCM":
                    // Only the sub-type "IMP" selects AudioImport. Every other CCM record counts
                    // as auto-record.
                    if (!string.IsNullOrEmpty(subTranType) && subTranType == "IMP")
                    {
                        return ApplicationEnum.AudioImport;
                    }
                    return ApplicationEnum.TraceVoiceAutoRecord;
                case "CCD":
                    return ApplicationEnum.VoiceAutoRecordDestroyed;
                case "FM":
                    return ApplicationEnum.Form;
                case "SC":
                    return ApplicationEnum.VoiCentral;
                case "DOC":
                    return ApplicationEnum.Document;
                default:
                    return ApplicationEnum.Unknown;
            }
        }
        /// <summary>
        /// This is the reverse of the string mapping, and it loses information. Several enum values
        /// share one code, so a round trip can change the value: AudioImport becomes "CCM" and
        /// comes back without its "IMP" sub-type. Tracker and Unknown have no code and return null.
        /// </summary>
        public static string GetTransactionType(ApplicationEnum application)
        {
            switch (application)
            {
                case ApplicationEnum.PixCert:
                    return "SK";

                // Three audio values collapse to "AV"; GetTransactionType(string, string) can
                // recover AudioDischarge or AudioFaceToFace only when the sub-type "CL" or "FF" is
                // stored alongside.
                case ApplicationEnum.VoiceOnDemand:
                case ApplicationEnum.AudioDischarge:
                case ApplicationEnum.AudioFaceToFace:
                    return "AV";
                case ApplicationEnum.FaxCertInbound:
                    return "FCI";
                case ApplicationEnum.FaxCertArchive:
                    return "FCA";
                case ApplicationEnum.FaxCert:
                    return "FC";
                case ApplicationEnum.AutomatedCall:
                    return "A";
                case ApplicationEnum.TraceVoiceAnywhere:
                    return "MC";
                case ApplicationEnum.TraceVoiceAutoRecord:
                case ApplicationEnum.AudioImport:
                    return "CCM";
                case ApplicationEnum.VoiceAutoRecordDestroyed:
                    return "CCD";
                case ApplicationEnum.Form:
                    return "FM";
                case ApplicationEnum.VoiCentral:
                    return "SC";
                case ApplicationEnum.Document:
                    return "DOC";
            }
            // Reached by Tracker, Unknown and any other value without a case; CreateTransaction
            // then passes null as the tran type.
            return null;
        }
        public static string GetTransactionTypeName(ApplicationEnum application)
        {
            // Display names for the detail views. TraceVoiceAutoRecord and
            // VoiceAutoRecordDestroyed share the label "Voice/Auto-Record", so the name alone
            // cannot tell them apart.
            switch (application)
            {
                case ApplicationEnum.Unknown:
                    return "Unknown";
                case ApplicationEnum.Tracker:
                    return "Tracker";
                case ApplicationEnum.PixCert:
                    return "PixCert";
                case ApplicationEnum.VoiceOnDemand:
                    return "Voice/On-Demand";
                case ApplicationEnum.FaxCertInbound:
                    return "Fax Inbound";
                case ApplicationEnum.FaxCertArchive:
                    return "Fax - Paper";
                case ApplicationEnum.FaxCert:
                    return "Fax Outbound";
                case ApplicationEnum.AutomatedCall:
                    return "Automated Call";
                case ApplicationEnum.TraceVoiceAnywhere:
                    return "Voice/Anywhere";
                case ApplicationEnum.TraceVoiceAutoRecord:
                    return "Voice/Auto-Record";
                case ApplicationEnum.VoiceAutoRecordDestroyed:
                    return "Voice/Auto-Record";
                case ApplicationEnum.VoiCentral:
                    // Self-certification (VoiCentral) is displayed as "VoiCentral", matching the case label used
                    // in GetTransactionDetails.
                    return "VoiCentral";
                case ApplicationEnum.Form:
                    return "Form";
                case ApplicationEnum.Document:
                    return "Document";
                case ApplicationEnum.AudioDischarge:
                    return "Voice/Discharge";
                case ApplicationEnum.AudioImport:
                    return "Voice/Imported";
                case ApplicationEnum.AudioFaceToFace:
                    return "Voice/Face-to-Face";
                // Only values not listed above, such as an integer cast to ApplicationEnum, reach
                // this fallback and show as "Trace".
                default:
                    return "Trace";
            }
        }


        /// <summary>
        /// This method is used to return the User ID associated with a transaction.
        /// This is used by the Encounter sites to find a match and return the current status of that account
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static string GetTransactionUserID(int trackingNumber, string connectionString)
        {
            // Returns the data layer's user id for the tracking number; the instance overload
            // GetTransactionUserID(int) does the same lookup against CurrentServer.AldavoDb.
            TransactionDataAccess TDA = new TransactionDataAccess(connectionString);
            return TDA.GetTransactionUserID(trackingNumber);
        }


        /// <summary>
        /// This produces a separate app-code family from GetTransactionType. All fax types share
        /// "FX", Document uses "DX", and AudioImport maps to "AV" here but to "CCM" in
        /// GetTransactionType. Unmapped values return null.
        /// </summary>
        public static string GetRensavanAppCode(ApplicationEnum application)
        {
            switch (application)
            {
                case ApplicationEnum.PixCert:
                    return "SK";

                case ApplicationEnum.VoiceOnDemand:
                case ApplicationEnum.AudioDischarge:
                case ApplicationEnum.AudioImport:
                case ApplicationEnum.AudioFaceToFace:
                    return "AV";

                case ApplicationEnum.FaxCertInbound:
                case ApplicationEnum.FaxCertArchive:
                case ApplicationEnum.FaxCert:
                    return "FX";
                case ApplicationEnum.AutomatedCall:
                    return "A";
                case ApplicationEnum.TraceVoiceAnywhere:
                    return "MC";
                // Both auto-record values share "CC" here, while
                // GetTransactionType(ApplicationEnum) keeps them apart as "CCM" and "CCD".
                case ApplicationEnum.TraceVoiceAutoRecord:
                case ApplicationEnum.VoiceAutoRecordDestroyed:
                    return "CC";

                case ApplicationEnum.Form:
                    return "FM";
                case ApplicationEnum.VoiCentral:
                    return "SC";
                case ApplicationEnum.Document:
                    return "DX";
            }

            // Tracker and Unknown land here, as does any value without a case.
            return null;
        }

        #region Aldavo Database Access
        /// <summary>
        /// Method used to add source or transaction file to the AmigoLib/Storage location for a specified tracking next time
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="sourceFileName"></param>
        public void AddTransactionFileToServer(int trackingNumber, string sourceFileName)
        {
            // Defaults the extension to ".pdf" for callers that only have a file path.
            AddTransactionFileToServer(trackingNumber, sourceFileName, ".pdf");
        }

        public void AddTransactionFileToServer(int trackingNumber, string sourceFileName, string extension)
        {
            // Validation runs before any I/O: a null or empty path raises ArgumentException, and a
            // path that does not exist raises FileNotFoundException carrying that path.
            if (string.IsNullOrEmpty(sourceFileName))
            {
                throw new ArgumentException("Source filename cannot be null or empty", "sourceFileName");
            }

            if (!File.Exists(sourceFileName))
            {
                throw new FileNotFoundException("Source file cannot be found to add to server", sourceFileName);
            }

            // Read the bytes from the file
            byte[] sourceFileData = File.ReadAllBytes(sourceFileName);

            // The whole file is read into memory and handed to the byte-array overload, so both
            // entry points end in the same MediaManager write.
            AddTransactionFileToServer(trackingNumber, sourceFileData, extension);
        }

        public void AddTransactionFileToServer(int trackingNumber, byte[] sourceFileData, string extension)
        {
            // Only null data is rejected; an empty array and any extension, including null, go on
            // to MediaManager unchecked here.
            if (sourceFileData == null)
            {
                throw new ArgumentNullException("sourceFileData", "Source file data cannot be null");
            }

            // This method is used to write the file into the AmigoLib/Storage area for the Storage API system at RENSAVAN
            // It will place a file in the tracking num folder. Passing in null as the source because the current
            // implementation doesn't know where it was called from and will only use it to write to the database after
            // it writes the file. That is already handled here by this calling code so don't need to write it again.
            MediaManager MM = new MediaManager(this.CurrentServer, null);
            // Named arguments bind data, tracking number and extension to their parameters; where
            // the file lands is decided inside MediaManager.
            MM.WriteTransactionFile(data: sourceFileData, trackingNumber: trackingNumber, extension: extension);
        }

        public void AssignPermissions(int trackingNumber, List<string> secGroupList)
        {
            // Runs one AssignSecurityGroup call per entry on thread-pool threads, each opening its
            // own TransactionDataAccess, so groups are written in no fixed order. An empty list
            // does nothing, a null list makes Parallel.ForEach throw ArgumentNullException, and
            // exceptions raised inside the loop surface together as an AggregateException once the
            // loop ends.
            Parallel.ForEach(secGroupList, group =>
            {
                this.AssignSecurityGroup(trackingNumber, group);
            });
        }

        public void AssignSecurityGroup(int trackingNumber, string secGroupId)
        {
            // Nothing here checks for a duplicate or unknown group; the pair goes straight to the
            // data layer.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            TDA.AssignSecurityGroup(trackingNumber, secGroupId);
        }

        /// <summary>
        /// This method is used to return the core transaction details for a specified transaction
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public async Task<CoreTransactionInfo> GetCoreTransactionInfoAsync(int trackingNumber)
        {
            // Builds the data-access object synchronously, then awaits its async read and returns
            // the CoreTransactionInfo as received.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);

            return await TDA.GetCoreTransactionInfoAsync(trackingNumber);
        }

        /// <summary>
        /// This method is used to return the details about a specified Document Library transaction
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DocumentDetails GetDocumentDetails(int trackingNumber, string userId)
        {
            // Returns the data layer's DocumentDetails directly, without building an IsEmpty model
            // as the other readers do.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);

            return TDA.GetDocumentDetails(trackingNumber, userId);
        }

        public FaxCertDetails GetFaxCertDetails(int trackingNumber, string userId)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            // Unlike the one-argument overload, this one never returns null: a missing row becomes
            // a FaxCertDetails with IsEmpty true from GetFaxCertDetailsRecord, and
            // GetTransactionDetails reads IsEmpty on the result without a null test.
            FaxCertDetails retVal = GetFaxCertDetailsRecord(TDA.GetFaxCertDetails(trackingNumber, userId));

            // The originating number is a LOCAL configuration setting rather than a column of the
            // row, so it is looked up only when a record was found.
            if (!retVal.IsEmpty)
            {
                ApplicationConfig localAppConfig = new ApplicationConfig(curServer: this.CurrentServer);
                retVal.OutboundOriginatingNumber = localAppConfig.GetSettingValue(appCode: ApplicationConfigTypes.LOCAL, settingName: "OUTBOUND_ORIGINATING_NUMBER", existingValue: "");
            }

            return retVal;
        }

        /// <summary>
        /// This method is used to GetFaxCertDetails when invoked by the EncounterAPI in the Clockwork site.
        /// The userID is an input parameter which can be null when working with the clockwork site.
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public FaxCertDetails GetFaxCertDetails(int trackingNumber)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            DataRow row = TDA.GetFaxCertDetails(trackingNumber);
            // Here a missing row returns null instead of an empty model, so callers of this
            // overload must test for null before reading IsEmpty.
            if (row == null)
            {
                return null;
            }
            FaxCertDetails retVal = GetFaxCertDetailsRecord(row);

            if (!retVal.IsEmpty)
            {
                ApplicationConfig AC = new ApplicationConfig(this.CurrentServer);
                retVal.OutboundOriginatingNumber = AC.GetSettingValue(ApplicationConfigTypes.LOCAL, "OUTBOUND_ORIGINATING_NUMBER", "");
            }
            return retVal;
        }


        public PixCertDetails GetPixCertDetails(string userID, int trackingNumber)
        {
            PixCertDetails myTransaction = new PixCertDetails();

            // Starts as empty so the not-found path can return the model as is; IsEmpty becomes
            // false only once a row exists.
            myTransaction.IsEmpty = true;
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            DataRow row = TDA.GetPixCertDetails(userID, trackingNumber);

            if (row == null)
            {
                return myTransaction;
            }

            myTransaction.IsEmpty = false;

            // CaptureDate is nullable; GetTransactionDetails prints an empty string when it is
            // null.
            if (!row.IsNull("CaptureDate"))
            {
                myTransaction.CaptureDate = (DateTime)row["CaptureDate"];
            }
            else
            {
                myTransaction.CaptureDate = null;
            }
            // SourcePath is read with ToString, so a DBNull value becomes an empty string instead
            // of throwing.
            myTransaction.CaptureOrigin = row["SourcePath"].ToString();
            // Direct casts require exact stored types: NumPages must box an Int32 and a non-null
            // DemRHA_ID must be a string, or an InvalidCastException is thrown.
            myTransaction.PageCount = (int)row["NumPages"];
            myTransaction.DemographicUserID = row.IsNull("DemRHA_ID") ? null : (string)row["DemRHA_ID"];

            // Names are copied only when both are present; if either is null, neither is assigned
            // here.
            if (!row.IsNull("FirstName") && !row.IsNull("LastName"))
            {
                myTransaction.EnteredByFirstName = (string)row["FirstName"];
                myTransaction.EnteredByLastName = (string)row["LastName"];
            }

            return myTransaction;
        }

        /// <summary>
        /// This method is used to return the details about a specified VoiCentral transaction
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public SelfCertDetails GetSelfCertDetails(int trackingNumber)
        {
            SelfCertDetails myTransaction = new SelfCertDetails { IsEmpty = true };
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            DataRow row = TDA.GetSelfCertDetails(trackingNumber);

            if (row == null)
            {
                return myTransaction;
            }

            myTransaction.IsEmpty = false;
            myTransaction.Status = row["Status"].ToString();
            // Completion is the exact string "Y"; "y", "N", DBNull (which becomes an empty string)
            // and anything else read as not complete.
            myTransaction.IsComplete = (row["Complete"].ToString() == "Y");

            return myTransaction;
        }

        /// <summary>
        /// Returns only the stored sub-type code; GetTransactionAndSubTransactionType reads both
        /// codes in one call.
        /// </summary>
        public string GetSubType(int trackingNumber)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetSubType(trackingNumber);
        }

        public string GetTeamCreator(int trackingNumber)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetTeamCreator(trackingNumber);
        }

        /// <summary>
        /// Writes the team id as given; nothing here checks the team or the tracking number before
        /// the data layer call.
        /// </summary>
        public void SetTeamID(int trackingNumber, string teamId)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            TDA.SetTeamID(trackingNumber, teamId);
        }

        #endregion

        #region Aldavo GetActiveConsentFormTrackingNumber
        /// <summary>
        /// Will return a tracking number of an active Consent Form record or 0 for none
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="siteId"></param>
        /// <param name="excludeTrackingNumber"></param>
        /// <returns></returns>
        public int GetActiveConsentFormTrackingNumber(string patientId, string siteId, int excludeTrackingNumber = 0)
        {
            // The exclusion lets the search skip one known tracking number; the default of 0 is
            // forwarded unchanged.
            var TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetActiveConsentFormTrackingNumber(patientId, siteId, excludeTrackingNumber);
        }
        #endregion

        public int? GetTransactionSplitParent(int childTrackingNumber)
        {
            // The nullable result from the data layer is returned unchanged.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetTransactionSplitParent(childTrackingNumber);
        }

        /// <summary>
        /// This method is used to return the tracking number for a transaction from the RHA_ID value
        /// which is passed in through the queue from the Cloud Gateway
        /// </summary>
        /// <param name="rhaId"></param>
        /// <returns></returns>
        public int GetTrackingNumber(string rhaId)
        {
            // Instance form of the static GetTrackingNumber, reading from CurrentServer.AldavoDb
            // instead of a supplied connection string.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetTrackingNumber(rhaId);
        }

        public Tuple<string, string> GetTransactionAndSubTransactionType(int trackingNumber)
        {
            // Item1 is the tran-type code and Item2 the sub-type code, the order
            // GetTransactionType(int) relies on when it passes them to GetTransactionType(string,
            // string).
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetTransactionAndSubTransactionType(trackingNumber);
        }

        /// <summary>
        /// This method is used to return the current Transaction and Sub-Transaction as well as the current status of a Transaction for a specified tracking number
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public async Task<(string tranAppType, string tranSubType, string tranStatus)> GetTranAndSubTypeWithStatusAsync(int trackingNumber)
        {
            // The named tuple elements come straight from the data layer; the await only forwards
            // the result.
            var tda = new TransactionDataAccess(CurrentServer.AldavoDb);

            return await tda.GetTranAndSubTypeWithStatusAsync(trackingNumber);
        }

        /// <summary>
        /// Used to GetTransactionDetails. This is a generic way to get maintain the list of transactions
        /// in this class instead of adding things like Document Library, or any other things here.
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="app"></param>
        /// <returns></returns>
        public List<NameValueItem> GetTransactionDetails(int trackingNumber, ApplicationEnum app, string userId)
        {
            // Rows are appended in display order, and each case adds rows only when its reader
            // found a record, so an unknown tracking number gives an empty list. Values without a
            // case, such as Tracker, Unknown, Form and VoiceAutoRecordDestroyed, also give an
            // empty list. The app argument alone chooses the reader; nothing checks it against the
            // stored type.
            List<NameValueItem> retVal = new List<NameValueItem>();

            switch (app)
            {
                //Automated Record
                case ApplicationEnum.TraceVoiceAutoRecord:
                case ApplicationEnum.AudioImport:
                    // AudioImport is read with the same auto-record reader and shown with the same
                    // rows as TraceVoiceAutoRecord.
                    VoiceAutoRecordDetails autoRecord = GetVoiceAutoRecordDetails(trackingNumber);
                    if (!autoRecord.IsEmpty)
                    {
                        retVal.Add(new NameValueItem
                        {
                            Name = "Phone Number",
                            Value = string.IsNullOrEmpty(autoRecord.Ani) ? "Not found" : autoRecord.Ani
                        });
                        // Dates use the fixed pattern MM/dd/yyyy HH:mm:ss with the invariant
                        // culture, so the text does not change with the server's locale.
                        retVal.Add(new NameValueItem
                        {
                            Name = "Started",
                            Value = autoRecord.CallStart.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                        });
                        // CallEnd is set only for state 3 (Completed); other states leave it null
                        // and the row reads "Not Ended".
                        retVal.Add(new NameValueItem
                        {
                            Name = "Ended",
                            Value = autoRecord.CallEnd?.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) ?? "Not Ended"
                        });
                        // A zero-tick length, which GetVoiceAutoRecordDetails stores for every
                        // positive state but Completed, shows "Not Ended". Otherwise the
                        // hh\:mm\:ss pattern gives, for 1 h 2 min 3 s, "01:02:03 (hh:mm:ss)".
                        retVal.Add(new NameValueItem
                        {
                            Name = "Recording Length",
                            Value = autoRecord.RecordingLength.Ticks == 0 ? "Not Ended" : $"{autoRecord.RecordingLength.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture)} (hh:mm:ss)"
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Team",
                            Value = autoRecord.Team
                        });
                        // Last name comes first, joined by ", "; a null part prints as nothing, so
                        // two null names give just ", ".
                        retVal.Add(new NameValueItem
                        {
                            Name = "Created By",
                            Value = $"{autoRecord.LastName}, {autoRecord.FirstName}"
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Status",
                            Value = autoRecord.CallState
                        });
                    }
                    break;

                //PixCert
                case ApplicationEnum.PixCert:
                    // GetPixCertDetails takes the user id first and the tracking number second,
                    // the reverse of this method's own order.
                    PixCertDetails pixWork = GetPixCertDetails(userId, trackingNumber);
                    if (!pixWork.IsEmpty)
                    {
                        retVal.Add(new NameValueItem
                        {
                            Name = "Entered By",
                            Value = $"{pixWork.EnteredByLastName}, {pixWork.EnteredByFirstName}"
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Page Count",
                            Value = pixWork.PageCount.ToString(CultureInfo.InvariantCulture)
                        });
                        // A missing capture date prints as an empty string rather than a
                        // placeholder.
                        retVal.Add(new NameValueItem
                        {
                            Name = "Captured",
                            Value = pixWork.CaptureDate?.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty
                        });
                    }
                    break;

                //Voice On-Demand
                case ApplicationEnum.VoiceOnDemand:
                case ApplicationEnum.AudioDischarge:
                case ApplicationEnum.AudioFaceToFace:
                    // The three audio values share one reader and one set of rows.
                    VoiceOnDemandDetails voiceOnDemandWork = GetVoiceOnDemandDetails(userId, trackingNumber);
                    if (!voiceOnDemandWork.IsEmpty)
                    {
                        retVal.Add(new NameValueItem
                        {
                            Name = "Team",
                            Value = voiceOnDemandWork.TeamName
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Created",
                            Value = voiceOnDemandWork.TransactionDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Entered By",
                            Value = $"{voiceOnDemandWork.EnteredByLastName}, {voiceOnDemandWork.EnteredByFirstName}"
                        });
                        // CallDuration and RecordingLength use TimeSpan's default text: 125
                        // seconds prints "00:02:05".
                        retVal.Add(new NameValueItem
                        {
                            Name = "Duration",
                            Value = voiceOnDemandWork.CallDuration.ToString()
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Recording",
                            Value = voiceOnDemandWork.RecordingLength.ToString()
                        });
                        // Information and Type are optional, added only for non-empty text, so
                        // this case yields five to seven rows.
                        if (!string.IsNullOrEmpty(voiceOnDemandWork.CallInformation))
                        {
                            retVal.Add(new NameValueItem
                            {
                                Name = "Information",
                                Value = voiceOnDemandWork.CallInformation
                            });
                        }
                        if (!string.IsNullOrEmpty(voiceOnDemandWork.CallType))
                        {
                            retVal.Add(new NameValueItem
                            {
                                Name = "Type",
                                Value = voiceOnDemandWork.CallType
                            });
                        }
                    }
                    break;

                //Fax (inbound, outbound or paper)
                case ApplicationEnum.FaxCertInbound:
                case ApplicationEnum.FaxCertArchive:
                case ApplicationEnum.FaxCert:
                    // The ApplicationType tested below comes from the row's TranType column via
                    // GetFaxCertDetailsRecord, not from the app argument.
                    FaxCertDetails faxCertWork = GetFaxCertDetails(trackingNumber, userId);
                    if (!faxCertWork.IsEmpty)
                    {
                        if (faxCertWork.ApplicationType == ApplicationEnum.FaxCertInbound)
                        {
                            // Inside the FaxCertInbound branch the FaxCertArchive test is always true, so
                            // only the status test decides whether "Received From" is shown.
                            if (faxCertWork.ApplicationType != ApplicationEnum.FaxCertArchive && faxCertWork.TranslatedStatus != "Unsuccessful")
                            {
                                // Prefers the remote description and falls back to the remote id;
                                // appending string.Empty turns a null id into an empty string.
                                retVal.Add(new NameValueItem
                                {
                                    Name = "Received From",
                                    Value = !string.IsNullOrEmpty(faxCertWork.RemoteDescription)
                                    ? faxCertWork.RemoteDescription + string.Empty
                                    : faxCertWork.RemoteId + string.Empty
                                });
                            }
                        }
                        else
                        {
                            retVal.Add(new NameValueItem
                            {
                                Name = "Entered By",
                                Value = $"{faxCertWork.EnteredByLastName}, {faxCertWork.EnteredByFirstName}"
                            });
                        }
                        retVal.Add(new NameValueItem
                        {
                            Name = "Input Date",
                            Value = faxCertWork.TransactionDate?.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty
                        });
                        // Only outbound faxes (FaxCert) that did not fail get a sent date. Traced
                        // per type: outbound shows Entered By, Input Date, Date Sent, Team,
                        // Destination, Department, Status; inbound shows Received From, Input
                        // Date, Team, Status; paper (FaxCertArchive) shows Entered By, Input Date,
                        // Team, Department. An "Unsuccessful" fax drops Date Sent, Destination and
                        // Status, or Received From and Status when inbound.
                        if (faxCertWork.ApplicationType != ApplicationEnum.FaxCertInbound
                            && faxCertWork.ApplicationType != ApplicationEnum.FaxCertArchive
                            && faxCertWork.TranslatedStatus != "Unsuccessful")
                        {
                            retVal.Add(new NameValueItem
                            {
                                Name = "Date Sent",
                                Value = faxCertWork.DateSent?.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty
                            });
                        }
                        retVal.Add(new NameValueItem
                        {
                            Name = "Team",
                            Value = faxCertWork.TeamName
                        });
                        // Department, and Destination for outbound faxes that did not fail, belong
                        // to every type but inbound; paper faxes get Department but never
                        // Destination.
                        if (faxCertWork.ApplicationType != ApplicationEnum.FaxCertInbound)
                        {
                            if (faxCertWork.ApplicationType != ApplicationEnum.FaxCertArchive && faxCertWork.TranslatedStatus != "Unsuccessful")
                            {
                                retVal.Add(new NameValueItem
                                {
                                    Name = "Destination",
                                    Value = $"{faxCertWork.DestinationName} {faxCertWork.DestinationFaxNumber}"
                                });
                            }
                            retVal.Add(new NameValueItem
                            {
                                Name = "Department",
                                Value = faxCertWork.DepartmentName
                            });
                        }
                        // Status is hidden for paper faxes and for failed faxes of either
                        // direction, so the text "Unsuccessful" itself is never shown as a row
                        // value.
                        if (faxCertWork.ApplicationType != ApplicationEnum.FaxCertArchive && faxCertWork.TranslatedStatus != "Unsuccessful")
                        {
                            retVal.Add(new NameValueItem
                            {
                                Name = "Status",
                                Value = faxCertWork.TranslatedStatus
                            });
                        }
                    }
                    break;

                //Voice Anywhere
                case ApplicationEnum.TraceVoiceAnywhere:
                    // The McoID value is shown under the "Phone Number" label.
                    VoiceAnywhereDetails anywhereWork = GetVoiceAnywhereDetails(userId, trackingNumber);
                    if (!anywhereWork.IsEmpty)
                    {
                        retVal.Add(new NameValueItem
                        {
                            Name = "Phone Number",
                            Value = anywhereWork.McoID
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Created",
                            Value = anywhereWork.TransactionDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Team",
                            Value = anywhereWork.TeamName
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Entered By",
                            Value = $"{anywhereWork.LastName}, {anywhereWork.FirstName}"
                        });
                        // TotalDuration is built from whole seconds in GetVoiceAnywhereDetails and
                        // printed with TimeSpan's default text.
                        retVal.Add(new NameValueItem
                        {
                            Name = "Total Duration",
                            Value = anywhereWork.TotalDuration.ToString()
                        });
                    }
                    break;

                //VoiCentral
                case ApplicationEnum.VoiCentral:
                    // VoiCentral rows reduce the Complete flag to Yes or No and show the raw
                    // status text.
                    SelfCertDetails selfCertWork = GetSelfCertDetails(trackingNumber);
                    if (!selfCertWork.IsEmpty)
                    {
                        retVal.Add(new NameValueItem
                        {
                            Name = "Completed",
                            Value = selfCertWork.IsComplete ? "Yes" : "No"
                        });
                        retVal.Add(new NameValueItem
                        {
                            Name = "Status",
                            Value = selfCertWork.Status
                        });
                    }
                    break;

                case ApplicationEnum.Document:
                    // This case adds its four rows without an IsEmpty test, reading FullName,
                    // Description, TranDate and TypeDescription from whatever DocumentDetails
                    // comes back; Description is the value shown under Team.
                    DocumentDetails docs = GetDocumentDetails(trackingNumber, userId);
                    retVal.Add(new NameValueItem
                    {
                        Name = "Entered By",
                        Value = docs.FullName
                    });
                    retVal.Add(new NameValueItem
                    {
                        Name = "Team",
                        Value = docs.Description
                    });
                    retVal.Add(new NameValueItem
                    {
                        Name = "Input Date",
                        Value = docs.TranDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                    });
                    retVal.Add(new NameValueItem
                    {
                        Name = "Type",
                        Value = docs.TypeDescription
                    });
                    break;
            }

            return retVal;
        }

        public string GetTransactionStatus(int trackingNumber)
        {
            // Returns the stored status text unchanged; the FC-* status translation happens only
            // in GetFaxCertDetailsRecord.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetTransactionStatus(trackingNumber);
        }

        /// <summary>
        /// This method is used to get the Tran and SubTran that currently live in the aldavo.dl_transactions table
        /// when there are still a few legacy Trace server with older dll versions that send their own values and override
        /// whatever gets written in the rensavan_apps table stuff
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public string GetTransactionTranType(int trackingNumber)
        {
            // Same raw lookup as the static GetTransactionTranType, but against
            // CurrentServer.AldavoDb.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetAldavoTransactionType(trackingNumber);
        }

        public ApplicationEnum GetTransactionType(int trackingNumber)
        {
            // -1 is treated as no transaction and answered without a database call.
            if (trackingNumber == -1)
            {
                return ApplicationEnum.Unknown;
            }

            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            Tuple<string, string> tranType = TDA.GetTransactionAndSubTransactionType(trackingNumber);
            // A blank or whitespace tran type counts as Unknown here; the string mapping on its
            // own only catches null or empty.
            if (string.IsNullOrWhiteSpace(tranType.Item1))
            {
                return ApplicationEnum.Unknown;
            }

            // Both codes are passed so AV and CCM records can resolve to their sub-type values,
            // unlike GetAldavoTransactionType.
            return GetTransactionType(tranType.Item1, tranType.Item2);
        }

        /// <summary>
        /// This method is used to return the UserID for the person that created a transaction. This allows
        /// consumers (especially encounters) to look up a user account in the cw_sec/cw_accounts table
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public string GetTransactionUserID(int trackingNumber)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetTransactionUserID(trackingNumber);
        }

        public TransactionDocumentIndexingTrainingStatus GetTransactionDocumentIndexingTrainingStatus(int trackingNumber, int page)
        {
            // Training status is kept per page, so reading and writing both take the page
            // alongside the tracking number.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            return TDA.GetTransactionDocumentIndexingTrainingStatus(trackingNumber, page);
        }

        public void SetTransactionDocumentIndexingTrainingStatus(string userId, int trackingNumber, int page, TransactionDocumentIndexingTrainingStatus status)
        {
            // Named arguments bind the user id, tracking number, page and status to their
            // parameters whatever their order.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            TDA.SetTransactionDocumentIndexingTrainingStatus(userId: userId, trackingNumber: trackingNumber, page: page, status: status);
        }

        public VoiceAnywhereDetails GetVoiceAnywhereDetails(string userID, int trackingNumber)
        {
            VoiceAnywhereDetails myTransaction = new VoiceAnywhereDetails();

            myTransaction.IsEmpty = true;
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            DataRow row = TDA.GetVoiceAnywhereDetails(userID, trackingNumber);

            if (row == null)
            {
                return myTransaction;
            }

            myTransaction.IsEmpty = false;
            // MCO_ID goes through ToString, so DBNull becomes an empty string, while a DBNull
            // TeamName becomes null.
            myTransaction.McoID = row["MCO_ID"].ToString();
            myTransaction.TeamName = row.IsNull("TeamName") ? null : (string)row["TeamName"];
            // TranDate and TotalLength are cast directly, so they must be non-null and stored as
            // DateTime and Int32.
            myTransaction.TransactionDate = (System.DateTime)row["TranDate"];
            // The four-argument TimeSpan constructor takes days, hours, minutes and seconds, so
            // TotalLength is whole seconds: 3725 becomes 1 hour 2 minutes 5 seconds, printed
            // "01:02:05".
            myTransaction.TotalDuration = new TimeSpan(0, 0, 0, (int)row["TotalLength"]);
            
            if (!row.IsNull("FirstName") && !row.IsNull("LastName"))
            {
                myTransaction.FirstName = (string)row["FirstName"];
                myTransaction.LastName = (string)row["LastName"];
            }

            return myTransaction;
        }

        public VoiceAutoRecordDetails GetVoiceAutoRecordDetails(int trackingNumber)
        {
            VoiceAutoRecordDetails myTransaction = new VoiceAutoRecordDetails { IsEmpty = true };
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            DataRow row = TDA.GetVoiceAutoRecordDetails(trackingNumber);

            if (row == null)
            {
                return myTransaction;
            }

            myTransaction.IsEmpty = false;

            // CallState must be stored as a 16-bit integer for the cast to succeed. Codes 0, 1, 2,
            // 3 and 100 have labels; any other code leaves CallState unassigned here.
            short state = (short)row["CallState"];
            switch (state)
            {
                case 0:
                    myTransaction.CallState = "Initiated";
                    break;
                case 100:
                    myTransaction.CallState = "Error";
                    break;
                case 1:
                    myTransaction.CallState = "Call Started";
                    break;
                case 2:
                    myTransaction.CallState = "Recording";
                    break;
                case 3:
                    myTransaction.CallState = "Completed";
                    break;
            }
            // Every state above zero, including Error (100) and unlabelled positive codes, reads
            // names, team, start time and caller number; Initiated (0) and negative codes read
            // nothing more.
            if (state > 0)
            {
                myTransaction.FirstName = row["FirstName"].ToString();
                myTransaction.LastName = row["LastName"].ToString();
                myTransaction.Team = row["Team"].ToString();
                myTransaction.CallStart = (DateTime)row["CallStart"];
                myTransaction.Ani = row["Ani"].ToString();
                // Only Completed (3) has end times. The recording length is the gap between the
                // recording timestamps, not the call times: a recording from 10:00:00 to 10:05:30
                // gives 00:05:30.
                if (state == 3)
                {
                    myTransaction.CallEnd = (DateTime)row["CallEnd"];

                    DateTime recStart = (DateTime)row["RecordingStart"];
                    DateTime recEnd = (DateTime)row["RecordingEnd"];

                    TimeSpan recordingLength = recEnd - recStart;
                    myTransaction.RecordingLength = recordingLength;
                }
                else
                {
                    // Every other positive state clears the end and stores a zero span, which
                    // GetTransactionDetails shows as "Not Ended".
                    myTransaction.CallEnd = null;
                    myTransaction.RecordingLength = new TimeSpan(0);
                }
            }

            return myTransaction;
        }

        public VoiceOnDemandDetails GetVoiceOnDemandDetails(string userID, int trackingNumber)
        {
            VoiceOnDemandDetails myTransaction = new VoiceOnDemandDetails();
            myTransaction.IsEmpty = true;
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            DataRow row = TDA.GetVoiceOnDemandDetails(userID, trackingNumber);

            if (row == null)
            {
                return myTransaction;
            }

            myTransaction.IsEmpty = false;
            // CallInfo and CallType use ToString, so DBNull becomes an empty string and
            // GetTransactionDetails then omits those rows.
            myTransaction.CallInformation = row["CallInfo"].ToString();
            myTransaction.CallType = row["CallType"].ToString();
            // Durations are whole seconds placed in the seconds slot of TimeSpan(hours, minutes,
            // seconds), which carries overflow into minutes and hours: 125 becomes 00:02:05.
            myTransaction.CallDuration = new TimeSpan(0, 0, row["CallDuration"].ToInt());
            myTransaction.RecordingLength = new TimeSpan(0, 0, row["RecordingLength"].ToInt());
            myTransaction.TeamName = row.IsNull("TeamName") ? null : (string)row["TeamName"];
            myTransaction.TransactionDate = (System.DateTime)row["TranDate"];

            if (!row.IsNull("FirstName") && !row.IsNull("LastName"))
            {
                myTransaction.EnteredByFirstName = (string)row["FirstName"];
                myTransaction.EnteredByLastName = (string)row["LastName"];
            }

            return myTransaction;
        }

        /// <summary>
        /// This method is used to get the Tran and SubTran that currently live in the aldavo.dl_transactions table
        /// when there are still a few legacy Trace server with older dll versions that send their own values and override
        /// whatever gets written in the rensavan_apps table stuff.  THIS METHOD ONLY RETURNS THE TRAN TYPE (NOT SUB-TRAN) (Yet, easy)
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public ApplicationEnum GetAldavoTransactionType(int trackingNumber)
        {
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            string tranType = TDA.GetAldavoTransactionType(trackingNumber);
            // The sub-type is not read here, so AV and CCM records resolve to their base type
            // (VoiceOnDemand and TraceVoiceAutoRecord).
            return GetTransactionType(tranType);
        }


        /// <summary>
        /// This method is used to hide a transaction from the PDF/Transaction Viewer but is an Admin call
        /// as regular users cant get this far (they never know the tracking number). For instance, in the
        /// Document Library, if you hide a document, you could accidentally hide the first transaction page
        /// so this allows Admins to hide them and have the system show something, based on what is possible
        /// (such as hide doc per above, show next document, if possible, in PDFViewer)
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public bool HideTransaction(int trackingNumber)
        {
            // Any exception from SetHiddenValue propagates; otherwise the result is always true.
            TransactionDataAccess TDA = new TransactionDataAccess(CurrentServer.AldavoDb);
            TDA.SetHiddenValue(trackingNumber, true);
            return true;
        }
        /// <summary>
        /// This method is used to set the userId of a transaction
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="userId"></param>
        public void SetUserID(int trackingNumber, string userId)
        {
            // Sends the new user id for the tracking number to the data layer;
            // GetTransactionUserID is the matching read.
            TransactionDataAccess TDA = new TransactionDataAccess(this.CurrentServer.AldavoDb);
            TDA.SetUserID(trackingNumber, userId);
        }

        /// <summary>
        /// Maps DBNull to the caller's default and otherwise casts to string, so a non-string
        /// column value throws InvalidCastException while a plain null reference passes through as
        /// null. Example: DBNull for Status gives "Unknown", DBNull for TeamName gives null.
        /// </summary>
        private static string GetDbSafe(object o, string defaultValue)
        {
            if (o == DBNull.Value)
            {
                return defaultValue;
            }

            return (string)o;
        }

        /// <summary>
        /// Turns one fax row into a FaxCertDetails; a null row gives a model with IsEmpty true and
        /// nothing else set, which keeps the two-argument GetFaxCertDetails from returning null.
        /// </summary>
        private static FaxCertDetails GetFaxCertDetailsRecord(DataRow row)
        {
            FaxCertDetails myTransaction = new FaxCertDetails { IsEmpty = true };

            if (row == null)
            {
                return myTransaction;
            }

            myTransaction.IsEmpty = false;
            // Only FC, FCA and FCI set ApplicationType; any other TranType leaves it unassigned
            // here.
            switch (row["TranType"].ToString())
            {
                case "FC":
                    myTransaction.ApplicationType = ApplicationEnum.FaxCert;
                    break;
                case "FCA":
                    myTransaction.ApplicationType = ApplicationEnum.FaxCertArchive;
                    break;
                case "FCI":
                    myTransaction.ApplicationType = ApplicationEnum.FaxCertInbound;
                    break;
            }
            myTransaction.DateSent = GetNullableDate(row["DateSent"]);
            myTransaction.DepartmentName = GetDbSafe(row["DepartmentName"], null);
            myTransaction.TeamName = GetDbSafe(row["TeamName"], null);
            myTransaction.DestinationFaxNumber = GetDbSafe(row["DestFaxNo"], null);
            myTransaction.DestinationName = GetDbSafe(row["DestName"], null);
            myTransaction.EnteredByUserId = GetDbSafe(row["DemRHA_ID"], null);
            // Page counts treat DBNull as zero and otherwise go through Convert.ToInt32, so any
            // numeric column type is accepted.
            myTransaction.PagesReceived = row["PagesReceived"] == DBNull.Value ? 0 : Convert.ToInt32(row["PagesReceived"]);
            myTransaction.PagesSent = row["PagesSent"] == DBNull.Value ? 0 : Convert.ToInt32(row["PagesSent"]);
            myTransaction.RemoteDescription = GetDbSafe(row["RemoteDescription"], null);
            myTransaction.RemoteId = GetDbSafe(row["RemoteID"], null);
            // A missing status becomes "Unknown", which has no case below and so is also the
            // translated status.
            myTransaction.Status = GetDbSafe(row["Status"], "Unknown");
            myTransaction.FaxInternalStatus = GetDbSafe(row["FaxInternalStatus"], null);
            // DBNull.ToString returns an empty string, and appending string.Empty turns a null
            // into an empty string, so ExtendedStatus is never null.
            myTransaction.ExtendedStatus = row["ExtendedStatus"]?.ToString() + string.Empty;

            // Raw FC-* codes become display text; several codes share a label, such as FC-ARCHIVE
            // and FC-REFERENCE both reading "Reference", and any code not listed is shown as
            // stored.
            switch (myTransaction.Status)
            {
                case "FC-NODTMF":
                    myTransaction.TranslatedStatus = "New";
                    break;
                case "FC-ARCHIVE":
                case "FC-REFERENCE":
                    myTransaction.TranslatedStatus = "Reference";
                    break;
                // "Unsuccessful" is the exact text GetTransactionDetails compares against to hide
                // Received From, Date Sent, Destination and Status, so changing it changes which
                // rows appear.
                case "FC-FAILED":
                    myTransaction.TranslatedStatus = "Unsuccessful";
                    break;
                case "FC-DONE":
                    myTransaction.TranslatedStatus = "Complete";
                    break;
                case "FC-NEW":
                    myTransaction.TranslatedStatus = "Receiving";
                    break;
                case "FC-RESEND":
                    myTransaction.TranslatedStatus = "Resend Pending";
                    break;
                case "FC-READY":
                    myTransaction.TranslatedStatus = "Ready";
                    break;
                case "FC-PCF01":
                case "FC-PCF02":
                case "FC-DONE-Incomplete":
                case "FC-CONVERTED-Incomplete":
                    myTransaction.TranslatedStatus = "Incomplete";
                    break;
                case "FC-RECVCONVERTED-WErr":
                case "FC-CONVERTED-WErr":
                    myTransaction.TranslatedStatus = "Received With Errors";
                    break;
                default:
                    myTransaction.TranslatedStatus = myTransaction.Status;
                    break;
            }

            // TranDate may be missing here and becomes null, unlike the voice readers, which cast
            // it directly.
            myTransaction.TransactionDate = GetNullableDate(row["TranDate"]);

            // Names are copied only when both are present; if either is null, neither is assigned.
            if (!row.IsNull("FirstName") && !row.IsNull("LastName"))
            {
                myTransaction.EnteredByFirstName = (string)row["FirstName"];
                myTransaction.EnteredByLastName = (string)row["LastName"];
            }

            return myTransaction;
        }

        /// <summary>
        /// Treats DBNull or a null reference as no date; any other value must be a boxed DateTime
        /// or the cast throws.
        /// </summary>
        private static DateTime? GetNullableDate(object o)
        {
            if (o == DBNull.Value || o == null)
            {
                return null;
            }

            return (DateTime)o;
        }
    }
}
