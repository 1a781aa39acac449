#region usings
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using WebSupergoo.ABCpdf12;
using WebSupergoo.ABCpdf12.Objects;
using LandaRen.Core.Imaging.Exceptions;
using LandaRen.Core.Utilities;
#endregion

namespace LandaRen.Core.Imaging
{
	/// <summary>
	/// Static helpers over ABCpdf Doc objects. Every Doc is disposed before a method returns; page
	/// numbers given to ABCpdf are 1-based.
	/// </summary>
	public class PdfDocument
	{
		
		#region rotation
		/// <summary>
		/// Change the rotation of all pages in a PDF by a given amount
		/// </summary>
		/// <param name="sourceData"></param>
		/// <param name="rotation"></param>
		/// <returns></returns>
		/// <exception cref="InvalidRotationException"></exception>
		public static byte[] Rotate(byte[] sourceData, double rotation)
		{
			// Only 1 to 360 is accepted, so zero and negative turns throw. With at most one wrap
			// below, an existing /Rotate of 270 plus 180 gives 450, then 90.
			if (rotation < 1 || rotation > 360)
			{
				throw new InvalidRotationException();
			}

			using (MemoryStream ms = new MemoryStream())
			using (Doc doc = new Doc())
			{
                doc.Read(sourceData);
                int pageCount = doc.PageCount;
				for (int i = 1; i <= pageCount; i++)
				{
					doc.PageNumber = i;
					// Adds to the page's own /Rotate entry only; a value inherited from a parent
					// node is not read here.
					double rt = LandaRen.Core.Utilities.Change.ToDouble(doc.GetInfo(doc.Page, "/Rotate:Num")) + rotation;
					// One subtraction is enough, because the existing value is expected below 360
					// and the added amount is at most 360. For example 90 + 360 = 450, which
					// becomes 90.
					if (rt >= 360)
					{
						rt -= 360;
					}
					doc.SetInfo(doc.Page, "/Rotate:Num", rt.ToString());
				}
				doc.Save(ms);
				// Clear runs after Save, so the stream already holds the finished bytes.
				doc.Clear();

				return ms.ToArray();
			}
		}
		#endregion
				
		#region color imaging
		/// <summary>
		/// Convert a PDF file to a multi-page bitmap color 200/200 tiff (a faxable tiff) using
		/// different halftone parameter settings.
		/// </summary>
		/// <param name="sourcePath">Full path to the source PDF file</param>
		/// <param name="targetPath">Full path to the desired (target) TIFF file</param>
		/// <param name="replaceTarget">True to delete the target file disk If it exists, otherwise fault</param>
		/// <param name="halfTone">The halftone method to use</param> 
		/// <returns></returns>
		/// <exception cref="InvalidWorkingFilePathException"></exception>
		/// <exception cref="SourceTargetPathConflictException"></exception>
		/// <exception cref="SourceFileNotFoundException"></exception>
		/// <exception cref="TargetFileAccessDeniedException"></exception>
		/// <exception cref="TargetFileExistsException"></exception>
		public static bool ToFaxableTIFF(string sourcePath, string targetPath, bool replaceTarget = true, string halfTone = "ErrorDiffusion")
		{
			if (!sourcePath.IsValidWorkingFilePath(".pdf"))
			{
				throw new InvalidWorkingFilePathException(sourcePath);
			}
			if (!targetPath.IsValidWorkingFilePath(".tif"))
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

			using (var doc = new Doc())
			{
				doc.Read(sourcePath);

                // Rotated pages are flattened first so the rasteriser, which reads the crop box
                // below, sees upright geometry.
                FixRotatedPdf(doc);

                int pageCount = doc.PageCount;
				for (int i = 1; i <= pageCount; i++)
				{                    
                    // Render rect and rendering settings are set again on every page, because the
                    // rect must follow each page's crop box.
                    doc.PageNumber = i;
                    doc.Rect.String = doc.CropBox.String;
					// 204 by 196 dpi with 1-bit CCITT Group 3 and a Bitmap colour space give the
					// fine fax resolution. The bitmap colour space needs BitsPerChannel of 1.
					doc.Rendering.DotsPerInchX = 204;
					doc.Rendering.DotsPerInchY = 196;
					doc.Rendering.SaveCompression = XRendering.Compression.Ccitt3;
					doc.Rendering.BitsPerChannel = 1;
					doc.Rendering.ColorSpace = XRendering.ColorSpaceType.Bitmap;
					// The faxable TIFF flag is set on object 0, the document-level info.
					doc.SetInfo(0, "renderfaxabletiff", "1");
					doc.PageNumber = i;
					// The first page creates the file and later pages are appended as extra
					// frames. If page 1 appended, it could add to a stale file.
					doc.Rendering.SaveAppend = i != 1 ? true : false;
					doc.Rendering.DefaultHalftone = halfTone;
					doc.Rendering.Save(targetPath);
				}
			}
			// Reports success by whether the file exists afterwards. An empty document writes no
			// frames and returns false.
			return File.Exists(targetPath);
		}
		
