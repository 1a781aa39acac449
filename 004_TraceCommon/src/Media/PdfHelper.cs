using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using system = System;
using WebSupergoo.ABCpdf12;

namespace Trace.Common.Media
{
	/// <summary>
	/// Static helpers that build, render and re-save PDF records with ABCpdf; each method creates
	/// and reads its own Doc instances.
	/// </summary>
	public static class PdfHelper
	{
		/// <summary>
		/// Only non-null items whose Extension is exactly "pdf" are merged; others are skipped, so
		/// an empty or all-skipped input still returns a document with no pages but with the info
		/// dictionary set.
		/// </summary>
		public static Doc MergePdfs(IEnumerable<MediaItem> mediaItemsToMerge)
		{
			var batchDoc = new WebSupergoo.ABCpdf12.Doc();

			foreach (var mediaItem in mediaItemsToMerge)
			{
				if (mediaItem != null && mediaItem.Extension == "pdf")
				{
					var transactionDoc = new WebSupergoo.ABCpdf12.Doc();

					transactionDoc.Read(mediaItem.Data);

					// Use this document's dimensions for its pages to avoid scaling issues.
					batchDoc.MediaBox.String = transactionDoc.MediaBox.String;
					// MediaBox and Rect are set before the pages of each source are added, so
					// every added page takes the size of its own source document rather than that
					// of the first one.
					batchDoc.Rect.String = transactionDoc.MediaBox.String;

					for (var pageIx = 1; pageIx <= transactionDoc.PageCount; pageIx++)
					{
						batchDoc.AddPage();
						// AddImageDoc draws onto the current page, so the new last page must be
						// selected before drawing.
						batchDoc.PageNumber = batchDoc.PageCount;
						batchDoc.AddImageDoc(transactionDoc, pageIx, null);
					}
				}
			}

			// Flattening runs after all pages are added, one page at a time, because Flatten acts
			// on the current page only.
			for (var pageIx = 1; pageIx <= batchDoc.PageCount; pageIx++)
			{
				batchDoc.PageNumber = pageIx;
				batchDoc.Flatten();
			}

			// A fresh empty dictionary becomes the document Info entry; -1 addresses the trailer,
			// so the Info reference must be set before the fields are written.
			var docMetadataId = batchDoc.AddObject("<< >>");

			batchDoc.SetInfo(-1, "/Info:Ref", docMetadataId.ToString());
			batchDoc.SetInfo(docMetadataId, "/Title:Text", "Batch Documents");
			batchDoc.SetInfo(docMetadataId, "/Author:Text", "Sample Health Corp");
			batchDoc.SetInfo(docMetadataId, "/Subject:Text", "Trace Combined Records");
			batchDoc.SetInfo(docMetadataId, "/Creator:Text", "Sample Health Corp");
			batchDoc.SetInfo(docMetadataId, "/Producer:Text", "Tracker.NET");
			// PDF date form with day precision only, for example D:20240115.
			batchDoc.SetInfo(docMetadataId, "/CreationDate:Text", String.Format("D:{0}", DateTime.Today.ToString("yyyyMMdd")));

			return batchDoc;
		}

		/// <summary>
		/// Uses ABCpdf to extract the image for the page number specified, at the dpi specified.
		/// </summary>
		/// <param name="pageNumberToRender">Page number to extract.</param>
		/// <param name="fileBytes">File as a byte array.</param>
		/// <param name="dpi">DPI used for quality.</param>
		/// <returns>Bitmap of the image on the page.  Note, this bitmap is controlled by the ABCPDFDoc instance additionally, so disposing here will throw an exception.</returns>
		public static Bitmap RenderPdfPageAsBitmap(int pageNumberToRender, byte[] fileBytes, int dpi)
		{
			// Stays null when the page number is past the last page, so callers must check the
			// result.
			Bitmap outputBitmap = null;

			using (var doc = new WebSupergoo.ABCpdf12.Doc())
			{
				doc.Read(fileBytes);
				if (pageNumberToRender <= doc.PageCount)
				{
					doc.PageNumber = pageNumberToRender;
					doc.Rendering.DotsPerInch = dpi;
					doc.Rendering.AntiAliasScene = true;
					doc.Rendering.ColorSpace = XRendering.ColorSpaceType.Gray;
					// Rendering uses the crop box, so the bitmap shows the visible page area at
					// the given dpi; a 612-point-wide box at 150 dpi gives a bitmap 1275 pixels
					// wide.
					doc.Rect.String = doc.CropBox.String;
					doc.Rendering.DrawAnnotations = true;
					outputBitmap = doc.Rendering.GetBitmap();
				}
			}
			return outputBitmap;
		}

