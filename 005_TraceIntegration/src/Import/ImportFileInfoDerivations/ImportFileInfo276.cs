/*
 * Parses the image file name for a profile that turns the leading name segment into notification
 * recipients. The first underscore-separated part is split on hyphens, and each piece becomes a
 * security-group recipient ID.
 */
using System;
using Trace.Integration.Import.BaseClasses;

namespace Trace.Integration.Import.ImportFileInfoDerivations
{
    public class ImportFileInfo276 : ImportFileInfo
    {
        internal override void SetProfileID()
        {
            this.ProfileID = new Guid("45D0C564-8A2A-44C5-AE76-496D57CC42A6");
            this.ProfileName = "Customer Original Document Profile";
        }

        internal override void DoParse(string metadataFilePath)
        {
            this.SetImageFilePath(metadataFilePath);

            var nameSplitter = new char[] { '_' };
            var groupSplitter = new char[] { '-' };

            var imageSplit = this.ImageFileName.Split(nameSplitter);

            if (imageSplit.Length == 0)
            {
                return;
            }

            // A name that starts with an underscore has an empty first segment, so no recipients
            // are added.
            if (string.IsNullOrWhiteSpace(imageSplit[0]))
            {
                return;
            }

            // For example, "A-B_scan" gives two recipients, A and B. A name with no underscore
            // uses the whole name as the group list.
            foreach (string assigned in imageSplit[0].Split(groupSplitter))
            {
                ImportNotificationRecipient recipient = new ImportNotificationRecipient()
                {
                    NotificationRecipientType = ImportNotificationRecipientTypes.SecurityGroup,
                    NotificationRecipientID = assigned
                };

                this.NotificationList.Add(recipient);
            }
        }
    }
}