		/// <summary>
		/// Convert a PDF byte array to a tiff byte array
		/// </summary>
		/// <param name="sourceData"></param>
		/// <param name="halfTone"></param>
		/// <returns></returns>
		public static byte[] ToFaxableTIFFBytes(byte[] sourceData, string halfTone = "ErrorDiffusion")
		{
			using (Doc doc = new Doc())
			using (MemoryStream ms = new MemoryStream())
			{
				doc.Read(sourceData);
                FixRotatedPdf(doc);

				int pageCount = doc.PageCount;
				for (int i = 1; i <= pageCount; i++)
				{                    
					// The render rect takes the current page's crop box, then the rendering
					// settings for a faxable TIFF follow.
					doc.PageNumber = i;
					doc.Rect.String = doc.CropBox.String;  // PDF TO FAXABLE CONVERSION REQUIRES THIS
					doc.Rendering.DotsPerInchX = 204;
					doc.Rendering.DotsPerInchY = 196;
					doc.Rendering.SaveCompression = XRendering.Compression.Ccitt3;
					doc.Rendering.BitsPerChannel = 1;
					doc.Rendering.ColorSpace = XRendering.ColorSpaceType.Bitmap;  // COLORSPACE Bitmap REQUIRES 1 BIT PER CHANNEL TO WORK                    
					doc.SetInfo(0, "renderfaxabletiff", "1");                         // THIS LINE REQUIRES THE XRendering.ColorSpace TO BE SET TO Bitma
					doc.PageNumber = i;
					doc.Rendering.SaveAppend = i != 1 ? true : false;
					doc.Rendering.DefaultHalftone = halfTone;    // PDF TO BITMAP REQUIRES ErrorDiffusion HERE OTHERWISE UGLY                   
					// The file name only picks the TIFF format; the output goes to the stream.
					doc.Rendering.Save("File.tif", ms);
				}

				return ms.ToArray();

			}
		}
		#endregion
		
		#region rotated pdfs
		/// <summary>
		/// Actually modifying the PDF files so that they are not rotated is pretty trival once you understand if. All you need to do is to add a layer
		/// to the document (page?) that contains a concatenation command (the cm command) which changes the coordinate system
		/// You also need to rotate any rectangles that change the coordinates (MediaBox:Rect, CropBox:Rect, etc...)
		///
		/// The result is a document that displays correctly in Acrobat and also renders correctly when used with ABCpdf.
		/// </summary>
		/// <param name="doc"></param>
		private static void FixRotatedPdf(Doc doc)
		{
			// Only pages at 90 or 270 are rewritten; 0 and 180 stay as they are.
			int pageCount = doc.PageCount;
			for (int i = 1; i <= pageCount; i++)
			{
				doc.PageNumber = i;
				Page page = doc.ObjectSoup[doc.Page] as Page;
				if (page != null)
				{
					if (page.Rotation == 90)
					{
						// A 90 degree /Rotate is cancelled by a 270 degree content transform, and
						// the reverse, so the page looks the same with Rotation reset to 0.
						RotateCurrentPage(doc, PageRotation.Degrees270);
						page.Rotation = 0;
					}
					else if (page.Rotation == 270)
					{
						RotateCurrentPage(doc, PageRotation.Degrees90);
						page.Rotation = 0;
					}

				}
			}
		}

