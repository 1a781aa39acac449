/*
 * Decides whether a login succeeds by combining a per-user authentication mode, directory sign-in,
 * the built-in Trace password check and product license validation. SignIn first asks
 * GetAuthenticationModes whether the user may use any method or only LDAP. It then tries the LDAPS
 * provider, falls back to plain LDAP, and, when the mode allows, falls back again to Trace
 * credentials. SamlSignIn uses the SAML provider alone. Any successful sign-in then goes through
 * TraceLicense.ValidateLicense, which can turn it into an UnlicensedUser failure and otherwise
 * fills EnabledLicenseses with the licenses that passed.
 */
using System;
using System.Configuration;
using System.Collections.Generic;

using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

using Trace.Common.Users.Models;
using Trace.Common.Users.DataAccess;
using Trace.Common.Users.Providers;

namespace Trace.Common.Users
{
    public static class Authentication
    {
        /// <summary>
        /// Performs a SAML SSO authentication against the specified user Id or email address header.
        /// 
        /// Expected parameters:
        /// - $emailAddress: an email address or TRACE user id.
        /// </summary>
        public static UserLoginResult SamlSignIn(string connectionString, string emailAddress, List<TraceProductLicenses> productLicenses)
        {
            var authProvider = new SamlAuthentication();
            authProvider.Init(connectionString.SanitizeConnectionString());

            // Password and domains are passed as null, so the SAML provider receives only the
            // identifier.
            var userLoginResult = authProvider.SignIn(emailAddress, null, null);
            if (userLoginResult.Success)
            {
                List<TraceProductLicenses> validatedLicenses;
                if (!TraceLicense.ValidateLicense(productLicenses, userLoginResult.UserID, out validatedLicenses))
                {
                    userLoginResult.Success = false;
                    userLoginResult.ErrorCode = UserLoginErrorCodes.UnlicensedUser;

                    return userLoginResult;
                }
                userLoginResult.EnabledLicenseses = validatedLicenses;
            }

            return userLoginResult;
        }

        public static UserLoginResult SignIn(string connectionString, string userId, string password,
            List<string> domains, List<TraceProductLicenses> productLicenses)
        {
            // Change.ToBool is given false as its fallback for both settings. With
            // BYPASS_LDAP_CHECK true, an Any user goes straight to Trace credentials. An LdapOnly
            // user skips every provider and ends at the generic InvalidCredentials result at the
            // bottom.
            bool bypassLdapCheck = Change.ToBool(ConfigurationManager.AppSettings["BYPASS_LDAP_CHECK"], false);
            bool enableLdapErrorLogging = Change.ToBool(ConfigurationManager.AppSettings["LDAP_ENABLE_ERROR_LOGGING"], false);

            var connString = connectionString.SanitizeConnectionString();

            var authModeForUser = GetAuthenticationModes(connString, userId);
            if ((authModeForUser == AuthenticationModesAllowed.Any || authModeForUser == AuthenticationModesAllowed.LdapOnly) && !bypassLdapCheck)
            {
                IAuthenticationProvider ldapProviderSKL = new LdapSslAuthentication(enableLdapErrorLogging);
                ldapProviderSKL.Init(connString);
                var ldapResultSKL = ldapProviderSKL.SignIn(userId, password, domains);
                
                // LDAPS is tried first. Any failure there, including a wrong password, triggers a
                // second attempt with the plain LDAP provider, and only that second result is
                // kept.
                if (!ldapResultSKL.Success)
                {
                    IAuthenticationProvider ldapProvider = new LdapAuthentication(enableLdapErrorLogging);
                    ldapProvider.Init(connString);
                    ldapResultSKL = ldapProvider.SignIn(userId, password, domains);
                }

                if (ldapResultSKL.Success)
                {
                    // License validation can still turn a successful LDAP sign-in into a failure.
                    // In that case the returned object keeps its UserID and the
                    // AuthenticatedViaLdap flag.
                    ldapResultSKL.AuthenticatedViaLdap = true;
                    {
                        List<TraceProductLicenses> validatedLicenses;
                        if (!TraceLicense.ValidateLicense(productLicenses, ldapResultSKL.UserID, out validatedLicenses))
                        {
                            ldapResultSKL.Success = false;
                            ldapResultSKL.ErrorCode = UserLoginErrorCodes.UnlicensedUser;

                            return ldapResultSKL;
                        }
                        ldapResultSKL.EnabledLicenseses = validatedLicenses;

                        return ldapResultSKL;
                    }
                }
                else if (authModeForUser == AuthenticationModesAllowed.LdapOnly)
                {
                    // If ldap is the only authentication mode allowed for this user, then we can't fall back to Trace auth.
                    // Return the LDAP auth result here immediately.

                    if (!ldapResultSKL.Success && userId.Contains("@"))  // the User ID appears to be an email address
                    {
                        ldapResultSKL.ErrorCode = UserLoginErrorCodes.TraceCredentialsNotAllowed;
                    }

                    return ldapResultSKL;
                }
            }

            // Reached by Any users whose LDAP attempts failed or were bypassed. A failed Trace
            // attempt is not returned itself; it is replaced by the generic InvalidCredentials
            // result below.
            if (authModeForUser == AuthenticationModesAllowed.Any)
            {
                IAuthenticationProvider traceProvider = new TraceAuthentication();
                traceProvider.Init(connString);
                var traceResult = traceProvider.SignIn(userId, password, null);

                if (traceResult.Success)
                {
                    traceResult.AuthenticatedViaLdap = false;

                    {
                        List<TraceProductLicenses> validatedLicenses;
                        if (!TraceLicense.ValidateLicense(productLicenses, traceResult.UserID, out validatedLicenses))
                        {
                            traceResult.Success = false;
                            traceResult.ErrorCode = UserLoginErrorCodes.UnlicensedUser;

                            return traceResult;
                        }
                        traceResult.EnabledLicenseses = validatedLicenses;

                        return traceResult;
                    }
                }
            }
            return new UserLoginResult() { Success = false, UserID = null, ErrorCode = UserLoginErrorCodes.InvalidCredentials };
        }


