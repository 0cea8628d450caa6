/*
 * Modal progress dialog for a group of grid cells waiting on data: it listens to each cell's
 * StatusChangedEvent, counts the cells still reporting NoRecordValue, moves the bar to the number
 * that have left that state, and closes with OK once none remain. Cancel closes with
 * DialogResult.Cancel, and OnClosing removes the handler from every cell.
 */
using System;
using DalleZo.Utility;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.QuotesGrid
{
	public class QuotesGridDownloadProgress : System.Windows.Forms.Form
    {
		private System.Windows.Forms.ProgressBar myProgress;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		private QGridCellDataSource[] mySources;

		public QuotesGridDownloadProgress(QGridCellDataSource[] sources)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			mySources = sources;
			myProgress.Value = 0;
			// One bar step per cell.
			myProgress.Maximum = mySources.Length;

			for (int i = 0; i < mySources.Length; i++)
			{
				mySources[i].StatusChangedEvent += new StatusChanged(OnStatusChanged);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
				GC.SuppressFinalize(this);

			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.myProgress = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// myProgress
			// 
			this.myProgress.Location = new System.Drawing.Point(17, 16);
			this.myProgress.Name = "myProgress";
			this.myProgress.Size = new System.Drawing.Size(152, 16);
			this.myProgress.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(57, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.TabIndex = 11;
			this.btnCancel.Text = "Cancel";
			// 
			// QuotesGridDownloadProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(186, 80);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.myProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "QuotesGridDownloadProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Downloading Symbols...";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// and kill the handlers
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing (e);
			for (int i = 0; i < mySources.Length; i++)
				mySources[i].StatusChangedEvent -= new StatusChanged(OnStatusChanged);
		}

		private void OnStatusChanged(StatusSource source)
		{
			int count = 0;
			for (int i = 0; i < mySources.Length; i++)
			{
				if (mySources[i].StatusCode == StatusCode.NoRecordValue)
					++count;
			}

			// With 5 cells of which 2 still report NoRecordValue, the bar shows 3; the dialog
			// closes from inside this handler.
			myProgress.Value = mySources.Length - count;

			if (count == 0)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}
	}
}
