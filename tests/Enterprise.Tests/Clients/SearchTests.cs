/*
 * Exercises the advanced-search SQL builder, saved-search encoding, query equality and filter
 * descriptions. RecordFilterHelper.GetAdvancedSearchWhereClause turns each filter into a condition
 * and registers every value with the SearchParameterHelper. The SQL then holds only @names, and
 * the helper's dictionary holds the values. One running counter numbers the parameters across all
 * types, so the order of registration shows in the names. BuildQuery supplies a four-filter
 * inclusive query that several tests change by index before building.
 */
using System;
using Trace.Clients.Helpers;
using Trace.Clients.Tracker.Records;
using Trace.Clients.Tracker.Records.DataAccess;
using Trace.Common.CustomFields;
using Xunit;

namespace Enterprise.Tests.Clients
{
    public class SearchTests
    {
        /// <summary>
        /// The filters are added in a fixed order: record type, date range on custom field 12, text
        /// on custom field 7, then patient name. Later tests reach Filters[0] and Filters[2] by
        /// that position.
        /// </summary>
        private static SearchQuery BuildQuery()
        {
            var query = new SearchQuery
            {
                UserID = "jdoe",
                SecurityGroups = new[] { "RECORDS" },
                TimeFrame = SearchRelativeTimeFrameEnum.NotRelative,
                SearchBeginDate = new DateTime(2024, 3, 1),
                SearchEndDate = new DateTime(2024, 3, 31, 23, 0, 0),
                Filters = new FilterOption { IsInclusive = true }
            };
            // The record type name is turned into the int value of RecordTypeEnum.FaxInbound.
            query.Filters.AddFilter(new FilterOptionItem { Category = StandardSearchFieldTypeEnum.RecordType, Comparison = FilterComparableOperatorEnum.Equal, ComparisonStringValue = "FaxInbound" });
            // The range starts at 09:30 on March 5 and ends at midnight on March 9. The builder
            // moves the start to midnight and the end to 23:59:59.999 of March 9.
            query.Filters.AddFilter(new FilterOptionItem
            {
                Category = StandardSearchFieldTypeEnum.CustomField, CustomFieldID = 12, CustomFieldType = FieldTypeEnum.Date,
                Comparison = FilterComparableOperatorEnum.Between, ComparisonValueType = SearchFieldFormatEnum.DateRange,
                ComparisonDateValue = new DateTime(2024, 3, 5, 9, 30, 0), ComparisonDateEndValue = new DateTime(2024, 3, 9)
            });
            // The apostrophes and semicolon show that the text ends up in a parameter and not in
            // the SQL.
            query.Filters.AddFilter(new FilterOptionItem
            {
                Category = StandardSearchFieldTypeEnum.CustomField, CustomFieldID = 7, CustomFieldType = FieldTypeEnum.Text,
                Comparison = FilterComparableOperatorEnum.Equal, ComparisonStringValue = "O'Neil'; DROP TABLE x"
            });
            // "Smith, John" is split at the comma into last name, then first name.
            query.Filters.AddFilter(new FilterOptionItem { Category = StandardSearchFieldTypeEnum.PatientNameFirstLast, Comparison = FilterComparableOperatorEnum.StartsWith, ComparisonStringValue = "Smith, John" });
            return query;
        }

