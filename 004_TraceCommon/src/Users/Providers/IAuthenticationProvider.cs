/*
 * Sign-in provider contract. Init receives a connection string, and SignIn returns a
 * UserLoginResult for a user, password and domain list.
 */
using System.Collections.Generic;
using Trace.Common.Users.Models;

namespace Trace.Common.Users.Providers
{
    public interface IAuthenticationProvider  
    {
        void Init(string connectionString);
        UserLoginResult SignIn(string userId, string password, List<string> domains);
    }
}
