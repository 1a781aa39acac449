/*
 * Read-only settings: the current server, a decryption key and a timestamp time-zone switch.
 */
using LandaRen.Core.Servers;

namespace Trace.Integration.Lib.Api.Configuration
{
    public interface IConfigurationProvider
    {
        Server Server { get; }
        string EpicDecryptionKey { get; }
        bool ConvertAutoIndexTimestampToServerTimezone { get; }
    }
}
