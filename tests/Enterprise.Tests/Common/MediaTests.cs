using System;
using System.IO;
using System.Reflection;
using Trace.Common.Media;
using Xunit;

namespace Enterprise.Tests.Common
{
    public class MediaTests : IDisposable
    {
        private readonly string mediaFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "media-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(mediaFolder, true);
        }

        [Fact]
        public void TransactionFilesAreWrittenReadAndDeletedInTheirThousandsFolder()
        {
            // The media folder comes from SQL Server (TransactionDataAccess.GetMediaFilePath): the
            // test gives the folder that lookup names. Saving the page count needs the server too,
            // and its failure is logged without stopping the write.
            var media = new MediaManager(null);
            typeof(MediaManager).GetField("_mediaBasePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(media, mediaFolder);
            var pdf = new byte[] { 0x25, 0x50, 0x44, 0x46 };

            Assert.Equal("mp3", media.WriteTransactionFile(new byte[] { 1, 2, 3 }, 12345, ".MP3").Extension);
            Assert.NotNull(media.WriteTransactionFile(pdf, 12345, "pdf"));
            Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(mediaFolder, "12000", "12345", "12345.pdf")));

            // The PDF comes before the recording unless an extension is asked for.
            Assert.Equal("12345.pdf", media.GetTransactionFile(12345).FileNameWithExtension);
            Assert.Equal(new byte[] { 1, 2, 3 }, media.GetTransactionFileWithExtension(12345, ".MP3").Data);
            Assert.Equal(2, media.GetAllTransactionFiles(12345).Count);
            // A file that cannot be read fails the listing instead of passing for no files.
            using (new FileStream(Path.Combine(mediaFolder, "12000", "12345", "12345.pdf"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Throws<IOException>(() => media.GetAllTransactionFiles(12345));

            Assert.True(media.DeleteTransactionFileWithExtension(12345, "pdf"));
            Assert.Equal("mp3", media.GetTransactionFile(12345).Extension);
            media.DeleteAllTransactionFiles(12345);
            Assert.Null(media.GetTransactionFile(12345));
        }

        [Fact]
        public void CacheRowsPointAtTheirCachedFiles()
        {
            var document = new CacheItem { MediaType = MediaTypeEnum.Pdf, FilePath = mediaFolder, CachedFileName = "a1.pdf" };
            var recording = new CacheItem { MediaType = MediaTypeEnum.Wav, FilePath = mediaFolder, CachedAudioFileNames = "c1.wav|c2.wav|c3.wav", AudioFileCount = 2 };

            Assert.Equal(Path.Combine(mediaFolder, "a1.pdf"), document.GetFilePath());
            Assert.Equal(new[] { Path.Combine(mediaFolder, "c1.wav"), Path.Combine(mediaFolder, "c2.wav") }, recording.GetAudioPaths());
            Assert.Equal(Path.Combine(mediaFolder, "c1.wav"), recording.GetFilePath());
            Assert.Throws<FileNotFoundException>(() => new CacheItem { FilePath = "cache", CachedFileName = "a1.pdf" }.GetFilePath());
        }
    }
}
