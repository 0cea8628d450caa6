using System;
using System.Drawing;
using System.Windows.Forms;

namespace AvalancheResources
{
	/// <summary>
	/// The start-up splash: a borderless window in the middle of the screen that shows the brand's
	/// splash logo, or the full product name when the brand has no logo, from Init until Deinit.
	/// Deinit may be called on several start-up paths; only the first call after Init closes it.
	/// </summary>
	public class SplashWindow : Form
	{
		private static SplashWindow ourInstance = null;

		public static void Init()
		{
			if (ourInstance != null)
				return;
			ourInstance = new SplashWindow();
			ourInstance.Show();
			ourInstance.Update();
		}

		public static void Deinit()
		{
			if (ourInstance == null)
				return;
			SplashWindow splash = ourInstance;
			ourInstance = null;
			splash.Close();
			splash.Dispose();
		}

		private SplashWindow()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			Text = CompanyInfo.FullProductName;

			Image logo = AvalancheLogos.Splash;
			if (logo != null)
			{
				ClientSize = logo.Size;
				BackgroundImage = logo;
			}
			else
			{
				ClientSize = new Size(360, 120);
				BackColor = SystemColors.Window;
				Label label = new Label();
				label.Dock = DockStyle.Fill;
				label.TextAlign = ContentAlignment.MiddleCenter;
				label.Font = new Font(FontFamily.GenericSansSerif, 14f);
				label.Text = CompanyInfo.FullProductName;
				Controls.Add(label);
			}
		}
	}
}
