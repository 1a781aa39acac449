using System;
using Trace.Common.Users.Models;
using LandaRen.Core.Utilities;
using Trace.Common.Users.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Common.Users.Providers
{
  public class TraceAuthentication : IAuthenticationProvider
  {
    // Variables ================================================================================
    String serverConnectionString;

    // Methods ==================================================================================

    public void Init(String connectionString)
    {
      this.serverConnectionString = connectionString.SanitizeConnectionString();
    }

	  /// <summary>
	  /// A null email lookup falls back to the raw input, so either an email or an RHA is accepted.
	  /// Only a 7-character id can pass the credential check.
	  /// </summary>
	  public UserLoginResult SignIn(String userId, String password, System.Collections.Generic.List<String> domains)
    {
      // Convert to RHA in case incoming value is an email
      String traceUserId = UserIdFromEmail(userId) ?? userId;

      // .. step 1: if user's password is correct
      if (LoginCredentialsCorrect(traceUserId, password))
      {
        // .. step 2: if password is correct but user is inactive in trace, we will not login them but tell them they are inactive
        // .. (we don't do this any time earlier in the sequence of events because we can't give that info to a user without 
        // .. being able to validate they are who they say they are by verifying their passwword)
        if (UserNotActive(traceUserId))
        {
          return new UserLoginResult()
          {
            Success = false, // We don't log anyone into trace
            UserID = traceUserId,
            ErrorCode = UserLoginErrorCodes.UserMarkedInactiveInTrace
          };
        }

        // This is reached only when the credentials match and the user is active. Only then is the
        // password-change flag looked up.
        return new UserLoginResult()
        {
          Success = true,
          UserID = traceUserId,
          NeedsPasswordChange = NeedsPasswordReset(traceUserId),
          ErrorCode = UserLoginErrorCodes.NoError
        };
      }

      // did not match credentials
      return new UserLoginResult() 
      {
        Success = false, 
        UserID = null, 
        ErrorCode = UserLoginErrorCodes.InvalidCredentials
      };
    }

    /// <summary>
    /// This also returns true when the user does not exist at all.
    /// </summary>
    bool UserNotActive(String traceUserId)
    {
      UserDataAccess da = new UserDataAccess(serverConnectionString);
      return !(da.CheckUserExistsAndActive(traceUserId));
    }

    String UserIdFromEmail(String userId)
    {
      UserDataAccess db = new UserDataAccess(serverConnectionString);
      return db.GetUserRhaFromEmail(userId);
    }

    bool LoginCredentialsCorrect(String userId, String password)
    {
      // A null or empty id, or one that is not exactly 7 characters, fails without a database
      // call. For example, a 6-character id returns false.
      if (String.IsNullOrEmpty(userId) || userId.Length != 7)
        return false;
     
      UserDataAccess db = new UserDataAccess(serverConnectionString);
      return db.LoginCredentialsCorrect(userId, password);
    }

    bool NeedsPasswordReset(String userId)
    {
      UserDataAccess db = new UserDataAccess(new Server().WeldeRioDb);
      return db.UserNeedsPasswordChange(userId);
    }
  }
}