		/// <summary>
		/// Renders the full pdf page at the dpi specified as a PNG.
		/// </summary>
		/// <param name="pageNumberToRender">Page number to extract.</param>
		/// <param name="fileBytes">File as a byte array.</param>
		/// <param name="dpi">DPI used for quality. Number must be positive signed decimal.</param>
		/// <returns>Bytes comprising the PNG of the pdf page.</returns>
		public static byte[] RenderSelectedPageOfPdfToPngAsBytes(int pageNumberToRender, byte[] fileBytes, int dpi)
		{
			byte[] imageBytes = null;

			using (var doc = new WebSupergoo.ABCpdf12.Doc())
			{
				doc.Read(fileBytes);
				doc.Rendering.DotsPerInch = dpi;
				if (pageNumberToRender <= doc.PageCount)
				{
					doc.PageNumber = pageNumberToRender;
					doc.Rendering.ColorSpace = XRendering.ColorSpaceType.Rgb;
					doc.Rect.String = doc.CropBox.String;
					doc.Rendering.AntiAliasPolygons = false;
					doc.Rendering.AntiAliasText = false;
					doc.Rendering.AntiAliasImages = false;
					doc.Rendering.DrawAnnotations = true;

					// The extension in the name passed to GetData picks the output format, here
					// PNG.
					imageBytes = doc.Rendering.GetData("renderedPage.png");
				}
			}
			return imageBytes;

		}

		/// <summary>
		/// Renders the full pdf page at the dpi specified as a JPG.
		/// </summary>
		/// <param name="pageNumberToRender">Page number to extract.</param>
		/// <param name="fileBytes">File as a byte array.</param>
		/// <param name="dpi">DPI used for quality. Number must be positive signed decimal.</param>
		/// <returns>Bytes comprising the JPG of the pdf page.</returns>
		public static byte[] RenderSelectedPageOfPdfToJpgAsBytes(int pageNumberToRender, byte[] fileBytes, int dpi)
		{
			byte[] imageBytes = null;

			using (var doc = new WebSupergoo.ABCpdf12.Doc())
			{
				doc.Read(fileBytes);
				doc.Rendering.DotsPerInch = dpi;
				if (pageNumberToRender <= doc.PageCount)
				{
					doc.PageNumber = pageNumberToRender;
					doc.Rendering.ColorSpace = XRendering.ColorSpaceType.Rgb;
					doc.Rect.String = doc.CropBox.String;
					doc.Rendering.AntiAliasPolygons = false;
					doc.Rendering.AntiAliasText = false;
					doc.Rendering.AntiAliasImages = false;
					doc.Rendering.DrawAnnotations = true;

					// The .jpg name makes GetData produce JPEG bytes; the rest matches the PNG
					// method.
					imageBytes = doc.Rendering.GetData("renderedPage.jpg");
				}
			}
			return imageBytes;

		}

		/// <summary>
		/// For each page up to pageCount, uses the cached PNG named {baseFileName}_{page}.png when
		/// it exists and is non-empty, else copies the original page, then writes the result as a
		/// new pdf under newTrackingNumber and always returns true.
		/// </summary>
		public static bool SaveAnnotatedPdfToTransaction(int originalTrackingNumber, int newTrackingNumber, string baseFileName, int pageCount, string userId, string localCacheFileDirectory, LandaRen.Core.Servers.Server currentServer)
		{
			var annotatedDoc = new Doc();
			var transactionDoc = new Doc();

			var mediaManager = new MediaManager(currentServer);
			var originalMediaItem = mediaManager.GetTransactionFileWithExtension(originalTrackingNumber, "pdf");

			// If the original is missing or not a pdf, transactionDoc stays empty and pages
			// without a PNG have nothing to copy.
			if (originalMediaItem != null && originalMediaItem.Extension == "pdf")
			{
				transactionDoc.Read(originalMediaItem.Data);
			}
			
			for (var pageIx = 1; pageIx <= pageCount; pageIx++)
			{
				var exportDoc = new Doc();
				var pngFile = new FileInfo(Path.Combine(localCacheFileDirectory, $"{baseFileName}_{pageIx}.png"));

				if (pngFile.Exists && pngFile.Length > 0)
				{
					transactionDoc.PageNumber = pageIx;
					// Each exported page takes the original page size so the annotated image lines
					// up with the source page.
					exportDoc.MediaBox.String = transactionDoc.MediaBox.String;
					exportDoc.Rect.String = transactionDoc.MediaBox.String;

					// The Bitmap holds a lock on the PNG file until disposed, so it is released
					// right after being added.
					var pageImage = new Bitmap(pngFile.FullName);
					exportDoc.AddImageBitmap(pageImage, true);
					pageImage.Dispose();
				}
				else
				{
					transactionDoc.PageNumber = pageIx;
					exportDoc.MediaBox.String = transactionDoc.MediaBox.String;
					exportDoc.Rect.String = transactionDoc.MediaBox.String;

					exportDoc.AddImageDoc(transactionDoc, pageIx, null);
				}

				annotatedDoc.Append(exportDoc);
			}

			//Disable most things 
			annotatedDoc.Encryption.CanChange = false;
			annotatedDoc.Encryption.CanCopy = false;
			annotatedDoc.Encryption.CanEdit = false;
			annotatedDoc.Encryption.CanExtract = false;
			annotatedDoc.Encryption.CanPrint = true;
			// Type 2 selects a standard encryption level; only printing stays allowed of the
			// permissions set here.
			annotatedDoc.Encryption.Type = 2;

			using (var stream = new MemoryStream())
			{
				annotatedDoc.Save(stream);
				// ToArray copies the whole buffer whatever the position, so the seek does not
				// change the bytes written.
				stream.Seek(0, SeekOrigin.Begin);
				var transactionFile = stream.ToArray();

				mediaManager.WriteTransactionFile(transactionFile, newTrackingNumber, "pdf");
			}

			annotatedDoc.Dispose();
			transactionDoc.Dispose();

			return true;
		}
	}
}
