/*
 * Licensed product codes, explicitly numbered 0 to 6.
 */
namespace Trace.Common.Users
{
    public enum TraceProductLicenses
    {
        Tracker = 0,
        TQA = 1,
        PixCert = 2,
        TVAR = 3,
        TVOD = 4,
        F2F = 5,
        ScreenRecording = 6
    }
}
