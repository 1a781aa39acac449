using System.Drawing;
using System.Drawing.Imaging;

namespace LandaRen.Core.Imaging
{
	public static class Utilities
	{
		/// <summary>
		/// Number of pages (frames) in a TIFF file.
		/// </summary>
		public static int GetTIFFPageCount(string sourcePath)
		{
			using (var image = Image.FromFile(sourcePath))
			{
				return image.GetFrameCount(new FrameDimension(image.FrameDimensionsList[0]));
			}
		}
	}
}
