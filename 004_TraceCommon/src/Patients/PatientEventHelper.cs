using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Trace.Common.Patients.Models;
using Trace.Common.Queues;
using Trace.Common.Queues.Messages;
using Trace.Common.Transactions;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Common.Patients
{
    /// <summary>
    /// This class is intended for containing methods which will process final 
    /// patient indexing events after the indexing to the transaction is completed
    /// </summary>
    /// 
    public static class PatientEventHelper
    {
        /// <summary>
        /// Process the index events of a patient on the transaction, using the given tranType
        /// </summary>
        /// <param name="tranType"></param>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <param name="connectionString"></param>
        /// <param name="retryAttempts"></param>
        public static void ProcessPatientIndexEvents(string tranType, int trackingNumber, int patientNumber, string connectionString,
            int retryAttempts = 2)
        {
            try
            {
                // Start with logging
                Log.LogDetail(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEvents",
                    $"Running patient index events for Tran Type {tranType}, Tracking Number {trackingNumber}, Patient Number {patientNumber}",
                    trackingNumber, TraceEventType.Information);

                // Attempt to get this patient's info
                ConfirmationPatientOnly patient = ConfirmationPatientOnly.GetIndexedPatient(trackingNumber, patientNumber, connectionString);
                // A missing patient is logged as a warning and ends processing; nothing is queued.
                if (patient == null)
                {
                    // This would be pretty bad and should probably never occur, but log none the less
                    Log.LogDetail(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEvents",
                        $"Expected patient information for Tran Type {tranType}, Tracking Number {trackingNumber}, Patient Number {patientNumber}, but a patient record was not found.",
                        trackingNumber, TraceEventType.Warning);

                    // nothing more we can do here, so exit early
                    return;
                }

                // Get all the event rules for the Tran Type
                List<TransactionEventRule> eventRules = TransactionEventRule.GetRulesWithProperties(tranType, null, connectionString);
                // Rules are loaded per call, so processing every patient on a tracking number
                // repeats this query each time.
                if (eventRules == null || eventRules.Count == 0)
                {
                    // Nothing to do here, no event rules, so exit early
                    return;
                }

                // Check for certain rules
                if (!eventRules.Any(rule => rule.EventAction == TransactionEventActions.MoveToQueue))
                {
                    // Right now we're only concerned with move to queue, so exit out if there's nothing else to do
                    return;
                }

                // One more condition here...
                if (patient.HL7VisitID != 0 && patient.AccountNumber != "UNASSIGNED")
                {
                    // If the patient already had a visit ID and the acct number isn't unassigned
                    // that means this is a standard pre-existing patient (has info from HL7 etc)
                    // In theory this means we've already moved out of the pool and are waiting
                    // either for QM to pull it down, or an event to occur to move this
                    // patient beyond the originating queue
                    return;
                }

                // This specific patient index event is queued
                if (patient.HL7VisitID > 0)
                {
                    // The patient has an hl7 visit, which means an account number was provided
                    // but it's a UNASSIGNED account number because this account number already exists on another sheet
                    // what to do? Send this to a queue to be resolved

                    // Get the queue
                    MessageQueue queue = MessageQueue.GetMessageQueue("unassignedpatientindex", connectionString);

                    // Create the payload
                    string message = JsonConvert.SerializeObject(new UnassignedHl7PatientIndex()
                    {
                        TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber,
                        Hl7PatientVisitId = patient.HL7VisitID
                    });

                    // Now send it for processing later
                    queue.SendMessage(message);
                }
                else
                {
                    // This patient likely indexed manually without an hl7 visit
                    // but this means someone likely changed the name, info, or MRN
                    // manually...we don't know this for sure, but we must handle it
                    // if it's a sheet that an event rule applies to

                    // Get the queue
                    MessageQueue queue = MessageQueue.GetMessageQueue("manualpatientindex", connectionString);

                    // Create the payload
                    string message = JsonConvert.SerializeObject(new ManualPatientIndex()
                    {
                        TrackingNumber = trackingNumber,
                        PatientNumber = patientNumber,
                        PatientVisitId = patient.VisitID
                    });

                    // Now send it for processing later
                    queue.SendMessage(message);
                }
            }
            catch (SqlException stex)
            {
                // Messy SQL deadlock that we have to catch and handle ourselves
                if (!string.IsNullOrWhiteSpace(stex.Message) && stex.Message.Contains("deadlocked"))
                {
                    // The retry recurses with one fewer attempt; the default of 2 gives at most
                    // three runs. Nothing here waits between attempts, and earlier queued messages
                    // may be sent again on retry.
                    if (retryAttempts > 0)
                    {
                        // Deadlocks are detected by message text only, so a localized or reworded
                        // server message would not match.
                        Log.LogDetail(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEvents", $"Deadlock detected. Retrying patient number {patientNumber}...",
                            trackingNumber, TraceEventType.Information);
                        ProcessPatientIndexEvents(tranType, trackingNumber, patientNumber, connectionString, retryAttempts - 1);
                    }
                    else
                    {
                        // Exception will occur in the event we still can't finish the query after N tries to do so, even after a delay. Log it
                        Log.LogException(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEvents", $"Deadlock retry limit reached. Unable to process events; TrackNo {trackingNumber}; PatientNo {patientNumber}; TranType {tranType}", trackingNumber, stex, TraceEventType.Error);
                    }
                }
                else
                {
                    // Exception will occur in the event we still can't finish the query after N tries to do so, even after a delay. Log it
                    Log.LogException(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEvents", $"Unable to process events; TrackNo {trackingNumber}; PatientNo {patientNumber}; TranType {tranType}", trackingNumber, stex, TraceEventType.Error);
                }
            }
            catch (Exception ex)
            {
                // Exception will occur in the event we still can't finish the query after N tries to do so, even after a delay. Log it
                Log.LogException(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEvents", $"Unable to process events; TrackNo {trackingNumber}; PatientNo {patientNumber}; TranType {tranType}", trackingNumber, ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Process the index events of the transaction, using the current server
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="currentServer"></param>
        /// <param name="retryAttempts"></param>
        public static void ProcessPatientIndexEventsForAllPatientsWithTrackingNumber(int trackingNumber, Server currentServer, int retryAttempts = 2)
        {
            // Errors are logged and swallowed, so callers never see a failure from this method.
            try
            {
                // Start with logging
                Log.LogDetail(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEventsForAllPatientsWithTrackingNumber",
                    $"Running patient index events for all patients on Tracking Number {trackingNumber}",
                    trackingNumber, TraceEventType.Information);

                // Get tran type first to avoid multiple queries later
                Transaction transaction = new Transaction(currentServer);
                // Tran type is read once and shared by every patient in the loop below.
                string tranType = transaction.GetTransactionTranType(trackingNumber);

                // Get the list of patients first, then run the method below on them individually
                List<int> patientList;
                using (SqlConnection cn = new SqlConnection(currentServer.AldavoDb))
                {
                    string query = @"SELECT PatientNo FROM VCPatient WHERE TrackNo = @trackingNumber";
                    // Patients are read in one query before processing, so rows added during the
                    // loop are not picked up.
                    patientList = cn.Query<int>(query, new { trackingNumber = trackingNumber }).ToList();
                }

                // Now loop through all of these patients and process their events
                foreach (int patNo in patientList)
                {
                    // Each patient gets its own retry budget of 2, independent of this method's
                    // retryAttempts, and catches its own errors, so one failure does not stop the
                    // rest.
                    ProcessPatientIndexEvents(tranType, trackingNumber, patNo, currentServer.AldavoDb, 2);
                }
            }
            catch (SqlException stex)
            {
                // Messy SQL deadlock that we have to catch and handle ourselves
                if (!string.IsNullOrWhiteSpace(stex.Message) && stex.Message.Contains("deadlocked"))
                {
                    if (retryAttempts > 0)
                    {
                        Log.LogDetail(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEventsForAllPatientsWithTrackingNumber", "Deadlock detected. Retrying...",
                            trackingNumber, TraceEventType.Information);
                        // A deadlock here restarts the whole tracking number, reprocessing
                        // patients that already ran.
                        ProcessPatientIndexEventsForAllPatientsWithTrackingNumber(trackingNumber, currentServer, retryAttempts - 1);
                    }
                    else
                    {
                        // Exception will occur in the event we still can't finish the query after N tries to do so, even after a delay. Log it
                        Log.LogException(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEventsForAllPatientsWithTrackingNumber", "Deadlock retry limit reached. Unable to process events for all patients",
                            trackingNumber, stex, TraceEventType.Error);
                    }
                }
                else
                {
                    // Exception will occur in the event we still can't finish the query after N tries to do so, even after a delay. Log it
                    Log.LogException(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEventsForAllPatientsWithTrackingNumber", "Unable to process events for all patients",
                        trackingNumber, stex, TraceEventType.Error);
                }
            }
            catch (Exception ex)
            {
                // Exception will occur in the event we still can't finish the query after N tries to do so, even after a delay. Log it
                Log.LogException(ApplicationEnum.StoredProcedure, "PatientEventHelper.ProcessPatientIndexEventsForAllPatientsWithTrackingNumber", "Unable to process events for all patients", trackingNumber, ex, TraceEventType.Error);
            }
        }
    }
}
