/*
 * Handles transcription requests and their drafts for a tracking number, passing each call to a
 * new TranscriptionDataAccess. Submitting a request, the date-range reports and the IsRequested
 * check all use AldavoDb. Auto-saving, reloading and deleting a draft use AppPerformanceDb, so a
 * draft and the request for the same tracking number are stored in different databases. The only
 * state is the Server given to the constructor.
 */
using System;
using System.Collections.Generic;
using Trace.Clients.Tracker.Admin.DataAccess;
using LandaRen.Core.Servers;
using LandaRen.Tracker.Admin.DataAccess;

namespace Trace.Clients.Tracker.Admin
{
    public class Transcription
    {
        public Transcription(Server currServer)
        {
            CurrentServer = currServer;
        }

        private Server CurrentServer { get; set; }

        /// <summary>
        /// usingAutomatedTranscribe defaults to false, so callers that leave it out pass false.
        /// amount may be null and is passed on unchanged.
        /// </summary>
        public void SubmitRequest(int trackingNumber, string userId, bool isUsingIndexedPatient, string reason, double? amount, string notes, string patientName, string patientAccount, string payer, bool usingAutomatedTranscribe = false)
        {
            TranscriptionDataAccess dataAccess = new TranscriptionDataAccess(CurrentServer.AldavoDb);
            dataAccess.SubmitRequest(trackingNumber, userId, isUsingIndexedPatient, reason, amount, notes, patientName, patientAccount, payer, usingAutomatedTranscribe);
        }

        public List<TranscriptionItem> GetReport(DateTime beginDate, DateTime endDate)
        {
            TranscriptionDataAccess dataAccess = new TranscriptionDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetReport(beginDate, endDate);
        }

        /// <summary>
        /// Same date-range report as the overload above, with userId also passed to the data access
        /// layer.
        /// </summary>
        public List<TranscriptionItem> GetReport(DateTime beginDate, DateTime endDate, string userId)
        {
            TranscriptionDataAccess dataAccess = new TranscriptionDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetReport(beginDate, endDate, userId);
        }

        /// <summary>
        /// Determines whether a Transcription record has been logged for a tracking
        /// number, indicating that Transcription has been requested.  Checks the
        /// TranscriptionQueueLog table for the transaction.  If it's found it has been requested
        /// Otherwise it has not
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public bool IsRequested(int trackingNumber)
        {
            TranscriptionDataAccess dataAccess = new TranscriptionDataAccess(CurrentServer.AldavoDb);
            return dataAccess.IsRequested(trackingNumber);
        }

        /// <summary>
        /// Only the tracking number and the text are passed, so the draft is not linked to a user
        /// at this level.
        /// </summary>
        public void AutoSaveTranscriptionDraft(int trackingNumber, string transcription)
        {
            TranscriptionDataAccess dataAccess = new TranscriptionDataAccess(CurrentServer.AppPerformanceDb);
            dataAccess.AutoSaveTranscriptionDraft(trackingNumber, transcription);
        }

        public string ReloadDraftTranscription(int trackingNumber)
        {
            TranscriptionDataAccess dataAccess = new TranscriptionDataAccess(CurrentServer.AppPerformanceDb);
            return dataAccess.ReloadDraftTranscription(trackingNumber);
        }

        public void DeleteDraftTranscription(int trackingNumber)
        {
            TranscriptionDataAccess dataAccess = new TranscriptionDataAccess(CurrentServer.AppPerformanceDb);
            dataAccess.DeleteDraftTranscription(trackingNumber);
        }
    }

}