        [Fact]
        public void AdvancedSearchBuildsTheWhereClauseWithEveryValueAsAParameter()
        {
            var helper = new SearchParameterHelper();
            // Counter trace: the record type is 0; the date filter uses 1 for its start, 3 for the
            // field id and 4 for its end; the text filter registers its value as 5 before its
            // field id as 6; the last and first names are 7 and 8.
            var where = RecordFilterHelper.GetAdvancedSearchWhereClause(BuildQuery(), helper);
            var parameters = helper.GetParameterDictionary();

            // IsInclusive joins the conditions with AND inside one " AND ( … )". Each custom field
            // becomes a TrackNo subquery on its own value table. Between becomes ">= start AND <
            // end", and StartsWith appends '%' in the SQL.
            Assert.Equal(
                " AND ( CS.CalcItemType = @intParameter0 AND " +
                " CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue >= @dateTimeParameter1 AND DateValue < @dateTimeParameter4 AND FieldID = @intParameter3) AND " +
                " CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE FieldID = @intParameter6 AND TextValue = @stringParameter5) AND " +
                " CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.PatientDataView_TrackerSearch WHERE  LastName LIKE @stringParameter7 + '%' AND FirstName LIKE @stringParameter8 + '%'))",
                where);
            Assert.Equal((int)RecordTypeEnum.FaxInbound, parameters["@intParameter0"]);
            Assert.Equal(new DateTime(2024, 3, 5), parameters["@dateTimeParameter1"]);
            // The March 9 end date is stretched to 23:59:59.999 so that the rest of that day falls
            // before the "<" bound.
            Assert.Equal(new DateTime(2024, 3, 9, 23, 59, 59, 999), parameters["@dateTimeParameter4"]);
            Assert.Equal(12, parameters["@intParameter3"]);
            // In this text parameter, each apostrophe is stored doubled.
            Assert.Equal("O''Neil''; DROP TABLE x", parameters["@stringParameter5"]);
            // With StartsWith, the parameter holds the bare prefix, because the '%' is added in
            // the SQL.
            Assert.Equal("Smith", parameters["@stringParameter7"]);
            Assert.Equal("John", parameters["@stringParameter8"]);

            // The select statement bounds CS.TranDate by @BeginDate and @EndDate, and the where
            // clause comes last.
            var select = RecordFilterHelper.GetAdvancedSearchTrackerSelectStatement(where, helper);
            Assert.Contains("WHERE CS.TranDate BETWEEN @BeginDate and @EndDate", select);
            Assert.EndsWith(where, select);
        }

        [Fact]
        public void PatientNameIsSearchedAsTypedAndAdmitDateByTheWholeDay()
        {
            // The query has no user, groups or dates; only the filters shape the clause.
            var query = new SearchQuery { Filters = new FilterOption { IsInclusive = true } };
            query.Filters.AddFilter(new FilterOptionItem { Category = StandardSearchFieldTypeEnum.PatientNameFirstLast, Comparison = FilterComparableOperatorEnum.Equal, ComparisonStringValue = "O'Neil, Mary" });
            query.Filters.AddFilter(new FilterOptionItem
            {
                Category = StandardSearchFieldTypeEnum.AdmitDate, Comparison = FilterComparableOperatorEnum.Equal,
                ComparisonValueType = SearchFieldFormatEnum.Date, ComparisonDateValue = new DateTime(2024, 3, 5, 14, 0, 0)
            });
            var helper = new SearchParameterHelper();
            var where = RecordFilterHelper.GetAdvancedSearchWhereClause(query, helper);
            var parameters = helper.GetParameterDictionary();

            // Both patient conditions share one PatientDataView subquery. Equal on the name gives
            // "=" instead of LIKE, and Equal on the admit date becomes a parenthesised range from
            // midnight to the last millisecond of that day.
            Assert.Equal(
                " AND ( CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.PatientDataView_TrackerSearch WHERE  LastName = @stringParameter0 AND FirstName = @stringParameter1 AND " +
                "(AdmitDate >= @dateTimeParameter2 AND AdmitDate < @dateTimeParameter3)))",
                where);
            // Unlike the custom text value above, the patient name keeps its single apostrophe.
            Assert.Equal("O'Neil", parameters["@stringParameter0"]);
            Assert.Equal("Mary", parameters["@stringParameter1"]);
            Assert.Equal(new DateTime(2024, 3, 5), parameters["@dateTimeParameter2"]);
            Assert.Equal(new DateTime(2024, 3, 5, 23, 59, 59, 999), parameters["@dateTimeParameter3"]);
        }

