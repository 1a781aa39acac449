namespace Trace.Common.Auditing
{
    /// <summary>
    /// The kind of user an older-style Auditing_Insert row is written for; a FaxCert user carries
    /// the FaxCert application's number.
    /// </summary>
    public enum UserObjectType
    {
        FaxcertUser = (int)LandaRen.Core.ApplicationEnum.FaxCert
    }
}
