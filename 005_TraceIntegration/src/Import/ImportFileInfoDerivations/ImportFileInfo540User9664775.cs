/*
 * Profile for imports with no metadata file. DoParse passes the incoming path on as the image, and
 * SetProfileID assigns every import to a single constant user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User9664775 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("ECBD245F-9165-42A2-8D39-4C3D2C493113");
			ProfileName = "Import Profile for Black, Nina 9664775";
            // The user id is hard-coded, so no database lookup or existence check is made for it.
            AssignmentUserID = "9664775";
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
