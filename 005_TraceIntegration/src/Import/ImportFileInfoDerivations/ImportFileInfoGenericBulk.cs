/*
 * Imports files that have no metadata file. The path given to DoParse is treated as the image, and
 * every file is assigned the user and team ids held in global settings rather than values taken
 * from the file.
 */
using System;
using Trace.Common.Transactions.Transcriptions;
using LandaRen.Core.Utilities;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public class ImportFileInfoGenericBulk : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void SetProfileID()
		{
			ProfileID = new Guid("EA019D9B-F2D3-421B-97B8-2508290EB0A9");
			ProfileName = "Generic Bulk Import";
			ProfileDescription = "Built-in profile for bulk generic document import.";
        }

        internal override void DoParse(string metadataFilePath)
        {
            SetImageFilePath(metadataFilePath);
            // Both ids are copied from settings as they are, so the same user and team apply to
            // every file this profile handles.
            AssignmentUserID                                                                        = GlobalVar.Settings.GenericImportUserId;
            AssignmentTeamID                                                                        = GlobalVar.Settings.GenericImportTeamId;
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
