namespace Trace.Integration.EngageDownloadService
{
}
