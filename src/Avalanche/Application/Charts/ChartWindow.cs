/*
 * Hosts a set of chart tabs in one plug-in window and keeps its toolbar, menus, caption and key
 * bindings in step with whichever tab is selected. A window is built either from live chart
 * controls or by reading versioned XML, and Save writes the version 4 layout back. Both
 * constructors run in the same order: tab control, then pages, then menus and toolbars,
 * enablements, page selection and key setup. Most handlers reach the selected page's chart through
 * myChartControl and act on that tab alone, while tracking, properties and time templates walk
 * every tab. Static fields shared by all windows hold key bindings, recent study names and
 * page-wide tracking data, and most edits go through the undo buffer.
 */
using System;
using System.IO;


using System.Collections;
using System.Collections.Specialized;



using System.Timers;

using System.Drawing;
using System.Drawing.Drawing2D;

using System.Drawing.Imaging;

using System.Windows.Forms;
using System.Xml;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.KeyboardMapper;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

using LorleZo;

using UtilityLibrary.Menus;

using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace Avalanche.Application.Charts {
	public partial class ChartWindow: DalleZo.Avalanche.PlugIn.AvalancheFormBase ,EditMenuUpdater, AddedToWorkspaceListener, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener ,Saveable,IPrintable ,IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient {

		#region Member variables and constants


		private const int RecentStudiesToDisplay = 5;
		/// <summary>
		/// Upper limit on the length of ourRecentStudies. AddNameToRecentStudies trims the list
		/// back to this many names after each insert.
		/// </summary>
		private const int RecentStudiesHistory = 100;

		/// <summary>
		/// Compound name the caption is built from. It is held with a reference count and an
		/// ErgonomicNameChanged subscription, and DisposeOfOldErgonomicNameIfItExists releases both
		/// before the name is replaced or when caption events are cleaned up.
		/// </summary>
		private DalleZo.Avalanche.ErgonomicName myCaptionErgonomicName;

		/// <summary>
		/// Mapper for the "Chart" context, one per window. InitKeys creates it once, and the
		/// Process* key helpers consult it; each of them checks it for null first.
		/// </summary>
		private LocalKeyboardMapper myKbdMapper;

		/// <summary>
		/// Shared by every chart window. Index 0 is the tick chooser, 1 is delete and 2 is bring to
		/// top, in the order ResetSettings builds them; InitKeys and RefreshKeys bind by these
		/// positions.
		/// </summary>
		private static KeyboardActionRecord[] ourKeyBindingList;
		/// <summary>
		/// Set to "Chart" by the static constructor and read through GetContextName.
		/// </summary>
		private static string ourContextName;

		// Next three are NonSerialized because we don't want it deep-copied.
		[NonSerialized]
		private ValueScale myVScale;
		[NonSerialized]
		private TimeScale myTScale;
		/// <summary>
		/// Together with myVScale and myTScale, this remembers the component whose key press
		/// ProcessKeyPress last consumed; the On...KeyPress handlers set the matching one.
		/// </summary>
		[NonSerialized]
		private DalleZo.Avalanche.Charts.LayerGroup myLGroup;

		private System.Windows.Forms.MenuItem myViewMenuItem;
		private System.Windows.Forms.MenuItem myPropertiesMenuItem;
		private CategorizedMenuItem myDeleteObjectMenuItem;
		private CategorizedMenuItem myCopyMenuItem;
		private CategorizedMenuItem myCutMenuItem;
		private CategorizedMenuItem myPasteMenuItem;
		/// <summary>
		/// Each of these three submenus starts with a single "None" child, so it shows as a submenu
		/// and raises Popup. BuildMenus hooks each Popup to its handler.
		/// </summary>
		private MenuItem myStudyMenu = new MenuItem("Study", new MenuItem[] {new MenuItem("None")});
		private MenuItem mySeasonalMenu = new MenuItem("Seasonal", new MenuItem[] {new MenuItem("None")});
		private MenuItem myTimeTemplatesMenuItem = new MenuItem("Time Templates", new MenuItem[] {new MenuItem("None")});
		private System.Windows.Forms.MenuItem myBringToFrontMenuItem;
		private System.Windows.Forms.MenuItem myChangeLineWidthMenuItem;
		private System.Windows.Forms.MenuItem myChangeLineStyleMenuItem;
		/// <summary>
		/// Recent study names shared by all windows, most recent first. The static constructor
		/// creates the collection.
		/// </summary>
		private static StringCollection ourRecentStudies = null;

		// Next 3 variables are NonSerialized because we don't want anything
		// to happen in the OnDeserialize (since this definintely will be a MainPlugIn)
		// and it keeps us (serialization-wise) more static.
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy[] myDrawingToolbarButtons;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy mySnapOptionButton;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy myZoomOutButton;
		[NonSerialized]
		private DalleZo.Avalanche.DataExchange.DNDFeedbackPainter myDNDFeedback;
		[NonSerialized]
		private DalleZo.Avalanche.Charts.LayerGroup myDragInitiator;

		// Chart-specific context menu handlers, if anybody is interested.
		private ContextMenuOpened myLayerGroupContextMenuOpened;
		private ContextMenuOpened myValueScaleContextMenuOpened;
		private ContextMenuOpened myTimeScaleContextMenuOpened;

		/// <summary>
		/// Context entries for the chart window. BuildMenus creates each of them once, and the
		/// rebuilt menus reuse the same instances.
		/// </summary>
		private System.Windows.Forms.MenuItem myShowChartTabsContextMenuItem;
		/// <summary>
		/// Context menu entries that wrap their click handler in MenuItemWithErrorHandling.
		/// </summary>
		private MenuItemWithErrorHandling myShowChartHeadersContextMenuItem;
		private MenuItemWithErrorHandling myBringToFrontContextMenuItem;
		private MenuItemWithErrorHandling myAbbreviateHeadersContextMenuItem;
		private MenuItemWithErrorHandling myShowDescriptionsContextMenuItem;
		private MenuItemWithErrorHandling myGoToLastTimeContextMenuItem;
		private MenuItemWithErrorHandling myDisplaySettingsContextMenuItem;
		private MenuItemWithErrorHandling myApplyTemplateContextMenuItem;
		private MenuItemWithErrorHandling mySaveAsTemplateContextMenuItem;
		private MenuItemWithErrorHandling myManageTemplatesContextMenuItem;

		private MenuItemWithErrorHandling myCreateSeasonalSpreadContextMenuItem;
		private MenuItemWithErrorHandling myCreateSeasonalContextMenuItem;

		private static IList ourAllAggregations;

		/// <summary>
		/// True only once this window has subscribed to the auto-complete search event. Dispose
		/// unsubscribes only when it is set.
		/// </summary>
		private bool mySubscribedToACEvents;
		/// <summary>
		/// Holds one ChartTabPage per chart. The selected page decides which chart myChartControl,
		/// the toolbar and the menus refer to, and it is null until InitTabControl runs.
		/// </summary>
		private Crownwood.Magic.Controls.TabControl myTabs;
		private int myNewTabCounter;
		/// <summary>
		/// Index of the tab selected before the current one. OnTabsPageDragEnd sets it to the
		/// selected index after a drag, so it follows a moved page.
		/// </summary>
		private int myPrevSelectedTabIndex;
		/// <summary>
		/// Set while ReplaceCurrentWithChartControl reselects the page, then put back to its
		/// previous value instead of being cleared.
		/// </summary>
		private bool myTabSelectionChangesSuspended;

		#endregion

		/// <summary>
		/// Builds the window around existing chart controls, one page per entry and in order.
		/// TabChartControls and TabNames are read at the same index, so both arrays need equal
		/// lengths, and an empty TabChartControls fails at the ShowingTabs line because index 0 is
		/// read.
		/// </summary>
		public ChartWindow(DalleZo.Avalanche.KitSupport.Kit kit, ChartTabData chartTabData) {
			this.Caption = "Chart";
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			// The kit is kept for symbol validation, new objects and time template updates made
			// later by the handlers.
			this.myKit = kit;

			// The tab control must exist before ShowingTabs is set, because that property reads
			// myTabs, and before any page is added to it.
			InitTabControl();

			// init ShowingTabs from persisted data
			ShowingTabs = chartTabData.TabChartControls[0].ChartColors.ShowingTabs;

			// Initialize ChartControls and Names from chartTabData
			for(int i=0; i<chartTabData.TabChartControls.Length; i++) {
				ChartControl cc = chartTabData.TabChartControls[i];
				string name = chartTabData.TabNames[i];

				cc.Dock = DockStyle.Fill;

				// Make sure layergroup is selected
				cc.Chart.SelectFirstLayerGroup();

				CreateAndAddPageWithChartControl(name, cc);
			}

			// Removed again in Dispose. The manager is a singleton, and its event would otherwise
			// hold a delegate to this window.
			TimeTemplatesManager.Instance.TimeTemplatesChanged += OnTimeTemplatesChanged;

			// Build the toolbars and populate them
			BuildMenus();
			// The toolbars must be built before UpdateToolbarAndMenuEnablements runs, because it
			// returns at once while myProxies is null.
			BuildToolbars();

			// First pass over button and menu enablements, for the pages just added.
			UpdateToolbarAndMenuEnablements();

			// External events for context menus
			this.ContextMenuOpenedByLayerGroup += new ContextMenuOpened(OnContextMenuOpenedByLayerGroup);
			this.ContextMenuOpenedByValueScale += new ContextMenuOpened(OnContextMenuOpenedByValueScale);
			this.ContextMenuOpenedByTimeScale  += new ContextMenuOpened(OnContextMenuOpenedByTimeScale);

			// Select the saved tab page.
			// This creates the first instance of layer chooser even if
			// the charts were deserialized.
			SelectTabPage(chartTabData.SelectedTab, -1);

			// Have to do this now to pick up the temporary DrawLineTool that creates
			// the toolbar.  This way the various pop-up modes for symbol entry work.
			myTabs.SelectionChanged += new EventHandler(OnTabsSelectionChanged);
			// Every tab gets a fresh SelectionTool, which replaces whatever tool each chart came
			// with.
			SetSelectionToolInAllTabs();

			InitKeys();
		}

		/// <summary>
		/// Reads a ChartWindow element of version 1 to 4, and any other version fails Param.Check.
		/// Version 3 holds a single chart with no ChartTab wrapper and uses the caller's props.
		/// Every other accepted version lists NumTabs ChartTab elements, each with its own
		/// aggregation.
		/// </summary>
		public ChartWindow(DalleZo.Avalanche.KitSupport.Kit kit, XmlReader reader,
					   DalleZo.Avalanche.Utility.IdToObjectMap sharedObjects,
					   DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties props) {
			this.Caption = "Chart";
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			// declared here so it can be used after the try block
			int selectedTab = 0;
			// The read block is disposed in the outer finally, so the element is closed even when
			// parsing throws part way through.
			XmlReadBlock myElement = new XmlReadBlock(reader,"ChartWindow");
			try {
				// int.Parse throws on a value that is not a whole number, which ends construction
				// before any tab exists.
				int version = int.Parse(myElement.GetAttribute("Version"));

				Param.Check(version == 1 || version == 2 || version == 3 || version == 4);

				// Discard useless stuff
				if (version == 2) {
					// Version 2 carries a TrackingCursor element. It is read and dropped so that
					// the reader moves past it.
					XmlUtils.ReadAttributeOnlyElement(reader,"TrackingCursor");			
				} // if (version == 2)

				// Versions 1 and 2 store a data window visibility flag and, only when the flag is
				// true, a location element. Both are consumed here to keep the reader in step.
				if (version < 3) {
					bool dwVis = XmlUtils.ReadBoolElement(reader,"DataWindowVisible");
					Point dwLoc;
					if (dwVis) {
						dwLoc = XmlUtils.ReadPointElement(reader,"DataWindowLocation");
					} else {
						dwLoc = new Point(0,0);
					} // if (dwVis)
				} // if (version < 3)

				// This creation gets an empty chart for us to subsequently deserialize into.

				this.myKit = kit;

				// The tab control is created only after the header elements are read. Pages are
				// added below.
				InitTabControl();

				// A version 3 element holds the chart directly after the header, so no per-tab
				// aggregation is read.
				if (version == 3) {
					// The caller's props serve as this single chart's time series properties.
					ChartControl newChart = new ChartControl(kit,reader,sharedObjects,props);
					newChart.Dock = DockStyle.Fill;

					// Make sure layergroup is selected
					newChart.Chart.SelectFirstLayerGroup();

					// this tab title should be greyed because this is not the
					// first page added.
					CreateAndAddPageWithChartControl(newChart);

				} else {

					// Read for every accepted version except 3. SelectedTab is applied only after
					// all pages exist.
					int numTabs = int.Parse(myElement.GetAttribute("NumTabs"));
					selectedTab = int.Parse(myElement.GetAttribute("SelectedTab"));

					for(int i=0; i<numTabs; i++) {

						// Each ChartTab element holds the Title attribute, then an aggregation,
						// then the chart, which is the order Save writes them in.
						XmlReadBlock tabElement = new XmlReadBlock(reader,"ChartTab");
						try {
							string name = tabElement.GetAttribute("Title");

							// Read in the global aggregation for this tab
							// This must be done because the ChartControl constructor
							// fires a selection changed event, which ends up
							// asking for the aggregation of the chart (ie, this global
							// aggregation)

							DalleZo.Avalanche.TimeSeriesSuite.Aggregation newGlobalAggregation = new DalleZo.Avalanche.TimeSeriesSuite.Aggregation(reader);
							// Each tab gets its own properties object around its own aggregation,
							// so tabs never share one.
							DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties newGlobalProps = new DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties(newGlobalAggregation);

							// The chart is read from the same reader, directly after its
							// aggregation.
							ChartControl newChart = new ChartControl(kit,reader,sharedObjects,newGlobalProps);

							newChart.Dock = DockStyle.Fill;

							// Make sure layergroup is selected
							newChart.Chart.SelectFirstLayerGroup();

							// this tab title should be greyed because this is not the
							// first page added.
							CreateAndAddPageWithChartControl(name,newChart);

						} finally {
							// Closes the tab element even when reading the chart throws.
							tabElement.Dispose();
						}
					} // for numtabs
				} // if-els
			} finally {
				// Closes the ChartWindow element before menus and toolbars are built.
				myElement.Dispose();
			} // try-finally
			// Init the external handlers
			TimeTemplatesManager.Instance.TimeTemplatesChanged += OnTimeTemplatesChanged;

			// Build the toolbars and populate them
			BuildMenus();
			BuildToolbars();

			UpdateToolbarAndMenuEnablements();

			// External events for context menus
			this.ContextMenuOpenedByLayerGroup += new ContextMenuOpened(OnContextMenuOpenedByLayerGroup);
			this.ContextMenuOpenedByValueScale += new ContextMenuOpened(OnContextMenuOpenedByValueScale);
			this.ContextMenuOpenedByTimeScale  += new ContextMenuOpened(OnContextMenuOpenedByTimeScale);

			// Select the saved tab page.
			SelectTabPage(selectedTab, -1);

			// Have to do this now to pick up the temporary DrawLineTool that creates
			// the toolbar.  This way the various pop-up modes for symbol entry work.
			myTabs.SelectionChanged += new EventHandler(OnTabsSelectionChanged);
			SetSelectionToolInAllTabs();

			InitKeys();
		}

		#region Caption related stuff

		/// <summary>
		/// Both overloads without arguments act on the selected tab's chart. The explicit overloads
		/// let ReplaceCurrentWithChartControl unhook a chart that is about to leave its page.
		/// </summary>
		private void InitCaptionEvents() {
			InitCaptionEvents(myChartControl.Chart);
		}

		private void InitCaptionEvents(DalleZo.Avalanche.Charts.Chart chart) {
			// Each change to the chart's time series properties leads to a caption rebuild,
			// deferred through the message queue.
			chart.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
		}

		private void CleanupCaptionEventsAndData() {
			CleanupCaptionEventsAndData(myChartControl.Chart);
		}
		/// <summary>
		/// A new delegate over the same method removes the earlier one, because delegate equality
		/// compares target and method. The caption name is released afterwards as well.
		/// </summary>
		private void CleanupCaptionEventsAndData(DalleZo.Avalanche.Charts.Chart chart) {
			chart.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
			this.DisposeOfOldErgonomicNameIfItExists();
		}

		/// <summary>
		/// Keeps the Add and Change button fonts in the window font. A button's font is rebuilt
		/// when its boldness no longer matches the rule (Change bold while enabled, Add bold only
		/// while Change is not) or when it is not the window's Font object.
		/// </summary>
		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged (e);
			if (this.Font!=null || myChangeButton.Font!=null || myAddButton.Font!=null) {
				if (!myChangeButton.Font.Bold.Equals(myChangeButton.Enabled) || ((object)(myChangeButton.Font) != (object)(this.Font))) {
					myChangeButton.Font = new Font(this.Font,(myChangeButton.Enabled)?FontStyle.Bold:0);
				}
				if (!myAddButton.Font.Bold.Equals(myAddButton.Enabled && !myChangeButton.Enabled) || ((object)(myAddButton.Font) != (object)(this.Font))) {
					myAddButton.Font = new Font(this.Font,(myAddButton.Enabled && !myChangeButton.Enabled)?FontStyle.Bold:0);
				}
			}
		}

		private void OnTimeSeriesPropertiesChanged(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesProperties prop) {
			// Posting lets the property change finish before the caption is rebuilt. The later
			// callback checks IsDisposed because the window can close in between.
			MessageQueuePoster.Post(new VoidFunction(OnTimeSeriesPropertiesChangedLater));
		}

		private void OnTimeSeriesPropertiesChangedLater() {
			if (!this.IsDisposed) {
				CreateCaption();
			}
		}

		private void CreateCaption() {
			CreateCaption(myChartControl.Chart);
		}
		/// <summary>
		/// The caption is the aggregation's text and a space, then the names of all data sources in
		/// every pane and layer, separated by ", ". For example, sources A and B give the
		/// aggregation text, " A, B".
		/// </summary>
		private void CreateCaption(DalleZo.Avalanche.Charts.Chart chart) {
			DalleZo.Avalanche.Utility.CompoundErgonomicName name = new DalleZo.Avalanche.Utility.CompoundErgonomicName();
			name.Append(chart.TimeSeriesProperties.Aggregation.ToString() + " ");

			bool first = true;
			foreach(DalleZo.Avalanche.Charts.Pane pane in chart.Panes) {
				foreach(DalleZo.Avalanche.Charts.Layer layer in pane.LayerGroup.Layers) {
					foreach(DalleZo.Avalanche.Charts.LayerObject lo in layer.LayerObjects) {
						if (lo is DalleZo.Avalanche.Charts.ChartDataSourceProvider) {
							DalleZo.Avalanche.Charts.ChartDataSourceProvider cds = (DalleZo.Avalanche.Charts.ChartDataSourceProvider) lo;

							// GetImbuedIdentity and GetErgonomicName each return a counted
							// reference. Each reference is released as soon as its name has been
							// read or appended.
							DalleZo.Avalanche.Charts.ChartDataSource realCds = cds.GetImbuedIdentity();
							DalleZo.Avalanche.ErgonomicName cdsName = realCds.GetErgonomicName();
							realCds.DecrementRefCount(); realCds = null;

							if (!first) {
								name.Append(", ");
							} else {
								first = false;
							}

							name.Append(cdsName);
							cdsName.DecrementRefCount(); cdsName = null;
						}
					}
				}
			}

			// The old name is released only once the new one is complete, so the field is replaced
			// in one step.
			DisposeOfOldErgonomicNameIfItExists();

			myCaptionErgonomicName = name;
			myCaptionErgonomicName.ErgonomicNameChanged += new DalleZo.Avalanche.ErgonomicNameChanged(OnCaptionErgonomicNameChanged);

			// The short form of the name is shown. OnCaptionErgonomicNameChanged updates it when
			// the name itself changes later.
			base.Caption = myCaptionErgonomicName.ShortName;
		}

		/// <summary>
		/// Does nothing when no name is held, so both CreateCaption and cleanup can call it
		/// unconditionally.
		/// </summary>
		private void DisposeOfOldErgonomicNameIfItExists() {
			if (myCaptionErgonomicName != null) {
				myCaptionErgonomicName.ErgonomicNameChanged -= new DalleZo.Avalanche.ErgonomicNameChanged(OnCaptionErgonomicNameChanged);
				myCaptionErgonomicName.DecrementRefCount();
				myCaptionErgonomicName = null;
			}
		}

		private void OnCaptionErgonomicNameChanged(DalleZo.Avalanche.ErgonomicName n) {
			MessageQueuePoster.Post(new VoidFunction(OnCaptionErgonomicNameChangedLater));
		}

		private void OnCaptionErgonomicNameChangedLater() {
			// The field is checked too, because cleanup may release the name before the posted
			// call runs.
			if (myCaptionErgonomicName != null && !this.IsDisposed) {
				base.Caption = myCaptionErgonomicName.ShortName;
			}
		}
		#endregion

		#region SaveLoad code






		/// <summary>
		/// Snapshot of the tabs in display order. Titles and chart controls sit at matching
		/// indices, together with the selected index, and the array holds the pages' own chart
		/// controls.
		/// </summary>
		public ChartTabData GetChartTabData() {

			int count = myTabs.TabPages.Count;
			string[] names = new string[count];
			DalleZo.Avalanche.Charts.ChartControl[] controls = new DalleZo.Avalanche.Charts.ChartControl[count];

			for(int i=0; i<count; i++) {

				// Get ChartControl
				ChartControl c = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;

				// Get the name
				names[i] = myTabs.TabPages[i].Title;

				// Add to array
				controls[i] = c;

			}
			return new ChartTabData(myTabs.SelectedIndex, names, controls);	
		}

		/// <summary>
		/// Writes version 4: the NumTabs and SelectedTab attributes, then for each tab a ChartTab
		/// element with Title, the aggregation and the chart. The XML constructor reads them back
		/// in that order.
		/// </summary>
		public void Save(XmlWriter writer,
						 DalleZo.Avalanche.Utility.ObjectToIdMap sharedObjects,
						 DalleZo.Utility.Undo.ObjectPathManager pathManager) {

			using (XmlWriteBlock myElement = new XmlWriteBlock(writer, "ChartWindow")) {

				writer.WriteAttributeString("Version", "4");

				writer.WriteAttributeString("NumTabs", myTabs.TabPages.Count.ToString());

				writer.WriteAttributeString("SelectedTab", myTabs.SelectedIndex.ToString());

				// Write out each tab page
				for(int i=0; i<myTabs.TabPages.Count; i++) {
					XmlWriteBlock tabPageElement = new XmlWriteBlock(writer, "ChartTab");
					try {

						writer.WriteAttributeString("Title", myTabs.TabPages[i].Title);

						ChartControl c = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;


						// Save the chart's (in this case) placeholder for the unused aggregation

						c.Chart.TimeSeriesProperties.Aggregation.Save(writer, sharedObjects, pathManager);

						// Write chart back
						c.Chart.Save(writer, sharedObjects, pathManager);
					}
					finally {
						// Closes the tab element even when saving the chart throws.
						tabPageElement.Dispose();
					}
				}
			}
		}

		#endregion

		#region Toolbar stuff

		[NonSerialized]
		private LorleZo.ToolbarDropDownButtonProxy myAddButton;
		[NonSerialized]
		private LorleZo.ToolbarDropDownButtonProxy myChangeButton;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy myDeleteButton;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy myPickSymbolButton;

		[NonSerialized]
		private LorleZo.ToolbarTextComboBoxProxy myAggregationCombo;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy myBringToFrontButton;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy myCompressButton;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy myExpandButton;
		[NonSerialized]
		private LorleZo.ToolbarButtonProxy myGoToLastTimeButton;
		[NonSerialized]
		private LorleZo.ToolbarDropDownButtonProxy myCursorTrackButton;
		[NonSerialized]
		private LorleZo.ToolbarDropDownButtonProxy myPlotStyleButton;

		[NonSerialized]
		private LorleZo.ToolbarColorPickerProxy myColorPicker;
		[NonSerialized]
		private LorleZo.ToolbarColorPickerProxy myAlternateColorPicker;

		[NonSerialized]
		private LorleZo.ToolbarAutoCompleteTextBoxProxy mySymbolEntryField;

		[NonSerialized]
		private LorleZo.ToolbarButtonProxy[] myStudyButtons;
		[NonSerialized]
		private LorleZo.IToolbarItemProxy[] myProxies;

		/// <summary>
		/// The three toolbar slots this window offers to the host.
		/// </summary>
		public override string[] GetToolbarSlotNames() {
			return new string[] { "Active Plug-in", "Chart Tools", "Drawing Tools" };
		}

		public override LorleZo.IToolbarItemProxy[] GetToolbarItemProxies() {
			return myProxies;
		}

		/// <summary>
		/// Aggregation of the selected tab's chart. Reading it with no page selected throws,
		/// because myChartControl is then null.
		/// </summary>
		public Aggregation Aggregation {
			get {
				return myChartControl.Chart.TimeSeriesProperties.Aggregation;
			}
		}

		#endregion

		#region Keyboard

		[NonSerialized]
		private DalleZo.Avalanche.KitSupport.Kit myKit;

		/// <summary>
		/// Parallel arrays filled by CreateSnapshot and emptied by DropSnapshot. Entry i of each
		/// belongs to the same data source.
		/// </summary>
		private DalleZo.Avalanche.Utility.CompositeStatus[] myPrintingCompositeStatuses;
		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeries[] myPrintingTimeSeries;
		private DalleZo.Avalanche.TimeZoneOffset[] myPrintingTimeZoneOffsets;
		private DalleZo.Avalanche.LiveFormatDef[] myPrintingLiveFormatDefs;
		/// <summary>
		/// Tracking mode last passed to InitDefaultTracking.
		/// </summary>
		private DefaultTracking myDefaultTracking;
		/// <summary>
		/// Tracking data shared by every window during page-wide tracking. It is created on first
		/// use by InitDefaultTracking and replaced whenever page-wide tracking is chosen from the
		/// menu.
		/// </summary>
		private static DalleZo.Avalanche.Charts.DataInfoToolData ourGlobalData;
		/// <summary>
		/// True only while StopPageWideTracking swaps tools, and reset by the finally there.
		/// </summary>
		private bool myInStopPageWideTracking;

		/// <summary>
		/// Creates the mapper once and loads the default bindings when no settings were loaded. It
		/// then binds three actions by their position in ourKeyBindingList.
		/// </summary>
		private void InitKeys() {
			//Add a keyboard mapper to this plug-in
			if (myKbdMapper==null) {
				myKbdMapper = new LocalKeyboardMapper("Chart");
			}

			if (ourKeyBindingList==null) {
				ResetSettings();
			}

			//Add Chart Window specific keyboard shortcuts.

			myKbdMapper.DefineAction(ourKeyBindingList[0], new KeyboardShortcutHandler(this.ChooseTickAction));

			myKbdMapper.DefineAction(ourKeyBindingList[1], new KeyboardShortcutHandler(this.DeleteobjectAction));

			myKbdMapper.DefineAction(ourKeyBindingList[2], new KeyboardShortcutHandler(this.BringToTopObjectAction));

			// This handler is removed in Dispose; until then the static mapper keeps a reference to
			// the window.
			KeyboardContextMapper.Instance.RefreshKeyboardMap += new RefreshKeyboardMapEvent(this.RefreshKeys);
		}

		/// <summary>
		/// Runs when the global key map changes. Each shared record is pushed to this window's
		/// mapper, so edited shortcuts take effect.
		/// </summary>
		private void RefreshKeys() {

			foreach(KeyboardActionRecord kar in ourKeyBindingList) {
				this.myKbdMapper.ChangeAction(kar);
			}
		}

		//Choose new tick
		private void ChooseTickAction() {
			// The '/' default binding moves focus to the aggregation box.
			myAggregationCombo.Focus();
		}

		//Delete Chart Object
		private void DeleteobjectAction() {
			// Follows the same rules as CanDelete. A selected plot deletes its owning layer
			// object. A pane goes only when another pane remains. A scale covering all of its
			// pane's layers deletes the pane (again only with another pane left), otherwise just
			// its layer. A full-pane scale in the only pane does nothing.
			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
			if (!myDeleteButton.Enabled) {
				return;
			}

			if (selectedObject==null) {
				return ;
			}

			EventArgs e = new EventArgs();
			if (selectedObject is DalleZo.Avalanche.Charts.VisualObject || selectedObject is DalleZo.Avalanche.Charts.LayerObject) {
				// A selected visual object is deleted through its owner, so the whole layer object
				// goes.
				DalleZo.Avalanche.Charts.LayerObject lo =
					((selectedObject is DalleZo.Avalanche.Charts.LayerObject))?
					(DalleZo.Avalanche.Charts.LayerObject) selectedObject:
				((DalleZo.Avalanche.Charts.VisualObject)selectedObject).Owner;
				DeleteLayerObjectActionHandler deleteHandler = new DeleteLayerObjectActionHandler(this,lo); //this = (ChartWindow) Win sender, e = args
				deleteHandler.DeleteLayerObject();
		    } else if (selectedObject is DalleZo.Avalanche.Charts.LayerGroup && myChartControl.Chart.Panes.Count>1) {
				DeletePaneActionHandler deleteHandler = new DeletePaneActionHandler(this,(DalleZo.Avalanche.Charts.LayerGroup) selectedObject); //this = (ChartWindow) Win sender, e = args
				deleteHandler.DeletePane();
			} else if (selectedObject is DalleZo.Avalanche.Charts.ValueScale) {
				DalleZo.Avalanche.Charts.ValueScale vs = (DalleZo.Avalanche.Charts.ValueScale) selectedObject;
				// Example: a scale holding 2 of its pane's 2 layers in a 3-pane chart deletes the
				// pane, while a scale holding 1 of 2 layers deletes only its layer.
				if (vs.Layers.Count==vs.LayerGroup.Layers.Count && myChartControl.Chart.Panes.Count>1) {
					DeletePaneActionHandler deleteHandler = new DeletePaneActionHandler(this,vs.LayerGroup); //this = (ChartWindow) Win sender, e = args
					deleteHandler.DeletePane();
				} else if (vs.Layers.Count!=vs.LayerGroup.Layers.Count) {
					DeleteLayerActionHandler deleteHandler = new DeleteLayerActionHandler(this,vs); //this = (ChartWindow) Win sender, e = args
					deleteHandler.DeleteLayer();
				}
			} else if (selectedObject is DalleZo.Avalanche.Charts.TimeScaleObject) {
				DalleZo.Avalanche.Charts.TimeScaleObject tso = (DalleZo.Avalanche.Charts.TimeScaleObject) selectedObject;
				DeleteTimeScaleObjectActionHandler deleteHandler = new DeleteTimeScaleObjectActionHandler(this,tso); //this = (ChartWindow) Win sender, e = args
				deleteHandler.DeleteTimeScaleObject();
			}
		}

		//Bring to front
		private void BringToTopObjectAction() {
			// Runs only while the button is enabled, so CanBringToFront's rules decide. Each case
			// is an undoable action, and a scale raises its first layer.
			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;

			if (!myBringToFrontButton.Enabled) {
				return;
			}

			if (selectedObject!=null) {
				if (selectedObject is DalleZo.Avalanche.Charts.VisualObject) {
					DalleZo.Avalanche.Charts.VisualObject vo = selectedObject as DalleZo.Avalanche.Charts.VisualObject;

					UndoBuffer.Get.Execute(new BringVisualObjectToTopAction(vo));
				} else if (selectedObject is DalleZo.Avalanche.Charts.ValueScale) {
					DalleZo.Avalanche.Charts.Layer layer = (DalleZo.Avalanche.Charts.Layer) ((DalleZo.Avalanche.Charts.ValueScale) selectedObject).Layers[0];
					UndoBuffer.Get.Execute(new BringLayerToTopAction(layer));
				} else if (selectedObject is DalleZo.Avalanche.Charts.TimeScaleObject) {
					DalleZo.Avalanche.Charts.TimeScaleObject tso = (DalleZo.Avalanche.Charts.TimeScaleObject) selectedObject;
					UndoBuffer.Get.Execute(new BringTimeScaleObjectToTopAction(tso));
				}

				// The bring-to-front state changes once the object is on top, so the buttons are
				// refreshed.
				this.UpdateToolbarAndMenuEnablements();
			}
		}

		// Save and reset settings
		private static void SaveSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			// Writes the shared key bindings under the name KeyBindingList, which LoadSettings
			// reads back.
			HierarchicalWriteAdapter wa = new HierarchicalWriteAdapter(formatter,stream);
			wa.Serialize(ourKeyBindingList,"KeyBindingList");

			wa.Flush();
		}
		private static void LoadSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			HierarchicalReadAdapter ra = new HierarchicalReadAdapter(formatter,stream);
			// The loaded bindings are kept; ResetSettings supplies the defaults only when nothing
			// was loaded.
			ourKeyBindingList =(KeyboardActionRecord[])ra.Deserialize();

			if (ourKeyBindingList==null) {
				ResetSettings();
			}
		}

		/// <summary>
		/// Defaults: '/' chooses the tick, Delete deletes and Page Up (Keys.Prior) brings to top.
		/// InitKeys depends on this order.
		/// </summary>
		private static void ResetSettings() {
			KeyboardActionRecord[] keys = {
											  new KeyboardActionRecord("Choose new tick.", new char[] {'/'}, ActionType.Character),
											  new KeyboardActionRecord("Delete Object", new Keys[] {Keys.Delete, Keys.None}, ActionType.Shortcut),
											  new KeyboardActionRecord("Bring to top", new Keys[] {Keys.Prior, Keys.None}, ActionType.Shortcut),
										  };
			ourKeyBindingList = keys;
		}
		#endregion

		#region ContextMenu stuff

		private string GetContextName {
			get {
				return ourContextName;
			}
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Charts of tabs that are not selected are ignored. Enablements update at once, while the
		/// caption rebuild is deferred.
		/// </summary>
		public void OnChartChanged(DalleZo.Avalanche.Charts.Chart c) {
			if (myChartControl != null && c == myChartControl.Chart) {
				UpdateToolbarAndMenuEnablements();
				UpdateSymbolTextBox();

				MessageQueuePoster.Post(new VoidFunction(OnChartChangedLater));
			}
		}

		private void OnChartChangedLater() {
			if (!this.IsDisposed) {
				CreateCaption();
			}
		}

		/// <summary>
		/// Releases the subscriptions on the selected tab's chart, on the tab control and on the
		/// singleton managers. The singleton events would otherwise keep delegates to this window.
		/// </summary>
		protected override void Dispose(bool disposing){
			if( disposing ){
				// Finalization is suppressed only on explicit disposal.
				GC.SuppressFinalize(this);
			}

			if( disposing ) {

				CleanupCaptionEventsAndData();

				myChartControl.Chart.ChartChanged -= new DalleZo.Avalanche.Charts.ChartChanged(OnChartChanged);
				myChartControl.Chart.ChartToolChanged -= new DalleZo.Avalanche.Charts.ChartToolChanged(ChartToolChange);
				myChartControl.Chart.SelectionManager.SelectionChanged -= new DalleZo.Avalanche.Charts.SelectionChanged(OnSelectionChanged);

				myTabs.SelectionChanged -= new EventHandler(OnTabsSelectionChanged);

				// The window owns its top level menu items and disposes them with itself.
				foreach(MenuItem mi in TopLevelMenuItems) {
					mi.Dispose();
				}

				// Remove timescheetemplate listener
				TimeTemplatesManager.Instance.TimeTemplatesChanged -= OnTimeTemplatesChanged;
				KeyboardContextMapper.Instance.RefreshKeyboardMap -= new RefreshKeyboardMapEvent(this.RefreshKeys);
				if (mySubscribedToACEvents)
					DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);

				// Removes the tab control handlers that InitTabControl added.
				CleanupTabControl();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Makes the base form handle ctrl as removed, by raising OnControlRemoved with it.
		/// </summary>
		public void UpdateCtrlStatus(Control ctrl) {
			this.OnControlRemoved(new ControlEventArgs(ctrl));
		}

		#endregion

		#region Window parts: tabs, menus, enablements, tracking, templates, printing

		/// <summary>
		/// Runs before any window exists, so the recent studies list and the context name are set
		/// before first use.
		/// </summary>
		static ChartWindow() {
			ourRecentStudies = new StringCollection();
			ourContextName = "Chart";
		}

		/// <summary>
		/// A new window from the template: one tab holding an empty chart with one pane, drawn with
		/// the default display settings.
		/// </summary>
		public ChartWindow(DalleZo.Avalanche.KitSupport.Kit kit, ChartsTemplate template)
			: this(kit, CreateNewChartTabData(kit, ChartsTemplate.DefaultChartsProperties)) {
			// The template is stored only after the delegated constructor has built the default
			// tab.
			this.Template = template;
		}

		/// <summary>
		/// A fresh chart control with the kit and the given properties, plus one new pane. It is
		/// wrapped as a single tab titled "Chart-1" with index 0 selected.
		/// </summary>
		private static ChartTabData CreateNewChartTabData(DalleZo.Avalanche.KitSupport.Kit kit, ChartsProperties properties) {
			ChartControl chartControl = new ChartControl();
			chartControl.Chart.Kit = kit;
			properties.SetToChartColors(chartControl.ChartColors);
			chartControl.Chart.ShowSymbolDescriptions = properties.ShowSymbolDescriptions;
			chartControl.Chart.AbbreviateHeaderText = properties.SimpleStudyHeaders;
			chartControl.Chart.AppendNewPane();
			return new ChartTabData(0, new string[] { "Chart-1" }, new ChartControl[] { chartControl });
		}

		/// <summary>
		/// The chart control of the selected tab page; null while there is no page.
		/// </summary>
		private ChartControl myChartControl {
			get {
				ChartTabPage page = (myTabs == null) ? null : myTabs.SelectedTab as ChartTabPage;
				return (page == null) ? null : page.ChartControl;
			}
		}

		/// <summary>
		/// The chart control of the selected tab page (not a chart of its own).
		/// </summary>
		public ChartControl Chart {
			get { return myChartControl; }
		}

		/// <summary>
		/// Whether the strip of tab titles is shown; the pages stay either way.
		/// </summary>
		public bool ShowingTabs {
			// HideTabsAlways holds the inverse of this property.
			get { return !myTabs.HideTabsAlways; }
			set { myTabs.HideTabsAlways = !value; }
		}

		#region Tab control

		/// <summary>
		/// Every handler added here has a matching removal in CleanupTabControl, and the two lists
		/// must stay in step.
		/// </summary>
		private void InitTabControl() {
			myTabs = new Crownwood.Magic.Controls.TabControl();
			myTabs.Dock = DockStyle.Fill;
			// ShowClose shows the close glyph that OnTabsClosePressed handles, and PageDragEnabled
			// lets the user reorder pages.
			myTabs.ShowClose = true;
			myTabs.PageDragEnabled = true;
			myTabs.ClosePressed += new EventHandler(OnTabsClosePressed);
			myTabs.DoubleClickTab += new Crownwood.Magic.Controls.TabControl.DoubleClickTabHandler(OnTabsDoubleClickTab);
			myTabs.TabPageIPERenamed += new Crownwood.Magic.Controls.TabControl.TabPageIPERenamedHandler(OnTabPageRenamed);
			myTabs.PageDragEnd += new Crownwood.Magic.Controls.TwoPagesEvent(OnTabsPageDragEnd);
			myTabs.MouseUp += new MouseEventHandler(OnTabsMouseUp);
			Controls.Add(myTabs);
		}

		private void CleanupTabControl() {
			myTabs.ClosePressed -= new EventHandler(OnTabsClosePressed);
			myTabs.DoubleClickTab -= new Crownwood.Magic.Controls.TabControl.DoubleClickTabHandler(OnTabsDoubleClickTab);
			myTabs.TabPageIPERenamed -= new Crownwood.Magic.Controls.TabControl.TabPageIPERenamedHandler(OnTabPageRenamed);
			myTabs.PageDragEnd -= new Crownwood.Magic.Controls.TwoPagesEvent(OnTabsPageDragEnd);
			myTabs.MouseUp -= new MouseEventHandler(OnTabsMouseUp);
		}

		/// <summary>
		/// The close glyph deletes the selected tab; the last tab stays.
		/// </summary>
		private void OnTabsClosePressed(object sender, EventArgs e) {
			// Shares OnDeleteTab's rule that at least one page must remain.
			OnDeleteTab(sender, e);
		}

		private void OnTabsDoubleClickTab(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page) {
			// IndexOf finds the clicked page, which need not be the selected one.
			myTabs.InPlaceEditTitle(myTabs.TabPages.IndexOf(page));
		}

		/// <summary>
		/// The box has already put the new title on the page; the rename goes through the undo
		/// buffer so that it can be undone.
		/// </summary>
		private void OnTabPageRenamed(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page, string oldName) {
			// An unchanged title creates no undo step.
			if (page.Title != oldName) {
				UndoBuffer.Get.Execute(new RenameTabPageAction(this, oldName, page.Title));
			}
		}

		/// <summary>
		/// A dragged tab keeps its selection; the remembered index follows it.
		/// </summary>
		private void OnTabsPageDragEnd(Crownwood.Magic.Controls.TabControl ctrl, int from, int to) {
			myPrevSelectedTabIndex = myTabs.SelectedIndex;
		}

		/// <summary>
		/// Only a right click on the strip opens the menu. It is built anew each time, so Delete
		/// Tab's enablement follows the current page count.
		/// </summary>
		private void OnTabsMouseUp(object sender, MouseEventArgs e) {
			if (e.Button != MouseButtons.Right) {
				return;
			}
			ContextMenu menu = new ContextMenu();
			menu.MenuItems.Add(new MenuItemWithErrorHandling("New Tab", new EventHandler(OnNewTab)));
			menu.MenuItems.Add(new MenuItemWithErrorHandling("Insert New Tab", new EventHandler(OnInsertNewTab)));
			menu.MenuItems.Add(new MenuItemWithErrorHandling("Rename Tab", new EventHandler(OnRenameTab)));
			MenuItem delete = new MenuItemWithErrorHandling("Delete Tab", new EventHandler(OnDeleteTab));
			// One page must always remain.
			delete.Enabled = myTabs.TabPages.Count > 1;
			menu.MenuItems.Add(delete);
			menu.Show(myTabs, new Point(e.X, e.Y));
		}

		private void OnNewTab(object sender, EventArgs e) {
			// Undoable. This overload receives no position and no title.
			UndoBuffer.Get.Execute(new CreateNewTabPageAction(this));
		}

		private void OnInsertNewTab(object sender, EventArgs e) {
			// Inserts at the selected index with the next generated title.
			UndoBuffer.Get.Execute(new CreateNewTabPageAction(this, myTabs.SelectedIndex, GetNextTabTitle()));
		}

		private void OnRenameTab(object sender, EventArgs e) {
			myTabs.InPlaceEditTitle(myTabs.SelectedIndex);
		}

		private void OnDeleteTab(object sender, EventArgs e) {
			if (myTabs.TabPages.Count > 1) {
				// The count is checked here as well, because the close glyph reaches this handler
				// without the menu's enablement.
				UndoBuffer.Get.Execute(new DeleteTabPageAction(this, myTabs.SelectedIndex));
			}
		}

		/// <summary>
		/// Puts the control in place of the selected page's chart: the old chart is unhooked and
		/// destroyed, the new one hooked up as the page's chart and given the selection tool.
		/// </summary>
		internal void ReplaceCurrentWithChartControl(ChartControl chartControl) {
			// The old chart's handlers are removed before its control is destroyed, so the dying
			// chart can no longer call this window.
			int index = myTabs.SelectedIndex;
			ChartTabPage page = (ChartTabPage) myTabs.TabPages[index];
			ChartControl oldChartControl = page.ChartControl;
			DalleZo.Avalanche.Charts.Chart oldChart = oldChartControl.Chart;

			oldChart.ChartChanged -= new DalleZo.Avalanche.Charts.ChartChanged(OnChartChanged);
			oldChart.SelectionManager.SelectionChanged -= new DalleZo.Avalanche.Charts.SelectionChanged(OnSelectionChanged);
			oldChart.NewPlotStyleDefaultsSetRequested -= new NewPlotStyleDefaultsSetRequested(OnNewPlotStyleDefaultsSetRequested);
			oldChart.ZoomingManager.ZoomHistoryChanged -= new VoidFunction(OnZoomHistoryChanged);
			oldChart.ChartToolChanged -= new DalleZo.Avalanche.Charts.ChartToolChanged(ChartToolChange);
			CleanupCaptionEventsAndData(oldChart);
			// The outgoing chart is marked inactive before its control is destroyed.
			oldChart.IsActive = false;

			page.RemoveAndDestroyChartControl(oldChartControl);
			chartControl.Dock = DockStyle.Fill;
			page.ChartControl = chartControl;

			// The flag is saved and restored rather than cleared, so a call made while changes
			// were already suspended leaves them suspended.
			bool suspended = myTabSelectionChangesSuspended;
			myTabSelectionChangesSuspended = true;
			SelectTabPage(index, -1);
			// The new chart starts with a plain selection tool.
			SetSelectionTool(chartControl);
			myTabSelectionChangesSuspended = suspended;
		}

		#endregion

		#region Menus

		/// <summary>
		/// Creates every menu item once, and the popup handlers rebuild only the contents. The
		/// items given a "None" child raise Popup.
		/// </summary>
		private void BuildMenus() {
			myShowChartTabsContextMenuItem = new MenuItemWithErrorHandling("Show Chart Tabs", new EventHandler(OnShowTabs));
			myShowChartHeadersContextMenuItem = new MenuItemWithErrorHandling("Show Chart Headers", new EventHandler(OnShowChartHeaders));
			myBringToFrontContextMenuItem = new MenuItemWithErrorHandling("Bring to Front", new EventHandler(OnBringToTop));
			myAbbreviateHeadersContextMenuItem = new MenuItemWithErrorHandling("Simple Study Headers", new EventHandler(OnToggleAbbreviateHeaders));
			myShowDescriptionsContextMenuItem = new MenuItemWithErrorHandling("Show Symbol Descriptions", new EventHandler(OnToggleShowDescriptions));
			myGoToLastTimeContextMenuItem = new MenuItemWithErrorHandling("Go to Last Time", new EventHandler(GoToLastTime));
			// No display settings dialog goes with this window, so the entry stays disabled.
			myDisplaySettingsContextMenuItem = new MenuItemWithErrorHandling("Display Settings...");
			// The entry is created disabled and nothing in this window enables it.
			myDisplaySettingsContextMenuItem.Enabled = false;
			myApplyTemplateContextMenuItem = new MenuItemWithErrorHandling("Apply Template", new MenuItem[] { new MenuItem("None") });
			myApplyTemplateContextMenuItem.Popup += new EventHandler(OnApplyTemplateMenuPopup);
			mySaveAsTemplateContextMenuItem = new MenuItemWithErrorHandling("Save as Template...", new EventHandler(OnSaveAsTemplate));
			myManageTemplatesContextMenuItem = new MenuItemWithErrorHandling("Manage Templates...", new EventHandler(OnManageTemplates));
			myCreateSeasonalSpreadContextMenuItem = new MenuItemWithErrorHandling("Add Seasonal Spread...", new EventHandler(OnAddSeasonalSpread));
			myCreateSeasonalContextMenuItem = new MenuItemWithErrorHandling("Add Seasonal...", new EventHandler(OnAddSeasonal));

			// Main menu entries, separate from the context entries above; both Bring to Front
			// items call OnBringToTop.
			myPropertiesMenuItem = new MenuItemWithErrorHandling("Modify Object...", new EventHandler(OnModifySelectedObject));
			myBringToFrontMenuItem = new MenuItemWithErrorHandling("Bring to Front", new EventHandler(OnBringToTop));
			myChangeLineWidthMenuItem = new MenuItem("Change Line Width", new MenuItem[] { new MenuItem("None") });
			myChangeLineWidthMenuItem.Popup += new EventHandler(OnChangeLineWidthMenuPopup);
			myChangeLineStyleMenuItem = new MenuItem("Change Line Style", new MenuItem[] { new MenuItem("None") });
			myChangeLineStyleMenuItem.Popup += new EventHandler(OnChangeLineStyleMenuPopup);

			// Edit menu entries, which UpdateEditMenu renames after the selection and enables.
			myDeleteObjectMenuItem = new CategorizedMenuItem("Delete", new EventHandler(OnDeleteButtonClicked));
			myCopyMenuItem = new CategorizedMenuItem("Copy", new EventHandler(OnCopySelectedObject));
			myCutMenuItem = new CategorizedMenuItem("Cut", new EventHandler(OnCutSelectedObject));
			myPasteMenuItem = new CategorizedMenuItem("Paste", new EventHandler(OnPasteToSelectedObject));

			myStudyMenu.Popup += new EventHandler(OnStudyMenuPopup);
			mySeasonalMenu.Popup += new EventHandler(OnSeasonalMenuPopup);
			myTimeTemplatesMenuItem.Popup += new EventHandler(OnTimeTemplatesMenuPopup);

			// The placeholder child makes the Chart menu raise Popup, and OnViewMenuPopup rebuilds
			// its contents each time.
			myViewMenuItem = new MenuItem("Chart", new MenuItem[] { new MenuItem("None") });
			myViewMenuItem.Popup += new EventHandler(OnViewMenuPopup);
		}

		/// <summary>
		/// The chart menu is rebuilt on each popup, so that its entries follow the selection. The
		/// item that pops up is filled: under Mono the main menu of a maximized window is a copy.
		/// </summary>
		private void OnViewMenuPopup(object sender, EventArgs e) {
			// Enablements are refreshed first, so the reused items show the current selection's
			// state.
			UpdateToolbarAndMenuEnablements();
			MenuItem menu = (MenuItem) sender;
			// The shared item fields are added back on every popup, while separators and the
			// Create... entries are new instances each time.
			menu.MenuItems.Clear();
			menu.MenuItems.Add(myPropertiesMenuItem);
			menu.MenuItems.Add(myBringToFrontMenuItem);
			menu.MenuItems.Add(myChangeLineWidthMenuItem);
			menu.MenuItems.Add(myChangeLineStyleMenuItem);
			menu.MenuItems.Add(new MenuItem("-"));
			menu.MenuItems.Add(myStudyMenu);
			menu.MenuItems.Add(new MenuItemWithErrorHandling("Edit Studies...", new EventHandler(OnEditStudies)));
			menu.MenuItems.Add(mySeasonalMenu);
			menu.MenuItems.Add(myTimeTemplatesMenuItem);
			menu.MenuItems.Add(new MenuItem("-"));
			menu.MenuItems.Add(CreateTrackingOptionsMenuItem());
			menu.MenuItems.Add(CreateShowTabsMenuItem());
			menu.MenuItems.Add(CreateShowChartHeadersMenuItem());
			menu.MenuItems.Add(CreateAbbreviateHeadersMenuItem());
			menu.MenuItems.Add(CreateShowSymbolDescriptionsMenuItem());
			menu.MenuItems.Add(new MenuItem("-"));
			menu.MenuItems.Add(CreateApplyTemplateMenuItem());
			menu.MenuItems.Add(CreateSaveAsTemplateMenuItem());
			menu.MenuItems.Add(CreateManageTemplatesMenuItem());
		}

		/// <summary>
		/// Only the Chart menu. Dispose disposes the items this returns.
		/// </summary>
		public override MenuItem[] TopLevelMenuItems {
			get { return new MenuItem[] { myViewMenuItem }; }
		}

		public override MenuItem[] EditMenuItems {
			get {
				// Refreshing on every read keeps the texts and enablements current whenever the
				// host builds its Edit menu.
				UpdateEditMenu();
				return new MenuItem[] { myDeleteObjectMenuItem, myCopyMenuItem, myCutMenuItem, myPasteMenuItem };
			}
		}

		/// <summary>
		/// Names the edit entries after the selected object and enables the ones that apply to it.
		/// </summary>
		public void UpdateEditMenu() {
			// Does nothing before BuildMenus runs or while no page is selected.
			if (myChartControl == null || myDeleteObjectMenuItem == null) {
				return;
			}
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			string name = GetSelectedObjectName(selected);
			myDeleteObjectMenuItem.Text = "Delete " + name;
			myCopyMenuItem.Text = "Copy " + name;
			myCutMenuItem.Text = "Cut " + name;
			myDeleteObjectMenuItem.Enabled = CanDelete(selected);
			myCopyMenuItem.Enabled = selected is VisualObject || selected is LayerObject || selected is ValueScale
				|| selected is LayerGroup || selected is TimeScaleObject;
			// Cut needs both copy and delete. For example, the only pane of a chart can be copied
			// but not cut.
			myCutMenuItem.Enabled = myCopyMenuItem.Enabled && myDeleteObjectMenuItem.Enabled;
			myPasteMenuItem.Enabled = GetPasteMenuItemForSelection(selected) != null;
		}

		/// <summary>
		/// Examples: a selected plot gives its owner's long name, so the entry reads "Delete " and
		/// that name, and a pane gives "Delete Pane".
		/// </summary>
		private string GetSelectedObjectName(object selected) {
			if (selected is VisualObject) {
				return ((VisualObject) selected).Owner.GetLongName();
			}
			if (selected is LayerObject) {
				return ((LayerObject) selected).GetLongName();
			}
			if (selected is TimeScaleObject) {
				return ((TimeScaleObject) selected).GetName();
			}
			if (selected is ValueScale) {
				return "Layer";
			}
			if (selected is LayerGroup) {
				return "Pane";
			}
			return "Object";
		}

		/// <summary>
		/// The same rules as the Delete key: a pane or a scale covering the whole pane goes only
		/// while another pane remains.
		/// </summary>
		private bool CanDelete(object selected) {
			if (selected is VisualObject || selected is LayerObject || selected is TimeScaleObject) {
				return true;
			}
			if (selected is LayerGroup) {
				return myChartControl.Chart.Panes.Count > 1;
			}
			if (selected is ValueScale) {
				ValueScale vs = (ValueScale) selected;
				// Example: a scale holding 1 of 2 layers can be deleted even in a one-pane chart,
				// while one holding 2 of 2 needs a second pane.
				return vs.Layers.Count != vs.LayerGroup.Layers.Count || myChartControl.Chart.Panes.Count > 1;
			}
			return false;
		}

		private void OnModifySelectedObject(object sender, EventArgs e) {
			// Acts only when the properties entry built for that object would be enabled, so the
			// dialog opens for exactly the objects the menu allows.
			LayerObject layerObject = LayerObjectFinder.GetMainLayerObject(myChartControl.Chart.SelectionManager.SelectedObject, false);
			MenuItem item = CreatePropertiesMenuItem(layerObject);
			if (item.Enabled) {
				OpeningObjectWithAPropertiesDialog(layerObject);
			}
		}

		private void OnCopySelectedObject(object sender, EventArgs e) {
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			// Each selection kind has its own copy handler. A plot is copied through its owner,
			// together with the plot itself.
			if (selected is VisualObject) {
				new CopyLayerObjectActionHandler(this, ((VisualObject) selected).Owner, (VisualObject) selected).CopyLayerObject();
			} else if (selected is LayerObject) {
				new CopyLayerObjectActionHandler(this, (LayerObject) selected, null).CopyLayerObject();
			} else if (selected is ValueScale) {
				// A scale is copied as its first layer, converted to a data exchange symbol for
				// the clipboard.
				Layer layer = (Layer) ((ValueScale) selected).Layers[0];
				new CopyLayerActionHandler(layer, ConvertLayerToDESymbol(layer)).CopyLayer();
			} else if (selected is LayerGroup) {
				LayerGroup layerGroup = (LayerGroup) selected;
				new CopyLayerGroupActionHandler(myChartControl.Chart, layerGroup, ConvertLayerGroupToDESymbol(layerGroup)).CopyLayerGroup();
			} else if (selected is TimeScaleObject) {
				new CopyTimeScaleObjectActionHandler(this, (TimeScaleObject) selected).CopyTimeScaleObject();
			}
			UpdateToolbarAndMenuEnablements();
		}

		private void OnCutSelectedObject(object sender, EventArgs e) {
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			// Checked first so that a cut whose delete half would be refused copies nothing
			// either.
			if (!CanDelete(selected)) {
				return;
			}
			if (selected is VisualObject) {
				new CutLayerObjectActionHandler(this, ((VisualObject) selected).Owner, (VisualObject) selected).CutLayerObject();
			} else if (selected is LayerObject) {
				new CutLayerObjectActionHandler(this, (LayerObject) selected, null).CutLayerObject();
			} else if (selected is ValueScale) {
				Layer layer = (Layer) ((ValueScale) selected).Layers[0];
				new CutLayerActionHandler(this, layer, ConvertLayerToDESymbol(layer)).CutLayer();
			} else if (selected is LayerGroup) {
				LayerGroup layerGroup = (LayerGroup) selected;
				new CutLayerGroupActionHandler(myChartControl.Chart, layerGroup, ConvertLayerGroupToDESymbol(layerGroup)).CutLayerGroup();
			} else if (selected is TimeScaleObject) {
				new CutTimeScaleObjectActionHandler(this, (TimeScaleObject) selected).CutTimeScaleObject();
			}
			UpdateToolbarAndMenuEnablements();
		}

		private void OnPasteToSelectedObject(object sender, EventArgs e) {
			// Reuses the paste item the context menu would offer and clicks it, so both paths
			// paste the same way.
			MenuItem item = GetPasteMenuItemForSelection(myChartControl.Chart.SelectionManager.SelectedObject);
			if (item != null) {
				item.PerformClick();
			}
			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// The paste the context menu offers first for the selection: over an object, to its layer,
		/// as an overlay in a pane, else to a new pane or onto the time scale; null when the
		/// clipboard holds nothing that fits.
		/// </summary>
		private MenuItem GetPasteMenuItemForSelection(object selected) {
			// Fallback order: over the object, else onto its layer; a scale pastes onto its first
			// layer and a pane as an overlay. Then comes a new pane when nothing enabled was
			// found. The time scale item is tried only when the new pane item is null, not merely
			// disabled.
			MenuItem item = null;
			if (selected is VisualObject || selected is LayerObject) {
				LayerObject layerObject = selected is VisualObject ? ((VisualObject) selected).Owner : (LayerObject) selected;
				item = CreatePasteOverMenuItem(layerObject);
				if (item == null || !item.Enabled) {
					item = CreatePasteToLayerMenuItem(layerObject.Layer);
				}
			} else if (selected is ValueScale) {
				item = CreatePasteToLayerMenuItem((Layer) ((ValueScale) selected).Layers[0]);
			} else if (selected is LayerGroup) {
				item = CreatePasteAsOverlayMenuItem((LayerGroup) selected);
			}
			if (item == null || !item.Enabled) {
				item = CreatePasteToNewPaneMenuItem();
			}
			if (item == null) {
				item = CreatePasteTimeScaleObjectMenuItem();
			}
			// A disabled last choice counts as nothing to paste.
			return (item != null && item.Enabled) ? item : null;
		}

		private void OnChangeLineWidthMenuPopup(object sender, EventArgs e) {
			PopulateChangeLineWidthMenuItem(myChangeLineWidthMenuItem,
				myChartControl.Chart.SelectionManager.SelectedObject as LineWidthConfigurablePlot);
		}

		private void OnChangeLineStyleMenuPopup(object sender, EventArgs e) {
			PopulateChangeLineStyleMenuItem(myChangeLineStyleMenuItem,
				myChartControl.Chart.SelectionManager.SelectedObject as LineConfigurablePlot);
		}

		/// <summary>
		/// One owner-drawn entry per width, the plot's own one checked; automatic width (0) only
		/// for plots that support it. A null plot leaves the menu disabled.
		/// </summary>
		private void PopulateChangeLineWidthMenuItem(MenuItem menuItem, LineWidthConfigurablePlot plot) {
			// Old entries go first, so the list always matches the plot selected now.
			menuItem.MenuItems.Clear();
			if (plot == null) {
				menuItem.MenuItems.Add(new MenuItem("None"));
				menuItem.Enabled = false;
				return;
			}
			menuItem.Enabled = true;
			// Width 0 stands for automatic and is offered first when the plot supports it: 10
			// entries, otherwise 9, from 1 to 5 in steps of 0.5.
			float[] widths = plot.SupportsAutomaticWidth()
				? new float[] { 0F, 1F, 1.5F, 2F, 2.5F, 3F, 3.5F, 4F, 4.5F, 5F }
				: new float[] { 1F, 1.5F, 2F, 2.5F, 3F, 3.5F, 4F, 4.5F, 5F };
			foreach (float width in widths) {
				MenuItem item = new MyLineWidthMenuItem(plot, width, this.Font, SystemColors.MenuText, SystemColors.Menu);
				// Only an exact match is checked, so a width outside the list leaves no entry
				// checked.
				item.Checked = plot.PenWidth == width;
				menuItem.MenuItems.Add(item);
			}
		}

		/// <summary>
		/// One owner-drawn entry per dash style, the plot's own one checked.
		/// </summary>
		private void PopulateChangeLineStyleMenuItem(MenuItem menuItem, LineConfigurablePlot plot) {
			menuItem.MenuItems.Clear();
			if (plot == null) {
				menuItem.MenuItems.Add(new MenuItem("None"));
				menuItem.Enabled = false;
				return;
			}
			menuItem.Enabled = true;
			// Five dash styles, each drawn by its own entry.
			DashStyle[] styles = { DashStyle.Solid, DashStyle.Dash, DashStyle.DashDot, DashStyle.DashDotDot, DashStyle.Dot };
			foreach (DashStyle style in styles) {
				MenuItem item = new MyLineStyleMenuItem(plot, style, this.Font, SystemColors.MenuText, SystemColors.Menu);
				item.Checked = plot.PenDashStyle == style;
				menuItem.MenuItems.Add(item);
			}
		}

		/// <summary>
		/// Lists the user templates sorted by name, and an empty set shows a single disabled "None"
		/// entry.
		/// </summary>
		private void OnApplyTemplateMenuPopup(object sender, EventArgs e) {
			myApplyTemplateContextMenuItem.MenuItems.Clear();
			ArrayList names = new ArrayList(ChartsTemplate.UserTemplates.Keys);
			names.Sort();
			foreach (string name in names) {
				myApplyTemplateContextMenuItem.MenuItems.Add(new MenuItemWithErrorHandling(name, new EventHandler(OnApplyTemplateChosen)));
			}
			if (names.Count == 0) {
				MenuItem none = new MenuItem("None");
				none.Enabled = false;
				myApplyTemplateContextMenuItem.MenuItems.Add(none);
			}
		}

		private void OnApplyTemplateChosen(object sender, EventArgs e) {
			// The entry's text is the template name.
			ApplyTemplate(((MenuItem) sender).Text);
		}

		private void OnSaveAsTemplate(object sender, EventArgs e) {
			// The dialog is disposed on close, and only OK saves.
			using (SaveAsTemplateDialog dialog = new SaveAsTemplateDialog(ChartsTemplate.UserTemplates, this)) {
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					SaveCurrentWindowAsTemplate(dialog.TemplateName, dialog.PlaceholderSymbolName);
				}
			}
		}

		private void OnManageTemplates(object sender, EventArgs e) {
			using (TemplatesManagerDialog dialog = new TemplatesManagerDialog(ChartsTemplate.UserTemplates, this)) {
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// The ways the Add button can place the entered expression besides the default one:
		/// into pane number paneNumber as an overlay.
		/// </summary>
		private void OnAddOverlayMenuOption(int paneNumber) {
			// Validation may rewrite the typed text. Invalid text returns before anything is
			// written back or added.
			string newSymbolText = mySymbolEntryField.Text;
			if (!InputValidator.UpdateValidateAndShowHint(myKit, ref newSymbolText, PreferWhat.Symbols, mySymbolEntryField.CurrentTextBox)) {
				return;
			}
			// The corrected text is written back only when it differs.
			if (mySymbolEntryField.Text != newSymbolText) {
				mySymbolEntryField.Text = newSymbolText;
			}
			try {
				// The colours come from the target pane. An expression error is shown as a hint at
				// its column in the text box instead of being thrown.
				SerializedSaveable package = CreateAndPackageLayerObjectFromExpression(newSymbolText,
					myChartControl.Chart.GetPane(paneNumber).LayerGroup.GetGoodObjectColorWithAlternate(), ChartsTemplate.GetPlotStyleDefaults());
				myChartControl.Chart.ExecuteAction(new AddNewObjectAsOverlayAction(myChartControl.Chart, package,
					newSymbolText, paneNumber, true, myKit, myChartControl.Chart.TimeSeriesProperties));
				mySymbolEntryField.SelectAll();
			} catch (DalleZo.Avalanche.Expressions.ExpressionException ex) {
				ToolbarAutoCompleteTextBox textBox = mySymbolEntryField.CurrentTextBox;
				if (textBox != null) {
					InputValidator.ShowHint(newSymbolText, ex.InputPosition.Column, ex.Message, true, textBox);
				}
			}
		}

		#endregion

		#region Toolbar and menu enablements

		/// <summary>
		/// Does nothing while no page is selected.
		/// </summary>
		internal void UpdateToolbarAndMenuEnablements() {
			if (myChartControl != null) {
				UpdateToolbarAndMenuEnablements(myChartControl.Chart);
			}
		}

		/// <summary>
		/// Brings buttons and menu entries in line with the chart's selection: the text field
		/// decides Add, a replaceable selected object Change, the Delete key rules Delete, and the
		/// selected object's colours, plot style and z-order the rest.
		/// </summary>
		internal void UpdateToolbarAndMenuEnablements(DalleZo.Avalanche.Charts.Chart chart) {
			// Returns until the toolbar proxies exist, because every button below is dereferenced.
			if (myProxies == null) {
				return;
			}
			object selected = chart.SelectionManager.SelectedObject;
			// Text made only of whitespace counts as empty.
			bool hasText = mySymbolEntryField.Text != null && mySymbolEntryField.Text.Trim().Length > 0;
			LayerObject changeTarget = GetChangeTarget(chart);

			myAddButton.Enabled = hasText;
			// Change needs text, a data source target, and text that differs from the name shown
			// for that target. For example, with symbol X selected and X in the field, Change
			// stays disabled until the text is edited.
			myChangeButton.Enabled = hasText && changeTarget != null && !IsShownInSymbolTextBox(changeTarget);
			myDeleteButton.Enabled = CanDelete(selected);
			myBringToFrontButton.Enabled = CanBringToFront(selected);
			// Compress needs an average bar width above 1, while Expand is always available.
			myCompressButton.Enabled = chart.TimeScale.AverageBarWidth > 1;
			myExpandButton.Enabled = true;
			UpdateGoToLastTimeEnablement(chart);
			myZoomOutButton.Enabled = chart.ZoomingManager.CanZoomOut;

			// The finder takes no time scale and no empty selection: a dragged time axis and a
			// deleted pane leave those selected.
			LayerObject owner = selected == null || selected is TimeScale ? null : LayerObjectFinder.GetMainLayerObject(selected, false);
			PlotOwner plotOwner = owner as PlotOwner;
			myPlotStyleButton.Enabled = plotOwner != null && plotOwner.CompatiblePlotStyles.Length > 1;

			// An object either is Colored itself or exposes a Colored through WithColored.
			Colored colored = (selected is WithColored) ? ((WithColored) selected).Colored : selected as Colored;
			myColorPicker.Enabled = colored != null && colored.IsColored;
			if (myColorPicker.Enabled) {
				myColorPicker.Color = colored.Color;
			}
			AlternateColored alternateColored = selected as AlternateColored;
			myAlternateColorPicker.Enabled = alternateColored != null && alternateColored.IsAlternateColored;
			if (myAlternateColorPicker.Enabled) {
				myAlternateColorPicker.Color = alternateColored.AlternateColor;
			}

			// The menu items exist only after BuildMenus, so they are skipped before then.
			if (myPropertiesMenuItem != null) {
				myPropertiesMenuItem.Enabled = CreatePropertiesMenuItem(owner).Enabled;
				myBringToFrontMenuItem.Enabled = myBringToFrontButton.Enabled;
				myChangeLineWidthMenuItem.Enabled = selected is LineWidthConfigurablePlot;
				myChangeLineStyleMenuItem.Enabled = selected is LineConfigurablePlot;
				UpdateEditMenu();
			}

			UpdateAddAndChangeButtonFonts();
		}

		/// <summary>
		/// Change is bold while enabled, Add only while Change is not.
		/// </summary>
		private void UpdateAddAndChangeButtonFonts() {
			if (this.Font == null || myChangeButton.Font == null || myAddButton.Font == null) {
				return;
			}
			if (myChangeButton.Font.Bold != myChangeButton.Enabled) {
				myChangeButton.Font = new Font(this.Font, myChangeButton.Enabled ? FontStyle.Bold : FontStyle.Regular);
			}
			// Example: with Add and Change both enabled, Change is bold and Add regular; once
			// Change is disabled, Add turns bold.
			bool addBold = myAddButton.Enabled && !myChangeButton.Enabled;
			if (myAddButton.Font.Bold != addBold) {
				myAddButton.Font = new Font(this.Font, addBold ? FontStyle.Bold : FontStyle.Regular);
			}
		}

		/// <summary>
		/// Already on top: the last object of the top layer, the top layer of a scale's pane, the
		/// last object of the time scale.
		/// </summary>
		private static bool CanBringToFront(object selected) {
			if (selected is VisualObject) {
				VisualObject vo = (VisualObject) selected;
				Layer layer = vo.Owner.Layer;
				if (layer == null) {
					return false;
				}
				// A visual object sits either in the main list or in the below-grid list, and its
				// z-order height is compared with the end of whichever list holds it. An object
				// that is last in the top layer counts as already on top.
				IList objects = layer.VisualObjects.Contains(vo) ? layer.VisualObjects : layer.VisualObjectsBelowGrid;
				return layer.LayerGroup.TopLayer != layer || layer.GetObjectZOrderHeight(vo) != objects.Count - 1;
			}
			if (selected is ValueScale) {
				ValueScale vs = (ValueScale) selected;
				// A scale counts as on top when its first layer is the pane's top layer.
				return vs.LayerGroup.TopLayer != vs.Layers[0];
			}
			if (selected is TimeScaleObject) {
				TimeScaleObject tso = (TimeScaleObject) selected;
				IList objects = tso.Owner.TimeScaleObjects;
				// The last entry of TimeScaleObjects is the one on top.
				return objects.IndexOf(tso) != objects.Count - 1;
			}
			return false;
		}

		/// <summary>
		/// The object the Change button replaces: the selected data source object, or the single
		/// main one of a selected pane or scale.
		/// </summary>
		private static LayerObject GetChangeTarget(DalleZo.Avalanche.Charts.Chart chart) {
			object selected = chart.SelectionManager.SelectedObject;
			if (selected == null || selected is TimeScale) {
				return null;
			}
			LayerObject target = LayerObjectFinder.GetMainLayerObject(selected, false);
			// Only data source providers can be changed, and any other layer object yields null.
			return target is ChartDataSourceProvider ? target : null;
		}

		private bool IsShownInSymbolTextBox(LayerObject layerObject) {
			return mySymbolEntryField.Text.Trim() == GetSymbolTextBoxText(layerObject);
		}

		private static string GetSymbolTextBoxText(LayerObject layerObject) {
			// A placeholder symbol shows an empty field, ready for the real symbol to be typed.
			if (layerObject is Symbol && ((Symbol) layerObject).IsPlaceholder) {
				return "";
			}
			return layerObject.GetLongName();
		}

		/// <summary>
		/// Shows the name of the object the Change button would replace, ready to be typed over.
		/// </summary>
		internal void UpdateSymbolTextBox() {
			if (myChartControl == null || mySymbolEntryField == null) {
				return;
			}
			LayerObject target = GetChangeTarget(myChartControl.Chart);
			// With no target, the field keeps whatever the user typed.
			if (target == null) {
				return;
			}
			string text = GetSymbolTextBoxText(target);
			if (mySymbolEntryField.Text != text) {
				mySymbolEntryField.Text = text;
			}
			// Selecting all lets the next keystroke replace the name.
			mySymbolEntryField.SelectAll();
		}

		private void OnSelectionChanged(object before, object after) {
			UpdateToolbarAndMenuEnablements();
			UpdateSymbolTextBox();
		}

		private void OnZoomHistoryChanged() {
			if (myChartControl != null) {
				OnZoomHistoryChanged(myChartControl.Chart);
			}
		}

		private void OnZoomHistoryChanged(DalleZo.Avalanche.Charts.Chart chart) {
			if (myZoomOutButton != null) {
				myZoomOutButton.Enabled = chart.ZoomingManager.CanZoomOut;
			}
		}

		/// <summary>
		/// A plot asked to make its settings the default of its style; done through the undo
		/// buffer.
		/// </summary>
		private void OnNewPlotStyleDefaultsSetRequested(PlotStyle plotStyle, AdditionalSettings settings) {
			UndoBuffer.Get.Execute(new ChangePlotStyleDefaults(plotStyle, settings));
		}

		/// <summary>
		/// Sources that use one of the changed templates take them up again.
		/// </summary>
		private void OnTimeTemplatesChanged(string[] changedTemplatesNames) {
			// Walks every tab, not just the selected one. Each proxy and its inner source are
			// counted references, released right after the check.
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				DalleZo.Avalanche.Charts.Chart chart = ((ChartTabPage) myTabs.TabPages[i]).ChartControl.Chart;
				foreach (Pane pane in chart.Panes) {
					foreach (Layer layer in pane.LayerGroup.Layers) {
						foreach (LayerObject lo in layer.LayerObjects) {
							ChartDataSourceProvider provider = lo as ChartDataSourceProvider;
							if (provider == null) {
								continue;
							}
							ChartDataSourceProxy proxy = provider.GetImbuedIdentity();
							DalleZo.Avalanche.Charts.ChartDataSource inner = proxy.GetInner();
							TimeTemplateUser user = inner as TimeTemplateUser;
							if (user != null && user.TimeTemplate != null && Array.IndexOf(changedTemplatesNames, user.TimeTemplate) >= 0) {
								// Sources whose template name is in the changed list reapply it by
								// name, with this window's kit and the chart's properties. All
								// other sources are left alone.
								user.SetTimeTemplate(user.TimeTemplate, myKit, chart.TimeSeriesProperties);
							}
							inner.DecrementRefCount();
							proxy.DecrementRefCount();
						}
					}
				}
			}
			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// Repaints every pane of every tab, so that the axes follow the window's active state.
		/// </summary>
		private void TriggerLayerGroupsInvalidation() {
			// May run before the tab control exists, and then does nothing.
			if (myTabs == null) {
				return;
			}
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				DalleZo.Avalanche.Charts.Chart chart = ((ChartTabPage) myTabs.TabPages[i]).ChartControl.Chart;
				foreach (LayerGroup layerGroup in chart.LayerGroups) {
					layerGroup.Invalidate();
				}
			}
		}

		#endregion

		#region Toolbar handlers

		/// <summary>
		/// Replaces the object the selection names with the expression typed, keeping its colours.
		/// </summary>
		private void OnChangeButtonClicked(object sender, EventArgs e) {
			// Unlike OnAddOverlayMenuOption, the corrected text is written back even when
			// validation fails.
			LayerObject target = GetChangeTarget(myChartControl.Chart);
			if (target == null) {
				return;
			}
			string newSymbolText = mySymbolEntryField.Text;
			bool invalid = !InputValidator.UpdateValidateAndShowHint(myKit, ref newSymbolText, PreferWhat.Symbols, mySymbolEntryField.CurrentTextBox);
			if (mySymbolEntryField.Text != newSymbolText) {
				mySymbolEntryField.Text = newSymbolText;
			}
			if (invalid) {
				return;
			}
			// The colours come from the target's first visual: the main colour, plus the alternate
			// one when present. With no coloured visual, the pane picks a fresh pair.
			VisualObject plot = target.GetVisualObjects().Length != 0 ? target.GetVisualObjects()[0] : null;
			Color[] colors;
			if (plot is Colored) {
				colors = (plot is AlternateColored)
					? new Color[] { ((Colored) plot).Color, ((AlternateColored) plot).AlternateColor }
					: new Color[] { ((Colored) plot).Color };
			} else {
				colors = target.Layer.LayerGroup.GetGoodObjectColorWithAlternate();
			}
			try {
				SerializedSaveable package = CreateAndPackageLayerObjectFromExpression(newSymbolText, colors, target, ChartsTemplate.GetPlotStyleDefaults());
				// Executed through the chart together with the target's value scale, as one
				// undoable replacement.
				myChartControl.Chart.ExecuteAction(new ReplaceObjectAction(target, package, myChartControl.Chart, true), target.Layer.ValueScale);
				mySymbolEntryField.SelectAll();
			} catch (DalleZo.Avalanche.Expressions.ExpressionException ex) {
				ToolbarAutoCompleteTextBox textBox = mySymbolEntryField.CurrentTextBox;
				if (textBox != null) {
					InputValidator.ShowHint(newSymbolText, ex.InputPosition.Column, ex.Message, true, textBox);
				}
			}
			UpdateToolbarAndMenuEnablements();
		}

		private void OnDeleteButtonClicked(object sender, EventArgs e) {
			DeleteobjectAction();
			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// Items are cloned into a fresh context menu, which leaves the built item's children in
		/// place.
		/// </summary>
		private void OnPlotStyleButtonPressed(object sender, EventArgs e) {
			LayerObject owner = LayerObjectFinder.GetMainLayerObject(myChartControl.Chart.SelectionManager.SelectedObject, false);
			MenuItem styles = CreateChangePlotStyleMenuItem(owner as PlotOwner);
			ContextMenu menu = new ContextMenu();
			foreach (MenuItem item in styles.MenuItems) {
				menu.MenuItems.Add(item.CloneMenu());
			}
			ShowMenuUnderButton(menu, myPlotStyleButton);
		}

		private void OnNewColorPickerColor(object sender, Color newColor) {
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			Colored colored = (selected is WithColored) ? ((WithColored) selected).Colored : selected as Colored;
			// A colour that did not change creates no undo step.
			if (colored != null && colored.IsColored && colored.Color != newColor) {
				UndoBuffer.Get.Execute(new ChangeColorAction(colored, newColor, colored.Color));
			}
		}

		private void OnNewAlternateColorPickerColor(object sender, Color newColor) {
			AlternateColored alternateColored = myChartControl.Chart.SelectionManager.SelectedObject as AlternateColored;
			if (alternateColored != null && alternateColored.IsAlternateColored && alternateColored.AlternateColor != newColor) {
				UndoBuffer.Get.Execute(new ChangeAlternateColorAction(alternateColored, newColor, alternateColored.AlternateColor));
			}
		}

		private void OnCursorTrackButtonPressed(object sender, EventArgs e) {
			ContextMenu menu = new ContextMenu();
			FillTrackingMenu(menu.MenuItems);
			ShowMenuUnderButton(menu, myCursorTrackButton);
		}

		/// <summary>
		/// Opens the menu under the button's drop-down, or at the window's corner while the button
		/// is on no toolbar.
		/// </summary>
		private void ShowMenuUnderButton(ContextMenu menu, ToolbarDropDownButtonProxy button) {
			// Converts the button's bounds to screen coordinates and then into this window's
			// client area, so the menu opens at the button's bottom-left corner.
			ToolbarDropDownButton current = button.CurrentDropDownButton;
			if (current != null && current.Parent != null) {
				Rectangle onScreen = current.Parent.RectangleToScreen(current.Bounds);
				Rectangle inWindow = this.RectangleToClient(onScreen);
				menu.Show(this, new Point(inWindow.Left, inWindow.Bottom));
			} else {
				menu.Show(this, new Point(0, 0));
			}
		}

		#endregion

		#region Keyboard on the chart

		/// <summary>
		/// The window's key bindings reach the chart through the tool; a letter or digit typed on
		/// the chart starts symbol entry in the toolbar field.
		/// </summary>
		private void AddEvents(ChartTool tool) {
			// Each subscription here has a matching removal in RemoveEvents.
			tool.KeyDownLayerGroup += new KeyLayerGroupHandler(OnLayerGroupKeyDown);
			tool.KeyUpLayerGroup += new KeyLayerGroupHandler(OnLayerGroupKeyUp);
			tool.KeyPressLayerGroup += new KeyPressLayerGroupHandler(OnLayerGroupKeyPress);
			tool.IsLayerGroupInputKeyEvent += new IsLayerGroupInputKeyHandler(OnIsLayerGroupInputKey);
			tool.IsLayerGroupInputCharEvent += new IsLayerGroupInputCharHandler(OnIsLayerGroupInputSymbolChar);
			tool.KeyDownValueScale += new KeyValueScaleHandler(OnValueScaleKeyDown);
			tool.KeyUpValueScale += new KeyValueScaleHandler(OnValueScaleKeyUp);
			tool.KeyPressValueScale += new KeyPressValueScaleHandler(OnValueScaleKeyPress);
			tool.IsValueScaleInputKeyEvent += new IsValueScaleInputKeyHandler(OnIsValueScaleInputKey);
			tool.IsValueScaleInputCharEvent += new IsValueScaleInputCharHandler(OnIsValueScaleInputSymbolChar);
			tool.KeyDownTimeScale += new KeyTimeScaleHandler(OnTimeScaleKeyDown);
			tool.KeyUpTimeScale += new KeyTimeScaleHandler(OnTimeScaleKeyUp);
			tool.KeyPressTimeScale += new KeyPressTimeScaleHandler(OnTimeScaleKeyPress);
			tool.IsTimeScaleInputKeyEvent += new IsTimeScaleInputKeyHandler(OnIsTimeScaleInputKey);
			tool.IsTimeScaleInputCharEvent += new IsTimeScaleInputCharHandler(OnIsTimeScaleInputSymbolChar);
		}

		private void RemoveEvents(ChartTool tool) {
			tool.KeyDownLayerGroup -= new KeyLayerGroupHandler(OnLayerGroupKeyDown);
			tool.KeyUpLayerGroup -= new KeyLayerGroupHandler(OnLayerGroupKeyUp);
			tool.KeyPressLayerGroup -= new KeyPressLayerGroupHandler(OnLayerGroupKeyPress);
			tool.IsLayerGroupInputKeyEvent -= new IsLayerGroupInputKeyHandler(OnIsLayerGroupInputKey);
			tool.IsLayerGroupInputCharEvent -= new IsLayerGroupInputCharHandler(OnIsLayerGroupInputSymbolChar);
			tool.KeyDownValueScale -= new KeyValueScaleHandler(OnValueScaleKeyDown);
			tool.KeyUpValueScale -= new KeyValueScaleHandler(OnValueScaleKeyUp);
			tool.KeyPressValueScale -= new KeyPressValueScaleHandler(OnValueScaleKeyPress);
			tool.IsValueScaleInputKeyEvent -= new IsValueScaleInputKeyHandler(OnIsValueScaleInputKey);
			tool.IsValueScaleInputCharEvent -= new IsValueScaleInputCharHandler(OnIsValueScaleInputSymbolChar);
			tool.KeyDownTimeScale -= new KeyTimeScaleHandler(OnTimeScaleKeyDown);
			tool.KeyUpTimeScale -= new KeyTimeScaleHandler(OnTimeScaleKeyUp);
			tool.KeyPressTimeScale -= new KeyPressTimeScaleHandler(OnTimeScaleKeyPress);
			tool.IsTimeScaleInputKeyEvent -= new IsTimeScaleInputKeyHandler(OnIsTimeScaleInputKey);
			tool.IsTimeScaleInputCharEvent -= new IsTimeScaleInputCharHandler(OnIsTimeScaleInputSymbolChar);
		}

		/// <summary>
		/// Characters that begin a symbol or an expression.
		/// </summary>
		private static bool IsSymbolStartChar(char c) {
			// Examples: 'A', '5' and '=' start symbol entry, while ' ' and '+' do not.
			return char.IsLetterOrDigit(c) || c == '=' || c == '$' || c == '#' || c == '@' || c == '.';
		}

		private void ProcessKeyDown(KeyEventArgs e) {
			// An event already handled elsewhere is left alone.
			if (!e.Handled && myKbdMapper != null && myKbdMapper.ProcessKeyDown(e.KeyData)) {
				e.Handled = true;
			}
		}

		private void ProcessKeyUp(KeyEventArgs e) {
			if (!e.Handled && myKbdMapper != null && myKbdMapper.ProcessKeyUp(e.KeyData)) {
				e.Handled = true;
			}
		}

		/// <summary>
		/// A bound character runs its action; a symbol character goes to the symbol field, which
		/// Escape leaves again for the component remembered by the caller.
		/// </summary>
		private bool ProcessKeyPress(KeyPressEventArgs e) {
			if (e.Handled) {
				return false;
			}
			// Bound characters take precedence: a symbol start character that is also bound runs
			// its action instead of starting entry.
			if (myKbdMapper != null && myKbdMapper.ProcessKeyPress(e.KeyChar)) {
				e.Handled = true;
				return true;
			}
			if (IsSymbolStartChar(e.KeyChar) && mySymbolEntryField != null) {
				// ForceKey hands the first typed character to the field after focus moves, so it
				// is not lost.
				mySymbolEntryField.Focus();
				mySymbolEntryField.ForceKey(e.KeyChar);
				e.Handled = true;
				return true;
			}
			return false;
		}

		private bool IsInputKey(Keys key) {
			return myKbdMapper != null && myKbdMapper.IsInputKey(key);
		}

		private bool IsInputSymbolChar(char c) {
			return (myKbdMapper != null && myKbdMapper.IsInputChar(c)) || IsSymbolStartChar(c);
		}

		private void OnLayerGroupKeyDown(LayerGroup layerGroup, KeyEventArgs e) { ProcessKeyDown(e); }
		private void OnLayerGroupKeyUp(LayerGroup layerGroup, KeyEventArgs e) { ProcessKeyUp(e); }
		/// <summary>
		/// The pressed component is remembered only when the press was consumed.
		/// </summary>
		private void OnLayerGroupKeyPress(LayerGroup layerGroup, KeyPressEventArgs e) {
			if (ProcessKeyPress(e)) {
				myLGroup = layerGroup;
			}
		}
		private void OnIsLayerGroupInputKey(LayerGroup layerGroup, Keys key, ref IsInputKeyData isInputKey) {
			if (IsInputKey(key)) {
				isInputKey.Set();
			}
		}
		private void OnIsLayerGroupInputSymbolChar(LayerGroup layerGroup, char c, ref IsInputKeyData isInputKey) {
			if (IsInputSymbolChar(c)) {
				isInputKey.Set();
			}
		}

		private void OnValueScaleKeyDown(ValueScale valueScale, KeyEventArgs e) { ProcessKeyDown(e); }
		private void OnValueScaleKeyUp(ValueScale valueScale, KeyEventArgs e) { ProcessKeyUp(e); }
		private void OnValueScaleKeyPress(ValueScale valueScale, KeyPressEventArgs e) {
			if (ProcessKeyPress(e)) {
				myVScale = valueScale;
			}
		}
		private void OnIsValueScaleInputKey(ValueScale valueScale, Keys key, ref IsInputKeyData isInputKey) {
			if (IsInputKey(key)) {
				isInputKey.Set();
			}
		}
		private void OnIsValueScaleInputSymbolChar(ValueScale valueScale, char c, ref IsInputKeyData isInputKey) {
			if (IsInputSymbolChar(c)) {
				isInputKey.Set();
			}
		}

		private void OnTimeScaleKeyDown(TimeScale timeScale, KeyEventArgs e) { ProcessKeyDown(e); }
		private void OnTimeScaleKeyUp(TimeScale timeScale, KeyEventArgs e) { ProcessKeyUp(e); }
		private void OnTimeScaleKeyPress(TimeScale timeScale, KeyPressEventArgs e) {
			if (ProcessKeyPress(e)) {
				myTScale = timeScale;
			}
		}
		private void OnIsTimeScaleInputKey(TimeScale timeScale, Keys key, ref IsInputKeyData isInputKey) {
			if (IsInputKey(key)) {
				isInputKey.Set();
			}
		}
		private void OnIsTimeScaleInputSymbolChar(TimeScale timeScale, char c, ref IsInputKeyData isInputKey) {
			if (IsInputSymbolChar(c)) {
				isInputKey.Set();
			}
		}

		#endregion

		#region Tracking

		/// <summary>
		/// Stores the mode and starts it on every tab. Global creates the shared data on first use
		/// and reuses it afterwards, and any other value leaves the tools unchanged.
		/// </summary>
		public void InitDefaultTracking(DefaultTracking defaultTracking) {
			myDefaultTracking = defaultTracking;
			switch (defaultTracking) {
				case DefaultTracking.DataOnly:
					StartDataInfoOnlyTracking();
					break;
				case DefaultTracking.Bar:
					StartBarTracking();
					break;
				case DefaultTracking.Cross:
					StartSimpleTracking();
					break;
				case DefaultTracking.Sticky:
					StartStickyTracking();
					break;
				case DefaultTracking.Global:
					if (ourGlobalData == null) {
						ourGlobalData = new DataInfoToolData();
					}
					StartPageWideTracking(ourGlobalData);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// The tracking choices, the one in use checked.
		/// </summary>
		private void FillTrackingMenu(Menu.MenuItemCollection menuItems) {
			// The checks are read from the selected chart's tool. No DataInfoTool means no
			// tracking, and sticky and page-wide tools are told apart by CreatorType.
			ChartTool tool = myChartControl.Chart.ChartTool;
			DataInfoTool infoTool = tool as DataInfoTool;
			AddTrackingItem(menuItems, "No Tracking", new EventHandler(OnNoTrackingChosen), infoTool == null);
			AddTrackingItem(menuItems, "Data Only", new EventHandler(OnDataInfoOnlyTracking),
				infoTool != null && !infoTool.IsSticky && infoTool.Mode == DataInfoMode.None);
			AddTrackingItem(menuItems, "Bar Tracking", new EventHandler(OnBarTracking),
				infoTool != null && !infoTool.IsSticky && infoTool.Mode == DataInfoMode.Bar);
			AddTrackingItem(menuItems, "Cross Tracking", new EventHandler(OnSimpleTracking),
				infoTool != null && !infoTool.IsSticky && infoTool.Mode == DataInfoMode.All);
			AddTrackingItem(menuItems, "Sticky Tracking", new EventHandler(OnStickyTracking),
				infoTool != null && infoTool.IsSticky && !IsGlobalTracking(tool));
			AddTrackingItem(menuItems, "Page-Wide Tracking", new EventHandler(OnGlobalTracking), IsGlobalTracking(tool));
		}

		private static void AddTrackingItem(Menu.MenuItemCollection menuItems, string text, EventHandler handler, bool isChecked) {
			MenuItem item = new MenuItemWithErrorHandling(text, handler);
			item.RadioCheck = true;
			item.Checked = isChecked;
			menuItems.Add(item);
		}

		private bool IsGlobalTracking(ChartTool tool) {
			return tool != null && tool.CreatorType == typeof(PageWideTrackingToolTemplate);
		}

		/// <summary>
		/// Without a parent only this window runs f. Otherwise f's method is invoked on every
		/// visible, undisposed ChartWindow sibling, this one included, so f must be a parameterless
		/// instance method of ChartWindow.
		/// </summary>
		private void CallForAllPeerCharts(VoidFunction f) {
			if (this.Parent == null) {
				f();
				return;
			}
			foreach (Control c in this.Parent.Controls) {
				ChartWindow peer = c as ChartWindow;
				if (peer != null && peer.Visible && !peer.IsDisposed) {
					f.Method.Invoke(peer, null);
				}
			}
		}

		/// <summary>
		/// Each tab gets its own data and a DataInfoTool that falls back to a SelectionTool. Its
		/// end callback, OnNoTracking, stops tracking in all peers.
		/// </summary>
		private void StartTracking(DataInfoMode mode) {
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				chartControl.Chart.ChartTool = new DataInfoTool(chartControl.Chart, new DataInfoToolData(), false, false, true,
					new VoidFunction(OnNoTracking), mode, new SelectionTool(chartControl.Chart), true);
				// Tells the new tool that its window is active.
				chartControl.Chart.ChartTool.OnContainerWindowActivated();
			}
		}

		private void StartSimpleTracking() { StartTracking(DataInfoMode.All); }
		private void StartBarTracking() { StartTracking(DataInfoMode.Bar); }
		private void StartDataInfoOnlyTracking() { StartTracking(DataInfoMode.None); }

		private void OnSimpleTracking(object sender, EventArgs args) {
			CallForAllPeerCharts(new VoidFunction(StartSimpleTracking));
		}

		private void OnBarTracking(object sender, EventArgs args) {
			CallForAllPeerCharts(new VoidFunction(StartBarTracking));
		}

		private void OnDataInfoOnlyTracking(object sender, EventArgs args) {
			CallForAllPeerCharts(new VoidFunction(StartDataInfoOnlyTracking));
		}

		private void StartStickyTracking() {
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				// Sticky tools fall back to a scaling tool. They end by putting a selection tool
				// back on the selected tab only.
				DataInfoTool tool = new DataInfoTool(chartControl.Chart, new DataInfoToolData(), true, false, false,
					new VoidFunction(SetSelectionTool), DataInfoMode.All, new ChartScalingTool(chartControl.Chart), false);
				tool.CreatorType = typeof(StickyTrackingToolTemplate);
				chartControl.Chart.ChartTool = tool;
			}
		}

		private void OnStickyTracking(object sender, EventArgs args) {
			CallForAllPeerCharts(new VoidFunction(StartStickyTracking));
		}

		/// <summary>
		/// Ends the tracking of every tab of every chart window.
		/// </summary>
		private void OnNoTracking() {
			// Runs StopTracking in every peer, so ending tracking in one window ends it in all of
			// them.
			CallForAllPeerCharts(new VoidFunction(StopTracking));
		}

		private void OnNoTrackingChosen(object sender, EventArgs args) {
			OnNoTracking();
		}

		private void SetSelectionTool() {
			SetSelectionTool(myChartControl);
		}

		/// <summary>
		/// CreatorType records the kind of tool, which IsGlobalTracking and the tracking menu read
		/// back.
		/// </summary>
		private void SetSelectionTool(ChartControl chartControl) {
			SelectionTool selectionTool = new SelectionTool(chartControl.Chart);
			selectionTool.CreatorType = typeof(SelectionToolTemplate);
			chartControl.Chart.ChartTool = selectionTool;
		}

		private void SetSelectionToolInAllTabs() {
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				SetSelectionTool(((ChartTabPage) myTabs.TabPages[i]).ChartControl);
			}
		}

		/// <summary>
		/// Only tabs that run a DataInfoTool change, and any other tool is left alone.
		/// </summary>
		private void StopTracking() {
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				if (chartControl.Chart.ChartTool is DataInfoTool) {
					SetSelectionTool(chartControl);
				}
			}
		}

		/// <summary>
		/// Stops the tracking of the other chart windows, so that this one can take it over
		/// without the windows calling each other in a loop.
		/// </summary>
		private void TurnOffTrackingInAllOtherPeers() {
			// Skips this window and any hidden or disposed peer.
			if (this.Parent == null || this.Parent.Controls == null) {
				return;
			}
			foreach (Control c in this.Parent.Controls) {
				ChartWindow peer = c as ChartWindow;
				if (peer != null && peer != this && peer.Visible && !peer.IsDisposed) {
					peer.StopTracking();
				}
			}
		}

		/// <summary>
		/// One cursor for all visible chart windows: they share one set of tracking data.
		/// </summary>
		private void OnGlobalTracking(object sender, EventArgs args) {
			// A new shared data object every time, so an earlier page-wide session never mixes
			// with this one.
			ourGlobalData = new DataInfoToolData();
			if (this.Parent == null) {
				StartPageWideTracking(ourGlobalData);
				return;
			}
			foreach (Control c in this.Parent.Controls) {
				ChartWindow peer = c as ChartWindow;
				if (peer != null && peer.Visible && !peer.IsDisposed) {
					peer.StartPageWideTracking(ourGlobalData);
				}
			}
		}

		public void StartPageWideTracking(DataInfoToolData sharedData) {
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				// All tabs share sharedData. Ending the tool calls SetSelectionToolInAllTabs.
				DataInfoTool tool = new DataInfoTool(chartControl.Chart, sharedData, true, true, false,
					new VoidFunction(SetSelectionToolInAllTabs), DataInfoMode.All, new ChartScalingTool(chartControl.Chart), false);
				tool.CreatorType = typeof(PageWideTrackingToolTemplate);
				chartControl.Chart.ChartTool = tool;
			}
		}

		public void StopPageWideTracking() {
			// The flag stays set for the whole swap, and the finally clears it even if a tool
			// change throws.
			myInStopPageWideTracking = true;
			try {
				for (int i = 0; i < myTabs.TabPages.Count; i++) {
					ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
					// This overload receives the chart's existing selection manager, unlike
					// SetSelectionTool.
					SelectionTool selectionTool = new SelectionTool(chartControl.Chart.SelectionManager, chartControl.Chart);
					selectionTool.CreatorType = typeof(SelectionToolTemplate);
					chartControl.Chart.ChartTool = selectionTool;
				}
			} finally {
				myInStopPageWideTracking = false;
			}
		}

		#endregion

		#region Symbols, studies and properties

		/// <summary>
		/// Walks the DOM tree down from the selected chart.
		/// </summary>
		private ReplacableSymbolDomObject[] FindReplacableSymbolDomObjects() {
			ArrayList found = new ArrayList();
			FindReplacableSymbolDomObjects(found, myChartControl.Chart);
			return (ReplacableSymbolDomObject[]) found.ToArray(typeof(ReplacableSymbolDomObject));
		}

		private void FindReplacableSymbolDomObjects(ArrayList found, DomObject target) {
			// The Contains check keeps an object reached twice from being listed twice.
			if (target is ReplacableSymbolDomObject && !found.Contains(target)) {
				found.Add(target);
			}
			if (target is DomObjectContainer) {
				SimpleDomObjectCollection collection = new SimpleDomObjectCollection();
				((DomObjectContainer) target).GetDomSubObjects(collection);
				foreach (DomObject o in collection.SubObjects) {
					FindReplacableSymbolDomObjects(found, o);
				}
			}
		}

		/// <summary>
		/// Keeps the objects whose SymbolName equals symbol, in their original order.
		/// </summary>
		private ReplacableSymbolDomObject[] FilterObjectsBySymbol(ReplacableSymbolDomObject[] objects, SymbolName symbol) {
			ArrayList matching = new ArrayList();
			foreach (ReplacableSymbolDomObject o in objects) {
				if (o.SymbolName == symbol) {
					matching.Add(o);
				}
			}
			return (ReplacableSymbolDomObject[]) matching.ToArray(typeof(ReplacableSymbolDomObject));
		}

		/// <summary>
		/// Most recent first, each name once, at most RecentStudiesHistory names.
		/// </summary>
		private static void AddNameToRecentStudies(string name) {
			// Example: with [B, A], adding A gives [A, B]. Adding a 101st distinct name drops the
			// oldest one.
			if (ourRecentStudies.Contains(name)) {
				ourRecentStudies.Remove(name);
			}
			ourRecentStudies.Insert(0, name);
			if (ourRecentStudies.Count > RecentStudiesHistory) {
				ourRecentStudies.RemoveAt(RecentStudiesHistory);
			}
		}

		/// <summary>
		/// Colours and flags are read from the selected tab only.
		/// </summary>
		public ChartsProperties GetProperties() {
			ChartsProperties properties = new ChartsProperties();
			properties.GetFromChartColors(myChartControl.ChartColors);
			properties.ShowingTabs = ShowingTabs;
			properties.ShowSymbolDescriptions = myChartControl.Chart.ShowSymbolDescriptions;
			properties.SimpleStudyHeaders = myChartControl.Chart.AbbreviateHeaderText;
			return properties;
		}

		/// <summary>
		/// Puts the settings on every tab; false, with nothing changed, when the window has them
		/// already.
		/// </summary>
		public bool SetProperties(ChartsProperties properties) {
			// Compared against the selected tab's values only, so when that tab already matches,
			// other tabs are left as they are.
			if (GetProperties().Equals(properties)) {
				return false;
			}
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				properties.SetToChartColors(chartControl.ChartColors);
				chartControl.Chart.ShowingHeaders = properties.ShowingHeaders;
				chartControl.Chart.ShowSymbolDescriptions = properties.ShowSymbolDescriptions;
				chartControl.Chart.AbbreviateHeaderText = properties.SimpleStudyHeaders;
				// Invalidate(true) repaints the child controls as well.
				chartControl.Invalidate(true);
			}
			ShowingTabs = properties.ShowingTabs;
			return true;
		}

		public bool ApplyProperties(ChartsProperties properties) {
			return SetProperties(properties);
		}

		#endregion

		#region Templates

		/// <summary>
		/// Builds a chart control from the template's aggregation and chart, with this window's
		/// kit.
		/// </summary>
		internal ChartControl CreateChartControlFromUserTemplate(UserTemplate template) {
			// A template has two parts: XML starting with ChartPageData (the aggregation, then the
			// chart) and a serialized object graph. The graph is deserialized first and passed to
			// the chart reader as shared objects looked up by id.
			IDictionary context = myChartControl.Chart.CreateContext();
			XmlTextReader reader = new XmlTextReader(new StringReader(template.HierarchicalPart));
			// No external resources are resolved from the template XML.
			reader.XmlResolver = null;
			Param.Check(reader.Read());
			using (XmlReadBlock block = new XmlReadBlock(reader, "ChartPageData")) {
				Aggregation aggregation = new Aggregation(reader);
				MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(template.GraphPart));
				System.Runtime.Serialization.IFormatter formatter = new DalleZo.Serialization.CleanXml.CleanXmlFormatter();
				System.Runtime.Serialization.ISurrogateSelector eventsSelector = new NonSerializedEventsSurrogateSelector();
				System.Runtime.Serialization.ISurrogateSelector refCountedSelector = new RefCountedSurrogateSelector();
				// Reference-counted surrogates are consulted first, then the selector for
				// non-serialized events chained behind them.
				refCountedSelector.ChainSelector(eventsSelector);
				formatter.SurrogateSelector = refCountedSelector;
				SimpleTimeSeriesProperties properties = new SimpleTimeSeriesProperties(aggregation);
				// The context carries the new properties under the key "TimeSeriesProperties".
				context["TimeSeriesProperties"] = properties;
				formatter.Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All, context);
				object[] graphs = (object[]) formatter.Deserialize(stream);
				stream.Close();
				IdToObjectMap map = new ObjectToIdAndBackMapImpl(graphs);
				ChartControl chartControl = new ChartControl(myKit, reader, map, properties);
				// The formatter is handed back to the undo buffer once the chart has been read.
				UndoBuffer.Get.ReturnReadFormatter(formatter);
				chartControl.Dock = DockStyle.Fill;
				return chartControl;
			}
		}

		/// <summary>
		/// Stores the selected tab's aggregation and chart, with a small preview, as a user
		/// template. Symbols named placeholderSymbolName are stored as placeholders, which a chart
		/// made from the template asks to be filled in.
		/// </summary>
		public void SaveCurrentWindowAsTemplate(string templateName, string placeholderSymbolName) {
			// Matching symbols point at a placeholder source only while serializing. The finally
			// puts each original back and releases the references, even if serialization throws.
			DalleZo.Avalanche.Charts.Chart chart = myChartControl.Chart;
			ArrayList placeholderIdentities = new ArrayList();
			ArrayList originalSources = new ArrayList();
			if (placeholderSymbolName != null) {
				foreach (Pane pane in chart.Panes) {
					foreach (Layer layer in pane.LayerGroup.Layers) {
						foreach (LayerObject lo in layer.LayerObjects) {
							Symbol symbol = lo as Symbol;
							// Placeholders and symbols whose normalized name differs from
							// placeholderSymbolName are skipped.
							if (symbol != null && !symbol.IsPlaceholder && symbol.SymbolName.Normalized == placeholderSymbolName) {
								ChartDataSourceProxy identity = symbol.GetImbuedIdentity();
								originalSources.Add(identity.GetInner());
								identity.SetTo(new PlaceholderChartDataSource(myKit, chart.TimeSeriesProperties));
								placeholderIdentities.Add(identity);
							}
						}
					}
				}
			}
			SerializedSaveable page;
			try {
				page = SaveableSerializer.Serialize(new Saveable[] { chart.TimeSeriesProperties.Aggregation, chart }, "ChartPageData");
			} finally {
				for (int i = 0; i < placeholderIdentities.Count; i++) {
					ChartDataSourceProxy identity = (ChartDataSourceProxy) placeholderIdentities[i];
					DalleZo.Avalanche.Charts.ChartDataSource original = (DalleZo.Avalanche.Charts.ChartDataSource) originalSources[i];
					identity.SetTo(original);
					original.DecrementRefCount();
					identity.DecrementRefCount();
				}
			}
			UserTemplate template = new UserTemplate(page.HierarchicalPart, page.GraphPart, GenerateThumbnailImage());
			// Replacing an existing name is one composite undo step: delete, then add.
			if (ChartsTemplate.UserTemplates.ContainsKey(templateName)) {
				UndoBuffer.Get.BeginCompositeAction("Replace Charts Template");
				UndoBuffer.Get.Execute(new ChartsTemplate.DeleteTemplateAction(templateName));
				UndoBuffer.Get.Execute(new ChartsTemplate.AddTemplateAction(templateName, template));
				UndoBuffer.Get.EndCompositeAction();
			} else {
				UndoBuffer.Get.Execute(new ChartsTemplate.AddTemplateAction(templateName, template));
			}
		}

		/// <summary>
		/// A square snapshot of the selected chart scaled into 128 by 128 pixels.
		/// </summary>
		private Bitmap GenerateThumbnailImage() {
			// The chart is resized to a square, captured, then given back its size, all while
			// layout is suspended.
			ChartControl chartControl = myChartControl;
			SuspendLayout();
			Size originalSize = chartControl.Size;
			// Example: a width of 900 gives a 400 by 400 capture, and a width of 250 gives 250 by
			// 250.
			int side = Math.Min(Math.Max(chartControl.Width, 1), 400);
			chartControl.Size = new Size(side, side);
			Bitmap snapshot = DalleZo.Windows.Forms.Utility.FormBitmap.GetClientArea(chartControl);
			chartControl.Size = originalSize;
			ResumeLayout(false);

			Bitmap thumbnail = new Bitmap(128, 128);
			using (Graphics g = Graphics.FromImage(thumbnail)) {
				g.InterpolationMode = InterpolationMode.High;
				// A transparent background shows wherever the scaled image does not fill the
				// square.
				g.Clear(Color.FromArgb(0, Color.White));
				int width = 128;
				int height = 128;
				// Keeps the aspect ratio. For example, a 400 by 200 snapshot becomes 128 by 64,
				// drawn at y 32.
				if (snapshot.Height > snapshot.Width) {
					width = Math.Max(1, Math.Min(128, height * snapshot.Width / snapshot.Height));
				} else {
					height = Math.Max(1, Math.Min(128, width * snapshot.Height / snapshot.Width));
				}
				g.DrawImage(snapshot, (128 - width) / 2, (128 - height) / 2, width, height);
			}
			snapshot.Dispose();
			return thumbnail;
		}

		/// <summary>
		/// Puts the named user template on the selected tab, as one undoable step.
		/// </summary>
		public void ApplyTemplate(string templateName) {
			// Undoable as a whole through ApplyTemplateToCurrentTabAction.
			UndoBuffer.Get.Execute(new ApplyTemplateToCurrentTabAction(this, templateName));
		}

		/// <summary>
		/// A window opened from a template starts with it, outside the undo history.
		/// </summary>
		public void ApplyTemplateToNewWindow(string templateName) {
			// A name whose entry is not a UserTemplate does nothing.
			UserTemplate template = ChartsTemplate.UserTemplates[templateName] as UserTemplate;
			if (template != null) {
				ReplaceCurrentWithChartControl(CreateChartControlFromUserTemplate(template));
				UpdateToolbarAndMenuEnablements();
			}
		}

		#endregion

		#region Workspace, DOM and printing

		/// <summary>
		/// Once in a workspace the first pane is selected, after the current message.
		/// </summary>
		public void AddedToWorkspace() {
			MessageQueuePoster.Post(new VoidFunction(SelectFirstLayerGroupLater));
		}

		/// <summary>
		/// Keys are "Chart0", "Chart1" and so on, by tab position.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection) {
			for (int i = 0; i < myTabs.TabPages.Count; i++) {
				collection.Add("Chart" + i, ((ChartTabPage) myTabs.TabPages[i]).ChartControl.Chart);
			}
		}

		public bool HasDataToPrint(WSPrintFlags wsPrintFlags) {
			// Printing needs a selected page.
			return myChartControl != null;
		}

		/// <summary>
		/// Holds the series, formats and time zones of the selected chart's sources for the
		/// print, so that every page comes from the same data.
		/// </summary>
		public void CreateSnapshot(WSPrintFlags wsPrintFlags) {
			// Any earlier snapshot is dropped first. The four arrays stay index-aligned, with one
			// entry per data source in pane, layer and object order.
			DropSnapshot();
			ArrayList statuses = new ArrayList();
			ArrayList series = new ArrayList();
			ArrayList offsets = new ArrayList();
			ArrayList formats = new ArrayList();
			foreach (Pane pane in myChartControl.Chart.Panes) {
				foreach (Layer layer in pane.LayerGroup.Layers) {
					foreach (LayerObject lo in layer.LayerObjects) {
						ChartDataSourceProvider provider = lo as ChartDataSourceProvider;
						if (provider == null) {
							continue;
						}
						ChartDataSourceProxy identity = provider.GetImbuedIdentity();
						TimeSeries ts = identity.GetTimeSeries();
						LiveFormatDef format = identity.GetFormatDef();
						TimeZoneOffset offset = identity.GetTimeZoneOffset();
						// The proxy is released once its series, format and offset have been
						// taken. Those three are released in DropSnapshot.
						identity.DecrementRefCount();
						CompositeStatus status = new CompositeStatus();
						status.Add(ts, format, offset);
						statuses.Add(status);
						series.Add(ts);
						formats.Add(format);
						offsets.Add(offset);
					}
				}
			}
			myPrintingCompositeStatuses = (CompositeStatus[]) statuses.ToArray(typeof(CompositeStatus));
			myPrintingTimeSeries = (TimeSeries[]) series.ToArray(typeof(TimeSeries));
			myPrintingLiveFormatDefs = (LiveFormatDef[]) formats.ToArray(typeof(LiveFormatDef));
			myPrintingTimeZoneOffsets = (TimeZoneOffset[]) offsets.ToArray(typeof(TimeZoneOffset));
		}

		public void DropSnapshot() {
			// Nothing held means nothing to release, so a second call does nothing.
			if (myPrintingTimeSeries == null) {
				return;
			}
			for (int i = 0; i < myPrintingTimeSeries.Length; i++) {
				myPrintingCompositeStatuses[i].RemoveAll();
				myPrintingTimeSeries[i].DecrementRefCount();
				myPrintingLiveFormatDefs[i].DecrementRefCount();
				myPrintingTimeZoneOffsets[i].DecrementRefCount();
			}
			myPrintingCompositeStatuses = null;
			myPrintingTimeSeries = null;
			myPrintingLiveFormatDefs = null;
			myPrintingTimeZoneOffsets = null;
		}

		public void BeginPrint(WSPrintEventArgs e) {
		}

		/// <summary>
		/// The selected chart on one page: laid out anew in the page's margins and drawn component
		/// by component.
		/// </summary>
		public void PrintPage(WSPrintPageEventArgs e) {
			// Lays the chart out for the margin rectangle at printer DPI and draws it. Each
			// visible component is then drawn, translated to its absolute position and clipped to
			// its bounds. The print is always a single page.
			DalleZo.Avalanche.Charts.Chart chart = myChartControl.Chart;
			Graphics g = e.Graphics;
			Rectangle margins = e.MarginBounds;
			PrintRenderingContext context = new PrintRenderingContext(g.DpiX, g.DpiY, margins);
			context.IsForcedBW = e.IsForcedBW;
			context.SetBounds(chart, 0, 0, margins.Width, margins.Height);
			context.SetVisible(chart, true);
			chart.DoLayoutWithChildren(g, context);

			// The graphics state is saved and restored around each transform and clip, so none of
			// them carries over to the next drawing.
			GraphicsState state = g.Save();
			g.TranslateTransform(margins.X, margins.Y);
			g.SetClip(new Rectangle(0, 0, margins.Width, margins.Height));
			chart.Render(g, context);
			g.Restore(state);

			foreach (ChartingComponent component in chart.GetAllChartingComponents()) {
				if (!context.IsVisible(component)) {
					continue;
				}
				Rectangle bounds = context.GetAbsolutePosition(component);
				state = g.Save();
				g.TranslateTransform(margins.X + bounds.X, margins.Y + bounds.Y);
				g.SetClip(new Rectangle(0, 0, bounds.Width, bounds.Height));
				component.Render(g, context);
				g.Restore(state);
			}
			e.HasMorePages = false;
		}

		public void EndPrint(WSPrintEventArgs e) {
		}

		/// <summary>
		/// The window's caption on the left, the tab's title on the right.
		/// </summary>
		public string PrintHeaderText(PrintHeaderTextPosition position) {
			switch (position) {
				case PrintHeaderTextPosition.Left:
					return Caption;
				case PrintHeaderTextPosition.Right:
					// An empty string is returned when no tab is selected.
					return myTabs.SelectedTab == null ? "" : myTabs.SelectedTab.Title;
				default:
					return "";
			}
		}

		#endregion

		#endregion

	}
}
