/*
 * Holds an ordered list of filter conditions, plus a flag that chooses whether they join with
 * "and" or "or", and renders them as readable text or HTML. Each FilterOptionItem is one
 * condition: a category, an operator, and a value whose type ComparisonValueType selects. Its
 * description is built as category name, then operator wording, then the matching value. Both
 * classes are marked Serializable, so they can be written with binary serialization. The
 * connection string passed into the description methods is used only to look up custom field
 * names.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Text;
using Trace.Common.CustomFields;

#endregion

namespace Trace.Clients.Tracker.Records
{
	/// <summary>
	/// Items are described in the order they were added. They are joined by "and" when IsInclusive
	/// is true and by "or" otherwise.
	/// </summary>
	[Serializable]
	public class FilterOption
	{
		private readonly List<FilterOptionItem> filterItems = new List<FilterOptionItem>();

		public bool IsInclusive { get; set; }
		public int FilterCount => filterItems.Count;
		public FilterOptionItem this[int index] => filterItems[index];

		/// <summary>
		/// Collection&lt;T&gt; wraps the live list rather than copying it, so adds or removals made
		/// through this property change filterItems.
		/// </summary>
		public Collection<FilterOptionItem> FilterCollection => new Collection<FilterOptionItem>(filterItems);

		public bool IsFiltered => filterItems.Count != 0;


		/// <summary>
		/// With no items this returns an empty string. For example, two Text items, MRN equal to
		/// 123 and Payer equal to X, with IsInclusive false give "MRN is equal to '123' or Payer is
		/// equal to 'X'".
		/// </summary>
		public string GetFilterDescription(string connectionString)
		{
			var description = new StringBuilder();
			for (var count = 0; count < filterItems.Count; count++)
			{
				if (count > 0) description.Append(IsInclusive ? " and " : " or ");
				description.Append(filterItems[count].GetFilterDescription(connectionString));
			}

			return description.ToString();
		}

		public string GetFilterDescriptionHtml(string connectionString)
		{
			var description = new StringBuilder();
			for (var count = 0; count < filterItems.Count; count++)
			{
				// Same joining rule as the plain-text version, with the conjunction wrapped in em
				// tags.
				if (count > 0) description.Append(IsInclusive ? " <em>and</em> " : " <em>or</em> ");
				description.Append(filterItems[count].GetFilterDescriptionHtml(connectionString));
			}

			return description.ToString();
		}

		public void ClearFilters()
		{
			filterItems.Clear();
		}

		public void AddFilter(FilterOptionItem item)
		{
			filterItems.Add(item);
		}
	}

	/// <summary>
	/// One filter condition. When it is described, only the value property selected by
	/// ComparisonValueType is read, and for Text a non-empty DisplayDetailValue takes the place of
	/// ComparisonStringValue.
	/// </summary>
	[Serializable]
	public class FilterOptionItem
	{
		public StandardSearchFieldTypeEnum Category { get; set; }
		public FilterComparableOperatorEnum Comparison { get; set; }
		public SearchFieldFormatEnum ComparisonValueType { get; set; }
		public string ComparisonStringValue { get; set; }
		public double ComparisonDoubleValue { get; set; }
		public double ComparisonIntValue { get; set; }
		public DateTime ComparisonDateValue { get; set; }
		public DateTime ComparisonDateEndValue { get; set; }
		public SearchRelativeTimeFrameEnum? ComparisonTimespanValue { get; set; }
		public bool ComparisonBoolValue { get; set; }
		public string DisplayDetailValue { get; set; }
		public int CustomFieldID { get; set; }
		public FieldTypeEnum CustomFieldType { get; set; }

		/// <summary>
		/// Appends the category name and operator wording, then a value only when the operator
		/// takes one. For example, Category PatientDateOfBirth, Comparison LessThan,
		/// ComparisonValueType Date and 15 January 2020 give "Patient DOB is before 01/15/2020".
		/// </summary>
		public string GetFilterDescription(string connectionString)
		{
			var description = new StringBuilder();

			description.Append(GetCategoryName(connectionString) + " " + GetComparison());

			// IsTrue and IsFalse carry their whole meaning in the operator wording, so no value
			// follows.
			if (Comparison == FilterComparableOperatorEnum.IsTrue || Comparison == FilterComparableOperatorEnum.IsFalse)
			{
				return description.ToString();
			}

			// PatientSystemIndexed never shows a value, whatever the operator is, and IsBlank
			// never shows one for any category.
			if (Category != StandardSearchFieldTypeEnum.PatientSystemIndexed && Comparison != FilterComparableOperatorEnum.IsBlank)
			{
				description.Append(" ");

				switch (ComparisonValueType)
				{
					case SearchFieldFormatEnum.Text:
						description.Append("'");
						// If both strings are null or empty, the output is an empty pair of
						// quotes, because appending a null string adds nothing.
						description.Append(!string.IsNullOrEmpty(DisplayDetailValue) ? DisplayDetailValue : ComparisonStringValue);
						description.Append("'");
						break;

					case SearchFieldFormatEnum.Date:
						// In a custom format the "/" is the current culture's date separator, so
						// the output can differ from slashes on other cultures.
						description.Append(ComparisonDateValue.ToString("MM/dd/yyyy"));
						break;

					case SearchFieldFormatEnum.DateRange:
						// DateRange writes the start and end dates joined by "and", which reads
						// together with Between's wording "is between".
						description.Append(ComparisonDateValue.ToString("MM/dd/yyyy"));
						description.Append(" and ");
						description.Append(ComparisonDateEndValue.ToString("MM/dd/yyyy"));
						break;

					case SearchFieldFormatEnum.Boolean:
						// A bool is appended as "True" or "False".
						description.Append(ComparisonBoolValue);
						break;

					case SearchFieldFormatEnum.Integer:
						description.Append(ComparisonIntValue);
						break;

					case SearchFieldFormatEnum.Number:
						description.Append(ComparisonDoubleValue);
						break;

					default:
						description.Append("Unknown Value");
						break;
				}
			}

			return description.ToString();
		}

		/// <summary>
		/// Follows the same branches as GetFilterDescription but produces HTML. The category name
		/// and the values are in bold, and the text value is quoted with &amp;quot; entities.
		/// </summary>
		public string GetFilterDescriptionHtml(string connectionString)
		{
			var description = new StringBuilder();

			description.Append("<b>" + GetCategoryName(connectionString) + "</b> " + GetComparison());

			if (Comparison == FilterComparableOperatorEnum.IsTrue || Comparison == FilterComparableOperatorEnum.IsFalse)
			{
				return description.ToString();
			}

			if (Category != StandardSearchFieldTypeEnum.PatientSystemIndexed && Comparison != FilterComparableOperatorEnum.IsBlank)
			{
				description.Append(" ");

				switch (ComparisonValueType)
				{
					case SearchFieldFormatEnum.Text:
						description.Append("&quot;<b>");
						// The text value is HTML-encoded, so user text such as a<b appears as
						// a&lt;b and cannot break the surrounding markup.
						description.Append(WebUtility.HtmlEncode(!string.IsNullOrEmpty(DisplayDetailValue) ? DisplayDetailValue : ComparisonStringValue));
						description.Append("</b>&quot;");
						break;

					case SearchFieldFormatEnum.Date:
						// The {0:MM/dd/yyyy} format also uses the current culture's date
						// separator.
						description.AppendFormat("<b>{0:MM/dd/yyyy}</b>", ComparisonDateValue);
						break;

					case SearchFieldFormatEnum.DateRange:
						description.AppendFormat("<b>{0:MM/dd/yyyy}</b> and <b>{1:MM/dd/yyyy}</b>", ComparisonDateValue, ComparisonDateEndValue);
						break;

					case SearchFieldFormatEnum.Boolean:
						description.AppendFormat("<b>{0}</b>", ComparisonBoolValue);
						break;

					case SearchFieldFormatEnum.Integer:
						description.AppendFormat("<b>{0}</b>", ComparisonIntValue);
						break;

					case SearchFieldFormatEnum.Number:
						description.AppendFormat("<b>{0}</b>", ComparisonDoubleValue);
						break;

					default:
						description.Append("Unknown Value");
						break;
				}
			}

			return description.ToString();
		}

		/// <summary>
		/// Returns a fixed label for each known category and "Unknown" for any other. CustomField
		/// is the only case that uses the connection string: it looks up the field's name by
		/// CustomFieldID.
		/// </summary>
		private string GetCategoryName(string connectionString)
		{
			switch (Category)
			{
				case StandardSearchFieldTypeEnum.OcrTextSearch:
					return "Images";
				case StandardSearchFieldTypeEnum.OcrTextSearchConfidence:
					return "Confidence";
				case StandardSearchFieldTypeEnum.PatientDateOfBirth:
					return "Patient DOB";
				case StandardSearchFieldTypeEnum.MedicalRecordNumber:
					return "MRN";
				case StandardSearchFieldTypeEnum.AccountNumber:
					return "Account Number";
				case StandardSearchFieldTypeEnum.InsuranceID:
					return "Insurance ID";
				case StandardSearchFieldTypeEnum.PayerID:
					return "Payer";
				case StandardSearchFieldTypeEnum.TrackingNumber:
					return "Tracking Number";
				case StandardSearchFieldTypeEnum.PatientNameFirstLast:
					return "Patient Name";
				case StandardSearchFieldTypeEnum.PatientLastName:
					return "Patient Last Name";
				case StandardSearchFieldTypeEnum.PatientFirstName:
					return "Patient First Name";
				case StandardSearchFieldTypeEnum.RecordType:
					return "Record Type";
				case StandardSearchFieldTypeEnum.User:
					return "User";
				case StandardSearchFieldTypeEnum.Group:
					return "Entered By Group";
				case StandardSearchFieldTypeEnum.FaxInGroup:
					return "Received By Group";
				case StandardSearchFieldTypeEnum.Comments:
					return "All Comments";
				case StandardSearchFieldTypeEnum.FaxOutbound:
					return "Outbound Fax Number";
				case StandardSearchFieldTypeEnum.FaxInbound:
					return "Inbound Fax Number";
				case StandardSearchFieldTypeEnum.AdmitDate:
					return "Admit Date";
				case StandardSearchFieldTypeEnum.Team:
					return "Team";
				case StandardSearchFieldTypeEnum.ActiveCommentType:
					return "Comments";
				case StandardSearchFieldTypeEnum.PatientSystemIndexed:
					return "Patient System Indexed";
				case StandardSearchFieldTypeEnum.FaxCertSender:
					return "Sender";
				case StandardSearchFieldTypeEnum.VoiceAutoRecordReceivedFrom:
					return "Received From";
				case StandardSearchFieldTypeEnum.VoiceAutoRecordSentTo:
					return "Sent To";
				case StandardSearchFieldTypeEnum.CustomField:
					return CustomFields.GetCustomFieldName(CustomFieldID, connectionString);
				case StandardSearchFieldTypeEnum.IsIndexed:
					return "Patients";
				case StandardSearchFieldTypeEnum.IsArchived:
					return "Transactions";
				case StandardSearchFieldTypeEnum.ExportStatus:
					return "Export Status";
				case StandardSearchFieldTypeEnum.Hl7PatientStatus:
					return "Patient Status";
				case StandardSearchFieldTypeEnum.Hl7ServiceCode:
					return "Service Code";
				case StandardSearchFieldTypeEnum.EpicHar:
					return "HAR";
				case StandardSearchFieldTypeEnum.SnoozeDateTime:
				// SnoozeDateTime and IsSnoozed both display as "Snoozed".
				case StandardSearchFieldTypeEnum.IsSnoozed:
					return "Snoozed";
				case StandardSearchFieldTypeEnum.CompletedOnDateTime:
					return "Completed";
				case StandardSearchFieldTypeEnum.IsReserved:
					return "Assigned";
				case StandardSearchFieldTypeEnum.ReservedUser:
					return "Assigned To";
				case StandardSearchFieldTypeEnum.IsUrgent:
					return "Urgent";
				case StandardSearchFieldTypeEnum.FaxSourceNumber:
					return "Fax Source Number";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Operator wording depends on ComparisonValueType: only Date switches to time words, so
		/// LessThan reads "is before" for Date but "is less than" for Number or DateRange. For
		/// IsTrue and IsFalse, the wording is chosen by Category instead.
		/// </summary>
		private string GetComparison()
		{
			switch (Comparison)
			{
				case FilterComparableOperatorEnum.LessThan:
					return ComparisonValueType == SearchFieldFormatEnum.Date ? "is before" : "is less than";
				case FilterComparableOperatorEnum.LessThanOrEqual:
					return ComparisonValueType == SearchFieldFormatEnum.Date ? "is on or before" : "is less than or equal to";
				case FilterComparableOperatorEnum.Equal:
					return ComparisonValueType == SearchFieldFormatEnum.Date ? "is on" : "is equal to";
				case FilterComparableOperatorEnum.NotEqual:
					// NotEqual uses the same wording for every value type, including dates.
					return "is not equal to";
				case FilterComparableOperatorEnum.GreaterThan:
					return ComparisonValueType == SearchFieldFormatEnum.Date ? "is after" : "is greater than";
				case FilterComparableOperatorEnum.GreaterThanOrEqual:
					return ComparisonValueType == SearchFieldFormatEnum.Date ? "is on or after" : "is greater than or equal to";
				case FilterComparableOperatorEnum.IsTrue:
					// For example, IsTrue on IsIndexed reads "Patients are indexed" together with
					// the category name. A category not listed falls back to "is checked".
					switch (Category)
					{
						case StandardSearchFieldTypeEnum.IsReserved:
							return "is set";
						case StandardSearchFieldTypeEnum.IsIndexed:
							return " are indexed";
						case StandardSearchFieldTypeEnum.IsArchived:
							return " are archived";
						case StandardSearchFieldTypeEnum.IsSnoozed:
							return " is on";
						case StandardSearchFieldTypeEnum.IsUrgent:
							return " is set";
						default:
							return "is checked";
					}
				case FilterComparableOperatorEnum.IsFalse:
					switch (Category)
					{
						case StandardSearchFieldTypeEnum.IsIndexed:
							return " are not indexed";
						case StandardSearchFieldTypeEnum.IsArchived:
							return " are not archived";
						case StandardSearchFieldTypeEnum.IsSnoozed:
							return " is not on";
						case StandardSearchFieldTypeEnum.IsUrgent:
							return " is not set";
						case StandardSearchFieldTypeEnum.IsReserved:
							return " is not set";
						default:
							return "is not checked";
					}
				case FilterComparableOperatorEnum.Between:
					// For Text, Between reads "contains", so it describes a substring match. For
					// other types it reads "is between". NotBetween always reads "does not
					// contain", whatever the value type.
					return ComparisonValueType == SearchFieldFormatEnum.Text ? "contains" : "is between";
				case FilterComparableOperatorEnum.NotBetween:
					return "does not contain";
				case FilterComparableOperatorEnum.StartsWith:
					return "starts with";
				case FilterComparableOperatorEnum.EndsWith:
					return "ends with";
				case FilterComparableOperatorEnum.IsBlank:
					return "is blank";
				case FilterComparableOperatorEnum.IsBlankOrEqual:
					return "is blank or equal to";
				// Any operator not listed produces "Unknown Comparison" instead of throwing.
				default:
					return "Unknown Comparison";
			}
		}
	}
}
