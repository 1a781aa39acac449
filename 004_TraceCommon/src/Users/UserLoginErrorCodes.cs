/*
 * Login error codes. Only NoError has an explicit number; the rest follow as 1 to 9, so inserting
 * a member shifts every later value.
 */
namespace Trace.Common.Users
{
    public enum UserLoginErrorCodes
    {
        NoError = 0,
        UnmappedDomainAccount,
        InvalidCredentials,
        TraceCredentialsNotAllowed,
        UnlicensedUser,
        NoValidDomainsSpecified,
        TraceUserNotFound,
        UnexpectedError,
        UserMarkedInactiveInTrace,
        AuthenticationServiceUnavailable
    }
}
