/*
 * A plain name and description pair with no logic.
 */
namespace Trace.Common.EventActions
{
    public class EventActionOutput
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
