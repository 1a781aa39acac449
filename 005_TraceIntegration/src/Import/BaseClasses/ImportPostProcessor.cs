/*
 * Base for a step that runs after an import. Process stores the file info, profile, tracking
 * number and server on the instance, then calls the subclass's DoPostProcessing, which reads them
 * from these properties. Any exception returns false and is kept in LastException, which a later
 * successful call does not clear.
 */
using System;
using Trace.Integration.Import.ImportProfiles;
using LandaRen.Core.Servers;

namespace Trace.Integration.Import.BaseClasses
{
  public abstract class ImportPostProcessor
  {
    private Exception lastException;

    #region Properties

    internal abstract void DoPostProcessing();
    public Exception LastException => lastException;
    public ImportFileInfo FileInfo { get; set; }
    public ImportProfile ImportProfile { get; set; }
    public int TrackingNumber { get; set; }
    public Server CurrentServer { get; set; }
    #endregion Properties

    #region Methods

    public bool Process(ImportFileInfo fileInfo, ImportProfile importProfile, int trackingNumber, Server currentServer)
    {
      try
      {
        CurrentServer = currentServer;
        FileInfo = fileInfo;
        ImportProfile = importProfile;
        TrackingNumber = trackingNumber;

        DoPostProcessing();
        return true;
      }
      catch( Exception ex )
      {
        lastException = ex;
        return false;
      }
    }

    #endregion Methods
  }
}
