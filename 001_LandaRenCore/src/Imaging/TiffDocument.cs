/*
 * Reads multi-page TIFF images and turns them into PDFs, either from a file path or from bytes.
 * Frames are selected as pages, either through System.Drawing (select the active frame, copy it to
 * a Bitmap) or through the PDF library's XImage frames. The path-based ToPDF tries the
 * System.Drawing route first and falls back to the native route on any exception. Each writer
 * shares the same path checks and replace-or-fail handling of an existing target before building
 * pages in order.
 */
#region usings
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using WebSupergoo.ABCpdf12;
using LandaRen.Core.Imaging.Exceptions;
using LandaRen.Core.Utilities;
#endregion

namespace LandaRen.Core.Imaging
{
	public static class TiffDocument
	{
        public static Bitmap GetTIFFPage(string sourceFile, int pageNumber)
        {
            if ( !sourceFile.IsValidWorkingFilePath(".tif"))
            {
                throw new InvalidWorkingFilePathException(".tif");
            }
            // The image is disposed on leaving this block, so the returned bitmap must not depend
            // on it.
            using (var image = Image.FromFile(sourceFile))
            {
                return GetTIFFPage(image, pageNumber);
            }
        }

        /// <summary>
        /// Returns a bitmap of a specific page from 
        /// </summary>
        /// <param name="imageFile"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
		public static Bitmap GetTIFFPage(Image imageFile, int pageNumber)
        {
            // The first listed frame dimension is used as the page dimension for a multi-page
            // TIFF.
            FrameDimension fd = new FrameDimension(imageFile.FrameDimensionsList[0]);
            int numPages = imageFile.GetFrameCount(fd);
            // pageNumber is zero-based here: with 3 frames, 0 to 2 are valid and 3 or higher
            // returns null.
            if (pageNumber >= numPages)
            {
                return null;     
            }
            imageFile.SelectActiveFrame(fd, pageNumber);
            // Copies the currently selected frame into a new Bitmap, which stays usable after the
            // source image is disposed.
            return new Bitmap(imageFile); 
        }
        
		public static bool ToPDF(string sourcePath, string targetPath, bool replaceTarget = true)
        {
            if (!sourcePath.IsValidWorkingFilePath(".tif"))
            {
                throw new InvalidWorkingFilePathException(sourcePath);
            }
            if (!targetPath.IsValidWorkingFilePath(".pdf"))
            {
                throw new InvalidWorkingFilePathException(targetPath);
            }

            // Any exception from the System.Drawing route, including its own path and target
            // checks, is swallowed and the native route is tried with the same arguments.
            try
            {
                return ToPDFSystemDrawing(sourcePath, targetPath, replaceTarget);
            }
            catch (Exception)
            {
                return ToPDFNativeABCPDF(sourcePath, targetPath, replaceTarget);
            }
        }

