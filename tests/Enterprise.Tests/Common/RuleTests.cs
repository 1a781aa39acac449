/*
 * Checks, in memory, rules the jobs apply: when a report schedule is due, how custom field type
 * codes round-trip and how values copy between field lists, which field types a mapping accepts,
 * how an event rule property's XML bag is parsed, and that the licence check refuses a blank user.
 * The field list is built with a null first argument and entry loading turned off, so the test
 * fills its FieldList by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Trace.Common.CustomFields;
using Trace.Common.Reporting;
using Trace.Common.Transactions;
using Trace.Common.Users;
using Xunit;
using FieldTypes = Trace.Common.CustomFields.CustomFields;

namespace Enterprise.Tests.Common
{
    /// <summary>Rules of jobs whose data lives in SQL Server.</summary>
    public class RuleTests
    {
        [Fact]
        public void ReportScheduleIsDueOnceADayFromItsHour()
        {
            // Taking the clock once keeps every case on the same instant, so DayToRun =
            // (int)now.DayOfWeek is exactly today's weekday.
            var now = DateTime.Now;

            // A daily schedule last run a day ago is due again, while one run just now is not.
            Assert.True(new ReportSchedule { ScheduleType = ReportScheduleTypes.Daily, DateLastExecuted = now.AddDays(-1) }.IsTimeToRunReport());
            Assert.False(new ReportSchedule { ScheduleType = ReportScheduleTypes.Daily, DateLastExecuted = now }.IsTimeToRunReport());
            // An hour of 24 lies outside DateTime.Hour's range of 0 to 23, and the schedule does
            // not come due.
            Assert.False(new ReportSchedule { ScheduleType = ReportScheduleTypes.Daily, HourToRun = 24 }.IsTimeToRunReport());
            // DayToRun holds the DayOfWeek value as an int (Sunday is 0), so tomorrow's value on
            // the next line never matches today.
            Assert.True(new ReportSchedule { ScheduleType = ReportScheduleTypes.DayOfWeek, DayToRun = (int)now.DayOfWeek }.IsTimeToRunReport());
            Assert.False(new ReportSchedule { ScheduleType = ReportScheduleTypes.DayOfWeek, DayToRun = (int)now.AddDays(1).DayOfWeek }.IsTimeToRunReport());
            // For a day-of-month schedule, DayToRun is the calendar day, so today's date is due.
            Assert.True(new ReportSchedule { ScheduleType = ReportScheduleTypes.DayOfMonth, DayToRun = now.Day }.IsTimeToRunReport());
            // Day 31 is due on the month's last day only, not on every day of a shorter month.
            Assert.Equal(now.Day == DateTime.DaysInMonth(now.Year, now.Month), new ReportSchedule { ScheduleType = ReportScheduleTypes.DayOfMonth, DayToRun = 31 }.IsTimeToRunReport());
            // A run-once date an hour ahead is not due yet.
            Assert.False(new ReportSchedule { ScheduleType = ReportScheduleTypes.RunOnce, RunOnceDate = now.AddHours(1) }.IsTimeToRunReport());
        }

        [Fact]
        public void CustomFieldTypeCodesReadBackAsTheTypeWritten()
        {
            foreach (var type in new[] { FieldTypeEnum.Text, FieldTypeEnum.Date, FieldTypeEnum.Boolean, FieldTypeEnum.Dropdown, FieldTypeEnum.Number, FieldTypeEnum.DateTime, FieldTypeEnum.LargeList, FieldTypeEnum.Connector })
            {
                // Each type is written as its database code and read back two ways; both readings
                // must give the type written.
                var code = FieldTypes.ConvertFieldTypeToDb(type);
                var entry = new CustomFieldEntry();
                entry.SetFieldType(code);

                Assert.Equal(type, FieldTypes.ConvertFieldType(code));
                Assert.Equal(type, entry.FieldType);
            }
            // An unrecognised code throws instead of falling back to a default type.
            Assert.Throws<ArgumentException>(() => FieldTypes.ConvertFieldType("t"));

            // Copying from another list takes each matched entry's value; a connector has none.
            var fields = new FieldTypes(null, loadCustomFieldEntries: false);
            // Entries in the receiving list are matched to the source list by FieldID.
            fields.FieldList.Add(new CustomFieldEntry { FieldID = 1, FieldType = FieldTypeEnum.Text });
            fields.FieldList.Add(new CustomFieldEntry { FieldID = 2, FieldType = FieldTypeEnum.Connector });
            fields.LoadCustomFieldData(new System.Collections.ObjectModel.Collection<CustomFieldEntry>
            {
                new CustomFieldEntry { FieldID = 1, FieldType = FieldTypeEnum.Text, SavedTextValue = "Ward 4" },
                new CustomFieldEntry { FieldID = 2, FieldType = FieldTypeEnum.Connector }
            });
            Assert.Equal("Ward 4", fields.FieldList[0].SavedTextValue);

            // A date of service maps only from date fields; the other mappings from lists and text.
            Assert.True(CustomFieldMapping.CanBeMapped(1, FieldTypeEnum.DateTime));
            // Mapping 1 accepts DateTime but not Text, and mapping 4 accepts LargeList but not
            // Date.
            Assert.False(CustomFieldMapping.CanBeMapped(1, FieldTypeEnum.Text));
            Assert.True(CustomFieldMapping.CanBeMapped(4, FieldTypeEnum.LargeList));
            Assert.False(CustomFieldMapping.CanBeMapped(4, FieldTypeEnum.Date));
        }

        [Fact]
        public void EventRulePropertiesReadFromTheirPropertyBag()
        {
            // The rules processor reads each rule property's bag for teams, users and groups.
            var bag = new TransactionEventProperty { PropertyValue = "<propertyBag><property type='TEAM'>ER</property><property type='GROUP'>Billing</property><team type='TEAM'>OR</team></propertyBag>" }.GetPropertyBag();

            // Only property elements become entries, in document order; the team element is
            // skipped even though it has a type attribute.
            Assert.Equal(new[] { ("TEAM", "ER"), ("GROUP", "Billing") }, bag.Properties.Select(p => (p.PropertyType, p.PropertyValue)));
            // A root other than propertyBag gives an empty list rather than an error.
            Assert.Empty(new TransactionEventPropertyBag("<bag><property type='TEAM'>ER</property></bag>").Properties);
        }

        [Fact]
        public void LicenceCheckRefusesABlankUserBeforeAnyLookup()
        {
            // A whitespace-only user name fails the check, and the out list of validated licences
            // comes back empty.
            Assert.False(TraceLicense.ValidateLicense(new List<TraceProductLicenses> { TraceProductLicenses.PixCert }, " ", out var validated));
            Assert.Empty(validated);
        }
    }
}
