/*
 * Maps an audio interface type to its manager. Only EngageIP produces an
 * AudioInterfaceManager_Engage, and every other value returns null, so callers must check the
 * result.
 */
using Trace.Integration.Audio.Base;
using Trace.Integration.Audio.Interfaces.Engage;
using LandaRen.Core.Audio;

namespace Trace.Integration.Audio
{
  public static class AudioFactory
  {
    #region Public Interface


    public static AudioInterfaceManagerBase GetAudioInterfaceManager(AudioInterfaceTypes interfaceType)
    {
      if( interfaceType == AudioInterfaceTypes.EngageIP )
      {
        return new AudioInterfaceManager_Engage();
      }

      return null;
    }

    #endregion Public Interface

  }
}
