/*
 * Fixes the client's color palette as opaque System.Drawing.Color values: named medical blues,
 * greens and grays, a white-and-gray set, and role colors for the window, dialogs, tabs and
 * buttons that reuse those values.
 */
using System.Drawing;

namespace Trace.Clients.UI
{
	//	From:
	//	http://www.colourlovers.com/palette/948597/Medical_Posters
	//	Only set to Public so the designer can see them
	public static class TraceColors
	{
		/// <summary>
		/// FromArgb with three arguments sets red, green and blue at full alpha, and each hex note
		/// repeats those bytes, so 26,145,178 is 1A,91,B2.
		/// </summary>
		public static readonly Color MedicalBlueDarkest  = Color.FromArgb(026, 145, 178);	// #1A91B2
		public static readonly Color MedicalBlueDarker	 = Color.FromArgb(058, 170, 202);	// #3AAACA
		public static readonly Color MedicalBlue		 = Color.FromArgb(092, 190, 220);	// #5CBEDC
		public static readonly Color MedicalBlueLighter	 = Color.FromArgb(134, 213, 235);	// #86D5EB
		public static readonly Color MedicalBlueLightest = Color.FromArgb(187, 234, 247);	// #bbeaf7
		public static readonly Color MedicalGreenLight	 = Color.FromArgb(145, 199, 061);	// #91C73D
		public static readonly Color MedicalGreenDark	 = Color.FromArgb(056, 180, 073);	// #38B449
		public static readonly Color MedicalBlack		 = Color.FromArgb(076, 076, 078);	// #4C4C4E
		public static readonly Color MedicalBlackLighter = Color.FromArgb(107, 107, 110);   // #6B6B6E
		public static readonly Color MedicalPaleBlue	 = Color.FromArgb(168, 221, 233);	// #A8DDE9
		public static readonly Color MedicalPaleGreen	 = Color.FromArgb(223, 232, 154);	// #DFE89A
		public static readonly Color MedicalPaleGray	 = Color.FromArgb(147, 149, 151);	// #939597

		public static readonly Color White		= Color.FromArgb(255, 255, 255);
		/// <summary>
		/// The gray numbering does not follow lightness: Gray2 (248) is lightest, then Gray3 (238),
		/// Gray1 (191) and Gray4 (127).
		/// </summary>
		public static readonly Color Gray1		= Color.FromArgb(191, 191, 191);
		public static readonly Color Gray2		= Color.FromArgb(248, 248, 248);
		public static readonly Color Gray3		= Color.FromArgb(238, 238, 238);
		public static readonly Color Gray4		= Color.FromArgb(127, 127, 127);

		/// <summary>
		/// Static initializers run in textual order, so these copies must stay below their sources;
		/// placed above them, they would read Color.Empty.
		/// </summary>
		public static readonly Color MainWindowBackColor   = Gray2;
		public static readonly Color MiscDialogBackColor   = Gray1;
		public static readonly Color AboutDialogBackColor  = White;
		public static readonly Color TabBackColor		   = Gray3;
		public static readonly Color ButtonBackColor	   = MedicalBlueLighter;
		public static readonly Color ButtonForeColor	   = White;
		public static readonly Color RecordingButtonActivated = Color.FromArgb(255,081,081);
	}
}
