// Stands for the value side of ABCpdf 12's Atoms (WebSupergoo.ABCpdf12.Atoms): reads and writes one
// dictionary entry named as "/Key:Type" (Num, Text, Rect, Ref), for Doc.GetInfo and Doc.SetInfo.
using System;
using System.Globalization;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using XPoint = PdfSharp.Drawing.XPoint;

namespace WebSupergoo.ABCpdf12.Atoms
{
	internal static class Atom
	{
		internal static string Get(PdfDictionary dictionary, string path)
		{
			string key, type;
			Split(path, out key, out type);
			var item = dictionary?.Elements[key];
			if (item is PdfReference reference)
			{
				if (type == "Ref")
				{
					return reference.ObjectNumber.ToString(CultureInfo.InvariantCulture);
				}
				item = reference.Value;
			}
			switch (item)
			{
				case null:
					return "";
				case PdfInteger integer:
					return integer.Value.ToString(CultureInfo.InvariantCulture);
				case PdfReal real:
					return real.Value.ToString(CultureInfo.InvariantCulture);
				case PdfRectangle rectangle:
					return XRect.Format(rectangle.X1, rectangle.Y1, rectangle.X2, rectangle.Y2);
				case PdfArray array:
					return XRect.Format(array.Elements.Select(e => e is PdfInteger i ? i.Value : ((PdfReal)e).Value).ToArray());
				case PdfString text:
					return text.Value;
				default:
					return item.ToString();
			}
		}

		internal static void Set(PdfDocument pdf, PdfDictionary dictionary, string path, string value)
		{
			string key, type;
			Split(path, out key, out type);
			switch (type)
			{
				case "Num":
					if (value.Length == 0)
					{
						// An empty number, GetInfo's answer for a missing entry, leaves the entry out.
						dictionary.Elements.Remove(key);
						break;
					}
					int integer;
					dictionary.Elements[key] = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer)
						? new PdfInteger(integer)
						: (PdfItem)new PdfReal(double.Parse(value, CultureInfo.InvariantCulture));
					break;
				case "Text":
					dictionary.Elements[key] = new PdfString(value);
					break;
				case "Rect":
					var rect = new XRect(value);
					dictionary.Elements[key] = new PdfRectangle(new XPoint(rect.Left, rect.Bottom), new XPoint(rect.Right, rect.Top));
					break;
				case "Ref":
					int id = int.Parse(value, CultureInfo.InvariantCulture);
					dictionary.Elements[key] = pdf.Internals.AllObjects.First(o => o.Reference != null && o.Reference.ObjectNumber == id).Reference;
					break;
				// Any type other than Num, Text, Rect or Ref throws in this stub, whereas ABCpdf's
				// SetInfo also handles other entry types such as Name and Bool.
				default:
					throw new NotSupportedException("Entry type not handled: " + path);
			}
		}

		private static void Split(string path, out string key, out string type)
		{
			int colon = path.LastIndexOf(':');
			key = colon < 0 ? path : path.Substring(0, colon);
			type = colon < 0 ? "" : path.Substring(colon + 1);
		}
	}
}
