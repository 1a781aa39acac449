/*
 * Profile for imports that have no metadata file. DoParse treats the incoming path as the image,
 * and SetProfileID assigns every import to one fixed user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User8496379 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("CE034C7B-5315-46BC-8995-53E886B2AD59");
			ProfileName = "Import Profile for Green, Carol 8496379";
            // The id is a literal, so the user is not looked up or checked in the database.
            AssignmentUserID = "8496379";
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
