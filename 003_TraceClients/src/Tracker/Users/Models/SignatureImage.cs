/*
 * Holds an image's raw bytes with their MIME type and an active flag.
 */
namespace Trace.Clients.Tracker.Users.Models
{
    public class SignatureImage
    {
        public byte[] SigImage { get; set; }
        public string MimeType { get; set; }
        public bool Active { get; set; }
    }
}
