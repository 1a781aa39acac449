/*
 * Process-wide static holders for the loaded settings and the heartbeat monitor, both null until
 * some caller assigns them.
 */
using LandaRen.Core.Services;

namespace Trace.Integration.Audio
{
  public static class GlobalVar
  {
    #region Properties

    public static AppSettings Settings { get; set; }

    public static ServiceMonitor ServiceHeartbeat { get; set; }

    #endregion Properties
  }
}