        /// <summary>
        /// Returns LdapOnly only when three things hold: the identifier resolves to a Trace user
        /// id, GetServerIdForUser finds a server, and the VCT-RequireLDAPAuthentication permission
        /// parses as true. Otherwise it returns Any. For example, a permission value of "True"
        /// gives LdapOnly, while "yes" or empty gives Any, and so does an unknown user.
        /// </summary>
        private static AuthenticationModesAllowed GetAuthenticationModes(string connectionString, string userInfo)
        {
            try
            {
                // The user-id lookup and permission reads use a new Server's AldavoDb. The
                // connectionString parameter is used only to find the user's servers.
                var server = new Server();

                string traceUserId = User.UserIdFromUserIdentifier(server.AldavoDb, userInfo);
                if (traceUserId == null)
                {
                    return AuthenticationModesAllowed.Any;
                }

                var serverId = GetServerIdForUser(connectionString, traceUserId);
                if (serverId != null)
                {
                    var userDataAccess = new UserDataAccess(server.AldavoDb);

                    string userName;
                    string userComment;
                    string userPermissionTag;

                    userDataAccess.GetUserBasicAccountInfo(traceUserId, out userName, out userComment, out userPermissionTag);

                    var permissionName = "VCT-RequireLDAPAuthentication";
                    string permissionValue = userDataAccess.GetUserPermission(permissionName, userName, userComment, userPermissionTag, traceUserId);

                    bool validBool;
                    bool threatAsTrue = (!string.IsNullOrEmpty(permissionValue) && bool.TryParse(permissionValue, out validBool)) && validBool;
                    if (threatAsTrue)
                    {
                        return AuthenticationModesAllowed.LdapOnly;
                    }
                }
            }
            catch (Exception x)
            {
                // Any failure while reading the preference is logged and resolves to the stricter
                // LdapOnly mode, so an error here never widens the allowed methods.
                Log.LogException(ApplicationEnum.WeldeRio, "Authentication.GetAuthenticationModes", "Note: Defaulting to LDAP-only authentication mode. Unable to retrieve user's LDAP authentication preference; " + userInfo, x, System.Diagnostics.TraceEventType.Error);

                return AuthenticationModesAllowed.LdapOnly;
            }

            return AuthenticationModesAllowed.Any;
        }

        /// <summary>
        /// Returns the ServerID of the first accessible server, in the order
        /// GetUserAccessibleServers returns them, whose ReleasePointVal is at least 8, or null when
        /// none qualifies. For example, values 7, 9, 10 yield the server with 9.
        /// </summary>
        private static int? GetServerIdForUser(string connectionString, string userId)
        {
            var rc = Server.GetUserAccessibleServers(userId, connectionString.SanitizeConnectionString());

            foreach (Server server in rc)
            {
                if (server.ReleasePointVal >= 8)
                {
                    return server.ServerID;
                }
            }

            return null;
        }
    }
}
