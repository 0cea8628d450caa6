// Stand-in for the trading platform's UI parts (QUAREVIA.Trader.UI.Controls.*, QUAREVIA.Trader.Brand,
// QUAREVIA.Framework.UI.Controls.ProgressBar): the integrated view's parameters, the status bar
// mode, the one-time password prompt, the brand and the splash colours.
using System.Drawing;
using QUAREVIA.Trader.ApplicationController.Menu;
using QUAREVIA.Trader.UI.Controls.StatusBarPanel;

namespace QUAREVIA.Trader.UI.Controls.StatusBarPanel
{
	public enum StatusBarMode
	{
		TraderAuthenticationWithUpdates
	}
}

namespace QUAREVIA.Trader.UI.Controls.IntegratedControl
{
	public class IntegratedControlCustomizationParameters
	{
		private readonly StatusBarMode myStatusBarMode;
		private readonly ControlMenuFactory myMenuFactory;

		public IntegratedControlCustomizationParameters(StatusBarMode statusBarMode, ControlMenuFactory menuFactory)
		{
			myStatusBarMode = statusBarMode;
			myMenuFactory = menuFactory;
		}
	}
}

namespace QUAREVIA.Trader.UI.Controls.OneTimePassword
{
	public static class OneTimePasswordForm
	{
		/// <summary>
		/// Asks for a one-time password. The trading service is never reached, so none is asked
		/// for: null, as when the user cancels.
		/// </summary>
		public static string Show(string prompt)
		{
			return null;
		}
	}
}

namespace QUAREVIA.Trader.UI.Controls.Utility
{
	public static class UIUtility
	{
		/// <summary>The splash background gradient, top to bottom.</summary>
		public static readonly Color[] GRADIENT_COLOR = { Color.FromArgb(255, 255, 255), Color.FromArgb(196, 208, 228) };
	}
}

namespace QUAREVIA.Trader.Brand
{
	public static class BrandInfo
	{
		public static bool IsComApiDisabledForActiveX
		{
			get { return true; }
		}

		public static Icon PartnerIcon
		{
			get { return SystemIcons.Application; }
		}
	}
}

namespace QUAREVIA.Framework.UI.Controls.ProgressBar
{
	public class ProgressBar: System.Windows.Forms.ProgressBar
	{
	}
}
