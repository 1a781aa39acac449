/*
 * Answers IUserService lookups by passing the identifier straight to the injected IUserRepository
 * and returning its user id unchanged, with no validation or logging here.
 */
using System;
using System.Threading.Tasks;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.Setup;
using Trace.Common.Users;
using Trace.Integration.Lib.Api.Users.Data;

namespace Trace.Integration.Lib.Api.Users
{
    public class UserService : IUserService
    {
        private IUserRepository Repository {get;set; }
        public UserService(IUserRepository userRepository)
        {
            Repository = userRepository;
        }

        public async Task<string> LookupUserIdFromIdentifier(string userIdentifier)
        {
            return await Repository.LookupUserIdFromIdentifier(userIdentifier);
        }
    }
}
