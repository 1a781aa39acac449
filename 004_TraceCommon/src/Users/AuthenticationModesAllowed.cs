/*
 * Allowed sign-in modes. LdapOnly is 0, the default.
 */
namespace Trace.Common.Users
{
    public enum AuthenticationModesAllowed
    {
        LdapOnly,
        Any
    }
}
