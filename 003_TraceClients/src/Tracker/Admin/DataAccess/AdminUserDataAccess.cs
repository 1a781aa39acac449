/*
 * Reads and writes one user's administration data with Dapper: notification preferences in the
 * aldavo EventActions table, and name, active flag, password, home team and Windows logon on RHA
 * rows. Some queries name the WeldeRio or Aldavo database and others use the connection's default
 * one. Every method opens its own SqlConnection from the stored string and disposes it before
 * returning, so calls share no connection or transaction. A home team change takes two calls,
 * SetAldavoHomeTeam and SetVctHomeTeam, one for each database copy of the user.
 */
namespace Trace.Clients.Tracker.Admin.DataAccess
{

    using global::Dapper;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Trace.Clients.Tracker.Admin.Models;
    using LandaRen.Core.Utilities;

    /// <summary>
    /// Holds no state beyond the connection string, so calls on one instance are independent of
    /// each other and of their order.
    /// </summary>
    public class AdminUserDataAccess
    {
        /// <summary>
        /// The raw string is passed through SanitizeConnectionString once here, and every method
        /// then reuses the stored result.
        /// </summary>
        public AdminUserDataAccess(string connection)
        {
            ConnectionString = connection.SanitizeConnectionString();
        }

        private string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Removes only the row matching all three of user, event type and action; if none matches,
        /// nothing changes and no error is raised.
        /// </summary>
        public void DeleteUserNotificationPreference(string userId, string eventType, string action)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"DELETE FROM aldavo.dbo.EventActions WHERE UserID = @UserID and EventType=@EventType and [Action]=@Action",
                    new { UserID = userId, EventType = eventType, Action = action });
            }
        }

        /// <summary>
        /// The IF NOT EXISTS guard makes adding an existing preference a no-op, so calling this
        /// twice with the same values still leaves one row.
        /// </summary>
        public void AddUserNotificationPreference(string userId, string eventType, string action)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"IF NOT EXISTS (SELECT 1 FROM aldavo.dbo.EventActions WHERE UserID = @UserID and EventType=@EventType and [Action]=@Action)
BEGIN
	INSERT INTO [dbo].[EventActions]
				([UserID]
				,[EventType]
				,[Action])
			VALUES
				(@UserID
				,@EventType
				,@Action)
