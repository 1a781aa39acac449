// Stands for ABCpdf 12's object layer (WebSupergoo.ABCpdf12.Objects): the Doc's objects by ID, a
// page's rotation and a form field, with the members the parts call, over PDFsharp dictionaries.
using System.Linq;
using PdfSharp.Pdf;
using WebSupergoo.ABCpdf12.Atoms;

namespace WebSupergoo.ABCpdf12.Objects
{
	public class ObjectSoup
	{
		private readonly Doc _doc;

		internal ObjectSoup(Doc doc)
		{
			_doc = doc;
		}

		/// <summary>The object with this ID: a Page for a page dictionary; null when there is none.</summary>
		public IndirectObject this[int id]
		{
			get
			{
				var dictionary = _doc.GetObject(id) as PdfDictionary;
				if (dictionary == null)
				{
					return null;
				}
				return dictionary.Elements.GetName("/Type") == "/Page" ? new Page(_doc, dictionary) : new IndirectObject(_doc, dictionary);
			}
		}
	}

	public class IndirectObject
	{
		internal IndirectObject(Doc doc, PdfDictionary dictionary)
		{
			Doc = doc;
			Dictionary = dictionary;
		}

		internal Doc Doc { get; }
		internal PdfDictionary Dictionary { get; }

		public int ID => Dictionary.Reference.ObjectNumber;
	}

	public class Page : IndirectObject
	{
		internal Page(Doc doc, PdfDictionary dictionary) : base(doc, dictionary)
		{
		}

		/// <summary>The page's own /Rotate, in degrees.</summary>
		public int Rotation
		{
			get { return Dictionary.Elements.GetInteger("/Rotate"); }
			set
			{
				Dictionary.Elements.SetInteger("/Rotate", value);
				Doc.Touch();
			}
		}
	}

	public class Field : IndirectObject
	{
		internal Field(Doc doc, PdfDictionary dictionary) : base(doc, dictionary)
		{
		}

		/// <summary>The field's /V as text.</summary>
		public string Value
		{
			get { return Atom.Get(Dictionary, "/V:Text"); }
			set
			{
				Dictionary.Elements["/V"] = new PdfString(value ?? "");
				Doc.Touch();
			}
		}

		/// <summary>Makes the page of the field's first widget current and its rect the Doc's Rect.</summary>
		public void Focus()
		{
			var widget = XForm.Widgets(Dictionary).First();
			int page = XForm.PageOf(Doc, widget);
			if (page > 0)
			{
				Doc.PageNumber = page;
			}
			Doc.Rect.String = Atom.Get(widget, "/Rect:Rect");
		}
	}
}
