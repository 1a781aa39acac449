/*
 * LDAP sign-in outcomes. Authenticated is 0, the default value.
 */
namespace Trace.Common.Users.Models
{
    public enum LdapAuthenticationResult
    {
        Authenticated = 0,
        UserOrPasswordInvalid = 1,
        NotAuthenticated = 2
    }
}
