/*
 * Numbers the eight common UI buttons, from Save at 0 to Clear at 7.
 */
namespace LandaRen.Client.PixCert 
{
    enum UIButtons
    {
        Save = 0,
        Cancel = 1,
        Find = 2,
        Add = 3,
        Remove = 4,
        Login = 5,
        Help = 6,
        Clear = 7
    }
}
