/*
 * Starts the application, keeps the current workspace configuration and its top-level windows, and
 * closes everything down when the message loop ends. MainWithParsedArguments runs startup in a
 * fixed order: reflection cache, registry settings, network proxies, login enablements, kit
 * creation, plug-in templates, then either a DDE-only form, a data export form or a workspace, and
 * finally the Windows Forms message loop. The shared static state is the kit, the configuration,
 * the main form collection and the undo-based modified counters. Workspaces are written by
 * SaveConfigurationToFormatter and read back by LoadConfigurationFromFormatter in the same block
 * order. A nested remoting listener lets a second process on the same machine ask this one to
 * activate or open a workspace.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections.Generic;

using UtilityLibrary.General;

using LorleZo;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Utility.NetworkProxies;
using DalleZo.Utility.CrashReporting;

using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.ESignalKitSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.QuantumKitSuite;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.MarketProfile;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Alerts;
using DalleZo.Avalanche.CCS;
using DalleZo.Avalanche.SharedSymbolsLists;
using DalleZo.Avalanche.SymbolSubstitutionSuite;

using DalleZo.Utility.UnitTests;
using DalleZo.Utility.ReflectionCache;
using DalleZo.Utility.NGen;

using DalleZo.MultiKitHandlers;

using DalleZo.Footprint;

using AvalancheResources;
using HostedMarketProfile;
using System.Runtime.Remoting.Messaging;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.DDE;
using DalleZo.Avalanche.ExpressionFunctions;

namespace AvalancheUI {
    ////////////////////////////////////////////////////////////////////////////////
    ///<summary> Controls main application startup and exit. Its method
    /// <see cref="MainWithParsedArguments" />
    /// handles overall configuration, workspace, window, kit and reflection cache creation, and server/LAN connection and login. </summary>
    ///
    internal class ApplicationMain
    {
        /// <summary>
        /// Written as the "Version" value at the head of every saved workspace.
        /// LoadConfigurationFromFormatter treats 0 as the legacy layout, reads named values from 1
        /// on, reads toolbar slots only for 1 and reads a main form array from 2 on.
        /// MakeABackupCopyIfNeeded backs up any file whose version is below this one.
        /// </summary>
        private const int CURRENT_CONFIGURATION_VERSION = 4;

        /// <summary>
        /// Marks a workspace that has never been saved or that came from recorded XML. While
        /// FileName holds this value, SaveConfiguration goes to Save As and InitFromConfiguration
        /// starts no autorecovery session.
        /// </summary>
        public const string DEFAULT_FILENAME = "<Untitled>";

        /// <summary>
        /// Registered once in the static constructor. It shows every queued message to the editor
        /// tracker and consumes none of them.
        /// </summary>
        private static readonly MyMessageFilter ourMessageFilter = new MyMessageFilter();
        /// <summary>
        /// Set only when actions are being replayed, and read back right after the player is
        /// created.
        /// </summary>
        private static FileInfo myRecordedActionsFileInfo;
        /// <summary>
        /// The first call's arguments are kept for the life of the process, while
        /// CurrentAppArguments is replaced on every call to MainWithParsedArguments.
        /// </summary>
        private static AvalancheAppArguments FirstAppArguments = null;
        private static AvalancheAppArguments CurrentAppArguments = null;
        /// <summary>
        /// These three flags are reset to false by InitFromConfiguration before the main forms of a
        /// newly loaded workspace are built.
        /// </summary>
        public static bool WakeAllPagesOnFormLoad = false;
        public static bool ShouldConvertExpressions = false;
        public static bool ShouldConvertSymbols = false;
        public static SymbolNameMappingTracker ourSymbolNameMappingTracker = new SymbolNameMappingTracker(false);
        private static string myFilename = DEFAULT_FILENAME;
        private static StringCollection myRecentFilenames = new StringCollection();
        private static string myDefaultWorkspaceFolder = GetUserDefaultWorkspaceFolder();
        private static HTTP2NetworkProxy ourHTTP2NetworkProxy = null;
        private static NetworkProxyHandler ourNetworkProxy;
        private static EnterpriseServerParameters ourEnterpriseServerParameters;
        private static Configuration ourConfiguration;
        /// <summary>
        /// Modified is true when this flag is set or when myActionCount differs from
        /// myModifiedBaseline. Example: the baseline is 5 after a save, a user action makes the
        /// count 6 (modified), and an undo brings it back to 5 (not modified, unless the flag was
        /// set).
        /// </summary>
        private static bool myConfigurationModified = false;
        private static ulong myActionCount = 0;
        private static ulong myModifiedBaseline = 0;
        /// <summary>
        /// Assigned once by InitializeKit. It is the outermost kit in a chain of wrappers and is
        /// the one handed to windows, alerts, serialization contexts and the undo buffer.
        /// </summary>
        private static Kit ourKit;
        /// <summary>
        /// Published over TCP remoting under the name "RpcCommandListener.soap" once startup has
        /// finished.
        /// </summary>
        private static RpcCommandListener ourRpcCommandListener = new RpcCommandListener();
        private static TcpChannel ourChannel;
        /// <summary>
        /// Ordered list of open top-level windows, filled by OnMainFormCreated and emptied by
        /// OnMainFormDisposed. The "while Count &gt; 0, dispose item 0" loops in this class end
        /// only if each Dispose takes its form out of this list.
        /// </summary>
        private static readonly MainFormCollection ourMainForms = new MainFormCollection();
        /// <summary>
        /// The workspaces woken by OnBeforeGlobalAction, kept so that OnAfterGlobalAction can
        /// suspend exactly those again.
        /// </summary>
        private static Workspace[] myGlobalActionWakedUpWorkspaces;
        /// <summary>
        /// Count of open data export forms. CreateDataExportForm creates a form only when the count
        /// is 0, so it stays at 0 or 1.
        /// </summary>
        private static int ourDataExportFormCount = 0;
        private static DataExport.DataExportForm ourDataExportForm = null;

        //////////////////////////////////////////////////////////////////////////////
        //
        //
        // session management
        //
        //
        //////////////////////////////////////////////////////////////////////////////

        static ApplicationMain()
        {
            // The static constructor runs before any static member is first used, so undo, redo
            // and clear events feed the modified counters from the very first action.
            UndoBuffer.Get.UserActionExecuted += new UserActionExecuted(OnUserActionExecuted);
            UndoBuffer.Get.UndoActionExecuted += new UndoActionExecuted(OnUndoActionExecuted);
            UndoBuffer.Get.RedoActionExecuted += new RedoActionExecuted(OnRedoActionExecuted);
            UndoBuffer.Get.UndoBufferCleared += new UndoBufferCleared(OnUndoBufferCleared);
            System.Windows.Forms.Application.AddMessageFilter(ourMessageFilter);
        }

        /// <summary>
        /// With recreate false, the cached data is loaded from file first and the providers are
        /// then registered against it. With recreate true, loading is skipped and the cache is
        /// rebuilt after every provider is registered. InitAllAssemblies runs its initialization
        /// between its own registration and the registration of the remaining providers.
        /// </summary>
        public static void InitReflectionCache(bool recreate)
        {
            if (!recreate)
            {
                ReflectionCache.Instance.LoadFromFile();
            }
            ReflectionCache.Instance.Register(UnitTestsInfo.Instance);
            ReflectionCache.Instance.Register(InitAllAssemblies.Instance);
            InitAllAssemblies.Instance.RunInit();
            ReflectionCache.Instance.Register(SettingsHandler.Instance);
            ReflectionCache.Instance.Register(PlugInManager.Instance);
            ReflectionCache.Instance.Register(KitFactory.Instance);
            ReflectionCache.Instance.Register(MultiKitCreator.Instance);
            if (recreate)
            {
                ReflectionCache.Instance.Recreate();
            }
        }

        /////////////////////////////////////////////////////////////
        //
        // The main entry point for the entire application.
        //
        public static void MainWithParsedArguments(Mutex applicationStartupMutex, AvalancheAppArguments parsedArgs, int port)
        {
            // Only the first call stores its arguments here. Later calls still replace
            // CurrentAppArguments and rerun the whole startup sequence.
            if (FirstAppArguments == null)
            {
                FirstAppArguments = parsedArgs;
            }
            CurrentAppArguments = parsedArgs;
            // The no-symbol-tabs switch turns off all three symbol mapping features.
            // InitFromConfiguration turns them back on after building the windows only when this
            // switch is absent.
            if (CurrentAppArguments.switchedNoSymbolTabs)
            {
                ForcedESignalSymbolList.UseForcedESignalSymbolList = false;
                SymbolNameMapper.UseSymbolNameMapping = false;
                SymbolRootMapper.UseRootMapping = false;
            }

            UpdatesChecker.CheckAtStartup();

            // Unlike the handlers added in the static constructor, these are added on each call.
            // The global action pair wakes every workspace before a global undo action and
            // suspends them again afterwards.
            UndoBuffer.Get.ExceptionRaised += new ExceptionRaised(OnExceptionRaised);
            UndoBuffer.Get.BeforeGlobalAction += OnBeforeGlobalAction;
            UndoBuffer.Get.AfterGlobalAction += OnAfterGlobalAction;
            try
            {
                // A cache failure ends startup before any window exists. The startup mutex is
                // released so that another launch is not left waiting.
                InitReflectionCache(false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error initializing reflection cache:\n" + e.Message);
                applicationStartupMutex.ReleaseMutex();
                return;
            }

            // Unit tests run after the reflection cache is ready, since UnitTestsInfo is
            // registered with it.
            UnitTestRunner.RunUnitTests();

            HostedMarketProfileControlCreator.InitMfc();

            MessageQueuePoster.Init();

            // The recent-file list has to be loaded before a workspace is chosen, because
            // GetWorkspaceUsedInPreviousSession reads its first entry.
            LoadMRURegistryParams(); // loading up the most recently used files
            LoadDefaultWorkspacePath();

            // Proxy settings must exist before ProcessEnablements, which hands ourNetworkProxy and
            // the enterprise server parameters to the login code, and before kit creation, which
            // passes them to the kit constructors.
            InitNetworkProxies(parsedArgs);

            // Command-line hibernate switches become global workspace suspension policy before any
            // workspace is created.
            Workspace.SwitchedNeverSuspend = CurrentAppArguments.switchedHibernate;
            Workspace.SwitchedWakeUpAndNeverSuspend = CurrentAppArguments.switchedHibernateAndWakeUp;

            DDEform ddeForm = null;

            try
            {
                ProcessNativeImages();

                // A failed or cancelled login ends startup here. The outer finally below still
                // runs its cleanup.
                if (!ProcessEnablements())
                {
                    DecMessageLoopCount();
                    applicationStartupMutex.ReleaseMutex();
                    return;
                }

                // CreateKit has already shown a message when no kit could be created, so this path
                // returns quietly.
                if (!InitializeKit(parsedArgs))
                {
                    applicationStartupMutex.ReleaseMutex();
                    return;
                }

                // The master field set is built up in stages: standard and spread fields here, CCS
                // fields after the CCS manager starts, and the final array is pushed to the data
                // record manager once external names are applied.
                RecordFieldSet.MasterSet.AddRange(StandardRecordFields.All);
                RecordFieldSet.MasterSet.AddRange(DalleZo.Avalanche.SpreadMatrixUtil.SpreadRecordFields.ALL);

                InitAlertsManager();
                InitTimeTemplates();

                AvalancheFormFactory.Instance = new PlugInFormFactory();

                // disable any unavailable features
                if (!EnablementsHandler.Instance.AllowTimeAndSales)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.TimeAndSales.TimeAndSalesTemplate");
                if (!EnablementsHandler.Instance.AllowFootprint)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Footprint.FootprintTemplate");
                if (!EnablementsHandler.Instance.AllowMarketProfile)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.MarketProfile.MarketProfileTemplate");
                if (!EnablementsHandler.Instance.AllowMarketDepth)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.MarketDepth.MarketDepthTemplate");
                if (!EnablementsHandler.Instance.AllowTradingQUAREVIA)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.TradingQUAREVIA.TradingQUAREVIATemplate");
                // Denying the quotes board disables three templates: quotes, spread calculator and
                // strip calculator.
                if (!EnablementsHandler.Instance.AllowQuotesBoard)
                {
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.QuotesPlugIn.QuotesPlugInFormTemplate");
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.SpreadCalculator.SpreadCalcTemplate");
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.StripCalculator.StripCalcTemplate");
                }
                if (!EnablementsHandler.Instance.AllowQuotesGrid)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.QuotesGrid.QuotesGridTemplate");
                // Denying charts disables both the charts template and the forward curves
                // template.
                if (!EnablementsHandler.Instance.AllowCharts)
                {
                    PlugInManager.Instance.DisableFormTemplate("Avalanche.Application.Charts.ChartsTemplate");
                    PlugInManager.Instance.DisableFormTemplate("Avalanche.Application.Charts.ForwardCurvesTemplate");
                }
                if (!EnablementsHandler.Instance.AllowDataTable)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.HistoricData.HistoricDataTemplate");
                if (!EnablementsHandler.Instance.AllowOptionBoard)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.OptionBoard.OptionBoardTemplate");
                if (!EnablementsHandler.Instance.AllowOptionSource)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.OptionSource.OSFormTemplate");
                if (!EnablementsHandler.Instance.AllowCashGrain)
                    PlugInManager.Instance.DisableFormTemplate("DalleZo.Avalanche.CashGrainPlugin.CashGrainTemplate");

                // Every template switch above is made before the plug-in lists are built. The
                // lists are built only if plug-in initialization has not already run, for example
                // in an earlier call to this method.
                if (!PlugInManager.Instance.IsInitPerformed)
                {
                    PlugInManager.Instance.InitLists();
                }

                // The CCS fields go into both the master field set and the record analytics
                // manager, so calculated fields appear in both places.
                CCSManager.Instance.Initialize();
                RecordFieldSet.MasterSet.AddRange(CCSManager.Instance.Fields);
                RecordAnalyticsManager.Instance.AddCCSFields(CCSManager.Instance.Fields);

                // The shared symbol lists use the same username and password that the enablements
                // login established.
                SharedSymbolsListsManager.Instance.SetCredentials(EnablementsHandler.Instance.Username, EnablementsHandler.Instance.Password);
                SharedSymbolsListsManager.Instance.InitialLoad();

                ExpressionMacrosMenuHandler.Init();
                ExtDataKitMenuHandler.Init();
                // The reflection cache is updated here after plug-ins and menus are initialized,
                // and again in the outer finally at shutdown.
                ReflectionCache.Instance.Update();
                // Lets undo actions refer to each form template by the full name of its type.
                RegisterTemplateObjectKeyMappings();
                // If predefined external field names cannot be applied, all external names are
                // cleared and startup continues with a message.
                try
                {
                    RecordFieldSet.MasterSet.ApplyPredefinedExternalFieldNames();
                }
                catch (Exception e2)
                {
                    RecordFieldSet.MasterSet.ClearExternalFieldNames();
                    MessageBox.Show("Error loading extended field information: " + e2.Message);
                }
                // Runs after external names are settled, so the record manager gets the final
                // field array.
                ZEDataRecordManager.Instance.SetRecordFields(RecordFieldSet.MasterSet.AsArray);

                // perform any delayed intialization here
                RtdDataProvider.InitInstance(ourKit);

                // Three mutually exclusive modes follow. The DDE switch shows only the minimal DDE
                // form, the data export switch opens the export form, and anything else loads or
                // creates a workspace with main windows.
                ddeForm = DDEform.Instance;
                // The DDE setting is taken again from the enablements, which may differ from what
                // the form held before login.
                ddeForm.DdeEnabled = EnablementsHandler.Instance.AllowDDE ? DdeEnablements.All : DdeEnablements.None;  // In case DDE was not allowed from the login dialog
                if (parsedArgs.switchedDDE)
                {
                    ddeForm.AutoStop = true;
                    ddeForm.IconVisible = true;
                    ddeForm.Show();   // no main window, so just show our minimal form...
                    SplashWindow.Deinit();
                }
                else if (parsedArgs.switchedDataExport)
                {
                    CreateDataExportForm(parsedArgs.Argv);
                    SplashWindow.Deinit();
                }
                else
                {
                    // Chooses the workspace in this order: a non-empty command-line workspace,
                    // then the most recently used file when the startup option asks for it,
                    // otherwise none.
                    string workspaceToLoad = null;
                    if (parsedArgs.userSuppliedCLWorkspace != null && parsedArgs.userSuppliedCLWorkspace != "")
                    {
                        workspaceToLoad = parsedArgs.userSuppliedCLWorkspace;
                    }
                    else if (AppStartupOptions.LoadLruWorkspace)
                    {
                        workspaceToLoad = GetWorkspaceUsedInPreviousSession();
                    }
                    if (workspaceToLoad != null)
                    {
                        // When the recovery check returns false and a crash recovery session
                        // starts, the chosen workspace is dropped. Unless actions are being
                        // replayed, the next step then creates a blank configuration.
                        if (!AppAutoRecovery.Instance.PerformWorkspaceRecoveryCheck(workspaceToLoad))
                        {
                            if (AppAutoRecovery.Instance.StartCrashRecoverySession(workspaceToLoad))
                            {
                                workspaceToLoad = null;
                            }
                        }
                    }
                    // During replay with no chosen workspace, nothing is loaded here, because the
                    // first recorded item supplies the starting configuration below.
                    if (!parsedArgs.switchedActionReplaying || workspaceToLoad != null)
                    {
                        LoadOrCreateNewConfig(workspaceToLoad, null);
                    }
                    // Without an explicit file name, recording and replay both use
                    // RecordedActions.xml in the application data folder.
                    FileInfo recordedActionsFile = (parsedArgs.recordedActionsFileName == null)
                        ? GetApplicationDataFile("RecordedActions.xml") : new FileInfo(parsedArgs.recordedActionsFileName);
                    if (parsedArgs.switchedActionRecording)
                    {
                        ActionRecorder.Create(recordedActionsFile);
                    }
                    else if (parsedArgs.switchedActionReplaying)
                    {
                        myRecordedActionsFileInfo = recordedActionsFile;
                        ActionPlayer.Create();
                    }
                    // The first recorded entry holds a workspace as XML. It is loaded as an
                    // untitled configuration before any recorded action is replayed.
                    if (ActionPlayer.IsPlaying)
                    {
                        ActionPlayer.Get.ReadFrom(myRecordedActionsFileInfo);
                        LoadFromXml(ActionPlayer.Get[0].ContentAsXml);
                    }
                    AppAutoRecovery.Instance.ShowCrashDialogIfNeeded();
                }
                DecMessageLoopCount(); // so we can exit when all ddeforms and vm3 forms are closed
                try
                {
                    // The listener is registered before the startup mutex is released, so it is
                    // already listening when the mutex becomes free.
                    InitRpcCommandListener(port);
                    applicationStartupMutex.ReleaseMutex();
                    SplashWindow.Deinit();
                    // Runs the message loop with no main form. It returns only after
                    // Application.Exit, which comes from ExitAppIfNeeded, OnExceptionRaised or the
                    // crash path below.
                    System.Windows.Forms.Application.Run();
                    // Shutdown after a normal loop exit. Recovery data is reset only when the loop
                    // did not end because of a reported crash, so after a crash the data stays on
                    // disk.
                    AlertsManager.Instance.Dispose();
                    if (Configuration != null)
                    {
                        Configuration.Dispose();
                    }
                    if(!CrashReporter.Instance.ExitingFromCrash)
                    {
                        AppAutoRecovery.Instance.ResetRecoveryData();
                    }
                }
                catch (Exception e2)
                {
                    // An exception escaping the loop is traced and reported. If the report call
                    // returns true, the crash flag is set and every remaining form is closed
                    // through Application.Exit.
                    System.Diagnostics.Trace.WriteLine(e2);
                    CrashReporter.Instance.Username = EnablementsHandler.Instance.Username;
                    if (CrashReporter.Instance.Report(e2))
                    {
                        CrashReporter.Instance.ExitingFromCrash = true;
                        System.Windows.Forms.Application.Exit();   // close down the DDE forms so they won't show up after closing down.
                    }
                }
                finally
                {
                    // The remoting channel is unregistered whether the loop ended normally or by
                    // an exception.
                    StopRpcCommandListener();
                }
            }
            finally
            {
                // This finally also runs on the early returns after failed enablements or failed
                // kit creation, so cleanup is attempted even when no window was ever shown.
                RtdDataProvider.DeinitInstance(); // clean up any managed use of unmanaged components
                ReflectionCache.Instance.Update();
                PlugInManager.Destroy(); // helpful for eliminating problems with weird unmanaged components keeping our process alive, as discussed in TR13579
                // Any main forms still open at this point are disposed one by one, from the front
                // of the collection.
                while (ourMainForms.Count > 0)
                {
                    ourMainForms[0].Dispose();
                }

                if (RecordAnalyticsManager.Instance.BaseKit != null)
                {
                    RecordAnalyticsManager.Instance.BaseKit.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns the first recent-file entry when that file still exists. With an empty list the
        /// name is null, and File.Exists(null) returns false, so the result is null.
        /// </summary>
        private static string GetWorkspaceUsedInPreviousSession()
        {
            string lruFileName = (RecentFileList.Count > 0) ? RecentFileList[0] : null;
            if (File.Exists(lruFileName))
            {
                return lruFileName;
            }
            return null;
        }

        /// <summary>
        /// Needs a kit that supports time series snapshots. Only one export form exists at a time,
        /// and a second request brings the existing form to the front.
        /// </summary>
        internal static void CreateDataExportForm(string[] argv)
        {
            if (!(Kit is TimeSeriesSnapshotFacet))
            {
                MessageBox.Show("Current kit does not support DataExportGUI");
                return;
            }

            if (ourDataExportFormCount == 0)
            {
                DataExport.DataExportForm form = new DataExport.DataExportForm(Kit, argv);
                form.Closed += OnDataExportFormClosed;
                ourDataExportFormCount++;
                ourDataExportForm = form;
                // Called after the count is raised, so DDE-only mode (auto-stop and tray icon) is
                // switched off while the export form is open.
                UpdateDdeState();
                form.Show();
            }
            else
            {
                if (ourDataExportForm != null)
                    ourDataExportForm.BringToFront();
            }
        }

        /// <summary>
        /// Each template is keyed by the full name of its type, which must stay stable for recorded
        /// or stored undo actions to find it.
        /// </summary>
        private static void RegisterTemplateObjectKeyMappings()
        {
            foreach (FormTemplate template in PlugInManager.Instance.FormTemplates)
            {
                UndoBuffer.Get.RegisterObjectKeyMapping(template.GetType().FullName, template);
            }
        }

        private static ConfigurationAndMainFormData TryLoadConfig(ref string workspaceToLoad)
        {
            // The ref parameter hands the absolute path back to the caller, so backup, FileName
            // and autorecovery all use the same full path.
            workspaceToLoad = Path.GetFullPath(workspaceToLoad);
            ConfigurationAndMainFormData loadedCfg =
                        LoadConfigurationFromFile(workspaceToLoad);
            // The file's last write time is stored on the loaded configuration under the name
            // FileCreationUtcTime.
            loadedCfg.Configuration.FileCreationUtcTime = File.GetLastWriteTimeUtc(workspaceToLoad);
            return loadedCfg;
        }
    
        /// <summary>
        /// Builds an empty workspace. Without defaults it gets one default main form, and the
        /// settings are: normal title bars, status bars visible, scroll bars hidden, no symbol
        /// history, and no plug-in or analytics data.
        /// </summary>
        private static ConfigurationAndMainFormData CreateNewConfig(MainFormData[] mainFormDefaults)
        {
            MainFormData[] mainFormData = null;
            if (mainFormDefaults != null)
            {
                mainFormData = mainFormDefaults;
            }
            else
            {
                mainFormData = new MainFormData[1];
                mainFormData[0] = new MainFormData();
            }
            return new ConfigurationAndMainFormData(CURRENT_CONFIGURATION_VERSION,
                            new Configuration(), mainFormData, FormTitleBarStyle.Normal,
                            true, true, new string[0],
                            new FormatDefinitionSettings(),
                            new TimeDisplayData(), new AlertsData(),
                            new SettingsHandler.MyHashtable(), null, null);
        }

        /// <summary>
        /// Resets symbol links first, then applies a fresh configuration under the untitled name.
        /// </summary>
        private static void CreateAndInitNewConfiguration(MainFormData[] mainFormDefaults)
        {
            // initialize the symbol links manager. This is necessary so that the new configuration can load link definitions
            SymbolLinksManager.Instance.ResetData();
            InitFromConfiguration(CreateNewConfig(mainFormDefaults), DEFAULT_FILENAME);
        }

        /// <summary>
        /// Any exception while reading or applying the file shows a message and falls back to a
        /// blank workspace. A failed backup is ignored and does not stop the load.
        /// </summary>
        private static void LoadOrCreateNewConfig(string workspaceToLoad, MainFormData[] mainFormDefaults)
        {
            if (workspaceToLoad != null)
            {
                try
                {
                    ConfigurationAndMainFormData loadedCfg = TryLoadConfig(ref workspaceToLoad);
                    try { MakeABackupCopyIfNeeded(loadedCfg.Configuration, workspaceToLoad); } catch { };
                    InitFromConfiguration(loadedCfg, workspaceToLoad);
                }
                catch (Exception)
                {
                    MessageBox.Show(CompanyInfo.ProductName + " was unable to load workspace " + workspaceToLoad + ". It will default to a blank workspace.",
                        CompanyInfo.FullProductName);
                    CreateAndInitNewConfiguration(mainFormDefaults);
                }
            }
            else
            {
                CreateAndInitNewConfiguration(mainFormDefaults);
            }
        }
   
        /// <summary>
        /// Applies a loaded or new configuration to the global managers, then builds its main
        /// windows. Old alert, settings and template data are cleared before the loaded data is
        /// set, and OnNewConfigurationSet rebuilds the undo roots before any window is created, so
        /// window creation is not recorded against the previous configuration.
        /// </summary>
        private static void InitFromConfiguration(ConfigurationAndMainFormData loadedCfg, string fileName)
        {
            // FileName is set first, so the titles updated at the end and the autorecovery check
            // both see the new name.
            FileName = fileName;
            InitAlertsManager(); // cause alerts manager to get any saved data
            // to support no save when we load another configuration
            AlertsManager.Instance.ClearAlertsData();

            SettingsHandler.Instance.ResetData();
            PlugInManager.Instance.ResetTemplatesData();

            // initialize the record analysis manager so that some default template is available
            if (RecordAnalyticsManager.Instance.TemplateNames.Length > 0)
            {
                RecordAnalyticsManager.Instance.DefaultTemplateName =
                        RecordAnalyticsManager.Instance.TemplateNames[0];
            }

            // The configuration field is replaced without disposing the previous one. Callers that
            // switch workspaces dispose it beforehand.
            ourConfiguration = loadedCfg.Configuration;
            Window.DefaultFormTitleBarStyle = loadedCfg.DefaultWindowTitlebarStyle;
            MainForm.StatusBarsVisible = loadedCfg.StatusBarsVisible;
            MainForm.HideScrollBars = loadedCfg.HideScrollBars;
            ToolbarBuilder.SymbolHistory.CompleteHistory = loadedCfg.SymbolHistory;
            FormatDefinition.SetTo(loadedCfg.FormatDefinitionSettings);
            TimeDisplay.SetTo(loadedCfg.TimeDisplayData);
            SettingsHandler.Instance.SetData(loadedCfg.ComponentSettings);
            AlertsManager.Instance.SetAlertsData(loadedCfg.AlertsData);
            PlugInManager.Instance.SetTemplatesData(loadedCfg.PlugInsData);
            RecordAnalyticsManager.Instance.SetTemplatesData(loadedCfg.RecordAnalyticsData);

            OnNewConfigurationSet();

            // Saved bounds are kept only if they overlap some screen's working area by at least a
            // caption height in both width and height. Example: bounds at x=5000 on a single
            // 1920-pixel-wide screen give an empty overlap, so the bounds are cleared and the
            // workspace is marked modified.
            for (int count = 0; count < loadedCfg.MainFormData.Length; count++)
            {
                MainFormData mfd = loadedCfg.MainFormData[count];
                if (mfd.NormalBounds != System.Drawing.Rectangle.Empty)
                {
                    bool doesIntersect = false;
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        Rectangle intersectRect = screen.WorkingArea;
                        intersectRect.Intersect(mfd.NormalBounds);
                        if ((intersectRect.Width >= SystemInformation.CaptionHeight) &&
                            (intersectRect.Height >= SystemInformation.CaptionHeight))
                        {
                            doesIntersect = true;
                            break;
                        }
                    }
                    if (!doesIntersect)
                    {
                        // Everything except the bounds is kept. Empty bounds let the form choose
                        // its own placement.
                        loadedCfg.MainFormData[count] = new MainFormData(mfd.ToolbarSlots, mfd.ToolbarItems,
                            mfd.CustomToolbarNames, System.Drawing.Rectangle.Empty,
                            mfd.WindowState, mfd.ActivePage);
                        SetConfigurationModified();
                    }
                }
            }
            
            

            {
                MainFormData[] mainFormData = loadedCfg.MainFormData;
                // Extra windows beyond the allowed count are dropped from the end. Example: a
                // limit of 2 with 3 saved windows keeps the first two and marks the workspace
                // modified.
                if (EnablementsHandler.Instance.MaxAllowedTopLevelWindows < mainFormData.Length)
                {
                    mainFormData = new MainFormData[EnablementsHandler.Instance.MaxAllowedTopLevelWindows];
                    Array.Copy(loadedCfg.MainFormData, 0, mainFormData, 0, mainFormData.Length);
                    SetConfigurationModified();
                }
                // At least one window always results, even when the limit is 0 or nothing was
                // saved. That guarantees lastMainForm is set below.
                if (mainFormData.Length == 0)
                {
                    mainFormData = new MainFormData[1];
                    mainFormData[0] = new MainFormData();
                    SetConfigurationModified();
                }
                
                // Symbol and expression conversion is switched off while the windows are built
                // from saved data. Automatic symbol conversion is switched back on afterwards, and
                // the three mapping features too unless the no-symbol-tabs switch is present.
                ShouldConvertExpressions = false;
                ShouldConvertSymbols = false;
                WakeAllPagesOnFormLoad = false;
                Configuration.AutoConvertSymbols = false;
                ForcedESignalSymbolList.UseForcedESignalSymbolList = false;
                SymbolNameMapper.UseSymbolNameMapping = false;
                SymbolRootMapper.UseRootMapping = false;
                ExpressionLexer.ConvertExpressionsOnUpdate = false;

                MainForm lastMainForm = null;
                for (int count = 0; count < mainFormData.Length; count++)
                {
                    MainFormData mfd = mainFormData[count];
                    MainForm mainForm = new MainForm(Configuration, mfd);
                    mainForm.Show();
                    if (count == mainFormData.Length - 1)
                    {
                        lastMainForm = mainForm;
                    }
                }

                Configuration.AutoConvertSymbols = true;
                if (!CurrentAppArguments.switchedNoSymbolTabs)
                {
                    ForcedESignalSymbolList.UseForcedESignalSymbolList = true;
                    SymbolNameMapper.UseSymbolNameMapping = true;
                    SymbolRootMapper.UseRootMapping = true;
                }

                // Account notices open as modal pages owned by the last window created.
                if (EnablementsHandler.Instance.AustralianMarket)
                {
                    lastMainForm.DoOpenUrlModal("http://www.vendor-messages.example/popupmessages/AUS_disclaimer.asp", lastMainForm, "Disclaimer");
                }
                if (EnablementsHandler.Instance.CreditCardDeclined)
                {
                    lastMainForm.DoOpenUrlModal("http://www.vendor-messages.example/popupmessages/cc_decline.asp", lastMainForm, "Credit Card Declined");
                }
                if (EnablementsHandler.Instance.AccountSuspended)
                {
                    lastMainForm.DoOpenUrlModal("http://www.vendor-messages.example/popupmessages/acc_cancel.asp", lastMainForm, "Account Suspended");
                }
                UpdateTitles();
                // Autorecovery is started only for a workspace with a real file name.
                if (FileName != DEFAULT_FILENAME)
                {
                    AppAutoRecovery.Instance.StartAutorecoverySession(FileName);
                }
            }
        }

        /// <summary>
        /// Keeps copies of workspaces written by older versions before they are overwritten in the
        /// new format. A file with the current or a newer version is left alone. Any exception
        /// here, including one from a file name without a dot, is swallowed by the callers.
        /// </summary>
        private static void MakeABackupCopyIfNeeded(Configuration loadedCfg, string workspacePath)
        {
            if (loadedCfg.Version >= CURRENT_CONFIGURATION_VERSION)
                return;

            // create target dir if needed
            DirectoryInfo diTarget = new DirectoryInfo(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                 + "\\DalleZo Workstation Data\\Automatic Backups");
            if (!diTarget.Exists)
                diTarget.Create();

            // get a collection of logical disks, not including network or cdrom drives
            System.Management.ObjectQuery q = new System.Management.ObjectQuery("select Name from Win32_LogicalDisk where DriveType=3");
            // DriveType=3 selects local fixed disks. A workspace counts as supported only if its
            // path starts with one of their names, such as "C:".
            System.Management.ManagementObjectSearcher s = new System.Management.ManagementObjectSearcher(q);
            System.Management.ManagementObjectCollection c = s.Get();

            // exit immediately without saving a backup if the workspace on a dvd or other non-supported drive type
            //
            bool supportedDrive = false;
            foreach(System.Management.ManagementObject mo in c)
                if (workspacePath.StartsWith(mo["Name"].ToString()))
                {
                    supportedDrive = true;
                    break;
                }
            
            if (!supportedDrive)
                return;
            
            // perform backup
            //
            FileInfo fiSrc = new FileInfo(workspacePath);
            // The first backup of a file keeps its plain name in the backup folder.
            FileInfo fiTarget = new FileInfo(diTarget.FullName + "\\" + fiSrc.Name);
            if (!fiTarget.Exists)
            {
                File.Copy(fiSrc.FullName, fiTarget.FullName);
            }
            else
            {
                // A new numbered copy is considered only when the source differs in length or last
                // write time from the plain backup.
                if ((fiSrc.Length != fiTarget.Length) || (fiSrc.LastWriteTimeUtc != fiTarget.LastWriteTimeUtc))
                {
                    string baseName = fiSrc.Name.Substring(0, fiSrc.Name.LastIndexOf("."));
                    // Numbered copies look like name_001.fsw. If any copy already matches the
                    // source in length and write time, nothing is copied.
                    FileInfo[] files = diTarget.GetFiles(baseName + "_???.fsw");
                    if (files.Length == 0)
                    {
                        File.Copy(fiSrc.FullName, diTarget.FullName + "\\" + baseName + "_001.fsw");
                    }
                    else
                    {
                        foreach (FileInfo f in files)
                        {
                            if ((fiSrc.Length == f.Length) && (fiSrc.LastWriteTimeUtc == f.LastWriteTimeUtc))
                                return;
                        }
                        // Copies are sorted by name, ignoring case, and scanned from the highest.
                        // The three digits before ".fsw" are parsed: for "ws_007.fsw" (length 10)
                        // the substring at 3 gives 7, and the next copy is written as ws_008.fsw.
                        Array.Sort(files, new MyBackupFileInfoComparer());
                        int number;
                        for (number = files.Length - 1; number >= 0; number--)
                        {
                            if (files[number].Name.Length > 8)
                            {
                                try
                                {
                                    int n = int.Parse(files[number].Name.Substring(files[number].Name.Length - 7, 3));
                                    if (n > 0)
                                    {
                                        number = n;
                                        break;
                                    }
                                }
                                catch { }
                            }
                        }
                        // If no copy yields a positive number, the loop leaves number at -1 and
                        // nothing is copied. Numbering also stops at 999.
                        if (number > 0 && number < 999)
                        {
                            number++;
                            File.Copy(fiSrc.FullName, diTarget.FullName + "\\" + baseName + "_" + number.ToString("000") + ".fsw");
                        }
                    }
                }
            }
        }

        private static void OnShowConvertedSymbols(object sender, EventArgs ea)
        {
            ShowConvertedSymbols(null);
        }

        /// <summary>
        /// Lists every symbol renamed while the current workspace was loaded, or shows a message
        /// when none was renamed.
        /// </summary>
        public static void ShowConvertedSymbols(Form f)
        {
            if (ourSymbolNameMappingTracker.Map.Count > 0)
            {
                ShowDictionaryDialog.Execute(f, "Converted Symbols", 
                    "Old Symbol", "New Symbol", ourSymbolNameMappingTracker.Map);
            }
            else
            {
                MessageBox.Show(f, "No symbol has been converted in the current workspace",
                    "Converted Symbols");
            }
        }

        private static void OnShowSymbolConversionMap(object sender, EventArgs ea)
        {
            // Expects the sender to sit two levels below a form whose owner is a MainForm. Any
            // other layout makes one of these casts fail.
            Control	ctrl = (Control) sender;
            Control parent = ctrl.Parent;
            Form form = (Form) parent.Parent;
            MainForm mainForm = ((MainForm) form.Owner);
            OpenSymbolConversionWindow(mainForm);
        }

        private static void OpenSymbolConversionWindow(MainForm mainForm)
        {
            mainForm.DoOpenUrl("http://download.vendor-site.example/workstation/symbols/masterlist/symmapmaster.htm", true, "Open Symbology Mapping Window");
        }

        /// <summary>
        /// Each mapped old name is paired with the decoded form of its mapped value. Hashtable.Add
        /// throws if the same old name comes up twice.
        /// </summary>
        public static void ShowSymbolConversionMap(Form f)
        {
            Hashtable table = new Hashtable();
            foreach (String sym in SymbolNameMapper.GetMappedSymbolNames())
            {
                String v = SymbolNameMapper.MapSymbolName(sym);
                table.Add(sym, SymbolNameEncoder.Decode(v));
            }
            ShowDictionaryDialog.Execute(f, "Symbol Conversion Map", 
                "Old Symbol", "New Symbol", table);
        }

        /// <summary>
        /// Makes the new configuration and the main form list the only roots of the undo buffer,
        /// drops all undo history, and resets the modified state, so a freshly loaded workspace
        /// starts unmodified.
        /// </summary>
        private static void OnNewConfigurationSet()
        {
            // the undo buffer must be rebuilt with this configuration at its root
            UndoBuffer.Get.ClearTopObjects();
            UndoBuffer.Get.AddTopObject(Configuration);
            UndoBuffer.Get.AddTopObject(ourMainForms);
            UndoBuffer.Get.ClearAllActions();
            ClearConfigurationModified();
            // establish a context so that the undo buffer can hook up external 
            // references
            Hashtable contextTable = new Hashtable();
            // Uses the same context keys as InitializeKit: the kit under its type and the chart
            // study templates under "StudyTemplates".
            contextTable[typeof(Kit)] = ourKit;
            contextTable["StudyTemplates"] = Avalanche.Application.Charts.ChartsTemplate.StudyTemplates;
            UndoBuffer.Get.ImbueContext(contextTable);
            // The Configuration object itself is responsible for saving/restoring itself. It has access
            // to internal data and so can do recovery without the need of special case code.
            ourConfiguration.GetStreamingContext = new GetStreamingContext(OnGetStreamingContext);
        }


        /// <summary>
        /// Builds a new table on every call, holding only the current kit under its type.
        /// </summary>
        public static IDictionary CurrentContext
        {
            get
            {
                Hashtable contextTable = new Hashtable();
                contextTable[typeof(Kit)] = Kit;
                return contextTable;
            }
        }
        /// <summary>
        /// Handed to the configuration so that it can serialize itself with a File-state context
        /// carrying the kit.
        /// </summary>
        public static StreamingContext OnGetStreamingContext()
        {
            return new StreamingContext(StreamingContextStates.File, CurrentContext);
        }

        /// <summary>
        /// Reload the current configuration - disposing the old configuration and all windows using it (used in MF container test).
        /// </summary>
        /// <param name="fileName">Configuration file name to load, <code>null</code> - to return to untitled configuration</param>
        /// <returns><code>true</code> - if the configuration was loaded successfully; <code>false</code> - in the case of error</returns>
        public static bool ReloadConfigurationNoSavePrevious(string fileName)
        {
            // Load errors for an existing file are shown and swallowed inside the called method,
            // so they still return true. Only exceptions that escape it, for example while
            // disposing or creating a blank configuration, return false.
            try
            {
                DisposeOldConfigurationAndLoadOrCreateNewOne(fileName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void OnUserActionExecuted(UndoBuffer buffer, UserAction action)
        {
            // User actions and redos add one to the count and undos subtract one, so undoing back
            // to the last save point clears Modified.
            myActionCount++;
            OnUndoBufferChanged();
        }

        private static void OnUndoActionExecuted(UndoBuffer buffer, UndoAction undoAction)
        {
            myActionCount--;
            OnUndoBufferChanged();
        }

        private static void OnRedoActionExecuted(UndoBuffer buffer, UserAction redoAction)
        {
            myActionCount++;
            OnUndoBufferChanged();
        }

        private static void OnUndoBufferCleared(UndoBuffer buffer)
        {
            // A cleared buffer makes the current state the new baseline.
            ClearConfigurationModified();
            OnUndoBufferChanged();
        }

        /// <summary>
        /// Each main form is told about the change.
        /// </summary>
        private static void OnUndoBufferChanged()
        {
            foreach (MainForm mainForm in ourMainForms)
            {
                mainForm.OnUndoBufferChanged();
            }
        }

        /// <summary>
        /// Returns the window with the smallest Z-order depth, which is the frontmost one. When
        /// depths tie, the earlier form in the list wins because the comparison is strict.
        /// </summary>
        internal static MainForm TopMostMainForm
        {
            get
            {
                if (ourMainForms.Count == 1)
                {
                    return ourMainForms[0];
                }
                int topMostDepth = GDIUtil.GetFormZOrderDepth(ourMainForms[0]);
                MainForm topMostMainForm = ourMainForms[0];
                foreach (MainForm mainForm in ourMainForms)
                {
                    int depth = GDIUtil.GetFormZOrderDepth(mainForm);
                    if (depth < topMostDepth)
                    {
                        topMostDepth = depth;
                        topMostMainForm = mainForm;
                    }
                }
                return topMostMainForm;
            }
        }

        /// <summary>
        /// Writes the workspace in the order LoadConfigurationFromFormatter reads it: a block of
        /// version, local settings, formats and time display, then the plug-in template block, the
        /// alerts block and the settings block, then the configuration object, then the array of
        /// main form data. Changing the order or the contents of a block breaks loading.
        /// </summary>
        private static void SaveConfigurationToFormatter(HierarchicalXmlFormatter formatter)
        {
            formatter.BeginWriteBlock("MainFormData");
            // The version is written first. Legacy files start with the title bar style value
            // instead, which is how the loader tells the two apart.
            formatter.Serialize(formatter.WriteStream, new NamedValue("Version", CURRENT_CONFIGURATION_VERSION));
            NamedValues localFormData = new NamedValues("LocalFormData");
            localFormData.Add("DefaultFormTitleBarStyle", Window.DefaultFormTitleBarStyle);
            localFormData.Add("StatusBarVisible", MainForm.StatusBarsVisible);
            localFormData.Add("HideClientAreaScrollbars", MainForm.HideScrollBars);
            // The chart options are written only when the kit supports time series. The loader
            // falls back to defaults when they are absent.
            if (ApplicationMain.Kit is TimeSeriesFacet)
            {
                localFormData.Add("GaplessIntradayCharts", ((TimeSeriesFacet)ApplicationMain.Kit).GaplessIntraday);
                localFormData.Add("UseCloseOnlyForDailyBars", ((TimeSeriesFacet)ApplicationMain.Kit).UseCloseOnlyForDailyBars);
                localFormData.Add("FixSettleRange", ((TimeSeriesFacet)ApplicationMain.Kit).FixSettleRange);
            }
            localFormData.Add("SymbolHistory", ToolbarBuilder.SymbolHistory.CompleteHistory);
            localFormData.Add("SymbolLinkingScope", SymbolLinksManager.Instance.LinksScope);
            localFormData.Add("SymbolLinkingDefaultTrigger", SymbolLinksManager.Instance.DefaultTrigger);
            formatter.Serialize(formatter.WriteStream, localFormData);
            FormatDefinition.Save(formatter, formatter.WriteStream);
            TimeDisplay.Save(formatter, formatter.WriteStream);
            formatter.EndWriteBlock();

            formatter.BeginWriteBlock("PlugInManagerTemplatesData");
            PlugInManager.Instance.SaveTemplatesData(formatter, formatter.WriteStream);
            formatter.EndWriteBlock();

            formatter.BeginWriteBlock("AlertsManagerTemplateData");
            AlertsManager.Instance.SaveAlertsData(formatter, formatter.WriteStream);
            formatter.EndWriteBlock();

            formatter.BeginWriteBlock("SettingsData");
            SettingsHandler.Instance.SaveData(formatter, formatter.WriteStream);
            formatter.EndWriteBlock();

            formatter.Serialize(Configuration, "Configuration");
            // Main form data is taken in collection order, which is also the order in which the
            // windows are recreated.
            MainFormData[] mainFormData = new MainFormData[ourMainForms.Count];
            for (int count = 0; count < mainFormData.Length; count++)
            {
                mainFormData[count] = ourMainForms[count].MainFormData;
            }

            formatter.Serialize(mainFormData, "MainFormData");
        }

        /// <summary>
        /// Serializes the whole workspace into an XML string without touching any file or the
        /// modified state.
        /// </summary>
        public static string GetAsXml()
        {
            HierarchicalXmlFormatter formatter = CreateHierarchicalFileFormatter();
            try
            {
                formatter.BeginWrite("AvalancheData");
                SaveConfigurationToFormatter(formatter);
            }
            finally
            {
                formatter.EndWrite();
            }
            return formatter.ContentAsXml;
        }

        /// <summary>
        /// Writes straight to the given file without a temporary file, a .bak, an MRU update or a
        /// change to the modified state. Any exception gives false.
        /// </summary>
        public static bool SaveRecoveryConfigurationToFile(string fileName)
        {
            Param.NotNull(fileName);
            bool saveSucceeded = false;
            try
            {
                HierarchicalXmlFormatter formatter = CreateHierarchicalFileFormatter();

                FileInfo workspaceFile = new FileInfo(fileName);
                Stream outStream = workspaceFile.Create();
                try
                {
                    formatter.BeginWrite(outStream, "AvalancheData");
                    SaveConfigurationToFormatter(formatter);
                }
                finally
                {
                    formatter.EndWrite();
                    outStream.Close();
                }
                saveSucceeded = true;
            }
            catch
            {
                return false;
            }
            return saveSucceeded;
        }

        public static void UpdateTitles()
        {
            foreach (MainForm form in ourMainForms)
            {
                form.UpdateTitle();
            }
        }

        /// <summary>
        /// Saves through a temporary file. The data goes to name_next first, then an existing
        /// target is renamed with the .bak extension (replacing any older .bak), and the temporary
        /// file takes the target name. Example: saving a.fsw writes a.fsw_next, moves a.fsw to
        /// a.bak, then moves a.fsw_next to a.fsw.
        /// </summary>
        private static void SaveConfigurationToFile(string fileName)
        {
            try
            {
                HierarchicalXmlFormatter formatter = CreateHierarchicalFileFormatter();

                FileInfo nextFile = new FileInfo(fileName + "_next");
                Stream outStream = nextFile.Create();
                try
                {
                    formatter.BeginWrite(outStream, "AvalancheData");
                    SaveConfigurationToFormatter(formatter);
                }
                finally
                {
                    formatter.EndWrite();
                    outStream.Close();
                }
                FileInfo currentFile = new FileInfo(fileName);
                if (currentFile.Exists)
                {
                    string backupFile = fileName.Replace(currentFile.Extension, ".bak");
                    FileInfo currentBackup = new FileInfo(backupFile);
                    if (currentBackup.Exists)
                        currentBackup.Delete();
                    currentFile.MoveTo(backupFile);
                }
                // Only after the move succeeds do the modified state, the recent-file list,
                // FileName, the titles and autorecovery change.
                nextFile.MoveTo(fileName);
                ClearConfigurationModified();
                UpdateMRUList(fileName);
                myFilename = fileName;
                UpdateTitles();
                // An autorecovery session already running for this same file is restarted.
                // Otherwise a session for the saved file is started.
                if (AppAutoRecovery.Instance.SessionStarted && AppAutoRecovery.Instance.Workspace == myFilename)
                {
                    AppAutoRecovery.Instance.RestartRecoverySession();
                }
                else
                {
                    AppAutoRecovery.Instance.StartAutorecoverySession(myFilename);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(CompanyInfo.ProductName + " was unable to save workspace " + fileName
                    + ". The error message received is:\n\n" + ExceptionFormatter.Format(e),
                    CompanyInfo.FullProductName);
                // The message is shown and the exception rethrown. SaveConfiguration and
                // OnFileSaveAs turn it into a false result.
                throw;
            }
        }
        public static string FileName
        {
            get
            {
                return myFilename;
            }
            set
            {
                myFilename = value;
            }
        }

        /// <summary>
        /// Each new formatter carries the current kit in a File-state streaming context, the same
        /// shape CurrentContext builds.
        /// </summary>
        public static HierarchicalXmlFormatter CreateHierarchicalFileFormatter()
        {
            Hashtable contextTable = new Hashtable();
            contextTable[typeof(Kit)] = Kit;
            StreamingContext context = new StreamingContext(StreamingContextStates.File, contextTable);
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            formatter.Context = context;
            return formatter;
        }

        /// <summary>
        /// Reads one nested block holding the toolbar slots of a version 1 file. Casting a null
        /// object gives null, and an object of another type also gives null.
        /// </summary>
        static private ToolbarSlotInfo[] DeserializeToolbarSlots(IFormatter formatter, Stream stream)
        {
            HierarchicalAdapter ad = new HierarchicalAdapter(formatter, stream);
            ad.BeginRead();
            Object obj = ad.Formatter.Deserialize();
            ad.EndRead();
            try
            {
                return (ToolbarSlotInfo[])obj;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Used to start a replay and by the configuration loader passed to the action player. The
        /// result is untitled because DEFAULT_FILENAME is passed as its name.
        /// </summary>
        private static void LoadFromXml(string contentAsXml)
        {
            AlertsManager.Instance.ClearAlertsData();
            SettingsHandler.Instance.ResetData();
            PlugInManager.Instance.ResetTemplatesData();

            HierarchicalXmlFormatter formatter = CreateHierarchicalFileFormatter();
            try
            {
                formatter.BeginRead(contentAsXml);
                InitFromConfiguration(LoadConfigurationFromFormatter(formatter), DEFAULT_FILENAME);
            }
            finally
            {
                formatter.EndRead();
            }
        }

        /// <summary>
        /// Bundles every part of a loaded or new workspace so that InitFromConfiguration can apply
        /// them together.
        /// </summary>
        public class ConfigurationAndMainFormData
        {
            public readonly Configuration Configuration;
            public readonly MainFormData[] MainFormData;
            public readonly FormTitleBarStyle DefaultWindowTitlebarStyle;
            public readonly bool StatusBarsVisible;
            public readonly bool HideScrollBars;
            public readonly string[] SymbolHistory;
            public readonly FormatDefinitionSettings FormatDefinitionSettings;
            public readonly TimeDisplayData TimeDisplayData;
            public readonly AlertsData AlertsData;
            public readonly SettingsHandler.MyHashtable ComponentSettings;
            public readonly HierarchicalXmlFormatter PlugInsData;
            public readonly HierarchicalXmlFormatter RecordAnalyticsData;

            public ConfigurationAndMainFormData(int version, Configuration cfg, MainFormData[] mfd,
                FormTitleBarStyle defaultWindowTitlebarStyle, bool statusBarVisible, bool hideScrollbars,
                string[] symbolHistory,
                FormatDefinitionSettings formatDefinitionSettings,
                TimeDisplayData timeDisplayData,
                AlertsData alertsData,
                SettingsHandler.MyHashtable componentSettings,
                HierarchicalXmlFormatter plugInsData,
                HierarchicalXmlFormatter recordAnalyticsData)
            {
                Configuration = cfg;
                // The version read from the file is stored on the configuration itself, which is
                // where MakeABackupCopyIfNeeded reads it.
                Configuration.Version = version;
                MainFormData = mfd;
                DefaultWindowTitlebarStyle = defaultWindowTitlebarStyle;
                StatusBarsVisible = statusBarVisible;
                HideScrollBars = hideScrollbars;
                SymbolHistory = symbolHistory;
                FormatDefinitionSettings = formatDefinitionSettings;
                TimeDisplayData = timeDisplayData;
                AlertsData = alertsData;
                ComponentSettings = componentSettings;
                PlugInsData = plugInsData;
                RecordAnalyticsData = recordAnalyticsData;
            }
        }

        private class MyMessageFilter : IMessageFilter
        {
            #region IMessageFilter Members

            public bool PreFilterMessage(ref Message m)
            {
                EditorTracker.Instance.TrackPreFilterMessage(ref m);
                // Returning false lets every message continue to normal dispatch.
                return false;
            }

            #endregion
        }

        private class MyBackupFileInfoComparer: IComparer
        {
            #region IComparer Members

            /// <summary>
            /// Case-insensitive name order. Because the numbers always have three digits, "ws_009"
            /// sorts before "ws_010".
            /// </summary>
            public int Compare(object x, object y)
            {
                return String.Compare(((FileInfo)x).Name, 
                    ((FileInfo)y).Name, true);
            }

            #endregion
        }

        /// <summary>
        /// Reads the blocks written by SaveConfigurationToFormatter and fills in defaults for
        /// values older files lack. Symbol link settings and kit chart options are applied directly
        /// while reading, before InitFromConfiguration runs.
        /// </summary>
        public static ConfigurationAndMainFormData LoadConfigurationFromFormatter(HierarchicalXmlFormatter formatter)
        {
            Param.NotNull(formatter);
            ToolbarSlotInfo[] toolbarSlots = null;
            FormTitleBarStyle defaultWindowTitlebarStyle = FormTitleBarStyle.Normal;
            bool statusBarsVisible = true;
            bool hideScrollBars = false;
            string[] symbolHistory = new string[0];
            FormatDefinitionSettings formatDefinitionSettings = new FormatDefinitionSettings();
            TimeDisplayData timeDisplayData = new TimeDisplayData();
            int n;

            n = formatter.BeginReadBlock();
            NamedValue nam = (NamedValue)formatter.Deserialize(formatter.ReadStream);
            int version;
            // Legacy files carry no version value, so their first value is the title bar style
            // itself, and that value is used as the style below.
            if (nam.Name == "DefaultFormTitleBarStyle") // legacy
                version = 0;
            else
                version = (int) nam.Value;

            // Versions 3 and 4 take the same path as 2 in this method.
            if (version == 0)   // legacy version
            {
                defaultWindowTitlebarStyle = (FormTitleBarStyle) nam.Value;
            }
            else if (version >= 1)
            {
                NamedValues localFormData = (NamedValues)formatter.Deserialize(formatter.ReadStream);
                defaultWindowTitlebarStyle = (FormTitleBarStyle)localFormData["DefaultFormTitleBarStyle"];
                statusBarsVisible = localFormData.SafeGetBoolean("StatusBarVisible", true);
                hideScrollBars = localFormData.SafeGetBoolean("HideClientAreaScrollbars", false);
                symbolHistory = (string[]) localFormData.SafeGet("SymbolHistory", new string[0]);
                // Missing link settings default to current-workspace scope and row-selection
                // trigger. Missing chart options default to false, except FixSettleRange, which
                // defaults to true.
                SymbolLinksManager.Instance.LinksScope = (ESymbolLinksScope)
                    localFormData.SafeGet("SymbolLinkingScope", ESymbolLinksScope.CURRENT_WORKSPACE);
                SymbolLinksManager.Instance.DefaultTrigger = (ESymbolLinkTrigger)
                    localFormData.SafeGet("SymbolLinkingDefaultTrigger", ESymbolLinkTrigger.ROW_SELECTION);
                if (ApplicationMain.Kit is TimeSeriesFacet)
                {
                    ((TimeSeriesFacet)ApplicationMain.Kit).GaplessIntraday = localFormData.SafeGetBoolean("GaplessIntradayCharts", false);
                    ((TimeSeriesFacet)ApplicationMain.Kit).UseCloseOnlyForDailyBars = localFormData.SafeGetBoolean("UseCloseOnlyForDailyBars", false);
                    ((TimeSeriesFacet)ApplicationMain.Kit).FixSettleRange = localFormData.SafeGetBoolean("FixSettleRange", true);
                }
            }
            // Only version 1 files carry toolbar slots at this point.
            if (version == 1)   // version to be deprecated - position information here was moved to MainFormData.cs
            {
                toolbarSlots = DeserializeToolbarSlots(formatter, formatter.ReadStream);
            }
            formatDefinitionSettings = FormatDefinition.LoadSettings(formatter, formatter.ReadStream);
            timeDisplayData = TimeDisplay.LoadSettings(formatter, formatter.ReadStream);
            formatter.EndReadBlock(n);


            // The plug-in template data and the record analytics template data are both read from
            // the second block.
            n = formatter.BeginReadBlock();
            HierarchicalXmlFormatter pmTemplatesData = PlugInManager.Instance.LoadTemplatesData(formatter, formatter.ReadStream);
            HierarchicalXmlFormatter raTemplatesData = RecordAnalyticsManager.Instance.LoadTemplatesData(formatter, formatter.ReadStream);
            formatter.EndReadBlock(n);


            n = formatter.BeginReadBlock();
            AlertsData alertsData = AlertsManager.Instance.LoadAlertsData(formatter, formatter.ReadStream);
            formatter.EndReadBlock(n);

            n = formatter.BeginReadBlock();
            SettingsHandler.MyHashtable settingsData =
                SettingsHandler.LoadData(formatter, formatter.ReadStream);
            formatter.EndReadBlock();

            // Read after the four blocks, in the same position where the save code writes the
            // configuration object.
            Configuration cfg = (Configuration)formatter.Deserialize(formatter.ReadStream);
            MainFormData[] mainFormData = null;
            // From version 2 on, window data has its own entry, and a null array becomes one
            // default window. Older files get one window built from the legacy bounds and window
            // state stored in the configuration, plus toolbar slots when the file had them.
            if (version >= 2)
            {
                mainFormData = (MainFormData[])formatter.Deserialize(formatter.ReadStream);
                if (mainFormData == null)
                {
                    mainFormData = new MainFormData[1];
                    mainFormData[0] = new MainFormData();
                }
            }
            else
            {
                mainFormData = new MainFormData[1];
                mainFormData[0] = new MainFormData(toolbarSlots, null, null,
                    cfg.LegacyBounds, cfg.LegacyWindowState, 0);
            }
            return new ConfigurationAndMainFormData(version, cfg,
                mainFormData, defaultWindowTitlebarStyle, statusBarsVisible, hideScrollBars,
                symbolHistory, formatDefinitionSettings, timeDisplayData,
                alertsData, settingsData, pmTemplatesData, raTemplatesData);
        }

        /// <summary>
        /// Copies the whole file into memory and closes the file before returning a stream
        /// positioned at 0.
        /// </summary>
        public static MemoryStream LoadFileToMemoryStream(FileInfo file)
        {
            Stream strm = file.OpenRead();
            long fileLen = strm.Length;
            byte[] bytes = new Byte[fileLen];
            strm.Read(bytes, 0, (int)fileLen);
            strm.Close();
            MemoryStream mstrm = new MemoryStream(bytes);
            return mstrm;
        }

        /// <summary>
        /// Reads the file into memory and runs one XML pass over it, then rewinds. The recent-file
        /// list is updated only after the workspace has been parsed.
        /// </summary>
        private static ConfigurationAndMainFormData LoadConfigurationFromFile(string fileName)
        {
            Param.NotNull(fileName);

            FileInfo workspaceFile = new FileInfo(fileName);
            Stream inStream = LoadFileToMemoryStream(workspaceFile);
            // The empty loop reads every node, so malformed XML throws here, before the formatter
            // reads anything. With the resolver set to null, no external resources are resolved
            // during this pass.
            System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(inStream);
            xtr.XmlResolver = null;
            do
            {
            } while (xtr.Read());
            inStream.Seek(0, SeekOrigin.Begin);

            HierarchicalXmlFormatter formatter = CreateHierarchicalFileFormatter();
            try
            {
                formatter.BeginRead(inStream);
                ConfigurationAndMainFormData data = LoadConfigurationFromFormatter(formatter);
                
                UpdateMRUList(fileName);

                return data;
            }
            finally
            {
                formatter.EndRead();
                inStream.Close();
            }
        }

        /// <summary>
        /// Decrements, by one, a non-public counter of the Windows Forms thread context, reached by
        /// reflection through the members "ThreadContext", "FromCurrent" and "messageLoopCount". A
        /// framework without the thread context does nothing. It is called once on each startup path: either when enablements fail, or just before the
        /// listener starts.
        /// </summary>
        private static void DecMessageLoopCount()
        {
            Type threadContextType = typeof(System.Windows.Forms.Application).GetNestedType("ThreadContext", BindingFlags.NonPublic);
            // A runtime whose Windows Forms has no thread context (Mono) keeps no such count.
            if (threadContextType == null)
                return;
            MethodInfo fromCurrentMethod = threadContextType.GetMethod("FromCurrent", BindingFlags.Static | BindingFlags.NonPublic);
            // FromCurrent takes the context of the calling thread, so the decrement applies to the
            // message loop count of the thread that runs startup.
            object threadContext = fromCurrentMethod.Invoke(null, new object[0]);
            FieldInfo loopCountField = threadContextType.GetField("messageLoopCount", BindingFlags.Instance | BindingFlags.NonPublic);
            loopCountField.SetValue(threadContext, (int)loopCountField.GetValue(threadContext) - 1);
        }

        /// <summary>
        /// Each creator is tagged with an id string. CreateKit passes the /kit= argument to
        /// KitFactory.ChooseAndCreateKit, which creates the kit.
        /// </summary>
        [KitCreatorMethod("FS")]
        private static Kit CreateKit_Quantum()
        {
            RouteMap routeMap = MainForm.GetRouteMap();
            // The /WmInfoUrl= argument is optional and passed to the kit as it stands.
            string wmInfoUrl = CurrentAppArguments.FindFirstArgumentWithPrefix("/WmInfoUrl=", false, true);
            return new DalleZo.Avalanche.QuantumKitSuite.QuantumKit(EnablementsHandler.Instance.Username, EnablementsHandler.Instance.Password,
                routeMap, wmInfoUrl, ourNetworkProxy);
        }

        [KitCreatorMethod("ES")]
        private static Kit CreateKit_ESignal()
        {
            return new DalleZo.Avalanche.ESignalKitSuite.ESignalKit(EnablementsHandler.Instance.Username, EnablementsHandler.Instance.Password,
                ourNetworkProxy, ourEnterpriseServerParameters);
        }

        [KitCreatorMethod("XD")]
        private static Kit CreateKit_ExtData()
        {
            return new DalleZo.Avalanche.ExtDataKitSuite.ExtDataKit();
        }

        /// <summary>
        /// Builds a combined kit from the same kit factory.
        /// </summary>
        [KitCreatorMethod("MK")]
        private static Kit CreateKit_Multi()
        {
            return MultiKitCreator.Instance.CreateFromFactory(KitFactory.Instance);
        }

        [KitCreatorMethod("ZE")]
        private static Kit CreateKit_ZEData()
        {
            return new DalleZo.Avalanche.ExtDataKitSuite.ZEDataKit();
        }

        /// <summary>
        /// Returns the trimmed first line of a KitID file in the startup folder. A missing file, a
        /// read error or an empty file (where ReadLine gives null and Trim throws) all give null.
        /// </summary>
        private static string ConfigFileKitId
        {
            get
            {
                string kitIdFile = Path.Combine(System.Windows.Forms.Application.StartupPath, "KitID");
                try
                {
                    if (File.Exists(kitIdFile))
                    {
                        using (StreamReader reader = File.OpenText(kitIdFile))
                        {
                            string kitId = reader.ReadLine().Trim();
                            return kitId;
                        }
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// When no /kit= argument is given, the id is passed as null. A null kit is reported with a
        /// message, and the caller then stops startup.
        /// </summary>
        private static Kit CreateKit(AvalancheAppArguments parsedArgs)
        {
            string kitId = parsedArgs.FindFirstArgumentWithPrefix("/kit=", false, true);
            Kit kit = KitFactory.Instance.ChooseAndCreateKit(kitId);
            if (kit == null)
            {
                MessageBox.Show("Press OK to terminate application", "Kit Not Created",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return kit;
        }

        /// <summary>
        /// Builds the kit chain: the base kit is wrapped in a spread kit, handed to the record
        /// analytics manager, and the analytics kit is placed in SSProxyKitHolder, whose kit
        /// becomes the application kit. Returns false if the base kit or the spread kit cannot be
        /// created.
        /// </summary>
        private static bool InitializeKit(AvalancheAppArguments parsedArgs)
        {
            // Symbol names, expressions and input validation all map names through the same
            // mapper, even before a kit exists.
            SymbolName.GlobalSymbolNameMapper = new SymbolNameMapperDelegate(SymbolNameMapper.MapSymbolName);
            ExpressionLexer.GlobalSymbolNameMapper = new SymbolNameMapperDelegate(SymbolNameMapper.MapSymbolName);
            InputValidator.GlobalSymbolNameMapper = new SymbolNameMapperDelegate(SymbolNameMapper.MapSymbolName);
            // When a base kit is already set, as on a repeated startup call, the existing chain is
            // kept and true is returned.
            if (RecordAnalyticsManager.Instance.BaseKit == null)
            {
                Kit baseKit = CreateKit(parsedArgs);
                if (baseKit == null)
                {
                    return false;
                }
                Kit spreadKit = DalleZo.Avalanche.SpreadMatrixUtil.SpreadKit.Create(baseKit);
                if (spreadKit == null)
                {
                    return false;
                }
                RecordAnalyticsManager.Instance.BaseKit = spreadKit;
                Kit analyticsKit = RecordAnalyticsManager.Instance.AnalyticsKit;
                SSProxyKitHolder.BaseKit = analyticsKit;
                ourKit = SSProxyKitHolder.Kit;
                // The kit is registered with the undo buffer under the key "Kit", and the buffer
                // gets the same context table that OnNewConfigurationSet builds later.
                UndoBuffer.Get.RegisterObjectKeyMapping("Kit", ourKit);
                Hashtable contextTable = new Hashtable();
                contextTable[typeof(Kit)] = ourKit;
                contextTable["StudyTemplates"] = Avalanche.Application.Charts.ChartsTemplate.StudyTemplates;
                UndoBuffer.Get.ImbueContext(contextTable);
                InputValidator.SetDefaultKit(ourKit);
                ((RecordFacet)ourKit).ThrottleRecordUpdates = true;
            }
            return true;
        }

        /// <summary>
        /// Called at startup and again for every configuration. Removing the handler before adding
        /// it keeps a single subscription.
        /// </summary>
        private static void InitAlertsManager()
        {
            AlertsManager.Instance.Init(ourKit);
            AlertsManager.Instance.LogChangedEvent -= new LogChanged(OnAlertsLogChanged);
            AlertsManager.Instance.LogChangedEvent += new LogChanged(OnAlertsLogChanged);
        }

        private static void OnAlertsLogChanged()
        {
            SetConfigurationModified();
        }

        private static void InitTimeTemplates()
        {
            TimeTemplatesManager.Instance.LoadTemplatesDataWithFallback("TimeTemplates.xml");
        }

        /// <summary>
        /// Marks changes the undo counters do not see, such as alert log changes or window data
        /// adjusted on load.
        /// </summary>
        public static void SetConfigurationModified()
        {
            myConfigurationModified = true;
            UpdateTitles();
        }

        public static bool Modified
        {
            get
            {
                return myActionCount != myModifiedBaseline || myConfigurationModified;
            }
        }

        /// <summary>
        /// Moves the baseline to the current action count, so only later actions count as
        /// modifications.
        /// </summary>
        public static void ClearConfigurationModified()
        {
            myConfigurationModified = false;
            myModifiedBaseline = myActionCount;
        }

        public static Kit Kit
        {
            get
            {
                return ourKit;
            }
        }

        public static Configuration Configuration
        {
            get
            {
                return ourConfiguration;
            }
        }

        /// <summary>
        /// Replaces the configuration reference without disposing the old one and without
        /// rebuilding the undo roots.
        /// </summary>
        public static void SetConfiguration(Configuration cfg)
        {
            ourConfiguration = cfg;
        }

        public static string DefaultWorkspaceFolder
        {
            get
            {
                return myDefaultWorkspaceFolder;
            }
            set
            {
                Param.NotNull(value);
                // The registry under HKCU is written only when the folder actually changes and the
                // stored value differs from it.
                if (myDefaultWorkspaceFolder != value)
                {
                    myDefaultWorkspaceFolder = value;
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\Settings"))
                    {
                        string storedPath = (string)key.GetValue("DefaultWorkspacePath");
                        if (storedPath == null || storedPath != myDefaultWorkspaceFolder)
                        {
                            key.SetValue("DefaultWorkspacePath", myDefaultWorkspaceFolder);
                        }
                    }
                }
            }
        }

        public static void LoadDefaultWorkspacePath()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\Settings"))
            {
                string storedPath = (string)key.GetValue("DefaultWorkspacePath");
                // CreateSubKey creates the key when it is missing. With no stored value, the
                // Personal-folder default is used, and that folder is created if needed.
                myDefaultWorkspaceFolder = (storedPath != null) ? storedPath : GetUserDefaultWorkspaceFolder();
            }
        }

        public static void LoadMRURegistryParams()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\MRU"))
            {
                // Reads the values MRU1 to MRU4. Missing values are skipped, so the list closes up
                // without gaps.
                for (int index = 1; index < 5; index++)
                {
                    string recentFile = (string)key.GetValue("MRU" + index.ToString());
                    if (recentFile != null)
                    {
                        myRecentFilenames.Add(recentFile);
                    }
                }
            }
        }

        public static void SaveMRURegistryParams()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\MRU"))
            {
                // Writes entries 1 to Count. Values with higher numbers are not touched.
                for (int index = 0; index < myRecentFilenames.Count; index++)
                {
                    key.SetValue("MRU" + (index + 1).ToString(), myRecentFilenames[index]);
                }
            }
        }

        public static string GetUserDefaultWorkspaceFolder()
        {
            // Each of these folder getters creates its folder when it is missing. Samples and
            // Export sit under the default workspace folder.
            DirectoryInfo folder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My DalleZo Workspaces");
            if (!folder.Exists)
                folder.Create();
            return folder.FullName;
        }

        public static string GetUserDefaultSamplesWorkspaceFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(GetUserDefaultWorkspaceFolder() + "\\Examples");
            if (!folder.Exists)
                folder.Create();
            return folder.FullName;
        }

        public static string GetUserDefaultExportFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(GetUserDefaultWorkspaceFolder() + "\\Export");
            if (!folder.Exists)
                folder.Create();
            return folder.FullName;
        }

        public static void UpdateMRUList(string fileName)
        {
            // Names are compared exactly, including case. A file already in first place causes no
            // registry write.
            int index = myRecentFilenames.IndexOf(fileName);
            if (index == 0)
                return;
            // A new name goes in front and the list is cut to 4. Example: [A,B,C,D] plus E gives
            // [E,A,B,C]. A name already in the list moves to the front: choosing C from [E,A,B,C]
            // gives [C,E,A,B].
            if (index < 0)
            {
                myRecentFilenames.Insert(0, fileName);
                if (myRecentFilenames.Count > 4)
                {
                    myRecentFilenames.RemoveAt(4);
                }
            }
            else
            {
                myRecentFilenames.RemoveAt(index);
                myRecentFilenames.Insert(0, fileName);
            }
            SaveMRURegistryParams();
        }

        public static StringCollection RecentFileList
        {
            get
            {
                return myRecentFilenames;
            }
        }

        /// <summary>
        /// Reads ProxyParameters.xml. Without it there is no default web proxy and the enterprise
        /// server parameters are defaults. The command-line switches turn off the configured SOCKS
        /// and HTTP proxies.
        /// </summary>
        private static void InitNetworkProxies(AvalancheAppArguments parsedArgs)
        {
            ProxyParametersConfigReader reader = new ProxyParametersConfigReader("ProxyParameters.xml");
            if (reader.ReadParameters())
            {
                ourEnterpriseServerParameters = reader.EnterpriseServerParameters;
                if (reader.UseSocksProxy && !parsedArgs.switchedNetworkProxy)
                {
                    ourNetworkProxy = new Socks5ProxyHandler(reader.Socks5Parameters);
                }
                if (reader.UseHTTPProxy && !parsedArgs.switchedHTTPProxy)
                {
                    if (reader.UseHTTPOverSocksProxy && ourNetworkProxy != null && reader.WebProxyUri != null)
                    {
                        int localPort = -1;
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\DalleZo\\Workstation\\UserPorts", false))
                        {
                            if (key != null)
                            {
                                // The relay port comes from HKLM. A value of -1 means no fixed
                                // port, which is also passed as false to the relay.
                                localPort = (int)key.GetValue("HTTP2Socks", -1);
                            }
                        }
                        ourHTTP2NetworkProxy = new HTTP2NetworkProxy(ourNetworkProxy, localPort, localPort != -1);
                        if (ourHTTP2NetworkProxy.Initialized)
                        {
                            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ourHTTP2NetworkProxy.Port);
                        }
                        else
                        {
                            WebRequest.DefaultWebProxy = null;
                            MessageBox.Show(ourHTTP2NetworkProxy.LastErrorMessage, "Local HTTP through Socks Proxy");
                        }
                    }
                    else if (reader.WebProxyUri != null)
                    {
                        // If HTTP is enabled but no web proxy address is set, the default web
                        // proxy is left unchanged.
                        WebRequest.DefaultWebProxy = new WebProxy(reader.WebProxyUri);
                    }
                }
                else
                {
                    WebRequest.DefaultWebProxy = null;
                }
            }
            else
            {
                WebRequest.DefaultWebProxy = null;
                ourEnterpriseServerParameters = new EnterpriseServerParameters();
            }
        }

        private static void InitRpcCommandListener(int port)
        {
            ListDictionary channelProperties = new ListDictionary();
            channelProperties["port"] = port;
            // rejectRemoteRequests makes the channel accept connections only from the local
            // machine.
            channelProperties["rejectRemoteRequests"] = true;
            ourChannel = new TcpChannel(channelProperties, null, null);
            ChannelServices.RegisterChannel(ourChannel, false);
            // This object name must match the URL that RpcCommandListenerHandle builds.
            RemotingServices.Marshal(ourRpcCommandListener, "RpcCommandListener.soap");
        }

        private static void StopRpcCommandListener()
        {
            ChannelServices.UnregisterChannel(ourChannel);
            ourChannel = null;
        }

        public static MainFormCollection MainForms
        {
            get
            {
                return ourMainForms;
            }
        }

        public static FileInfo GetApplicationDataFile(string fileName)
        {
            return AvalancheApp.GetApplicationDataFile(fileName);
        }

        /// <summary>
        /// Loops until login succeeds. Invalid credentials open the login dialog and retry, while a
        /// dismissed dialog, a failure or a cancellation gives false.
        /// </summary>
        private static bool ProcessEnablements()
        {
            if (!EnablementsHandler.Instance.InitializeUserParameters())
            {
                return false;
            }
            EnablementsHandler.Instance.NetworkProxy = ourNetworkProxy;
            // The enterprise server is used for authentication only when it is enabled both in
            // general and for authentication.
            if (ourEnterpriseServerParameters.UseEnterpriseServer && ourEnterpriseServerParameters.UseForAuthentication)
            {
                EnablementsHandler.Instance.AuthenticationAddress = ourEnterpriseServerParameters.EnterpriseServerAddress;
            }
            while (true)
            {
                EnablementsHandler.EnablementsResult result =
                    EnablementsHandler.Instance.GetEnablements(null, false, true, MainForm.GetRouteMap());
                if (result == EnablementsHandler.EnablementsResult.Failure || result == EnablementsHandler.EnablementsResult.Cancelled)
                {
                    return false;
                }
                if (result == EnablementsHandler.EnablementsResult.InvalidCredentials)
                {
                    if (EnablementsHandler.Instance.InvokeLoginDialog())
                    {
                        continue;
                    }
                    return false;
                }
                break;
            }
            return true;
        }

        private static void ProcessNativeImages()
        {
            NGenSupport.Instance.CheckNativeImages();
            // The warning flag is set to "yes" on every startup after the native image check.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\NGEN");
            key.SetValue("ShowWarning", "yes");
        }

        internal static void OnMainFormCreated(MainForm f)
        {
            // Main forms register themselves here. Inserting at a position fixes their order for
            // saving and for TopMostMainForm ties.
            ourMainForms.Add(f);
        }

        internal static void OnMainFormDisposed(MainForm f)
        {
            ourMainForms.Remove(f);
        }

        internal static void OnMainFormCreated(MainForm f, int insertPos)
        {
            ourMainForms.Insert(insertPos, f);
        }

        /// <summary>
        /// Tears down the open workspace in this order: autorecovery data, alerts, every main form,
        /// then the configuration.
        /// </summary>
        private static void DisposeCurrentConfigurationAndWindows()
        {
            if (AppAutoRecovery.Instance.SessionStarted)
            {
                AppAutoRecovery.Instance.ResetRecoveryData();
            }
            AlertsManager.Instance.ClearAlertsData();
            while (ourMainForms.Count > 0)
            {
                ourMainForms[0].Dispose();
            }
            ourConfiguration.Dispose();
        }

        /// <summary>
        /// The new file is read before the current workspace is disposed, so a file that cannot be
        /// read leaves the open workspace in place and only shows a message. A failure after
        /// disposal is also caught, and no fallback workspace is created then.
        /// </summary>
        private static void DisposeOldConfigurationAndLoadOrCreateNewOne(string workspacePath)
        {
            if (workspacePath != null)
            {
                try
                {
                    ConfigurationAndMainFormData loadedCfg = TryLoadConfig(ref workspacePath);
                    DisposeCurrentConfigurationAndWindows();
                    try { MakeABackupCopyIfNeeded(loadedCfg.Configuration, workspacePath); } catch { };
                    InitFromConfiguration(loadedCfg, workspacePath);
                }
                catch (Exception e)
                {
                    MessageBox.Show(CompanyInfo.ProductName + " was unable to load workspace " + workspacePath
                        + ". The error message received is:\n\n" + ExceptionFormatter.Format(e),
                        CompanyInfo.FullProductName);
                }
            }
            else
            {
                // A null path means a new blank workspace.
                DisposeCurrentConfigurationAndWindows();
                CreateAndInitNewConfiguration(null);
            }
        }

        public static void OnFileNew()
        {
            // The same prompt is used by New, Open and MRU: Cancel aborts, Yes continues only if
            // the save succeeds, No continues without saving.
            if (Modified)
            {
                DialogResult result = MessageBox.Show("Would you like to save your changes?", "Confirmation",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (result)
                {
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.Yes:
                        if (!SaveConfiguration())
                            return;
                        break;
                }
            }
            DisposeOldConfigurationAndLoadOrCreateNewOne(null);
        }

        public static void OnFileOpen()
        {
            if (Modified)
            {
                DialogResult result = MessageBox.Show("Would you like to save your changes?", "Confirmation",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (result)
                {
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.Yes:
                        if (!SaveConfiguration())
                            return;
                        break;
                }
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Workspace|*.fsw";
            DialogResult dialogResult = dialog.ShowDialog(Form.ActiveForm);
            if (dialogResult == DialogResult.OK)
            {
                DisposeOldConfigurationAndLoadOrCreateNewOne(dialog.FileName);
            }
        }

        public static void OnFileMruFileChosen(int mruIndex)
        {
            // The MRU entry is read before the prompt, because saving would move the saved file to
            // the front of the list and shift the indexes.
            string fileName = RecentFileList[mruIndex];
            if (Modified)
            {
                DialogResult result = MessageBox.Show("Would you like to save your changes?", "Confirmation",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (result)
                {
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.Yes:
                        if (!SaveConfiguration())
                            return;
                        break;
                }
            }
            DisposeOldConfigurationAndLoadOrCreateNewOne(fileName);
        }

        public static bool SaveConfiguration()
        {
            // Untitled workspaces and workspaces inside the samples folder are saved through Save
            // As, so samples are not overwritten.
            if (FileName == DEFAULT_FILENAME || Path.GetDirectoryName(FileName) == GetUserDefaultSamplesWorkspaceFolder())
            {
                return OnFileSaveAs();
            }
            try
            {
                SaveConfigurationToFile(FileName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void ExecuteActionRecorder()
        {
            ActionPlaybackDialog.BeginUpdateDialog();
            try
            {
                // Replays the next recorded action. The loader lets that action replace the whole
                // configuration from XML, and the playback dialog is refreshed once afterwards.
                ActionPlayer.Get.ExecuteNext(new MyConfigurationLoader());
            }
            finally
            {
                ActionPlaybackDialog.EndUpdateDialog();
            }
        }

        public static bool OnFileSaveAs()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.AddExtension = true;
            dialog.CheckPathExists = true;
            dialog.Filter = "Workspace|*.fsw";
            dialog.InitialDirectory = DefaultWorkspaceFolder;
            dialog.OverwritePrompt = true;
            dialog.Title = "Save Workspace As";
            dialog.ValidateNames = true;
            dialog.AddExtension = true;
            dialog.DefaultExt = "fsw";
            // An untitled workspace is offered the name "Workspace". Otherwise the current file
            // name without its folder is offered.
            dialog.FileName = (FileName == DEFAULT_FILENAME) ? "Workspace" : Path.GetFileName(FileName);
            DialogResult result = dialog.ShowDialog(Form.ActiveForm);
            if (result == DialogResult.OK)
            {
                string folder = Path.GetDirectoryName(dialog.FileName);
                // The chosen folder becomes the new default, unless it is the samples folder.
                DefaultWorkspaceFolder = (folder != GetUserDefaultSamplesWorkspaceFolder()) ? folder : DefaultWorkspaceFolder;
                try
                {
                    SaveConfigurationToFile(dialog.FileName);
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        private static void OnExceptionRaised(Exception ex, out bool isIgnored)
        {
            ExceptionDlg dialog = new ExceptionDlg(ex, new EventHandler(SaveRecordingFileDialog));
            // Choosing Ignore lets the undo buffer go on. Any other choice sets isIgnored to false
            // and exits the message loop. The dialog can also save the recorded actions.
            if (dialog.ShowDialog(Form.ActiveForm) == DialogResult.Ignore)
            {
                isIgnored = true;
            }
            else
            {
                isIgnored = false;
            }
            if (!isIgnored)
            {
                System.Windows.Forms.Application.Exit();
            }
        }

        public static void SaveRecordingFileDialog(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Action Recording Files|*.xml";
                dialog.Title = "Save Recorded Actions";
                DialogResult result = dialog.ShowDialog(Form.ActiveForm);
                if (result == DialogResult.OK)
                {
                    ActionRecorder.Get.SaveTo(dialog.FileName);
                }
            }
        }

        private static void OnBeforeGlobalAction(object sender, EventArgs e)
        {
            // Wakes every workspace before a global action. The matching after-handler suspends
            // the same set again.
            myGlobalActionWakedUpWorkspaces = Configuration.WakeUpAllWorkspaces();
        }

        private static void OnAfterGlobalAction(object sender, EventArgs e)
        {
            Configuration.SuspendWorkspaces(myGlobalActionWakedUpWorkspaces);
        }

        public static void OnFileNewTopLevelWindow(ToolbarManager toolbarManager)
        {
            int freeWorkspaceIndex = -1;
            // Finds the first workspace that no main form shows as active. Example: three
            // workspaces, with forms showing 0 and 2, gives 1. When all are shown, index 0 is
            // used.
            for (int workspaceIndex = 0; workspaceIndex < ourConfiguration.Workspaces.Count; workspaceIndex++)
            {
                bool isShown = false;
                for (int formIndex = 0; formIndex < ourMainForms.Count; formIndex++)
                {
                    if (ourMainForms[formIndex].ActiveWorkspaceIndex == workspaceIndex)
                    {
                        isShown = true;
                        break;
                    }
                }
                if (!isShown)
                {
                    freeWorkspaceIndex = workspaceIndex;
                    break;
                }
            }
            MainFormData mfd = new MainFormData(toolbarManager.ToolbarSlots, toolbarManager.ChangedToolbarItems,
                toolbarManager.CustomToolbarNames, System.Drawing.Rectangle.Empty, FormWindowState.Normal,
                (freeWorkspaceIndex != -1) ? freeWorkspaceIndex : 0);
            // The new window is created through the undo buffer, so Undo closes it again.
            UndoBuffer.Get.Execute(new CreateNewTopLevelWindowAction(mfd));
        }

        public static bool OnExitApplicationCommandIssued()
        {
            // If the user cancels, nothing is disposed. ExitAppIfNeeded still runs, but with
            // windows still open it only refreshes the DDE state.
            bool okToClose = PromptToSaveAndReturnWhetherItsOkToClose();
            if (okToClose)
            {
                while (ourMainForms.Count > 0)
                {
                    ourMainForms[0].Dispose();
                }
                AlertsManager.Instance.Dispose();
                Configuration.Dispose();
                if (AppAutoRecovery.Instance.SessionStarted)
                {
                    AppAutoRecovery.Instance.ResetRecoveryData();
                }
            }
            ExitAppIfNeeded();
            return okToClose;
        }

        private static bool PromptToSaveAndReturnWhetherItsOkToClose()
        {
            // No prompt is shown during playback or when nothing has changed.
            if (Modified && !ActionPlayer.IsPlaying)
            {
                DialogResult result = MessageBox.Show(CompanyInfo.FullProductName + " is exiting. Would you like to save your changes?",
                    "Confirmation", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (result)
                {
                    case DialogResult.Yes:
                        if (!SaveConfiguration())
                            return false;
                        // Unsaved shared symbol lists are saved only when the user chose to save
                        // the workspace.
                        SharedSymbolsListsManager.Instance.SaveUnsavedListsOnAppExit();
                        return true;
                    case DialogResult.No:
                        return true;
                    case DialogResult.Cancel:
                        return false;
                    default:
                        return true;
                }
            }
            return true;
        }

        private static void OnDataExportFormClosed(object sender, EventArgs e)
        {
            DataExport.DataExportForm form = sender as DataExport.DataExportForm;
            form.Closed -= OnDataExportFormClosed;
            // Unsubscribes, resets the single export slot, and exits if nothing else keeps the
            // application open.
            ourDataExportFormCount--;
            ourDataExportForm = null;
            ExitAppIfNeeded();
        }

        private static void ExitAppIfNeeded()
        {
            UpdateDdeState();
            bool hasDdeConnections = DDEform.Instance.HasConnections;
            bool hasMainForms = ourMainForms.Count > 0;
            bool hasDataExportForms = ourDataExportFormCount > 0;
            // The application exits only when there are no DDE connections, no main windows and no
            // export form. The local HTTP relay is disposed before the loop is told to stop.
            bool shouldExit = !hasDdeConnections && !hasMainForms && !hasDataExportForms;
            if (shouldExit)
            {
                if (ourHTTP2NetworkProxy != null)
                {
                    ourHTTP2NetworkProxy.Dispose();
                    ourHTTP2NetworkProxy = null;
                }
                System.Windows.Forms.Application.Exit();
            }
        }

        private static void UpdateDdeState()
        {
            bool hasDdeConnections = DDEform.Instance.HasConnections;
            bool hasMainForms = ourMainForms.Count > 0;
            bool hasDataExportForms = ourDataExportFormCount > 0;
            // DDE-only mode, meaning connections but no windows, turns on auto-stop and the tray
            // icon. Any open window turns both off.
            bool ddeOnly = hasDdeConnections && !hasMainForms && !hasDataExportForms;
            DDEform.Instance.AutoStop = ddeOnly;
            DDEform.Instance.IconVisible = ddeOnly;
        }

        private class PlugInFormFactory : AvalancheFormFactory
        {
            /// <summary>
            /// Creates windows through the undo buffer in the active workspace of the frontmost
            /// main window. While a maximized child window is active, painting is held off until
            /// creation finishes.
            /// </summary>
            public override void Create(string templateName, AvalancheFormFactory.FormAction onFormCreated, string actionName)
            {
                Param.Check(templateName != null);
                Param.Check(onFormCreated != null);
                FormTemplate template = PlugInManager.Instance.FindFormTemplate(templateName);
                MainForm mainForm = ApplicationMain.TopMostMainForm;
                bool childMaximized = mainForm != null && mainForm.ActiveMdiChild != null
                    && mainForm.ActiveMdiChild.WindowState == FormWindowState.Maximized;
                PaintingProhibitor prohibitor = childMaximized ? mainForm.GetPaintingProhibitor() : null;
                UndoBuffer.Get.Execute(new NewWindowFromTemplateWithSpecialInitUserAction(mainForm.ActiveWorkspace, template,
                    ApplicationMain.Kit, onFormCreated, actionName, mainForm.GetGoodNewWindowRect()));
                if (prohibitor != null)
                {
                    prohibitor.Dispose();
                }
            }

            /// <summary>
            /// Wraps each form change in an undoable action under the given name.
            /// </summary>
            public override void Change(AvalancheForm form, AvalancheFormFactory.ReversibleFormAction action, string actionName)
            {
                Param.Check(form != null);
                Param.Check(action != null);
                UndoBuffer.Get.Execute(new FormChangeAction(form, action, actionName));
            }
        }

        /// <summary>
        /// Client side of the listener, used from another process. It registers a client TCP
        /// channel and a proxy for the listener on localhost at the given port. Dispose unregisters
        /// the channel.
        /// </summary>
        internal class RpcCommandListenerHandle : IDisposable
        {
            private RpcCommandListener myOther;
            private TcpChannel myPipe;

            public RpcCommandListenerHandle(int port)
            {
                myPipe = new TcpChannel();
                ChannelServices.RegisterChannel(myPipe, false);
                // Activator.GetObject only builds a proxy. No connection is made until a method is
                // called.
                myOther = (RpcCommandListener)Activator.GetObject(typeof(RpcCommandListener),
                    "tcp://localhost:" + port + "/RpcCommandListener.soap");
            }

            public void Dispose()
            {
                ChannelServices.UnregisterChannel(myPipe);
            }

            public void ActivateApplication()
            {
                myOther.ActivateApplication();
            }

            public void ActivateDDE()
            {
                myOther.ActivateDDE();
            }

            public void ActivateApplicationAndLoadWorkspace(string workspacePath)
            {
                myOther.ActivateApplicationAndLoadWorkspace(workspacePath);
            }

            public void ActivateDataExport(string[] argv)
            {
                myOther.ActivateDataExport(argv);
            }
        }

        /// <summary>
        /// Server side of the listener. Calls arrive on a remoting thread, not the UI thread, so
        /// each one posts its work to the main thread and returns. Marked OneWay, the calls do not
        /// wait for that work, and every exception is swallowed.
        /// </summary>
        private class RpcCommandListener : MarshalByRefObject
        {
            [DllImport("user32.dll", EntryPoint = "IsWindowEnabled")]
            private static extern bool IsWindowEnabled(IntPtr handle);

            private delegate void StrParamDelegate(string s);

            [OneWay]
            public void ActivateApplication()
            {
                try
                {
                    MessageQueuePoster.Post(new DalleZo.Utility.VoidFunction(ActivateApplicationOnMainThread));
                }
                catch (Exception)
                {
                }
            }

            [OneWay]
            public void ActivateDDE()
            {
            }

            [OneWay]
            public void ActivateApplicationAndLoadWorkspace(string workspacePath)
            {
                try
                {
                    StrParamDelegate handler = new StrParamDelegate(ActivateApplicationAndLoadWorkspaceOnMainThread);
                    MessageQueuePoster.Post(handler, new object[] { workspacePath });
                }
                catch (Exception)
                {
                }
            }

            [OneWay]
            public void ActivateDataExport(string[] argv)
            {
                try
                {
                    VoidFunctionStringArray handler = new VoidFunctionStringArray(ActivateDataExportOnMainThread);
                    MessageQueuePoster.Post(handler, new object[] { argv });
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// A null lease gives the published object an unlimited lifetime.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }

            private void ActivateApplicationOnMainThread()
            {
                // A plain activation reopens the workspace used most recently, or none when that
                // file no longer exists.
                ActivateApplicationAndLoadWorkspaceOnMainThread(ApplicationMain.GetWorkspaceUsedInPreviousSession());
            }

            private void ActivateApplicationAndLoadWorkspaceOnMainThread(string workspacePath)
            {
                try
                {
                    // The path is resolved against this process's current folder before it is
                    // compared with FileName, which holds a full path for loaded files.
                    workspacePath = (workspacePath != null) ? Path.GetFullPath(workspacePath) : null;
                    // With no main window open, as in DDE-only mode, the workspace is loaded
                    // directly without any prompt.
                    if (ApplicationMain.ourMainForms.Count == 0)
                    {
                        ApplicationMain.LoadOrCreateNewConfig(workspacePath, null);
                        ApplicationMain.UpdateDdeState();
                    }
                    else
                    {
                        // A disabled main window means a modal dialog is open. In that case the
                        // request is dropped. Off Windows (no user32) the form's Enabled tells it.
                        bool isEnabled = Environment.OSVersion.Platform == PlatformID.Win32NT ?
                            IsWindowEnabled(ApplicationMain.ourMainForms[0].Handle) : ApplicationMain.ourMainForms[0].Enabled;
                        if (isEnabled)
                        {
                            // A different workspace is opened only after the user agrees and the
                            // usual save prompt is answered. A null path or the same path just
                            // brings the first main window to the front.
                            if (workspacePath != null && workspacePath != ApplicationMain.FileName)
                            {
                                DialogResult openResult = MessageBox.Show("You already have a workspace open.\nWould you like to open " + workspacePath + " ?",
                                    CompanyInfo.FullProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                                if (openResult == DialogResult.Yes)
                                {
                                    if (ApplicationMain.Modified && !ActionPlayer.IsPlaying)
                                    {
                                        DialogResult saveResult = MessageBox.Show("Would you like to save your changes?", "Confirmation",
                                            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                                        if (saveResult == DialogResult.Cancel)
                                            return;
                                        if (saveResult == DialogResult.Yes && !ApplicationMain.SaveConfiguration())
                                            return;
                                    }
                                    ApplicationMain.DisposeOldConfigurationAndLoadOrCreateNewOne(workspacePath);
                                }
                            }
                            else
                            {
                                ApplicationMain.ourMainForms[0].BringToFront();
                                ApplicationMain.ourMainForms[0].Activate();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            private void ActivateDataExportOnMainThread(string[] argv)
            {
                ApplicationMain.CreateDataExportForm(argv);
            }
        }

        private class MyConfigurationLoader : ConfigurationLoader
        {
            /// <summary>
            /// Lets the action player replace the whole workspace from recorded XML.
            /// </summary>
            public void LoadAndInitializeConfiguration(string configurationAsXml)
            {
                ApplicationMain.LoadFromXml(configurationAsXml);
            }
        }

        /// <summary>
        /// Undoable creation of a top-level window. The undo action keeps the new window's data as
        /// read right after it was shown, and Redo recreates the window from that data.
        /// </summary>
        [Serializable]
        private class CreateNewTopLevelWindowAction : UserAction
        {
            private readonly MainFormData myMainFormData;

            public CreateNewTopLevelWindowAction(MainFormData mfd)
            {
                Param.NotNull(mfd);
                myMainFormData = mfd;
            }

            public UndoAction PerformUserAction()
            {
                MainForm mainForm = new MainForm(ApplicationMain.Configuration, myMainFormData);
                mainForm.Show();
                ApplicationMain.UpdateTitles();
                return new UndoCreateNewTopLevelWindowAction(mainForm.MainFormData);
            }

            public string GetActionName()
            {
                return "Create New Top Level Window";
            }

            [Serializable]
            private class UndoCreateNewTopLevelWindowAction : UndoAction
            {
                private readonly MainFormData myMainFormData;

                public UndoCreateNewTopLevelWindowAction(MainFormData mfd)
                {
                    myMainFormData = mfd;
                }

                public string GetActionName()
                {
                    return "Create New Top Level Window";
                }

                public UserAction PerformUndoAction()
                {
                    // Undo disposes the last window in the collection, which is the one this
                    // action created as long as it was appended at the end and no later window was
                    // added after it.
                    ApplicationMain.ourMainForms[ApplicationMain.ourMainForms.Count - 1].Dispose();
                    ApplicationMain.UpdateTitles();
                    return new CreateNewTopLevelWindowAction(myMainFormData);
                }
            }
        }
    }
}
