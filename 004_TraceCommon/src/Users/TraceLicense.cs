/*
 * Checks which of the requested product licenses a Trace user holds, and records the use of each
 * one that passes.
 */
using System.Collections.Generic;
using LandaRen.Core;
using LandaRen.Core.Servers;
using Trace.Common.Users.DataAccess;

namespace Trace.Common.Users
{
    public static class TraceLicense
    {
        /// <summary>
        /// Returns true when at least one license passes. validatedLicenses is always a new list,
        /// and it stays empty for a blank user id. Example: requesting [A, B] where only B passes
        /// gives true and [B]; an empty request gives false.
        /// </summary>
        public static bool ValidateLicense(List<TraceProductLicenses> productLicenseType, string traceInternalUserId,
            out List<TraceProductLicenses> validatedLicenses)
        {
            validatedLicenses = new List<TraceProductLicenses>();

            if (string.IsNullOrWhiteSpace(traceInternalUserId)) return false;

            foreach (var productLicense in productLicenseType)
            {
                if (ValidateLicenseForProduct(productLicense, traceInternalUserId))
                {
                    validatedLicenses.Add(productLicense);
                }
            }

            return validatedLicenses.Count > 0;
        }

        private static bool ValidateLicenseForProduct(TraceProductLicenses productLicenseType, string traceInternalUserId)
        {
            // Each check opens its own Server and uses its WeldeRioDb. The last-used update runs
            // only after a successful validation.
            var server = new Server();
            var userDataAccess = new UserDataAccess(server.WeldeRioDb);
            bool validated = userDataAccess.ValidateLicenseForProduct(productLicenseType, traceInternalUserId);
            if (validated)
            {
                userDataAccess.UpdateLicenseLastUsedForProduct(productLicenseType, traceInternalUserId);
            }
            return validated;
        }
    }
}
