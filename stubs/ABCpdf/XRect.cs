// Stands for ABCpdf 12's XRect and XTransform (WebSupergoo.ABCpdf12): a rectangle written as
// "left bottom right top" and a PDF matrix "a b c d e f", with the members the parts call.
using System;
using System.Globalization;
using System.Linq;

namespace WebSupergoo.ABCpdf12
{
	public class XRect : IDisposable
	{
		public enum Corner
		{
			BottomLeft,
			TopLeft
		}

		private readonly Doc _doc;

		public XRect(string rect)
		{
			String = rect;
		}

		internal XRect(Doc doc, string rect) : this(rect)
		{
			_doc = doc;
		}

		public double Left { get; set; }
		public double Bottom { get; set; }
		public double Right { get; set; }
		public double Top { get; set; }

		/// <summary>The corner that stays put when Height changes.</summary>
		public Corner Pin { get; set; }

		public double Width
		{
			get { return Math.Abs(Right - Left); }
			set { Right = Left + value; }
		}

		/// <summary>Measured upwards on the page, which is downwards in numbers when the Doc is TopDown.</summary>
		public double Height
		{
			get { return Math.Abs(Top - Bottom); }
			set
			{
				double up = _doc != null && _doc.TopDown ? -value : value;
				if (Pin == Corner.TopLeft)
				{
					Bottom = Top - up;
				}
				else
				{
					Top = Bottom + up;
				}
			}
		}

		/// <summary>"left bottom right top"; spaces or commas separate the numbers.</summary>
		public string String
		{
			get { return Format(Left, Bottom, Right, Top); }
			set
			{
				var n = Numbers(value, 4);
				SetSides(n[0], n[1], n[2], n[3]);
			}
		}

		public void SetSides(double left, double bottom, double right, double top)
		{
			Left = left;
			Bottom = bottom;
			Right = right;
			Top = top;
		}

		public void Inset(double x, double y)
		{
			Left += x;
			Right -= x;
			Bottom += y;
			Top -= y;
		}

		public void Dispose()
		{
		}

		internal static string Format(params double[] numbers)
		{
			return string.Join(" ", numbers.Select(n => n.ToString("0.####", CultureInfo.InvariantCulture)));
		}

		internal static double[] Numbers(string text, int count)
		{
			var numbers = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
			if (numbers.Length != count)
			{
				throw new FormatException("Expected " + count + " numbers: " + text);
			}
			return numbers;
		}
	}

	public class XTransform : IDisposable
	{
		public XTransform(string matrix)
		{
			Elements = XRect.Numbers(matrix, 6);
		}

		/// <summary>a b c d e f: x' = a*x + c*y + e, y' = b*x + d*y + f.</summary>
		public double[] Elements { get; }

		public void Dispose()
		{
		}
	}
}
