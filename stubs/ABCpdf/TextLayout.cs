// Stands for ABCpdf 12's HTML layout (AddHtml, AddImageHtml, AddTextStyled): HTML layout is a
// renderer, so this is a plain stand-in that keeps the HTML's text content (block tags and <br>
// become line breaks) and lays it out as plain wrapped lines.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace WebSupergoo.ABCpdf12
{
	internal static class TextLayout
	{
		internal static string HtmlToText(string html)
		{
			var text = Regex.Replace(html ?? "", @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace(text, @"\s+", " ");
			text = Regex.Replace(text, @"<br\s*/?>|</?(p|div|h[1-6]|tr|li|table|ul|ol)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
			return Regex.Replace(text, @" *\n *", "\n").Trim(' ');
		}

		/// <summary>Breaks text into lines no wider than <paramref name="width"/>, at spaces where it can.</summary>
		internal static List<string> Wrap(string text, double width, Func<string, double> measure)
		{
			var lines = new List<string>();
			foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
			{
				var line = "";
				foreach (var word in paragraph.Split(' '))
				{
					var longer = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && measure(longer) > width)
					{
						lines.Add(line);
						line = word;
					}
					else
					{
						line = longer;
					}
				}
				lines.Add(line);
			}
			return lines;
		}
	}
}
