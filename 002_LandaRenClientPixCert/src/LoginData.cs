/*
 * Carries a user ID and password from a login prompt; Cancelled marks a dismissed prompt.
 */
namespace LandaRen.Client.PixCert
{
    public class LoginData
    {
        public LoginData()
        {
            Cancelled = false;
        }

        public string UserID { get; set; }
        public string Password { get; set; }
        public bool Cancelled { get; set; }
    }
}
