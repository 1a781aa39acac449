// Stands for ABCpdf 12's Doc (WebSupergoo.ABCpdf12, commercial, not served): the members the parts
// call, handing the PDF work on to PDFsharp. Pages are numbered from 1; object IDs are PDF object
// numbers. Drawing onto a Doc that has no page yet adds one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Fonts;
using WebSupergoo.ABCpdf12.Atoms;
using WebSupergoo.ABCpdf12.Objects;
using XFont = PdfSharp.Drawing.XFont;
using XFontStyleEx = PdfSharp.Drawing.XFontStyleEx;
using XGraphics = PdfSharp.Drawing.XGraphics;
using XGraphicsPdfPageOptions = PdfSharp.Drawing.XGraphicsPdfPageOptions;
using XPdfForm = PdfSharp.Drawing.XPdfForm;
using XPoint = PdfSharp.Drawing.XPoint;
using XSolidBrush = PdfSharp.Drawing.XSolidBrush;
using XStringFormats = PdfSharp.Drawing.XStringFormats;
using PdfImage = PdfSharp.Drawing.XImage;
using PdfColor = PdfSharp.Drawing.XColor;

namespace WebSupergoo.ABCpdf12
{
	public class Doc : IDisposable
	{
		private const string LetterBox = "0 0 612 792";

		private PdfDocument _pdf;
		private byte[] _bytes;       // the document as last read or saved; null once it changes
		private XPdfForm _form;      // _bytes as a source for AddImageDoc
		private int _pageNumber;     // 0 while there is no page
		private int _infoId;         // the object set as the trailer's /Info
		private readonly Dictionary<int, string> _chains = new Dictionary<int, string>();

		static Doc()
		{
			if (GlobalFontSettings.FontResolver == null)
			{
				GlobalFontSettings.FontResolver = new DejaVuFontResolver();
			}
		}

		public Doc()
		{
			MediaBox = new XRect(this, LetterBox);
			Rect = new XRect(this, LetterBox);
			Rendering = new XRendering(this);
			Clear();
		}

		public XRect MediaBox { get; }
		public XRect Rect { get; }
		public XRect CropBox => new XRect(PageBox("/CropBox") ?? PageBox("/MediaBox") ?? MediaBox.String);
		public bool TopDown { get; set; }
		public double FontSize { get; set; } = 10;
		public XColor Color { get; } = new XColor();
		public XTextStyle TextStyle { get; } = new XTextStyle();
		public XHtmlOptions HtmlOptions { get; } = new XHtmlOptions();
		public XEncryption Encryption { get; } = new XEncryption();
		public XRendering Rendering { get; }
		public XForm Form => new XForm(this);
		public ObjectSoup ObjectSoup => new ObjectSoup(this);
		public int Layer { get; set; } = 1;
		public int LayerCount => CurrentPage == null ? 0 : CurrentPage.Contents.Elements.Count;

		internal bool FaxableTiff { get; private set; }
		internal PdfDocument Pdf => _pdf;

		public int PageCount => _pdf.PageCount;

		public int PageNumber
		{
			get { return _pageNumber; }
			set
			{
				if (value < 1 || value > PageCount)
				{
					throw new ArgumentOutOfRangeException(nameof(PageNumber), value, "No such page.");
				}
				_pageNumber = value;
				MediaBox.String = PageBox("/MediaBox") ?? LetterBox;
			}
		}

		/// <summary>The object ID of the current page, 0 when there is none.</summary>
		public int Page
		{
			get { return CurrentPage == null ? 0 : CurrentPage.Reference.ObjectNumber; }
			set
			{
				for (int i = 0; i < PageCount; i++)
				{
					if (_pdf.Pages[i].Reference.ObjectNumber == value)
					{
						PageNumber = i + 1;
						return;
					}
				}
				throw new ArgumentException("No page has the ID " + value + ".", nameof(Page));
			}
		}