        [Fact]
        public void UnknownRecordTypeOrFieldTypeStopsTheSearch()
        {
            var query = BuildQuery();
            // An unknown record type name throws ArgumentException instead of producing a clause.
            query.Filters[0].ComparisonStringValue = "Telegram";
            Assert.Throws<ArgumentException>(() => RecordFilterHelper.GetAdvancedSearchWhereClause(query, new SearchParameterHelper()));

            query = BuildQuery();
            // Filters[2] is the text field; giving it the Connector field type throws
            // ArgumentOutOfRangeException.
            query.Filters[2].CustomFieldType = FieldTypeEnum.Connector;
            Assert.Throws<ArgumentOutOfRangeException>(() => RecordFilterHelper.GetAdvancedSearchWhereClause(query, new SearchParameterHelper()));
        }

        [Fact]
        public void SavedSearchSurvivesEncodingAndDecoding()
        {
            var query = BuildQuery();
            // One encoded string is read by both Favorites.DecodeQuery and
            // Search.DeserializeQuery, so the two readers must accept the same format. The 23:00
            // end time and the quoted text must come back unchanged.
            var encoded = Favorites.EncodeQuery(query);

            foreach (var decoded in new[] { Favorites.DecodeQuery(encoded), Search.DeserializeQuery(encoded) })
            {
                Assert.Equal(query.UserID, decoded.UserID);
                Assert.Equal(query.SearchEndDate, decoded.SearchEndDate);
                Assert.Equal(query.SecurityGroups, decoded.SecurityGroups);
                Assert.True(decoded.Filters.IsInclusive);
                Assert.Equal(4, decoded.Filters.FilterCount);
                Assert.Equal(FieldTypeEnum.Date, decoded.Filters[1].CustomFieldType);
                Assert.Equal(query.Filters[1].ComparisonDateEndValue, decoded.Filters[1].ComparisonDateEndValue);
                Assert.Equal("O'Neil'; DROP TABLE x", decoded.Filters[2].ComparisonStringValue);
            }
        }

        [Fact]
        public void QueriesWithoutGroupsOrFiltersCompare()
        {
            // Equals copes with null SecurityGroups and Filters on both sides, and a query with
            // groups differs from one without.
            Assert.True(new SearchQuery().Equals(new SearchQuery()));
            Assert.False(new SearchQuery().Equals(new SearchQuery { SecurityGroups = new[] { "RECORDS" } }));
        }

        [Fact]
        public void FiltersDescribeThemselves()
        {
            // With IsInclusive false, the descriptions are joined with " or ".
            var filters = new FilterOption { IsInclusive = false };
            filters.AddFilter(new FilterOptionItem
            {
                Category = StandardSearchFieldTypeEnum.PatientDateOfBirth, Comparison = FilterComparableOperatorEnum.Between,
                ComparisonValueType = SearchFieldFormatEnum.DateRange, ComparisonDateValue = new DateTime(1950, 1, 2), ComparisonDateEndValue = new DateTime(1960, 12, 31)
            });
            filters.AddFilter(new FilterOptionItem { Category = StandardSearchFieldTypeEnum.Comments, Comparison = FilterComparableOperatorEnum.Between, ComparisonValueType = SearchFieldFormatEnum.Text, ComparisonStringValue = "stat" });
            filters.AddFilter(new FilterOptionItem { Category = StandardSearchFieldTypeEnum.IsArchived, Comparison = FilterComparableOperatorEnum.IsFalse });
            var query = new SearchQuery { TimeFrame = SearchRelativeTimeFrameEnum.LastWeek, Filters = filters };

            // Dates print as MM/dd/yyyy, Between on the text Comments filter reads "contains",
            // IsFalse on IsArchived reads "are not archived", and the LastWeek time frame adds the
            // closing "using Records from Last Week".
            Assert.Equal("Patient DOB is between 01/02/1950 and 12/31/1960 or All Comments contains 'stat' or Transactions  are not archived using Records from Last Week",
                query.ToString(null));
            // The HTML form puts the field name and the value in bold and encodes the quotes as
            // &quot;.
            Assert.Equal("<b>All Comments</b> contains &quot;<b>stat</b>&quot;", filters[1].GetFilterDescriptionHtml(null));
        }
    }
}
