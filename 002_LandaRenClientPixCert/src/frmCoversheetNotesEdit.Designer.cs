using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace LandaRen.Client.PixCert
{
    public partial class frmCoversheetNotesEdit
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

        internal Label Label2;
        internal Label Label1;
        internal TextBox txtSubject;
        internal TextBox txtBody;
        internal Button cmdOK;
        internal Button cmdCancel;

        private void InitializeComponent()
        {
            Label2 = new Label();
            Label1 = new Label();
            txtSubject = new TextBox();
            txtBody = new TextBox();
            cmdOK = new Button();
            cmdCancel = new Button();
            SuspendLayout();
            // 
            // Label2
            // 
            Label2.AutoSize = true;
            Label2.Location = new Point(10, 16);
            Label2.Name = "Label2";
            Label2.Size = new Size(46, 13);
            Label2.TabIndex = 11;
            Label2.Text = "Subject:";
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new Point(22, 42);
            Label1.Name = "Label1";
            Label1.Size = new Size(34, 13);
            Label1.TabIndex = 12;
            Label1.Text = "Body:";
            // 
            // txtSubject
            // 
            txtSubject.Location = new Point(62, 13);
            txtSubject.Name = "txtSubject";
            txtSubject.Size = new Size(381, 20);
            txtSubject.TabIndex = 13;
            txtSubject.TextChanged += new System.EventHandler(TextChangedHandler);
            txtSubject.KeyDown += new System.Windows.Forms.KeyEventHandler(txtSubject_KeyDown);
            // 
            // txtBody
            // 
            txtBody.Location = new Point(62, 39);
            txtBody.Multiline = true;
            txtBody.Name = "txtBody";
            txtBody.Size = new Size(381, 117);
            txtBody.TabIndex = 14;
            txtBody.TextChanged += new System.EventHandler(TextChangedHandler);
            txtBody.KeyDown += new System.Windows.Forms.KeyEventHandler(txtBody_KeyDown);
            // 
            // cmdOK
            // 
            cmdOK.BackColor = Color.FromArgb(134, 213, 235);
            cmdOK.Enabled = false;
            cmdOK.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdOK.FlatStyle = FlatStyle.Flat;
            cmdOK.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdOK.ForeColor = Color.White;
            cmdOK.Location = new Point(307, 162);
            cmdOK.Name = "cmdOK";
            cmdOK.Size = new Size(65, 23);
            cmdOK.TabIndex = 15;
            cmdOK.Text = "OK";
            cmdOK.UseVisualStyleBackColor = false;
            cmdOK.Click += new System.EventHandler(cmdOK_Click);
            // 
            // cmdCancel
            // 
            cmdCancel.BackColor = Color.FromArgb(134, 213, 235);
            cmdCancel.FlatAppearance.BorderColor = Color.FromArgb(94, 147, 201);
            cmdCancel.FlatStyle = FlatStyle.Flat;
            cmdCancel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, Conversions.ToByte(0));
            cmdCancel.ForeColor = Color.White;
            cmdCancel.Location = new Point(378, 162);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(65, 23);
            cmdCancel.TabIndex = 16;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = false;
            cmdCancel.Click += new System.EventHandler(cmdCancel_Click);
            // 
            // frmCoversheetNotesEdit
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = Color.FromArgb(238, 238, 238);
            ClientSize = new Size(455, 193);
            ControlBox = false;
            Controls.Add(cmdCancel);
            Controls.Add(cmdOK);
            Controls.Add(txtBody);
            Controls.Add(txtSubject);
            Controls.Add(Label1);
            Controls.Add(Label2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "frmCoversheetNotesEdit";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add New Coversheet Note";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
