/*
 * Runs two lookups against the connection string sanitized at construction. The first checks a
 * domain through the FC_Blacklist_ItemExists procedure. The second lists the active users with an
 * email address who share a security group with a given user. Neither method catches exceptions,
 * so database errors reach the caller.
 */
using LandaRen.Core;
using LandaRen.Core.Utilities;

using Dapper;

using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Trace.Common.Email.DataAccess
{
    public class EmailDataAccess
    {

        public EmailDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        public bool IsInTrustedDomain(string domain)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Any() is true as soon as the procedure returns a row, whatever bool that row
                // holds; a single false row still yields true.
                return conn.Query<bool>("FC_Blacklist_ItemExists", new {email = domain, type=3 }, commandType: CommandType.StoredProcedure).Any();
            }
        }

        public DataTable GetRecipientListForUser(string userID)
        {
            // The self-join lists members of every group the user belongs to, which includes the
            // user. Name is built as "Last, First", and rows are sorted by last name, then first
            // name.
            string sql = @"
SELECT RHA_ID as UserID, LastName + ', ' + FirstName as Name, EmailAddr as EmailAddress
	FROM RHA 
	WHERE Active = 'Y' and (EmailAddr is not null and EmailAddr <> '')
	AND RHA_ID IN 
	(
		SELECT DISTINCT a.RHA_ID FROM SecGroupMembers AS a
		JOIN SecGroupMembers AS b
		ON a.SecGroupID = b.SecGroupID AND b.RHA_ID = @RHA_ID
	)
	ORDER BY LastName, FirstName";

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                using (var dr = conn.ExecuteReader(sql, new { RHA_ID = userID}, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    // Load reads every row into the table before the reader and connection are
                    // disposed.
                    dt.Load(dr);
                    return dt;
                }
            }


        }
    }
}
