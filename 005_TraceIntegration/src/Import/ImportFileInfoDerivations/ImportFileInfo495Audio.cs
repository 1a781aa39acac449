/*
 * Sets only the profile identity and fixed transaction codes for an audio import. Neither DoParse
 * nor UsesMetadataFile is overridden, so both come unchanged from the base class. A ProfileName
 * that is already set is kept, and the default name is used only when it is blank.
 */
using System;
using LandaRen.Core.Utilities;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public class ImportFileInfo495Audio : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void SetProfileID()
		{
			ProfileID                                                                               = new Guid("FB8558D6-688C-4677-AF02-D313D942EC42");
			ProfileName                                                                             = string.IsNullOrWhiteSpace(ProfileName) ? "Dalronex audio import for corporate." : ProfileName;
            TransactionType                                                                         = "CCM";
            TransactionSubType                                                                      = "IMP";
            TraceApplicationCode                                                                    = "DX";
            TransactionStatus                                                                       = "FINISH";
        }

        #endregion
	}
}
