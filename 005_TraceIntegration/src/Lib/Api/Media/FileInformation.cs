/*
 * Holds a file's name, extension and raw bytes as plain settable properties.
 */
namespace Trace.Integration.Lib.Api.Media
{
    public class FileInformation
    {
        public string Extension { get; set; }
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
    }
}
