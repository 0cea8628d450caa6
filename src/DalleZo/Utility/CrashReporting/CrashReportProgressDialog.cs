using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Utility.CrashReporting
{
	/// <summary>
	/// Shown while a report is sent; SubmitClose, from any thread, closes it.
	/// </summary>
	public class CrashReportProgressDialog : Form
	{
		private Label myMessageLabel;
		private ProgressBar myProgressBar;
		private Timer mySubmitTimer = new Timer();
		private volatile bool mySubmitted;

		public CrashReportProgressDialog()
		{
			InitializeComponent();
			mySubmitTimer.Interval = 100;
			mySubmitTimer.Tick += new EventHandler(OnSubmitTimer);
		}

		/// <summary>
		/// Closes the dialog once the report has been sent, or failed to be. A send that ends
		/// before the dialog is up closes it as soon as it shows.
		/// </summary>
		public void SubmitClose()
		{
			mySubmitted = true;
		}

		/// <summary>
		/// While the dialog is up, its own thread looks for the end of the send.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			mySubmitTimer.Enabled = Visible;
		}

		private void OnSubmitTimer(object sender, EventArgs e)
		{
			if (!mySubmitted)
				return;
			mySubmitted = false;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			this.myMessageLabel = new Label();
			this.myProgressBar = new ProgressBar();
			this.SuspendLayout();
			// 
			// myMessageLabel
			// 
			this.myMessageLabel.Location = new Point(12, 12);
			this.myMessageLabel.Name = "myMessageLabel";
			this.myMessageLabel.Size = new Size(300, 20);
			this.myMessageLabel.TabIndex = 0;
			this.myMessageLabel.Text = "Sending the problem report...";
			// 
			// myProgressBar
			// 
			this.myProgressBar.Location = new Point(12, 40);
			this.myProgressBar.MarqueeAnimationSpeed = 50;
			this.myProgressBar.Name = "myProgressBar";
			this.myProgressBar.Size = new Size(300, 18);
			this.myProgressBar.Style = ProgressBarStyle.Marquee;
			this.myProgressBar.TabIndex = 1;
			// 
			// CrashReportProgressDialog
			// 
			this.ClientSize = new Size(324, 72);
			this.ControlBox = false;
			this.Controls.AddRange(new Control[] { this.myProgressBar, this.myMessageLabel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CrashReportProgressDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Problem Report";
			this.ResumeLayout(false);
		}
	}
}
