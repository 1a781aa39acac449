/*
 * Media formats. Null is 0, so an unset field reads as Null.
 */
namespace Trace.Common.Media
{
    public enum MediaTypeEnum
    {
        Null = 0,
        Pdf = 1,
        Jpeg = 2,
        Tiff = 3,
        Text = 4,
        Wma = 5,
        Png = 6,
        Gif = 7,
        Mp3 = 8,
        Wav = 9,
        Json = 10
    }
}
