/*
 * Part of the application's main MDI window: it builds the menus, the workspace tab strip and the
 * MDI client area, and keeps the tabs in step with the configuration's workspaces. The static
 * constructor runs once per process and loads the shared page-cycling and save-all-images settings
 * from the current user's registry. Each instance then runs the private constructor for the UI
 * before a public constructor registers the form with ApplicationMain, picks the starting
 * workspace and restores saved bounds. The connect and disconnect listener pairs must stay
 * symmetric so workspace events reach only live tabs. The templating helpers turn plug-in form
 * templates into menu groups ordered by level and sub-level, and they create forms through
 * FormFactory.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.Resources;
using Microsoft.Win32;
using System.Management;
using System.Threading;

using Crownwood.Magic.Controls;

using DataExport;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Series;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.DataExchange;
using LorleZo;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

namespace AvalancheUI {
    public partial class MainForm : Form, DomObjectContainer, DomObject, IToolbarSource {

        /// <summary>
        /// Standard Win32 window-message numbers, one for each message its name gives.
        /// </summary>
        private const int WM_SETTINGCHANGE = 0x001A;
        private const int WM_CLOSE = 0x0010;
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int WM_MOVE = 0x0003;
        private const int WM_MDIACTIVATE = 0x0222;
        private const int WM_ACTIVATE = 0x0006;

        private MenuItemWithErrorHandling myEmailWindowImageMenuItem;
        private MenuItem myExpressionMacrosMenuItem;
        private MenuItem myNewTopLevelWindowMenuItem;
        private MenuItem myColorPrintingMenuItem;
        private MenuItem myColorPrintingOnMenuItem;
        private MenuItem myColorPrintingOffMenuItem;
        private MenuItem myColorPrintingAutoMenuItem;
        private MenuItem menuItem1;
        private MenuItem myExportGUIMenuItem;
        private MenuItem myHelpMenuSeparator4;
        private MenuItem myRemoteSupportMenuItem;
        private MenuItem menuItem3;
        private MenuItem menuItem4;
        private MenuItem myGaplessIntradayChartsMenuItem;
        private MenuItem myFixHighLowRangeMenuItem;

        private MenuItem miDebugOptionsCalculator;
        private MenuItem miDebugShowSymbolConversionMapping;
        private MenuItem menuItem5;
        private MenuItem miDebugShowConvertedSymbols;
        private MenuItem menuItem6;
        private MenuItem miDebugFuturesChainFacetTest;
        private MenuItem miDebugChains;
        private MenuItem menuItem7;
        private MenuItem myVolatilityInPercentsMenuItem;
        private MenuItem myExternalDataMenuItem;
        private MenuItem myCloseValueForDailyBarsMenuItem;
        private MenuItem myUseSettleThenCloseMenuItem;
        private MenuItem myUseCloseOnlyMenuItem;
        private MenuItem miClearSavedBrandFromRegistry;
        private MenuItem menuItem9;
        private MenuItem miSetSavedBrand;
        private MenuItem menuItem10;
        private MenuItem myPerformanceSettingsMenuItem;
        private MenuItem myDefaultTrackingMenuItem;
        private MenuItem myNoTrackingMenuItem;
        private MenuItem myDataTrackingMenuItem;
        private MenuItem myBarTrackingMenuItem;
        private MenuItem myCrossTrackingMenuItem;
        private MenuItem myStickyTrackingMenuItem;
        private MenuItem myGlobalTrackingMenuItem;
        private MenuItem myKnowledgeBaseMenuItem;
        private MenuItem myTrainingVideosMenuItem;
        private MenuItem mySymbolLinkingMenuItem;
        private MenuItem myCurrentPageSymbolLinkingMenuItem;
        private MenuItem myWholeWorkspaceSymbolLinkingMenuItem;
        private MenuItem exportUserDataMenuItem;
        private MenuItem menuItem8;
        private MenuItem importUserDataMenuItem;
        private MenuItem mySymbolLinkingTriggerChoiceMenuItem;
        private MenuItem mySymbolLinkTriggerClickMenuItem;
        private MenuItem mySymbolLinkTriggerDoubleClickMenuItem;
        private MenuItem mySymbolLinkTriggerAltClickMenuItem;
        private MenuItem myExcelTemplatesMenuItem;
        private MenuItem mySymbolLinkTriggerOffMenuItem;
        private MenuItem zeDataLoginMenuItem;
        private MenuItem myExportAllImagesMenuItem;
        private MenuItem myHelpQuickStart;
        private MenuItem menuItem2;
        private MenuItem myF12WorkspaceListStartMenuItem;
        private MenuItem myF12WorkspaceListEndMenuItem;
        private MenuItem myWindowActionsStartTagMenuItem;
        private MenuItem myWindowActionsEndTagMenuItem;
        private MenuItemWithErrorHandling myPrintPageImageMenuItem;
        private MenuItemWithErrorHandling myPreviewPageImageMenuItem;
    #region AutoChangePages
        /// <summary>
        /// Assigned only in the public constructor, after the private constructor has run, so
        /// anything reached from InitializeComponent sees null here.
        /// </summary>
        private readonly Configuration myConfiguration;
        private readonly MainFormData myInitData;
        /// <summary>
        /// These statics are shared by every MainForm and hold defaults until the static
        /// constructor overwrites them from the registry.
        /// </summary>
        static private bool ourAutoChangePages = false;
        static private int ourAutoChangePagesInterval = 10;
        static private bool ourAutoChangePagesBackward = false;
        static private bool ourPrependDateTimePrefixToSaveAllImages = true;
        static private bool ourAddSuffixForExistingSaveAllImages = true;
        private System.Windows.Forms.Timer myAutoChangePagesTimer;
        private MenuItem myToolbarsMenuItem;
        private MenuItem myViewStatusBarMenuItem;
        private MenuItem myWorkspaceMenuSeparator2;
        private MenuItem myNeverHibernateWorkspaceMenuItem;
        private MenuItem myWorkspaceMenuSeparator1;
        private MenuItem myClearWorkspaceMenuItem;
        private MenuItem myWindowRenameMenuItem;
        private MenuItemWithErrorHandling myDallezoHelp;
        private MenuItemWithErrorHandling myDalleZoOnTheWeb;
        private MenuItem myHelpMenuSeparator3;
        private MenuItemWithErrorHandling MyAccountMenuItem;
        private MenuItem myHelpMenuSeparator2;
        private MenuItem myRecentWorkspacesStartTagMenuItem;
        private MenuItem myRecentWorkspacesEndTagMenuItem;
        private MenuItem myNewDocumentMenuItem;
        private MenuItem myNewWorkspaceMenuItem;
        private MenuItem myCloseDocumentMenuItem;
        private MenuItem myOpenDocumentMenuItem;
        private MenuItem mySaveDocumentMenuItem;
        private MenuItem mySaveDocumentAsMenuItem;
        private MenuItem myNewWindowMenuItem;
        private MenuItem myGreekDisplayFormatMenuItem;
        private MenuItem myDummyMenuItem5;
        private MenuItem myReplaceSymbolMenuItem;
        private MenuItem myDebugShowPerformanceCountersMenuItem;
        private MenuItem mnuAutoRecovery;
        private MenuItem myHibernatePagesAfterMenuItem;
        private MenuItem myWorkspaceMenuSeparator0;
        private MenuItem myCutWorkspaceMenuItem;
        private MenuItem myCopyWorkspaceMenuItem;
        private MenuItem myPasteWorkspaceMenuItem;
        private MenuItem myHideClientAreaScrollbarsMenuItem;
        private MenuItemWithErrorHandling mySystemInformationMenuItem;
        private MenuItemWithErrorHandling myUserFeedbackMenuItem;
        private MenuItem myDummyMenuItem4;
        private MenuItem myDefaultAnalytics;
        private MenuItem myDummyMenuItem1;
        private MenuItem myValueDisplayFormat;
        private MenuItem myDummyMenuItem2;
        private MenuItem myTimeDisplayFormat;
        private MenuItem myDummyMenuItem3;
        private MenuItem myEditDefaultAnalyticsParameters;
        private MenuItem menuItem14;
        private MenuItemWithErrorHandling myCheckForUpdates;
        private MenuItem myFileMenuSeparator1;
        private MenuItem myFileMenuSeparator2;
        private MenuItem myFileMenuSeparator3;
        private MenuItem myFileMenuSeparator4;
        private MenuItem myWindowMenuSeparator1;
        private MenuItem myWindowMenuSeparator2;
        private MenuItem myHelpMenuSeparator1;
        private MenuItem myCascadeMenuItem;
        private MenuItem myWorkspaceMenuItem;
        private MenuItemWithErrorHandling myExportMenuItem;
        private MenuItem myImportMenuItem;
        private MenuItemWithErrorHandling myExportWindowMenuItem;
        private MenuItemWithErrorHandling myExportWorkspaceMenuItem;
        private MenuItemWithErrorHandling myExportImageMenuItem;
        private MenuItem myExportPluginStartTagMenuItem;
        private MenuItem myExportPluginEndTagMenuItem;
        private MenuItem myImportWorkspaceMenuItem;
        private MenuItem myImportWindowMenuItem;
        private StatusBarManager myStatusBarManager;
        private DalleZo.Avalanche.Toolbars.ToolbarManager myToolbarManager;
        private MenuItem myMenuF12MenuItem;
        private MenuItem myWorkspaceListStartMenuItem;
        private MenuItem myWorkspaceListEndMenuItem;
        private MenuItem myRenameWorkspaceMenuItem;
        private MenuItem myDeleteWorkspaceMenuItem;
        private MenuItem myEditMenuSeparator;
        private MenuItem myTemplateMenuStartTagMenuItem;
        private MenuItem myTemplateMenuEndTagMenuItem;
    #endregion AutoChangePages

    #region DebugMenu
        private MenuItem myDebugMenuItem;
        private MenuItem myDebugExecuteMenuItem;
        private MenuItem myDebugSkipMenuItem;
        private MenuItem myDebugSaveAsMenuItem;
        private MenuItem myDebugSeparator1;
        private MenuItem myDebugPlaybackMenuItem;
    #endregion DebugMenu

        private Workspace myViewedWorkspace;

        private FormWindowState myWindowStateBeforeMinimization;
        private bool myIgnoreWMActivate = false;
        private bool myIgnoreOnMdiChildActivateEvent = false;

        private Rectangle myLastKnownBounds;
        private FormWindowState myLastKnownState;
        private Crownwood.Magic.Controls.TabControl myWorkspaceTabs;
        private MenuItem myOptionsMenuItem;
        private MenuItem myDataSourcePropertiesMenuItem;
        private MenuItem myAlertsNotificationPropertiesMenuItem;
        private MenuItem myCutWindowMenuItem;
        private MenuItemWithErrorHandling myCopyWindowMenuItem;
        private MenuItem myPasteWindowMenuItem;
        private MenuItem myExitMenuItem;
        private MenuItem myWindowTitleBarMenuItem;
        private MenuItem myWindowTitleBarNormalMenuItem;
        private MenuItem myWindowTitleBarSmallMenuItem;
        private MenuItem myWindowTitleBarHiddenMenuItem;
        private MenuItem myAllWindowsTitleBarMenuItem;
        private MenuItem myAllWindowsTitleBarNormalMenuItem;
        private MenuItem myAllWindowsTitleBarSmallMenuItem;
        private MenuItem myAllWindowsTitleBarHiddenMenuItem;
        private MenuItem myFilePluginStartTagMenuItem;
        private MenuItem myFilePluginEndTagMenuItem;
        private MenuItem myEditPluginStartTagMenuItem;
        private MenuItem myEditPluginEndTagMenuItem;
        private MenuItem myActivePluginStartTagMenuItem;
        private MenuItem myActivePluginEndTagMenuItem;

        /// <summary>
        /// Static, so every MainForm shows or hides its status bar together; each instance adds its
        /// handler to StatusBarsVisibleChanged in the private constructor.
        /// </summary>
        private static bool ourStatusBarsVisible = true;
        public static VoidFunction StatusBarsVisibleChanged;

        /// <summary>
        /// Created empty in the private constructor, so it is never null once construction has
        /// finished.
        /// </summary>
        private Hashtable myVisualCues;

        private MainMenu myMainMenu;
        private MenuItem myFileMenuItem;
        private MenuItem myWindowMenuItem;
        private MenuItem myHelpMenuItem;
        private MenuItemWithErrorHandling myAboutMenuItem;
        private AvalancheForm myActiveChildForm;
        private MenuItem myEditMenuItem;
        private MenuItem myUndoMenuItem;
        private MenuItem myRedoMenuItem;
        private MenuItem myDuplicateWindowMenuItem;
        private MenuItem myTileHorizontallyMenuItem;
        private MenuItem myTileVerticallyMenuItem;
        private ToolTip myToolTip;
        private System.ComponentModel.IContainer components;

        private MenuItem myPrintStartMenuItem;
        private MenuItem myPrintEndMenuItem;


        private Workspace myCurrentWorkspace;

        private ToolbarButtonProxy myNewTopLevelWindowButton;
        private ToolbarButtonProxy myNewWorkspaceButton;
        private ToolbarButtonProxy myOpenWorkspaceButton;
        private ToolbarButtonProxy myCloseWorkspaceButton;
        private ToolbarButtonProxy mySaveWorkspaceButton;
        private ToolbarButtonProxy myPageSetupButton;
        private ToolbarButtonProxy myPrintButton;
        private ToolbarButtonProxy myPrintPreviewButton;
        private ToolbarButtonProxy myPrintAllButton;
        private ToolbarButtonProxy myPrintPreviewAllButton;
        private ToolbarButtonProxy myPrintPageButton;
        private ToolbarButtonProxy myPrintPreviewPageButton;
        private ToolbarButtonProxy myEMailWindowButton;
        private ToolbarButtonProxy myImportPageButton;
        private ToolbarButtonProxy myImportWindowButton;
        private ToolbarButtonProxy myExportPageButton;
        private ToolbarButtonProxy myExportWindowButton;
        private ToolbarButtonProxy myExportImageButton;
        private ToolbarButtonProxy myExportGUIButton;
        private ToolbarButtonProxy myUndoButton;
        private ToolbarButtonProxy myRedoButton;

        private IToolbarItemProxy[] myProxies;
        /// <summary>
        /// One generator is shared by all instances, so forms created in quick succession do not
        /// get repeated sequences from equal time seeds.
        /// </summary>
        private static Random myRandom = new Random();

        private Workspace myActiveWorkspace;
        private DNDFeedbackPainter myDNDPainter;

        private MdiClient myClientArea;
        private Form myActiveMdiChildBeforeIPE;
        private Control myLastFocusedControl;

        private bool mySetWorkspaceOnActivation;

        /// <summary>
        /// Shared by all instances, in the same way as ourStatusBarsVisible and its change
        /// delegate.
        /// </summary>
        static bool ourHideScrollBars = true;

        public static VoidFunction HideScrollBarsChanged;

        private MdiClientWrapper myMdiClientWrapper;

        #region Constructors

        /// <summary>
        /// Runs once before the first MainForm is created. It registers the menu-item fetcher and
        /// touches UserDataFormFactory, then reads the settings. CreateSubKey opens the key or
        /// creates it empty, so a first run falls through to the GetValue defaults. Any stored
        /// value must be a DWORD, because each one is unboxed with an (int) cast.
        /// </summary>
        static MainForm() {
            DalleZo.Avalanche.PlugIn.AvalancheFormMenuItems.MenuItemFetcher = new FetchAvalancheFormMenuItems(GetFormMenuItems);

            UserDataFormFactory.Touch();

            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\Settings");
            int autoChangePages = (int) key.GetValue("AutoChangePages", 0);
            // Zero or absent leaves cycling off. 1 turns on forward cycling, and any value above 1
            // turns on backward cycling.
            if (autoChangePages != 0) {
                ourAutoChangePages = true;
                if (autoChangePages > 1)
                    ourAutoChangePagesBackward = true;
                // The interval is read only when cycling is on; otherwise the field keeps its
                // default of 10.
                ourAutoChangePagesInterval = (int) key.GetValue("AutoChangePagesInterval", 10);
                bool ignoreSanity = (int) key.GetValue("AutoChangePagesIgnoreSanity", 0) != 0;
                // Short intervals are raised to 5 unless AutoChangePagesIgnoreSanity is non-zero.
                // For example, a stored 3 becomes 5, but a stored 3 with the override set stays 3.
                if (ourAutoChangePagesInterval < 5 && !ignoreSanity)
                    ourAutoChangePagesInterval = 5;
            }

            // A missing value defaults to 1, so both image-naming options are on unless they are
            // explicitly stored as 0.
            ourPrependDateTimePrefixToSaveAllImages = (int) key.GetValue("PrependDateTimeToSaveAllImages", 1) != 0;
            ourAddSuffixForExistingSaveAllImages = (int) key.GetValue("AddSuffixToExistingToSaveAllImages", 1) != 0;

            // The key is released once the last value has been read.
            key.Dispose();
        }

        /// <summary>
        /// Gives out the shared CommonRouteMap instead of building a map for this form.
        /// </summary>
        public static RouteMap GetRouteMap() {
            return CommonRouteMap.GetRouteMap();
        }

        /// <summary>
        /// Chained by every public constructor through ": this()", so it runs first and must not
        /// touch myConfiguration or myInitData, which are still null.
        /// </summary>
        private MainForm() {
            InitializeComponent();

            // The update-check menu entry is shown only when the updates checker allows updates.
            myCheckForUpdates.Visible = UpdatesChecker.AreUpdatesAllowed;

            myWorkspaceTabs.PageDragEnabled = true;
            // Tab drag-reordering is switched on here, and the drop is handled by OnPageDragged.
            myWorkspaceTabs.PageDragEnd += new TwoPagesEvent(OnPageDragged);

            // An MDI-container form keeps its MdiClient in Controls; the loop takes the first one,
            // hooks its paint and Mono layout handlers, and stops.
            foreach (Control control in Controls) {
                if (control is MdiClient) {
                    myClientArea = control as MdiClient;
                    myClientArea.Paint += new PaintEventHandler(OnPaintMdiClient);
                    // Mono raises no MdiChildActivate when the user clicks another child; it brings
                    // that child to the front, which lays the client area out.
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                        myClientArea.Layout += delegate { if (ActiveMdiChild != myActiveChildForm as Form) OnMdiChildActivate(EventArgs.Empty); };
                    break;
                }
            }

            // If no MdiClient was found, myClientArea is still null when it is wrapped here.
            myMdiClientWrapper = new MdiClientWrapper(myClientArea);

            SetToolTips();
            // The New Window submenu is filled with plug-in form entries.
            FillPlugInStartMenu(myNewWindowMenuItem);

            PopulateHibernateAfterMenu();

            InitializeTemplateMenus();

            myVisualCues = new Hashtable();

            FontPickerControl.PreCacheFontInfos();

            // The delegate is static, so each new form adds itself and stays referenced by it
            // unless the handler is removed.
            StatusBarsVisibleChanged += new VoidFunction(OnStatusBarsVisibleChanged);
            // The flag comes from the static constructor, so every MainForm created in the process
            // starts its own page-cycling timer.
            if (ourAutoChangePages)
                StartAutoChangePagesTimer();

            // The login entry is shown only when the enablements allow it.
            zeDataLoginMenuItem.Visible = EnablementsHandler.Instance.AllowZeData;
        }

        /// <summary>
        /// Uses the current number of main forms as the insert position, which appends the new form
        /// to the end of the list.
        /// </summary>
        public MainForm(Configuration config, MainFormData mainFormData)
            : this(config, mainFormData, ApplicationMain.MainForms.Count) {
        }

        /// <summary>
        /// Valid positions run from 0 to Count inclusive. With two main forms, 0 and 1 insert
        /// before an existing form and 2 appends.
        /// </summary>
        public MainForm(Configuration config, MainFormData mainFormData, int insertPos)
            : this() {

            Param.NotNull(config, mainFormData);
            Param.Check(0 <= insertPos && insertPos <= ApplicationMain.MainForms.Count);

            // The form is registered before myConfiguration and myInitData are set, so code
            // reached from this call sees those fields as null.
            ApplicationMain.OnMainFormCreated(this, insertPos);

            myConfiguration = config;
            myInitData = mainFormData;

            // A saved page index past the end is clamped to the last workspace. For example,
            // ActivePage 7 with 3 workspaces gives index 2. The configuration needs at least one
            // workspace; with none, the index becomes -1.
            int initialWorkspaceIndex = Math.Min(mainFormData.ActivePage, config.Workspaces.Count - 1);
            myActiveWorkspace = config.Workspaces[initialWorkspaceIndex];

            // An all-zero rectangle means no saved bounds. Manual start position makes the form
            // use Bounds, and the window state is applied after the bounds.
            if (mainFormData.NormalBounds != default(Rectangle)) {
                Bounds = mainFormData.NormalBounds;
                StartPosition = FormStartPosition.Manual;
                WindowState = mainFormData.WindowState;
            } else {
                StartPosition = FormStartPosition.WindowsDefaultBounds;
                // Windows chooses the size as well; Mono places the window but keeps the
                // designer's empty client area, so elsewhere it gets three quarters of the screen.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    Size = new Size(Screen.PrimaryScreen.WorkingArea.Width * 3 / 4, Screen.PrimaryScreen.WorkingArea.Height * 3 / 4);
            }

            // The title is set at the end, once the configuration and active workspace are known.
            UpdateTitle();
        }

        #endregion Constructors

        /// <summary>
        /// Publishes the toolbar manager as this object's only DOM child, under the key
        /// "ToolbarManager".
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection) {
            collection.Add("ToolbarManager", myToolbarManager);
        }


        /// <summary>
        /// Runs the SeriesJoin self-test against the application kit.
        /// </summary>
        void OnTestSeriesJoin(object sender, EventArgs e) {
            SeriesJoin.UnitTest(ApplicationMain.Kit);
        }

        private IToolbarDefiner myQuickStartToolbarDefiner = new QuickStartToolbarDefiner();
        private SymbolNameMappingTracker mySymbolNameMappingTracker = new SymbolNameMappingTracker(false);

        /// <summary>
        /// Choices are in seconds, as the inline notes show: 1200 is 20 minutes and 3600 is one
        /// hour.
        /// </summary>
        private int[] myHibernateAfterTimes = { 60, 120, 180, 240, 300, 600, 1200/*20 min*/, 1800/*30 min*/, 2400/*40 min*/, 3000 /* 50 min */, 3600/*60 min*/ };

        /// <summary>
        /// Starting with empty arrays means code that loops over these never meets null before the
        /// first clone.
        /// </summary>
        private MenuItem[] myLastClonedStaticMenuItems1 = new MenuItem[0];
        private MenuItem[] myLastClonedStaticMenuItems2 = new MenuItem[0];
        private MenuItem[] myStaticMenuItems = new MenuItem[0];
        /// <summary>
        /// Created eagerly, so lookups work before the menus are built.
        /// </summary>
        private Hashtable myHiddenMenuParents = new Hashtable();


        /// <summary>
        /// Any tab title being edited is cancelled first. The client area stays unpainted during
        /// the switch so windows from both workspaces are not drawn, and focus moves to the new
        /// active child only once painting is allowed again.
        /// </summary>
        private void OnActiveWorkspaceChanged(Workspace newWorkspace) {
            CancelWorkspaceTabInPlaceEditing();
            using (new PaintingProhibitor(myClientArea)) {
                SetWorkspaceAsResultOfUserActionOnThisWindow(newWorkspace);
            }
            FocusActiveMdiChild();
        }

        /// <summary>
        /// Subscribes to the workspace's name, window-membership and z-order events, then to each
        /// window it already holds. Calling it twice for the same workspace subscribes twice.
        /// </summary>
        private void ConnectWorkspaceEventListeners(Workspace workspace) {
            workspace.NameChange += new WorkspaceNameChange(OnWorkspaceNameChanged);

            workspace.WindowAdded += new WindowAdded(OnWindowAdded);
            workspace.WindowRemoved += new WindowRemoved(OnWindowRemoved);
            workspace.WindowZOrderChanged += new WindowZOrderChanged(OnWindowZOrderChanged);

            foreach (Window window in workspace.Windows)
                ConnectWindowEventListeners(window);
        }

        /// <summary>
        /// Mirrors ConnectWorkspaceEventListeners. Removing a newly constructed delegate works
        /// because delegates compare equal when the target and method match.
        /// </summary>
        private void DisconnectWorkspaceEventListeners(Workspace workspace) {
            workspace.NameChange -= new WorkspaceNameChange(OnWorkspaceNameChanged);

            workspace.WindowAdded -= new WindowAdded(OnWindowAdded);
            workspace.WindowRemoved -= new WindowRemoved(OnWindowRemoved);
            workspace.WindowZOrderChanged -= new WindowZOrderChanged(OnWindowZOrderChanged);

            foreach (Window window in workspace.Windows)
                DisconnectWindowEventListeners(window);
        }

        /// <summary>
        /// Collection-level add and remove events come from the global ApplicationMain
        /// configuration, while name-change handlers go on each workspace of this form's own
        /// configuration.
        /// </summary>
        private void ConnectConfigurationListeners() {
            ApplicationMain.Configuration.Workspaces.WorkspaceAdded += new WorkspaceAdded(OnWorkspaceAdded);
            ApplicationMain.Configuration.Workspaces.WorkspaceRemoved += new WorkspaceRemoved(OnWorkspaceRemoved);

            foreach (Workspace workspace in myConfiguration.Workspaces)
                workspace.NameChange += new WorkspaceNameChange(OnWorkspaceNameChanged);
        }

        /// <summary>
        /// Undoes ConnectConfigurationListeners in reverse order, first the per-workspace name
        /// handlers and then the collection handlers.
        /// </summary>
        private void DisconnectConfigurationListeners() {
            foreach (Workspace workspace in myConfiguration.Workspaces)
                workspace.NameChange -= new WorkspaceNameChange(OnWorkspaceNameChanged);
            ApplicationMain.Configuration.Workspaces.WorkspaceAdded -= new WorkspaceAdded(OnWorkspaceAdded);
            ApplicationMain.Configuration.Workspaces.WorkspaceRemoved -= new WorkspaceRemoved(OnWorkspaceRemoved);
        }

        /// <summary>
        /// The selection handler is detached while the tab is inserted, so the insert cannot fire a
        /// workspace switch. The finally block reattaches it even if Insert throws.
        /// </summary>
        public void OnWorkspaceAdded(Workspace workspace, int pos) {
            myWorkspaceTabs.SelectionChanged -= new EventHandler(OnMyWorkspaceTabsSelectionChanged);
            try {
                Crownwood.Magic.Controls.TabPage tabPage = new Crownwood.Magic.Controls.TabPage(workspace.Name);
                // The tab keeps its workspace in Tag; OnWorkspaceRemoved finds the tab to drop by
                // comparing this reference.
                tabPage.Tag = workspace;
                myWorkspaceTabs.TabPages.Insert(pos, tabPage);
            } finally {
                myWorkspaceTabs.SelectionChanged += new EventHandler(OnMyWorkspaceTabsSelectionChanged);
            }
            // Close buttons appear only when more than one workspace exists, so adding a second
            // workspace to one turns them on.
            myWorkspaceTabs.ShowClose = ApplicationMain.Configuration.Workspaces.Count > 1;
            workspace.NameChange += new WorkspaceNameChange(OnWorkspaceNameChanged);
        }

        public void OnWorkspaceRemoved(Workspace workspace, int pos) {
            workspace.NameChange -= new WorkspaceNameChange(OnWorkspaceNameChanged);
            // If the removed workspace was active, the workspace now at its position takes over,
            // or the last one if pos is past the end. For example, with 2 workspaces left and pos
            // 2, index becomes 1.
            if (workspace == ActiveWorkspace) {
                int index = pos;
                if (index >= myConfiguration.Workspaces.Count)
                    index = myConfiguration.Workspaces.Count - 1;
                ActiveWorkspace = myConfiguration.Workspaces[index];
            }
            // Tab edits happen with the selection handler detached, so removing a tab or setting
            // SelectedIndex does not switch workspaces again.
            myWorkspaceTabs.SelectionChanged -= new EventHandler(OnMyWorkspaceTabsSelectionChanged);
            try {
                foreach (Crownwood.Magic.Controls.TabPage page in myWorkspaceTabs.TabPages) {
                    if (page.Tag == workspace) {
                        myWorkspaceTabs.TabPages.Remove(page);
                        break;
                    }
                }
                // Removing a tab can shift the strip's selection, so it is set back to match the
                // active workspace.
                myWorkspaceTabs.SelectedIndex = ActiveWorkspaceIndex;
            } finally {
                myWorkspaceTabs.SelectionChanged += new EventHandler(OnMyWorkspaceTabsSelectionChanged);
                // In the finally block, close buttons turn off once a single workspace remains,
                // and focus is restored whether or not the tab edits succeeded.
                myWorkspaceTabs.ShowClose = ApplicationMain.Configuration.Workspaces.Count > 1;
                FocusActiveMdiChild();
            }
        }

        private void OnWorkspaceNameChanged(Workspace workspace) {
            // Assumes tab order matches the configuration's workspace order; a workspace not in
            // the configuration gives IndexOf -1, and the tab lookup fails.
            myWorkspaceTabs.TabPages[ApplicationMain.Configuration.Workspaces.IndexOf(workspace)].Title = workspace.Name;
        }


        #region Templating

        /// <summary>
        /// Builds a jagged array: the outer index is the rank of each distinct OrderAttribute
        /// level, and the inner array holds that level's templates sorted by sub-level. Templates
        /// hidden from menus or lacking the attribute are dropped.
        /// </summary>
        internal static FormTemplate[][] GetFormTemplateOrderedGroups() {
            Hashtable hash = new Hashtable();
            foreach (FormTemplate template in PlugInManager.Instance.FormTemplates) {
                if (!template.ShowInMenus)
                    continue;
                OrderAttribute att =
                    OrderAttribute.Read(template.GetType());
                if (att != null) {
                    int level = att.Level;
                    int subLevel = att.SubLevel;
                    Hashtable secondLevel;
                    if (hash.Contains(level)) {
                        secondLevel = hash[level] as Hashtable;
                    } else {
                        secondLevel = new Hashtable();
                        hash[level] = secondLevel;
                    }

                    // A sub-level that is already taken moves to the next free one, so the
                    // template that comes first in PlugInManager keeps its slot. For example,
                    // three templates at level 1, sub-level 0 end up at 0, 1 and 2.
                    while (secondLevel.Contains(subLevel)) {
                        subLevel++;
                    }
                    secondLevel[subLevel] = template;
                }
            }

            // Level keys are ints, so sorting puts levels 3 and 7 into groups[0] and groups[1];
            // gaps between level numbers are not kept.
            ArrayList keys = new ArrayList(hash.Keys);
            keys.Sort();


            FormTemplate[][] groups = new FormTemplate[keys.Count][];

            for (int i = 0; i < keys.Count; i++) {
                Hashtable secondLevel =
                    hash[keys[i]] as Hashtable;

                ArrayList secondKeys = new ArrayList(secondLevel.Keys);
                secondKeys.Sort();

                groups[i] = new FormTemplate[secondKeys.Count];
                for (int j = 0; j < secondKeys.Count; j++) {
                    groups[i][j] = (secondLevel[secondKeys[j]] as FormTemplate);
                }
            }

            return groups;

        }

        /// <summary>
        /// Returns a click handler from a new FormFactory, and that handler creates the form each
        /// time it fires.
        /// </summary>
        private EventHandler GetFormCreationEventHandler(FormTemplate template) {
            return new FormFactory(template).GetMakeEventHandler();
        }

        /// <summary>
        /// Returns null for templates that do not implement IStartupOptionSource, so callers must
        /// check before hooking the handler.
        /// </summary>
        private StartupOptionEventHandler GetFormCreationWithStartupOptionEventHandler(FormTemplate template) {
            if (template is IStartupOptionSource)
                return new FormFactory(template).GetMakeWithStartupOptionEventHandler();
            else
                return null;
        }

        /// <summary>
        /// Creates the form at once, unlike the handler getters, which defer creation to a later
        /// click.
        /// </summary>
        private void CreateNewForm(FormTemplate template) {
            FormFactory factory = new FormFactory(template);
            factory.Make();
        }

        /// <summary>
        /// Same as the overload above, but passes the chosen startup option to the factory.
        /// </summary>
        private void CreateNewForm(FormTemplate template, IStartupOption startupOption) {
            FormFactory factory = new FormFactory(template);
            factory.Make(startupOption);
        }

        #endregion Templating

    }
}
