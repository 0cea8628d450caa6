/*
 * A small fixed-size dialog shows a centered label, a progress bar and a cancel button. Callers
 * set the bar's range and position through Minimum, Maximum and Value, write text through the
 * exposed Label, and end the dialog with Close(result). The cancel button's DialogResult is
 * Cancel, and as the form's CancelButton it also answers the Escape key.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Summary description for ProgressDialog.
	/// </summary>
	public class ProgressDialog : System.Windows.Forms.Form
    {
        private Button myCancelButton;
        private ProgressBar myProgressBar;
        private Label myLabel;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public ProgressDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing)
			    System.GC.SuppressFinalize(this);
			if( disposing && components != null )
                components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.myCancelButton = new System.Windows.Forms.Button();
            this.myProgressBar = new System.Windows.Forms.ProgressBar();
            this.myLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.myCancelButton.DialogResult = DialogResult.Cancel;
            this.myCancelButton.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.myCancelButton.Location = new System.Drawing.Point(40, 56);
            this.myCancelButton.Name = "myCancelButton";
            this.myCancelButton.Size = new System.Drawing.Size(120, 20);
            this.myCancelButton.TabIndex = 0;
            this.myCancelButton.Text = "&Cancel";
            this.myProgressBar.Location = new System.Drawing.Point(16, 24);
            this.myProgressBar.Name = "myProgressBar";
            this.myProgressBar.Size = new System.Drawing.Size(160, 16);
            this.myProgressBar.TabIndex = 1;
            this.myLabel.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.myLabel.Location = new System.Drawing.Point(5, 4);
            this.myLabel.Name = "myLabel";
            this.myLabel.Size = new System.Drawing.Size(180, 16);
            this.myLabel.TabIndex = 2;
            this.myLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ProgressDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.myCancelButton;
            this.ClientSize = new System.Drawing.Size(194, 88);
            this.ControlBox = false;
            this.Controls.Add(this.myLabel);
            this.Controls.Add(this.myProgressBar);
            this.Controls.Add(this.myCancelButton);
            this.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressDialog";
            this.ShowInTaskbar = false;
            this.Text = "Progress Dialog";
            this.ResumeLayout(false);
        }
		#endregion

        public int Minimum
        {
            get
            {
                return myProgressBar.Minimum;
            }
            set
            {
                myProgressBar.Minimum = value;
            }
        }

        public int Maximum
        {
            get
            {
                return myProgressBar.Maximum;
            }
            set
            {
                myProgressBar.Maximum = value;
            }
        }

        /// <summary>
        /// The progress bar rejects values outside Minimum to Maximum with an
        /// ArgumentOutOfRangeException, so set the range before the position.
        /// </summary>
        public int Value
        {
            get
            {
                return myProgressBar.Value;
            }
            set
            {
                myProgressBar.Value = value;
            }
        }

        /// <summary>
        /// Exposes the label control itself, so callers change its Text or other properties
        /// directly.
        /// </summary>
        public Label Label
        {
            get
            {
                return myLabel;
            }
        }

        public void Close(DialogResult result)
        {
            // The result is stored before closing so the caller sees it once the form has closed.
            DialogResult = result;
            base.Close();
        }
    }
}
