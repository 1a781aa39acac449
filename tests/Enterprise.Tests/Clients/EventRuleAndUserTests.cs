/*
 * Checks four client pieces against fixed inputs: an event-action rule read from JSON, a snooze
 * action filled in by hand, Epic link encryption with a shared key, and the mapping of stored
 * permission flags to user rights. The rule test builds its event properties by serializing and
 * deserializing an EventMessage, so the dictionary it matches against has been through the same
 * JSON round trip as a queued event. The tests share no state and can run in any order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Trace.Clients.Events;
using Trace.Clients.Events.Actions;
using Trace.Clients.Helpers;
using Trace.Clients.Tracker.Users;
using Trace.Clients.Tracker.Users.Models;
using Trace.Common.EventActions;
using Trace.Common.Queues.Messages;
using Xunit;

namespace Enterprise.Tests.Clients
{
    public class EventRuleAndUserTests
    {
        /// <summary>
        /// The event matches custom field 31 changing to "Discharged". The action's snoozeQuantity
        /// is the template {{TrackingNumber}}, which names one of the event's Outputs, so the
        /// quantity is taken from the triggering event at run time.
        /// </summary>
        private const string RuleJson = @"{
  ""Id"": 4,
  ""Event"": { ""EventType"": ""CustomFieldChangedToValue"", ""Template"": ""If custom field {{customField}} is changed to {{customFieldValue}}"",
    ""Outputs"": [ { ""Name"": ""TrackingNumber"" }, { ""Name"": ""PatientNumber"" }, { ""Name"": ""CurrentValue"" } ],
    ""Parameters"": [ { ""ParameterType"": 1, ""TemplateVariable"": ""customField"", ""Value"": ""31"" },
                      { ""ParameterType"": 2, ""TemplateVariable"": ""customFieldValue"", ""Value"": ""Discharged"" } ] },
  ""Action"": { ""ActionType"": ""SnoozeTransaction"", ""Template"": ""Then, snooze the transaction for {{snoozeQuantity}} {{snoozeUnit}}."",
    ""Parameters"": [ { ""ParameterType"": 4, ""TemplateVariable"": ""snoozeQuantity"", ""Value"": ""{{TrackingNumber}}"" },
                      { ""ParameterType"": 5, ""TemplateVariable"": ""snoozeUnit"", ""Value"": ""hours"" } ] }
}";

        /// <summary>
        /// The properties as SystemEventsQueueProcessor reads them from the JSON body that
        /// EventActionEngine puts on the systemevents queue.
        /// </summary>
        private static Dictionary<EventProperty, string> Changed(string value) => JsonConvert.DeserializeObject<EventMessage>(JsonConvert.SerializeObject(new EventMessage
        {
            Trigger = EventTrigger.CustomFieldValueChanged,
            Properties = new Dictionary<EventProperty, string>
            {
                { EventProperty.TrackingNumber, "1200" }, { EventProperty.PatientNumber, "2" }, { EventProperty.PreviousValue, "Admitted" },
                { EventProperty.CurrentValue, value }, { EventProperty.CustomFieldId, "31" }, { EventProperty.CustomFieldValue, value }
            }
        })).Properties;

        [Fact]
        public void RuleFromJsonValidatesAndRunsOnlyForTheConfiguredValue()
        {
            var rule = EventActionRule.FromJson(RuleJson);

            Assert.Equal(4, rule.Id);
            Assert.Equal("Trace.Clients.Events.Actions.SnoozeTransaction", rule.Action.GetType().FullName);
            Assert.Null(rule.Validate());
            // DisplayText joins the filled event template and action template with ", ". The
            // {{TrackingNumber}} reference stays unfilled because it names an output, not a
            // configured value.
            Assert.Equal("If custom field 31 is changed to Discharged, Then, snooze the transaction for {{TrackingNumber}} hours.", rule.DisplayText);

            // The outputs dictionary is keyed in lower case, so "TrackingNumber" is read back as
            // "trackingnumber".
            Assert.True(rule.Event.ShouldExecuteAction(Changed("Discharged"), out var outputs));
            Assert.Equal("1200", outputs["trackingnumber"]);
            // GetValue resolves "{{TrackingNumber}}" through outputs to "1200" and converts it,
            // giving the int 1200.
            Assert.Equal(1200, rule.Action.Parameters.GetValue<int>("snoozeQuantity", outputs));
            // The value comparison is case-sensitive: "discharged" does not match "Discharged",
            // and outputs comes back null rather than empty.
            Assert.False(rule.Event.ShouldExecuteAction(Changed("discharged"), out outputs));
            Assert.Null(outputs);

            // {{RoomNumber}} is not among the event's outputs, so Validate returns an error
            // message instead of null.
            rule.Action.Parameters[0].Value = "{{RoomNumber}}";
            Assert.Equal("The value \"{{RoomNumber}}\" is not valid.", rule.Validate());
        }

        [Fact]
        public void ConfiguredSnoozeShowsItsQuantityAndUnit()
        {
            var action = new SnoozeTransaction();
            // Configure runs first so that Parameters holds the two entries set through indexes 0
            // and 1.
            action.Configure();
            action.Parameters[0].Value = "2";
            action.Parameters[1].Value = "hours";

            Assert.Equal("Then, snooze the transaction for 2 hours.", action.DisplayText);
        }

        [Fact]
        public void EpicLinksDecryptWithTheSharedKeyOnly()
        {
            var link = EpicDecryptionHelper.Encrypt("mrn=778812&csn=5501&user=ward 4", "shared-key");

            // The encrypted link holds no '+', which a query string would read as a space.
            Assert.DoesNotContain("+", link);
            Assert.Equal("mrn=778812&csn=5501&user=ward 4", EpicDecryptionHelper.Decrypt(link, "shared-key"));
            // The key text becomes 16 bytes, the length of an AES-128 key.
            Assert.Equal(16, EpicDecryptionHelper.PassToAESHash("shared-key").Length);
            // Text that is not Base64 makes Decrypt throw rather than return a value.
            Assert.Throws<System.FormatException>(() => EpicDecryptionHelper.Decrypt("not*base64", "shared-key"));
        }

        [Fact]
        public void StoredPermissionFlagsBecomeRightsWithTheirDefaults()
        {
            // The flags are stored as a mix of strings and ints: "Y" reads as true, while "no" and
            // "maybe" read as false.
            var permissions = Permissions.ProcessUserPermissions(new PermissionsData
            {
                IsAdministrator = "Y",
                SuppressFaxKill = "0",
                CanFax = 1,
                IsToolsTabEnabled = "no",
                IsVoiceTabEnabled = "maybe"
            });

            Assert.True(permissions.IsAdministrator);
            // CanDeleteFaxes is true when SuppressFaxKill is "0", so the stored flag runs opposite
            // to the right.
            Assert.True(permissions.CanDeleteFaxes);
            Assert.True(permissions.CanFax);
            Assert.False(permissions.IsToolsTabEnabled);
            Assert.False(permissions.IsVoiceTabEnabled);
            // IsFaxTabEnabled is never set above, yet it comes out true by default.
            Assert.True(permissions.IsFaxTabEnabled);
            // With an empty PermissionsData, CanDeleteFaxes is false, so a missing SuppressFaxKill
            // does not count as "0".
            Assert.False(Permissions.ProcessUserPermissions(new PermissionsData()).CanDeleteFaxes);
        }
    }
}
