using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Asks whether an existing image file may be overwritten (Yes) or kept (No); the check box
	/// applies the answer to the remaining files of the export.
	/// </summary>
	public class ExportFileExistsDialog : Form
	{
		private readonly Label myMessageLabel;
		private readonly CheckBox myDefaultAnswerCheckBox;

		public ExportFileExistsDialog()
		{
			Text = "Export Images";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(380, 120);

			myMessageLabel = new Label();
			myMessageLabel.SetBounds(12, 12, 356, 40);
			Controls.Add(myMessageLabel);

			myDefaultAnswerCheckBox = new CheckBox();
			myDefaultAnswerCheckBox.Text = "Use this answer for all remaining files";
			myDefaultAnswerCheckBox.SetBounds(12, 54, 356, 20);
			Controls.Add(myDefaultAnswerCheckBox);

			AcceptButton = DialogButtons.Add(this, "&Yes", DialogResult.Yes, 140, 84);
			CancelButton = DialogButtons.Add(this, "&No", DialogResult.No, 258, 84);
		}

		public string Message
		{
			get { return myMessageLabel.Text; }
			set { myMessageLabel.Text = value; }
		}

		public bool UseAsDefaultAnswer
		{
			get { return myDefaultAnswerCheckBox.Checked; }
		}
	}
}
