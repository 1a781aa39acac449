/*
 * Carries file bytes and name; MediaService sets IsError when no media item was found.
 */
namespace Trace.Integration.Lib.Api.Media
{
    public class Item
    {
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        public bool IsError { get; set; }
    }
}
