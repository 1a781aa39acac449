namespace Trace.Common.Bases
{
    /// <summary>
    /// Who started an action; callers pass it on as its number.
    /// </summary>
    public enum Actor
    {
        Service = 0,
        User = 1
    }
}
