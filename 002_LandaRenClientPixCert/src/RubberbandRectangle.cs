/*
 * Draws a rectangle outline on a Graphics surface with GDI in XOR raster mode. Drawing the same
 * rectangle twice cancels itself out, which lets a rubber-band outline be erased and redrawn as
 * the mouse moves. DrawXORRectangle selects a one-pixel pen in PenStyle and a hollow stock brush
 * into the device context, draws, then restores the previous objects and releases the context.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace LandaRen.Client.PixCert
{
    public class RubberbandRectangle
    {
        #region GDI32 Methods Imported for Rectangle
        [DllImport("gdi32.dll")]
        static extern int SetROP2(IntPtr hdc, int enDrawMode);

        [DllImport("gdi32.dll")]
        static extern IntPtr CreatePen(PenStyles enPenStyle, int nWidth, int crColor);

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);

        [DllImport("gdi32.dll")]
        static extern void Rectangle(IntPtr hdc, int X1, int Y1, int X2, int Y2);

        [DllImport("gdi32.dll")]
        static extern IntPtr GetStockObject(int brStyle);

        /// <summary>
        /// GDI stock-object and ROP2 mode identifiers passed to the imported functions.
        /// </summary>
        private readonly int NULL_BRUSH = 5;
        private readonly int R2_XORPEN = 7;
        private readonly int BLACK_PEN = 0;

        #endregion

        public RubberbandRectangle()
        {
            PenStyle = PenStyles.PS_DOT;
        }


        #region Public Properties
        public PenStyles PenStyle { get; set; }
        #endregion

        #region Public Methods
        public void DrawXORRectangle(Graphics grp, int X1, int Y1, int X2, int Y2)
        {
            // GetHdc locks the Graphics object, so no other Graphics calls may be made on it until
            // ReleaseHdc.
            var hDC = grp.GetHdc();

            //Create the pen and set it into the dc
            var hNewPen = CreatePen(PenStyle, 1, BLACK_PEN);
            // XOR mode combines the pen with the pixels already there, so repeating the call with
            // the same coordinates restores them.
            SetROP2(hDC, R2_XORPEN);
            var hOldPen = SelectObject(hDC, hNewPen);

            //Select a null brush
            var hOldBrush = SelectObject(hDC, GetStockObject(NULL_BRUSH));
            //Draw rectangle
            Rectangle(hDC, X1, Y1, X2, Y2);

            // The original objects are selected back first, because a GDI pen must not be deleted
            // while it is still selected into a device context.
            SelectObject(hDC, hOldBrush);
            SelectObject(hDC, hOldPen);
            DeleteObject(hNewPen);

            grp.ReleaseHdc(hDC);

        }

        #endregion
    }
}
