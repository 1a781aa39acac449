using Dapper;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Trace.Integration.Lib.Api.Configuration;

namespace Trace.Integration.Lib.Api.Users.Data
{
    public class UserRepository : IUserRepository
    {
        IConfigurationProvider Configuration { get; set; }

        public UserRepository(IConfigurationProvider configurationProvider)
        {
            Configuration = configurationProvider;
        }

        /// <summary>
        /// Leverages the Trace DB pattern to search for a user id based on 
        /// RHAID, Domain Logon, and Email
        /// </summary>
        /// <param name="userIdentifier"></param>
        /// <returns></returns>
        public async Task<string> LookupUserIdFromIdentifier(string userIdentifier)
        {
            // Each call opens its own connection, and the using block closes it even when the
            // query throws.
            using (SqlConnection conn = new SqlConnection(Configuration.Server.AldavoDb))
            {
                // Lookups run in a fixed order and the first hit wins: exact RHA_ID, then the
                // user name part of a DomainLogon (after the backslash), then an exact DomainLogon, then EmailAddr. A
                // value that matches none of them yields a single NULL row.
                string sql = @"
                DECLARE @FoundUserID VARCHAR(7) = NULL;

                SET @FoundUserID = (SELECT r.RHA_ID FROM welderio.dbo.RHA r WHERE r.RHA_ID = @UserId)

                IF @FoundUserID IS NOT NULL BEGIN  
                    SELECT @FoundUserID;
                    RETURN;
                END

                SET @FoundUserID = (SELECT r.RHA_ID FROM welderio.dbo.RHA r WHERE SUBSTRING(r.DomainLogon, CHARINDEX('\', r.DomainLogon) + 1, LEN(r.DomainLogon)) = @UserId)

                IF @FoundUserID IS NOT NULL BEGIN  
                    SELECT @FoundUserID;
                    RETURN;
                END

                SET @FoundUserID = (SELECT r.RHA_ID FROM welderio.dbo.RHA r WHERE r.DomainLogon = @UserId)

                IF @FoundUserID IS NOT NULL BEGIN  
                    SELECT @FoundUserID;
                    RETURN;
                END

                SET @FoundUserID = (SELECT r.RHA_ID FROM aldavo.dbo.RHA r WHERE r.EmailAddr = @UserId)

                IF @FoundUserID IS NOT NULL BEGIN  
                    SELECT @FoundUserID;
                    RETURN;
                END

                SELECT @FoundUserID;
                ";


                var users = await conn.QueryAsync<string>(
                    sql: sql,
                    commandType: CommandType.Text,
                    param: new { UserId = userIdentifier }
                );

                // A NULL row comes back as null, so the caller gets null when nothing matched. If
                // a lookup query matches more than one row, SQL Server raises an error rather than
                // returning a value.
                return users.FirstOrDefault();
            }
        }
    }
}
