/*
 * Plain property bag recording one login attempt: source application and address, user, event
 * source, outcome and logged time.
 */
using System;

namespace Trace.Common.Users.Models
{
  public class LoginAuditAttempt
  {
    public String TraceApplication { get; set; }
    public String IpAddress { get; set; }
    public String Keywords { get; set; }
    public String LoginUser { get; set; }
    public String EventSource { get; set; }
    public bool IsSuccessful { get; set; }
    public DateTime DateLogged { get; set; } 
    public String OldTraceUserId { get; set; }
   }
}
