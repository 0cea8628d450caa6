/*
 * Drives one hosted trader component through its lifecycle. The constructor shows a loading splash
 * and hands it initialize, which builds the application controller and swaps in its logon control.
 * After that, login-state notifications from the application controller decide what the shared
 * CQGTUserControl hosts: a logging-off splash, the integrated trading control once logged on, or
 * the logon control again after logoff. Logon, Logoff and ProposeSymbol are marshalled onto
 * Synchronizer.Context, and application events are raised again to the host through this class's
 * own events.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using QUAREVIA.Trader.ApplicationController;
using QUAREVIA.Trader.ApplicationController.Menu;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.OneTimePassword;
using QUAREVIA.Trader.Services.Lifecycle;
using QUAREVIA.Trader.Services.Lifecycle.ComApi;
using QUAREVIA.Trader.Services.Lifecycle.Utility;
using QUAREVIA.Trader.UI.Controls.IntegratedControl;
using QUAREVIA.Trader.UI.Controls.OneTimePassword;
using QUAREVIA.Trader.UI.Controls.StatusBarPanel;
using ApplicationMode = QUAREVIA.Trader.Services.Lifecycle.ApplicationMode;

namespace QUAREVIA.Trader.ComponentController
{
    internal sealed class ComponentController : ITraderControl, IApplicationLifecycleController, ILogoffMenuActionHandler
    {
        private readonly CQGTUserControl _control;
        private IApplicationController _appController;
        private IComApiMenuHandler _comApiMenuHandler;
        private LogonState _logonState;
        private SplashControl.SplashControl _splashControl;

        public event Action<string> LocalizedMessageReceived;

        public event Action<string> ConnectionStatusChanged;

        public event Action HelpRequested;

        public event Action LoadCompleted;

        public event Action<LogonState> LoginStateChanged;

        public event Action Initialized;

        /// <summary>
        /// Starts in NotAuthenticated and captures the WinForms synchronization context before any
        /// UI is built. Creating the application controller is left to initialize, which is passed
        /// to the loading splash rather than called here.
        /// </summary>
        public ComponentController()
        {
            _logonState = LogonState.NotAuthenticated;
            SynchronizerHelper.InitializeFromWinFormsContext();
            _control = new CQGTUserControl();
            _splashControl = new SplashControl.SplashControl(SplashControl.SplashControlMode.Loading, initialize);
            _control.AssignControl(_splashControl);
            _splashControl.ShowInProgress();
        }

        /// <summary>
        /// Builds the application controller in DataAccessLayer mode with an auto-update callback
        /// that never asks for updates. It then wires the controller's events, shows its logon
        /// control and raises Initialized last.
        /// </summary>
        private void initialize()
        {
            // Lets pending window messages run so the splash can paint before the heavier
            // construction below.
            Application.DoEvents();
            ApplicationCustomizationParameters applicationCustomizationParameters = new ApplicationCustomizationParameters
                                                                                        {
                                                                                            ApplicationMode = ApplicationMode.DataAccessLayer,
                                                                                            AutoUpdateCallback = new AutoUpdateCallbackStub()
                                                                                        };
            _splashControl.ShowCompletion();
            // Subscribed before the application controller is constructed, so a
            // ComponentManagerStarted raised during construction is still caught; onLoadCompleted
            // removes the handler again.
            ApplicationController.ApplicationController.ComponentManagerStarted += onLoadCompleted;

            _appController = new ApplicationController.ApplicationController(applicationCustomizationParameters);
            // The cast requires the concrete ApplicationController type; the menu handler is kept
            // for the ActiveX menu built on LoggedOn.
            _comApiMenuHandler = ((ApplicationController.ApplicationController)_appController).ComApiMenuHandler;

            _appController.LoginStateChanged += onLoginStateChanged;
            _appController.ForcedExitRequested += processForcedExit;
            // A forced restart is handled exactly like a forced exit: both force a logoff.
            _appController.ForcedRestartRequested += processForcedExit;
            _appController.LocalizedMessageReceived += processLocalizedMessageReceived;
            _appController.HelpRequested += processHelpRequested;

            _control.AssignControl(_appController.GetLogonControlWithScrollbars());
            if (Initialized != null)
                Initialized();
        }

        public bool IsActiveX { get; set; }

        /// <summary>
        /// Always returns the same host control. With recreate set, it rebuilds the logon control
        /// but swaps it in only while NotAuthenticated. In LoggingOff it shows the logging-off
        /// splash instead, and the logon control appears later when onLoginStateChanged sees
        /// NotAuthenticated. Other states, or a call before initialize has run, return the host
        /// unchanged.
        /// </summary>
        public UserControl GetUserControl(bool recreate)
        {
            if (recreate && _appController != null)
            {
                switch (LogonState)
                {
                    case LogonState.LoggingOff:
                        showSplashScreenOnLoggingOff();
                        _appController.RecreateLogonControl();
                        break;
                    case LogonState.NotAuthenticated:
                        _appController.RecreateLogonControl();
                        _control.AssignControl(_appController.GetLogonControl());
                        break;
                }
            }
            
            return _control;
        }

        public void Logon(string userName, string password)
        {
            if (_appController == null) return;
            // Post queues the logon on the UI context and returns at once; before initialize has
            // run, the call does nothing.
            Synchronizer.Context.Post(args => _appController.Logon(userName, password), null);
        }

        /// <summary>
        /// Unlike Logoff, uses Send, so the forced logoff finishes on the UI context before this
        /// returns. It is skipped when the application controller reports NotAuthenticated.
        /// </summary>
        public void SyncLogoff()
        {
            if (_appController != null && _appController.LogonState != LogonState.NotAuthenticated)
            {
                Synchronizer.Context.Send(args => _appController.Logoff(true), null);
            }
        }

        /// <summary>
        /// Returns true whether or not a logoff was queued, so the result says nothing about the
        /// outcome.
        /// </summary>
        public bool Logoff(bool isForcedLogoff)
        {
            if (_appController != null)
            {
                Synchronizer.Context.Post(args => _appController.Logoff(isForcedLogoff), null);
            }
            return true;
        }

        public void ProposeSymbol(string symbol)
        {
            if (_appController != null)
            {
                // The symbol travels as the Post state argument and is cast back inside the
                // callback.
                Synchronizer.Context.Post(args => _appController.ProposeSymbol((string)args), symbol);
            }
        }

        /// <summary>
        /// Reports the state last stored by onLoginStateChanged, not the application controller's
        /// own state.
        /// </summary>
        public LogonState LogonState
        {
            [DebuggerStepThrough]
            get { return _logonState; }
        }

        public string ClientId
        {
            [DebuggerStepThrough]
            get { return _appController.ClientId; }
            [DebuggerStepThrough]
            set { _appController.ClientId = value; }
        }

        /// <summary>
        /// A logoff chosen from the menu is never forced.
        /// </summary>
        void ILogoffMenuActionHandler.Logoff()
        {
            Logoff(false);
        }

        /// <summary>
        /// Runs on the thread that raised the event, without going through Synchronizer.Context.
        /// </summary>
        private void processForcedExit()
        {
            _appController.Logoff(true);
        }

        /// <summary>
        /// Replaces the splash field with a new LoggingOff splash that has no callback;
        /// onLoginStateChanged later calls ShowCompletion on this instance.
        /// </summary>
        private void showSplashScreenOnLoggingOff()
        {
            _splashControl = new SplashControl.SplashControl(SplashControl.SplashControlMode.LoggingOff, null);
            _control.AssignControl(_splashControl);
            _splashControl.ShowInProgress();
        }

        /// <summary>
        /// Ignores a repeat of the current state. Otherwise it moves the connection-status
        /// subscription (added at TraderAuthenticated, removed at NotAuthenticated). It shows the
        /// logging-off splash only on a LoggedOn to LoggingOff step, then stores the new state and
        /// swaps the hosted control. LoginStateChanged is raised last, so listeners already see the
        /// updated LogonState.
        /// </summary>
        private void onLoginStateChanged(LogonState logonState)
        {
            if (_logonState != logonState)
            {
                switch (logonState)
                {
                    case LogonState.TraderAuthenticated:
                        ComponentHome<DataAccess.SessionManager.ConnectionState.IConnectionStatusMonitor>
                            .GetComponent().ConnectionStatusChanged += processConnectionStatusChanged;
                        break;
                    case LogonState.NotAuthenticated:
                        ComponentHome<DataAccess.SessionManager.ConnectionState.IConnectionStatusMonitor>
                            .GetComponent().ConnectionStatusChanged -= processConnectionStatusChanged;
                        break;
                }
                if (_logonState == LogonState.LoggedOn && logonState == LogonState.LoggingOff)
                {
                    showSplashScreenOnLoggingOff();
                }
                // Stored before the swap below, so LogonState already reports the new state while
                // the integrated or logon control is created.
                _logonState = logonState;
                switch (logonState)
                {
                    case LogonState.LoggedOn:
            
                        // For example: ActiveX with the COM API disabled gets no COM handler;
                        // ActiveX otherwise gets _comApiMenuHandler; a non-ActiveX host gets no
                        // COM handler but a HelpMenuActionHandler.
                        ControlMenuFactory controlMenuFactory;
                    
                        // Setting menu item handlers for integrated control.
                        if (IsActiveX)
                        {
                            if (BrandInfo.IsComApiDisabledForActiveX)
                                controlMenuFactory = new ControlMenuFactory(this, null);
                            else
                                controlMenuFactory = new ControlMenuFactory(this, _comApiMenuHandler);
                        }
                        else
                        {
                            controlMenuFactory = new ControlMenuFactory(this, null, new HelpMenuActionHandler());
                        }
                    
                        _control.AssignControl(_appController.CreateNewIntegratedControl(
                            new IntegratedControlCustomizationParameters(StatusBarMode.TraderAuthenticationWithUpdates, controlMenuFactory)));
                        break;
                    case LogonState.NotAuthenticated:
                        // Default components are loaded before the one-time-password provider is
                        // fetched and given OneTimePasswordForm.Show as its request handler.
                        ComponentManager.LoadDefault();
                        ComponentHome<IOneTimePasswordProvider>.GetComponent().RegisterRequestHandler(OneTimePasswordForm.Show);
                        // Completes whichever splash is current: the loading one, or the one from
                        // showSplashScreenOnLoggingOff.
                        _splashControl.ShowCompletion();
                        _control.AssignControl(_appController.GetLogonControl());
                        // Sends an empty status so the host can clear the last connection-quality
                        // text.
                        onConnectionStatusChanged(string.Empty);
                        break;
                }
                if (LoginStateChanged != null) 
                    LoginStateChanged(logonState);
            }
        }

        private void processConnectionStatusChanged(object sender, Trader.DataAccess.SessionManager.ConnectionState.ConnectionStatusEventArgs e)
        {
            // Forwards the connection quality to the host as text.
            onConnectionStatusChanged(e.ConnectionQualityInfo.ToString());
        }

        private void onConnectionStatusChanged(string connectionStatusMessage)
        {
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(connectionStatusMessage);
            }
        }

        private void processLocalizedMessageReceived(string localizedMessage)
        {
            if (LocalizedMessageReceived != null)
                LocalizedMessageReceived(localizedMessage);
        }

        private void processHelpRequested()
        {
            // A host handler takes precedence; the application controller's default help runs only
            // when nobody has subscribed.
            if (HelpRequested != null)
                HelpRequested();
            else
                _appController.DefaultHelpHandler();
        }

        /// <summary>
        /// Handles the event once: it unsubscribes from the static ComponentManagerStarted before
        /// raising LoadCompleted, so later starts no longer reach this instance.
        /// </summary>
        void onLoadCompleted()
        {
            ApplicationController.ApplicationController.ComponentManagerStarted -= onLoadCompleted;
            if (LoadCompleted != null)
                LoadCompleted();
        }

        /// <summary>
        /// Auto-update callback that reports that no update is needed and ignores stop requests and
        /// logon reports.
        /// </summary>
        private sealed class AutoUpdateCallbackStub : IAutoUpdateCallback
        {
            public bool IsApplicationUpdatesRequied(Trader.DataAccess.SCWebService.CheckForUpdateResult results, string currentVersion,
                                                    Control control, Action<int, int> updateProgress, Action resetControls)
            {
                // False tells the caller that no application update is required.
                return false;
            }

            public void StopAutoUpdate()
            {

            }

            public void ReportSuccessfulLogon(string name, string password, int traderId)
            {
            }
        }
    }
}
