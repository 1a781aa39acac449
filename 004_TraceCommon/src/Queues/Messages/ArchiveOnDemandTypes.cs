/*
 * Archive direction and attachment position enums, each starting at 0.
 */
namespace Trace.Common.Queues.Messages
{
    public enum ArchiveOnDemandTypes
    {
        Archive = 0,
        Unarchive = 1
    }
    
    public enum AttachmentPositions
    {
        Front = 0,
        End = 1
    }
}
