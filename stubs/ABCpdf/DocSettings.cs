// Stands for the small settings objects of ABCpdf 12's Doc (WebSupergoo.ABCpdf12): Color,
// TextStyle, HtmlOptions and Encryption, with the members the parts call. Encryption is applied
// by PDFsharp's standard security handler when the Doc is saved.
using System;
using System.Globalization;
using PdfSharp.Pdf;

namespace WebSupergoo.ABCpdf12
{
	public class XColor
	{
		internal int Red { get; private set; }
		internal int Green { get; private set; }
		internal int Blue { get; private set; }

		/// <summary>"red green blue", each 0 to 255.</summary>
		public string String
		{
			get { return Red + " " + Green + " " + Blue; }
			set
			{
				var n = XRect.Numbers(value, 3);
				Red = (int)n[0];
				Green = (int)n[1];
				Blue = (int)n[2];
			}
		}

		/// <summary>The PDF colour operator (rg fill, RG stroke) for this colour.</summary>
		internal string Operators(string op)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###} {3}", Red / 255.0, Green / 255.0, Blue / 255.0, op);
		}
	}

	public class XTextStyle
	{
		/// <summary>0 left, 0.5 centre, 1 right within the rect.</summary>
		public double HPos { get; set; }

		/// <summary>0 top, 0.5 middle, 1 bottom within the rect.</summary>
		public double VPos { get; set; }

		public bool Underline { get; set; }
	}

	public enum EngineType
	{
		Default
	}

	public class XHtmlOptions
	{
		public EngineType Engine { get; set; }
	}

	public class XEncryption
	{
		public bool CanChange { get; set; } = true;
		public bool CanCopy { get; set; } = true;
		public bool CanEdit { get; set; } = true;
		public bool CanExtract { get; set; } = true;
		public bool CanPrint { get; set; } = true;

		/// <summary>0 none, 2 RC4 128-bit.</summary>
		public int Type { get; set; }

		public string OwnerPassword { get; set; }

		internal void Apply(PdfDocument pdf)
		{
			if (Type != 2)
			{
				throw new NotSupportedException("Encryption type " + Type + " is not handled here.");
			}
			var settings = pdf.SecuritySettings;
			// Without an owner password nobody may lift the restrictions.
			settings.OwnerPassword = string.IsNullOrEmpty(OwnerPassword) ? Guid.NewGuid().ToString("N") : OwnerPassword;
			settings.PermitModifyDocument = CanChange;
			settings.PermitExtractContent = CanCopy && CanExtract;
			settings.PermitAnnotations = CanEdit;
			settings.PermitPrint = CanPrint;
			pdf.SecurityHandler.SetEncryptionToV2With128Bits();
		}
	}
}
