using System;
using Trace.Common.CustomFields;
using LandaRen.Core.Utilities;


namespace Trace.Clients.Tracker.Records.Models
{
	/// <summary>
	/// Container class for custom field search params dealing with values
	/// </summary>
	[Serializable]
	public class CustomFieldSearchItem
	{
		/// <summary>
		/// Defines boundaries of search value (i.e. equal to, greater than, less than)
		/// </summary>
		public bool IsInclusive { get; set; }

		/// <summary>
		/// Type of Record Custom Field this query value is for
		/// </summary>
		public FieldTypeEnum FieldType { get; set; }

		/// <summary>
		/// Record Custom Field DB ID (in table Fields)
		/// </summary>
		public int FieldID { get; set; }

		/// <summary>
		/// Begin Date value for search
		/// </summary>
		public DateTime BeginDateValue { get; set; }

		/// <summary>
		/// End Date value for search (inclusive)
		/// </summary>
		public DateTime EndDateValue { get; set; }

		/// <summary>
		/// double value for search
		/// </summary>
		public double DoubleValue { get; set; }

		/// <summary>
		/// String value for any text-based search field
		/// </summary>
		public string TextValue { get; set; }

		/// <summary>
		/// bool value for search
		/// </summary>
		public bool BooleanValue { get; set; }

		/// <summary>
		/// Handles outputting pertinent values to the console (for logging)
		/// </summary>
		public override string ToString()
		{
			// Only the field matching FieldType is rendered; the other value properties are
			// ignored, so a stale DoubleValue never shows for a Date item.
			switch (FieldType)
			{
				case FieldTypeEnum.Boolean:
					return BooleanValue.ToString();
				case FieldTypeEnum.Date:
					// Only the begin date is written out; EndDateValue and IsInclusive are left
					// out of the log text.
					return BeginDateValue.ToString("MM/dd/yyyy");
				case FieldTypeEnum.Number:
					// Whole numbers print without a decimal part, e.g. 42.0 becomes "42", while
					// 3.5 prints as "3.5" whatever the server culture.
					return NumUtil.IsInteger(DoubleValue)
						? Convert.ToInt32(DoubleValue).ToString()
						: DoubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
				case FieldTypeEnum.Text:
				case FieldTypeEnum.Dropdown:
				case FieldTypeEnum.LargeList:
					return TextValue;
				default:
					// An unmapped FieldType gives the literal "Error" instead of throwing, so
					// logging never fails.
					return "Error";
			}
		}

		/// <summary>
		/// Converts the GUI representation of FieldType to our actual FieldTypeEnum
		/// Data format on client side is different than our DB, therefore we must convert
		/// the value as soon as it arrives at server side so further queries can all depend
		/// on the original DB definition
		/// </summary>
		/// <param name="format">SearchFieldFormatEnum of user selected criteria from Angular</param>
		/// <returns>DB FieldTypeEnum</returns>
		public static FieldTypeEnum GetFieldType(SearchFieldFormatEnum format)
		{
			// Several GUI formats collapse onto one DB type: Number and Integer both become
			// Number, Phone and Text both become Text.
			switch (format)
			{
				case SearchFieldFormatEnum.Date:
					return FieldTypeEnum.Date;
				case SearchFieldFormatEnum.Boolean:
					return FieldTypeEnum.Boolean;
				case SearchFieldFormatEnum.Dropdown:
					return FieldTypeEnum.Dropdown;
				case SearchFieldFormatEnum.LargeList:
					return FieldTypeEnum.LargeList;
				case SearchFieldFormatEnum.Number:
				case SearchFieldFormatEnum.Integer:
					return FieldTypeEnum.Number;
				case SearchFieldFormatEnum.Phone:
				case SearchFieldFormatEnum.Text:
					return FieldTypeEnum.Text;
				default:
					// An unknown format is rejected here, so later queries only ever see a mapped
					// FieldTypeEnum.
					throw new ArgumentException("Unexpected search field format found!", nameof(format));
			}
		}
	}
}