		/// <summary>
		/// Perform the actual rotation work on the doc
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="rot"></param>
		private static void RotateCurrentPage(Doc doc, PageRotation rot)
		{
			// The width and height come from MediaBox, not CropBox, so the offsets in the matrix
			// use the full media size.
			double cropWidth = doc.MediaBox.Width;
			double cropHeight = doc.MediaBox.Height;

			string m = "";

			// A new top layer opens the q-cm save and transform, and layer 1 gets the closing Q.
			// This wraps all existing content in the transform.
			doc.Layer = doc.LayerCount + 1; // New layer
			switch (rot)
			{
				case PageRotation.Degrees90:
					// For rotation by 90 the matrix [0 1 -1 0 h 0] maps (x,y) to (h - y, x). With
					// h = 792, the point (0,0) goes to (792,0), which keeps the content in
					// positive space.
					m = string.Format(CultureInfo.InvariantCulture, "0 1 -1 0 {0:0.####} 0", cropHeight);
					break;
				case PageRotation.Degrees180:
					m = string.Format(CultureInfo.InvariantCulture, "-1 0 0 -1 {0:0.####} {0:0.####}", cropWidth);
					break;
				case PageRotation.Degrees270:
					// The matrix [0 -1 1 0 0 w] maps (x,y) to (y, w - x). With w = 612, the point
					// (0,0) goes to (0,612).
					m = string.Format(CultureInfo.InvariantCulture, "0 -1 1 0 0 {0:0.####}", cropWidth);
					break;
			}
			doc.SetInfo(doc.FillRect(), "stream", " q " + m + " cm ");
			doc.Layer = 1;
			doc.SetInfo(doc.FillRect(), "stream", " Q ");
			using (XTransform xt = new XTransform(m))
			{
				// Every page box is mapped with the same matrix so the boxes still frame the
				// rotated content. Boxes that are missing everywhere in the ancestry are skipped.
				foreach (string boxname in new string[] { "/MediaBox:Rect", "/CropBox:Rect", "/BleedBox:Rect", "/TrimBox:Rect", "/ArtBox:Rect" })
				{
					// The box may be inherited from a parent Pages node, so the value is found
					// before it is written onto the page itself.
					string inheritedValue = GetInheritedValue(doc, doc.Page, boxname);
					if (!string.IsNullOrEmpty(inheritedValue))
					{
						using (var rect = new XRect(inheritedValue))
						{
							var rectTrans = Transform(xt, rect);
							doc.SetInfo(doc.Page, boxname, rectTrans.String);
						}
					}
				}
			}
		}

