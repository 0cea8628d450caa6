/*
 * A dialog that shows report text read-only in a scrolling, unwrapped multi-line box, with one
 * button that closes it with OK on Enter or Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Utility.CrashReporting
{
	/// <summary>
	/// Shows the text of a report before it is sent.
	/// </summary>
	public class CrashReportPreviewDialog : Form
	{
		private TextBox myReportTextBox;
		private Button myCloseButton;

		public CrashReportPreviewDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The report shown; lines end in "\n".
		/// </summary>
		public string ReportText
		{
			// The multi-line box breaks lines only at "\r\n", so the setter converts every "\n"
			// and the getter converts back; "a\nb" shows as two lines and reads back as "a\nb",
			// and a null value shows as empty text.
			get { return myReportTextBox.Text.Replace("\r\n", "\n"); }
			set { myReportTextBox.Text = (value ?? "").Replace("\n", "\r\n"); }
		}

		private void InitializeComponent()
		{
			this.myReportTextBox = new TextBox();
			this.myCloseButton = new Button();
			this.SuspendLayout();
			// 
			// myReportTextBox
			// 
			this.myReportTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.myReportTextBox.Location = new Point(8, 8);
			this.myReportTextBox.Multiline = true;
			this.myReportTextBox.Name = "myReportTextBox";
			this.myReportTextBox.ReadOnly = true;
			this.myReportTextBox.ScrollBars = ScrollBars.Both;
			this.myReportTextBox.Size = new Size(520, 340);
			this.myReportTextBox.TabIndex = 0;
			this.myReportTextBox.WordWrap = false;
			// 
			// myCloseButton
			// 
			this.myCloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.myCloseButton.DialogResult = DialogResult.OK;
			this.myCloseButton.Location = new Point(453, 356);
			this.myCloseButton.Name = "myCloseButton";
			this.myCloseButton.TabIndex = 1;
			this.myCloseButton.Text = "Close";
			// 
			// CrashReportPreviewDialog
			// 
			this.AcceptButton = this.myCloseButton;
			this.CancelButton = this.myCloseButton;
			this.ClientSize = new Size(536, 388);
			this.Controls.AddRange(new Control[] { this.myCloseButton, this.myReportTextBox });
			this.MinimizeBox = false;
			this.Name = "CrashReportPreviewDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Report Contents";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
