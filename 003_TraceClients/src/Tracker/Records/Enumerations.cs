/*
 * Maps each RecordTypeEnum value to the short code string used for that record type in the
 * database. Any value not listed throws an ArgumentException, so a newly added enum member fails
 * loudly until it is given a code here.
 */
#region

using System;

#endregion

namespace Trace.Clients.Tracker.Records
{
	public static class Enumerations
	{
		public static string GetDbCode(RecordTypeEnum recordType)
		{
			switch (recordType)
			{
				case RecordTypeEnum.All:
					return "!ALL";
				case RecordTypeEnum.AutomatedCall:
					return "A";
				case RecordTypeEnum.VoiceAnywhere:
					return "MC";
				case RecordTypeEnum.VoiceOnDemand:
					return "VMC";
				case RecordTypeEnum.FaxCertAll:
					return "F!ALL";
				case RecordTypeEnum.FaxInbound:
					return "FCI";
				// FaxInbound, FaxInDoneOnly and FaxInNewOnly all map to "FCI", so a code read back
				// from the database cannot tell these three apart.
				case RecordTypeEnum.FaxInDoneOnly:
					return "FCI";
				case RecordTypeEnum.FaxInNewOnly:
					return "FCI";
				case RecordTypeEnum.FaxOutbound:
					return "FC";
				case RecordTypeEnum.FaxArchivePaper:
					return "FCA";
				case RecordTypeEnum.PixCert:
					return "SK";
				case RecordTypeEnum.VoiceAutoRecord:
					return "CCM";
				case RecordTypeEnum.VoiceAutoRecordSegmented:
					return "CCD";
				case RecordTypeEnum.Forms:
					return "FM";
				case RecordTypeEnum.VoiCentral:
					return "SC";
                case RecordTypeEnum.Document:
                    return "DOC";
				default:
					throw new ArgumentException("Unexpected record type! Did you add a new one and forget to update this method? Passed in: " + recordType.ToString(), "recordType");
			}
		}
	}
}
