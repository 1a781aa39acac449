using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace LandaRen.Client.PixCert
{
    public partial class frmFaxConfirm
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

        internal Label Label1;
        internal ListBox lstFaxList;
        internal Button cmdYes;
        internal Button cmdNo;

        private void InitializeComponent()
        {
            Label1 = new Label();
            lstFaxList = new ListBox();
            cmdYes = new Button();
            cmdNo = new Button();
            SuspendLayout();
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.BackColor = Color.Transparent;
            Label1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, Conversions.ToByte(0));
            Label1.Location = new Point(12, 9);
            Label1.Name = "Label1";
            Label1.Size = new Size(259, 16);
            Label1.TabIndex = 1;
            Label1.Text = "Confirm faxing to the following destinations:";
            // 
            // lstFaxList
            // 
            lstFaxList.FormattingEnabled = true;
            lstFaxList.Location = new Point(15, 28);
            lstFaxList.Name = "lstFaxList";
            lstFaxList.Size = new Size(269, 381);
            lstFaxList.TabIndex = 2;
            // 
            // cmdYes
            // 
            cmdYes.BackColor = Color.FromArgb(134, 213, 235);
            cmdYes.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdYes.FlatStyle = FlatStyle.Flat;
            cmdYes.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdYes.ForeColor = Color.White;
            cmdYes.Location = new Point(15, 424);
            cmdYes.Name = "cmdYes";
            cmdYes.Size = new Size(143, 23);
            cmdYes.TabIndex = 3;
            cmdYes.Text = "Yes, I Confirm";
            cmdYes.UseVisualStyleBackColor = false;
            cmdYes.Click += new System.EventHandler(cmdYes_Click);
            // 
            // cmdNo
            // 
            cmdNo.BackColor = Color.FromArgb(134, 213, 235);
            cmdNo.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdNo.FlatStyle = FlatStyle.Flat;
            cmdNo.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdNo.ForeColor = Color.White;
            cmdNo.Location = new Point(216, 424);
            cmdNo.Name = "cmdNo";
            cmdNo.Size = new Size(68, 23);
            cmdNo.TabIndex = 4;
            cmdNo.Text = "Cancel";
            cmdNo.UseVisualStyleBackColor = false;
            cmdNo.Click += new System.EventHandler(cmdNo_Click);
            // 
            // frmFaxConfirm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = Color.FromArgb(238, 238, 238);
            ClientSize = new Size(302, 464);
            ControlBox = false;
            Controls.Add(cmdNo);
            Controls.Add(cmdYes);
            Controls.Add(lstFaxList);
            Controls.Add(Label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "frmFaxConfirm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "PixCert Fax Confirmation";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
