using System;
using System.IO;
using WebSupergoo.ABCpdf12;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Imaging
{
    /// <summary>
    /// Bitmap image document abstraction wrapper for ABCpdf (https://www.websupergoo.com/abcpdf-9/).
    /// </summary>
    public static class BitmapDocument
    {
        /// <summary>
        /// Converts a bitmap document to a pdf.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="replaceTarget">if set to <c>true</c> will replace existing target PDF path.</param>
        /// <returns>True when conversion succeeds.</returns>
        /// <exception cref="LandaRen.Core.Imaging.Exceptions.InvalidWorkingFilePathException">Source and target paths must include .pdf and one of the following extensions: .jpg, .jpeg, .bmp, .png.　--　<paramref name="sourcePath" /></exception>
        /// <exception cref="LandaRen.Core.Imaging.Exceptions.InvalidWorkingFilePathException">Source and target paths must include .pdf and one of the following extensions: .jpg, .jpeg, .bmp, .png. -- <paramref name="targetPath"/></exception>
        public static bool ToPDF(string sourcePath, string targetPath, bool replaceTarget = true)
        {
            // The source must carry one of the four image extensions; the target check follows, so
            // a bad source is reported first.
            if (!sourcePath.IsValidWorkingFilePath(".jpg") &&
                !sourcePath.IsValidWorkingFilePath(".jpeg") &&
                !sourcePath.IsValidWorkingFilePath(".bmp") &&
                !sourcePath.IsValidWorkingFilePath(".png"))
            {
                throw new Exceptions.InvalidWorkingFilePathException(sourcePath);
            }

            if (!targetPath.IsValidWorkingFilePath(".pdf"))
            {
                throw new Exceptions.InvalidWorkingFilePathException(targetPath);
            }

            // Comparison ignores case and is on the text only, so two differently written paths to
            // one file are not caught here.
            if (sourcePath.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exceptions.SourceTargetPathConflictException();
            }

            if (!File.Exists(sourcePath))
            {
                throw new Exceptions.SourceFileNotFoundException();
            }

            // The existing target is removed before conversion starts; if conversion then fails,
            // the old file is already gone.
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
                        // Any delete failure, not just a permission one, is reported as access
                        // denied and the cause is dropped.
                        throw new Exceptions.TargetFileAccessDeniedException();
                    }
                }
                else
                {
                    throw new Exceptions.TargetFileExistsException();
                }
            }

            using (var doc = new Doc())
            {
                using (var image = new XImage())
                {
                    image.SetFile(sourcePath);
                    // Only the first frame of a multi-frame image is placed.
                    image.Frame = 1;

                    // The page size is taken from the image bounds, so the PDF page matches the
                    // image dimensions exactly.
                    doc.MediaBox.String = image.BoundingBox.String;
                    doc.Rect.String = doc.MediaBox.String;

                    // False means the image is not transparency-masked on placement.
                    doc.AddImageObject(image, false);
                    doc.Save(targetPath);
                    doc.Clear();
                    image.Clear();
                }
            }

            // Success is judged only by the target file existing after Save.
            return File.Exists(targetPath);
        }
    }
}
