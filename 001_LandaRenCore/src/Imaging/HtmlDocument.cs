using System;
using System.IO;
using WebSupergoo.ABCpdf12;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Imaging
{
    /// <summary>
    /// Html document abstraction wrapper for ABCpdf (https://www.websupergoo.com/abcpdf-9/).
    /// </summary>
    public static class HtmlDocument
    {
        /// <summary>
        /// Converts an html document to a pdf.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="replaceTarget">if set to <c>true</c> will replace existing target PDF path.</param>
        /// <param name="includeInset">if set to <c>true</c> include inset.</param>
        /// <param name="includeMultiplePages">if set to <c>true</c> include multiple pages.</param>
        /// <returns>
        /// True when conversion succeeds.
        /// </returns>
        /// <exception cref="LandaRen.Core.Imaging.Exceptions.InvalidWorkingFilePathException">Source and target paths must include .pdf and one of the following extensions: .html, or .htm. -- <paramref name="sourcePath" /></exception>
        /// <exception cref="LandaRen.Core.Imaging.Exceptions.InvalidWorkingFilePathException">Source and target paths must include .pdf and one of the following extensions: .html, or .htm. -- <paramref name="targetPath"/></exception>
        public static bool ToPDF(
            string sourcePath,
            string targetPath,
            bool replaceTarget = true,
            bool includeInset = false,
            bool includeMultiplePages = false)
        {
            // Only .html or .htm sources are accepted; the target must then end in .pdf.
            if (!sourcePath.IsValidWorkingFilePath(".html") &&
                !sourcePath.IsValidWorkingFilePath(".htm"))
            {
                throw new Exceptions.InvalidWorkingFilePathException(sourcePath);
            }

            if (!targetPath.IsValidWorkingFilePath(".pdf"))
            {
                throw new Exceptions.InvalidWorkingFilePathException(targetPath);
            }

            if (sourcePath.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exceptions.SourceTargetPathConflictException();
            }

            if (!File.Exists(sourcePath))
            {
                throw new Exceptions.SourceFileNotFoundException();
            }

            // As with images, replacement deletes the old target up front, so a failed conversion
            // leaves no target file.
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
                // The whole file is read as text and rendered from memory, so relative links in
                // the HTML have no file location to resolve against.
                var html = File.ReadAllText(sourcePath);

                if (includeInset)
                {
                    // Shrinks the drawing rectangle by 20 units on each axis; it must be set
                    // before AddHtml because later pages reuse the same rectangle.
                    doc.Rect.Inset(20.0, 20.0);
                }

                // Without includeMultiplePages only the first page of content is kept and any
                // overflow is dropped.
                var outputPage = doc.AddHtml(html);

                if (includeMultiplePages)
                {
                    // Each pass adds a page and continues the same chain until nothing more is
                    // chainable, so the page count follows content length.
                    while (true)
                    {
                        if (!doc.Chainable(outputPage))
                        {
                            break;
                        }

                        doc.Page = doc.AddPage();

                        // An empty string continues the existing chain rather than adding new
                        // HTML.
                        outputPage = doc.AddHtml("", outputPage);
                    }
                }

                doc.Save(targetPath);
                doc.Clear();
            }

            return File.Exists(targetPath);
        }
    }
}
