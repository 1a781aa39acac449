/*
 * Profile for imports that have no metadata file. DoParse treats the given path as the image, and
 * SetProfileID assigns every import to one constant user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User1879227 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("5B5D9026-A22F-4DAE-8C20-785F35E10A6A");
			ProfileName = "Import Profile for Doe, Jane 1879227";
            // The user id is a literal, so no database lookup or check is made for it.
            AssignmentUserID = "1879227";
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
