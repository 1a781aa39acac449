/*
 * Checks a user's password against Active Directory domains by binding over plain LDAP. It then
 * maps the directory account to a Trace user id and confirms that user is active in the Trace
 * database. Init must be called first, or SignIn throws. SignIn walks the domains in order:
 * IsValidActiveDirectoryLogin performs the bind for each, UserIdFromAdLogin finds the matching
 * Trace user, and UserNotActive checks its status.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using LandaRen.Core;
using LandaRen.Core.Utilities;

using Trace.Common.Users.Models;
using Trace.Common.Users.DataAccess;

namespace Trace.Common.Users.Providers
{
    public class LdapAuthentication : IAuthenticationProvider
    {
        private string serverConnectionString;
        /// <summary>
        /// When true, bind failures other than a wrong password are logged with the user id and
        /// domain.
        /// </summary>
        private bool isErrorLoggingEnabled;

        public LdapAuthentication(bool enableErrorLogging = false)
        {
            isErrorLoggingEnabled = enableErrorLogging;
        }

        public void Init(string connectionString)
        {
            serverConnectionString = connectionString.SanitizeConnectionString();
        }

        public UserLoginResult SignIn(string userId, string password, List<string> domains)
        {
            if (string.IsNullOrWhiteSpace(serverConnectionString))
            {
                throw new InvalidOperationException("No connection string passed into authentication provider");
            }

            // Set only when some domain accepted the bind, and it decides between
            // InvalidCredentials and AuthenticationServiceUnavailable in the final result. Null or
            // empty domains therefore give AuthenticationServiceUnavailable.
            bool atLeastOneDomainFoundUser = false;
            if (domains != null && domains.Count > 0)
            {
                foreach (string domain in domains)
                {
                    var isValid = IsValidActiveDirectoryLogin(userId, password, domain);

                    if (isValid == LdapAuthenticationResult.Authenticated)
                    {
                        atLeastOneDomainFoundUser = true;
                        // A successful bind with no mapped Trace user does not end the loop; the
                        // next domain is tried.
                        var validAdUserLoginUserId = UserIdFromAdLogin(serverConnectionString, userId);
                        if (!string.IsNullOrEmpty(validAdUserLoginUserId))
                        {
                            if (UserNotActive(serverConnectionString, validAdUserLoginUserId))
                            {
                                return new UserLoginResult() { Success = false, UserID = validAdUserLoginUserId, ErrorCode = UserLoginErrorCodes.UserMarkedInactiveInTrace };
                            }
                            return new UserLoginResult() { Success = true, UserID = validAdUserLoginUserId, ErrorCode = UserLoginErrorCodes.NoError };
                        }
                    }

                    // A wrong password in one domain ends the search at once, so later domains in
                    // the list are never tried and the order of the list matters.
                    if (isValid == LdapAuthenticationResult.UserOrPasswordInvalid)
                    {
                        // The AD server was found, and the user identity is valid, but the password doesn't match. Therefore, 
                        // it appears the user was found in TRACE, but the password doesn't match.

                        return new UserLoginResult() { Success = false, UserID = null, ErrorCode = UserLoginErrorCodes.InvalidCredentials };
                    }
                }
            }

            // Note: We don't know if the credentials were actually invalid or if the user doesn't exist for a
            // particular ad provider. If a domain server was found, but the username/password combination wasn't
            // found in the particular domain, then return the invalid credentials error code (even though the actual
            // error is that the ad identity was not found). This helps prevent brute force AD username/pw guessing.

            return new UserLoginResult() { Success = false, UserID = null, ErrorCode = atLeastOneDomainFoundUser ? UserLoginErrorCodes.InvalidCredentials : UserLoginErrorCodes.AuthenticationServiceUnavailable };
        }

        /// <summary>
        /// True when CheckUserExistsAndActive is false, so a missing user yields
        /// UserMarkedInactiveInTrace just like an inactive one.
        /// </summary>
        private bool UserNotActive(string serverConnectionString, string traceUserId)
        {
            var dataAccess = new UserDataAccess(serverConnectionString);

            return !dataAccess.CheckUserExistsAndActive(traceUserId);
        }


        private LdapAuthenticationResult IsValidActiveDirectoryLogin(string userId, string password, string domainName)
        {
            // A null or empty password is rejected before any directory call is made.
            if (string.IsNullOrEmpty(password))
            {
                return LdapAuthenticationResult.UserOrPasswordInvalid;
            }
            // DirectoryEntry binds lazily. Reading NativeObject forces the ServerBind with these
            // credentials, so credential errors surface as exceptions there.
            using (var de = new DirectoryEntry("LDAP://" + domainName, userId, password, AuthenticationTypes.ServerBind))
            {
                try
                {
                    var searcher = de.NativeObject;
                    return LdapAuthenticationResult.Authenticated;
                }
                catch (DirectoryServicesCOMException x)
                {
                    // Wrong credentials are recognised only by this text in the exception message.
                    // Every other directory error becomes NotAuthenticated, which lets SignIn move
                    // on to the next domain.
                    if (x.Message.Contains("The user name or password is incorrect"))
                    {
                        return LdapAuthenticationResult.UserOrPasswordInvalid;
                    }
                    if (isErrorLoggingEnabled)
                    {
                        Log.LogException(ApplicationEnum.TraceLibrary, "LdapAuthentication.IsValidActiveDirectoryLogin", "LDAP Failure (DirectoryServicesCOMException) for user " + userId + " at domain " + domainName, x, System.Diagnostics.TraceEventType.Error);    
                    }

                    return LdapAuthenticationResult.NotAuthenticated;

                }
                catch (Exception x)
                {
                    // Non-COM errors get the same message check but are logged under a different
                    // application value.
                    if (x.Message.Contains("The user name or password is incorrect"))
                    {
                        return LdapAuthenticationResult.UserOrPasswordInvalid;
                    }
                    if (isErrorLoggingEnabled)
                    {
                        Log.LogException(ApplicationEnum.Aldavo, "LdapAuthentication.IsValidActiveDirectoryLogin", "LDAP Failure (Exception) for user " + userId + " at domain " + domainName, x, System.Diagnostics.TraceEventType.Error);
                    }
                    
                    return LdapAuthenticationResult.NotAuthenticated;
                }
            }
        }

        /// <summary>
        /// Looks up the typed login through GetUserFromDomain. An empty result means no Trace user
        /// is mapped to it.
        /// </summary>
        private string UserIdFromAdLogin(string connectionString, string userId)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            return db.GetUserFromDomain(userId);
        }

    }
}
