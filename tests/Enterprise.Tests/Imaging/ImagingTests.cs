/*
 * Exercises the imaging library's converters: TIFF, bitmap, text and HTML to PDF, PDF append, page
 * picking and rotation, and PDF to fax TIFF. It also covers the typed exceptions for missing
 * sources and bad pages. Each test instance gets its own temp folder, made in the constructor and
 * deleted in Dispose, so tests can use fixed file names. WriteTiff writes multi-frame bilevel
 * TIFFs with LibTiff, and ThreePagePdf converts one to PDF. Results are counted with PdfSharp or
 * read frame by frame with LibTiff. Unqualified PdfDocument is the library's class, while
 * PdfSharp's is written out in full.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using LandaRen.Core.Imaging;
using LandaRen.Core.Imaging.Exceptions;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using Xunit;
using ImagingUtilities = LandaRen.Core.Imaging.Utilities;

namespace Enterprise.Tests.Imaging
{
    public class ImagingTests : IDisposable
    {
        /// <summary>
        /// The Guid in the folder name keeps test instances and leftover runs apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "imaging-" + Guid.NewGuid().ToString("N"));

        public ImagingTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string PathOf(string name) => Path.Combine(_folder, name);

        private static int PdfPages(byte[] pdf) => PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).PageCount;

        private static int PdfPages(string path) => PdfPages(File.ReadAllBytes(path));

        /// <summary>
        /// Lists each page's /Rotate value in page order.
        /// </summary>
        private static int[] Rotations(byte[] pdf) =>
            PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => p.Elements.GetInteger("/Rotate")).ToArray();

        /// <summary>A bilevel TIFF of letter pages at 100 dpi, one frame a page.</summary>
        private string WriteTiff(string name, int pages)
        {
            var path = PathOf(name);
            using (var tiff = Tiff.Open(path, "w"))
            {
                for (int page = 0; page < pages; page++)
                {
                    // Each frame is 850 by 1100 pixels at 100 dpi, which is 8.5 by 11 inches. It
                    // has one bit per pixel with 0 as white, and a single strip holds the whole
                    // frame.
                    tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    tiff.SetField(TiffTag.IMAGEWIDTH, 850);
                    tiff.SetField(TiffTag.IMAGELENGTH, 1100);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                    tiff.SetField(TiffTag.XRESOLUTION, 100f);
                    tiff.SetField(TiffTag.YRESOLUTION, 100f);
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, 1100);
                    // A row of 850 one-bit pixels needs ceil(850 / 8) = 107 bytes.
                    var row = new byte[107];
                    for (int y = 0; y < 1100; y++)
                    {
                        // On every 50th row the byte at index page is 0xFF (eight black pixels)
                        // and otherwise 0. This puts dashes at a column that moves with the page,
                        // so each frame's content differs.
                        row[page] = (byte)(y % 50 == 0 ? 0xFF : 0);
                        tiff.WriteScanline(row, y);
                    }
                    // WriteDirectory ends the current frame, so the next round of SetField calls
                    // starts a new one.
                    tiff.WriteDirectory();
                }
            }
            return path;
        }

        private string ThreePagePdf()
        {
            var pdf = PathOf("three.pdf");
            TiffDocument.ToPDF(WriteTiff("three.tif", 3), pdf);
            return pdf;
        }

        [Fact]
        public void MultiPageTiffBecomesPdfWithPagePerFrame()
        {
            var tif = WriteTiff("scan.tif", 3);

            Assert.True(TiffDocument.ToPDF(tif, PathOf("scan.pdf")));
            Assert.Equal(3, PdfPages(PathOf("scan.pdf")));
            Assert.True(TiffDocument.ToPDFNativeABCPDF(tif, PathOf("native.pdf")));
            Assert.Equal(3, PdfPages(PathOf("native.pdf")));
            Assert.Equal(3, PdfPages(TiffDocument.ToPdfBytes(File.ReadAllBytes(tif), 3)));

            // The page list is 1-based and may reorder or drop frames.
            Assert.True(TiffDocument.ToPDF(tif, PathOf("picked.pdf"), new[] { 3, 1 }));
            // The list {3, 1} keeps two of the three frames.
            Assert.Equal(2, PdfPages(PathOf("picked.pdf")));
        }

        [Fact]
        public void BitmapTextAndHtmlFilesBecomePdfs()
        {
            var png = PathOf("photo.png");
            using (var bitmap = new Bitmap(200, 100))
            {
                bitmap.Save(png, ImageFormat.Png);
            }
            var text = PathOf("note.txt");
            File.WriteAllText(text, string.Join(" ", Enumerable.Range(1, 3000).Select(i => "word" + i)));

            Assert.True(BitmapDocument.ToPDF(png, PathOf("photo.pdf")));
            Assert.Equal(1, PdfPages(PathOf("photo.pdf")));

            // One page keeps only what fits; multiple pages carry the rest on.
            Assert.True(TextDocument.ToPDF(text, PathOf("note.pdf")));
            Assert.Equal(1, PdfPages(PathOf("note.pdf")));
            // includeMultiplePages lets the 3000 words continue onto further pages, so the result
            // has more than one.
            Assert.True(TextDocument.ToPDF(text, PathOf("notes.pdf"), includeInset: true, includeMultiplePages: true));
            Assert.True(PdfPages(PathOf("notes.pdf")) > 1);

            File.WriteAllText(PathOf("letter.html"), "<html><body><h1>Referral</h1><p>Dr Roe</p></body></html>");
            Assert.True(HtmlDocument.ToPDF(PathOf("letter.html"), PathOf("letter.pdf")));
            Assert.Equal(1, PdfPages(PathOf("letter.pdf")));
        }

        [Fact]
        public void PdfsAppendAndPagesRotate()
        {
            var three = ThreePagePdf();
            var note = PathOf("note.txt");
            File.WriteAllText(note, "Discharge summary");
            TextDocument.ToPDF(note, PathOf("note.pdf"));

            // One text page plus three TIFF pages gives 4, both for the file overload and for the
            // byte-list overload that returns the merged bytes.
            Assert.True(PdfDocument.Append(new[] { PathOf("note.pdf"), three }, PathOf("all.pdf")));
            Assert.Equal(4, PdfPages(PathOf("all.pdf")));
            Assert.Equal(4, PdfPages(PdfDocument.Append(new[] { PathOf("note.pdf"), three }.Select(File.ReadAllBytes).ToList())));

            // Turns add to the page's rotation and wrap past 360.
            var turned = PdfDocument.Rotate(File.ReadAllBytes(three), 90);
            Assert.Equal(new[] { 90, 90, 90 }, Rotations(turned));
            // 90 + 270 = 360 wraps to 0 on every page.
            Assert.Equal(new[] { 0, 0, 0 }, Rotations(PdfDocument.Rotate(turned, 270)));
        }

        [Fact]
        public void ParseKeepsThePagesAsked()
        {
            var three = ThreePagePdf();

            // Pages are 1-based: {3, 1} gives 2 pages, and a repeated number as in {1, 2, 2} is
            // kept each time, giving 3.
            Assert.True(PdfDocument.Parse(three, PathOf("part.pdf"), new[] { 3, 1 }));
            Assert.Equal(2, PdfPages(PathOf("part.pdf")));
            Assert.Equal(1, PdfPages(PdfDocument.Parse(three, new[] { 2 })));
            Assert.Equal(3, PdfPages(PdfDocument.Parse(File.ReadAllBytes(three), new[] { 1, 2, 2 })));
        }

        [Fact]
        public void PdfBecomesFaxTiffWithFramePerPage()
        {
            // A page turned by /Rotate goes through the upright rewrite before rendering.
            var turned = PathOf("turned.pdf");
            File.WriteAllBytes(turned, PdfDocument.Rotate(File.ReadAllBytes(ThreePagePdf()), 90));

            // The fax TIFF is checked for one frame per PDF page and a resolution of 204 by 196
            // dpi.
            Assert.True(PdfDocument.ToFaxableTIFF(turned, PathOf("fax.tif")));
            Assert.Equal(3, ImagingUtilities.GetTIFFPageCount(PathOf("fax.tif")));
            using (var fax = Image.FromFile(PathOf("fax.tif")))
            {
                Assert.Equal(204, fax.HorizontalResolution);
                Assert.Equal(196, fax.VerticalResolution);
            }

            File.WriteAllBytes(PathOf("bytes.tif"), PdfDocument.ToFaxableTIFFBytes(File.ReadAllBytes(turned)));
            Assert.Equal(3, ImagingUtilities.GetTIFFPageCount(PathOf("bytes.tif")));
        }

        [Fact]
        public void FaxTiffFramesFollowEachPageSize()
        {
            // Letter then legal; the frame height is the page height at 196 dpi.
            var pdf = new PdfSharp.Pdf.PdfDocument();
            // At 196 dpi a 792-point page is 792 / 72 × 196 = 2156 rows and a 1008-point page is
            // 1008 / 72 × 196 = 2744 rows, the heights asserted below.
            foreach (var height in new[] { 792, 1008 })
            {
                var page = pdf.AddPage();
                page.Width = XUnit.FromPoint(612);
                page.Height = XUnit.FromPoint(height);
            }
            pdf.Save(PathOf("mixed.pdf"));

            Assert.True(PdfDocument.ToFaxableTIFF(PathOf("mixed.pdf"), PathOf("mixed.tif")));
            File.WriteAllBytes(PathOf("mixed-bytes.tif"), PdfDocument.ToFaxableTIFFBytes(File.ReadAllBytes(PathOf("mixed.pdf"))));
            // The file and byte-array conversions must both give these per-page heights.
            foreach (var tif in new[] { PathOf("mixed.tif"), PathOf("mixed-bytes.tif") })
            {
                Assert.Equal(new[] { 2156, 2744 }, FrameHeights(tif));
            }

            // A turned page of a fractional size, under a culture that writes a decimal comma.
            var turned = new PdfSharp.Pdf.PdfDocument();
            var half = turned.AddPage();
            // A 612.5 by 792.5 box turned 90 degrees. Under de-DE the culture writes a decimal
            // comma, and the conversion is expected to succeed with one frame.
            half.MediaBox = new PdfSharp.Pdf.PdfRectangle(new XPoint(0, 0), new XPoint(612.5, 792.5));
            half.Elements.SetInteger("/Rotate", 90);
            turned.Save(PathOf("turned.pdf"));
            // The thread's culture is saved and restored in finally, so later code on this thread
            // keeps the culture it had.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.True(PdfDocument.ToFaxableTIFF(PathOf("turned.pdf"), PathOf("turned.tif")));
                Assert.Equal(1, ImagingUtilities.GetTIFFPageCount(PathOf("turned.tif")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        private static int[] FrameHeights(string tif)
        {
            // IMAGELENGTH is read from the current directory. ReadDirectory then moves to the next
            // frame and returns false after the last one, giving one height per frame in order.
            using (var tiff = Tiff.Open(tif, "r"))
            {
                var heights = new List<int>();
                do
                {
                    heights.Add(tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
                } while (tiff.ReadDirectory());
                return heights.ToArray();
            }
        }

        [Fact]
        public void MissingSourcesAndBadPagesAreRefused()
        {
            var three = ThreePagePdf();

            // Refusals come as typed exceptions: a missing TIFF or PDF source, a page beyond the
            // three pages or page 0, a turn of 0, and an existing target when the last Parse
            // argument is false.
            Assert.Throws<SourceFileNotFoundException>(() => TiffDocument.ToPDF(PathOf("missing.tif"), PathOf("out.pdf")));
            Assert.Throws<SourceFileNotFoundException>(() => PdfDocument.Append(new[] { three, PathOf("missing.pdf") }, PathOf("out.pdf")));
            Assert.Throws<InvalidPageRangeException>(() => PdfDocument.Parse(three, PathOf("out.pdf"), new[] { 1, 4 }));
            Assert.Throws<InvalidPageRangeException>(() => PdfDocument.Parse(File.ReadAllBytes(three), new[] { 0 }));
            Assert.Throws<InvalidRotationException>(() => PdfDocument.Rotate(File.ReadAllBytes(three), 0));
            // This first Parse creates copy.pdf, so the repeat with false finds the target already
            // there.
            PdfDocument.Parse(three, PathOf("copy.pdf"), new[] { 1 });
            Assert.Throws<TargetFileExistsException>(() => PdfDocument.Parse(three, PathOf("copy.pdf"), new[] { 1 }, false));
        }
    }
}
