/*
 * Classifies custom-field mapping type IDs. Static helpers turn an ID into a display name and flag
 * whether it is a dimension field. They also decide which field types each mapping type accepts,
 * with ID 1 (date of service) handled apart from all other IDs.
 */
using System;
using LandaRen.Core.Utilities;

namespace Trace.Common.CustomFields
{
	public class CustomFieldMapping
	{
		#region Properties

		public int MappingTypeID { get; set; }
		public string MappingType { get; set; }
		public int FieldID { get; set; }
		public string FieldName { get; set; }

		#endregion Properties

		public static string GetMappingType(int mappingTypeID)
		{
			switch (mappingTypeID)
			{
				case 1:
					return "DateOfService";
				case 2:
					return "DocumentType";
				case 3:
					return "Modality";
				case 4:
					return "Physician";
				case 5:
					return "CallBack";

				default:
					return "Unknown mapping type";
			}
		}

		/// <summary>
		/// Convert.ToInt16 throws on non-numeric text or on values outside the short range. A null
		/// string converts to 0 and yields "Unknown mapping type".
		/// </summary>
		public static string GetMappingType(string mappingTypeID)
		{
			return GetMappingType(Convert.ToInt16(mappingTypeID));
		}

		public static int GetIsDimensionField(int mappingTypeID)
		{
			return mappingTypeID == 1 ? 0 : 1;
		}

		public static bool CanBeMapped(int mappingTypeID, FieldTypeEnum fieldType)
		{
			if (mappingTypeID == 1)
			{
				if (fieldType == FieldTypeEnum.Date ||
					fieldType == FieldTypeEnum.DateTime)
				{
					return true;
				}
			}

			if (mappingTypeID != 1)
			{
				if (fieldType == FieldTypeEnum.Dropdown ||
					fieldType == FieldTypeEnum.Text ||
					fieldType == FieldTypeEnum.LargeList)
				{
					return true;
				}
			}
			return false;
		}
	}
}
