/*
 * Hosts one or more chart controls on the pages of a tab control and serves as their kit: it
 * builds the chart menu, the edit entries and the toolbar proxies, and keeps their enablement in
 * line with the current chart's selection. It also routes key input from chart components either
 * to key bindings or to the symbol entry field. Both main constructors run the same sequence:
 * create the tab control, add one page per chart, build menus and toolbars, compute enablements,
 * subscribe to context-menu events, select the first page, then hook tab selection and key
 * bindings. The caption is rebuilt from the current chart's layers whenever its properties or
 * data-source names change, through callbacks posted to the message queue. The window saves itself
 * as versioned XML and prints the current chart from a snapshot of its series.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using LorleZo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KeyboardMapper;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using UtilityLibrary.Menus;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// ForwardCurvesWindow is a window to a chart in Avalanche.  It also serves as a kit to all associated functionality like menu, keystrokes, etc
	/// </summary>

	public partial class ForwardCurvesWindow : AvalancheFormBase, EditMenuUpdater, ControlFix, DomObjectContainer, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer
	{
		/// <summary>
		/// These hide the base-class constants of the same name with this window's own values: five
		/// recent studies shown, out of a history of one hundred.
		/// </summary>
		private new const int RecentStudiesToDisplay   = 5;
		private new const int RecentStudiesHistory     = 100;

		/// <summary>
		/// Compound name built by CreateCaption from every data source of the chart. The window
		/// holds one reference to it and one subscription to its change event.
		/// DisposeOfOldErgonomicNameIfItExists gives up both, before a new name replaces it and on
		/// dispose.
		/// </summary>
		private ErgonomicName myCaptionErgonomicName;

		/// <summary>
		/// Created lazily in InitKeys under the context "Chart". Every key handler checks it for
		/// null, so keys that arrive before InitKeys are passed on unhandled.
		/// </summary>
		private LocalKeyboardMapper myKbdMapper       = null;
		/// <summary>
		/// Shared by all windows of this type. InitKeys reads elements 1 and 2 by index, so
		/// ResetSettings must keep the delete and bring-to-top records at those places.
		/// </summary>
		private static KeyboardActionRecord[] ourKeyBindingList    = null;
		private static string ourContextName          = null;

		// non-serialized members
		[NonSerialized]
		private ValueScale myVScale                           = null;
		/// <summary>
		/// Like the value scale above and the layer group below, this is set by a key-press handler
		/// when ProcessKeyPress consumed the key. It records which chart component last sent typing
		/// to the window.
		/// </summary>
		[NonSerialized]
		private TimeScale myTScale                            = null;
		[NonSerialized]
		private LayerGroup myLGroup                           = null;


		/// <summary>
		/// Top-level "Chart" menu. Its placeholder child is swapped for the real entries by
		/// OnViewMenuPopup each time the menu opens.
		/// </summary>
		private MenuItem myViewMenuItem;
		/// <summary>
		/// The single "None" child makes each of these items a submenu, so the Popup handler
		/// attached in BuildMenus runs before the submenu opens.
		/// </summary>
		private MenuItem myStudyMenu = new MenuItem("Study", 
									   new MenuItem[]{new MenuItem("None")});
		private MenuItem mySeasonalMenu = new MenuItem("Seasonal",
										  new MenuItem[]{new MenuItem("None")});
		private MenuItem myForwardCurveMenu = new MenuItem("Forward Curve", 
											  new MenuItem[]{new MenuItem("None")});
		private MenuItem myPropertiesMenuItem;
		/// <summary>
		/// Text and enabled state of these three edit entries are set from the current selection by
		/// UpdateEditMenu.
		/// </summary>
		private CategorizedMenuItem myDeleteObjectMenuItem;
		private CategorizedMenuItem myCopyMenuItem;
		private CategorizedMenuItem myCutMenuItem;
		private MenuItem myBringToFrontMenuItem;
		private MenuItem myChangeLineWidthMenuItem;
		private MenuItem myChangeLineStyleMenuItem;
		private static StringCollection ourRecentStudies;

		// Context menu handlers
		private ContextMenuOpened layerGroupContextMenuHandlers;
		private ContextMenuOpened valueScaleContextMenuHandlers;
		private ContextMenuOpened timeScaleContextMenuHandlers;

		// Context Menu Items
		private MenuItemWithErrorHandling myBringToFrontContextMenuItem;
		private MenuItemWithErrorHandling myAbbreviateHeadersContextMenuItem;
		private MenuItemWithErrorHandling myShowSymbolDescriptionsContextMenuItem;
		private MenuItemWithErrorHandling myDisplaySettingsContextMenuItem;
		private MenuItemWithErrorHandling myCreateSeasonalSpreadContextMenuItem;
		private MenuItemWithErrorHandling myCreateSeasonalContextMenuItem;
		private MenuItem myShowChartTabsContextMenuItem;
		private MenuItemWithErrorHandling myShowChartHeadersContextMenuItem;
		// Watch for changes in chart settings that change default context menu settings
		private bool mySubscribedToACEvents = false;

		// Tab data
		private Crownwood.Magic.Controls.TabControl myTabs;
		private int myNewTabCounter = 0;
		/// <summary>
		/// Index of the selected page as last recorded. A page drag refreshes it, because dragging
		/// can move the selected page to another index.
		/// </summary>
		private int myPrevSelectedTabIndex;
		
		private bool myTabSelectionChangesSuspended = false;


		// Non-serialized toolbar items
		[NonSerialized]
		private ToolbarAutoCompleteTextBoxProxy mySymbolEntryField;
		[NonSerialized]
		private ToolbarButtonProxy myPickSymbolButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myAddButton;
		/// <summary>
		/// The Add, Add Curves and Add Spreads buttons each have a drop-down arrow. The arrow opens
		/// CreateAddChoicesMenu wired to that button's own three placement handlers.
		/// </summary>
		[NonSerialized]
		private ToolbarDropDownButtonProxy myAddCurvesButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myAddSpreadsButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myModifyButton;
		/// <summary>
		/// Change is drawn bold whenever it is enabled. Add is bold only when it is enabled and
		/// Change is not, so at most one of the two is ever bold.
		/// </summary>
		[NonSerialized]
		private ToolbarDropDownButtonProxy myChangeButton;
		[NonSerialized]
		private ToolbarButtonProxy myDeleteButton;
		[NonSerialized]
		private ToolbarButtonProxy myBringToFrontButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myCursorTrackButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myPlotStyleButton;
		[NonSerialized]
		private ToolbarColorPickerProxy myColorPicker;
		[NonSerialized]
		private ToolbarButtonProxy[] myDrawingToolbarButtons;
		[NonSerialized]
		private ToolbarButtonProxy[] myStudyButtons;
		[NonSerialized]
		private ToolbarButtonProxy mySnapOptionButton;
		[NonSerialized]
		private IToolbarItemProxy[] myProxies;

		// Non-serialized members
		[NonSerialized]
		private LayerGroup myDragInitiator = null;
		/// <summary>
		/// Passed to new charts and used when validating the expression typed into the symbol
		/// field.
		/// </summary>
		[NonSerialized]
		private Kit myKit = null;

		// Non-serialized members for printing
		private CompositeStatus[] myPrintingCompositeStatuses = null;
		/// <summary>
		/// Parallel arrays filled by CreateSnapshot, one element per data source. Element i of each
		/// array belongs to the same source, and DropSnapshot releases the references in every
		/// element.
		/// </summary>
		private TimeSeries[] myPrintingTimeSeries = null;
		private TimeZoneOffset[] myPrintingTimeZoneOffsets = null;
		private LiveFormatDef[] myPrintingLiveFormatDefs = null;

		// Other non-serialized members
		private bool myInStopPageWideTracking = false;

		/// <summary>
		/// Names the toolbar slots this window offers, in order.
		/// </summary>
		public override string[] GetToolbarSlotNames()
		{
			return new string[] {"Active Plug-in", "Chart Tools", "Drawing Tools"};
		}

		/// <summary>
		/// Builds the window around existing chart controls, one page per control. TabNames and
		/// TabChartControls are read with the same index, so they must be of equal length. They
		/// also need at least one entry, because element 0 decides whether the tab strip is shown.
		/// </summary>
		public ForwardCurvesWindow(Kit kit, ChartTabData chartTabData)
		{
			this.Caption = "Fixed Chart";
			// Painting the background inside the WM_PAINT handler cuts flicker on redraw.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			myKit = kit;

			// Must run before anything touches myTabs: the ShowingTabs setter and
			// CreateAndAddPageWithChartControl both use it.
			InitTabControl();

			// Enforce consistency on whether tabs are visible using chart color, for now, just
			// look at the first chart
			ShowingTabs = chartTabData.TabChartControls[0].ChartColors.ShowingTabs;

			// Create the tab page and add the chart controls to the tab
			for (int idx = 0; idx < chartTabData.TabChartControls.Length; ++idx)
			{
				ChartControl chartControl = chartTabData.TabChartControls[idx];
				string		tabName = chartTabData.TabNames[idx];
							
				// Dock the chart to fill it's containing panel
				chartControl.Dock = DockStyle.Fill;

				chartControl.Chart.SelectFirstLayerGroup();		//Sets the default tool to Selection tool

				CreateAndAddPageWithChartControl(tabName, chartControl); 
			}

			// Menus and toolbars must exist before enablements are computed.
			// UpdateToolbarAndMenuEnablements returns at once while myProxies is null, and it
			// skips the menu entries while myPropertiesMenuItem is null.
			BuildMenus();
			BuildToolbars();
			UpdateToolbarAndMenuEnablements();

			// Listen for menu events
			ContextMenuOpenedByLayerGroup   += new ContextMenuOpened(OnContextMenuOpenedByLayerGroup);
			ContextMenuOpenedByValueScale   += new ContextMenuOpened(OnContextMenuOpenedByValueScale);
			ContextMenuOpenedByTimeScale    += new ContextMenuOpened(OnContextMenuOpenedByTimeScale);

			// Select the right initial page
			this.SelectTabPage(chartTabData.SelectedTab, -1);
			// The selection handler is attached only after the initial page is chosen, so
			// selecting that first page does not run OnTabsSelectionChanged.
			myTabs.SelectionChanged       += new EventHandler(OnTabsSelectionChanged);
			SetSelectionToolInAllTabs();

			// Key bindings come last. InitKeys subscribes to keyboard-map refreshes, and Dispose
			// removes that subscription.
			InitKeys();
		}

		/// <summary>
		/// Restores a window written by Save. Versions 1 to 4 are accepted. Version 3 holds a
		/// single chart with no tab data and takes its properties from props. Every other version
		/// carries NumTabs and SelectedTab attributes and one ChartTab element per tab, each
		/// holding its own aggregation ahead of its chart.
		/// </summary>
		public ForwardCurvesWindow(Kit kit, XmlReader reader, IdToObjectMap sharedObjects, SimpleTimeSeriesProperties props)
		{
			myStudyMenu = new MenuItem("Study", 
				new MenuItem[]{new MenuItem("None")});
			mySeasonalMenu = new MenuItem("Seasonal",
				new MenuItem[]{new MenuItem("None")});
			myForwardCurveMenu = new MenuItem("Forward Curve", 
				new MenuItem[]{new MenuItem("None")});

			this.Caption = "Fixed Chart";
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			// Stays 0 for version 3, which stores no selected tab.
			int selectedTab = 0;
			using(XmlReadBlock block = new XmlReadBlock(reader,"ForwardCurvesWindow"))
			{
				// Any other version fails the check before further elements are read, so the
				// reader is never left part-way through an unknown layout.
				int version = int.Parse(block.GetAttribute("Version"));
				Param.Check(version == 1 || version == 2 || version == 3 || version == 4);

				if (version == 2)
				{
					// version 2 - read dummy element that my preceding tracking cursor
					XmlUtils.ReadAttributeOnlyElement(reader, "TrackingCursor");
				}

				if (version < 3)
				{
					// Eat dummy old data window settings
					bool dataWindowVisible = XmlUtils.ReadBoolElement(reader, "DataWindowVisible");
					// The location element is present only when the old data window was visible,
					// so it is consumed only in that case.
					if (dataWindowVisible == false)
						new System.Drawing.Point(0,0);
					else
						XmlUtils.ReadPointElement(reader, "DataWindowLocation");
				}

				myKit = kit;

				InitTabControl();

				if(version == 3)
				{
					// The single chart of a version 3 file is built with the caller's properties,
					// because the file stores no aggregation for it.
					ChartControl chartControl = new ChartControl(kit, reader, sharedObjects, props);
					chartControl.Dock = DockStyle.Fill;

					chartControl.Chart.SelectFirstLayerGroup();		//Sets the default tool to Selection tool
					CreateAndAddPageWithChartControl(chartControl); // without a specific title
				}
				else {
					// The attributes are read before the child elements, while the reader still
					// sits on the window element.
					int numTabs = int.Parse(block.GetAttribute("NumTabs"));
					selectedTab = int.Parse(block.GetAttribute("SelectedTab"));

					for (int idx = 0; idx < numTabs; ++idx)
					{
						using (XmlReadBlock tabBlock = new XmlReadBlock(reader, "ChartTab"))
						{
							string tabName = tabBlock.GetAttribute("Title");

							// The aggregation comes before the chart in each tab's element,
							// matching the order Save writes. The chart is built on properties
							// made from that aggregation rather than from props.
							Aggregation agg = new Aggregation(reader);
							SimpleTimeSeriesProperties tsp = new SimpleTimeSeriesProperties(agg);
							ChartControl chartControl = new ChartControl(kit, reader, sharedObjects, tsp);

							chartControl.Dock = DockStyle.Fill;

							chartControl.Chart.SelectFirstLayerGroup();		//Sets the default tool to Selection tool
							CreateAndAddPageWithChartControl(tabName, chartControl); 
						}
					}
				}
			}
			// From here on, the steps match the other constructor in order and for the same
			// reasons.
			BuildMenus();
			BuildToolbars();
			UpdateToolbarAndMenuEnablements();

			// Listen for menu events
			ContextMenuOpenedByLayerGroup   += new ContextMenuOpened(OnContextMenuOpenedByLayerGroup);
			ContextMenuOpenedByValueScale   += new ContextMenuOpened(OnContextMenuOpenedByValueScale);
			ContextMenuOpenedByTimeScale    += new ContextMenuOpened(OnContextMenuOpenedByTimeScale);

			// Select the right initial page
			this.SelectTabPage(selectedTab, -1);
			myTabs.SelectionChanged       += new EventHandler(OnTabsSelectionChanged);
			SetSelectionToolInAllTabs();
			InitKeys();
		}

		/// <summary>
		/// Subscribes the caption to property changes of the current chart.
		/// CleanupCaptionEventsAndData removes the same handler.
		/// </summary>
		private void InitCaptionEvents()
		{
			InitCaptionEvents(myChartControl.Chart);
		}

		private void InitCaptionEvents(Chart chart)
		{
			chart.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
		}
		
		/// <summary>
		/// Unsubscribes from the current chart's property changes and releases the caption name.
		/// Dispose calls this through this parameterless overload.
		/// </summary>
		private void CleanupCaptionEventsAndData()
		{
			CleanupCaptionEventsAndData(myChartControl.Chart);
		}

		private void CleanupCaptionEventsAndData(Chart chart)
		{
			// Remove and disposed users of this chart when we go away.
			chart.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
			DisposeOfOldErgonomicNameIfItExists();
		}

		/// <summary>
		/// Rebuilds the bold or regular font of the Change and Add buttons from the new window
		/// font, using the same boldness rule as UpdateToolbarAndMenuEnablements.
		/// </summary>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			// enable/disable bold font determination
			// the check for null prevents the catestrophic circular condition when avalanche main forwards this event to all plug-in controls
			if (Font != null && myChangeButton.Font != null && myAddButton.Font != null)
			{
				// A button's font is rebuilt when its boldness no longer matches the rule, or when
				// it is not the window's own Font object.
				if (myChangeButton.Font.Bold != myChangeButton.Enabled || myChangeButton.Font != Font)
					myChangeButton.Font = new Font(Font, myChangeButton.Enabled ? FontStyle.Bold : FontStyle.Regular);
				if (myAddButton.Font.Bold != (myAddButton.Enabled && !myChangeButton.Enabled) || myAddButton.Font != Font)
					myAddButton.Font = new Font(Font, myAddButton.Enabled && !myChangeButton.Enabled ? FontStyle.Bold : FontStyle.Regular);
			}
		}

		private void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop)
		{
			// Must post since this is execution on an arbitrary thread
			MessageQueuePoster.Post(new VoidFunction(OnTimeSeriesPropertiesChangedLater));
		}
	
		
		/// <summary>
		/// The window may close between the post and the run, so the caption is rebuilt only while
		/// the window is alive.
		/// </summary>
		private void OnTimeSeriesPropertiesChangedLater()
		{
			if (!IsDisposed)
				CreateCaption();
		}

		private void CreateCaption()
		{
			CreateCaption(myChartControl.Chart);
		}
		
		/// <summary>
		/// Walks every pane, layer and layer object, and joins the names of every data-source
		/// provider into one compound name separated by ", ". The window keeps that compound name
		/// to hear of later renames. The caption text itself is built by
		/// GetCaptionFromErgonomicName from the layers' common names.
		/// </summary>
		private void CreateCaption(Chart chart)
		{
			// Loop over every panel and every layer and argument contributing data.  Form a
			//  a comma separated list of symbols.
			CompoundErgonomicName cen = new CompoundErgonomicName();
			bool first = true;
					
			foreach(Pane p in chart.Panes)
			{
				foreach(Layer k in p.LayerGroup.Layers)
				{
					foreach(LayerObject lo in k.LayerObjects)
					{
						if(lo is ChartDataSourceProvider)
						{
							ChartDataSourceProvider cdsp = (ChartDataSourceProvider)lo;
							// GetImbuedIdentity hands back a counted reference. It is released
							// right after the name is read, so the loop holds nothing over its
							// iterations.
							ChartDataSource cds = cdsp.GetImbuedIdentity();
							ErgonomicName en = cds.GetErgonomicName();
							cds.DecrementRefCount();
							cds = null;
							
							if(first == false)
								cen.Append(", ");
							else
								first = false;
							
							// This loop's own reference to the part is released once the part has
							// been appended.
							cen.Append(en);
							en.DecrementRefCount();
							en = null;
						}
					}
				}
			}
			
		    // The previous name is released before it is replaced. This detaches its handler, so
		    // changes to the old name no longer post caption rebuilds.
		    DisposeOfOldErgonomicNameIfItExists();
			
			myCaptionErgonomicName = cen;
			// A later rename of any contributing symbol raises this event and, through a posted
			// call, rebuilds the caption.
			myCaptionErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnCaptionErgonomicNameChanged);
						
			// Example: an intraday chart whose layers have the common names "A", "" and "B" gets
			// the caption "Stretch Chart: A, B".
			this.Caption = GetCaptionFromErgonomicName(myCaptionErgonomicName, chart);
		}
		
		private void DisposeOfOldErgonomicNameIfItExists()
		{
			// Dispose of old CompoundErgonomicObject if it exists
			if(myCaptionErgonomicName != null)
			{
				myCaptionErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(OnCaptionErgonomicNameChanged);
				myCaptionErgonomicName.DecrementRefCount();
				myCaptionErgonomicName = null;				
			}			
		}

		private void OnCaptionErgonomicNameChanged(ErgonomicName n)
		{
			// Must post since this is execution on an arbitrary thread
			MessageQueuePoster.Post(new VoidFunction(OnCaptionErgonomicNameChangedLater));
		}
	
		
		/// <summary>
		/// The name is null after dispose cleanup, and the window may already be disposed when the
		/// posted call runs. In either case the caption is left alone.
		/// </summary>
		private void OnCaptionErgonomicNameChangedLater()
		{
			if(myCaptionErgonomicName != null && IsDisposed == false)
			{
				this.Caption = GetCaptionFromErgonomicName(myCaptionErgonomicName, myChartControl.Chart);
			}
		}

		/// <summary>
		/// Starts with "Stretch Chart" for intraday aggregation and "Fixed Chart" otherwise. It
		/// then appends ": " before the first non-empty layer name and ", " before each further
		/// one. A chart with no named layers gets just the prefix, for example "Fixed Chart".
		/// </summary>
		private static string GetCaptionFromErgonomicName(ErgonomicName en, Chart chart)
		{
			StringBuilder b = new StringBuilder();
			bool first = true;	
			
			// Prefix the chart name
			b.Append(chart.TimeSeriesProperties.Aggregation.IsIntraday ? "Stretch Chart" : "Fixed Chart");
			
			foreach(Pane p in chart.Panes)
			{
				// Forcibly refresh layout when the caption changes, since drawing time might
				// depend on these options
				p.LayerGroup.InvalidateLayout();
					
				foreach(Layer k in p.LayerGroup.Layers)
				{
					string aCommonName = k.GetCommonName();
					if (aCommonName != "")
					{
						if(first == false)
							b.Append(", ");
						else
						{
							b.Append(": ");
							first = false;
						}
						b.Append(aCommonName);
					}   
				}
			}
			
			return b.ToString();
		}

		/// <summary>
		/// Packs the current pages into tab data, keeping the same order and selected index. The
		/// array holds each page's own control object.
		/// </summary>
		public ChartTabData GetChartTabData()
		{
			int numTabs = myTabs.TabPages.Count;
			string[] names = new string[numTabs];
			ChartControl[] controls = new ChartControl[numTabs];

			for (int idx = 0; idx < numTabs; ++idx)
			{
				ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[idx]).ChartControl;
				names[idx] = myTabs.TabPages[idx].Title;
				controls[idx] = chartControl;
			}

			return new ChartTabData(myTabs.SelectedIndex, names, controls);
		}

		/// <summary>
		/// Writes version 4: the tab count and selected index as attributes, then one ChartTab
		/// element per page with its title, aggregation and chart. The version 4 branch of the XML
		/// constructor reads these in the same order.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			
			using(XmlWriteBlock block=new XmlWriteBlock(writer, "ForwardCurvesWindow"))
			{
				writer.WriteAttributeString("Version", "4");
				writer.WriteAttributeString("NumTabs", myTabs.TabPages.Count.ToString());
				writer.WriteAttributeString("SelectedTab", myTabs.SelectedIndex.ToString());

				for (int idx = 0; idx < myTabs.TabPages.Count; ++idx)
				{
					using (XmlWriteBlock tabBlock = new XmlWriteBlock(writer, "ChartTab"))
					{
						writer.WriteAttributeString("Title", myTabs.TabPages[idx].Title);
						ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[idx]).ChartControl;

						// The aggregation must precede the chart, because the reader builds the
						// chart's properties from it.
						chartControl.Chart.TimeSeriesProperties.Aggregation.Save(writer, sharedObjects, pathManager);
						chartControl.Chart.Save(writer, sharedObjects, pathManager);
					}
				}
			}
		}

		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myProxies;
		}

		/// <summary>
		/// Can run more than once, for example again from OnDeserialization. The mapper and the
		/// shared binding list are created only if missing.
		/// </summary>
		private void InitKeys()
		{
			if (myKbdMapper == null)
			{
				this.myKbdMapper = new LocalKeyboardMapper("Chart");
			}

			// The first window to initialise fills the shared list with the default bindings.
			if (ourKeyBindingList == null)
			{
				ResetSettings();
			}

			// Element 1 is Delete and element 2 is Bring to top. Element 0 gets no action in this
			// window.
			myKbdMapper.DefineAction(ourKeyBindingList[1], new KeyboardShortcutHandler(this.DeleteobjectAction));
			myKbdMapper.DefineAction(ourKeyBindingList[2], new KeyboardShortcutHandler(this.BringToTopObjectAction));

			KeyboardContextMapper.Instance.RefreshKeyboardMap += new RefreshKeyboardMapEvent(RefreshKeys);
		}
		
		/// <summary>
		/// Re-applies every shared record to this window's mapper, so that changed key assignments
		/// take effect in each open window.
		/// </summary>
		private void RefreshKeys()
		{
			foreach(KeyboardActionRecord ii in ourKeyBindingList)
			{
				this.myKbdMapper.ChangeAction(ii);
			}
		}

		/// <summary>
		/// Applies the same rules as CanDelete. Any object or visual object goes, through its
		/// owning layer object. A pane goes only while another pane remains. A scale deletes its
		/// pane when it covers every layer there and another pane remains, and otherwise deletes
		/// just its layers. Time-scale objects always go.
		/// </summary>
		private void DeleteobjectAction()
		{
			object o = myChartControl.Chart.SelectionManager.SelectedObject;
			// The key does nothing while the Delete button is disabled, so the shortcut cannot do
			// more than the button allows.
			if (!myDeleteButton.Enabled)
				return;
			if (o == null)
				return;
			if (o is VisualObject || o is LayerObject)
			{
				// A visual object is deleted through the layer object that owns it.
				LayerObject lo = o is LayerObject ? (LayerObject) o : ((VisualObject) o).Owner;
				new DeleteLayerObjectActionHandler(this, lo).DeleteLayerObject();
			}
			else if (o is LayerGroup && myChartControl.Chart.Panes.Count > 1)
			{
				new DeletePaneActionHandler(this, (LayerGroup) o).DeletePane();
			}
			else if (o is ValueScale)
			{
				ValueScale vs = (ValueScale) o;
				// Example: in a pane of three layers, a scale over two of them deletes those
				// layers. A scale over all three deletes the pane when the chart has two panes,
				// and does nothing when it has only one.
				if (vs.Layers.Count == vs.LayerGroup.Layers.Count &&
					myChartControl.Chart.Panes.Count > 1)
				{
					new DeletePaneActionHandler(this, vs.LayerGroup).DeletePane();
				}
				else if (vs.Layers.Count != vs.LayerGroup.Layers.Count)
				{
					new DeleteLayerActionHandler(this, vs).DeleteLayer();
				}
			}
			else if (o is TimeScaleObject)
			{
				TimeScaleObject tso = (TimeScaleObject) o;
				new DeleteTimeScaleObjectActionHandler(this, tso).DeleteTimeScaleObject();
			}
		}

		/// <summary>
		/// Raises the selected object through an undoable action, but only while the Bring to Front
		/// button is enabled. A value scale raises its first layer.
		/// </summary>
		private void BringToTopObjectAction()
		{
			object o = myChartControl.Chart.SelectionManager.SelectedObject;
			if (!myBringToFrontButton.Enabled)
				return;
			if (o == null)
				return;
			if (o is VisualObject)
			{
				VisualObject vo = o as VisualObject;
				UndoBuffer.Get.Execute(new BringVisualObjectToTopAction(vo));
			}
			else if (o is ValueScale)
			{
				Layer l = (Layer) ((ValueScale) o).Layers[0];
				UndoBuffer.Get.Execute(new BringLayerToTopAction(l));
			}
			else if (o is TimeScaleObject)
			{
				TimeScaleObject tso = (TimeScaleObject) o;
				UndoBuffer.Get.Execute(new BringTimeScaleObjectToTopAction(tso));
			}
			// Raising an object can put it on top, which changes what CanBringToFront allows.
			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// Writes the shared bindings under the name KeyBindingList. LoadSettings reads the same
		/// stream format back.
		/// </summary>
		private static void SaveSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(ourKeyBindingList, "KeyBindingList");
			adapter.Flush();
		}

		private static void LoadSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			ourKeyBindingList = (KeyboardActionRecord[]) adapter.Deserialize();
			ResetSettings();
		}

		/// <summary>
		/// Three records in a fixed order. InitKeys binds actions to elements 1 and 2 by index.
		/// </summary>
		private static void ResetSettings()
		{
			ourKeyBindingList = new KeyboardActionRecord[] {
				new KeyboardActionRecord("Choose new tick.", new char[] {'/'}, ActionType.Character),
				new KeyboardActionRecord("Delete Object", new Keys[] {Keys.Delete, Keys.None}, ActionType.Key),
				new KeyboardActionRecord("Bring to top", new Keys[] {Keys.Prior, Keys.None}, ActionType.Key)
			};
		}
		
		private string GetContextName
		{
			get { return ourContextName; }
		}
		
		/// <summary>
		/// Changes to charts other than the current one are ignored. Enablements and the symbol
		/// field update at once, while the caption waits for the posted call.
		/// </summary>
		public void OnChartChanged(Chart c)
		{
			if (myChartControl != null && c == myChartControl.Chart)
			{
				UpdateToolbarAndMenuEnablements();
				UpdateSymbolTextBox();

				// We want to do this in a lazy way because the chart might change again
				MessageQueuePoster.Post(new VoidFunction(OnChartChangedLater));
			}
		}

		/// <summary>
		/// By the time the posted call runs, several changes may have piled up, so one caption
		/// rebuild covers them all. A disposed window skips it.
		/// </summary>
		private void OnChartChangedLater()
		{
			if (!IsDisposed)
				CreateCaption();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
				// Caption cleanup comes first, while the current chart is still reachable through
				// myChartControl.
				CleanupCaptionEventsAndData();
				// The auto-complete handler is detached only when the flag records that it was
				// attached.
				if (mySubscribedToACEvents)
					DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);

				// Stop listening for events
				myChartControl.Chart.ChartChanged             -= new ChartChanged(OnChartChanged);
				myChartControl.Chart.ChartToolChanged         -= new ChartToolChanged(ChartToolChange);
				myChartControl.Chart.SelectionManager.SelectionChanged -= new SelectionChanged(OnSelectionChanged);
				// This handler is detached along with the chart and keyboard-map handlers, so none
				// of these sources can call back into a disposed window.
				myTabs.SelectionChanged       -= new EventHandler(OnTabsSelectionChanged);
				KeyboardContextMapper.Instance.RefreshKeyboardMap -= new RefreshKeyboardMapEvent(RefreshKeys);

				// Panes only delete the objects their context menus created - since Chart+ContextMenus are
				// DomObjects, they will never be explicitly disposed by the underlying mechanics.  This loop
				// makes sure that all the MenuItems are removed.
				foreach(MenuItem m in TopLevelMenuItems)
					m.Dispose();

				// Detaches the tab control's own handlers last, after the menus are gone.
				CleanupTabControl();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Raises the removed-control notification for ctrl without taking it out of Controls.
		/// </summary>
		public void UpdateCtrlStatus(Control ctrl)
		{
			this.OnControlRemoved(new ControlEventArgs(ctrl));
		}

		/// <summary>
		/// Aggregation of the current chart's time-series properties.
		/// </summary>
		public Aggregation Aggregation
		{
			get
			{
				return myChartControl.Chart.TimeSeriesProperties.Aggregation;
			}
		}

		// Serialization support
		public void OnDeserialization(object sender)
		{
			// Re-parent some stuff
			myChartControl.Dock = DockStyle.Fill;
		
			// Listen for events
			myChartControl.Chart.ChartChanged             += new ChartChanged(OnChartChanged);
			myChartControl.Chart.SelectionManager.SelectionChanged += new SelectionChanged(OnSelectionChanged);
		
			// Rebuilds menus, toolbars and key bindings and re-attaches the context-menu handlers,
			// much as the constructors do after loading.
			BuildMenus();
			BuildToolbars();
			InitKeys();
			ContextMenuOpenedByLayerGroup   += new ContextMenuOpened(OnContextMenuOpenedByLayerGroup);
			ContextMenuOpenedByValueScale   += new ContextMenuOpened(OnContextMenuOpenedByValueScale);
			ContextMenuOpenedByTimeScale    += new ContextMenuOpened(OnContextMenuOpenedByTimeScale);
		}

		#region Window parts: tabs, menus, enablements, tracking, templates, printing

		/// <summary>
		/// A new window from the template: one tab holding an empty chart with one pane, drawn with
		/// the default display settings.
		/// </summary>
		public ForwardCurvesWindow(Kit kit, ForwardCurvesTemplate template)
			: this(kit, CreateNewChartTabData(kit, ForwardCurvesTemplate.DefaultChartsProperties))
		{
			// The template is stored after the chained constructor has finished building the
			// window.
			this.Template = template;
		}

		/// <summary>
		/// One chart with the kit, the template's colours and header options, and a single pane, on
		/// a page titled "Chart-1" that is also the selected one.
		/// </summary>
		private static ChartTabData CreateNewChartTabData(Kit kit, ChartsProperties properties)
		{
			ChartControl chartControl = new ChartControl();
			chartControl.Chart.Kit = kit;
			properties.SetToChartColors(chartControl.ChartColors);
			chartControl.Chart.ShowSymbolDescriptions = properties.ShowSymbolDescriptions;
			chartControl.Chart.AbbreviateHeaderText = properties.SimpleStudyHeaders;
			// The new chart gets its one pane here, so the constructor's SelectFirstLayerGroup has
			// a group to select.
			chartControl.Chart.AppendNewPane();
			return new ChartTabData(0, new string[] { "Chart-1" }, new ChartControl[] { chartControl });
		}

		/// <summary>
		/// The chart control of the selected tab page; null while there is no page.
		/// </summary>
		private Control myControl
		{
			get
			{
				// myTabs is null before InitTabControl runs, and the as-cast yields null for a
				// page that is not a ChartTabPage. Either way the result is null.
				ChartTabPage page = (myTabs == null) ? null : myTabs.SelectedTab as ChartTabPage;
				return (page == null) ? null : page.ChartControl;
			}
		}

		/// <summary>
		/// Whether the strip of tab titles is shown; the pages stay either way.
		/// </summary>
		private bool ShowingTabs
		{
			// The property and the tab control's flag are inverses: showing tabs means not always
			// hiding them.
			get { return !myTabs.HideTabsAlways; }
			set { myTabs.HideTabsAlways = !value; }
		}

		#region Tab control

		/// <summary>
		/// Creates the tab control filling the window, with a close button and page dragging
		/// enabled. It attaches five handlers, which CleanupTabControl detaches again.
		/// </summary>
		private void InitTabControl()
		{
			myTabs = new Crownwood.Magic.Controls.TabControl();
			myTabs.Dock = DockStyle.Fill;
			myTabs.ShowClose = true;
			myTabs.PageDragEnabled = true;
			myTabs.ClosePressed += new EventHandler(OnTabsClosePressed);
			myTabs.DoubleClickTab += new Crownwood.Magic.Controls.TabControl.DoubleClickTabHandler(OnTabsDoubleClickTab);
			myTabs.TabPageIPERenamed += new Crownwood.Magic.Controls.TabControl.TabPageIPERenamedHandler(OnTabPageRenamed);
			myTabs.PageDragEnd += new Crownwood.Magic.Controls.TwoPagesEvent(OnTabsPageDragEnd);
			myTabs.MouseUp += new MouseEventHandler(OnTabsMouseUp);
			// The tab control becomes a child of the window, so pages added to it show inside the
			// form.
			Controls.Add(myTabs);
		}

		/// <summary>
		/// Detaches exactly the five handlers InitTabControl attached. The control itself stays in
		/// Controls and goes away with the form.
		/// </summary>
		private void CleanupTabControl()
		{
			myTabs.ClosePressed -= new EventHandler(OnTabsClosePressed);
			myTabs.DoubleClickTab -= new Crownwood.Magic.Controls.TabControl.DoubleClickTabHandler(OnTabsDoubleClickTab);
			myTabs.TabPageIPERenamed -= new Crownwood.Magic.Controls.TabControl.TabPageIPERenamedHandler(OnTabPageRenamed);
			myTabs.PageDragEnd -= new Crownwood.Magic.Controls.TwoPagesEvent(OnTabsPageDragEnd);
			myTabs.MouseUp -= new MouseEventHandler(OnTabsMouseUp);
		}

		/// <summary>
		/// The close button deletes the selected page under the same rule as the context menu, so
		/// the last remaining page is kept.
		/// </summary>
		private void OnTabsClosePressed(object sender, EventArgs e)
		{
			OnDeleteTab(sender, e);
		}

		private void OnTabsDoubleClickTab(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page)
		{
			// Opens in-place title editing on the page that was double-clicked, which need not be
			// the selected one.
			myTabs.InPlaceEditTitle(myTabs.TabPages.IndexOf(page));
		}

		/// <summary>
		/// The box has already put the new title on the page; the rename goes through the undo
		/// buffer so that it can be undone.
		/// </summary>
		private void OnTabPageRenamed(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page, string oldName)
		{
			// Confirming an unchanged title leaves the undo buffer untouched.
			if (page.Title != oldName)
				UndoBuffer.Get.Execute(new RenameTabPageAction(this, oldName, page.Title));
		}

		private void OnTabsPageDragEnd(Crownwood.Magic.Controls.TabControl ctrl, int from, int to)
		{
			// Dragging reorders pages, so the selected page's index is recorded again.
			myPrevSelectedTabIndex = myTabs.SelectedIndex;
		}

		private void OnTabsMouseUp(object sender, MouseEventArgs e)
		{
			// Only a right-button release opens the tab menu.
			if (e.Button != MouseButtons.Right)
				return;
			ContextMenu menu = new ContextMenu();
			menu.MenuItems.Add(new MenuItemWithErrorHandling("New Tab", new EventHandler(OnNewTab)));
			menu.MenuItems.Add(new MenuItemWithErrorHandling("Rename Tab", new EventHandler(OnRenameTab)));
			MenuItem delete = new MenuItemWithErrorHandling("Delete Tab", new EventHandler(OnDeleteTab));
			// Disabled on the last page. OnDeleteTab checks the count again, because the close
			// button reaches it without this menu.
			delete.Enabled = myTabs.TabPages.Count > 1;
			menu.MenuItems.Add(delete);
			menu.Show(myTabs, new Point(e.X, e.Y));
		}

		private void OnNewTab(object sender, EventArgs e)
		{
			UndoBuffer.Get.Execute(new CreateNewTabPageAction(this));
		}

		private void OnRenameTab(object sender, EventArgs e)
		{
			myTabs.InPlaceEditTitle(myTabs.SelectedIndex);
		}

		private void OnDeleteTab(object sender, EventArgs e)
		{
			// The page count is checked here as well, so no caller can delete the last page.
			if (myTabs.TabPages.Count > 1)
				UndoBuffer.Get.Execute(new DeleteTabPageAction(this, myTabs.SelectedIndex));
		}

		#endregion

		#region Menus

		private void BuildMenus()
		{
			// Creates fresh menu items on every call; OnDeserialization calls it a second time.
			myShowChartTabsContextMenuItem = new MenuItemWithErrorHandling("Show Chart Tabs", new EventHandler(OnShowTabs));
			myShowChartHeadersContextMenuItem = new MenuItemWithErrorHandling("Show Chart Headers", new EventHandler(OnShowChartHeaders));
			myBringToFrontContextMenuItem = new MenuItemWithErrorHandling("Bring to Front", new EventHandler(OnBringToTop));
			myAbbreviateHeadersContextMenuItem = new MenuItemWithErrorHandling("Short Study Headers", new EventHandler(OnToggleAbbreviateHeaders));
			myShowSymbolDescriptionsContextMenuItem = new MenuItemWithErrorHandling("Show Symbol Descriptions", new EventHandler(OnToggleShowSymbolDescriptions));
			// No display settings dialog goes with this window, so the entry stays disabled.
			myDisplaySettingsContextMenuItem = new MenuItemWithErrorHandling("Display Settings...");
			myDisplaySettingsContextMenuItem.Enabled = false;
			myCreateSeasonalSpreadContextMenuItem = new MenuItemWithErrorHandling("Add Seasonal Spread...", new EventHandler(OnAddSeasonalSpread));
			myCreateSeasonalContextMenuItem = new MenuItemWithErrorHandling("Add Seasonal...", new EventHandler(OnAddSeasonal));

			myPropertiesMenuItem = new MenuItemWithErrorHandling("Modify Object...", new EventHandler(OnModifySelectedObject));
			myBringToFrontMenuItem = new MenuItemWithErrorHandling("Bring to Front", new EventHandler(OnBringToTop));
			// "None" is only a placeholder that makes the item a submenu.
			// OnChangeLineWidthMenuPopup replaces it with real entries when the submenu opens.
			myChangeLineWidthMenuItem = new MenuItem("Change Line Width", new MenuItem[] { new MenuItem("None") });
			myChangeLineWidthMenuItem.Popup += new EventHandler(OnChangeLineWidthMenuPopup);
			myChangeLineStyleMenuItem = new MenuItem("Change Line Style", new MenuItem[] { new MenuItem("None") });
			myChangeLineStyleMenuItem.Popup += new EventHandler(OnChangeLineStyleMenuPopup);

			myDeleteObjectMenuItem = new CategorizedMenuItem("Delete", new EventHandler(OnDeleteButtonClicked));
			myCopyMenuItem = new CategorizedMenuItem("Copy", new EventHandler(OnCopySelectedObject));
			myCutMenuItem = new CategorizedMenuItem("Cut", new EventHandler(OnCutSelectedObject));

			myStudyMenu.Popup += new EventHandler(OnStudyMenuPopup);
			mySeasonalMenu.Popup += new EventHandler(OnSeasonalMenuPopup);
			myForwardCurveMenu.Popup += new EventHandler(OnForwardCurveMenuPopup);

			myViewMenuItem = new MenuItem("Chart", new MenuItem[] { new MenuItem("None") });
			myViewMenuItem.Popup += new EventHandler(OnViewMenuPopup);
		}

		/// <summary>
		/// The chart menu is rebuilt on each popup, so that its entries follow the selection. The
		/// item that pops up is filled: under Mono the main menu of a maximized window is a copy.
		/// </summary>
		private void OnViewMenuPopup(object sender, EventArgs e)
		{
			// Enablements are refreshed first, so the entries added below open with states that
			// match the current selection.
			UpdateToolbarAndMenuEnablements();
			MenuItem menu = (MenuItem)sender;
			// The popped-up item is cleared and refilled every time, so entries from the last
			// opening never pile up.
			menu.MenuItems.Clear();
			menu.MenuItems.Add(myPropertiesMenuItem);
			menu.MenuItems.Add(myBringToFrontMenuItem);
			menu.MenuItems.Add(myChangeLineWidthMenuItem);
			menu.MenuItems.Add(myChangeLineStyleMenuItem);
			menu.MenuItems.Add(new MenuItem("-"));
			menu.MenuItems.Add(myForwardCurveMenu);
			menu.MenuItems.Add(myStudyMenu);
			menu.MenuItems.Add(mySeasonalMenu);
			menu.MenuItems.Add(new MenuItem("-"));
			// Tracking, tab and header entries are created anew on each opening, so their check
			// marks reflect the current settings.
			menu.MenuItems.Add(CreateTrackingOptionsMenuItem());
			menu.MenuItems.Add(CreateShowTabsMenuItem());
			menu.MenuItems.Add(CreateShowChartHeadersMenuItem());
			menu.MenuItems.Add(CreateAbbreviateHeadersMenuItem());
			menu.MenuItems.Add(CreateShowSymbolDescriptionsMenuItem());
		}

		/// <summary>
		/// The chart menu is the only top-level item. Dispose disposes every item this property
		/// returns.
		/// </summary>
		public override MenuItem[] TopLevelMenuItems
		{
			get { return new MenuItem[] { myViewMenuItem }; }
		}

		public override MenuItem[] EditMenuItems
		{
			get
			{
				// Texts and enabled states are refreshed before the items are handed out.
				UpdateEditMenu();
				return new MenuItem[] { myDeleteObjectMenuItem, myCopyMenuItem, myCutMenuItem };
			}
		}

		/// <summary>
		/// Names the edit entries after the selected object and enables the ones that apply to it.
		/// </summary>
		public void UpdateEditMenu()
		{
			// Can be called before BuildMenus or while there is no page yet. In those cases
			// nothing is touched.
			if (myChartControl == null || myDeleteObjectMenuItem == null)
				return;
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			string name = GetSelectedObjectName(selected);
			myDeleteObjectMenuItem.Text = "Delete " + name;
			myCopyMenuItem.Text = "Copy " + name;
			myCutMenuItem.Text = "Cut " + name;
			myDeleteObjectMenuItem.Enabled = CanDelete(selected);
			// Copy covers five kinds of selection, and Cut needs both Copy and Delete. Example:
			// the only pane of a one-pane chart can be copied, but Delete and Cut are disabled.
			myCopyMenuItem.Enabled = selected is VisualObject || selected is LayerObject || selected is ValueScale
				|| selected is LayerGroup || selected is TimeScaleObject;
			myCutMenuItem.Enabled = myCopyMenuItem.Enabled && myDeleteObjectMenuItem.Enabled;
		}

		/// <summary>
		/// Examples: a selected value scale gives "Delete Layer", a pane gives "Delete Pane", a
		/// visual object takes its owner's long name, and nothing selected gives "Delete Object".
		/// </summary>
		private static string GetSelectedObjectName(object selected)
		{
			if (selected is VisualObject)
				return ((VisualObject)selected).Owner.GetLongName();
			if (selected is LayerObject)
				return ((LayerObject)selected).GetLongName();
			if (selected is TimeScaleObject)
				return ((TimeScaleObject)selected).GetName();
			if (selected is ValueScale)
				return "Layer";
			if (selected is LayerGroup)
				return "Pane";
			return "Object";
		}

		/// <summary>
		/// The same rules as the Delete key: a pane or a scale covering the whole pane goes only
		/// while another pane remains.
		/// </summary>
		private bool CanDelete(object selected)
		{
			// Example: a scale over one of two layers in a pane can be deleted even on a one-pane
			// chart. A scale over both layers can be deleted only if another pane exists.
			if (selected is VisualObject || selected is LayerObject || selected is TimeScaleObject)
				return true;
			if (selected is LayerGroup)
				return myChartControl.Chart.Panes.Count > 1;
			if (selected is ValueScale)
			{
				ValueScale vs = (ValueScale)selected;
				return vs.Layers.Count != vs.LayerGroup.Layers.Count || myChartControl.Chart.Panes.Count > 1;
			}
			return false;
		}

		private void OnModifySelectedObject(object sender, EventArgs e)
		{
			// The properties item is built for the selected main object and checked before the
			// dialog opens, so the dialog opens only where the menu entry would be enabled.
			LayerObject layerObject = LayerObjectFinder.GetMainLayerObject(myChartControl.Chart.SelectionManager.SelectedObject, false);
			if (CreatePropertiesMenuItem(layerObject).Enabled)
				OpeningObjectWithAPropertiesDialog(layerObject);
		}

		private void OnCopySelectedObject(object sender, EventArgs e)
		{
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			// A visual object is copied through its owner, with the visual object passed along
			// too. A plain layer object passes null in its place.
			if (selected is VisualObject)
				new CopyLayerObjectActionHandler(this, ((VisualObject)selected).Owner, (VisualObject)selected).CopyLayerObject();
			else if (selected is LayerObject)
				new CopyLayerObjectActionHandler(this, (LayerObject)selected, null).CopyLayerObject();
			else if (selected is ValueScale)
			{
				// A value scale copies its first layer, together with a symbol made from that
				// layer.
				Layer layer = (Layer)((ValueScale)selected).Layers[0];
				new CopyLayerActionHandler(layer, ConvertLayerToDESymbol(layer)).CopyLayer();
			}
			else if (selected is LayerGroup)
			{
				LayerGroup layerGroup = (LayerGroup)selected;
				new CopyLayerGroupActionHandler(myChartControl.Chart, layerGroup, ConvertLayerGroupToDESymbol(layerGroup)).CopyLayerGroup();
			}
			else if (selected is TimeScaleObject)
				new CopyTimeScaleObjectActionHandler(this, (TimeScaleObject)selected).CopyTimeScaleObject();
		}

		private void OnCutSelectedObject(object sender, EventArgs e)
		{
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			// Cut is refused wherever Delete would be, so Cut never removes an object that the
			// Delete rules keep.
			if (!CanDelete(selected))
				return;
			if (selected is VisualObject)
				new CutLayerObjectActionHandler(this, ((VisualObject)selected).Owner, (VisualObject)selected).CutLayerObject();
			else if (selected is LayerObject)
				new CutLayerObjectActionHandler(this, (LayerObject)selected, null).CutLayerObject();
			else if (selected is ValueScale)
			{
				Layer layer = (Layer)((ValueScale)selected).Layers[0];
				new CutLayerActionHandler(this, layer, ConvertLayerToDESymbol(layer)).CutLayer();
			}
			else if (selected is LayerGroup)
			{
				LayerGroup layerGroup = (LayerGroup)selected;
				new CutLayerGroupActionHandler(myChartControl.Chart, layerGroup, ConvertLayerGroupToDESymbol(layerGroup)).CutLayerGroup();
			}
			else if (selected is TimeScaleObject)
				new CutTimeScaleObjectActionHandler(this, (TimeScaleObject)selected).CutTimeScaleObject();
			// The selection is gone after a cut, so buttons and menus are recomputed.
			UpdateToolbarAndMenuEnablements();
		}

		private void OnChangeLineWidthMenuPopup(object sender, EventArgs e)
		{
			// The as-cast gives null when the selection is not a width-configurable plot, and null
			// leaves the submenu disabled.
			PopulateChangeLineWidthMenuItem(myChangeLineWidthMenuItem,
				myChartControl.Chart.SelectionManager.SelectedObject as LineWidthConfigurablePlot);
		}

		private void OnChangeLineStyleMenuPopup(object sender, EventArgs e)
		{
			PopulateChangeLineStyleMenuItem(myChangeLineStyleMenuItem,
				myChartControl.Chart.SelectionManager.SelectedObject as LineConfigurablePlot);
		}

		/// <summary>
		/// One owner-drawn entry per width, the plot's own one checked; automatic width (0) only
		/// for plots that support it. A null plot leaves the menu disabled.
		/// </summary>
		private void PopulateChangeLineWidthMenuItem(MenuItem menuItem, LineWidthConfigurablePlot plot)
		{
			menuItem.MenuItems.Clear();
			if (plot == null)
			{
				menuItem.MenuItems.Add(new MenuItem("None"));
				menuItem.Enabled = false;
				return;
			}
			menuItem.Enabled = true;
			// A plot with automatic width gets ten entries, 0 and then 1 to 5 in half steps. Any
			// other plot gets the nine entries from 1 to 5.
			float[] widths = plot.SupportsAutomaticWidth()
				? new float[] { 0F, 1F, 1.5F, 2F, 2.5F, 3F, 3.5F, 4F, 4.5F, 5F }
				: new float[] { 1F, 1.5F, 2F, 2.5F, 3F, 3.5F, 4F, 4.5F, 5F };
			foreach (float width in widths)
			{
				MenuItem item = new MyLineWidthMenuItem(plot, width, this.Font, SystemColors.MenuText, SystemColors.Menu);
				// The check compares floats exactly. Every listed width is a whole or a half and
				// is held exactly, so a plot at 2.5 gets its 2.5 entry checked.
				item.Checked = plot.PenWidth == width;
				menuItem.MenuItems.Add(item);
			}
		}

		/// <summary>
		/// One owner-drawn entry per dash style, the plot's own one checked.
		/// </summary>
		private void PopulateChangeLineStyleMenuItem(MenuItem menuItem, LineConfigurablePlot plot)
		{
			menuItem.MenuItems.Clear();
			if (plot == null)
			{
				menuItem.MenuItems.Add(new MenuItem("None"));
				menuItem.Enabled = false;
				return;
			}
			menuItem.Enabled = true;
			// Five dash styles, always in this order. The plot's current style is checked if it is
			// one of them.
			System.Drawing.Drawing2D.DashStyle[] styles = {
				System.Drawing.Drawing2D.DashStyle.Solid, System.Drawing.Drawing2D.DashStyle.Dash,
				System.Drawing.Drawing2D.DashStyle.DashDot, System.Drawing.Drawing2D.DashStyle.DashDotDot,
				System.Drawing.Drawing2D.DashStyle.Dot };
			foreach (System.Drawing.Drawing2D.DashStyle style in styles)
			{
				MenuItem item = new MyLineStyleMenuItem(plot, style, this.Font, SystemColors.MenuText, SystemColors.Menu);
				item.Checked = plot.PenDashStyle == style;
				menuItem.MenuItems.Add(item);
			}
		}

		/// <summary>
		/// The places the Add buttons can put what they add besides their default one.
		/// </summary>
		private ContextMenu CreateAddChoicesMenu(EventHandler toNewPane, EventHandler asOverlay, EventHandler toExistingLayer)
		{
			// Each call builds a new menu of three entries. The ampersand marks the access key of
			// each entry.
			ContextMenu menu = new ContextMenu();
			menu.MenuItems.Add(new MenuItemWithErrorHandling("Add to &New Pane", toNewPane));
			menu.MenuItems.Add(new MenuItemWithErrorHandling("Add as &Overlay", asOverlay));
			menu.MenuItems.Add(new MenuItemWithErrorHandling("Add to &Existing Layer", toExistingLayer));
			return menu;
		}

		private void OnAddButtonDownArrowClicked(object sender, EventArgs e)
		{
			ShowMenuUnderButton(CreateAddChoicesMenu(new EventHandler(OnAddToNewPane),
				new EventHandler(OnAddAsOverlay), new EventHandler(OnAddToExistingLayer)), myAddButton);
		}

		private void OnAddAsOverlay(object sender, EventArgs e)
		{
			// The overlay entry maps to Superpose and the existing-layer entry maps to
			// ExistingPane. The curves and spreads buttons below map theirs the same way.
			OnAddButtonClicked(DefaultAddOption.Superpose);
		}

		private void OnAddToExistingLayer(object sender, EventArgs e)
		{
			OnAddButtonClicked(DefaultAddOption.ExistingPane);
		}

		private void OnAddCurvesButtonDownArrowClicked(object sender, EventArgs e)
		{
			ShowMenuUnderButton(CreateAddChoicesMenu(new EventHandler(OnAddCurvesToNewPane),
				new EventHandler(OnAddCurvesAsOverlay), new EventHandler(OnAddCurvesToExistingLayer)), myAddCurvesButton);
		}

		private void OnAddCurvesAsOverlay(object sender, EventArgs e)
		{
			OnAddCurvesButtonClicked(DefaultAddOption.Superpose);
		}

		private void OnAddCurvesToExistingLayer(object sender, EventArgs e)
		{
			OnAddCurvesButtonClicked(DefaultAddOption.ExistingPane);
		}

		private void OnAddSpreadsButtonDownArrowClicked(object sender, EventArgs e)
		{
			ShowMenuUnderButton(CreateAddChoicesMenu(new EventHandler(OnAddSpreadsToNewPane),
				new EventHandler(OnAddSpreadsAsOverlay), new EventHandler(OnAddSpreadsToExistingLayer)), myAddSpreadsButton);
		}

		private void OnAddSpreadsAsOverlay(object sender, EventArgs e)
		{
			OnAddSpreadsButtonClicked(DefaultAddOption.Superpose);
		}

		private void OnAddSpreadsToExistingLayer(object sender, EventArgs e)
		{
			OnAddSpreadsButtonClicked(DefaultAddOption.ExistingPane);
		}

		/// <summary>
		/// As for curves: a free layer (one no wizard generated) is filled, else the spreads go to a
		/// new pane or over the first one.
		/// </summary>
		private void OnAddSpreadsButtonClicked(DefaultAddOption addOption)
		{
			// For NewPane, the chart supplies an empty layer in a new pane if it has one.
			// Otherwise the search takes the first layer, in pane and then layer order, whose
			// GenerationSettings is null.
			Layer layer = null;
			if (addOption == DefaultAddOption.NewPane)
				layer = myChartControl.Chart.FindEmptyLayerInNewPane();
			else
			{
				foreach (LayerGroup layerGroup in myChartControl.Chart.LayerGroups)
				{
					foreach (Layer candidate in layerGroup.Layers)
					{
						if (candidate.GenerationSettings == null)
						{
							layer = candidate;
							break;
						}
					}
					// The inner break leaves only the layer loop, so this check stops the pane
					// loop once a layer has been found.
					if (layer != null)
						break;
				}
			}
			// Example: ExistingPane with no free layer falls back to an overlay at index 0.
			// NewPane with a free layer fills that layer instead of opening a pane.
			switch (addOption)
			{
				case DefaultAddOption.NewPane:
					if (layer != null)
						DoAddSpreads(DefaultAddOption.ExistingPane, layer, -1);
					else
						DoAddSpreads(DefaultAddOption.NewPane, null, -1);
					break;
				case DefaultAddOption.Superpose:
					DoAddSpreads(DefaultAddOption.Superpose, null, 0);
					break;
				case DefaultAddOption.ExistingPane:
					if (layer != null)
						DoAddSpreads(DefaultAddOption.ExistingPane, layer, -1);
					else
						DoAddSpreads(DefaultAddOption.Superpose, null, 0);
					break;
			}
		}

		private void OnModifyButtonClicked(object sender, EventArgs e)
		{
			// The button acts only where the menu entry it stands for would be enabled.
			if (CreateModifyForwardCurveOrSpreadMenuItem().Enabled)
				OnModifyForwardCurveOrSpread();
		}

		#endregion

		#region Toolbar and menu enablements

		internal void UpdateToolbarAndMenuEnablements()
		{
			// Nothing is done before the first page exists.
			if (myChartControl != null)
				UpdateToolbarAndMenuEnablements(myChartControl.Chart);
		}

		/// <summary>
		/// Brings buttons and menu entries in line with the chart's selection: the text field
		/// decides Add, a replaceable selected object Change, the Delete key rules Delete, a
		/// generated layer Modify, and the selected object's colour, plot style and z-order the
		/// rest.
		/// </summary>
		internal void UpdateToolbarAndMenuEnablements(Chart chart)
		{
			// myProxies is null before BuildToolbars, and the proxies read below would not exist
			// yet.
			if (myProxies == null)
				return;
			object selected = chart.SelectionManager.SelectedObject;
			// Text of only spaces counts as empty, so it enables neither Add nor Change.
			bool hasText = mySymbolEntryField.Text != null && mySymbolEntryField.Text.Trim().Length > 0;
			LayerObject changeTarget = GetChangeTarget(chart);
			Aggregation aggregation = chart.TimeSeriesProperties.Aggregation;
			// Curves and spreads need daily, weekly or monthly bars. Example: a chart switched to
			// Intraday10min by ApplyTemplate disables both buttons.
			bool curvesAllowed = aggregation == Aggregation.Daily || aggregation == Aggregation.Weekly || aggregation == Aggregation.Monthly;

			myAddButton.Enabled = hasText;
			// Change needs a target whose name differs from the typed text. Example: with a symbol
			// selected and its own name shown, Change is disabled until the text is edited.
			myChangeButton.Enabled = hasText && changeTarget != null && !IsShownInSymbolTextBox(changeTarget);
			myAddCurvesButton.Enabled = curvesAllowed;
			myAddSpreadsButton.Enabled = curvesAllowed;
			// Modify applies only to the current chart, even when enablements are computed for
			// another chart.
			myModifyButton.Enabled = chart == myChartControl.Chart && CreateModifyForwardCurveOrSpreadMenuItem().Enabled;
			myDeleteButton.Enabled = CanDelete(selected);
			myBringToFrontButton.Enabled = CanBringToFront(selected);

			// The finder takes no time scale and no empty selection: a dragged time axis and a
			// deleted pane leave those selected.
			LayerObject owner = selected == null || selected is TimeScale ? null : LayerObjectFinder.GetMainLayerObject(selected, false);
			PlotOwner plotOwner = owner as PlotOwner;
			// A plot-style choice makes sense only when more than one compatible style exists.
			myPlotStyleButton.Enabled = plotOwner != null && plotOwner.CompatiblePlotStyles.Length > 1;

			// The colour comes either from the wrapper's Colored object or from the selection
			// itself. Anything else leaves the picker disabled.
			Colored colored = (selected is WithColored) ? ((WithColored)selected).Colored : selected as Colored;
			myColorPicker.Enabled = colored != null && colored.IsColored;
			// The picker takes the selection's colour, so the next pick starts from what is drawn.
			if (myColorPicker.Enabled)
				myColorPicker.Color = colored.Color;

			// The menu entries exist only after BuildMenus. Before that, only the toolbar is
			// updated.
			if (myPropertiesMenuItem != null)
			{
				myPropertiesMenuItem.Enabled = CreatePropertiesMenuItem(owner).Enabled;
				myBringToFrontMenuItem.Enabled = myBringToFrontButton.Enabled;
				myChangeLineWidthMenuItem.Enabled = selected is LineWidthConfigurablePlot;
				myChangeLineStyleMenuItem.Enabled = selected is LineConfigurablePlot;
				UpdateEditMenu();
			}

			// Fonts are replaced only when their boldness is wrong, so an unchanged state creates
			// no new Font.
			if (Font != null && myChangeButton.Font != null && myAddButton.Font != null)
			{
				if (myChangeButton.Font.Bold != myChangeButton.Enabled)
					myChangeButton.Font = new Font(Font, myChangeButton.Enabled ? FontStyle.Bold : FontStyle.Regular);
				bool addBold = myAddButton.Enabled && !myChangeButton.Enabled;
				if (myAddButton.Font.Bold != addBold)
					myAddButton.Font = new Font(Font, addBold ? FontStyle.Bold : FontStyle.Regular);
			}
		}

		/// <summary>
		/// Already on top: the last object of the top layer, the top layer of a scale's pane, the
		/// last object of the time scale.
		/// </summary>
		private static bool CanBringToFront(object selected)
		{
			// False when the object is already on top. For a visual object that means its layer is
			// the pane's top layer and it has the highest z-order in whichever list holds it.
			if (selected is VisualObject)
			{
				VisualObject vo = (VisualObject)selected;
				Layer layer = vo.Owner.Layer;
				if (layer == null)
					return false;
				// A visual object sits either above or below the grid, and its height counts
				// within that list. Example: with three objects above the grid in the top layer,
				// the one at height 2 is already on top, while the one at height 1 is not.
				IList objects = layer.VisualObjects.Contains(vo) ? layer.VisualObjects : layer.VisualObjectsBelowGrid;
				return layer.LayerGroup.TopLayer != layer || layer.GetObjectZOrderHeight(vo) != objects.Count - 1;
			}
			if (selected is ValueScale)
			{
				ValueScale vs = (ValueScale)selected;
				// A scale is already in front when its first layer is the pane's top layer.
				return vs.LayerGroup.TopLayer != vs.Layers[0];
			}
			if (selected is TimeScaleObject)
			{
				TimeScaleObject tso = (TimeScaleObject)selected;
				IList objects = tso.Owner.TimeScaleObjects;
				// A time-scale object is in front when it is last in its owner's list.
				return objects.IndexOf(tso) != objects.Count - 1;
			}
			return false;
		}

		/// <summary>
		/// The object the Change button replaces: the selected data source object, or the single
		/// main one of a selected pane or scale.
		/// </summary>
		private static LayerObject GetChangeTarget(Chart chart)
		{
			object selected = chart.SelectionManager.SelectedObject;
			// Time scales and an empty selection are excluded here before the finder is called, as
			// in UpdateToolbarAndMenuEnablements.
			if (selected == null || selected is TimeScale)
				return null;
			LayerObject target = LayerObjectFinder.GetMainLayerObject(selected, false);
			// Only data-source providers can be replaced. Drawings and other objects give null,
			// which disables Change.
			return target is ChartDataSourceProvider ? target : null;
		}

		private bool IsShownInSymbolTextBox(LayerObject layerObject)
		{
			// Compares the trimmed field text with the name the field would show for the object.
			return mySymbolEntryField.Text.Trim() == GetSymbolTextBoxText(layerObject);
		}

		private static string GetSymbolTextBoxText(LayerObject layerObject)
		{
			// A placeholder symbol shows as an empty field rather than by its name.
			if (layerObject is Symbol && ((Symbol)layerObject).IsPlaceholder)
				return "";
			return layerObject.GetLongName();
		}

		/// <summary>
		/// Shows the name of the object the Change button would replace, ready to be typed over.
		/// </summary>
		internal void UpdateSymbolTextBox()
		{
			// Does nothing before the toolbar or the first page exists.
			if (myChartControl == null || mySymbolEntryField == null)
				return;
			LayerObject target = GetChangeTarget(myChartControl.Chart);
			// With no replaceable target, the field keeps whatever the user typed.
			if (target == null)
				return;
			string text = GetSymbolTextBoxText(target);
			// The text is assigned only when it differs, so an equal text is left as it is before
			// select-all.
			if (mySymbolEntryField.Text != text)
				mySymbolEntryField.Text = text;
			// Selecting everything lets the next typed character replace the name.
			mySymbolEntryField.SelectAll();
		}

		private void OnSelectionChanged(object before, object after)
		{
			// Enablements come first, so Change is judged against the text before the field is
			// refilled. UpdateSymbolTextBox then shows the new target's name.
			UpdateToolbarAndMenuEnablements();
			UpdateSymbolTextBox();
		}

		/// <summary>
		/// A plot asked to make its settings the default of its style; done through the undo
		/// buffer.
		/// </summary>
		private void OnNewPlotStyleDefaultsSetRequested(PlotStyle plotStyle, AdditionalSettings settings)
		{
			// Going through the undo buffer lets the default change be undone like any other edit.
			UndoBuffer.Get.Execute(new ChangePlotStyleDefaults(plotStyle, settings));
		}

		/// <summary>
		/// Repaints every pane of every tab, so that the axes follow the window's active state.
		/// </summary>
		private void TriggerLayerGroupsInvalidation()
		{
			// Nothing is repainted before the tab control exists.
			if (myTabs == null)
				return;
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				Chart chart = ((ChartTabPage)myTabs.TabPages[i]).ChartControl.Chart;
				foreach (LayerGroup layerGroup in chart.LayerGroups)
					layerGroup.Invalidate();
			}
		}

		#endregion

		#region Toolbar handlers

		/// <summary>
		/// Replaces the object the selection names with the expression typed, keeping its colours.
		/// </summary>
		private void OnChangeButtonClicked(object sender, EventArgs e)
		{
			// Nothing is replaced unless the selection names a data-source object.
			LayerObject target = GetChangeTarget(myChartControl.Chart);
			if (target == null)
				return;
			string newSymbolText = mySymbolEntryField.Text;
			// The validator can rewrite the text through ref. The field is updated before the
			// invalid check, so the user sees the rewritten text even when replacement stops.
			bool invalid = !DalleZo.Avalanche.ExpressionFunctions.InputValidator.UpdateValidateAndShowHint(myKit, ref newSymbolText, DalleZo.Avalanche.ExpressionFunctions.PreferWhat.Credit, mySymbolEntryField.CurrentTextBox);
			if (mySymbolEntryField.Text != newSymbolText)
				mySymbolEntryField.Text = newSymbolText;
			if (invalid)
				return;
			// Colours are kept from the first visual object: two if it also has an alternate
			// colour, one if it is only Colored. With no coloured plot, the pane picks a colour
			// pair.
			VisualObject plot = target.GetVisualObjects().Length != 0 ? target.GetVisualObjects()[0] : null;
			Color[] colors;
			if (plot is Colored)
				colors = (plot is AlternateColored)
					? new Color[] { ((Colored)plot).Color, ((AlternateColored)plot).AlternateColor }
					: new Color[] { ((Colored)plot).Color };
			else
				colors = target.Layer.LayerGroup.GetGoodObjectColorWithAlternate();
			try
			{
				// The replacement runs as a chart action on the target's scale, and the new object
				// is built with the current plot-style defaults.
				SerializedSaveable package = CreateAndPackageLayerObjectFromExpression(newSymbolText, colors, target, ChartsTemplate.GetPlotStyleDefaults());
				myChartControl.Chart.ExecuteAction(new ReplaceObjectAction(target, package, myChartControl.Chart, true), target.Layer.ValueScale);
				mySymbolEntryField.SelectAll();
			}
			catch (DalleZo.Avalanche.Expressions.ExpressionException ex)
			{
				// A parse error shows a hint at its column in the field. A field that is on no
				// toolbar shows nothing.
				ToolbarAutoCompleteTextBox textBox = mySymbolEntryField.CurrentTextBox;
				if (textBox != null)
					DalleZo.Avalanche.ExpressionFunctions.InputValidator.ShowHint(newSymbolText, ex.InputPosition.Column, ex.Message, true, textBox);
			}
			// Runs after success and after failure alike, since either can change what Change
			// allows.
			UpdateToolbarAndMenuEnablements();
		}

		private void OnDeleteButtonClicked(object sender, EventArgs e)
		{
			// The button goes through the key handler, so both follow the same rules and the same
			// enabled check.
			DeleteobjectAction();
			UpdateToolbarAndMenuEnablements();
		}

		private void OnPlotStyleButtonPressed(object sender, EventArgs e)
		{
			// Menu items are cloned because a WinForms item can belong to only one menu at a time.
			// The styles submenu keeps its own items.
			LayerObject owner = LayerObjectFinder.GetMainLayerObject(myChartControl.Chart.SelectionManager.SelectedObject, false);
			MenuItem styles = CreateChangePlotStyleMenuItem(owner as PlotOwner);
			ContextMenu menu = new ContextMenu();
			foreach (MenuItem item in styles.MenuItems)
				menu.MenuItems.Add(item.CloneMenu());
			ShowMenuUnderButton(menu, myPlotStyleButton);
		}

		private void OnNewColorPickerColor(object sender, Color newColor)
		{
			object selected = myChartControl.Chart.SelectionManager.SelectedObject;
			Colored colored = (selected is WithColored) ? ((WithColored)selected).Colored : selected as Colored;
			// Nothing is recorded when the picked colour equals the current one, so the undo
			// buffer gets no empty steps.
			if (colored != null && colored.IsColored && colored.Color != newColor)
				UndoBuffer.Get.Execute(new ChangeColorAction(colored, newColor, colored.Color));
		}

		/// <summary>
		/// Opens the menu under the button's drop-down, or at the window's corner while the button
		/// is on no toolbar.
		/// </summary>
		private void ShowMenuUnderButton(ContextMenu menu, ToolbarDropDownButtonProxy button)
		{
			// A proxy's button exists only while the button sits on a toolbar, hence the null and
			// parent checks.
			ToolbarDropDownButton current = button.CurrentDropDownButton;
			if (current != null && current.Parent != null)
			{
				// The button's bounds are mapped from its toolbar to the screen, then into this
				// window's client area. The menu opens at the button's lower-left corner.
				Rectangle onScreen = current.Parent.RectangleToScreen(current.Bounds);
				Rectangle inWindow = this.RectangleToClient(onScreen);
				menu.Show(this, new Point(inWindow.Left, inWindow.Bottom));
			}
			else
				menu.Show(this, new Point(0, 0));
		}

		#endregion

		#region Keyboard on the chart

		/// <summary>
		/// The window's key bindings reach the chart through the tool; a letter or digit typed on
		/// the chart starts symbol entry in the toolbar field.
		/// </summary>
		private void AddEvents(ChartTool tool)
		{
			// Hooks all fifteen key events of the tool: down, up, press and the two input queries,
			// for each of layer groups, value scales and the time scale. RemoveEvents undoes each
			// one.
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

		private void RemoveEvents(ChartTool tool)
		{
			// Must mirror AddEvents exactly. Any handler left attached would keep this window
			// reachable from the tool.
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
		private static bool IsSymbolStartChar(char c)
		{
			// Example: 'A', '7', '=', '$', '#', '@' and '.' start symbol entry, while a space or
			// '-' does not.
			return char.IsLetterOrDigit(c) || c == '=' || c == '$' || c == '#' || c == '@' || c == '.';
		}

		private void ProcessKeyDown(KeyEventArgs e)
		{
			// A key already handled elsewhere is left alone, and a key the mapper does not bind
			// stays unhandled.
			if (!e.Handled && myKbdMapper != null && myKbdMapper.ProcessKeyDown(e.KeyData))
				e.Handled = true;
		}

		private void ProcessKeyUp(KeyEventArgs e)
		{
			if (!e.Handled && myKbdMapper != null && myKbdMapper.ProcessKeyUp(e.KeyData))
				e.Handled = true;
		}

		/// <summary>
		/// A bound character runs its action; a symbol character goes to the symbol field, which
		/// Escape leaves again for the component remembered by the caller.
		/// </summary>
		private bool ProcessKeyPress(KeyPressEventArgs e)
		{
			if (e.Handled)
				return false;
			// Key bindings are checked before symbol characters, so a bound character never
			// reaches the symbol field.
			if (myKbdMapper != null && myKbdMapper.ProcessKeyPress(e.KeyChar))
			{
				e.Handled = true;
				return true;
			}
			if (IsSymbolStartChar(e.KeyChar) && mySymbolEntryField != null)
			{
				// The field takes the focus first, and the typed character is then forced into it
				// so it is not lost.
				mySymbolEntryField.Focus();
				mySymbolEntryField.ForceKey(e.KeyChar);
				e.Handled = true;
				return true;
			}
			return false;
		}

		private bool IsInputKey(Keys key)
		{
			// Set() on the query marks the key as one this window wants, but only for keys that
			// have a binding.
			return myKbdMapper != null && myKbdMapper.IsInputKey(key);
		}

		private bool IsInputSymbolChar(char c)
		{
			// A character counts as input when it has a binding or can start a symbol, which
			// matches what ProcessKeyPress handles.
			return (myKbdMapper != null && myKbdMapper.IsInputChar(c)) || IsSymbolStartChar(c);
		}

		private void OnLayerGroupKeyDown(LayerGroup layerGroup, KeyEventArgs e) { ProcessKeyDown(e); }
		private void OnLayerGroupKeyUp(LayerGroup layerGroup, KeyEventArgs e) { ProcessKeyUp(e); }
		private void OnLayerGroupKeyPress(LayerGroup layerGroup, KeyPressEventArgs e)
		{
			// Remembers the pane only when the key was consumed.
			if (ProcessKeyPress(e))
				myLGroup = layerGroup;
		}
		private void OnIsLayerGroupInputKey(LayerGroup layerGroup, Keys key, ref IsInputKeyData isInputKey)
		{
			if (IsInputKey(key))
				isInputKey.Set();
		}
		private void OnIsLayerGroupInputSymbolChar(LayerGroup layerGroup, char c, ref IsInputKeyData isInputKey)
		{
			if (IsInputSymbolChar(c))
				isInputKey.Set();
		}

		private void OnValueScaleKeyDown(ValueScale valueScale, KeyEventArgs e) { ProcessKeyDown(e); }
		private void OnValueScaleKeyUp(ValueScale valueScale, KeyEventArgs e) { ProcessKeyUp(e); }
		private void OnValueScaleKeyPress(ValueScale valueScale, KeyPressEventArgs e)
		{
			// Remembers the value scale only when the key was consumed.
			if (ProcessKeyPress(e))
				myVScale = valueScale;
		}
		private void OnIsValueScaleInputKey(ValueScale valueScale, Keys key, ref IsInputKeyData isInputKey)
		{
			if (IsInputKey(key))
				isInputKey.Set();
		}
		private void OnIsValueScaleInputSymbolChar(ValueScale valueScale, char c, ref IsInputKeyData isInputKey)
		{
			if (IsInputSymbolChar(c))
				isInputKey.Set();
		}

		private void OnTimeScaleKeyDown(TimeScale timeScale, KeyEventArgs e) { ProcessKeyDown(e); }
		private void OnTimeScaleKeyUp(TimeScale timeScale, KeyEventArgs e) { ProcessKeyUp(e); }
		private void OnTimeScaleKeyPress(TimeScale timeScale, KeyPressEventArgs e)
		{
			// Remembers the time scale only when the key was consumed.
			if (ProcessKeyPress(e))
				myTScale = timeScale;
		}
		private void OnIsTimeScaleInputKey(TimeScale timeScale, Keys key, ref IsInputKeyData isInputKey)
		{
			if (IsInputKey(key))
				isInputKey.Set();
		}
		private void OnIsTimeScaleInputSymbolChar(TimeScale timeScale, char c, ref IsInputKeyData isInputKey)
		{
			if (IsInputSymbolChar(c))
				isInputKey.Set();
		}

		#endregion

		#region Tracking

		/// <summary>
		/// The tracking choices, the one in use checked.
		/// </summary>
		private void FillTrackingMenu(Menu.MenuItemCollection menuItems)
		{
			// Exactly one choice is checked. "No Tracking" applies when the tool is not a
			// data-info tool; Data, Bar and Cross go by mode for non-sticky tools; Sticky applies
			// to sticky tools that are not page-wide. Example: a sticky page-wide tool checks only
			// Page-Wide.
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

		private static void AddTrackingItem(Menu.MenuItemCollection menuItems, string text, EventHandler handler, bool isChecked)
		{
			MenuItem item = new MenuItemWithErrorHandling(text, handler);
			// Radio-check draws each tracking entry as one of a group.
			item.RadioCheck = true;
			item.Checked = isChecked;
			menuItems.Add(item);
		}

		private bool IsGlobalTracking(ChartTool tool)
		{
			// Page-wide tracking is recognised by the template type that created the tool.
			return tool != null && tool.CreatorType == typeof(PageWideTrackingToolTemplate);
		}

		/// <summary>
		/// Ends the tracking of every tab of every peer window.
		/// </summary>
		private void OnNoTracking()
		{
			// Tracking stops in every peer chart, not only in this window.
			CallForAllPeerCharts(new VoidFunction(StopTracking));
		}

		private void OnNoTrackingChosen(object sender, EventArgs args)
		{
			OnNoTracking();
		}

		#endregion

		#region Templates

		/// <summary>
		/// The window's two templates: "Stretch Chart" shows intraday bars stretched over the
		/// width, "Fixed Chart" daily bars of fixed width.
		/// </summary>
		public void ApplyTemplate(string templateName)
		{
			// Any name other than "Stretch Chart" gives the fixed daily layout. Example: "Stretch
			// Chart" stretches every page and switches it to ten-minute bars.
			bool stretched = templateName == "Stretch Chart";
			Aggregation aggregation = stretched ? Aggregation.Intraday10min : Aggregation.Daily;
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				Chart chart = ((ChartTabPage)myTabs.TabPages[i]).ChartControl.Chart;
				chart.IsStretched = stretched;
				chart.SimpleTimeSeriesProperties.Aggregation = aggregation;
			}
			// The caption is rebuilt because its prefix depends on whether the aggregation is
			// intraday.
			CreateCaption();
			UpdateToolbarAndMenuEnablements();
		}

		#endregion

		#region DOM and printing

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			// Each page's chart is exposed under the key "Chart" plus its index, for example
			// Chart0 and Chart1.
			for (int i = 0; i < myTabs.TabPages.Count; i++)
				collection.Add("Chart" + i, ((ChartTabPage)myTabs.TabPages[i]).ChartControl.Chart);
		}

		public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
		{
			// There is something to print once a current chart control exists.
			return myChartControl != null;
		}

		/// <summary>
		/// Holds the series, formats and time zones of the selected chart's sources for the
		/// print, so that every page comes from the same data.
		/// </summary>
		public void CreateSnapshot(WSPrintFlags wsPrintFlags)
		{
			// An earlier snapshot is released first, so repeated calls do not hold on to old
			// references.
			DropSnapshot();
			ArrayList statuses = new ArrayList();
			ArrayList series = new ArrayList();
			ArrayList offsets = new ArrayList();
			ArrayList formats = new ArrayList();
			foreach (Pane pane in myChartControl.Chart.Panes)
			{
				foreach (Layer layer in pane.LayerGroup.Layers)
				{
					foreach (LayerObject lo in layer.LayerObjects)
					{
						ChartDataSourceProvider provider = lo as ChartDataSourceProvider;
						if (provider == null)
							continue;
						// Only the identity is released here. The series, format and offset are
						// kept until DropSnapshot releases them.
						ChartDataSourceProxy identity = provider.GetImbuedIdentity();
						TimeSeries ts = identity.GetTimeSeries();
						LiveFormatDef format = identity.GetFormatDef();
						TimeZoneOffset offset = identity.GetTimeZoneOffset();
						identity.DecrementRefCount();
						// One composite status per data source keeps that source's series, format
						// and offset together.
						CompositeStatus status = new CompositeStatus();
						status.Add(ts, format, offset);
						statuses.Add(status);
						series.Add(ts);
						formats.Add(format);
						offsets.Add(offset);
					}
				}
			}
			myPrintingCompositeStatuses = (CompositeStatus[])statuses.ToArray(typeof(CompositeStatus));
			myPrintingTimeSeries = (TimeSeries[])series.ToArray(typeof(TimeSeries));
			myPrintingLiveFormatDefs = (LiveFormatDef[])formats.ToArray(typeof(LiveFormatDef));
			myPrintingTimeZoneOffsets = (TimeZoneOffset[])offsets.ToArray(typeof(TimeZoneOffset));
		}

		public void DropSnapshot()
		{
			// The arrays are set and cleared together, so a null series array means there is no
			// snapshot.
			if (myPrintingTimeSeries == null)
				return;
			for (int i = 0; i < myPrintingTimeSeries.Length; i++)
			{
				// The status of each source is emptied, and its series, format and offset
				// references are released.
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

		/// <summary>
		/// Nothing is needed before printing; CreateSnapshot holds the data.
		/// </summary>
		public void BeginPrint(WSPrintEventArgs e)
		{
		}

		/// <summary>
		/// The selected chart on one page: laid out anew in the page's margins and drawn component
		/// by component.
		/// </summary>
		public void PrintPage(WSPrintPageEventArgs e)
		{
			Chart chart = myChartControl.Chart;
			Graphics g = e.Graphics;
			Rectangle margins = e.MarginBounds;
			// Layout is done in a print context with the printer's resolution, sized to the margin
			// box and placed at the origin. The margin offset is applied afterwards through the
			// transform.
			PrintRenderingContext context = new PrintRenderingContext(g.DpiX, g.DpiY, margins);
			context.IsForcedBW = e.IsForcedBW;
			context.SetBounds(chart, 0, 0, margins.Width, margins.Height);
			context.SetVisible(chart, true);
			// The chart and its components are laid out in the print context, which leaves the
			// on-screen layout untouched.
			chart.DoLayoutWithChildren(g, context);

			// Each draw saves and restores the graphics state, so one translation and clip does
			// not carry into the next.
			System.Drawing.Drawing2D.GraphicsState state = g.Save();
			g.TranslateTransform(margins.X, margins.Y);
			g.SetClip(new Rectangle(0, 0, margins.Width, margins.Height));
			chart.Render(g, context);
			g.Restore(state);

			// Each visible component is drawn at its absolute position in the layout, shifted by
			// the margins and clipped to its own bounds.
			foreach (ChartingComponent component in chart.GetAllChartingComponents())
			{
				if (!context.IsVisible(component))
					continue;
				Rectangle bounds = context.GetAbsolutePosition(component);
				state = g.Save();
				g.TranslateTransform(margins.X + bounds.X, margins.Y + bounds.Y);
				g.SetClip(new Rectangle(0, 0, bounds.Width, bounds.Height));
				component.Render(g, context);
				g.Restore(state);
			}
			// The whole chart fits one page.
			e.HasMorePages = false;
		}

		public void EndPrint(WSPrintEventArgs e)
		{
		}

		/// <summary>
		/// The window's caption on the left, the tab's title on the right.
		/// </summary>
		public string PrintHeaderText(PrintHeaderTextPosition position)
		{
			// Left gives the window caption, Right gives the selected page's title or "" when no
			// page is selected, and any other position gives "".
			switch (position)
			{
				case PrintHeaderTextPosition.Left:
					return Caption;
				case PrintHeaderTextPosition.Right:
					return myTabs.SelectedTab == null ? "" : myTabs.SelectedTab.Title;
				default:
					return "";
			}
		}

		#endregion

		#endregion

	}
}
