/*
 * Lazily creates one AppSettings on first access and reuses it afterwards.
 */
namespace Trace.Clients.Events
{
    public static class GlobalVar
    {
        private static AppSettings appSettingsValue;
        public static AppSettings AppSettings => appSettingsValue ?? (appSettingsValue = new AppSettings());
    }
}