		internal PdfPage CurrentPage => _pageNumber == 0 ? null : _pdf.Pages[_pageNumber - 1];

		public void Read(string path)
		{
			Read(File.ReadAllBytes(path));
		}

		public void Read(byte[] data)
		{
			PdfDocument pdf;
			try
			{
				pdf = PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Modify);
			}
			catch (PdfReaderException)
			{
				// Only the owner password allows changes; such a file can still be counted,
				// drawn from and appended.
				pdf = PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Import);
			}
			Clear();
			_pdf = pdf;
			_bytes = data;
			if (PageCount > 0)
			{
				PageNumber = 1;
			}
			Rect.String = MediaBox.String;
		}

		public void Save(string path)
		{
			File.WriteAllBytes(path, Output());
		}

		public void Save(Stream stream)
		{
			var bytes = Output();
			stream.Write(bytes, 0, bytes.Length);
		}

		public void Clear()
		{
			_pdf = new PdfDocument();
			Touch();
			_pageNumber = 0;
			_infoId = 0;
			_chains.Clear();
			FaxableTiff = false;
			MediaBox.String = LetterBox;
			Rect.String = LetterBox;
		}

		public void Dispose()
		{
			// The pages stay readable (PageCount); only the cached source copy is let go.
			Touch();
		}

		/// <summary>Adds a page of MediaBox size at the end; it becomes current only when there was none.</summary>
		public int AddPage()
		{
			var page = _pdf.AddPage();
			page.MediaBox = Rectangle(MediaBox);
			if (_pageNumber == 0)
			{
				_pageNumber = PageCount;
			}
			Touch();
			return page.Reference.ObjectNumber;
		}

		public void Append(Doc doc)
		{
			var source = PdfReader.Open(new MemoryStream(doc.Snapshot()), PdfDocumentOpenMode.Import);
			foreach (var page in source.Pages)
			{
				_pdf.AddPage(page);
			}
			Touch();
		}

		/// <summary>Draws page <paramref name="page"/> of <paramref name="doc"/> into the rect (Rect when null).</summary>
		public int AddImageDoc(Doc doc, int page, XRect rect = null)
		{
			var form = doc.AsForm();
			form.PageNumber = page;
			return Draw(rect ?? Rect, (gfx, area) => gfx.DrawImage(form, area));
		}

		public int AddImageObject(XImage image, bool transparent)
		{
			using (var bitmap = image.GetBitmap())
			{
				return AddImageBitmap(bitmap, transparent);
			}
		}

		public int AddImage(Bitmap image)
		{
			return AddImageBitmap(image, false);
		}

		public int AddImageBitmap(Bitmap bitmap, bool transparent)
		{
			using (var png = new MemoryStream())
			{
				if (transparent)
				{
					bitmap.Save(png, ImageFormat.Png);
				}
				else
				{
					using (var opaque = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb))
					{
						using (var g = Graphics.FromImage(opaque))
						{
							g.Clear(System.Drawing.Color.White);
							g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
						}
						opaque.Save(png, ImageFormat.Png);
					}
				}
				png.Position = 0;
				var image = PdfImage.FromStream(png);
				return Draw(Rect, (gfx, area) => gfx.DrawImage(image, area));
			}
		}

		public int AddText(string text)
		{
			string rest;
			return AddTextArea(text, Rect, FontSize, TextStyle.HPos, TextStyle.VPos, out rest);
		}

		public int AddTextStyled(string styledText)
		{
			return AddHtml(styledText);
		}

		public int AddHtml(string html)
		{
			return AddHtml(html, 0);
		}

		/// <summary>Adds the HTML's text to the chain <paramref name="chainId"/> (0 starts a new one) and lays out what it holds.</summary>
		public int AddHtml(string html, int chainId)
		{
			string rest;
			_chains.TryGetValue(chainId, out rest);
			_chains.Remove(chainId);
			var text = (rest ?? "") + TextLayout.HtmlToText(html);
			int id = AddTextArea(text, Rect, FontSize, TextStyle.HPos, TextStyle.VPos, out rest);
			_chains[id] = rest;
			return id;
		}

		public int AddImageHtml(string html)
		{
			return AddHtml(html);
		}

		public int AddImageToChain(int chainId)
		{
			return AddHtml("", chainId);
		}

		/// <summary>True while the chain still holds text that did not fit.</summary>
		public bool Chainable(int chainId)
		{
			string rest;
			return _chains.TryGetValue(chainId, out rest) && rest.Length > 0;
		}

		public int FillRect()
		{
			return AddContent(Color.Operators("rg") + " " + PdfArea(Rect) + " re f");
		}

		public int FrameRect()
		{
			return AddContent(Color.Operators("RG") + " " + PdfArea(Rect) + " re S");
		}

		/// <summary>Joins the current page's layers into one content stream.</summary>
		public void Flatten()
		{
			CurrentPage.Contents.CreateSingleContent();
			Touch();
		}

		public int AddObject(string text)
		{
			if (text.Trim() != "<< >>")
			{
				throw new NotSupportedException("Only an empty dictionary can be added here.");
			}
			var dictionary = new PdfDictionary(_pdf);
			_pdf.Internals.AddObject(dictionary);
			Touch();
			return dictionary.Reference.ObjectNumber;
		}

		/// <summary>
		/// Sets a value: ID -1 is the trailer (only /Info:Ref), 0 the document settings
		/// (renderfaxabletiff), "stream" the object's stream data, else "/Key:Type" on the object.
		/// </summary>
		public void SetInfo(int id, string type, string value)
		{
			if (id == -1 && type == "/Info:Ref")
			{
				_infoId = int.Parse(value);
			}
			else if (id == 0 && type == "renderfaxabletiff")
			{
				FaxableTiff = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
			}
			else if (type == "stream")
			{
				var dictionary = (PdfDictionary)GetObject(id);
				dictionary.Elements.Remove("/Filter");
				dictionary.Elements.Remove("/DecodeParms");
				var data = Encoding.ASCII.GetBytes(value);
				if (dictionary.Stream == null)
				{
					dictionary.CreateStream(data);
				}
				else
				{
					dictionary.Stream.Value = data;
				}
			}
			else
			{
				Atom.Set(_pdf, (PdfDictionary)GetObject(id), type, value);
			}
			Touch();
		}

		/// <summary>"/Key:Type" of the object, or an empty string when it has no such entry.</summary>
		public string GetInfo(int id, string type)
		{
			return Atom.Get(GetObject(id) as PdfDictionary, type);
		}

		public int GetInfoInt(int id, string type)
		{
			int result;
			return int.TryParse(GetInfo(id, type), out result) ? result : 0;
		}

		internal PdfObject GetObject(int id)
		{
			return _pdf.Internals.AllObjects.FirstOrDefault(o => o.Reference != null && o.Reference.ObjectNumber == id);
		}

		internal void Touch()
		{
			_bytes = null;
			_form = null;
		}

		/// <summary>
		/// The document as PDF bytes. PDFsharp writes a document only once, so the written copy
		/// is read back to go on working.
		/// </summary>
		internal byte[] Snapshot()
		{
			if (_bytes != null)
			{
				return _bytes;
			}
			if (_infoId != 0 && GetObject(_infoId) is PdfDictionary info)
			{
				foreach (var key in info.Elements.Keys)
				{
					_pdf.Info.Elements[key] = info.Elements[key];
				}
			}
			var ms = new MemoryStream();
			_pdf.Save(ms);
			var bytes = ms.ToArray();
			_pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
			_infoId = 0;
			_bytes = bytes;
			return bytes;
		}

		private byte[] Output()
		{
			var bytes = Snapshot();
			if (Encryption.Type == 0)
			{
				return bytes;
			}
			var copy = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
			Encryption.Apply(copy);
			using (var ms = new MemoryStream())
			{
				copy.Save(ms);
				return ms.ToArray();
			}
		}

		private XPdfForm AsForm()
		{
			return _form ?? (_form = XPdfForm.FromStream(new MemoryStream(Snapshot())));
		}

		private PdfPage PageToDraw()
		{
			if (_pageNumber == 0)
			{
				AddPage();
			}
			return CurrentPage;
		}

		/// <summary>Lays text out in a rect of the current page; what does not fit comes back in rest.</summary>
		internal int AddTextArea(string text, XRect rect, double size, double hPos, double vPos, out string rest)
		{
			var font = new XFont("DejaVu Sans", size, TextStyle.Underline ? XFontStyleEx.Underline : XFontStyleEx.Regular);
			var brush = new XSolidBrush(PdfColor.FromArgb(Color.Red, Color.Green, Color.Blue));
			string left = "";
			int id = Draw(rect, (gfx, area) =>
			{
				var lines = TextLayout.Wrap(text, area.Width, s => gfx.MeasureString(s, font).Width);
				double height = font.GetHeight();
				int fit = Math.Min(lines.Count, (int)(area.Height / height));
				left = string.Join("\n", lines.Skip(fit));
				double y = area.Y + vPos * (area.Height - fit * height);
				foreach (var line in lines.Take(fit))
				{
					double x = area.X + hPos * (area.Width - gfx.MeasureString(line, font).Width);
					gfx.DrawString(line, font, brush, x, y, XStringFormats.TopLeft);
					y += height;
				}
			});
			rest = left;
			return id;
		}

		/// <summary>Draws into the rect on the current page (in XGraphics' top-down space) and places the new layer.</summary>
		private int Draw(XRect rect, Action<XGraphics, PdfSharp.Drawing.XRect> draw)
		{
			var page = PageToDraw();
			int count = page.Contents.Elements.Count;
			double x, y, w, h;
			PdfArea(rect, out x, out y, out w, out h);
			using (var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
			{
				draw(gfx, new PdfSharp.Drawing.XRect(x, page.Height.Point - y - h, w, h));
			}
			return PlaceLayer(page, count);
		}

		private int AddContent(string operators)
		{
			var page = PageToDraw();
			int count = page.Contents.Elements.Count;
			page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("q " + operators + " Q\n"));
			return PlaceLayer(page, count);
		}

		/// <summary>
		/// Moves the content just appended to the layer asked: layer 1 is drawn last (on top), a
		/// layer past LayerCount first (underneath everything).
		/// </summary>
		private int PlaceLayer(PdfPage page, int countBefore)
		{
			var items = page.Contents.Elements;
			var added = items[items.Count - 1];
			int index = Math.Max(0, Math.Min(countBefore, countBefore - Layer + 1));
			if (index != items.Count - 1)
			{
				items.RemoveAt(items.Count - 1);
				items.Insert(index, added);
			}
			Touch();
			return ((PdfReference)added).ObjectNumber;
		}

		/// <summary>The rect in PDF space (from the bottom left), reading it from the top when TopDown.</summary>
		private void PdfArea(XRect rect, out double x, out double y, out double w, out double h)
		{
			x = Math.Min(rect.Left, rect.Right);
			w = rect.Width;
			h = rect.Height;
			y = TopDown ? PageToDraw().MediaBox.Y2 - Math.Max(rect.Bottom, rect.Top) : Math.Min(rect.Bottom, rect.Top);
		}

		private string PdfArea(XRect rect)
		{
			double x, y, w, h;
			PdfArea(rect, out x, out y, out w, out h);
			return XRect.Format(x, y, w, h);
		}

		private string PageBox(string key)
		{
			var box = CurrentPage == null ? "" : Atom.Get(CurrentPage, key + ":Rect");
			return box.Length == 0 ? null : box;
		}

		private static PdfRectangle Rectangle(XRect rect)
		{
			return new PdfRectangle(new XPoint(rect.Left, rect.Bottom), new XPoint(rect.Right, rect.Top));
		}
	}
}
