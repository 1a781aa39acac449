// Stands for ABCpdf 12's XForm (WebSupergoo.ABCpdf12): the AcroForm of a Doc, its field names,
// its fields by name, and Stamp, which draws each field's value into the page and removes the
// fields, so the saved PDF has no editable fields left.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using WebSupergoo.ABCpdf12.Atoms;
using WebSupergoo.ABCpdf12.Objects;

namespace WebSupergoo.ABCpdf12
{
	public class XForm
	{
		private readonly Doc _doc;

		internal XForm(Doc doc)
		{
			_doc = doc;
		}

		/// <summary>Full names ("parent.child") of the fields that hold values.</summary>
		public string[] GetFieldNames()
		{
			return Fields().Select(f => f.Key).ToArray();
		}

		public Field this[string name]
		{
			get
			{
				var field = Fields().FirstOrDefault(f => f.Key == name);
				return field.Value == null ? null : new Field(_doc, field.Value);
			}
		}

		/// <summary>Draws each field's value into its widgets' rects (aligned by /Q) and removes the form.</summary>
		public void Stamp()
		{
			var acroForm = AcroForm;
			if (acroForm == null)
			{
				return;
			}
			int current = _doc.PageNumber;
			foreach (var field in Fields().Select(f => f.Value))
			{
				var size = Regex.Match(Atom.Get(field, "/DA:Text") + " " + Atom.Get(acroForm, "/DA:Text"), @"([\d.]+)\s+Tf");
				double fontSize = size.Success ? double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
				bool multiline = (field.Elements.GetInteger("/Ff") & 4096) != 0;
				foreach (var widget in Widgets(field).ToList())
				{
					int page = PageOf(_doc, widget);
					if (page == 0)
					{
						continue;
					}
					_doc.PageNumber = page;
					string rest;
					_doc.AddTextArea(Atom.Get(field, "/V:Text"), new XRect(Atom.Get(widget, "/Rect:Rect")), fontSize > 0 ? fontSize : 10,
						field.Elements.GetInteger("/Q") / 2.0, multiline ? 0 : 0.5, out rest);
					var annots = _doc.Pdf.Pages[page - 1].Elements.GetArray("/Annots").Elements;
					annots.RemoveAt(annots.ToList().FindIndex(a => a is PdfReference r && r.Value == widget));
				}
			}
			_doc.Pdf.Internals.Catalog.Elements.Remove("/AcroForm");
			_doc.Touch();
			if (current > 0)
			{
				_doc.PageNumber = current;
			}
		}

		private PdfDictionary AcroForm => _doc.Pdf.Internals.Catalog.Elements.GetDictionary("/AcroForm");

		/// <summary>The terminal fields by full name.</summary>
		private IEnumerable<KeyValuePair<string, PdfDictionary>> Fields()
		{
			var fields = AcroForm?.Elements.GetArray("/Fields");
			return fields == null ? Enumerable.Empty<KeyValuePair<string, PdfDictionary>>() : Fields(Dictionaries(fields), "");
		}

		private static IEnumerable<KeyValuePair<string, PdfDictionary>> Fields(IEnumerable<PdfDictionary> fields, string parent)
		{
			foreach (var field in fields)
			{
				var partial = Atom.Get(field, "/T:Text");
				var name = parent.Length == 0 ? partial : parent + "." + partial;
				var kids = field.Elements.GetArray("/Kids");
				// Kids with a name are fields of their own; kids without one are widgets.
				var subFields = kids == null ? new List<PdfDictionary>() : Dictionaries(kids).Where(k => k.Elements.ContainsKey("/T")).ToList();
				if (subFields.Count == 0)
				{
					yield return new KeyValuePair<string, PdfDictionary>(name, field);
				}
				foreach (var sub in Fields(subFields, name))
				{
					yield return sub;
				}
			}
		}

		private static IEnumerable<PdfDictionary> Dictionaries(PdfArray array)
		{
			return array.Elements.Select(e => (PdfDictionary)(e is PdfReference r ? r.Value : e));
		}

		/// <summary>The field itself when it is its own widget, else its widget kids.</summary>
		internal static IEnumerable<PdfDictionary> Widgets(PdfDictionary field)
		{
			if (field.Elements.ContainsKey("/Rect"))
			{
				return new[] { field };
			}
			var kids = field.Elements.GetArray("/Kids");
			return kids == null ? Enumerable.Empty<PdfDictionary>() : Dictionaries(kids);
		}

		/// <summary>The number of the page whose /Annots holds the widget, 0 when none does.</summary>
		internal static int PageOf(Doc doc, PdfDictionary widget)
		{
			for (int i = 0; i < doc.PageCount; i++)
			{
				var annots = doc.Pdf.Pages[i].Elements.GetArray("/Annots");
				if (annots != null && annots.Elements.OfType<PdfReference>().Any(r => r.Value == widget))
				{
					return i + 1;
				}
			}
			return 0;
		}
	}
}
