// Stands for ABCpdf 12's XRendering (WebSupergoo.ABCpdf12): page rendering is a renderer, so this
// is a plain stand-in. Every render is a blank white page image of the Doc's Rect (which the
// callers set to the page's crop box) at the dots per inch asked. TIFF output is written with
// LibTiff.NET as 1-bit pages (CCITT G3 when asked), appended as frames with SaveAppend; a faxable
// TIFF (Doc.SetInfo(0, "renderfaxabletiff", "1")) is 1728 pixels wide, the fax line width.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;

namespace WebSupergoo.ABCpdf12
{
	public class XRendering
	{
		public enum Compression
		{
			Default,
			Ccitt3
		}

		public enum ColorSpaceType
		{
			Rgb,
			Gray,
			Bitmap
		}

		private const int FaxLineWidth = 1728;
		private readonly Doc _doc;

		internal XRendering(Doc doc)
		{
			_doc = doc;
		}

		public double DotsPerInch
		{
			get { return DotsPerInchX; }
			set { DotsPerInchX = DotsPerInchY = value; }
		}

		public double DotsPerInchX { get; set; } = 72;
		public double DotsPerInchY { get; set; } = 72;
		public Compression SaveCompression { get; set; }
		public int BitsPerChannel { get; set; } = 8;
		public ColorSpaceType ColorSpace { get; set; }
		public bool SaveAppend { get; set; }
		public string DefaultHalftone { get; set; }
		public bool AntiAliasText { get; set; }
		public bool AntiAliasImages { get; set; }
		public bool AntiAliasScene { get; set; }
		public bool AntiAliasPolygons { get; set; }
		public bool DrawAnnotations { get; set; }

		public Bitmap GetBitmap()
		{
			var bitmap = new Bitmap(PixelWidth, PixelHeight, PixelFormat.Format24bppRgb);
			bitmap.SetResolution((float)DotsPerInchX, (float)DotsPerInchY);
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
			}
			return bitmap;
		}

		/// <summary>The image as bytes; the extension of <paramref name="name"/> picks the format.</summary>
		public byte[] GetData(string name)
		{
			using (var ms = new MemoryStream())
			{
				Save(name, ms);
				return ms.ToArray();
			}
		}

		public void Save(string path)
		{
			using (var file = new FileStream(path, SaveAppend ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite))
			{
				Save(path, file);
			}
		}

		/// <summary>
		/// Writes the image to the stream, in the format the extension of <paramref name="name"/>
		/// names (.tif, .png, .jpg), and leaves the stream where the image starts.
		/// </summary>
		public void Save(string name, Stream stream)
		{
			long start = stream.Position;
			switch (Path.GetExtension(name).ToLowerInvariant())
			{
				case ".tif":
				case ".tiff":
					start = 0;
					SaveTiff(name, stream);
					break;
				case ".png":
					using (var bitmap = GetBitmap())
					{
						bitmap.Save(stream, ImageFormat.Png);
					}
					break;
				case ".jpg":
				case ".jpeg":
					using (var bitmap = GetBitmap())
					{
						bitmap.Save(stream, ImageFormat.Jpeg);
					}
					break;
				default:
					throw new NotSupportedException("No image format for " + name);
			}
			stream.Position = start;
		}

		private int PixelWidth => _doc.FaxableTiff ? FaxLineWidth : (int)Math.Round(_doc.Rect.Width * DotsPerInchX / 72);
		private int PixelHeight => (int)Math.Round(_doc.Rect.Height * DotsPerInchY / 72);

		/// <summary>One blank bilevel page, a new file or, with SaveAppend, one more frame.</summary>
		private void SaveTiff(string name, Stream stream)
		{
			if (ColorSpace != ColorSpaceType.Bitmap && BitsPerChannel != 1)
			{
				throw new NotSupportedException("Only 1-bit TIFF pages are rendered here.");
			}
			bool append = SaveAppend && stream.Length > 0;
			stream.Position = 0;
			using (var tiff = Tiff.ClientOpen(name, append ? "a" : "w", stream, new KeepOpenTiffStream()))
			{
				int width = PixelWidth, height = PixelHeight;
				tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
				tiff.SetField(TiffTag.IMAGEWIDTH, width);
				tiff.SetField(TiffTag.IMAGELENGTH, height);
				tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
				tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
				tiff.SetField(TiffTag.COMPRESSION, SaveCompression == Compression.Ccitt3 ? BitMiracle.LibTiff.Classic.Compression.CCITTFAX3 : BitMiracle.LibTiff.Classic.Compression.NONE);
				tiff.SetField(TiffTag.FILLORDER, FillOrder.LSB2MSB);
				tiff.SetField(TiffTag.XRESOLUTION, (float)DotsPerInchX);
				tiff.SetField(TiffTag.YRESOLUTION, (float)DotsPerInchY);
				tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
				tiff.SetField(TiffTag.ROWSPERSTRIP, height);
				var white = new byte[(width + 7) / 8];
				for (int row = 0; row < height; row++)
				{
					tiff.WriteScanline(white, row);
				}
				tiff.WriteDirectory();
			}
		}

		/// <summary>Leaves the caller's stream open when LibTiff closes.</summary>
		private class KeepOpenTiffStream : TiffStream
		{
			public override void Close(object clientData)
			{
			}
		}
	}
}
