/*
 * Pen dash styles whose names and values 0 to 4 match the GDI PS_ constants.
 */
namespace LandaRen.Client.PixCert
{
    public enum PenStyles
    {
        PS_SOLID = 0, //-------
        PS_DASH = 1, //-------               -
        PS_DOT = 2, //.......               .
        PS_DASHDOT = 3, //_._._.
        PS_DASHDOTDOT = 4 //-..-..
    }
}
