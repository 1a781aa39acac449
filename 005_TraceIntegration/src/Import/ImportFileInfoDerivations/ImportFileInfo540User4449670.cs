/*
 * Profile for imports that have no metadata file. DoParse takes the given path as the image, and
 * SetProfileID routes every import to one hard-coded user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User4449670 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("D33C790A-50BF-4535-9F73-C3C99D54AD14");
			ProfileName = "Import Profile for Brown, Lisa - 4449670";
            // The user id is constant, so no lookup or validation against the database happens.
            AssignmentUserID = "4449670";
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
