/*
 * Exports a transaction for its indexed patient when an event rule fires. Execute reads the
 * tracking and patient numbers from the event outputs and looks up the team creator for that
 * tracking number. It then builds an export client for the current server and submits only when
 * the client has a transfer profile id and the pair has not been exported yet.
 */
using System;
using System.Collections.Generic;
using Trace.Common.EventActions;
using Trace.Common.Transactions.DataAccess;
using Trace.Integration.Export.Client;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Events.Actions
{
    public class ExportTransaction : Action
    {
        public override void Configure()
        {
            Template = $@"Then, trigger an export for the transactions's indexed patient.";
            Name = "Export Transaction";
            Parameters = new List<EventActionParameter>();
            ActionType = "ExportTransaction";
        }

        public override void Execute(Dictionary<string, string> properties)
        {
            // The lowercase keys match the lowercased output names that events such as
            // CustomFieldChangedToValue produce.
            var trackingNumber = Change.ToInt(properties["trackingnumber"]);
            var patientNumber = Change.ToInt(properties["patientnumber"]);

            var transactionDataAccess = new TransactionDataAccess(GlobalVar.AppSettings.ConnectionString);
            var teamCreator = transactionDataAccess.GetTeamCreator(trackingNumber);

            var exportService = new Export(GlobalVar.AppSettings.CurrentServer, null, teamCreator);

            if (exportService.TransferProfileId == Guid.Empty)
            {
                return;
            }

            // This check keeps a repeated event from submitting the same tracking and patient pair
            // twice.
            if (exportService.IsTransactionAlreadyExported(trackingNumber, patientNumber))
            {
                return;
            }

            exportService.Submit(ApplicationEnum.Trace, trackingNumber, patientNumber);
        }
    }
}
