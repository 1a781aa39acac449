using System.IO;
using Trace.Integration.Export.Transactions;
using Trace.Integration.Export.Transactions.DataAccess;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using WebSupergoo.ABCpdf12;
using System.Linq;
using System.Drawing.Imaging;
using System.Drawing;

namespace Trace.Integration.Export.ExportTools
{
    /// <summary>
    /// Copies chosen pages of a fax TIFF into a new CCITT4 TIFF file, optionally with a rendered
    /// confirmation cover page in front. Each instance holds one source, one destination and one
    /// page range.
    /// </summary>
    public class TiffCopier
    {
        private byte[] SourceFileBytes { get; }
        private string DestinationFileName { get; }
        private string PageRange { get; set; }
        private TransferPatientInfoItem TransactionPatient { get; }
        private int[] PagesToCopy { get; set; }
        private int OriginalPageCount { get; set; }
        private int NewPageCount { get; set; }
        private bool NeedsCoverPage { get; set; }

        public TiffCopier(byte[] sourceFileBytes, string destFileName, string pageRange, TransferPatientInfoItem transactionPatient)
        {
            SourceFileBytes = sourceFileBytes;
            DestinationFileName = destFileName;
            PageRange = pageRange;
            TransactionPatient = transactionPatient;
        }

        #region Transaction copier

        /// <summary>
        /// Always adds a cover page. When the flag is set, the page range is forced to "1", so the
        /// result has two pages: cover plus source page 1.
        /// </summary>
        public int CopyTiffAddFaxConfirmation(string trackingNumber, Server currentServer, bool isIncludeOutboundFaxConfirmationAndFirstPageOnly)
        {
            if (isIncludeOutboundFaxConfirmationAndFirstPageOnly)
            {
                PageRange = "1"; //outbound fax confirmation is just one page with tif only page 1 is included
            }

            NeedsCoverPage = true;
            var coverPage = GetCoverPageBmp(currentServer, trackingNumber);
            return ProcessTiff(coverPage);
        }
        #endregion

        /// <summary>
        /// Deletes and rewrites the destination file, then returns the number of pages written,
        /// counting the cover page. An empty or null page range means every source page, so a 5
        /// page source gives "1-5" and returns 5, or 6 with a cover.
        /// </summary>
        public int ProcessTiff(Bitmap coverPage = null)
        {
            //delete the destination file so that we are starting from scratch each time. This is to give us ability to reprocess an existing file.
            if (File.Exists(DestinationFileName))
            {
                File.Delete(DestinationFileName);
            }

            //get the pages from the source file with ActualAssetPageRange
            Image[] pageImages;
            // The source stream stays open until every wanted frame has been copied into its own
            // standalone image, because GDI+ reads frames lazily from the stream.
            using (var sourceFileByteStream = new MemoryStream(SourceFileBytes))
            {
                using (var masterTiffImage = (Bitmap) Image.FromStream(sourceFileByteStream))
                {
                    OriginalPageCount = masterTiffImage.GetFrameCount(FrameDimension.Page);
                    // Parsed page numbers are 1-based, and ProcessMasterForPageBitmaps subtracts
                    // one from each. A number beyond the frame count fails when the frame is
                    // selected.
                    PagesToCopy = NumUtil.ParsePageRange(string.IsNullOrEmpty(PageRange) ? $"1-{OriginalPageCount}" : PageRange);
                    NewPageCount = PagesToCopy.Length;
                    pageImages = new Image[NewPageCount];

                    ProcessMasterForPageBitmaps(masterTiffImage, pageImages);
                }
            }
            
            // First() throws if no TIFF encoder is registered.
            var tiffCodecInfo = ImageCodecInfo.GetImageEncoders().Where(item => item.MimeType == "image/tiff").First();

            // if we have one page, save it and bail
            if (pageImages.Length == 1 && !NeedsCoverPage)
            {
                var encoderParameters = new EncoderParameters(1);
                encoderParameters.Param[0] = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionCCITT4);

                pageImages[0].Save(DestinationFileName, tiffCodecInfo, encoderParameters);

                return 1;
            }

            // PrepareMultiPageTiff already disposes every page it appends and the first frame it
            // saves, so the loop below can dispose some images a second time.
            var returnThis = PrepareMultiPageTiff(pageImages, coverPage);

