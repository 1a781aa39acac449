/*
 * Decides, for one submitting user, whether and how transactions can be exported, and places them
 * on the transfer queue. The constructor resolves the user's home team, querying it unless the
 * caller supplies it, and maps that team to a transfer profile id that every later method reads;
 * Guid.Empty means no profile was found. The eligibility checks combine the application type with
 * the profile's first settings row, which holds a transaction-type bit mask, a processing mode and
 * patient-type bits; the automatic check also uses the profile's team list. Submit queues an entry
 * and writes an audit record. GetTransactionHistory turns queue rows into display items with
 * status text and patient demographics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Trace.Common.Patients;
using Trace.Common.Patients.Models;
using Trace.Common.Setup.DataAccess;
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using Trace.Integration.Export.Models;
using Trace.Integration.Export.Transfer;
using Trace.Integration.Export.Utilities;
using LandaRen.Core;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Client
{
    using Admin = Trace.Integration.Export.Admin;
    public class Export
    {
        /// <summary>
        /// The submitting user's id. The constructor uses it for the home-team lookup, and Submit
        /// stamps it on every queue entry and audit record.
        /// </summary>
        private readonly string userId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currentServer"></param>
        /// <param name="exportUserId"></param>
        /// <param name="exportUserHomeTeam">If you already have the user HomeTeamId you can submit it. Otherwise, an extra query will be performed to determine it.</param>
        public Export(Server currentServer, string exportUserId, string exportUserHomeTeam = null)
        {
            CurrentServer = currentServer;
            userId = exportUserId;
            TransferProfileId = Guid.Empty;
            string homeTeamId;
            // Only a null or empty home team triggers the database lookup. Any other value is used
            // as given, without checking it against the user.
            if (string.IsNullOrEmpty(exportUserHomeTeam))
            {
                var tds = new TeamDataAccess(CurrentServer.AldavoDb);
                homeTeamId = tds.GetHomeTeamIDForUser(userId);
            }
            else
            {
                homeTeamId = exportUserHomeTeam;
            }
            // Must run after CurrentServer is assigned, because the profile lookup reads it.
            DetermineProfileId(homeTeamId);
        }

        #region Properties

        /// <summary>
        /// Guid.Empty when the home team has no profile. The public setter lets a caller replace
        /// the resolved id, and all later checks then use the new value.
        /// </summary>
        public Guid TransferProfileId { get; set; }
        Server CurrentServer { get; set; }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Read the team found in the supplied home team and match the profile settings.
        /// I case user settings are different.
        /// </summary>
        /// <param name="teamId"></param>
        void DetermineProfileId(string teamId)
        {
            // This Profile instance only carries CurrentServer to reach GetProfileForTeam. The
            // result is a separate Profile object.
            Admin.Profiles.Profile profileForUser = new Admin.Profiles.Profile(CurrentServer);
            Admin.Profiles.Profile profileForTeam = profileForUser.GetProfileForTeam(teamId);
            // GetProfileForTeam returns null when no row exists for the team. The null-conditional
            // then falls back to Guid.Empty instead of throwing.
            TransferProfileId = profileForTeam?.TransferProfileID ?? Guid.Empty;
        }

        public void Submit(ApplicationEnum application, int trackingNumber, int? patientNumber)
        {
            var tq = new TransferQueue(CurrentServer);
            // The queue entry is written before the patient lookup and the audit. If either later
            // step throws, the entry still stays queued.
            tq.InsertTransferQueueEntry(userId, trackingNumber, patientNumber, TransferProfileId);

            var patient = new Patient(CurrentServer);
            // A null patient number is passed as -1. The boolean result of the Try call is not
            // checked, so the audit receives whatever the out values hold.
            patient.TryGetPatientVisit(trackingNumber, patientNumber ?? -1, out var patientVisit, out var hl7Visit);            
            var auditing = new Auditing(CurrentServer);
            auditing.AuditExport(userId, trackingNumber, application, patientNumber, patientVisit, hl7Visit);
        }

        public bool IsTransactionAlreadyExported(int trackingNumber, int? patientNumber)
        {
            var transferQueue = new TransferQueue(CurrentServer);
            return transferQueue.IsAlreadyExported(trackingNumber, patientNumber);            
        }

        public bool IsPatientSubmitAllowed()
        {
            // With no resolved profile, patient submits are refused without reading any settings.
            if (TransferProfileId == Guid.Empty)
            {
                return false;
            }

            var s = new Admin.Profiles.Settings(CurrentServer);
            // Only the first settings row is consulted. First throws if the profile has no
            // settings rows.
            var settings = s.GetProfileSettings(TransferProfileId).First();
            // Allowed for every processing mode except ContinuousReal.
            return settings.ProcessingMode != (int)EnumTransferProfileProcessingMode.ContinuousReal;
        }

        public List<HistoryTransferQueueItem> GetTransactionHistory(int trackingNumber, int? patientNumber)
        {
            var tq = new TransferQueue(CurrentServer);
            var history = tq.GetTransferQueueRecordsByTransaction(trackingNumber, patientNumber);
            // Pre-sized to the number of queue rows, because exactly one item is added per row.
            var newHistoryList = new List<HistoryTransferQueueItem>(history.Count);
            foreach (var item in history) 
            {
                var newTransactionHistoryItem = new HistoryTransferQueueItem
                {
                    DateCreated = item.DateCreated,
                    DateFailed = item.DateFailed,
                    DateProcessed = item.DateProcessed,
                    Description = item.Description,
                    SubmitterFirstName = item.FirstName,
                    SubmitterLastName = item.LastName,
                    HomeTeam = item.HomeTeam,
                    PatientNumber = item.PatientNumber,
                    TrackingNumber = item.TrackingNumber,
                    TransferProfileID = item.TransferProfileID,
                    TransferQueueID = item.TransferQueueID,
                    UserID_SubmittedBy = item.UserID_SubmittedBy,
                    FailureReason = item.FailureReason,
                    TransferNotes = item.TransferNotes,
                };
                // The raw integer status is cast to the enum. Values outside the five handled
                // cases throw, so a new status needs its own case here. For example, New is shown
                // as Pending, PendingIguana as Processing and Error as Failed.
                var status = (TransferQueueStatus)item.Status;
                switch (status)
                {
                    case TransferQueueStatus.New:
                        newTransactionHistoryItem.Status = "Pending";
                        break;
                    case TransferQueueStatus.Completed:
                        newTransactionHistoryItem.Status = "Completed";
                        break;
                    case TransferQueueStatus.Error:
                        newTransactionHistoryItem.Status = "Failed";
                        break;
                    case TransferQueueStatus.Rejected:
                        newTransactionHistoryItem.Status = "Rejected";
                        break;
                    case TransferQueueStatus.PendingIguana:
                        newTransactionHistoryItem.Status = "Processing";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(item.Status.ToString(), "Unexpected parameter passed in for export queue status");
                }

                // Demographics are looked up for each row that has a patient number, so a history
                // of n such rows costs n extra queries.
                if (item.PatientNumber != null)
                {
                    //going to try to enhance here a bit. we are going to look it up in the history but
                    //we'll also check for the patient number and attempt to get the demographics for above.
                    var p = new Patient(CurrentServer);
                    var result = p.GetPatientCoreData(newTransactionHistoryItem.TrackingNumber, newTransactionHistoryItem.PatientNumber);
                    // Patient fields are filled only on an exact single match. Zero or several
                    // matches leave them unset, and the row is still added.
                    if (result.Count == 1)
                    {
                        var pd = result.First();
                        newTransactionHistoryItem.PatientLastName = pd.PatientLastName;
                        newTransactionHistoryItem.PatientFirstName = pd.PatientFirstName;
                        newTransactionHistoryItem.PatientAccount = pd.PatientAccountNumber;
                        newTransactionHistoryItem.PatientMrn = pd.MedicalRecordNumber;
                        newTransactionHistoryItem.PatientDob = pd.PatientDob;
                    }
                }
                newHistoryList.Add(newTransactionHistoryItem);
            }

            return newHistoryList;
        }

        /// <summary>
        /// Application specific settings for transaction
        /// </summary>
        /// <param name="application"></param>
        public bool IsTransactionEligibleForExport(ApplicationEnum application, string teamId)
        {
            // Only these five applications can be exported automatically. Any other application is
            // rejected before any settings query.
            if (application != ApplicationEnum.WorkView && application != ApplicationEnum.ReportEditor && application != ApplicationEnum.NuanceEditor
                && application != ApplicationEnum.MedQuist && application != ApplicationEnum.PAsstReporting)
            {
                return false;
            }

            var profileSettings = new Admin.Profiles.Settings(CurrentServer);
            var transferSettings = profileSettings.GetProfileSettings(TransferProfileId);
            // A profile with no settings rows is never eligible.
            if (transferSettings.Count == 0)
            {
                return false;
            }

            bool isEligible = false;
            // Only the first settings row's bit mask is used.
            var sett = transferSettings[0];
            // The PatientAccount bit covers both ReportEditor and WorkView. Each following block
            // sets the flag only for its own application. For example, a mask with only the
            // MedQuist bit makes MedQuist eligible and leaves WorkView ineligible.
            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.PatientAccount) == (int) IncludeTransactionTypesBitMask.PatientAccount)
            {
                if (application == ApplicationEnum.ReportEditor || application == ApplicationEnum.WorkView)
                {
                    isEligible = true;
                }
            }

            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.MedQuist) ==
                (int) IncludeTransactionTypesBitMask.MedQuist)
            {
                if (application == ApplicationEnum.MedQuist)
                {
                    isEligible = true;
                }
            }

            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.PAsstReporting) ==
                (int) IncludeTransactionTypesBitMask.PAsstReporting)
            {
                if (application == ApplicationEnum.PAsstReporting)
                {
                    isEligible = true;
                }
            }

            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.NuanceEditor) ==
                (int) IncludeTransactionTypesBitMask.NuanceEditor)
            {
                if (application == ApplicationEnum.NuanceEditor)
                {
                    isEligible = true;
                }
            }

            // The type check failed, so the team list is never read.
            if (!isEligible)
            {
                return false;
            }

            //we also need to check for settings by Team. The specific options for patients
            Admin.Profiles.Teams teams = new Admin.Profiles.Teams(CurrentServer);
            var teamSettings = teams.GetTeams(TransferProfileId);
            // Both ids are trimmed before comparing, so ids that differ only by padding still
            // match. teamId must not be null, or Trim throws. An empty team list gives false.
            return teamSettings.Any(item => item.TeamID.Trim() == teamId.Trim());
        }

        /// <summary>
        /// Application specific setting for auto eligibility for export
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public bool IsManualExport(ApplicationEnum application)
        {
            // Same five-application gate as the automatic check.
            if (application != ApplicationEnum.WorkView && application != ApplicationEnum.ReportEditor && application != ApplicationEnum.NuanceEditor
                && application != ApplicationEnum.MedQuist && application != ApplicationEnum.PAsstReporting)
            {
                return false;
            }
            var profileSettings = new Admin.Profiles.Settings(CurrentServer);
            var transferSettings = profileSettings.GetProfileSettings(TransferProfileId);
            if (transferSettings.Count == 0)
            {
                return false;
            }

            // Only a ManOnly profile can report a manual export. Every other mode returns false
            // before the type bits are checked.
            if (transferSettings[0].ProcessingMode != (int) EnumTransferProfileProcessingMode.ManOnly)
            {
                return false;
            }

            // Unlike IsTransactionEligibleForExport, no team check follows; the result is the
            // type-bit match alone.
            bool isEligible = false;
            var sett = transferSettings[0];
            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.PatientAccount) == (int) IncludeTransactionTypesBitMask.PatientAccount)
            {
                if (application == ApplicationEnum.ReportEditor || application == ApplicationEnum.WorkView)
                {
                    isEligible = true;
                }
            }

            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.MedQuist) ==
                (int) IncludeTransactionTypesBitMask.MedQuist)
            {
                if (application == ApplicationEnum.MedQuist)
                {
                    isEligible = true;
                }
            }

            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.PAsstReporting) ==
                (int) IncludeTransactionTypesBitMask.PAsstReporting)
            {
                if (application == ApplicationEnum.PAsstReporting)
                {
                    isEligible = true;
                }
            }

            if ((sett.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.NuanceEditor) ==
                (int) IncludeTransactionTypesBitMask.NuanceEditor)
            {
                if (application == ApplicationEnum.NuanceEditor)
                {
                    isEligible = true;
                }
            }
            return isEligible;
        }

        /// <summary>
        /// Application specific settings for transaction
        /// </summary>
        /// <param name="application"></param>
        public bool IsTransactionEligibleForManualExport(ApplicationEnum application)
        {
            // Accepts a wider set than the automatic checks: the fax, email, secure messaging and
            // SMS applications are also allowed here.
            if ((application != ApplicationEnum.FaxCertInbound && application != ApplicationEnum.FaxCert
                && application != ApplicationEnum.WorkView && application != ApplicationEnum.ReportEditor  && application != ApplicationEnum.NuanceEditor
                && application != ApplicationEnum.Email && application != ApplicationEnum.MedQuist && application != ApplicationEnum.PAsstReporting
                && application != ApplicationEnum.SecureMessaging && application != ApplicationEnum.Sms))
            {
                return false;
            }

            var s = new Admin.Profiles.Settings(CurrentServer);
            var transferSettings = s.GetProfileSettings(TransferProfileId);
            if (transferSettings.Count == 0)
            {
                return false;
            }
            // No processing-mode or team check is made. Only the first settings row's type bits
            // decide.
            return IsTypeEligibleForExport(transferSettings.First(), application);
        }

        /// <summary>
        /// Maps each IncludeTransactionTypes bit to its application: PatientAccount to ReportEditor
        /// and WorkView, InboundFax to FaxCertInbound, OutboundFax to FaxCert, and the rest one to
        /// one. It returns true when the application's bit is set. The flag is never reset, so the
        /// order of the blocks does not change the result.
        /// </summary>
        bool IsTypeEligibleForExport(TransferProfileSettingItem transferSettings, ApplicationEnum application)
        {
            bool isEligible = false;
            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.PatientAccount) ==
                (int) IncludeTransactionTypesBitMask.PatientAccount)
            {
                if (application == ApplicationEnum.ReportEditor || application == ApplicationEnum.WorkView)
                {
                    isEligible = true;
                }
            }

            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.MedQuist) ==
                (int) IncludeTransactionTypesBitMask.MedQuist)
            {
                if (application == ApplicationEnum.MedQuist)
                {
                    isEligible = true;
                }
            }

            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.PAsstReporting) ==
                (int) IncludeTransactionTypesBitMask.PAsstReporting)
            {
                if (application == ApplicationEnum.PAsstReporting)
                {
                    isEligible = true;
                }
            }

            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.NuanceEditor) ==
                (int) IncludeTransactionTypesBitMask.NuanceEditor)
            {
                if (application == ApplicationEnum.NuanceEditor)
                {
                    isEligible = true;
                }
            }

            // The fax bits are split by direction, so a profile can allow inbound fax while
            // rejecting outbound fax, or the reverse.
            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.InboundFax) ==
                (int) IncludeTransactionTypesBitMask.InboundFax)
            {
                if (application == ApplicationEnum.FaxCertInbound)
                {
                    isEligible = true;
                }
            }

            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.OutboundFax) ==
                (int) IncludeTransactionTypesBitMask.OutboundFax)
            {
                if (application == ApplicationEnum.FaxCert)
                {
                    isEligible = true;
                }
            }

            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.Email) ==
                (int) IncludeTransactionTypesBitMask.Email)
            {
                if (application == ApplicationEnum.Email)
                {
                    isEligible = true;
                }
            }

            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.Sms) ==
                (int) IncludeTransactionTypesBitMask.Sms)
            {
                if (application == ApplicationEnum.Sms)
                {
                    isEligible = true;
                }
            }

            if ((transferSettings.IncludeTransactionTypes & (int) IncludeTransactionTypesBitMask.SecureMessaging) ==
                (int) IncludeTransactionTypesBitMask.SecureMessaging)
            {
                if (application == ApplicationEnum.SecureMessaging)
                {
                    isEligible = true;
                }
            }
            return isEligible;
        }

        /// <summary>
        /// Filters patients by the IncludePatientTypes bits of the profile's first settings row.
        /// </summary>
        public List<PatientDataItemDetail> GetEligiblePatientList(List<PatientDataItemDetail> patientData)
        {
            var s = new Admin.Profiles.Settings(CurrentServer);
            var transferSettings = s.GetProfileSettings(TransferProfileId);
            // Index 0 is read without a count check, so the profile must have at least one
            // settings row or this throws.
            int eligibilityValue = transferSettings[0].IncludePatientTypes;

            bool eligibleForInbound = false;
            bool eligibleForOutbound = false;
            if ((eligibilityValue & (int) EnumTransferProfileIncludePatientTypesBitMask.InBound) ==
                (int) EnumTransferProfileIncludePatientTypesBitMask.InBound)
            {
                eligibleForInbound = true;
            }
            if ((eligibilityValue & (int) EnumTransferProfileIncludePatientTypesBitMask.OutBound) ==
                (int) EnumTransferProfileIncludePatientTypesBitMask.OutBound)
            {
                eligibleForOutbound = true;
            }

            // With both bits set, the input list itself is returned, not a copy.
            if (eligibleForOutbound && eligibleForInbound)
            {
                return patientData;
            }

            // With neither bit set, a new empty list is returned, so every patient is dropped.
            if (!eligibleForOutbound && !eligibleForInbound)
            {
                //apparently profile settings is set to ignore inbound and outbound...seems odd but
                return new List<PatientDataItemDetail>();
            }

            // Outbound bit clear, inbound set: rows that have a VisitID value are dropped.
            if (!eligibleForOutbound)
            {
                return patientData.Where(item => !item.VisitID.HasValue).ToList();
            }

            // The remaining case is outbound only: rows that have an HL7_VisitID value are
            // dropped. For example, a row with both VisitID and HL7_VisitID set survives only when
            // both bits are set.
            return patientData.Where(item => !item.HL7_VisitID.HasValue).ToList();
        }

        #endregion Methods
    }
}
