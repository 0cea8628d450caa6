/*
 * A fixed-size dialog that asks whether to send a problem report: Send closes it with Yes on
 * Enter, and Don't Send closes it with No on Escape. The link opens whatever preview dialog the
 * caller assigned, modally over this one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Utility.CrashReporting
{
	/// <summary>
	/// Asks whether to send the report of a problem the program recovered from; Yes sends it.
	/// </summary>
	public class ProblemReportDialog : Form
	{
		private Label myMessageLabel;
		private LinkLabel myPreviewLink;
		private Button mySendButton;
		private Button myDontSendButton;
		private CrashReportPreviewDialog myPreviewDialog;

		public ProblemReportDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the report when the user asks to see it.
		/// </summary>
		public CrashReportPreviewDialog PreviewDialog
		{
			get { return myPreviewDialog; }
			set { myPreviewDialog = value; }
		}

		private void OnPreviewClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// With no preview dialog assigned, clicking the link does nothing.
			if (myPreviewDialog != null)
				myPreviewDialog.ShowDialog(this);
		}

		private void InitializeComponent()
		{
			this.myMessageLabel = new Label();
			this.myPreviewLink = new LinkLabel();
			this.mySendButton = new Button();
			this.myDontSendButton = new Button();
			this.SuspendLayout();
			// 
			// myMessageLabel
			// 
			this.myMessageLabel.Location = new Point(12, 12);
			this.myMessageLabel.Name = "myMessageLabel";
			this.myMessageLabel.Size = new Size(400, 48);
			this.myMessageLabel.TabIndex = 0;
			this.myMessageLabel.Text = "A problem occurred while performing the operation. Do you want to send a report of it?";
			// 
			// myPreviewLink
			// 
			this.myPreviewLink.Location = new Point(12, 68);
			this.myPreviewLink.Name = "myPreviewLink";
			this.myPreviewLink.Size = new Size(200, 18);
			this.myPreviewLink.TabIndex = 1;
			this.myPreviewLink.TabStop = true;
			this.myPreviewLink.Text = "What does it contain?";
			this.myPreviewLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnPreviewClicked);
			// 
			// mySendButton
			// 
			this.mySendButton.DialogResult = DialogResult.Yes;
			this.mySendButton.Location = new Point(226, 100);
			this.mySendButton.Name = "mySendButton";
			this.mySendButton.Size = new Size(90, 24);
			this.mySendButton.TabIndex = 2;
			this.mySendButton.Text = "Send";
			// 
			// myDontSendButton
			// 
			this.myDontSendButton.DialogResult = DialogResult.No;
			this.myDontSendButton.Location = new Point(322, 100);
			this.myDontSendButton.Name = "myDontSendButton";
			this.myDontSendButton.Size = new Size(90, 24);
			this.myDontSendButton.TabIndex = 3;
			this.myDontSendButton.Text = "Don't Send";
			// 
			// ProblemReportDialog
			// 
			this.AcceptButton = this.mySendButton;
			this.CancelButton = this.myDontSendButton;
			this.ClientSize = new Size(424, 136);
			this.Controls.AddRange(new Control[] { this.myDontSendButton, this.mySendButton, this.myPreviewLink, this.myMessageLabel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProblemReportDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Problem Report";
			this.ResumeLayout(false);
		}
	}
}
