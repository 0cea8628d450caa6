/*
 * Holds, in one shared instance, the signed-in user's credentials and the feature enablements
 * granted by an authentication server, and exposes them as flags. The constructor reads the server
 * address and port from a parameters file and advances a per-user session counter in the registry;
 * SessionID joins that counter to a GUID stored beside it. Credentials come from a saved file or a
 * login dialog and are written back or deleted according to the startup options. GetEnablements
 * runs a retry loop that builds a fresh authentication handler and shows a progress dialog. On
 * success it copies the server's answers into fields and raises EnablementsChanged; on failure an
 * error dialog's button chooses between retrying, re-entering credentials and cancelling.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche.Authentication;
using DalleZo.Utility;
using Microsoft.Win32;
using DalleZo.Avalanche.KitSupport;
using System.IO;
using DalleZo.Utility.NetworkProxies;
using DalleZo.Utility.XMLRPC;
using DalleZo.Avalanche.Startup.Logic;


namespace DalleZo.Avalanche
{
	/// <summary>
	/// Reached only through Instance, since the constructor is private, so the credentials,
	/// enablement fields and current authentication handler are shared by all callers.
	/// </summary>
	public class EnablementsHandler
	{
		/// <summary>
		/// Only the first four names are distinct values; the rest are aliases, so UserInvalid and
		/// Failed both equal Cancelled, Offline and Failure equal CancelledAltLogin, and the last
		/// three equal ReviseCredentials. A switch cannot list an alias beside the name it equals.
		/// </summary>
		public enum EnablementsResult
		{
			Ok, 
			Cancelled,
			CancelledAltLogin,
			ReviseCredentials,
			UserInvalid = Cancelled,
			Offline = CancelledAltLogin,
			UserInvalidRetry = ReviseCredentials,
			Failure = CancelledAltLogin,
			Failed = Cancelled,
			InvalidCredentials = ReviseCredentials,
			NotAuthorized = ReviseCredentials
		}
		/// <summary>
		/// Created when the class is first used, so that first use reads the parameters file and
		/// writes the session counter in the registry.
		/// </summary>
		public static readonly EnablementsHandler Instance = new EnablementsHandler();
		/// <summary>
		/// Its Username and Password, when not null, take precedence over the user-entered
		/// credentials in GetEnablements and in the not-enabled message.
		/// </summary>
		private EnablementsParametersConfigReader myCfgReader;
		private string myUsername = "";
		private string myPassword = "";
		/// <summary>
		/// Null until a successful GetEnablements; IsCodeEnabled reports false while it is null.
		/// </summary>
		private string[] myAllCodes;

		public delegate void EnablementsChangedEventType();
		public event EnablementsChangedEventType EnablementsChanged;

		/// <summary>
		/// ORed into most Allow getters and into the window limit; GetEnablements sets it back to
		/// false before authenticating.
		/// </summary>
		private bool myAllowAllDebug = false;

		private bool myAllowBaseApp = false;
		private bool myAllowTimeAndSales = false;
		private bool myAllowFootprint = false;
		private bool myAllowMarketProfile = false;
		private bool myAllowDDE = false;
		private bool myAllowWMGWSAG = false;
		private bool myAllowWMGWSEEN = false;
		private bool myAllowWMGWSEN = false;
		private bool myAllowWMGWSWCC = false;
		private bool myAllowWMUR = false;
		private bool myAllowDataExport = false;
		private bool myAllowTIStudies = false;
		private bool myAllowOptionSource = false;
		private bool myAllowQuotesBoard = false;
		private bool myAllowQuotesGrid = false;
		private bool myAllowCharts = false;
		private bool myAllowOptionBoard = false;
		private bool myAllowDataTable = false;
		private bool myAllowCashGrain = false;
		private bool myAllowAG = false;
		private bool myAllowEnergy = false;
		private bool myAllowQuantumKit = false;

		private bool myAllowDJNewsPlus = false;
		private bool myAllowDJNewsPlusGlobal = false;
		private bool myAllowDJNewsPlusEnergy = false;
		private bool myAllowFRNews = false;
		private bool myAllowAMP = false;
		private bool myAllowAMG = false;
		private bool myAllowMarketDepth = false;
		private bool myAllowTradingQUAREVIA = false;
		private bool myAustralianMarket = false;
		private bool myCreditCardDeclined = false;
		private bool myAccountSuspended = false;
		/// <summary>
		/// Placeholder until GetEnablements reads the real limit from the server.
		/// </summary>
		private int myMaxAllowedTopLevelWindows = 1;
		/// <summary>
		/// Replaced by "address:port" from the parameters file when that file is valid.
		/// </summary>
		private string myAuthenticationAddress = "auth.example";
		private DalleZo.Avalanche.Authentication.PlattsCat[] myAllowedPlatts = null;
		private bool myAllowExtendedExpressions = false; //FSWII-227: Enablements: Extended expression syntax;
		private bool myDisplayQSAAggregations = false;

		/// <summary>
		/// True only when the parameters file was read and gave a non-blank server address; without
		/// it GetEnablements shows a message box and returns Cancelled.
		/// </summary>
		private bool myInitOk = false;
		/// <summary>
		/// The handler from the latest attempt; each loop pass aborts the previous one before
		/// building a new one.
		/// </summary>
		private DalleZo.Avalanche.Authentication.AuthenticationHandler myAuthHandler = null;

		private NetworkProxyHandler myNetworkProxy = null;

		private EnablementsHandler()
		{
			myCfgReader = new EnablementsParametersConfigReader("EnablementsParameters.xml");
			myInitOk = myCfgReader.ReadParameters();
			// The null test runs before Trim so a missing address yields false rather than an
			// exception, and &= means both conditions must hold.
			myInitOk &= ((myCfgReader.ServerAddress != null) && (myCfgReader.ServerAddress.Trim() != ""));
			// Example: address " host " with port 8080 gives "host:8080".
			if (myInitOk)
				myAuthenticationAddress = myCfgReader.ServerAddress.Trim() + ":" + myCfgReader.ServerPort;

			// Runs once per instance, and the instance is created once per process, so each start
			// of the program moves the stored counter on by one.
			UpdateSessionNumber();
		}

        #region "Modifications for Session ID"
        /// <summary>
        /// Example: a stored GUID g and counter 7 give "g-007".
        /// </summary>
        public string SessionID
        {
            get
            {
                return GetSessionGUID() + "-" + GetSessionNumber();
            }
        }
        
        private string GetSessionGUID()
        {
            string returnValue;

            // CreateSubKey opens the key or creates it when absent, so the lookup works on first
            // use.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\Session"))
            {
                returnValue = (string)key.GetValue("GUID");
                // The first call for a user creates and stores a GUID; later calls and later runs
                // reuse it.
                if (returnValue == null)
                {
                    returnValue = Guid.NewGuid().ToString();
                    key.SetValue("GUID", returnValue);
                }
            }

            return returnValue;
        }

        private string GetSessionNumber()
        {
            int returnValue;

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\Session"))
            {
                // A missing value reads as 0, which is treated as "no number yet"; the cast
                // expects the value to be stored as an integer.
                returnValue = (int)key.GetValue("ID", 0);
                if (returnValue == 0)
                {
                    Random r = new Random();
                    // Next(999) draws from 0 to 998.
                    returnValue = r.Next(999);
                    key.SetValue("ID", returnValue);
                }
            }

            // Zero-padded to three digits, so 5 becomes "005".
            return returnValue.ToString("000");
        }

        /// <summary>
        /// Advances the stored counter, wrapping within 1 to 999 and never storing 0.
        /// </summary>
        private void UpdateSessionNumber()
        {
            using(RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\Session"))
            {
                int sessionNumber = (int)key.GetValue("ID", 0);
                if (sessionNumber == 0)
                {
                    Random r = new Random();
                    sessionNumber = r.Next(999);
                }
                // Example: 42 becomes 43; 999 becomes 1000 % 1000 = 0, which the next step turns
                // into 1.
                sessionNumber = (sessionNumber + 1) % 1000;
                if (sessionNumber == 0)
                    sessionNumber = 1;

                key.SetValue("ID", sessionNumber);

            }
        }
        #endregion

		public NetworkProxyHandler NetworkProxy
		{
			get { return myNetworkProxy; }
			set { myNetworkProxy = value; }
		}
		
		public string AuthenticationAddress
		{
			get { return myAuthenticationAddress; }
			set { myAuthenticationAddress = value; }
		}

		/// <summary>
		/// Each read builds a new UserParameters from the two fields, so edits to the returned
		/// object change nothing until it is assigned back. Assigning null clears both fields to
		/// empty strings.
		/// </summary>
		private UserParameters CurrentUserParameters
		{
			get { return new UserParameters(myUsername, myPassword); }
			set
			{
				myUsername = value != null ? value.Username : "";
				myPassword = value != null ? value.Password : "";
			}
		}

		/// <summary>
		/// With saving turned off the file is deleted instead, so stored credentials do not outlive
		/// the option being switched off.
		/// </summary>
		public void SaveUserParameters()
		{
            if (AppStartupOptions.SaveLoginInfo)
            {
                FileInfo fi = AvalancheUI.AvalancheApp.GetApplicationDataFile("UserParameters.xml");
                CurrentUserParameters.SaveToFile(fi.FullName);
            }
            else
            {
                DeleteUserParametersFile();
            }
		}

        /// <summary>
        /// A failed delete is swallowed and the caller carries on as if it had succeeded.
        /// </summary>
        private void DeleteUserParametersFile()
        {
            FileInfo fi = AvalancheUI.AvalancheApp.GetApplicationDataFile("UserParameters.xml");
            if (fi.Exists) 
            {
                try
                {
                    fi.Delete();
                }
                catch
                { //ignore
                }
            }
        }

		/// <summary>
		/// Returns true only when the file exists, saving is on and loading does not throw. With
		/// saving off the file is deleted and false returned; a load exception leaves the current
		/// credentials unchanged.
		/// </summary>
		private bool LoadUserParameters()
		{
			FileInfo fi = AvalancheUI.AvalancheApp.GetApplicationDataFile("UserParameters.xml");
			if ( fi.Exists )
			{
			    try
			    {
                    if (AppStartupOptions.SaveLoginInfo)
                    {
                        CurrentUserParameters = UserParameters.LoadFromFile(fi.FullName);
                        return true;
                    }
                    else
                    {
                        DeleteUserParametersFile();
                    }
			    }
			    catch(Exception)
			    { //ignore
			        
			    }
			}

			return false;
		}
        
        /// <summary>
        /// The editor works on the copy returned by CurrentUserParameters; only an OK result
        /// assigns it back and saves it, so Cancel leaves the credentials as they were.
        /// </summary>
        private bool AskForUserParameters(bool isLogin)
        {
            UserParameters deepCopy = this.CurrentUserParameters;
            UserParametersEditor editor = new UserParametersEditor(deepCopy);

            KitParametersEditor paramsEditor = new KitParametersEditor(deepCopy, editor, editor,
                new BoolFunction(editor.IsContentValid), new VoidFunction(editor.ApplyChanges));

            using (KitParametersDialog dlg = new KitParametersDialog(paramsEditor))
            {
                // For a login the dialog is retitled, its OK button relabelled and it is shown in
                // the taskbar; otherwise the dialog's own defaults apply.
                if (isLogin)
                {
                    dlg.Text = "Login";
                    dlg.OkButtonText = "Login";
                    dlg.ShowInTaskbar = true;
                }

                if (dlg.ShowDialog(Form.ActiveForm) != DialogResult.OK)
                    return false;
            }

            // Assigning the copy back must come before SaveUserParameters, which writes the
            // current fields.
            this.CurrentUserParameters = deepCopy;
            SaveUserParameters();
            return true;
        }

		/// <summary>
		/// The prompt is skipped only when a saved file loaded and AlwaysPromptForLogin is off;
		/// with that option on, the dialog still appears, filled with any loaded values.
		/// </summary>
		public bool InitializeUserParameters()
		{
			bool loaded = LoadUserParameters();
            if (!AppStartupOptions.AlwaysPromptForLogin && loaded)
				return true;
            return AskForUserParameters(true);
		}

        /// <summary>
        /// Same editor as InvokeDataSourcePropsDialog, but with login titles and taskbar display.
        /// </summary>
        public bool InvokeLoginDialog()
        {
            return AskForUserParameters(true);
        }

		#region Authentication code
		/// <summary>
		/// Authenticates against the server and stores the granted enablements, looping while the
		/// user picks Retry or Yes in an error dialog. forceLogin and systemCleanupOnError go to
		/// the progress dialog; routeMap is not used here. Returns Ok only when the base product or
		/// option source is granted.
		/// </summary>
		public EnablementsResult GetEnablements(IWin32Window parent, bool forceLogin, bool systemCleanupOnError, RouteMap routeMap)
		{
			myAllowAllDebug = false;

			if ( myInitOk )
			{
				DialogResult eRes;

				// Each continue starts a fresh attempt with a new handler; each return leaves the
				// method; the one break reaches the final mapping of eRes after the loop.
				while (true)
				{
					// Aborts the previous attempt's handler so it does not keep running beside the
					// new one.
					if (myAuthHandler != null)
					{
						myAuthHandler.AbortAsync();
						myAuthHandler = null;
					}

					myAuthHandler = new VelleMexXMLRPCAuthenticationHandler(myCfgReader.Username != null ? myCfgReader.Username : myUsername,
						myCfgReader.Password != null ? myCfgReader.Password : myPassword, myAuthenticationAddress);

					DialogResult dlgResult = DialogResult.None;

					// The progress dialog drives the handler. OK means authenticated, No means a
					// failure described by AuthenticationResult, and Cancel aborts the handler and
					// returns Cancelled.
					using (EnablementsProgressDialog dlg = new EnablementsProgressDialog(this, myAuthHandler, forceLogin, systemCleanupOnError))
					{
						dlgResult = dlg.ShowDialog(parent);
						if (dlgResult == DialogResult.Cancel)
						{
							myAuthHandler.AbortAsync();
							return EnablementsResult.Cancelled;
						}
					}

					if (dlgResult == DialogResult.OK)
					{
						// These reads rely on the handler having completed with an OK result.
						myAllCodes = myAuthHandler.GetEnabledCodes();

						myAllowBaseApp = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECBaseProduct);
						myAllowDDE = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECDDE);
						myAllowTimeAndSales = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECTimeAndSales);
						myAllowFootprint = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECFootprint);
						myAllowMarketProfile = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECMarketProfile);
						myAllowWMGWSAG = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECWMapGWSAG);
						myAllowWMGWSEEN = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECWMapGWSEEN);
						myAllowWMGWSEN = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECWMapGWSEN);
						myAllowWMGWSWCC = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECWMapGWSWCC);
						myAllowWMUR = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECWMapUR);
						myAllowDataExport = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECDataExport);
						myAllowTIStudies = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECTIStudies);
						myAllowOptionSource = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECOptionSource);
						myAllowQuotesBoard = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECQuotesBoard);
						myAllowQuotesGrid = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECQuotesGrid);
						myAllowCharts = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECCharts);
						myAllowTIStudies = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECTIStudies);
						myAllowOptionBoard = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECOptionBoard);
						myAllowDataTable = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECDataTable);
						myAllowCashGrain = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECCashGrain);
						myAllowAG = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECAG);
						myAllowEnergy = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECEnergy);
						myAllowQuantumKit = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECQuantumKit);

						myAllowDJNewsPlus = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECDJNewsPlus);
						myAllowDJNewsPlusGlobal = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECDJNewsPlusGlobal);
						myAllowDJNewsPlusEnergy = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECDJNewsPlusEnergy);
						myAllowFRNews = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECFRNews);
						myAllowAMP = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECAMP);
						myAllowAMG = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECAMG);
						myAllowMarketDepth = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECMarketDepth);
						myAllowTradingQUAREVIA = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECCQG);
						// Decided locally rather than by the server.
						myAllowExtendedExpressions = ShouldAllowExtendedExpressions(); //FSWII-227: Enablements: Extended expression syntax

						// Read from a machine-wide registry value rather than from the server.
						myDisplayQSAAggregations = ShouldDisplayQSAAggregations();

						myAustralianMarket = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECAustralia);
						myCreditCardDeclined = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECCCDeclined);
						myAccountSuspended = myAuthHandler.GetBoolEnablementFor(EnablementsCategories.ECAccountSuspended);
						// Overwrites the default of 1 set on the field.
						myMaxAllowedTopLevelWindows = myAuthHandler.GetIntEnablementFor(EnablementsCategories.ECMaxWindows);
						myAllowedPlatts = myAuthHandler.GetPlattsCategories();

                        // Authenticating is not enough: unless the base product or option source
                        // is granted, the user is told the account is not enabled, even if other
                        // flags are set.
                        if ((myAllowBaseApp || myAllowOptionSource) )
						{
							FireEnablementsChanged();
							return EnablementsResult.Ok;
						}

						eRes = DialogResult.None;

						using (ErrorStatusDlg dlg = new ErrorStatusDlg())
						{
							dlg.UpperText = "The user name of " + (myCfgReader.Username != null ? myCfgReader.Username : myUsername) +
                                " is not enabled for " + AvalancheResources.CompanyInfo.FullProductName + ".";
							dlg.LowerText = "Please contact your local DalleZo sales representative.\n" +
                                "You may also click the Retry button if you feel that you have received this message in error or contact " +
                                AvalancheResources.CompanyInfo.CompanyName + " technical support at:";

							eRes = dlg.ShowDialog(parent);
						}

						// Any button except Cancel, such as Retry, returns ReviseCredentials so
						// the caller can ask for new credentials.
						return eRes != DialogResult.Cancel ? EnablementsResult.ReviseCredentials : EnablementsResult.Cancelled;
					}
					else if (dlgResult == DialogResult.No)
					{
						// The account is signed in elsewhere and the server allows a forced
						// takeover: Yes loops with forceLogin set, No returns CancelledAltLogin.
						if (myAuthHandler.AuthenticationResult == AuthenticationResult.AlreadyConnected)
						{
							eRes = DialogResult.None;

							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "Our records indicate that you are currently logged in from another location. Click the Yes button to disconnect remote session and login from this location.";
                                dlg.LowerText = "Click the No button to cancel login or call " + AvalancheResources.CompanyInfo.CompanyName + 
                                    " technical support if you feel that you've received this message in error.";
								dlg.btnRetry.Text = "&Yes";
								dlg.btnRetry.DialogResult = DialogResult.Yes;

								dlg.btnCancel.Text = "&No";
								dlg.btnCancel.DialogResult = DialogResult.No;

								eRes = dlg.ShowDialog(parent);
							}

							if (eRes == DialogResult.No)
								return EnablementsResult.CancelledAltLogin;

							// Stays true for the remaining passes, so every later progress dialog
							// in this call is built with it.
							forceLogin = true;
							continue;
						}
						else if (myAuthHandler.AuthenticationResult == AuthenticationResult.AlreadyConnectedNoForceAvailable)
						{
							// Same situation without a forced takeover: Yes retries with
							// forceLogin unchanged, hoping the remote session has ended.
							eRes = DialogResult.None;

							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "Our records indicate that you are currently logged in from another location. Click the Yes button to retry connecting after your remote session is disconnected.";
                                dlg.LowerText = "Click the No button to cancel login or call " + AvalancheResources.CompanyInfo.CompanyName + 
                                    " technical support if you feel that you've received this message in error.";
								dlg.btnRetry.Text = "&Yes";
								dlg.btnRetry.DialogResult = DialogResult.Yes;

								dlg.btnCancel.Text = "&No";
								dlg.btnCancel.DialogResult = DialogResult.No;

								eRes = dlg.ShowDialog(parent);
							}

							if (eRes != DialogResult.No)
								continue;

							return EnablementsResult.CancelledAltLogin;
						}
						else if (myAuthHandler.AuthenticationResult == AuthenticationResult.MustUpgrade)
						{
							// Offers only an OK button and always returns Cancelled, since
							// retrying cannot help.
							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "The version of the product you are using is out of date and can not be connected to the server.";
                                dlg.LowerText = "If you have problems with upgrading the product, please contact " + AvalancheResources.CompanyInfo.CompanyName + 
                                    " technical support at:";
								dlg.ShowOkButtonOnly();
								dlg.ShowDialog(parent);
							}
							return EnablementsResult.Cancelled;
						}
						else if (myAuthHandler.BadCredentials)
						{
							// BadUsername gives "user name", BadUsernameOrPassword gives "username
							// or password", and any other bad-credentials result gives "password".
							string sessionType =
								   myAuthHandler.AuthenticationResult == AuthenticationResult.BadUsername ? "user name" :
									(myAuthHandler.AuthenticationResult == AuthenticationResult.BadUsernameOrPassword ? "username or password" :  "password");

							eRes = DialogResult.None;

							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "The server has refused authorization because an invalid " + sessionType + " was entered.\n" +
									"Please click the Retry button and type in the correct " + sessionType + ".";
                                dlg.LowerText = "If the problem persists, please contact " + AvalancheResources.CompanyInfo.CompanyName + 
                                    " technical support at:";

								eRes = dlg.ShowDialog(parent);
							}

							return eRes != DialogResult.Cancel ? EnablementsResult.ReviseCredentials : EnablementsResult.Cancelled;
						}
						else if (myAuthHandler.AuthenticationResult == AuthenticationResult.InternalError ||
								myAuthHandler.AuthenticationResult == AuthenticationResult.MDSDown ||
								myAuthHandler.AuthenticationResult == AuthenticationResult.ServerBusy)
						{
							// Server-side trouble: Retry starts a new attempt, any other button
							// returns Cancelled.
							eRes = DialogResult.None;

							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "The server is currently unavailable, please wait a few seconds and click the Retry button.";
                                dlg.LowerText = "If the problem persists, please contact " + AvalancheResources.CompanyInfo.CompanyName + 
                                    " technical support at:";

								eRes = dlg.ShowDialog(parent);
							}

							if (eRes == DialogResult.Retry)
								continue;
							else
								return EnablementsResult.Cancelled;
						}
						else if (myAuthHandler.AuthenticationResult == AuthenticationResult.ServerNotFound)
						{
							// The server's name could not be resolved; Retry loops, anything else
							// cancels.
							eRes = DialogResult.None;

							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "Server address could not be resolved, please check your network settings and click the Retry button.";
								dlg.LowerText = "If the problem persists, please contact your network administrator or \n" +
                                    AvalancheResources.CompanyInfo.CompanyName + " technical support at:";
                                    
								eRes = dlg.ShowDialog(parent);
							}

							if (eRes == DialogResult.Retry)
								continue;
							else
								return EnablementsResult.Cancelled;
						}
						else if (myAuthHandler.AuthenticationResult == AuthenticationResult.ServerPortClosed ||
								myAuthHandler.AuthenticationResult == AuthenticationResult.ServerNotAvailable)
						{
							// The name resolved but no connection was made; Retry loops, anything
							// else cancels.
							eRes = DialogResult.None;

							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "Server address was resolved, but the connection could not be established. Please check your network settings and click the Retry button.";
								dlg.LowerText = "If the problem persists, please contact your network administrator or \n" +
                                    AvalancheResources.CompanyInfo.CompanyName + " technical support at:";

								eRes = dlg.ShowDialog(parent);
							}

							if (eRes == DialogResult.Retry)
								continue;
							else
								return EnablementsResult.Cancelled;
						}
						else if (myAuthHandler.AuthenticationResult == AuthenticationResult.ProxyError)
						{
							// Proxy failure; Retry loops, anything else cancels.
							eRes = DialogResult.None;

							using (ErrorStatusDlg dlg = new ErrorStatusDlg())
							{
								dlg.UpperText = "The connection could not be established due to network proxy problem. Please check your proxy settings and click the Retry button.";
								dlg.LowerText = "If the problem persists, please contact your network administrator or \n" +
                                    AvalancheResources.CompanyInfo.CompanyName + " technical support at:";

								eRes = dlg.ShowDialog(parent);
							}

							if (eRes == DialogResult.Retry)
								continue;
							else
								return EnablementsResult.Cancelled;
						}
						else
						{
							{
								// Fallback for results not matched above: shows the handler's last
								// exception message and authentication stage and adds a
								// credentials button. Retry loops; any other button breaks out of
								// the loop.
								eRes = DialogResult.None;

								using (ErrorStatusDlg dlg = new ErrorStatusDlg())
								{
									dlg.UpperText = myAuthHandler.LastExceptionMessage + " [Stage " + myAuthHandler.AuthStage.ToString() + "] " +
										"\nPlease check your network settings and click the Retry button.";
									dlg.LowerText = "If the problem persists, please contact your network administrator or \n" +
                                        AvalancheResources.CompanyInfo.CompanyName + " technical support at:";
									dlg.ShowCredentialsButton = true;

									eRes = dlg.ShowDialog(parent);
								}

								if (eRes == DialogResult.Retry)
									continue;
							}
								break;
						}
					}

					// Reached when the progress dialog returns something other than OK, No or
					// Cancel.
					return EnablementsResult.Cancelled;
				} //while
				
				// Reached only through the break in the fallback branch: an Abort result from that
				// error dialog maps to ReviseCredentials, anything else to Cancelled.
				return eRes == DialogResult.Abort ? EnablementsResult.ReviseCredentials : EnablementsResult.Cancelled;
			}
			else
			{
				// The parameters file was unreadable or gave no server address, so no attempt is
				// made.
				MessageBox.Show(parent, "Missing or corrupted file EnablementsParameters.xml, please reinstall the application", AvalancheResources.CompanyInfo.FullProductName);
			}
			return EnablementsResult.Cancelled;
		}

		/// <summary>
		/// Same editor as the login dialog, without the login titles or taskbar display.
		/// </summary>
		public bool InvokeDataSourcePropsDialog()
		{
			return AskForUserParameters(false);
		}
		#endregion

		#region Public properties
		public string Username
		{
			get	{ return myUsername; }
			set { myUsername = value; }
		}

		public string Password
		{
			get { return myPassword; }
			set { myPassword = value; }
		}

		/// <summary>
		/// Returns the stored array itself, so its contents are those from the last successful
		/// GetEnablements; null before that.
		/// </summary>
		public string[] AllCodes
		{
			get { return myAllCodes; }
		}

		/// <summary>
		/// This getter and most below OR the server-granted flag with the debug flag, so the debug
		/// flag turns the feature on regardless of the server.
		/// </summary>
		public bool AllowBaseProduct
		{
			get { return myAllowBaseApp || myAllowAllDebug; }
		}
		public bool AllowTimeAndSales
		{
			get { return myAllowTimeAndSales || myAllowAllDebug; }
		}

		public bool AllowFootprint
		{
			get { return myAllowFootprint || myAllowAllDebug; }
		}

		public bool AllowMarketProfile
		{
			get { return myAllowMarketProfile || myAllowAllDebug; }
		}

		public bool AllowDDE
		{
			get { return myAllowDDE || myAllowAllDebug; }
		}

		public bool AllowOptionSource
		{
			get { return myAllowOptionSource || myAllowAllDebug; }
		}

		public bool AllowQuotesBoard
		{
			get { return myAllowQuotesBoard || myAllowAllDebug; }
		}

		public bool AllowQuotesGrid
		{
			get { return myAllowQuotesGrid || myAllowAllDebug; }
		}

		public bool AllowCharts
		{
			get { return myAllowCharts || myAllowAllDebug; }
		}

		public bool AllowOptionBoard
		{
            get { return true; }
		}

		public bool AllowDataTable
		{
			get { return myAllowDataTable || myAllowAllDebug; }
		}

		public bool AllowCashGrain
		{
			get { return myAllowCashGrain || myAllowAllDebug; }
		}

		public bool AllowAG
		{
			get { return myAllowAG || myAllowAllDebug; }
		}

		public bool AllowEnergy
		{
			get { return myAllowEnergy || myAllowAllDebug; }
		}

		public bool AllowQuantumKit
		{
			get { return myAllowQuantumKit || myAllowAllDebug; }
		}

		/// <summary>
		/// These three return the server's flag alone, with no debug override.
		/// </summary>
		public bool AustralianMarket
		{
			get { return myAustralianMarket; }
		}

		public bool CreditCardDeclined
		{
			get { return myCreditCardDeclined; }
		}

		public bool AccountSuspended
		{
			get { return myAccountSuspended; }
		}

		public int MaxAllowedTopLevelWindows
		{
			// The debug flag raises the limit to at least 8. Example: server value 3 with debug
			// gives 8; 12 with debug gives 12; without debug the server value is returned as is.
			get { return myMaxAllowedTopLevelWindows >= 8 || !myAllowAllDebug ? myMaxAllowedTopLevelWindows : 8; }
		}
	   
		/// <summary>
		/// True when any one of the five weather map flags is set, or the debug flag.
		/// </summary>
		public bool AllowWeatherMaps
		{
			get { return myAllowAllDebug || myAllowWMGWSAG || myAllowWMGWSEEN || myAllowWMGWSEN || myAllowWMGWSWCC || myAllowWMUR; }
		}

		/// <summary>
		/// The match is case-sensitive, so "gwsag" or any unknown code returns false.
		/// </summary>
		public bool AllowWeatherMap(string EnablementCode)
		{
			switch ( EnablementCode )
			{
				case "GWSAG":	return myAllowWMGWSAG || myAllowAllDebug;
				case "GWSEEN":	return myAllowWMGWSEEN || myAllowAllDebug;
				case "GWSEN":	return myAllowWMGWSEN || myAllowAllDebug;
				case "GWSWCC":	return myAllowWMGWSWCC || myAllowAllDebug;
				case "MAPUR":	return myAllowWMUR || myAllowAllDebug;
				default:		return false;
			}
		}

		public bool AllowDataExport
		{
			get { return myAllowDataExport || myAllowAllDebug; }
		}

		public bool AllowTIStudies
		{
			get { return myAllowTIStudies || myAllowAllDebug; }
		}

		/// <summary>
		/// Null until a successful GetEnablements fills it from the handler.
		/// </summary>
		public DalleZo.Avalanche.Authentication.PlattsCat[] AllowedPlatts
		{
			get { return myAllowedPlatts; }
		}

		public bool AllowExtendedExpressions
		{
			get { return myAllowExtendedExpressions || myAllowAllDebug; }
		}

		public bool DisplayQSAAggregations
		{
			get { return myDisplayQSAAggregations || myAllowAllDebug; }
		}

		public bool AllowDJNewsPlus
		{
			get { return myAllowDJNewsPlus || myAllowAllDebug; }
		}

		public bool AllowDJNewsPlusGlobal
		{
			get { return myAllowDJNewsPlusGlobal || myAllowAllDebug; }
		}

		public bool AllowDJNewsPlusEnergy
		{
			get { return myAllowDJNewsPlusEnergy || myAllowAllDebug; }
		}

		public bool AllowFRNews
		{
			get { return myAllowFRNews || myAllowAllDebug; }
		}

		public bool AllowAMP
		{
			get { return myAllowAMP || myAllowAllDebug; }
		}

		public bool AllowAMG
		{
			get { return myAllowAMG || myAllowAllDebug; }
		}

		public bool AllowMarketDepth
		{
			get { return myAllowMarketDepth || myAllowAllDebug; }
		}

		public bool AllowTradingQUAREVIA
		{
			get { return myAllowTradingQUAREVIA || myAllowAllDebug; }
		}

		public bool AllowZeData
        {
			get { return false; }
		}
		#endregion //~ Public properties 

		/// <summary>
		/// The argument is uppercased before an exact array search, so "abc" finds a stored "ABC",
		/// but a stored lowercase code never matches. A null code throws at ToUpper.
		/// </summary>
		public bool IsCodeEnabled(string code)
		{
			return myAllCodes != null && Array.IndexOf(myAllCodes, code.ToUpper()) >= 0;
		}

		/// <summary>
		/// Passes four of the flags to the company info set before notifying subscribers, so
		/// handlers of EnablementsChanged already see those settings. The event runs on the
		/// caller's thread.
		/// </summary>
		private void FireEnablementsChanged()
		{
			AvalancheResources.CompanyInfoSet.SetEnablements(AllowBaseProduct, AllowAG, AllowOptionSource, AllowEnergy);

            if (EnablementsChanged != null)
                EnablementsChanged();
		}

		//<FSWII-227: Enablements: Extended expression syntax>
		private bool ShouldAllowExtendedExpressions()
		{
            return true;
		}
		//</FSWII-227: Enablements: Extended expression syntax>

		private bool ShouldDisplayQSAAggregations()
		{
			// Stays 0 when the key or value is missing; the cast expects an integer value.
			int returnValue = 0;

			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\DalleZo\\Workstation"))
			{
				if (key != null)
					returnValue = (int)key.GetValue("MonthlyBasedAggregations", 0);
			}

			// Only a stored value of exactly 1 turns the display on.
			return returnValue == 1;
		}

    }
}
