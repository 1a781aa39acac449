/*
 * User states, numbered 0 to 4 in declaration order.
 */
namespace Trace.Common.Users.DataAccess
{
    public enum UserStatus { Active, Inactive, Disabled, Terminated, Obscured }
}
