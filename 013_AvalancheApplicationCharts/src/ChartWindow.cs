using System;
using System.IO;


using System.Collections;
using System.Collections.Specialized;



using System.Timers;

using System.Drawing;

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
		private const int RecentStudiesHistory = 100;

		private DalleZo.Avalanche.ErgonomicName myCaptionErgonomicName;

		private LocalKeyboardMapper myKbdMapper;

		private static KeyboardActionRecord[] ourKeyBindingList;
		private static string ourContextName;

		// Next three are NonSerialized because we don't want it deep-copied.
		[NonSerialized]
		private ValueScale myVScale;
		[NonSerialized]
		private TimeScale myTScale;
		[NonSerialized]
		private DalleZo.Avalanche.Charts.LayerGroup myLGroup;

		private System.Windows.Forms.MenuItem myViewMenuItem;
		private System.Windows.Forms.MenuItem myPropertiesMenuItem;
		private CategorizedMenuItem myDeleteObjectMenuItem;
		private CategorizedMenuItem myCopyMenuItem;
		private CategorizedMenuItem myCutMenuItem;
		private CategorizedMenuItem myPasteMenuItem;
		private MenuItem myStudyMenu = new MenuItem("Study", new MenuItem[] {new MenuItem("None")});
		private MenuItem mySeasonalMenu = new MenuItem("Seasonal", new MenuItem[] {new MenuItem("None")});
		private MenuItem myTimeTemplatesMenuItem = new MenuItem("Time Templates", new MenuItem[] {new MenuItem("None")});
		private System.Windows.Forms.MenuItem myBringToFrontMenuItem;
		private System.Windows.Forms.MenuItem myChangeLineWidthMenuItem;
		private System.Windows.Forms.MenuItem myChangeLineStyleMenuItem;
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

		private System.Windows.Forms.MenuItem myShowChartTabsContextMenuItem;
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

		private bool mySubscribedToACEvents;
		private Crownwood.Magic.Controls.TabControl myTabs;
		private int myNewTabCounter;
		private int myPrevSelectedTabIndex;
		private bool myTabSelectionChangesSuspended;

		#endregion

		public ChartWindow(DalleZo.Avalanche.KitSupport.Kit kit, ChartTabData chartTabData) {
			this.Caption = "Chart";
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.myKit = kit;

			InitTabControl();

			// init ShowingTabs from persisted data
			ShowingTabs = chartTabData.TabChartControls[0].ChartColors.ShowingTabs;

			// Initialize ChartControls and Names from chartTabData
			for(int i=0; i<chartTabData.TabChartControls.Length; i++) {
				// TabNames is indexed in step with TabChartControls and must be at least as long.
				ChartControl cc = chartTabData.TabChartControls[i];
				string name = chartTabData.TabNames[i];

				cc.Dock = DockStyle.Fill;

				// Make sure layergroup is selected
				cc.Chart.SelectFirstLayerGroup();

				CreateAndAddPageWithChartControl(name, cc);
			}

			// This subscription is removed in Dispose; a window that is not disposed stays
			// reachable from the manager's singleton.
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
			// This creates the first instance of layer chooser even if
			// the charts were deserialized.
			SelectTabPage(chartTabData.SelectedTab, -1);

			// Have to do this now to pick up the temporary DrawLineTool that creates
			// the toolbar.  This way the various pop-up modes for symbol entry work.
			myTabs.SelectionChanged += new EventHandler(OnTabsSelectionChanged);
			SetSelectionToolInAllTabs();

			InitKeys();
		}

		public ChartWindow(DalleZo.Avalanche.KitSupport.Kit kit, XmlReader reader,
					   DalleZo.Avalanche.Utility.IdToObjectMap sharedObjects,
					   DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties props) {
			this.Caption = "Chart";
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			// declared here so it can be used after the try block
			int selectedTab = 0;
			XmlReadBlock myElement = new XmlReadBlock(reader,"ChartWindow");
			try {
				// The version attribute picks the layout that follows: 1–4 are accepted, only 2
				// carries a TrackingCursor element, only versions below 3 carry data-window
				// elements, and only 3 holds a single chart with no per-tab wrapper.
				int version = int.Parse(myElement.GetAttribute("Version"));

				Param.Check(version == 1 || version == 2 || version == 3 || version == 4);

				// Discard useless stuff
				if (version == 2) {
					// The element is read only to move the reader past it; its value is not kept.
					XmlUtils.ReadAttributeOnlyElement(reader,"TrackingCursor");			
				} // if (version == 2)

				if (version < 3) {
					// These values are read so the reader advances past the old data-window
					// elements; the results are not stored, so nothing in the window depends on
					// them.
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

				InitTabControl();

				if (version == 3) {
					// Version 3 stores one chart directly, built with the shared properties passed
					// by the caller, so the window ends up with exactly one untitled tab and
					// selectedTab stays 0.
					ChartControl newChart = new ChartControl(kit,reader,sharedObjects,props);
					newChart.Dock = DockStyle.Fill;

					// Make sure layergroup is selected
					newChart.Chart.SelectFirstLayerGroup();

					// this tab title should be greyed because this is not the
					// first page added.
					CreateAndAddPageWithChartControl(newChart);

				} else {

					// Versions 1, 2 and 4 list NumTabs ChartTab elements in order; SelectedTab is
					// applied only after the menus and toolbars exist.
					int numTabs = int.Parse(myElement.GetAttribute("NumTabs"));
					selectedTab = int.Parse(myElement.GetAttribute("SelectedTab"));

					for(int i=0; i<numTabs; i++) {

						// Disposing the block in the finally closes the ChartTab element even when
						// the chart fails to load, so the reader is not left inside the element.
						XmlReadBlock tabElement = new XmlReadBlock(reader,"ChartTab");
						try {
							string name = tabElement.GetAttribute("Title");

							// Read in the global aggregation for this tab
							// This must be done because the ChartControl constructor
							// fires a selection changed event, which ends up
							// asking for the aggregation of the chart (ie, this global
							// aggregation)

							DalleZo.Avalanche.TimeSeriesSuite.Aggregation newGlobalAggregation = new DalleZo.Avalanche.TimeSeriesSuite.Aggregation(reader);
							// Each tab gets its own properties object wrapping its own
							// aggregation, so tabs do not share one aggregation.
							DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties newGlobalProps = new DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties(newGlobalAggregation);

							// The aggregation must be read before this call because it comes first
							// in the element and the constructor reads the chart that follows it.
							ChartControl newChart = new ChartControl(kit,reader,sharedObjects,newGlobalProps);

							newChart.Dock = DockStyle.Fill;

							// Make sure layergroup is selected
							newChart.Chart.SelectFirstLayerGroup();

							// this tab title should be greyed because this is not the
							// first page added.
							CreateAndAddPageWithChartControl(name,newChart);

						} finally {
							tabElement.Dispose();
						}
					} // for numtabs
				} // if-els
			} finally {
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

		private void InitCaptionEvents() {
			InitCaptionEvents(myChartControl.Chart);
		}

		private void InitCaptionEvents(DalleZo.Avalanche.Charts.Chart chart) {
			// Every handler added here has a matching removal in CleanupCaptionEventsAndData;
			// adding twice for the same chart would update the caption twice per change.
			chart.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
		}

		private void CleanupCaptionEventsAndData() {
			CleanupCaptionEventsAndData(myChartControl.Chart);
		}
		private void CleanupCaptionEventsAndData(DalleZo.Avalanche.Charts.Chart chart) {
			chart.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
			// Releases the caption name along with the event link, since the caption was built
			// from this chart.
			this.DisposeOfOldErgonomicNameIfItExists();
		}

		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged (e);
			// Only the Change and Add buttons are restyled: Change is bold when enabled, and Add
			// is bold only when it is enabled and Change is not, so at most one of them is bold. A
			// new Font is made only when the weight or the base font differs, which avoids making
			// fonts on every change.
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
			// The caption is rebuilt later through the message queue instead of inside the
			// property-change notification; the later call checks IsDisposed because the window
			// may close in between.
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
		private void CreateCaption(DalleZo.Avalanche.Charts.Chart chart) {
			DalleZo.Avalanche.Utility.CompoundErgonomicName name = new DalleZo.Avalanche.Utility.CompoundErgonomicName();
			// The caption starts with the aggregation text and a space, then lists the data
			// sources comma-separated in pane, layer and object order; for example, with two
			// sources A and B it reads "<aggregation> A, B".
			name.Append(chart.TimeSeriesProperties.Aggregation.ToString() + " ");

			bool first = true;
			foreach(DalleZo.Avalanche.Charts.Pane pane in chart.Panes) {
				foreach(DalleZo.Avalanche.Charts.Layer layer in pane.LayerGroup.Layers) {
					foreach(DalleZo.Avalanche.Charts.LayerObject lo in layer.LayerObjects) {
						if (lo is DalleZo.Avalanche.Charts.ChartDataSourceProvider) {
							DalleZo.Avalanche.Charts.ChartDataSourceProvider cds = (DalleZo.Avalanche.Charts.ChartDataSourceProvider) lo;

							// GetImbuedIdentity and GetErgonomicName each hand back a counted
							// reference, so both are decremented once used; the compound name is
							// expected to keep its own references to what is appended.
							DalleZo.Avalanche.Charts.ChartDataSource realCds = cds.GetImbuedIdentity();
							DalleZo.Avalanche.ErgonomicName cdsName = realCds.GetErgonomicName();
							realCds.DecrementRefCount(); realCds = null;

							// The "first" flag puts a separator only between names, never before
							// the first or after the last.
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

			// The old name is released only after the new one is fully built, so an exception
			// above leaves the current caption in place.
			DisposeOfOldErgonomicNameIfItExists();

			myCaptionErgonomicName = name;
			// Listening for changes keeps the caption current when a source's name changes,
			// without rebuilding the whole name.
			myCaptionErgonomicName.ErgonomicNameChanged += new DalleZo.Avalanche.ErgonomicNameChanged(OnCaptionErgonomicNameChanged);

			base.Caption = myCaptionErgonomicName.ShortName;
		}

		private void DisposeOfOldErgonomicNameIfItExists() {
			if (myCaptionErgonomicName != null) {
				// The handler is detached before the reference is dropped so a late change event
				// cannot reach a released name.
				myCaptionErgonomicName.ErgonomicNameChanged -= new DalleZo.Avalanche.ErgonomicNameChanged(OnCaptionErgonomicNameChanged);
				myCaptionErgonomicName.DecrementRefCount();
				myCaptionErgonomicName = null;
			}
		}

		private void OnCaptionErgonomicNameChanged(DalleZo.Avalanche.ErgonomicName n) {
			MessageQueuePoster.Post(new VoidFunction(OnCaptionErgonomicNameChangedLater));
		}

		private void OnCaptionErgonomicNameChangedLater() {
			// A queued update can run after the name was released or the window closed; both cases
			// are skipped.
			if (myCaptionErgonomicName != null && !this.IsDisposed) {
				base.Caption = myCaptionErgonomicName.ShortName;
			}
		}
		#endregion

		#region SaveLoad code






		public ChartTabData GetChartTabData() {

			// The arrays are filled in tab order, so names[i] and controls[i] describe the same
			// tab, matching what the first constructor reads back.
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

		public void Save(XmlWriter writer,
						 DalleZo.Avalanche.Utility.ObjectToIdMap sharedObjects,
						 DalleZo.Utility.Undo.ObjectPathManager pathManager) {

			using (XmlWriteBlock myElement = new XmlWriteBlock(writer, "ChartWindow")) {

				// Always writes version 4: one ChartTab element per tab, each holding an
				// aggregation followed by a chart, which is the order the XML constructor reads
				// back.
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

		public override string[] GetToolbarSlotNames() {
			return new string[] { "Active Plug-in", "Chart Tools", "Drawing Tools" };
		}

		public override LorleZo.IToolbarItemProxy[] GetToolbarItemProxies() {
			return myProxies;
		}

		public Aggregation Aggregation {
			get {
				return myChartControl.Chart.TimeSeriesProperties.Aggregation;
			}
		}

		#endregion

		#region Keyboard

		[NonSerialized]
		private DalleZo.Avalanche.KitSupport.Kit myKit;

		private DalleZo.Avalanche.Utility.CompositeStatus[] myPrintingCompositeStatuses;
		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeries[] myPrintingTimeSeries;
		private DalleZo.Avalanche.TimeZoneOffset[] myPrintingTimeZoneOffsets;
		private DalleZo.Avalanche.LiveFormatDef[] myPrintingLiveFormatDefs;
		private DefaultTracking myDefaultTracking;
		private static DalleZo.Avalanche.Charts.DataInfoToolData ourGlobalData;
		private bool myInStopPageWideTracking;

		private void InitKeys() {
			//Add a keyboard mapper to this plug-in
			if (myKbdMapper==null) {
				myKbdMapper = new LocalKeyboardMapper("Chart");
			}

			// Bindings are static and shared by every chart window; they are created once with the
			// defaults unless settings were already loaded.
			if (ourKeyBindingList==null) {
				ResetSettings();
			}

			//Add Chart Window specific keyboard shortcuts.

			myKbdMapper.DefineAction(ourKeyBindingList[0], new KeyboardShortcutHandler(this.ChooseTickAction));

			myKbdMapper.DefineAction(ourKeyBindingList[1], new KeyboardShortcutHandler(this.DeleteobjectAction));

			myKbdMapper.DefineAction(ourKeyBindingList[2], new KeyboardShortcutHandler(this.BringToTopObjectAction));

			// This handler is not removed in Dispose, so the static mapper keeps a reference to
			// the window.
			KeyboardContextMapper.Instance.RefreshKeyboardMap += new RefreshKeyboardMapEvent(this.RefreshKeys);
		}

		private void RefreshKeys() {

			// Applies changed bindings from the shared static list to this window's own mapper.
			foreach(KeyboardActionRecord kar in ourKeyBindingList) {
				this.myKbdMapper.ChangeAction(kar);
			}
		}

		//Choose new tick
		private void ChooseTickAction() {
			myAggregationCombo.Focus();
		}

		//Delete Chart Object
		private void DeleteobjectAction() {
			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
			// The keyboard path uses the Delete button's enabled state as its gate, so key and
			// toolbar stay consistent.
			if (!myDeleteButton.Enabled) {
				return;
			}

			if (selectedObject==null) {
				return ;
			}

			EventArgs e = new EventArgs();
			// A selected visual object is deleted through its owning layer object, so the whole
			// layer object is removed.
			if (selectedObject is DalleZo.Avalanche.Charts.VisualObject || selectedObject is DalleZo.Avalanche.Charts.LayerObject) {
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
				// A value scale that covers every layer of its group stands for the whole pane,
				// which is deleted only if another pane remains; a scale covering only some layers
				// deletes just those layers.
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
			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;

			// As with delete, the toolbar button's enabled state decides whether the key acts.
			if (!myBringToFrontButton.Enabled) {
				return;
			}

			if (selectedObject!=null) {
				if (selectedObject is DalleZo.Avalanche.Charts.VisualObject) {
					DalleZo.Avalanche.Charts.VisualObject vo = selectedObject as DalleZo.Avalanche.Charts.VisualObject;

					UndoBuffer.Get.Execute(new BringVisualObjectToTopAction(vo));
				} else if (selectedObject is DalleZo.Avalanche.Charts.ValueScale) {
					// For a value scale only its first layer is raised; Layers must not be empty
					// here.
					DalleZo.Avalanche.Charts.Layer layer = (DalleZo.Avalanche.Charts.Layer) ((DalleZo.Avalanche.Charts.ValueScale) selectedObject).Layers[0];
					UndoBuffer.Get.Execute(new BringLayerToTopAction(layer));
				} else if (selectedObject is DalleZo.Avalanche.Charts.TimeScaleObject) {
					DalleZo.Avalanche.Charts.TimeScaleObject tso = (DalleZo.Avalanche.Charts.TimeScaleObject) selectedObject;
					UndoBuffer.Get.Execute(new BringTimeScaleObjectToTopAction(tso));
				}

				// Enablements are refreshed because the object's new position can change what the
				// buttons allow.
				this.UpdateToolbarAndMenuEnablements();
			}
		}

		// Save and reset settings
		private static void SaveSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			HierarchicalWriteAdapter wa = new HierarchicalWriteAdapter(formatter,stream);
			wa.Serialize(ourKeyBindingList,"KeyBindingList");

			wa.Flush();
		}
		private static void LoadSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			HierarchicalReadAdapter ra = new HierarchicalReadAdapter(formatter,stream);
			// The loaded bindings are replaced right away by ResetSettings, so the defaults are
			// what remain after loading.
			ourKeyBindingList =(KeyboardActionRecord[])(object)ra.Deserialize();

			ResetSettings();
		}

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

		public void OnChartChanged(DalleZo.Avalanche.Charts.Chart c) {
			// Changes from charts other than the current tab's are ignored; the caption is rebuilt
			// later, after the change has been handled.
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

		protected override void Dispose(bool disposing){
			if( disposing ){
				// SuppressFinalize runs only on explicit disposal.
				GC.SuppressFinalize(this);
			}

			if( disposing ) {

				CleanupCaptionEventsAndData();

				// Only the current tab's chart is unhooked here; other tabs are left to
				// CleanupTabControl.
				myChartControl.Chart.ChartChanged -= new DalleZo.Avalanche.Charts.ChartChanged(OnChartChanged);
				myChartControl.Chart.ChartToolChanged -= new DalleZo.Avalanche.Charts.ChartToolChanged(ChartToolChange);
				myChartControl.Chart.SelectionManager.SelectionChanged -= new DalleZo.Avalanche.Charts.SelectionChanged(OnSelectionChanged);

				myTabs.SelectionChanged -= new EventHandler(OnTabsSelectionChanged);

				foreach(MenuItem mi in TopLevelMenuItems) {
					mi.Dispose();
				}

				// Remove timescheetemplate listener
				TimeTemplatesManager.Instance.TimeTemplatesChanged -= OnTimeTemplatesChanged;

				CleanupTabControl();
			}
			base.Dispose (disposing);
		}

		public void UpdateCtrlStatus(Control ctrl) {
			this.OnControlRemoved(new ControlEventArgs(ctrl));
		}

		#endregion
	}
}
