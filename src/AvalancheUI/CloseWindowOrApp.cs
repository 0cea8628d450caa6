using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Asked when one of several main windows is closed: OK closes only that window, Retry closes
	/// the whole program and Cancel keeps everything open.
	/// </summary>
	public class CloseWindowOrApp : Form
	{
		public CloseWindowOrApp()
		{
			Text = AvalancheResources.CompanyInfo.FullProductName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(380, 100);

			Label prompt = new Label();
			prompt.Text = "Close only this window, or close the application with all its windows?";
			prompt.SetBounds(12, 12, 356, 40);
			Controls.Add(prompt);

			Button closeWindow = DialogButtons.Add(this, "Close &Window", DialogResult.OK, 28, 62);
			DialogButtons.Add(this, "Close &Application", DialogResult.Retry, 148, 62);
			Button cancel = DialogButtons.Add(this, "Cancel", DialogResult.Cancel, 268, 62);
			AcceptButton = closeWindow;
			CancelButton = cancel;
		}
	}
}
