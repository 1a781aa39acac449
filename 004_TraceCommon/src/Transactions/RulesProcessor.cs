/*
 * Runs the transaction event rules that match a transaction's type and subtype, with one action
 * per method: adding security groups, setting the assigned user and team, faxing to listed
 * numbers, queuing an auto-forward of an inbound fax, or marking a certification fax done. Each
 * method builds a Transaction on the current server, reads the type and subtype, and filters the
 * rules by event type and action. It then walks each rule's property bags. There PropertyType
 * marks an item as a user, team or DNIS key, and PropertyValue holds the ID, group or fax number.
 * Apart from the server, no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Trace.Common.Queues;
using Trace.Common.Queues.Messages;
using Trace.Common.Setup;
using Trace.Common.Transactions.Faxes;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions {

  public class RulesProcessor {
    public RulesProcessor(Server currentServer) {
      CurrentServer = currentServer;
    }

    protected Server CurrentServer { get; set; }

    /// <summary>
    /// Loads the applicable rules (by transaction type/subtype/event)
    /// and listed security groups to the given transaction.
    /// </summary>
    /// <param name="trackingNumber">The transaction that was triggered the given event.</param>
    /// <param name="idValue">The transaction team or user involved in the event.</param>
    /// <param name="transOwnerType">Is the team or user involved in the event?</param>
    /// <param name="eventType">What type of event has taken place?</param>
    public void ProcessSecurityGroupAssignmentsForEvent(int trackingNumber, string idValue,
      TransactionEventPropertySecurityTransferTypes transOwnerType, TransactionEventTypes eventType) {
      var trans = new Transaction(CurrentServer);
      var tranType = trans.GetTransactionTranType(trackingNumber);
      var subType = trans.GetSubType(trackingNumber);
      // Bag types are compared to this case-insensitively, so "team" or "Team" also marks the
      // owner key.
      var propTypeCompareValue = transOwnerType == TransactionEventPropertySecurityTransferTypes.Team
                                   ? "TEAM"
                                   : "USER";
      var rules = TransactionEventRule.GetRulesWithProperties(tranType, subType, CurrentServer.AldavoDb)
                                      .Where(e => e.EventType == eventType &&
                                        e.EventAction == TransactionEventActions.SecurityTransfer)
                                      .ToList();
      foreach (var rule in rules) {
        // Both are reset per rule, not per property, so a match and the groups found in one
        // property carry into the rule's later properties.
        var securityGroups = new List<string>();
        var teamUserKeyMatch = false;
        foreach (var prop in rule.EventProperties) {
          foreach (var bagItem in prop.GetPropertyBag().Properties) {
            if (string.Equals(
              bagItem.PropertyType,
              propTypeCompareValue,
              StringComparison.CurrentCultureIgnoreCase)) {
              // The value match is exact and case-sensitive, unlike the type match above.
              if (bagItem.PropertyValue == idValue) {
                teamUserKeyMatch = true;
              }

              // The owner key itself is never added as a group; every other bag item is.
              continue;
            }

            securityGroups.Add(bagItem.PropertyValue);
          }

          // This check runs after each property, so groups seen earlier are passed again. Take
          // idValue T1, property 1 with TEAM=T1 and G1, and property 2 with G2: the first call
          // assigns [G1], the second [G1, G2].
          if (teamUserKeyMatch && securityGroups.Count > 0) {
            trans.AssignPermissions(trackingNumber, securityGroups);
          }
        }
      }
    }

    /// <summary>
    /// Loads the applicable rules (by transaction type/subtype/event)
    /// and listed assignments to the given transaction.
    /// </summary>
    /// <param name="trackingNumber">The transaction that was triggered the given event.</param>
    /// <param name="eventType">What type of event has taken place?</param>
    public void ProcessTransactionAssignmentForEvent(int trackingNumber, TransactionEventTypes eventType) {
      var transaction = new Transaction(CurrentServer);
      var tranType = transaction.GetTransactionTranType(trackingNumber);
      var subType = transaction.GetSubType(trackingNumber);
      var userId = string.Empty;
      var teamId = string.Empty;
      // Only the first matching assignment rule is applied, even if several match.
      var rule = TransactionEventRule.GetRulesWithProperties(tranType, subType, CurrentServer.AldavoDb)
                                     .FirstOrDefault(
                                       e =>
                                       e.EventType == eventType && e.EventAction == TransactionEventActions.Assignment);
      if (rule == null) {
        return;
      }

      // First() throws if the rule has no properties, and only the first property's bag is read.
      var bagItems = rule.EventProperties.First()
                         .GetPropertyBag()
                         .Properties;
      foreach (var bagItem in bagItems) {
        // This is a substring match on the upper-cased type, and USER is tested first, so a type
        // containing both words sets the user. A later matching item overwrites an earlier one.
        if (bagItem.PropertyType.ToUpper()
                   .Contains("USER")) {
          userId = bagItem.PropertyValue;
        }
        else if (bagItem.PropertyType.ToUpper()
                        .Contains("TEAM")) {
          teamId = bagItem.PropertyValue;
        }
      }

      // An empty value leaves the existing assignment untouched. The user is set before the team.
      if (!string.IsNullOrEmpty(userId)) {
        transaction.SetUserID(trackingNumber, userId);
      }

      if (!string.IsNullOrEmpty(teamId)) {
        transaction.SetTeamID(trackingNumber, teamId);
      }
    }

    /// <summary>
    /// Loads the applicable rules (by transaction type/subtype/event)
    /// and listed fax numbers to the given transaction.
    /// </summary>
    /// <param name="trackingNumber">The transaction that was triggered the given event.</param>
    /// <param name="eventType">What type of event has taken place?</param>
    public void ProcessFaxForwardingForEvent(int trackingNumber, TransactionEventTypes eventType) {
      var transaction = new Transaction(CurrentServer);
      // The transaction's current user becomes the submitting user of the fax.
      var userId = transaction.GetTransactionUserID(trackingNumber);
      var tranType = transaction.GetTransactionTranType(trackingNumber);
      var subType = transaction.GetSubType(trackingNumber);
      var rules = TransactionEventRule.GetRulesWithProperties(tranType, subType, CurrentServer.AldavoDb)
                                      .Where(e => e.EventType == eventType
                                        && e.EventAction == TransactionEventActions.Fax)
                                      .ToList();
      var faxNumbers = new Collection<string>();
      // Every value of every property in every matching rule is taken as a fax number, whatever
      // its type. Duplicates are kept.
      foreach (var rule in rules) {
        foreach (var prop in rule.EventProperties) {
          foreach (var bagItem in prop.GetPropertyBag().Properties) {
            faxNumbers.Add(bagItem.PropertyValue);
          }
        }
      }

      // With no matching rules or no values, no fax is submitted.
      if (faxNumbers.Count > 0) {
        var fax = new Fax(CurrentServer);
        fax.SubmitFax(
          trackingNumber,
          faxNumbers,
          "RULES",
          userId,
          null,
          new FaxCoverSheet {IsCoversheetSelected = false},
          "FC-FORWARD");
      }
    }

    /// <summary>
    /// Loads the applicable rules (by transaction type/subtype/event)
    /// and processes AutoForward inbound fax to configured number(s).
    /// </summary>
    /// <param name="trackingNumber">The transaction that was triggered the given event.</param>
    /// <param name="sourceDnis">DNIS of inbound fax.</param>
    public void ProcessInboundFaxAutoForwarding(int trackingNumber, string sourceDnis) {
      var transaction = new Transaction(CurrentServer);
      var userId = transaction.GetTransactionUserID(trackingNumber);
      var tranType = transaction.GetTransactionTranType(trackingNumber);
      var subType = transaction.GetSubType(trackingNumber);
      var rules = TransactionEventRule.GetRulesWithProperties(tranType, subType, CurrentServer.AldavoDb)
                                      .Where(
                                        e =>
                                        e.EventType == TransactionEventTypes.InboundFaxReceived
                                          && e.EventAction == TransactionEventActions.FaxAutoForward)
                                      .ToList();
      var faxNumbers = new List<string>();
      foreach (var rule in rules) {
        foreach (var prop in rule.EventProperties) {
          var bag = prop.GetPropertyBag();
          // Only the first item typed DNIS (compared upper-cased) is used as the bag's key.
          var dnis = bag.Properties.Where(e => e.PropertyType.ToUpper() == "DNIS")
                        .FirstOrDefault();
          // A bag without a DNIS item gives null here, which never equals the upper-cased source
          // DNIS, so it is skipped. The match ignores case: "ab12" matches "AB12".
          if (dnis?.PropertyValue.ToUpper() != sourceDnis.ToUpper()) {
            continue;
          }

          // Every non-DNIS item of a matching bag is a forward number, whatever its type. Numbers
          // from several matching bags or rules are combined.
          faxNumbers.AddRange(
            bag.Properties.Where(e => e.PropertyType.ToUpper() != "DNIS")
               .Select(e => e.PropertyValue)
               .ToList());
        }
      }

      if (faxNumbers.Count > 0) {
        // The queue is looked up by name. If it is missing, a warning is logged and the forward is
        // dropped without an exception.
        var messageQueue = MessageQueue.GetMessageQueue("faxforward", CurrentServer.AldavoDb);
        if (messageQueue == null) {
          Log.LogDetail(ApplicationEnum.Trace, "RulesProcessor.ProcessInboundFaxAutoForwarding",
            "Failed to retrieve the faxforward message queue.",
            trackingNumber, TraceEventType.Warning);
          return;
        }

        // The forward sends all pages, with no attachment and no coversheet. The sending team is
        // the user's home team, looked up separately from the transaction.
        var faxForward = new FaxForwardMessage {
          SourceTrackingNumber = trackingNumber,
          IsAddingAttachment = false,
          IsConfirmationFax = false,
          FaxNumbers = faxNumbers,
          IsUsingAllPages = true,
          SendingUser = userId,
          SendingTeam = Team.GetHomeTeamIDForUser(userId, CurrentServer.AldavoDb),
          Coversheet = new FaxCoverSheet {
            IsCoversheetSelected = false,
            Company = string.Empty,
            FaxSender = string.Empty,
            FaxDestination = string.Empty,
            ToLocation = string.Empty,
            Notes = string.Empty,
            Subject = string.Empty
          }
        };
        // The message body is the indented JSON form of faxForward.
        messageQueue.SendMessage(JsonConvert.SerializeObject(faxForward, Formatting.Indented), 0, 0);
      }
    }

    /// <summary>
    /// Loads the applicable rules (by transaction type/subtype/event)
    /// and marks FC-CERT transaction as complete.
    /// </summary>
    /// <param name="trackingNumber">The transaction that was triggered the given event.</param>
    /// <param name="eventType">What type of event has taken place?</param>
    /// <param name="userId">The user id that has been assigned as recipient.</param>
    public void ProcessMarkCompleteForEvent(int trackingNumber, TransactionEventTypes eventType, string userId) {
      const string FcCertTranType = "FCI";
      var transaction = new Transaction(CurrentServer);
      var tranType = transaction.GetTransactionTranType(trackingNumber);
      // Only transactions whose upper-cased type equals FCI are handled; any other type returns
      // before the rules are read.
      if (tranType.ToUpper() != FcCertTranType) {
        return;
      }

      var subType = transaction.GetSubType(trackingNumber);
      var teamDataAccess = new Team(CurrentServer);
      // The recipient's home team is looked up so that a rule listing a team, not the user, also
      // matches.
      var teamId = teamDataAccess.GetHomeTeamIDForUser(userId);
      var rule = TransactionEventRule.GetRulesWithProperties(tranType, subType, CurrentServer.AldavoDb)
                                     .FirstOrDefault(
                                       e => e.EventType == eventType
                                         && e.EventAction == TransactionEventActions.MarkAsCompleted);
      if (rule == null) {
        return;
      }

      // A rule with no properties gives a null bag, so isRuleMatch is false and nothing is marked.
      var bag = rule.EventProperties.FirstOrDefault()
                    ?.GetPropertyBag();
      // Any property value equal to the user ID or to the home team ID counts as a match,
      // regardless of its PropertyType.
      var isRuleMatch = bag?.Properties.FirstOrDefault(e => e.PropertyValue == userId
                                                          || e.PropertyValue == teamId) != null;
      if (isRuleMatch) {
        var fax = new Fax(CurrentServer);
        fax.MarkFaxCertDone(trackingNumber);
      }
    }
  }
}
