using System;
using System.Drawing;
using System.Windows.Forms;

namespace LandaRen.Client.PixCert
{
    /// <summary>
    /// Builds the buttons and labels of the settings and capture dialogs in the look of the other
    /// PixCert dialogs.
    /// </summary>
    internal static class FormControls
    {
        public static Button NewButton(string text, int x, int y, int width, EventHandler click)
        {
            Button button = new Button
            {
                BackColor = Color.FromArgb(134, 213, 235),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0),
                ForeColor = Color.White,
                Location = new Point(x, y),
                Size = new Size(width, 23),
                Text = text,
                UseVisualStyleBackColor = false
            };
            button.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            button.Click += click;
            return button;
        }

        public static Label NewLabel(string text, int x, int y)
        {
            return new Label { AutoSize = true, Location = new Point(x, y), Text = text };
        }
    }
}
