/*
 * Profile for imports with no metadata file. DoParse takes the incoming path as the image, and
 * SetProfileID routes every import to one hard-coded user id.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public  class ImportFileInfo540User9908810 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

		internal override void SetProfileID()
		{
			ProfileID = new Guid("1360CAA1-3CD6-4286-80FC-23D89A29FF0B");
			ProfileName = "Import Profile for Black, Paul 9908810";
            // The user id is a literal, so no lookup or check against the database is made.
            AssignmentUserID = "9908810";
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
