/*
 * Reads confirmation profiles, for one team or for all teams, through ConfirmationDataAccess. Each
 * data-set row becomes a ConfirmationProfile, and a second lookup per profile fills its list of
 * custom field IDs. The existence checks first resolve a transaction's tracking number to its team
 * and then ask whether that team has a profile, with a synchronous and an asynchronous path. Each
 * method sanitizes its connection string before any data access.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Trace.Common.Transactions.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions {

  public class ConfirmationProfile {
    public int ProfileID { get; set; }
    public string ProfileName { get; set; }
    public string TeamID { get; set; }
    public int DateScheduledFieldID { get; set; }
    public bool IsActive { get; set; }
    public List<int> CustomFieldList { get; set; }

    public static bool ConfirmationProfileExistsForTransaction(int trackingNumber, string connectionString) {
      var sanitizedConnectionString = connectionString.SanitizeConnectionString();
      var team = Transaction.GetTransactionTeam(trackingNumber, sanitizedConnectionString);
      // A transaction with no team (null, empty or whitespace) counts as having no profile, so the
      // team query never runs.
      if (string.IsNullOrWhiteSpace(team)) {
        return false;
      }

      // The unsanitized string is passed on here. ConfirmationProfileExistsForTeam sanitizes it
      // itself before the query.
      return ConfirmationProfileExistsForTeam(team, connectionString);
    }

    public static async Task<bool> ConfirmationProfileExistsForTransactionAsync(int trackingNumber, string connectionString) {
      var sanitizedConnectionString = connectionString.SanitizeConnectionString();
      var team = await Transaction.GetTransactionTeamAsync(trackingNumber, sanitizedConnectionString);
      if (string.IsNullOrWhiteSpace(team)) {
        return false;
      }

      return await ConfirmationProfileExistsForTeamAsync(team, connectionString);
    }

    public static bool ConfirmationProfileExistsForTeam(string teamId, string connectionString) {
      var sanitizedConnectionString = connectionString.SanitizeConnectionString();
      return ConfirmationDataAccess.ConfirmationProfileExistsForTeam(teamId, sanitizedConnectionString);
    }

    /// <summary>
    /// Being private, this is reached only through ConfirmationProfileExistsForTransactionAsync.
    /// </summary>
    private static async Task<bool> ConfirmationProfileExistsForTeamAsync(string teamId, string connectionString) {
      var sanitizedConnectionString = connectionString.SanitizeConnectionString();
      return await ConfirmationDataAccess.ConfirmationProfileExistsForTeamAsync(teamId, sanitizedConnectionString);
    }

    public static ConfirmationProfile GetConfirmationProfileForTeam(string teamId, string connectionString) {
      var sanitizedConnectionString = connectionString.SanitizeConnectionString();
      // LoadFromRow turns a null row into null. A team without a profile therefore returns null,
      // and no custom field query is made.
      var profile = LoadFromRow(ConfirmationDataAccess.GetConfirmationProfileForTeam(teamId, sanitizedConnectionString));
      if (profile != null) {
        // This call gets the sanitized connection string, like the profile lookup above.
        profile.CustomFieldList = ConfirmationDataAccess.GetCustomFieldIDListForProfile(profile.ProfileID, sanitizedConnectionString);
      }

      return profile;
    }

    public static List<ConfirmationProfile> GetAllConfirmationProfiles(string connectionString) {
      var sanitizedConnectionString = connectionString.SanitizeConnectionString();
      var confirmationList = new List<ConfirmationProfile>();
      var profiles = ConfirmationDataAccess.GetAllConfirmationProfiles(sanitizedConnectionString);
      // Each profile costs one extra query for its custom field IDs, so N profiles mean N+1
      // queries.
      foreach (var profileRow in profiles) {
        var profile = LoadFromRow(profileRow);
        // Rows that map to null are dropped, so the result can hold fewer items than the query
        // returned.
        if (profile == null) {
          continue;
        }

        profile.CustomFieldList = ConfirmationDataAccess.GetCustomFieldIDListForProfile(profile.ProfileID, sanitizedConnectionString);
        confirmationList.Add(profile);
      }

      return confirmationList;
    }

    private static ConfirmationProfile LoadFromRow(ConfirmationDataSet.ConfirmationProfilesRow row) {
      if (row == null) {
        return null;
      }

      // Null columns map to defaults: DateScheduledFieldID becomes -1, name and team become empty
      // strings, and a null IsActive counts as active. A row with only its ID set gives
      // {ProfileID=7, DateScheduledFieldID=-1, IsActive=true, ProfileName="", TeamID=""}.
      // CustomFieldList stays null until a caller fills it.
      var profile = new ConfirmationProfile {
        DateScheduledFieldID = row.IsDateScheduledFieldIDNull()
                                 ? -1
                                 : row.DateScheduledFieldID,
        IsActive = row.IsIsActiveNull() || row.IsActive,
        ProfileID = row.ConfirmationProfileID,
        ProfileName = row.IsConfirmationProfileNameNull()
                         ? string.Empty
                         : row.ConfirmationProfileName,
        TeamID = row.IsTeamIDNull()
                   ? string.Empty
                   : row.TeamID
      };

      return profile;
    }
  }
}
