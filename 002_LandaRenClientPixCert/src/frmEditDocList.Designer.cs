using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace LandaRen.Client.PixCert
{
    public partial class frmEditDocList
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        internal ListBox lstDocList;
        internal ToolStrip tsMain;
        internal ToolStripButton tsbtnMoveUp;
        internal ToolStripButton tsbtnMoveDown;
        internal ToolStripButton tsbtnDelete;
        internal Button cmdOK;
        internal Button cmdCancel;

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmEditDocList));
            lstDocList = new ListBox();
            tsMain = new ToolStrip();
            tsbtnMoveUp = new ToolStripButton();
            tsbtnMoveDown = new ToolStripButton();
            tsbtnDelete = new ToolStripButton();
            cmdOK = new Button();
            cmdCancel = new Button();
            tsMain.SuspendLayout();
            SuspendLayout();
            // 
            // lstDocList
            // 
            lstDocList.FormattingEnabled = true;
            lstDocList.Location = new Point(12, 12);
            lstDocList.Name = "lstDocList";
            lstDocList.Size = new Size(365, 160);
            lstDocList.TabIndex = 1;
            // 
            // tsMain
            // 
            tsMain.AutoSize = false;
            tsMain.BackColor = Color.Transparent;
            tsMain.Dock = DockStyle.None;
            tsMain.GripStyle = ToolStripGripStyle.Hidden;
            tsMain.Items.AddRange(new ToolStripItem[] { tsbtnMoveUp, tsbtnMoveDown, tsbtnDelete });
            tsMain.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            tsMain.Location = new Point(380, 12);
            tsMain.Name = "tsMain";
            tsMain.Size = new Size(32, 160);
            tsMain.TabIndex = 4;
            tsMain.Text = "ToolStrip1";
            // 
            // tsbtnMoveUp
            // 
            tsbtnMoveUp.AutoSize = false;
            tsbtnMoveUp.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbtnMoveUp.Image = (Image)resources.GetObject("tsbtnMoveUp.Image");
            tsbtnMoveUp.ImageTransparentColor = Color.Magenta;
            tsbtnMoveUp.Name = "tsbtnMoveUp";
            tsbtnMoveUp.Size = new Size(32, 32);
            tsbtnMoveUp.Text = "ToolStripButton1";
            tsbtnMoveUp.ToolTipText = "Move the selected capture up in the list.";
            tsbtnMoveUp.Click += new System.EventHandler(tsbtnMoveUp_Click);
            // 
            // tsbtnMoveDown
            // 
            tsbtnMoveDown.AutoSize = false;
            tsbtnMoveDown.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbtnMoveDown.Image = (Image)resources.GetObject("tsbtnMoveDown.Image");
            tsbtnMoveDown.ImageTransparentColor = Color.Magenta;
            tsbtnMoveDown.Name = "tsbtnMoveDown";
            tsbtnMoveDown.Size = new Size(32, 32);
            tsbtnMoveDown.Text = "ToolStripButton1";
            tsbtnMoveDown.ToolTipText = "Move the selected capture down in the list.";
            tsbtnMoveDown.Click += new System.EventHandler(tsbtnMoveDown_Click);
            // 
            // tsbtnDelete
            // 
            tsbtnDelete.Alignment = ToolStripItemAlignment.Right;
            tsbtnDelete.AutoSize = false;
            tsbtnDelete.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbtnDelete.Image = (Image)resources.GetObject("tsbtnDelete.Image");
            tsbtnDelete.ImageTransparentColor = Color.Magenta;
            tsbtnDelete.Name = "tsbtnDelete";
            tsbtnDelete.Size = new Size(32, 32);
            tsbtnDelete.Text = "Delete the selected capture.";
            tsbtnDelete.Click += new System.EventHandler(tsbtnDelete_Click);
            // 
            // cmdOK
            // 
            cmdOK.BackColor = Color.FromArgb(134, 213, 235);
            cmdOK.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdOK.FlatStyle = FlatStyle.Flat;
            cmdOK.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdOK.ForeColor = Color.White;
            cmdOK.Location = new Point(221, 178);
            cmdOK.Name = "cmdOK";
            cmdOK.Size = new Size(75, 23);
            cmdOK.TabIndex = 5;
            cmdOK.Text = "OK";
            cmdOK.UseVisualStyleBackColor = false;
            cmdOK.Click += new System.EventHandler(cmdOK_Click);
            // 
            // cmdCancel
            // 
            cmdCancel.BackColor = Color.FromArgb(134, 213, 235);
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdCancel.FlatStyle = FlatStyle.Flat;
            cmdCancel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdCancel.ForeColor = Color.White;
            cmdCancel.Location = new Point(302, 178);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 6;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = false;
            cmdCancel.Click += new System.EventHandler(cmdCancel_Click);
            // 
            // frmEditDocList
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = Color.FromArgb(238, 238, 238);
            ClientSize = new Size(427, 212);
            ControlBox = false;
            Controls.Add(cmdCancel);
            Controls.Add(cmdOK);
            Controls.Add(tsMain);
            Controls.Add(lstDocList);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmEditDocList";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit Capture List";
            tsMain.ResumeLayout(false);
            tsMain.PerformLayout();
            ResumeLayout(false);
        }
    }
}
