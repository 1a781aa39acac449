/*
 * Takes one still snapshot of the primary screen, shows it as the form's background and lets the
 * user outline a region of it. Mouse down starts a selection, each mouse move erases the old
 * outline and draws the new one, and mouse up erases the outline, crops the snapshot and closes.
 * The isSelecting flag ties these steps together, so a mouse-up with no matching mouse-down does
 * nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LandaRen.Client.PixCert
{
    /// <summary>
    /// Covers the primary screen with a still copy of it; the user drags a rectangle over the part
    /// to capture. CapturedImage stays null when the user presses Escape or selects nothing.
    /// </summary>
    public class frmCaptureRegion : Form
    {
        private readonly Bitmap screenCopy;
        private readonly RubberbandRectangle rubberband = new RubberbandRectangle();
        private Point startPoint;
        private Rectangle frame = Rectangle.Empty;
        private bool isSelecting;

        public frmCaptureRegion()
        {
            // Only the primary screen is copied and covered, so regions on other monitors cannot
            // be selected.
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            this.screenCopy = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics graphics = Graphics.FromImage(this.screenCopy))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }

            this.BackgroundImage = this.screenCopy;
            // With a borderless form placed exactly over the screen, client coordinates equal
            // bitmap pixels, which lets the frame be used directly as the crop rectangle.
            this.Bounds = bounds;
            this.Cursor = Cursors.Cross;
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            // KeyPreview makes sure Escape reaches OnKeyDown.
            this.KeyPreview = true;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "PixCert - Select Screen Region";
            this.TopMost = true;
        }

        public Image CapturedImage { get; private set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close();
            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.startPoint = e.Location;
            this.isSelecting = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.isSelecting)
            {
                // The old outline is erased before the frame changes; drawing it after the change
                // would leave stale outlines behind.
                DrawFrame();
                // The rectangle is normalized so dragging up or left still works, for example
                // start (100,80) to (40,20) gives left 40, top 20, width 60, height 60.
                this.frame = Rectangle.FromLTRB(Math.Min(this.startPoint.X, e.X), Math.Min(this.startPoint.Y, e.Y), Math.Max(this.startPoint.X, e.X), Math.Max(this.startPoint.Y, e.Y));
                DrawFrame();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!this.isSelecting) return;
            this.isSelecting = false;
            DrawFrame();
            if (this.frame.Width > 0 && this.frame.Height > 0)
            {
                // Cropping from the stored bitmap rather than the form means the outline never
                // appears in the captured image.
                this.CapturedImage = this.screenCopy.Clone(this.frame, this.screenCopy.PixelFormat);
            }
            Close();
        }

        /// <summary>
        /// Draws the frame in XOR, so a second call with the same frame erases it. Mono has no
        /// gdi32, so there the reversible frame is drawn on the screen instead.
        /// </summary>
        private void DrawFrame()
        {
            if (this.frame.IsEmpty) return;
            if (Type.GetType("Mono.Runtime") != null)
            {
                ControlPaint.DrawReversibleFrame(RectangleToScreen(this.frame), Color.Black, FrameStyle.Dashed);
                return;
            }
            using (Graphics graphics = CreateGraphics())
            {
                this.rubberband.DrawXORRectangle(graphics, this.frame.Left, this.frame.Top, this.frame.Right, this.frame.Bottom);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) this.screenCopy.Dispose();
            base.Dispose(disposing);
        }
    }
}
