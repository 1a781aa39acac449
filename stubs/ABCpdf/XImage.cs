// Stands for ABCpdf 12's XImage (WebSupergoo.ABCpdf12): an image file or data (multi-frame TIFF
// included) read with System.Drawing, one frame at a time, for Doc.AddImageObject.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WebSupergoo.ABCpdf12
{
	public class XImage : IDisposable
	{
		private byte[] _data;

		public void SetFile(string path)
		{
			SetData(File.ReadAllBytes(path));
		}

		public void SetData(byte[] data)
		{
			_data = data;
			Frame = 1;
		}

		/// <summary>The frame (page) used, from 1.</summary>
		public int Frame { get; set; } = 1;

		/// <summary>The frame's size in points at its own resolution (72 dpi when it has none).</summary>
		public XRect BoundingBox
		{
			get
			{
				using (var frame = GetBitmap())
				{
					return new XRect(XRect.Format(0, 0, frame.Width * 72.0 / Dpi(frame.HorizontalResolution), frame.Height * 72.0 / Dpi(frame.VerticalResolution)));
				}
			}
		}

		/// <summary>Pixels.</summary>
		public int Width
		{
			get
			{
				using (var frame = GetBitmap())
				{
					return frame.Width;
				}
			}
		}

		/// <summary>Pixels.</summary>
		public int Height
		{
			get
			{
				using (var frame = GetBitmap())
				{
					return frame.Height;
				}
			}
		}

		public void Clear()
		{
			_data = null;
		}

		public void Dispose()
		{
			Clear();
		}

		internal Bitmap GetBitmap()
		{
			using (var image = Image.FromStream(new MemoryStream(_data)))
			{
				image.SelectActiveFrame(new FrameDimension(image.FrameDimensionsList[0]), Frame - 1);
				var frame = new Bitmap(image);
				if (image.HorizontalResolution > 0 && image.VerticalResolution > 0) frame.SetResolution(image.HorizontalResolution, image.VerticalResolution);
				return frame;
			}
		}

		private static double Dpi(float resolution)
		{
			return resolution > 0 ? resolution : 72;
		}
	}
}
