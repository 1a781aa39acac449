/*
 * Names the three alert kinds that ShowAlert passes through to the alert form.
 */
namespace LandaRen.Client.PixCert
{
    public enum AlertTypes
    {
        Standard = 0,
        Timed = 1,
        Forced = 2
    }
}
