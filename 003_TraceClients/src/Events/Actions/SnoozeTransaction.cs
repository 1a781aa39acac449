/*
 * Snoozes a transaction for a configured duration when an event rule fires. Configure declares an
 * integer quantity and a time-unit parameter. Execute resolves both, either as literal values or
 * as {{...}} references into the event outputs. It then converts the duration to seconds and
 * stores a snooze-until time counted from the local clock.
 */
using System;
using System.Collections.Generic;
using Trace.Common.EventActions;
using Trace.Clients.Tracker.Records.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Events.Actions
{
    public class SnoozeTransaction : Action
    {
        public override void Configure()
        {
            Template = @"Then, snooze the transaction for {{snoozeQuantity}} {{snoozeUnit}}.";
            Name = "Snooze Transaction";
            Parameters = new List<EventActionParameter>
            {
                new EventActionParameter { ParameterType = EventActionParameterType.Integer, TemplateVariable = "snoozeQuantity" },
                new EventActionParameter { ParameterType = EventActionParameterType.TimeUnit, TemplateVariable = "snoozeUnit" }
            };
            ActionType = "SnoozeTransaction";
        }

        public override void Execute(Dictionary<string, string> properties)
        {
            var trackingNumber = Change.ToInt(properties["trackingnumber"]);
            var snoozeQuantity = Parameters.GetValue<int>("snoozeQuantity", properties);
            var snoozeUnit = Parameters.GetValue<string>("snoozeUnit", properties);

            int multiplier;
            // Each unit maps to a number of seconds, and a month counts as 31 days (31 × 86,400 =
            // 2,678,400).
            switch (snoozeUnit)
            {
                case "seconds":
                    multiplier = 1;
                    break;
                case "minutes":
                    multiplier = 60;
                    break;
                case "hours":
                    multiplier = 3600;
                    break;
                case "days":
                    multiplier = 86400;
                    break;
                case "weeks":
                    multiplier = 604800;
                    break;
                case "months":
                    multiplier = 2678400;
                    break;
                // An unknown unit falls back to seconds, and so does a null unit, because a null
                // switch value reaches the default case.
                default:
                    multiplier = 1;
                    break;
            }

            // For example, 3 hours gives 3 × 3600 = 10,800 seconds. A quantity that could not be
            // resolved or parsed arrives as 0, so the snooze ends at once.
            var seconds = multiplier * snoozeQuantity;

            var transactionsDataAccess = new TransactionsDataAccess(GlobalVar.AppSettings.ConnectionString);
            var snoozeUntil = DateTime.Now.AddSeconds(seconds);
            transactionsDataAccess.SetSnooze(trackingNumber, true, snoozeUntil);
        }
    }
}
