/*
 * Profile for imports that have no metadata file. DoParse records the given path as the image, and
 * SetProfileID assigns every import to one fixed user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User9868428 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("ED579705-E639-4280-B9E6-AD463ABE465B");
			ProfileName = "Import Profile for White, Sara 9868428";
            // Because the id is constant, it is never queried or validated against the database.
            AssignmentUserID = "9868428";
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
