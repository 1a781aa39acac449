/*
 * After import, writes the new tracking number into a text file named after the info file, in a
 * "feedback" folder under the profile's share directory. Failures are logged rather than thrown,
 * so they do not propagate out of DoPostProcessing.
 */
using System;
using System.IO;
using Trace.Integration.Import.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    public class ImportPostProcessor586Sfr : BaseClasses.ImportPostProcessor
    {
        internal override void DoPostProcessing()
        {
            try
            {
                this.WriteTrackingNumberFeedbackFile();
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Import, "ImportPostProcessor586Sfr.DoPostProcessing", "Error processing consent form transaction; see exception.", this.TrackingNumber, ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        private void WriteTrackingNumberFeedbackFile()
        {
            string folderName = Path.Combine(this.ImportProfile.ShareDirectory, "feedback");

            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            // For "scan01.xml" the result is feedback/scan01.txt. An existing file with that name
            // is overwritten.
            string fileName = Path.GetFileNameWithoutExtension(this.FileInfo.InfoFileName) + ".txt";

            File.WriteAllText(Path.Combine(folderName, fileName), this.TrackingNumber.ToString());
        }
    }
}
