/*
 * Builds the Help - About box in code, stacking an optional logo above a label with the product
 * name, executing assembly's version and company name.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using AvalancheResources;

namespace AvalancheUI
{
	/// <summary>
	/// Help - About: the brand's logo, the product and company names and the program's version.
	/// </summary>
	public class AboutDialog : Form
	{
		public AboutDialog()
		{
			Text = "About " + CompanyInfo.FullProductName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;

			// The layout is computed from the logo. A 400×100 logo puts the label at top 124 and
			// width 400, the OK button at x 302 and top 194, and gives a client area of 424×232.
			int top = 12;
			int width = 360;
			Image logo = AvalancheLogos.HelpAbout;
			if (logo != null)
			{
				PictureBox picture = new PictureBox();
				picture.Image = logo;
				picture.SizeMode = PictureBoxSizeMode.AutoSize;
				picture.Location = new Point(12, top);
				Controls.Add(picture);
				top += logo.Height + 12;
				width = System.Math.Max(width, logo.Width);
			}

			Label label = new Label();
			label.Text = CompanyInfo.FullProductName + "\n" +
				"Version " + Assembly.GetExecutingAssembly().GetName().Version + "\n" +
				CompanyInfo.CompanyName;
			label.SetBounds(12, top, width, 60);
			Controls.Add(label);
			top += 70;

			Button ok = DialogButtons.Add(this, "OK", DialogResult.OK, 12 + width - 110, top);
			AcceptButton = ok;
			// OK is both the accept and the cancel button, so Enter and Esc both close the box.
			CancelButton = ok;
			ClientSize = new Size(width + 24, top + 38);
		}
	}
}
