namespace Trace.Clients.Tracker.Records
{
	/// <summary>
	/// Record types a search can filter by. The int value is compared with the record's
	/// CalcItemType (or CalcItemGrouping for the group values) in the search SQL, and stored
	/// saved searches hold it, so values must not change.
	/// </summary>
	public enum RecordTypeEnum
	{
		All = 0,
		AutomatedCall = 1,
		VoiceAnywhere = 2,
		VoiceOnDemand = 3,
		FaxCertAll = 4,
		FaxInbound = 5,
		FaxInDoneOnly = 6,
		FaxInNewOnly = 7,
		FaxOutbound = 8,
		FaxArchivePaper = 9,
		PixCert = 10,
		VoiceAutoRecord = 11,
		VoiceAutoRecordSegmented = 12,
		Forms = 13,
		VoiCentral = 14,
		Document = 15,
		FaxFailed = 16,
		Transcript = 17,
		AllVoiceRecordings = 18,
		PatientFormRequests = 19
	}

	/// <summary>
	/// The field a search filter applies to. Patient filters are ordered by this value when their
	/// conditions are built.
	/// </summary>
	public enum StandardSearchFieldTypeEnum
	{
		TrackingNumber = 0,
		RecordType = 1,
		User = 2,
		Group = 3,
		FaxInGroup = 4,
		Team = 5,
		Comments = 6,
		ActiveCommentType = 7,
		FaxOutbound = 8,
		FaxInbound = 9,
		FaxSourceNumber = 10,
		FaxCertSender = 11,
		VoiceAutoRecordReceivedFrom = 12,
		VoiceAutoRecordSentTo = 13,
		CustomField = 14,
		PatientNameFirstLast = 15,
		PatientLastName = 16,
		PatientFirstName = 17,
		PatientDateOfBirth = 18,
		MedicalRecordNumber = 19,
		AccountNumber = 20,
		InsuranceID = 21,
		PayerID = 22,
		AdmitDate = 23,
		Hl7PatientStatus = 24,
		Hl7ServiceCode = 25,
		EpicHar = 26,
		PatientSystemIndexed = 27,
		IsIndexed = 28,
		IsArchived = 29,
		ExportStatus = 30,
		IsSnoozed = 31,
		SnoozeDateTime = 32,
		CompletedOnDateTime = 33,
		IsReserved = 34,
		ReservedUser = 35,
		IsUrgent = 36,
		SplitFrom = 37,
		OcrTextSearch = 38,
		OcrTextSearchConfidence = 39
	}

	public enum FilterComparableOperatorEnum
	{
		Equal = 0,
		NotEqual = 1,
		LessThan = 2,
		LessThanOrEqual = 3,
		GreaterThan = 4,
		GreaterThanOrEqual = 5,
		Between = 6,
		NotBetween = 7,
		StartsWith = 8,
		EndsWith = 9,
		IsTrue = 10,
		IsFalse = 11,
		IsBlank = 12,
		IsBlankOrEqual = 13
	}

	/// <summary>
	/// The format of a filter's value as the client enters it.
	/// </summary>
	public enum SearchFieldFormatEnum
	{
		Text = 0,
		Date = 1,
		DateRange = 2,
		Boolean = 3,
		Integer = 4,
		Number = 5,
		Dropdown = 6,
		LargeList = 7,
		Phone = 8
	}

	/// <summary>
	/// A search period counted back from now. The value is the number of days back (the OCR
	/// text search passes it on as such); NotRelative uses the query's own begin and end dates.
	/// </summary>
	public enum SearchRelativeTimeFrameEnum
	{
		NotRelative = -1,
		TodayOnly = 0,
		LastDay = 1,
		LastThreeDays = 3,
		LastWeek = 7,
		LastTwoWeeks = 14,
		LastThirtyDays = 30,
		LastSixtyDays = 60,
		LastNinetyDays = 90,
		LastOneEightyDays = 180,
		LastYear = 365,
		Last18Months = 548,
		AtAnyTime = 36500
	}
}
