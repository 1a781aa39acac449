using System;

namespace Trace.Common.Clients
{
    /// <summary>
    /// What ApiBridge.ActivateUser hands back: the signed-in user, or the exception that stopped
    /// the sign-in. Both are null when the server answered without a user.
    /// </summary>
    public class ActivationResult
    {
        public User UserData { get; set; }
        public Exception ActivationException { get; set; }
    }
}
