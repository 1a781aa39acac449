/*
 * Declares async reads, creation and hiding of custom select items, and lookup of a field's
 * relational select.
 */
using System.Threading.Tasks;

namespace Trace.Integration.Lib.Api.CustomFields.CustomFieldsData
{
    public interface ICustomFieldsDataRepository
    {
        /// <summary>
        /// The returned int is presumably the new item's id.
        /// </summary>
        Task<int> CreateCustomSelectItemAsync(CustomSelectItem item);
        Task<CustomSelectItem> GetCustomSelectItemAsync(int customSelectItemId);
        Task<CustomSelectItem> SearchCustomSelectItemByRelationIdAsync(int fieldId, int relationId);
        Task<bool> HideCustomSelectItemAsync(int customSelectItemId);
        Task<CustomRelationalSelect> GetCustomRelationalSelectAsync(int fieldId);
    }
}
