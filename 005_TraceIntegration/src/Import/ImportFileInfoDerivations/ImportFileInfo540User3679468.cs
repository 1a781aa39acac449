/*
 * Profile for imports with no metadata file. DoParse only records the incoming path as the image,
 * and SetProfileID assigns every import to a single constant user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User3679468 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("A0E9C162-82B3-4DFA-91B7-23077455AB4F");
			ProfileName = "Import Profile for Smith, Anna 3679468";
            // Because the id is a literal, nothing is queried to confirm that the user exists.
            AssignmentUserID = "3679468";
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