		/// <summary>
		/// Copies only the listed pages, in the order given, from a TIFF file into a new PDF; page
		/// numbers are one-based.
		/// </summary>
		public static bool ToPDF(string sourcePath, string targetPath, int[] pageList, bool replaceTarget = true)
		{
			if (!sourcePath.IsValidWorkingFilePath(".tif"))
			{
				throw new InvalidWorkingFilePathException(sourcePath);
			}
			if (!targetPath.IsValidWorkingFilePath(".pdf"))
			{
				throw new InvalidWorkingFilePathException(targetPath);
			}
			if (sourcePath.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
			{
				throw new SourceTargetPathConflictException();
			}
			if (File.Exists(targetPath))
			{
				if (replaceTarget)
				{
					try
					{
						File.Delete(targetPath);
					}
					catch
					{
						throw new TargetFileAccessDeniedException();
					}
				}
				else
				{
					throw new TargetFileExistsException();
				}
			}

			// The image stays open until the overload below has built and saved the PDF.
			using (var tiff = Image.FromFile(sourcePath))
			{
				// The target checks are repeated there; with replaceTarget true the file was
				// already deleted, so they pass.
				return ToPDF(tiff, targetPath, pageList, replaceTarget);
			}
		}

		public static bool ToPDF(Image tiffImage, string targetPath, int[] pageList, bool replaceTarget = true)
		{
			if (!targetPath.IsValidWorkingFilePath(".pdf"))
			{
				throw new InvalidWorkingFilePathException(targetPath);
			}
			if (File.Exists(targetPath))
			{
				if (replaceTarget)
				{
					try
					{
						File.Delete(targetPath);
					}
					catch
					{
						throw new TargetFileAccessDeniedException();
					}
				}
				else
				{
					throw new TargetFileExistsException();
				}
			}

			// A try/finally disposes the document even if page conversion or saving throws.
			Doc doc = new Doc();
			try
			{
				int pageCount = 0;
				for (int i = 0; i < pageList.Length; i++)
				{
					pageCount++;
					// The first page already exists in a new document, so a page is added only
					// from the second listed entry on.
					if (pageCount > 1)
					{
						var pageID = doc.AddPage();
						doc.Page = pageID;
					}

					// Converts the one-based page number to the zero-based frame index GetTIFFPage
					// expects: page 1 becomes frame 0.
					using (Bitmap bm = TiffDocument.GetTIFFPage(tiffImage, pageList[i] - 1))
					{
						doc.AddImageBitmap(bm, false);
					}
				}

				doc.Save(targetPath);
				doc.Clear();
			}
			finally
			{
				doc.Dispose();
			}
			return File.Exists(targetPath);
		}

		/// <summary>
		/// Builds a PDF in memory from TIFF bytes, one page per frame; the caller supplies the
		/// frame count.
		/// </summary>
		public static byte[] ToPdfBytes(byte[] sourceData, int pageCount)
		{
            using (Doc doc = new Doc())
            using (var xImage = new XImage())
			using (var ms = new MemoryStream())
			{
                xImage.SetData(sourceData);

                for (int i = 1; i <= pageCount; i++)
				{
					// XImage frames are one-based, matching the loop from 1 to pageCount.
					xImage.Frame = i;
					// Sizes the page to this frame's bounding box and makes the drawing rectangle
					// cover it, so the image fills the whole page.
					doc.MediaBox.String = xImage.BoundingBox.String;
					doc.Rect.String = doc.MediaBox.String;
					// Page 1 is the document's initial page; later frames each get a new page
					// before the image is drawn.
					if (i > 1)
					{
						doc.Page = doc.AddPage();
					}
					doc.AddImageObject(xImage, false);
				}
                xImage.Clear();
                doc.Save(ms);
                doc.Clear();

                return ms.ToArray();
			}


		}
				

		public static bool ToPDFNativeABCPDF(string sourcePath, string targetPath, bool replaceTarget = true)
        {
            if (!sourcePath.IsValidWorkingFilePath(".tif"))
            {
                throw new InvalidWorkingFilePathException(sourcePath);
            }
            if (!targetPath.IsValidWorkingFilePath(".pdf"))
            {
                throw new InvalidWorkingFilePathException(targetPath);
            }
            if (sourcePath.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new SourceTargetPathConflictException();
            }
            if (!File.Exists(sourcePath))
            {
                throw new SourceFileNotFoundException();
            }

            if (File.Exists(targetPath))
            {
                if (replaceTarget)
                {
                    try
                    {
                        File.Delete(targetPath);
                    }
                    catch
                    {
                        throw new TargetFileAccessDeniedException();
                    }
                }
                else
                {
                    throw new TargetFileExistsException();
                }
            }

            // The page count comes from a separate read of the file, before XImage opens it.
            int pageCount = Utilities.GetTIFFPageCount(sourcePath);

            using (Doc doc = new Doc())
            using(XImage xImage = new XImage())
            {
                // Loads the TIFF once; each loop pass switches to the next frame instead of
                // reopening the file.
                xImage.SetFile(sourcePath);

                for (int i = 1; i <= pageCount; i++)
                {
                    xImage.Frame = i;
                    doc.MediaBox.String = xImage.BoundingBox.String;
                    doc.Rect.String = doc.MediaBox.String;
                    if (i > 1)
                    {
                        doc.Page = doc.AddPage();
                    }
                    doc.AddImageObject(xImage, false);
                }
                xImage.Clear();
                doc.Save(targetPath);
                doc.Clear();
            }
            return File.Exists(targetPath);
		}
		
		public static bool ToPDFSystemDrawing(string sourcePath, string targetPath, bool replaceTarget = true)
        {
			if (!sourcePath.IsValidWorkingFilePath(".tif"))
			{
				throw new InvalidWorkingFilePathException(sourcePath);
			}
			if (!targetPath.IsValidWorkingFilePath(".pdf"))
			{
				throw new InvalidWorkingFilePathException(targetPath);
			}
			if (sourcePath.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
			{
				throw new SourceTargetPathConflictException();
			}
			if (!File.Exists(sourcePath))
			{
				throw new SourceFileNotFoundException();
			}
            if (File.Exists(targetPath))
            {
                if (replaceTarget)
                {
                    try
                    {
                        File.Delete(targetPath);
                    }
                    catch
                    {
                        throw new TargetFileAccessDeniedException();
                    }
                }
                else
                {
                    throw new TargetFileExistsException();
                }
            }

			// Drives the loop below; frames 1 to pageCount are read.
			int pageCount = Utilities.GetTIFFPageCount(sourcePath);

			using (Doc doc = new Doc())
			using (XImage xImage = new XImage())
			{
				// XImage is used here only to size each page; the pixels come from System.Drawing
				// below.
				xImage.SetFile(sourcePath);

				for (int i = 1; i <= pageCount; i++)
				{
					xImage.Frame = i;
					doc.MediaBox.String = xImage.BoundingBox.String;
					doc.Rect.String = doc.MediaBox.String;
					if (i > 1)
					{
						doc.Page = doc.AddPage();
					}

					// XImage frame i corresponds to System.Drawing frame i-1, since the first uses
					// one-based and the second zero-based numbering; the file is reopened for each
					// page.
					using (Bitmap bm = GetTIFFPage(sourcePath, i-1))
					{
						doc.AddImageBitmap(bm, false);
					}
				}
				xImage.Clear();
                doc.Save(targetPath);
                doc.Clear();
			}
			return File.Exists(targetPath);
		}
	}
}
