using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class UtilityTests
    {
        [Fact]
        public void PageRangesExpandAndBadRangesYieldNothing()
        {
            Assert.Equal(new[] { 1, 3, 4, 5 }, NumUtil.ParsePageRange("1,3-5"));
            Assert.Equal(new[] { 5, 6, 7 }, NumUtil.ParsePageRange("7-5"));
            Assert.Empty(NumUtil.ParsePageRange("x-y"));
        }

        [Fact]
        public void LogWritesToTheConfiguredFile()
        {
            var path = FileUtility.ResolveKeyedPath(ConfigurationManager.AppSettings["LogTargetPath"]);
            var marker = "detail " + Guid.NewGuid();

            Log.LogDetail(ApplicationEnum.CoreLibrary, "UtilityTests.Log", marker, 42, TraceEventType.Warning);
            Log.LogException(ApplicationEnum.CoreLibrary, "UtilityTests.Log", "note", new InvalidOperationException("boom " + marker));

            var text = ReadShared(path);
            Assert.Contains(marker, text);
            Assert.Contains("boom " + marker, text);
        }

        [Fact]
        public void PathsAreValidWhenRooted()
        {
            Assert.True(@"C:\data\cache".IsValidPath());
            Assert.True(@"\\server\share".IsValidPath());
            Assert.False("relative/path".IsValidPath());
            Assert.Equal(Path.DirectorySeparatorChar == '/', "/var/cache/trace".IsValidPath());
        }

        private static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