END",
                    new { UserID = userId, EventType = eventType, Action = action });
            }
        }

        /// <summary>
        /// Returns the user's rows ordered by event type, then action, with display labels computed
        /// in SQL; a code that a CASE does not name gets a null label. For example, EventType
        /// 'Generic' with Action 'screen' comes back as DisplayType 'Tracker' and DisplayAction
        /// 'Tracker'. An unknown user gives an empty list.
        /// </summary>
        public List<UserNotificationItem> GetUserNotificationPreferences(string userId)
        {
            const string Sql = @"SELECT EventType
	,[Action]
	,CASE EventType
		WHEN 'FCI'
			THEN 'FCI'
		WHEN 'Generic'
			THEN 'Tracker'
		WHEN 'InFaxSuccess'
			THEN 'Fax received'
		WHEN 'InFaxSuccessAttachment'
			THEN 'Fax received w/email copy'
		WHEN 'OutFaxFail'
			THEN 'Fax send failure'
		WHEN 'OutFaxSuccess'
			THEN 'Fax send successful'
		WHEN 'ParseFaxFail'
			THEN 'Fax Corrupt or Invalid'
		WHEN 'Urgent'
			THEN 'Urgent rule triggered'
        WHEN 'IndividualAssignment'
			THEN 'TN assigned to individual'
		END AS DisplayType
	,CASE [Action]
		WHEN 'assign'
			THEN 'Assign'
		WHEN 'screen'
			THEN 'Tracker'
		WHEN 'email'
			THEN 'Email'
		WHEN 'textmsg'
			THEN 'Email w/alternate'
		WHEN 'alphapage'
			THEN 'Email w/alternate 2'
		END AS DisplayAction
FROM aldavo.dbo.EventActions
WHERE UserID = @UserID
ORDER BY EventType, [Action]";
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<UserNotificationItem>(Sql, new { UserID = userId }).ToList();
            }
        }

        /// <summary>
        /// Only the flag "Y" also stamps LastUsedDate, as today's date in an eight-digit yyyyMMdd
        /// string; any other flag, null included, goes to SetTrackerStatus, which changes Active
        /// alone.
        /// </summary>
        public void SetTraceStatus(string userId, string statusFlag)
        {
            if (statusFlag == "Y")
            {
                using (var conn = new SqlConnection(ConnectionString))
                {
                    conn.Execute(@"UPDATE [RHA]
                       SET [Active] = @Flag,
                           [LastUsedDate] = @LastUsedDate
                     WHERE [RHA_ID] = @UserID",
                        new { UserID = userId, Flag = statusFlag, LastUsedDate = DateTime.Today.ToString("yyyyMMdd") });
                }
            }
            else
            {
                this.SetTrackerStatus(userId, statusFlag);
            }
        }

        public void SetTrackerStatus(string userId, string statusFlag)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"UPDATE [RHA]
                       SET [Active] = @Flag
                     WHERE [RHA_ID] = @UserID",
                    new { UserID = userId, Flag = statusFlag });
            }
        }

        /// <summary>
        /// Returns false without writing when any RHA row already holds the requested logon, which
        /// keeps logons unique across rows, and true after updating. A null or empty account skips
        /// that check and is written straight to the user's row, clearing it. Every branch of the
        /// batch selects one value, which Single reads as the bool result.
        /// </summary>
        public bool SetWindowsLoginAccount(string userId, string windowsAccount)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<bool>(@"IF @DomainLogon IS NULL or @DomainLogon = ''
BEGIN
    UPDATE WeldeRio.dbo.[RHA] SET [DomainLogon] = @DomainLogon WHERE [RHA_ID] = @UserID;
    SELECT 1;
    RETURN;
END

DECLARE @MatchCount int;
SET @MatchCount = (SELECT COUNT(1) FROM WeldeRio.dbo.[RHA] WHERE DomainLogon = @DomainLogon)
IF (@MatchCount > 0)
BEGIN
    SELECT 0
END
ELSE
BEGIN
    UPDATE WeldeRio.dbo.[RHA] SET [DomainLogon] = @DomainLogon WHERE [RHA_ID] = @UserID
    SELECT 1
END",
                       new { UserID = userId, DomainLogon = windowsAccount }).Single();
            }
        }

        /// <summary>
        /// The password goes to the ResetUserPassword stored procedure exactly as given; whatever
        /// is done with it happens inside that procedure.
        /// </summary>
        public void SetPassword(string userId, string password)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("ResetUserPassword",
                    new { UserID = userId, Password = password },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Null when no RHA row has this ID; SingleOrDefault throws if more than one row does.
        /// </summary>
        public AdminUserDataInfo GetBaseUserInformation(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<AdminUserDataInfo>(@"SELECT RHA_ID AS UserID, FirstName, LastName, HomeTeam, Active FROM RHA WHERE RHA_ID = @UserID",
                    new { UserID = userId }).SingleOrDefault();
            }
        }

        /// <summary>
        /// IsNull turns a null logon into an empty string, so a null return here only means that no
        /// row has this user ID.
        /// </summary>
        public string GetTrackerDomainLogin(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<string>(@"SELECT IsNull([DomainLogon], '') FROM [WeldeRio].[dbo].[RHA] WHERE RHA_ID=@UserID",
                    new { UserID = userId }).SingleOrDefault();
            }
        }

        /// <summary>
        /// Only ever sets ChangePassword to 'Y'; nothing in this class sets it back.
        /// </summary>
        public void SetPasswordChangeFlag(string userId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"UPDATE [RHA]
                                   SET [ChangePassword] = 'Y'
                                 WHERE RHA_ID = @UserID",
                                 new { UserID = userId });
            }
        }

        public void SetTrackerUserName(string userId, string firstName, string lastName)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"UPDATE [RHA]
                                SET
	                            FirstName = @FirstName,
	                            LastName = @LastName
                                WHERE [RHA_ID] = @UserID",
                                 new { UserID = userId, FirstName = firstName, LastName = lastName });
            }
        }

        /// <summary>
        /// Runs two updates in one batch. The RHA row gets the team and a TeamMasterId looked up in
        /// TeamMaster, where TOP 1 picks a single row if a team name repeats and no match gives
        /// NULL. The user's RHATeam rows get the same team.
        /// </summary>
        internal void SetAldavoHomeTeam(string userId, string homeTeam)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"UPDATE [Aldavo].[dbo].[RHA]
                               SET  [HomeTeam] = @HomeTeam, [TeamMasterId] = (SELECT TOP 1 TeamMasterId FROM TeamMaster WHERE Team = @HomeTeam)
                             WHERE [RHA_ID] = @UserID;

                            UPDATE [Aldavo].[dbo].[RHATeam]
                               SET  [Team] = @HomeTeam
                             WHERE [RHA_ID] = @UserID;",
                                 new
                                 { UserID = userId, HomeTeam = homeTeam });
            }
        }

        /// <summary>
        /// This updates the WeldeRio copy of the user only; the Aldavo copy is set separately by
        /// SetAldavoHomeTeam.
        /// </summary>
        internal void SetVctHomeTeam(string userId, string homeTeam)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"UPDATE [WeldeRio].[dbo].[RHA]
                               SET  [HomeTeam] = @HomeTeam
                             WHERE [RHA_ID] = @UserID",
                                 new
                                 { UserID = userId, HomeTeam = homeTeam });
            }
        }
    }
}