            foreach (var image in pageImages)
            {
                image.Dispose();
            }

            coverPage?.Dispose();

            return returnThis;
        }

        /// <summary>
        /// Each selected frame is re-encoded into its own memory stream, so the page no longer
        /// depends on the master image once that is disposed. The stream stays open with its
        /// image, which reads from it until it is saved.
        /// </summary>
        private void ProcessMasterForPageBitmaps(Bitmap masterTiffImage, Image[] pageImages)
        {
            for (var i = 0; i < NewPageCount; i++)
            {
                //set active frame to a specific page
                masterTiffImage.SelectActiveFrame(FrameDimension.Page, PagesToCopy[i] - 1);

                var memoryStream = new MemoryStream();
                masterTiffImage.Save(memoryStream, ImageFormat.Tiff);
                pageImages[i] = Image.FromStream(memoryStream);
            }
        }

        /// <summary>
        /// Builds the multi-frame file in three steps: save the first frame with MultiFrame, append
        /// the rest with FrameDimensionPage, then Flush. Without the Flush the file is left
        /// incomplete.
        /// </summary>
        private int PrepareMultiPageTiff(Image[] pageImages, Bitmap coverPage)
        {
            var tiffCodecInfo = ImageCodecInfo.GetImageEncoders().Where(item => item.MimeType == "image/tiff").First();
            var encoderParams = new EncoderParameters(2);
            encoderParams.Param[0] = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
            encoderParams.Param[1] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.MultiFrame);

            var firstPage = pageImages[0];
            var pageCount = pageImages.Length;
            var i = 1;

            // With a cover, the cover becomes frame one and every source page is appended starting
            // at index 0. Without one, source page 0 is frame one and appending starts at index 1.
            // For 3 source pages plus a cover, this returns 4.
            if (NeedsCoverPage)
            {
                firstPage = coverPage;
                i = 0;
                pageCount += 1;
            }

            // save the first page
            firstPage.Save(DestinationFileName, tiffCodecInfo, encoderParams);

            for (; i < pageImages.Length; i++)
            {
                // Fresh parameters are built for each frame. The first save's parameters carry
                // MultiFrame, and reusing them here would be wrong because appended frames must
                // carry FrameDimensionPage.
                var subsequentEncoderParams = new EncoderParameters(2);
                subsequentEncoderParams.Param[0] = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                subsequentEncoderParams.Param[1] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
                firstPage.SaveAdd(pageImages[i], subsequentEncoderParams);
                pageImages[i].Dispose();
            }

            // flush and close.
            var encoderParam = new EncoderParameters(1);
            encoderParam.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.Flush);
            firstPage.SaveAdd(encoderParam);
            firstPage.Dispose();

            return pageCount;
        }

        /// <summary>
        /// Renders page 1 of the confirmation PDF to a bitmap, sized to the PDF crop box. The PDF
        /// document is disposed here, but the returned bitmap belongs to the caller.
        /// </summary>
        private Bitmap GetCoverPageBmp(Server currentServer, string trackingNumber)
        {
            using (var coverPage = FileHelper.CreateConfirmationPage(currentServer, trackingNumber, TransactionPatient))
            {
                // convert it to a tiff
                //https://www.websupergoo.com/helppdfnet/source/2-5/rendering/8_rendering.htm
                coverPage.Rendering.DotsPerInch = 100; //Dots per inch used when rendering to bitmap - Point to pixel conversion. LandaRen fax driver is 200.000000 dpi
                // The page must be selected and Rect set to its crop box before rendering, or the
                // bitmap may not cover the page.
                coverPage.PageNumber = 1;
                coverPage.Rect.String = coverPage.CropBox.String; //Size of output bitmaps in points
                coverPage.Rendering.AntiAliasText = true; //whether to render text using antialiasing
                coverPage.Rendering.AntiAliasImages = true; //whether to render images using antialiasing
                // Error diffusion dithers greyscale and colour to black and white, which suits the
                // CCITT4 compression used when the page is saved.
                coverPage.Rendering.DefaultHalftone = "ErrorDiffusion"; //How to convert grayscale/RGB to bitmap or indexed color
                return coverPage.Rendering.GetBitmap();
            }
        }
    }
}
