/*
 * Wraps TeamDataAccess for callers, creating a new data-access object on each call and mostly
 * passing results straight through. It can be built from a raw connection string, which is
 * sanitized, or from a Server, whose AldavoDb string is used as given. Members that read
 * ConnectionString work with either constructor. Members that read CurrentServer.AldavoDb need the
 * Server constructor, because the string constructor leaves CurrentServer null and they throw.
 * Static overloads take and sanitize their own connection string and need no instance.
 */
using SQL = System.Data.SqlClient;
using static LandaRen.Core.Utilities.StringExtensions;
using Trace.Common.Setup.DataAccess;
using LandaRen.Core.Servers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace Trace.Common.Setup
{
	public class Team
	{
		public Team(string connectionString)
		{
			ConnectionString = connectionString.SanitizeConnectionString();
		}

		public Team(Server curServer)
		{
			CurrentServer = curServer;
			ConnectionString = CurrentServer.AldavoDb;
		}

		private string ConnectionString { get; set; }
		protected Server CurrentServer { get; set; }

		/// <summary>
		/// Both lists go to the data layer unchanged, and the result comes back in a new DataSet
		/// filled by reference.
		/// </summary>
		public DataSet GetTeamList(List<string> hospitalList, List<string> departmentList)
		{
			var ds = new DataSet();
			var teamList = new TeamDataAccess(ConnectionString);
			teamList.GetTeamList(hospitalList, departmentList, ref ds);
			return ds;
		}

		public TeamsDataSet.TeamsDataTable GetTeamsBySecurityGroups(string userID)
		{
			var teamList = new TeamDataAccess(ConnectionString);
			return teamList.GetTeamsBySecurityGroups(userID);
		}

		public TeamsDataSet.TeamsDataTable GetTeamsBySecurityGroupsForQuality(string userID)
		{
			var teamList = new TeamDataAccess(ConnectionString);
			return teamList.GetTeamsBySecurityGroupsForQuality(userID);
		}

		public string GetTeamDescription(string team)
		{
			// A null or empty ID returns an empty string without querying the database.
			if (string.IsNullOrEmpty(team))
			{
				return string.Empty;
			}

			var ta = new TeamDataAccess(ConnectionString);
			return ta.GetTeamDescription(team);
		}

		public TeamsDataSet.TeamsDataTable GetAllTeams()
		{
			var teamList = new TeamDataAccess(ConnectionString);
			return teamList.GetAllTeams();
		}

		/// <summary>
		/// Collects the Team column of each row from GetAllTeams, in the order the data layer
		/// returns them.
		/// </summary>
		public static List<string> GetAllTeamIDs(string connectionString)
		{
			var results = new List<string>();
			var teamList = new TeamDataAccess(connectionString.SanitizeConnectionString());
			foreach (TeamsDataSet.TeamsRow row in teamList.GetAllTeams())
			{
				results.Add(row.Team);
			}
			return results;
		}

		public TeamsDataSet.TeamDetailsDataTable GetTeams()
		{
			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.GetTeams();
		}

		public TeamsDataSet.TeamDetailsDataTable GetTeams(string hospitalID)
		{
			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.GetTeams(hospitalID);
		}

		public TeamsDataSet.TeamsDataTable GetTeamsWithTeamIDLike(string id)
		{
			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.GetTeamsWithTeamIDLike(id);
		}

		public string GetSiteIdForTeam(string id)
		{
			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.GetSiteIdForTeam(id);
		}

		/// <summary>
		/// Keeps only the first column of each returned row, converted with ToString. The list is
		/// presized to the row count and wrapped in a Collection.
		/// </summary>
		public Collection<string> GetUsersForTeam(string teamID)
		{
			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			DataTable results = teamList.GetUsersForTeam(teamID);

			var users = new List<string>(results.Rows.Count);
			foreach (DataRow row in results.Rows)
			{
				users.Add(row[0].ToString());
			}
			return new Collection<string>(users);
		}

		public string GetHomeTeamDescriptionForUser(string userId)
		{
			var ta = new TeamDataAccess(CurrentServer.AldavoDb);
			return ta.GetHomeTeamDescriptionForUser(userId);
		}

		public string GetHomeTeamIDForUser(string userId)
		{
			var ta = new TeamDataAccess(CurrentServer.AldavoDb);
			return ta.GetHomeTeamIDForUser(userId);
		}

		public static string GetHomeTeamIDForUser(string userId, string connectionString)
		{
			var ta = new TeamDataAccess(connectionString.SanitizeConnectionString());
			return ta.GetHomeTeamIDForUser(userId);
		}

		public bool AddTeam(string teamId, string teamDescription, string teamActive, string teamDemClnFlag, string deptId, string hospId)
		{
			// The literal "!NONE!" means no department or hospital and becomes null before it
			// reaches the data layer. Any other value, including an empty string, passes through
			// unchanged.
			if (deptId ==  "!NONE!") { deptId = null; }
			if (hospId == "!NONE!") { hospId = null; }
			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.AddTeam(teamId, teamDescription, teamActive, teamDemClnFlag, deptId, hospId);
		}

		public void Delete(string teamId)
		{
			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			teamList.Delete(teamId);
		}

		/// <summary>
		/// addedTeam is passed to the data layer alongside teamId, and "!NONE!" maps to null here
		/// just as it does in AddTeam.
		/// </summary>
		public bool Update(string teamId, string addedTeam, string teamDescription, string teamActive, string teamDemClnFlag, string deptId, string hospId)
		{
			if (deptId == "!NONE!") { deptId = null; }
			if (hospId == "!NONE!") { hospId = null; }

			var teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.Update(teamId, addedTeam, teamDescription, teamActive, teamDemClnFlag, deptId, hospId);
		}

		/// <summary>
		/// Accepts the officially supported connection string for Aldavo database connections and returns a string description for a team
		/// </summary>
		/// <param name="teamId"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		public static string GetTeamDescription(string teamId, string connectionString)
		{
			// Applies the same empty guard as the instance overload, but sanitizes the given
			// connection string instead of using the instance's.
			if (string.IsNullOrEmpty(teamId))
			{
				return string.Empty;
			}

			var ta = new TeamDataAccess(connectionString.SanitizeConnectionString());
			return ta.GetTeamDescription(teamId);
		}

		/// <summary>
		/// Return users associated with a hospital
		/// </summary>
		/// <param name="hospitalId"></param>
		/// <returns></returns>
		public DataTable GetUsersMatchingHospital(string hospitalId)
		{
			TeamDataAccess teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.GetUsersMatchingHospital(hospitalId);
		}

		/// <summary>
		/// Return team ids associated with a hospital
		/// </summary>
		/// <param name="hospitalId"></param>
		/// <returns></returns>
		public DataTable GetTeamsMatchingHospital(string hospitalId)
		{
			TeamDataAccess teamList = new TeamDataAccess(CurrentServer.AldavoDb);
			return teamList.GetTeamsMatchingHospital(hospitalId);
		}
	}
}
