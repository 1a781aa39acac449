/*
 * Declares async mapping of a user identifier to a user id.
 */
using System.Threading.Tasks;

namespace Trace.Integration.Lib.Api.Users
{
    public interface IUserService
    {
        Task<string> LookupUserIdFromIdentifier(string userIdentifier);
    }
}
