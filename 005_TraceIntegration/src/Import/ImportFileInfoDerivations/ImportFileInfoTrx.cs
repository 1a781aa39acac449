/*
 * Processes transcription results. A JSON metadata file is deserialized into a Transcription, and
 * the PDF with the same base name becomes the image. The transcription's tracking number and user
 * id fill RelatedTrackingNumber and the assignment. That user's home team is then looked up, and
 * the same user is added as a notification recipient.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Trace.Common.Transactions.Transcriptions;
using Trace.Common.Setup;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public class ImportFileInfoTrx : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods
		internal override void SetProfileID()
		{
			ProfileID = new Guid("024BB1FE-0746-440F-8DE6-DA3C8A222004");
			ProfileName = "Transcription Document Profile";
			ProfileDescription = "The profile used for transcription results processing.";
            TransactionType = "DOC";
            TransactionSubType = "TRX";
            TraceApplicationCode = "DX";
            TransactionStatus = "FINISH";
        }

		internal override void DoParse(string metadataFilePath)
		{
			var transcriptionInfo               = JsonConvert.DeserializeObject<Transcription>(File.ReadAllText(metadataFilePath));
            // Example: "out\abc.json" becomes "out\abc.pdf". Whether the PDF exists is not checked
            // here.
            SetImageFilePath(Path.ChangeExtension(metadataFilePath, ".pdf"));
			RelatedTrackingNumber               = transcriptionInfo.TrackingNumber;
			AssignmentUserID                    = transcriptionInfo.UserID;
            // This runs after AssignmentUserID is set because the team lookup reads it.
            AssignmentTeamID                    = Team.GetHomeTeamIDForUser(AssignmentUserID, CurrentServer.AldavoDb);

			var notificationItem                = new ImportNotificationRecipient
                                                  {
                                                      NotificationRecipientType = ImportNotificationRecipientTypes.User,
                                                      NotificationRecipientID   = AssignmentUserID
                                                  };
			NotificationList.Add(notificationItem);
		}

        #endregion
	}
}
