/*
 * Sign-in outcome built by the authentication providers, holding the success flag, resolved user
 * id, error code and password-change flag.
 */
using System;
using System.Collections.Generic;

namespace Trace.Common.Users.Models
{
  public class UserLoginResult
  {
    public bool Success { get; set; }
    public String UserID { get; set; }
    public bool NeedsPasswordChange { get; set; }
    public UserLoginErrorCodes ErrorCode { get; set; }
    /// <summary>
    /// Neither provider shown sets this list, so it is null on their results.
    /// </summary>
    public List<TraceProductLicenses> EnabledLicenseses { get; set; }

    public Boolean AuthenticatedViaLdap { get; set; }
  }
}
