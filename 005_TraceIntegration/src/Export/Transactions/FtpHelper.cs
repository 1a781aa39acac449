/*
 * Uploads each listed local file to one FTP directory in turn and can delete each source once its
 * upload returns.
 */
using System;
using System.IO;
using LandaRen.Core.Communication;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Transactions
{
    public static class FtpHelper
    {
        public static void SendFilesToServer(string[] filesToSend, bool deleteSourceFiles, 
            string ftpAddress, string ftpDirectory, string ftpUserId, string ftpPassword)
        {
            foreach (var fileToSend in filesToSend)
            {
                // Paths that do not exist are skipped without logging.
                if (File.Exists(fileToSend))
                {
                    var fileName = Path.GetFileName(fileToSend);
                    var url = "ftp://" + ftpAddress + "/" + ftpDirectory + "/" + fileName;

                    // Upload exceptions are not caught here, so one stops the loop and leaves the
                    // remaining files unsent.
                    Ftp.Upload(fileToSend, url, ftpUserId, ftpPassword);

                    if (deleteSourceFiles)
                    {
                        // delete the source
                        try
                        {
                            File.Delete(fileToSend);
                        }
                        catch (Exception ex)
                        {
                            // A failed delete is logged and the loop moves on.
                            Log.LogException(LandaRen.Core.ApplicationEnum.BWS_EXPORT,
                                "FtpHelper.SendFilesToServer", "Error processing, see exception", ex,
                                System.Diagnostics.TraceEventType.Error);
                        }
                    }
                }
            }
        }
    }
}
