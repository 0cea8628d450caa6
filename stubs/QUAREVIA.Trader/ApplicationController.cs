// Stand-in for the trading platform's application controller (QUAREVIA.Trader.ApplicationController).
// The trading platform and its sign-in service cannot be had: the controller shows a sign-in view,
// and every sign-in is refused, so the state stays NotAuthenticated and no trading view opens.
using System;
using System.Drawing;
using System.Windows.Forms;
using QUAREVIA.Trader.Services.Lifecycle;
using QUAREVIA.Trader.Services.Lifecycle.ComApi;
using QUAREVIA.Trader.UI.Controls.IntegratedControl;

namespace QUAREVIA.Trader.ApplicationController
{
	/// <summary>
	/// Decides whether an update must be installed before trading.
	/// </summary>
	public interface IAutoUpdateCallback
	{
		bool IsApplicationUpdatesRequied(QUAREVIA.Trader.DataAccess.SCWebService.CheckForUpdateResult results, string currentVersion,
			Control control, Action<int, int> updateProgress, Action resetControls);
		void StopAutoUpdate();
		void ReportSuccessfulLogon(string name, string password, int traderId);
	}

	public class ApplicationCustomizationParameters
	{
		public ApplicationMode ApplicationMode { get; set; }
		public IAutoUpdateCallback AutoUpdateCallback { get; set; }
	}

	public interface IApplicationController
	{
		event Action<LogonState> LoginStateChanged;
		event Action ForcedExitRequested;
		event Action ForcedRestartRequested;
		event Action<string> LocalizedMessageReceived;
		event Action HelpRequested;

		LogonState LogonState { get; }
		string ClientId { get; set; }

		UserControl GetLogonControl();
		UserControl GetLogonControlWithScrollbars();
		void RecreateLogonControl();
		UserControl CreateNewIntegratedControl(IntegratedControlCustomizationParameters parameters);
		void Logon(string userName, string password);
		void Logoff(bool isForcedLogoff);
		void ProposeSymbol(string symbol);
		void DefaultHelpHandler();
	}

	public class ApplicationController: IApplicationController
	{
		/// <summary>The component manager has started; raised by the constructor.</summary>
		public static event Action ComponentManagerStarted;

		public event Action<LogonState> LoginStateChanged;
		public event Action ForcedExitRequested;
		public event Action ForcedRestartRequested;
		public event Action<string> LocalizedMessageReceived;
		public event Action HelpRequested;

		private const string RefusedMessage = "Sign-in to the trading service is not available.";

		private readonly ApplicationCustomizationParameters myParameters;
		private UserControl myLogonControl;
		private string myClientId;

		public ApplicationController(ApplicationCustomizationParameters parameters)
		{
			myParameters = parameters;
			myLogonControl = CreateLogonControl();
			if (ComponentManagerStarted != null)
				ComponentManagerStarted();
		}

		public IComApiMenuHandler ComApiMenuHandler
		{
			get { return null; }
		}

		public LogonState LogonState
		{
			get { return LogonState.NotAuthenticated; }
		}

		public string ClientId
		{
			get { return myClientId; }
			set { myClientId = value; }
		}

		public UserControl GetLogonControl()
		{
			myLogonControl.AutoScroll = false;
			return myLogonControl;
		}

		public UserControl GetLogonControlWithScrollbars()
		{
			myLogonControl.AutoScroll = true;
			return myLogonControl;
		}

		public void RecreateLogonControl()
		{
			myLogonControl = CreateLogonControl();
		}

		/// <summary>
		/// Only reached after a sign-in, which the stand-in never grants.
		/// </summary>
		public UserControl CreateNewIntegratedControl(IntegratedControlCustomizationParameters parameters)
		{
			throw new InvalidOperationException("Not signed in");
		}

		/// <summary>
		/// Refuses: reports the refusal and stays NotAuthenticated.
		/// </summary>
		public void Logon(string userName, string password)
		{
			if (LocalizedMessageReceived != null)
				LocalizedMessageReceived(RefusedMessage);
		}

		/// <summary>
		/// Never signed in, so there is nothing to sign out of.
		/// </summary>
		public void Logoff(bool isForcedLogoff)
		{
		}

		/// <summary>
		/// Without a trading view there is no order ticket to take the symbol.
		/// </summary>
		public void ProposeSymbol(string symbol)
		{
		}

		public void DefaultHelpHandler()
		{
			MessageBox.Show(RefusedMessage);
		}

		private UserControl CreateLogonControl()
		{
			UserControl control = new UserControl();
			Label label = new Label();
			label.Text = RefusedMessage;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Dock = DockStyle.Fill;
			control.Controls.Add(label);
			return control;
		}
	}
}

namespace QUAREVIA.Trader.ApplicationController.Menu
{
	public interface ILogoffMenuActionHandler
	{
		void Logoff();
	}

	/// <summary>
	/// Opens the trading platform's help.
	/// </summary>
	public class HelpMenuActionHandler
	{
	}

	/// <summary>
	/// Builds the menus of the trading view with the given action handlers.
	/// </summary>
	public class ControlMenuFactory
	{
		private readonly ILogoffMenuActionHandler myLogoffHandler;
		private readonly IComApiMenuHandler myComApiHandler;
		private readonly HelpMenuActionHandler myHelpHandler;

		public ControlMenuFactory(ILogoffMenuActionHandler logoffHandler, IComApiMenuHandler comApiHandler)
			: this(logoffHandler, comApiHandler, null)
		{
		}

		public ControlMenuFactory(ILogoffMenuActionHandler logoffHandler, IComApiMenuHandler comApiHandler, HelpMenuActionHandler helpHandler)
		{
			myLogoffHandler = logoffHandler;
			myComApiHandler = comApiHandler;
			myHelpHandler = helpHandler;
		}
	}
}