		/// <summary>
		/// This is a general routine for getting a field from a dictionary if it exists, otherwise it searches
		/// its ancestors until it finds one, because most dictionaries inherit from their parent.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="id"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private static string GetInheritedValue(Doc doc, int id, string name)
		{
			string ret = "";
			// Walks up at most 99 levels, which stops looping on a cyclic /Parent chain. Returns
			// an empty string when nothing is found.
			for (int lp = 1; lp < 100; lp++)
			{
				ret = doc.GetInfo(id, name);
				if (ret.Length > 0)
				{
					break;
				}
				// A /Parent:Ref of 0 means there is no parent, so the walk ends at the root.
				id = doc.GetInfoInt(id, "/Parent:Ref");
				if (id == 0)
				{
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Use this general method to transform any rectangle using the matrix supplied
		/// </summary>
		/// <param name="xt"></param>
		/// <param name="rect"></param>
		/// <returns></returns>
		private static XRect Transform(XTransform xt, XRect rect)
		{
			double left = rect.Left, right = rect.Right, bottom = rect.Bottom, top = rect.Top;
			// Only two opposite corners are mapped. After a 90 degree turn left may exceed right,
			// and SetSides is given them as they come.
			TransformPoint(xt, ref left, ref bottom);
			TransformPoint(xt, ref right, ref top);
			rect.SetSides(left, bottom, right, top);
			return rect;
		}

		/// <summary>
		/// Document space point transformation
		/// </summary>
		/// <param name="xt"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		private static void TransformPoint(XTransform xt, ref double x, ref double y)
		{
			// PDF matrix [a b c d e f] gives x' = a*x + c*y + e and y' = b*x + d*y + f.
			double xnew = x * xt.Elements[0] + y * xt.Elements[2] + xt.Elements[4];
			double ynew = x * xt.Elements[1] + y * xt.Elements[3] + xt.Elements[5];
			x = xnew;
			y = ynew;
		}

		private enum PageRotation
		{
			Degrees90,
			Degrees180,
			Degrees270
		}
		#endregion

		#region image conversion
		/// <summary>
		/// Convert a PDF file to system.drawext.image object is in memory 
		/// </summary>
		/// <param name="sourcePath"></param>
		/// <param name="page"></param>
		/// <returns></returns>
		/// <exception cref="InvalidWorkingFilePathException">Invalid source path</exception>
		public static Image GetPageAsBitmap(string sourcePath, int page)
		{
			if (!sourcePath.IsValidWorkingFilePath(".pdf"))
			{
				throw new InvalidWorkingFilePathException(sourcePath);
			}
			Image bitmap;
			using (Doc doc = new Doc())
			{
				doc.Read(sourcePath);
				bitmap =  PdfDocument.GetPageAsBitmap(doc, page);
				doc.Clear();
			}
			return bitmap;
		}

		/// <summary>
		/// Convert a page of a PDF document to system.drawext.image object is in memory 
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="page"></param>
		/// <returns></returns>
		public static Image GetPageAsBitmap(Doc doc, int page)
		{
			// Pages past the end return null, while pages below 1 are not checked. The caller owns
			// the returned Image.
			if (page <= doc.PageCount)
			{
                // Renders at 125 dpi as JPEG for a preview.
                doc.Rendering.DotsPerInch = 125;
				using (var ms = new MemoryStream())
				{
					doc.PageNumber = page;
					doc.Rect.String = doc.CropBox.String;
					doc.Rendering.AntiAliasText = true;
					doc.Rendering.AntiAliasImages = true;
					doc.Rendering.DefaultHalftone = "ErrorDiffusion";
					doc.Rendering.Save("renderedPage.jpg", ms);
					// The stream is disposed when the using block ends, so the decoded image is
					// copied into a bitmap that does not depend on it.
					using (var img = Image.FromStream(ms))
					{
						return new Bitmap(img);
					}
				}
			}
			else
			{
				return null;
			}
		}

		#endregion
		
		#region parsing
		/// <summary>
		/// Extracts (or removes) specific pages from the source pdf document and creates a new target document
		/// </summary>
		/// <param name="sourcePath"></param>
		/// <param name="targetPath"></param>
		/// <param name="pageList">Integer array of the pages to extract</param>
		/// <returns>True On success</returns>
		/// <exception cref="InvalidPageRangeException">Thrown if one of the pages specified is less than 1 or more than the total pages in the document</exception>
		/// <param name="replaceTarget">True to delete the target file disk If it exists, otherwise fault</param>
		public static bool Parse(string sourcePath, string targetPath, int[] pageList, bool replaceTarget = true)
		{
			if (!sourcePath.IsValidWorkingFilePath(".pdf"))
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

			using (Doc sourceDoc = new Doc())
			{
				sourceDoc.Read(sourcePath);
				int totalSourcePages = sourceDoc.PageCount;

				// check requested file pages are within the document range
				for (int i = 0; i < pageList.Length; i++)
				{
					if (pageList[i] < 1 || pageList[i] > totalSourcePages)
					{
						throw new InvalidPageRangeException();
					}
				}

				using (Doc newDoc = new Doc())
				{
					// loop thru pages to copy and copy
					int pageCount = 0;
					for (int i = 0; i < pageList.Length; i++)
					{
						int copyPage = pageList[i];

						// The new Doc starts with one page, so only the second and later copies
						// add a page.
						if (++pageCount > 1)
						{
							int pageId = newDoc.AddPage();
							newDoc.Page = pageId;
						}

						newDoc.AddImageDoc(sourceDoc, copyPage);
						// The file is saved after every copied page, so it holds the document as
						// it was after the last save.
						newDoc.Save(targetPath);
					}
				}
			}

			return File.Exists(targetPath);
		}
		
		/// <summary>
		/// Parse a PDF
		/// </summary>
		/// <param name="sourcePath"></param>
		/// <param name="pageList"></param>
		/// <returns></returns>
		/// <exception cref="InvalidWorkingFilePathException"></exception>
		/// <exception cref="SourceFileNotFoundException"></exception>
		/// <exception cref="InvalidPageRangeException">Thrown if one of the pages specified is less than 1 or more than the total pages in the document</exception>
		public static byte[] Parse(string sourcePath, int[] pageList)
		{
			if (!sourcePath.IsValidWorkingFilePath(".pdf"))
			{
				throw new InvalidWorkingFilePathException(sourcePath);
			}
			if(!File.Exists(sourcePath))
			{
				throw new SourceFileNotFoundException();
			}

			using (Doc sourceDoc = new Doc())
			{
				sourceDoc.Read(sourcePath);
				int totalSourcePages = sourceDoc.PageCount;

				// check requested file pages are within the document range
				for (int i = 0; i < pageList.Length; i++)
				{
					if (pageList[i] < 1 || pageList[i] > totalSourcePages)
					{
						throw new InvalidPageRangeException();
					}
				}

				using (Doc newDoc = new Doc())
				{

					// loop thru pages to copy and copy
					int pageCount = 0;
					for (int i = 0; i < pageList.Length; i++)
					{
						int copyPage = pageList[i];

						if (++pageCount > 1)
						{
							int pageId = newDoc.AddPage();
							newDoc.Page = pageId;
						}
						newDoc.AddImageDoc(sourceDoc, copyPage);
					}

					using (var ms = new MemoryStream())
					{
						newDoc.Save(ms);
						return ms.ToArray();
					}

				}
				
			}
		}

		public static byte[] Parse(byte[] sourceFileBytes, int[] pageList)
		{
			using (Doc sourceDoc = new Doc())
			{
				sourceDoc.Read(sourceFileBytes);
				int totalSourcePages = sourceDoc.PageCount;

				// check requested file pages are within the document range
				for (int i = 0; i < pageList.Length; i++)
				{
					if (pageList[i] < 1 || pageList[i] > totalSourcePages)
					{
						throw new InvalidPageRangeException();
					}
				}

				using (Doc newDoc = new Doc())
				{

					// loop thru pages to copy and copy
					int pageCount = 0;
					for (int i = 0; i < pageList.Length; i++)
					{
						int copyPage = pageList[i];

						if (++pageCount > 1)
						{
							int pageId = newDoc.AddPage();
							newDoc.Page = pageId;
						}
						newDoc.AddImageDoc(sourceDoc, copyPage);
					}
					using (var ms = new MemoryStream())
					{
						newDoc.Save(ms);
						return ms.ToArray();
					}
				}

			}
		}
		#endregion
		
		#region extracting / combining
		/// <summary>
		/// Appends file list to the target file
		/// </summary>
		/// <param name="fileList"></param>
		/// <param name="targetPath"></param>
		/// <param name="replaceTarget"></param>
		/// <returns></returns>
		/// <exception cref="SourceFileNotFoundException"></exception>
		/// <exception cref="InvalidWorkingFilePathException"></exception>
		/// <exception cref="InvalidTargetFilePathException"></exception>
		/// <exception cref="TargetFileAccessDeniedException"></exception>
		/// <exception cref="TargetFileExistsException"></exception>
		public static bool Append(String[] fileList, string targetPath, bool replaceTarget = true)
		{
			// An empty list has no base document, so it is reported as a missing source.
			if (!fileList.Any())
			{
				throw new SourceFileNotFoundException();
			}

			if (!targetPath.IsValidWorkingFilePath(".pdf"))
			{
				throw new InvalidWorkingFilePathException(targetPath);
			}

			foreach (string file in fileList)
			{
				if (!file.IsValidWorkingFilePath(".pdf"))
				{
					throw new InvalidWorkingFilePathException(file);
				}
				if (!File.Exists(file))
				{
					throw new SourceFileNotFoundException();
				}

				// The target must not appear among the sources, because it is deleted before the
				// merge.
				if (file.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
				{
					throw new InvalidTargetFilePathException();
				}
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

			using (Doc doc = new Doc())
			{
				String sourcePath = fileList[0];
				// The first file becomes the base, and the rest are appended in list order.
				doc.Read(sourcePath);  // get the target document

				// take every other document (no need to pick up the first one again, that would duplicate pages)
				for (int i = 1; i < fileList.Length; i++)
				{
					sourcePath = fileList[i];
					using (Doc source = new Doc())
					{
						source.Read(sourcePath);

						doc.Append(source); // append the source file to the target
						source.Clear();
					}
				}
				doc.Save(targetPath);
				doc.Clear();
			}

			return File.Exists(targetPath);
		}

		public static byte[] Append(List<byte[]> fileData)
		{
			using (Doc doc = new Doc())
			{
                // FirstOrDefault gives null on an empty list, which goes straight into Read.
                doc.Read(fileData.FirstOrDefault());

				// take every other document (no need to pick up the first one again, that would duplicate pages)
				int currentFile = 0;
				foreach (byte[] file in fileData)
				{
					if (currentFile != 0)
					{
						using (Doc source = new Doc())
						{
							source.Read(file);

							doc.Append(source); // append the source file to the target
							source.Clear();
						}
					}
					currentFile++;
				}
				using (var ms = new MemoryStream())
				{
					doc.Save(ms);
					var saveArray = ms.ToArray();
					doc.Clear();
					return saveArray;
				}

			}
		}
		#endregion
		
	}
}
