/*
 * Converts a plain-text file into a PDF at a target path, after checking both paths, that they
 * differ, that the source exists and how an existing target is handled. The text is either placed
 * once on a single page or flowed as HTML across as many added pages as it needs.
 */
#region usings
using System;
using System.IO;
using WebSupergoo.ABCpdf12;
using LandaRen.Core.Imaging.Exceptions;
using LandaRen.Core.Utilities;
#endregion

namespace LandaRen.Core.Imaging
{
	public static class TextDocument
	{
		public static bool ToPDF(string sourcePath, string targetPath, bool replaceTarget = true, bool includeInset = false, bool includeMultiplePages = false)
		{
			if (!sourcePath.IsValidWorkingFilePath(".txt"))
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

			using (Doc doc = new Doc())
			{
				var content = File.ReadAllText(sourcePath);
				if (includeInset)
				{
					// Pulls the drawing rectangle in by 20 units on each axis, giving a margin
					// around the text.
					doc.Rect.Inset(20.0, 20.0);
				}

				if (includeMultiplePages)
				{
					// Wrapping in <p> makes the text render as HTML; the content is encoded so
					// it appears as written, with its line breaks kept.
					int chainId = doc.AddHtml("<p>" + System.Net.WebUtility.HtmlEncode(content).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br>") + "</p>");
					// Each pass adds a page and continues the same chain into it, until Chainable
					// reports no text left over.
					while (true)
					{
						if (!doc.Chainable(chainId))
						{
							break;
						}
						doc.Page = doc.AddPage();
						chainId = doc.AddHtml("", chainId);
					}
				}
				else
				{
					// Places the text once in the current rectangle; no follow-on pages are added.
					doc.AddText(content);
				}

				doc.Save(targetPath);
				doc.Clear();
			}

			return File.Exists(targetPath);
		}
	}
}
