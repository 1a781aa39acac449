#nullable disable
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Trace.Integration.Lib.Api.CustomFields.CustomFieldsData;
using Trace.Integration.Lib.Api.Models;

namespace Trace.Integration.Lib.Api.CustomFields
{
    public class CustomFieldsService
    {
        private CustomFieldsData.ICustomFieldsDataRepository _customFieldsData { get; set; }
        private Physicians.Data.IPhysiciansDataRepository _physiciansData { get; set; }
        public CustomFieldsService(CustomFieldsData.ICustomFieldsDataRepository customfieldsData, Physicians.Data.IPhysiciansDataRepository physiciansData)
        {
            _customFieldsData = customfieldsData;
            _physiciansData = physiciansData;
        }

        /// <summary>
        /// Handles taking the identifiers required for the custom select parent/relation lookup and creates the necessary listing in the selectvalueitems 
        /// table for the reference. On the first updating for a given physician this will create a new item and return that Id. On every change of a related 
        /// item, (as in physicians), this will lookup that existing entry and update the selectValue string, to ensure the label is updated with the new
        /// related text values, and, updated delete the existing entry for that id pairing to keep from having extra options and still return the same value like
        /// upon creation. This securely keeps our list to the 1 to 1 parent and child relation minimum but gives ability to be changed.
        /// </summary>
        /// <param name="customFieldId">The custom field id related to the config data, and most importantly the link to </param>
        /// <param name="customSelectRelationId">The id of the physician from the Physicians.Id Column.</param>
        public async Task<int> UpsertCustomSelectRelationalItem(int customFieldId, int customSelectRelationId)
        {
            if (customFieldId < 1 || customSelectRelationId < 1)
            {
                return 0;
            }
            // Look up the visible item for this field and physician, then build the label it
            // should carry now. The label is built even when no item exists, so an unknown
            // physician throws before anything is written.
            var existingItem = await SearchCustomSelectItemAsync(0, customFieldId, customSelectRelationId);
            string selectString = await CalculateCustomRelationalSelectValueAsync(customFieldId, customSelectRelationId);

            // An unchanged label keeps the existing id, so repeated calls with the same physician
            // data write nothing.
            if (existingItem != null && existingItem.SelectValue == selectString)
            {
                return existingItem.SelectValueItemId;
            }
            else if (existingItem != null)
            {
                // A changed label hides the old row instead of editing it. The pair then gets a
                // new id, and only one visible item per field and physician remains.
                await DeleteCustomSelectItemAsync(existingItem.SelectValueItemId);
            }
            
            // SelectValue may be null here when the field has no relational select info. The item
            // is still created with a null label.
            var newItem = new CustomSelectItem { FieldID = customFieldId, IsHidden = false, RelationId = customSelectRelationId, SelectValue = selectString };

            return await CreateCustomRelationalSelectItemAsync(newItem);
        }


        public async Task<int> CreateCustomRelationalSelectItemAsync(CustomSelectItem item)
        {
            return await _customFieldsData.CreateCustomSelectItemAsync(item);
        }

        public async Task<CustomSelectItem> SearchCustomSelectItemAsync(int selectItemId, int customFieldId, int customSelectRelationId)
        {
            // A positive id wins and the field and relation ids are ignored. Pass 0 to search by
            // the field and physician pair instead.
            if (selectItemId > 0)
            {
                return await GetCustomSelectItemAsync(selectItemId);
            }
            else
            {
                return await _customFieldsData.SearchCustomSelectItemByRelationIdAsync(customFieldId, customSelectRelationId);
            }
        }

        public async Task<CustomSelectItem> GetCustomSelectItemAsync(int selectValueItemId)
        {
            return await _customFieldsData.GetCustomSelectItemAsync(selectValueItemId);
        }

        public async Task<CustomRelationalSelect> GetCustomRelationalSelectAsync(int fieldId)
        {
            return await _customFieldsData.GetCustomRelationalSelectAsync(fieldId);
        }
        public async Task<bool> SearchDeleteCustomSelectItemAsync(int selectValueItemId, int fieldId, int relationId)
        {
            if (selectValueItemId > 0)
            {
                return await DeleteCustomSelectItemAsync(selectValueItemId);
            }
            // Only reached with an id of 0 or less, so this searches by field and relation. When
            // nothing matches, item is null and false is returned.
            var item = await SearchCustomSelectItemAsync(selectValueItemId, fieldId, relationId);
            if (item == null)
            {
                return false;
            }
            return await DeleteCustomSelectItemAsync(item.SelectValueItemId);
        }
        
        public async Task<bool> DeleteCustomSelectItemAsync(int selectValueItemId)
        {
            // "Delete" is a soft delete that sets IsHidden. The row stays, and only the relation
            // search filters it out.
            return await _customFieldsData.HideCustomSelectItemAsync(selectValueItemId);
        }

        /// <summary>
        /// Builds the option label by joining the physician properties listed in DisplayColumns
        /// with ", ". For example, the columns ["LastName","FirstName"] give "Smith, John".
        /// </summary>
        private async Task<string> CalculateCustomRelationalSelectValueAsync(int customField, int customSelectRelationId)
        {
            var relationalSelectInfo = await GetCustomRelationalSelectAsync(customField);

            if (relationalSelectInfo == null)
            {
                return null;
            }
            Physician physician = await _physiciansData.GetPhysicianAsync(customSelectRelationId);
            if (physician == null)
            {
                throw new ArgumentException("The physician id given is not valid.");
            }
            // DisplayColumns must be a JSON string array. A null or empty array yields an empty
            // label.
            var columns = JsonConvert.DeserializeObject<string[]>(relationalSelectInfo.DisplayColumns);
            var stringBuilt = string.Empty;
            var counter = 0;
            var total = columns.Count();
            foreach (var column in columns)
            {
                counter++;
                var value = GetPropertyValueAsString(physician, column);
                stringBuilt += value;
                
                if (counter < total)
                {
                    stringBuilt += ", ";
                }
            }

            return stringBuilt;
            
        }
        /// <summary>
        /// Reflection by name: a column name that is not a public property of Physician throws,
        /// and a property whose value is null gives an empty string.
        /// </summary>
        private string GetPropertyValueAsString(Object obj, string propName)
        {
            return obj.GetType().GetProperty(propName).GetValue(obj, null)?.ToString() ?? string.Empty;
        }
    }
    /// <summary>
    /// Maps a custom field to the physician columns that make up its option labels.
    /// </summary>
    public class CustomRelationalSelect
    {
        public int FieldId { get; set; }
        public CustomRelationalSelectType RelationTable { get; set; }
        public string DisplayColumns { get; set; }
    }

    public class CustomSelectItem
    {
        public int FieldID { get; set; }
        public string SelectValue { get; set; }
        public bool IsHidden { get; set; }
        public int SelectValueItemId { get; set; }
        public int RelationId { get; set; }
    }
}
