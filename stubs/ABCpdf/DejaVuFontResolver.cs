// Font source for PDFsharp in this ABCpdf 12 stand-in: every font family the text calls for is
// drawn with DejaVu Sans from Debian's fonts-dejavu-core (bold and italic simulated).
using System.IO;
using PdfSharp.Fonts;

namespace WebSupergoo.ABCpdf12
{
	internal class DejaVuFontResolver : IFontResolver
	{
		private const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

		public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
		{
			return new FontResolverInfo("DejaVuSans", isBold, isItalic);
		}

		public byte[] GetFont(string faceName)
		{
			return File.ReadAllBytes(FontFile);
		}
	}
}
