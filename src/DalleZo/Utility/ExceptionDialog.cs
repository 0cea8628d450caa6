/*
 * Shows a fixed-size dialog with an image, two heading labels and the formatted text of an
 * exception, closed by an OK button that returns DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Utility
{
	/// <summary>
	/// Summary description for ExceptionDialog.
	/// </summary>
	internal class ExceptionDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label myDescription;
		private System.Windows.Forms.Button myOkButton;

		public ExceptionDialog(System.Windows.Forms.Control owner, System.Exception exception)
		{
			InitializeComponent();

			// The owner is the form containing the given control, so CenterParent places the
			// dialog over that form.
			Owner = owner.FindForm();
			myDescription.Text = ExceptionFormatter.Format(exception);
			StartPosition = FormStartPosition.CenterParent;
		}

		private void InitializeComponent()
		{
		    var resources = new System.Resources.ResourceManager(typeof(ExceptionDialog));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.myDescription = new System.Windows.Forms.Label();
			this.myOkButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 24);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(136, 152);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(152, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(368, 48);
			this.label1.TabIndex = 1;
			this.label1.Text = "...a problem has occured while performing the operation you requested";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(152, 72);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(267, 19);
			this.label2.TabIndex = 2;
			this.label2.Text = "The description of the problem is:";
            // 
            // myDescription
            // 
            this.myDescription.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.myDescription.ForeColor = System.Drawing.Color.FromArgb(0, 0, 192);
			this.myDescription.Location = new System.Drawing.Point(160, 112);
			this.myDescription.Name = "myDescription";
			this.myDescription.Size = new System.Drawing.Size(360, 64);
			this.myDescription.TabIndex = 3;
			this.myDescription.Text = "Description goes here...";
            // 
            // myOkButton
            // 
            this.myOkButton.BackColor = System.Drawing.SystemColors.Control;
            this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.myOkButton.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.myOkButton.Location = new System.Drawing.Point(440, 200);
			this.myOkButton.Name = "myOkButton";
			this.myOkButton.TabIndex = 4;
			this.myOkButton.Text = "OK";
            // 
            // ExceptionDialog
            // 
            this.AcceptButton = this.myOkButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(536, 238);
            this.ControlBox = false;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.myOkButton,
            this.myDescription,
            this.label2,
            this.label1,
            this.pictureBox1});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExceptionDialog";
            this.ShowInTaskbar = false;
            this.Text = "Problem";
			this.ResumeLayout(false);

		}
	}
}
