/*
 * Profile for imports that have no metadata file. DoParse passes the incoming path on as the
 * image, and SetProfileID assigns every import to one fixed user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User2113359 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("5B7EE855-23B6-4640-8030-9F324E38DAC2");
			ProfileName = "Import Profile for Roe, Mary 2113359";
            // The id is hard-coded, so the user is never looked up or checked against the
            // database.
            AssignmentUserID = "2113359";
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
