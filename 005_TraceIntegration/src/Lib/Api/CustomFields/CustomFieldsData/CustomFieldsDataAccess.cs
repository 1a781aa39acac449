/*
 * Reads and writes custom select items and relational select info with Dapper over SQL Server,
 * using the connection string given at construction. Each method opens its own connection, runs
 * one query and disposes the connection, so no transaction spans calls. Items are never deleted.
 * Hiding sets IsHidden, searching by field and relation skips hidden items, and lookup by id still
 * returns them.
 */
#nullable disable
using Dapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace Trace.Integration.Lib.Api.CustomFields.CustomFieldsData
{
    public class CustomFieldsDataAccess : ICustomFieldsDataRepository
    {
        #region Setup

        /// <summary>
        /// Set once by the constructor; every method opens a fresh SqlConnection with it.
        /// </summary>
        private string _connString { get; set; }

        public CustomFieldsDataAccess(string connString)
        {
            _connString = connString;
        }
        #endregion

        #region Data Methods

        /// <summary>
        /// Create a new CustomSelectItem in the SelectValueItems table in Traceintegration (SQL) database.
        /// </summary>
        /// <param name="item">item</param>
        public async Task<int> CreateCustomSelectItemAsync(CustomSelectItem item)
        {
            // IsHidden is always inserted as 0, whatever the item says, and SELECT
            // SCOPE_IDENTITY() returns the new SelectValueItemId from the same batch.
            var query = @"
INSERT INTO [aldavo].[Custom].[SelectValueItems] ([FieldID]
      ,[SelectValue]
      ,[IsHidden]
      ,[RelationId])
VALUES(@FieldId,@SelectValue,0,@RelationId)

SELECT SCOPE_IDENTITY()
";

            using (var conn = new System.Data.SqlClient.SqlConnection(_connString))
            {
                // FirstOrDefault yields 0 if the batch returns no row.
                return (await conn.QueryAsync<int>(query, item)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the CustomSelectItem from the  by the CustomSelectItemId.
        /// </summary>
        /// <param name="customSelectItemId">customSelectItemId</param>

        public async Task<CustomSelectItem> GetCustomSelectItemAsync(int customSelectItemId)
        {
            // There is no IsHidden filter, so hidden items are returned too; an unknown id gives
            // null.
            var query = @"
SELECT [FieldID]
      ,[SelectValue]
      ,[IsHidden]
      ,[SelectValueItemId]
      ,[RelationId]
FROM [aldavo].[Custom].[SelectValueItems]
WHERE [SelectValueItemId] = @CustomSelectItemId
";

            var queryParams = new
            {
                customSelectItemId
            };

            using (var conn = new System.Data.SqlClient.SqlConnection(_connString))
            {
                return (await conn.QueryAsync<CustomSelectItem>(query, queryParams)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the CustomSelectItem from the  by the Field and Relation id.
        /// </summary>
        /// <param name="fieldId">customFieldId</param>
        /// <param name="relationId">customSelectRelationId</param>
        public async Task<CustomSelectItem> SearchCustomSelectItemByRelationIdAsync(int fieldId, int relationId)
        {
            // With no ORDER BY, if several visible items share a field and relation, which one
            // comes first is not fixed.
            var query = @"
SELECT [FieldID]
      ,[SelectValue]
      ,[IsHidden]
      ,[SelectValueItemId]
      ,[RelationId]
FROM [aldavo].[Custom].[SelectValueItems]
WHERE FieldId = @FieldId AND RelationId = @RelationId AND IsHidden = 0
";

            var queryParams = new
            {
                fieldId, relationId
            };

            using (var conn = new System.Data.SqlClient.SqlConnection(_connString))
            {
                return (await conn.QueryAsync<CustomSelectItem>(query, queryParams)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Hide the CustomSelectItem by the CustomSelectItemId.
        /// </summary>
        /// <param name="customSelectItemId">customSelectItemId</param>
        public async Task<bool> HideCustomSelectItemAsync(int customSelectItemId)
        {
            // A soft delete: the row stays and only IsHidden changes.
            var query = @"
UPDATE[aldavo].[Custom].[SelectValueItems]
SET IsHidden = 1
WHERE [SelectValueItemId] = @CustomSelectItemId
";

            var queryParams = new
            {
                customSelectItemId
            };

            using (var conn = new System.Data.SqlClient.SqlConnection(_connString))
            {
                await conn.ExecuteAsync(query, queryParams);
                // True is returned whatever the row count, so an id that matches nothing still
                // reports success.
                return true;
            }
        }



        /// <summary>
        /// Retrieves Custom Field's relational select, or null.
        /// </summary>
        public async Task<CustomRelationalSelect> GetCustomRelationalSelectAsync(int fieldId)
        {
            // Returns the first row for the field, or null when the field has no relational
            // select. CustomFieldsService reads DisplayColumns as a JSON string array.
            var query = @"
SELECT [CustomRelationalSelectId]
      ,[FieldId]
      ,[DisplayColumns]
FROM [aldavo].[dbo].[CustomRelationalSelectInfo]
WHERE FieldId = @FieldId
";
            var queryParams = new
            {
                fieldId
            };
            using (var conn = new System.Data.SqlClient.SqlConnection(_connString))
            {
                return (await conn.QueryAsync<CustomRelationalSelect>(query, queryParams)).FirstOrDefault();
            }
        }
        #endregion
    }
}
