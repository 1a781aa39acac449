/*
 * Parses an XML metadata file for an audio import, whose root holds unqualified upper-case child
 * elements. These give the image file name, a device id and alias, a duration, and six separate
 * parts of the start time. The time parts are joined into one string and parsed, with the current
 * time as the fallback. Parsing ends by resolving the assigned user from the device alias, or from
 * the device id when that fails, and then that user's home team. SetProfileID sets fixed
 * transaction codes and keeps any profile name that is already set.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Trace.Common.Setup;
using Trace.Common.Transactions.Transcriptions;
using Trace.Integration.Import.DataAccess;
using LandaRen.Core.Utilities;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public class ImportFileInfo467Audio : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void SetProfileID()
		{
			ProfileID                                                                               = new Guid("ADB428D6-433E-498A-A838-CB0790468DAB");
			// A non-blank ProfileName already on the object is kept. Only a null, empty or
			// whitespace name is replaced with the default.
			ProfileName                                                                             = string.IsNullOrWhiteSpace(ProfileName) ? "Customer Original Audio Profile" : ProfileName;
            TransactionType                                                                         = "CCM";
            TransactionSubType                                                                      = "IMP";
            TraceApplicationCode                                                                    = "DX";
            TransactionStatus                                                                       = "FINISH";
        }

        /// <summary>
        /// Every lookup uses unqualified names and reads only direct children of the root, and for
        /// each element the first match wins.
        /// </summary>
        internal override void DoParse(string metadataFilePath)
		{
			var document                                                                            = XDocument.Load(metadataFilePath);
		    var filenameResults                                                                     = from code in document.Root.Elements("FILENAME")
		                                                                                              select code;
            SetImageFilePath(filenameResults.Any() ? filenameResults.ElementAt(0).Value : string.Empty);

		    var sourceResults                                                                       = from code in document.Root.Elements("DEVICEID")
		                                                                                              select code;
		    // When DEVICEID is absent, AudioSourceID keeps whatever value it already held.
		    // FILENAME is different: when it is absent, an empty string is passed on.
		    if (sourceResults.Any())
            {
                AudioSourceID                                                                       = sourceResults.ElementAt(0).Value;
			}

			var sourceAltResults                                                                    = from code in document.Root.Elements("DEVICEALIAS")
																									  select code;
			if (sourceAltResults.Any())
            {
				AudioSourceAltID                                                                    = sourceAltResults.ElementAt(0).Value;
			}

			var durationResults                                                                     = from code in document.Root.Elements("DURATION")
                                                                                                      select code;
            // When DURATION is absent, RecordingDuration is left unchanged.
            if (durationResults.Any())
            {
                RecordingDuration                                                                   = durationResults.ElementAt(0).Value.ToInt();
            }
            
            var monthResults                                                                        = from code in document.Root.Elements("STARTMONTH")
                                                                                                      select code;
            var month                                                                               = monthResults.Any() ? monthResults.ElementAt(0).Value : string.Empty;
            
            var dayResults                                                                          = from code in document.Root.Elements("STARTDAY")
                                                                                                      select code;
            var day                                                                                 = dayResults.Any() ? dayResults.ElementAt(0).Value : string.Empty;
            
            var yearResults                                                                         = from code in document.Root.Elements("STARTYEAR")
                                                                                                      select code;
            var year                                                                                = yearResults.Any() ? yearResults.ElementAt(0).Value : string.Empty;
            
            var hourResults                                                                         = from code in document.Root.Elements("STARTHOUR")
                                                                                                      select code;
            var hour                                                                                = hourResults.Any() ? hourResults.ElementAt(0).Value : string.Empty;
            
            var minuteResults                                                                       = from code in document.Root.Elements("STARTMINUTE")
                                                                                                      select code;
            var minute                                                                              = minuteResults.Any() ? minuteResults.ElementAt(0).Value : string.Empty;
            
            var secondResults                                                                       = from code in document.Root.Elements("STARTSECOND")
                                                                                                      select code;
            var second                                                                              = secondResults.Any() ? secondResults.ElementAt(0).Value : string.Empty;
            
            // The result has the form "M/D/Y h:m:s". Each missing element leaves an empty slot, so
            // with none present the string is "// ::", which cannot be parsed.
            var dateValue                                                                           = $"{month}/{day}/{year} {hour}:{minute}:{second}";
            // TryParse reads the string using the current culture, so that culture decides whether
            // the first number is taken as the month. A failed parse quietly stores DateTime.Now
            // and raises nothing.
            RecordingDate                                                                           = DateTime.TryParse(dateValue, out var recordingDate) ? recordingDate : DateTime.Now;

		    // This must run last because it reads AudioSourceAltID and AudioSourceID, which are
		    // set above.
		    ResolveTransactionAssignment();
		}

        /// <summary>
        /// The alias lookup is tried first. The device-id lookup runs only when the alias is blank
        /// or the alias lookup returns a blank id, and AudioSourceID is passed as it is, even if no
        /// DEVICEID was read.
        /// </summary>
        private void ResolveTransactionAssignment()
        {
            // A new data-access object is created on each call, using the configured database
            // connection string.
            var repo                                                                                = new DocumentTransactionDataAccess(CurrentServer.AldavoDb);
            var userId                                                                              = string.Empty;

		    if (!string.IsNullOrWhiteSpace(AudioSourceAltID))
		    {
                userId                                                                              = repo.GetUserIDByCallCopyDeviceAlias(AudioSourceAltID);
            }

            // This also covers a null result from the alias lookup, because IsNullOrWhiteSpace
            // treats null as blank.
            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = repo.GetUserIDByCallCopyDeviceID(AudioSourceID);
            }

            AssignmentUserID                                                                        = userId;
            // The team lookup runs on whatever userId was resolved, even when it is empty.
            AssignmentTeamID                                                                        = Team.GetHomeTeamIDForUser(userId, CurrentServer.AldavoDb);
		}
        #endregion
    }
}
