/*
 * Lets a user into Trace without checking any password: SignIn maps the incoming email to a Trace
 * user id through the database, then requires that id to be active. The password and domains
 * arguments are ignored. Init must run first, since each lookup builds a new UserDataAccess from
 * the stored connection string.
 */
using System;
using System.Security;
using System.Collections.Generic;
using LandaRen.Core.Utilities;
using Trace.Common.Users.Models;
using Trace.Common.Users.DataAccess;

namespace Trace.Common.Users.Providers
{

  public class SamlAuthentication : IAuthenticationProvider
  {
    String serverConnectionString;

    public void Init(String connectionString)
    {
      this.serverConnectionString = connectionString.SanitizeConnectionString();
    }

    // userId is the user's email address.
    public UserLoginResult SignIn(string userId, string password, List<string> domains)
    {
      // The result starts as a success. A null or blank mapped id fails with TraceUserNotFound and
      // skips the active check. Otherwise an inactive id fails.
      var loginResult = new UserLoginResult()
      {
        Success = true,
        NeedsPasswordChange = false,
        ErrorCode = UserLoginErrorCodes.NoError,
        UserID = UserIdFromEmail(userId)
      };

      // Do not allow login if RHA doesn't exist in Trace
      if (string.IsNullOrWhiteSpace(loginResult.UserID))
      {
        loginResult.Success = false;
        loginResult.ErrorCode = UserLoginErrorCodes.TraceUserNotFound;
      }

      // Do not allow login if user is inactive in Trace
      else if (!IsActiveInTrace(loginResult.UserID))
      {
        loginResult.Success = false;
        loginResult.ErrorCode = UserLoginErrorCodes.UserMarkedInactiveInTrace;
      }

      return loginResult;
    }

    string UserIdFromEmail(String userId)
    {
      var db = new UserDataAccess(serverConnectionString);
      return db.GetUserRhaFromEmail(userId);
    }

    bool IsActiveInTrace(string userId)
    {
      var da = new UserDataAccess(serverConnectionString);
      return da.CheckUserExistsAndActive(userId);
    }

  }
}
