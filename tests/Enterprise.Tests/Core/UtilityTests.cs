/*
 * Covers static helpers in the core library: page-range parsing, the file log, path validation,
 * business-day and quarter arithmetic, the stored date strings and connection strings. The log
 * tests find the log file through the LogTargetPath app setting. They read it back with ReadShared
 * while the logger may still hold it open.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Servers.DataAccess;
using LandaRen.Core.Utilities;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class UtilityTests
    {
        [Fact]
        public void PageRangesExpandAndBadRangesYieldNothing()
        {
            // Commas separate items and a dash expands an inclusive range, so 1,3-5 gives 1, 3, 4,
            // 5.
            Assert.Equal(new[] { 1, 3, 4, 5 }, NumUtil.ParsePageRange("1,3-5"));
            // A reversed range is read low to high, so 7-5 yields 5, 6, 7. Text that is not
            // numbers yields an empty result, not an exception.
            Assert.Equal(new[] { 5, 6, 7 }, NumUtil.ParsePageRange("7-5"));
            Assert.Empty(NumUtil.ParsePageRange("x-y"));
        }

        [Fact]
        public void LogWritesToTheConfiguredFile()
        {
            var path = FileUtility.ResolveKeyedPath(ConfigurationManager.AppSettings["LogTargetPath"]);
            var marker = "detail " + Guid.NewGuid();

            // The Guid marker ties the lines found to this run, since the file is shared across
            // tests and runs.
            Log.LogDetail(ApplicationEnum.CoreLibrary, "UtilityTests.Log", marker, 42, TraceEventType.Warning);
            Log.LogException(ApplicationEnum.CoreLibrary, "UtilityTests.Log", "note", new InvalidOperationException("boom " + marker));

            var text = ReadShared(path);
            Assert.Contains(marker, text);
            Assert.Contains("boom " + marker, text);
        }

        [Fact]
        public void LogNamesAnApplicationByItsOwnName()
        {
            var marker = "named " + Guid.NewGuid();

            Log.LogDetail(ApplicationEnum.PixCert, "UtilityTests.Log", marker);

            // The expected text shows the enum member's name written between pipes just before the
            // message.
            Assert.Contains("|PixCert|" + marker, ReadShared(FileUtility.ResolveKeyedPath(ConfigurationManager.AppSettings["LogTargetPath"])));
        }

        [Fact]
        public void PathsAreValidWhenRooted()
        {
            Assert.True(@"C:\data\cache".IsValidPath());
            Assert.True(@"\\server\share".IsValidPath());
            Assert.False("relative/path".IsValidPath());
            // A slash-rooted path counts as valid only where the platform separator is '/', while
            // the drive and UNC forms above pass on any platform.
            Assert.Equal(Path.DirectorySeparatorChar == '/', "/var/cache/trace".IsValidPath());
        }

        [Fact]
        public void BusinessDaysSkipTheWeekendAndDatesReadInTheStoredFormats()
        {
            // From a Friday at 15:00, the next business day is the Monday. It is at midnight by
            // default and keeps 15:00 when the second argument is false. Three business days on
            // lands on the Wednesday, and one business day from a Saturday is the Monday.
            var friday = new DateTime(2024, 3, 8, 15, 0, 0);
            Assert.Equal(new DateTime(2024, 3, 11), DateUtilities.GetNextBusinessDay(friday));
            Assert.Equal(new DateTime(2024, 3, 11, 15, 0, 0), DateUtilities.GetNextBusinessDay(friday, false));
            Assert.Equal(new DateTime(2024, 3, 13, 15, 0, 0), DateUtilities.GetBusinessDayFromStartDate(friday, 3));
            Assert.Equal(new DateTime(2024, 3, 11), DateUtilities.GetBusinessDayFromStartDate(new DateTime(2024, 3, 9), 1));

            // Month 5 falls in the second quarter, which starts on the first day of the fourth
            // month. The first quarter ends at 23:59:59.999 on the last day of its third month.
            Assert.Equal(QuartersEnum.Second, DateUtilities.GetQuarter(5));
            Assert.Equal(new DateTime(2024, 4, 1), DateUtilities.GetStartOfQuarter(2024, QuartersEnum.Second));
            Assert.Equal(new DateTime(2024, 3, 31, 23, 59, 59, 999), DateUtilities.GetEndOfQuarter(2024, QuartersEnum.First));

            // The stored form is yyyyMMdd with an optional HHmmss. A dashed string does not match
            // and gives default(DateTime) rather than throwing.
            Assert.Equal(new DateTime(2024, 3, 5), DateUtilities.GetDateFromAesString("20240305"));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), DateUtilities.GetDateFromAesString("20240305", "143000"));
            Assert.Equal(default(DateTime), DateUtilities.GetDateFromAesString("2024-03-05"));
            Assert.Equal("20240305", DateUtilities.DateToAesString(new DateTime(2024, 3, 5)));
        }

        [Fact]
        public void ConnectionStringsAreBuiltFromTheStoredServerRows()
        {
            // BuildConnectionString takes its host from NonNatdIp and the legacy builder takes it
            // from IPAddress. Both write host\instance,port.
            var collector = new CallCopyCollector { NonNatdIp = "rec-lan", IPAddress = "rec-nat", SQLInstance = "REC", SQLPort = 1500, SQLUserID = "u", SQLPassword = "p" };

            Assert.Equal(@"server=rec-lan\REC,1500;database=Recorder;User Id=u;Password=p;", CallCopyCollectorInfo.BuildConnectionString(collector));
            Assert.StartsWith(@"server=rec-nat\REC,1500;", CallCopyCollectorInfo.BuildConnectionStringLegacy(collector));

            // Every data access class takes its connection string through this check.
            Assert.Equal("Data Source=db1;Initial Catalog=WeldeRio", "server=db1;database=WeldeRio".SanitizeConnectionString());
            Assert.Equal(string.Empty, " ".SanitizeConnectionString());
            Assert.Throws<ArgumentException>(() => "server=db1;colour=blue".SanitizeConnectionString());
        }

        /// <summary>
        /// FileShare.ReadWrite lets the read open a file the logger may still have open for
        /// writing.
        /// </summary>
        internal static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
