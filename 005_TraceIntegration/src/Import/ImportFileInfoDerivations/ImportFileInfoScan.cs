/*
 * Handles user scans that have no metadata file. The text of the file name before its first
 * underscore is taken as the assigned user id, and that user's home team is looked up in the
 * database.
 */
using System;
using System.IO;
using Trace.Common.Setup;
using LandaRen.Core.Utilities;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
    public class ImportFileInfoScan : Trace.Integration.Import.BaseClasses.ImportFileInfo
    {
        #region Methods

        internal override void DoParse(string metadataFilePath)
        {
            SetImageFilePath(metadataFilePath);
            // Example: "123_page.pdf" gives the user id "123". A name with no underscore gives the
            // whole name, extension included. Split always returns at least one element, so index
            // 0 is always present.
            var fileNameParts                                                                       = Path.GetFileName(metadataFilePath).Split('_');
            AssignmentUserID                                                                        = fileNameParts[0];
            // This must follow the line above because it reads the AssignmentUserID that was just
            // set.
            AssignmentTeamID                                                                        = Team.GetHomeTeamIDForUser(AssignmentUserID, CurrentServer.AldavoDb);
        }

        internal override void SetProfileID()
        {
            ProfileID = new Guid("C21074E1-EAC4-4C15-94AC-48F1FD542D55");
            ProfileName = "User Scans Profile";
            ProfileDescription = "The profile used for processing user scans.";
        }
        
        public override bool UsesMetadataFile
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
