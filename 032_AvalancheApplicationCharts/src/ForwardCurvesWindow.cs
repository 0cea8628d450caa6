using System;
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
		private new const int RecentStudiesToDisplay   = 5;
		private new const int RecentStudiesHistory     = 100;

		private ErgonomicName myCaptionErgonomicName;

		private LocalKeyboardMapper myKbdMapper       = null;
		private static KeyboardActionRecord[] ourKeyBindingList    = null;
		private static string ourContextName          = null;

		// non-serialized members
		[NonSerialized]
		private ValueScale myVScale                           = null;
		[NonSerialized]
		private TimeScale myTScale                            = null;
		[NonSerialized]
		private LayerGroup myLGroup                           = null;


		private MenuItem myViewMenuItem;
		private MenuItem myStudyMenu = new MenuItem("Study", 
									   new MenuItem[]{new MenuItem("None")});
		private MenuItem mySeasonalMenu = new MenuItem("Seasonal",
										  new MenuItem[]{new MenuItem("None")});
		private MenuItem myForwardCurveMenu = new MenuItem("Forward Curve", 
											  new MenuItem[]{new MenuItem("None")});
		private MenuItem myPropertiesMenuItem;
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
		private int myPrevSelectedTabIndex;
		
		private bool myTabSelectionChangesSuspended = false;


		// Non-serialized toolbar items
		[NonSerialized]
		private ToolbarAutoCompleteTextBoxProxy mySymbolEntryField;
		[NonSerialized]
		private ToolbarButtonProxy myPickSymbolButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myAddButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myAddCurvesButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myAddSpreadsButton;
		[NonSerialized]
		private ToolbarDropDownButtonProxy myModifyButton;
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
		[NonSerialized]
		private Kit myKit = null;

		// Non-serialized members for printing
		private CompositeStatus[] myPrintingCompositeStatuses = null;
		private TimeSeries[] myPrintingTimeSeries = null;
		private TimeZoneOffset[] myPrintingTimeZoneOffsets = null;
		private LiveFormatDef[] myPrintingLiveFormatDefs = null;

		// Other non-serialized members
		private bool myInStopPageWideTracking = false;

		public override string[] GetToolbarSlotNames()
		{
			return new string[] {"Active Plug-in", "Chart Tools", "Drawing Tools"};
		}

		public ForwardCurvesWindow(Kit kit, ChartTabData chartTabData)
		{
			this.Caption = "Fixed Chart";
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			myKit = kit;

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

			BuildMenus();
			BuildToolbars();
			UpdateToolbarAndMenuEnablements();

			// Listen for menu events
			ContextMenuOpenedByLayerGroup   += new ContextMenuOpened(OnContextMenuOpenedByLayerGroup);
			ContextMenuOpenedByValueScale   += new ContextMenuOpened(OnContextMenuOpenedByValueScale);
			ContextMenuOpenedByTimeScale    += new ContextMenuOpened(OnContextMenuOpenedByTimeScale);

			// Select the right initial page
			this.SelectTabPage(chartTabData.SelectedTab, -1);
			myTabs.SelectionChanged       += new EventHandler(OnTabsSelectionChanged);
			SetSelectionToolInAllTabs();

			InitKeys();
		}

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

			int selectedTab = 0;
			using(XmlReadBlock block = new XmlReadBlock(reader,"ForwardCurvesWindow"))
			{
				// Only versions 1 through 4 are accepted; any other value in the Version attribute
				// fails the check before anything else is read.
				int version = int.Parse(block.GetAttribute("Version"));
				Param.Check(version == 1 || version == 2 || version == 3 || version == 4);

				// Version 2 alone wrote a TrackingCursor element ahead of the data window
				// settings, so it has to be consumed first to keep the reader aligned with what
				// follows.
				if (version == 2)
				{
					// version 2 - read dummy element that my preceding tracking cursor
					XmlUtils.ReadAttributeOnlyElement(reader, "TrackingCursor");
				}

				// Versions 1 and 2 stored data window settings; they are read and thrown away so
				// the reader reaches the chart data. The location element was only written when
				// the window was visible, so it is only read in that case.
				if (version < 3)
				{
					// Eat dummy old data window settings
					bool dataWindowVisible = XmlUtils.ReadBoolElement(reader, "DataWindowVisible");
					if (dataWindowVisible == false)
						new System.Drawing.Point(0,0);
					else
						XmlUtils.ReadPointElement(reader, "DataWindowLocation");
				}

				myKit = kit;

				InitTabControl();

				// Version 3 stored a single chart with no tab block, no title and the caller's
				// time series properties; versions 1, 2 and 4 store NumTabs, SelectedTab and one
				// ChartTab block per tab, each with its own aggregation.
				if(version == 3)
				{
					ChartControl chartControl = new ChartControl(kit, reader, sharedObjects, props);
					chartControl.Dock = DockStyle.Fill;

					chartControl.Chart.SelectFirstLayerGroup();		//Sets the default tool to Selection tool
					CreateAndAddPageWithChartControl(chartControl); // without a specific title
				}
				else {
					int numTabs = int.Parse(block.GetAttribute("NumTabs"));
					selectedTab = int.Parse(block.GetAttribute("SelectedTab"));

					for (int idx = 0; idx < numTabs; ++idx)
					{
						using (XmlReadBlock tabBlock = new XmlReadBlock(reader, "ChartTab"))
						{
							string tabName = tabBlock.GetAttribute("Title");

							// The order here must match Save: the aggregation comes before the
							// chart inside each ChartTab block, and each tab gets its own
							// properties built from that aggregation.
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

		private void InitCaptionEvents()
		{
			InitCaptionEvents(myChartControl.Chart);
		}

		private void InitCaptionEvents(Chart chart)
		{
			chart.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
		}
		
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

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			// enable/disable bold font determination
			// the check for null prevents the catestrophic circular condition when avalanche main forwards this event to all plug-in controls
			if (Font != null || myChangeButton.Font != null || myAddButton.Font != null)
			{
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
	
		
		private void OnTimeSeriesPropertiesChangedLater()
		{
			// This runs later from the message queue, so the window may already be disposed.
			if (!IsDisposed)
				CreateCaption();
		}

		private void CreateCaption()
		{
			CreateCaption(myChartControl.Chart);
		}
		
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
							// The identity and the name each hold a reference that is released
							// right after use. The name is released only after it has been
							// appended, because Append needs it to still be alive.
							ChartDataSource cds = cdsp.GetImbuedIdentity();
							ErgonomicName en = cds.GetErgonomicName();
							cds.DecrementRefCount();
							cds = null;
							
							if(first == false)
								cen.Append(", ");
							else
								first = false;
							
							cen.Append(en);
							en.DecrementRefCount();
							en = null;
						}
					}
				}
			}
			
		    // The old compound name is released and unhooked before the new one is stored, so
		    // repeated caption rebuilds do not leak references or leave stale handlers behind.
		    DisposeOfOldErgonomicNameIfItExists();
			
			myCaptionErgonomicName = cen;
			myCaptionErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnCaptionErgonomicNameChanged);
						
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
	
		
		private void OnCaptionErgonomicNameChangedLater()
		{
			// The name can already be released or the window disposed by the time this posted call
			// runs.
			if(myCaptionErgonomicName != null && IsDisposed == false)
			{
				this.Caption = GetCaptionFromErgonomicName(myCaptionErgonomicName, myChartControl.Chart);
			}
		}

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

		public ChartTabData GetChartTabData()
		{
			int numTabs = myTabs.TabPages.Count;
			string[] names = new string[numTabs];
			ChartControl[] controls = new ChartControl[numTabs];

			for (int idx = 0; idx < numTabs; ++idx)
			{
				// The i-th name and the i-th control come from the same page, so the two arrays
				// line up index for index.
				ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[idx]).ChartControl;
				names[idx] = myTabs.TabPages[idx].Title;
				controls[idx] = chartControl;
			}

			ChartTabData goo = new ChartTabData(myTabs.SelectedIndex, names, controls);
			return goo;
		}

		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			
			using(XmlWriteBlock block=new XmlWriteBlock(writer, "ForwardCurvesWindow"))
			{
				// Bumping this number means adding a matching branch to the XML constructor, which
				// rejects any version above 4.
				writer.WriteAttributeString("Version", "4");
				// NumTabs and SelectedTab are read back as integers, and SelectedTab is passed
				// straight to SelectTabPage on load.
				writer.WriteAttributeString("NumTabs", myTabs.TabPages.Count.ToString());
				writer.WriteAttributeString("SelectedTab", myTabs.SelectedIndex.ToString());

				for (int idx = 0; idx < myTabs.TabPages.Count; ++idx)
				{
					using (XmlWriteBlock tabBlock = new XmlWriteBlock(writer, "ChartTab"))
					{
						writer.WriteAttributeString("Title", myTabs.TabPages[idx].Title);
						ChartControl chartControl = ((ChartTabPage) myTabs.TabPages[idx]).ChartControl;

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

		private void InitKeys()
		{
			if (myKbdMapper == null)
			{
				this.myKbdMapper = new LocalKeyboardMapper("Chart");
			}

			// The bindings are static and shared by every window; they are built once, the first
			// time any window sets up its keys.
			if (ourKeyBindingList == null)
			{
				ResetSettings();
			}

			// Entries 1 and 2 are Delete Object and Bring to top in the order ResetSettings
			// builds; reordering that array changes which key runs which action.
			myKbdMapper.DefineAction(ourKeyBindingList[1], new KeyboardShortcutHandler(this.DeleteobjectAction));
			myKbdMapper.DefineAction(ourKeyBindingList[2], new KeyboardShortcutHandler(this.BringToTopObjectAction));

			KeyboardContextMapper.Instance.RefreshKeyboardMap += new RefreshKeyboardMapEvent(RefreshKeys);
		}
		
		private void RefreshKeys()
		{
			foreach(KeyboardActionRecord ii in ourKeyBindingList)
			{
				this.myKbdMapper.ChangeAction(ii);
			}
		}

		private void DeleteobjectAction()
		{
			object o = myChartControl.Chart.SelectionManager.SelectedObject;
			// The shortcut follows the toolbar: when the Delete button is disabled, the key does
			// nothing.
			if (!myDeleteButton.Enabled)
				return;
			if (o == null)
				return;
			if (o is VisualObject || o is LayerObject)
			{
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
				// When the scale owns every layer in its group, removing its layers would empty
				// the pane, so the whole pane goes instead, but never the last pane. Otherwise
				// only the scale's layers are removed.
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

		private void BringToTopObjectAction()
		{
			object o = myChartControl.Chart.SelectionManager.SelectedObject;
			// The shortcut follows the toolbar: when the Bring to front button is disabled, the
			// key does nothing.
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
				// Only the scale's first layer is raised, so this branch assumes the selected
				// scale has at least one layer.
				Layer l = (Layer) ((ValueScale) o).Layers[0];
				UndoBuffer.Get.Execute(new BringLayerToTopAction(l));
			}
			else if (o is TimeScaleObject)
			{
				TimeScaleObject tso = (TimeScaleObject) o;
				UndoBuffer.Get.Execute(new BringTimeScaleObjectToTopAction(tso));
			}
			UpdateToolbarAndMenuEnablements();
		}

		private static void SaveSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(ourKeyBindingList, "KeyBindingList");
			adapter.Flush();
		}

		private static void LoadSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			// The loaded bindings are overwritten right away by ResetSettings, so the defaults
			// always win over what was read.
			ourKeyBindingList = (KeyboardActionRecord[]) adapter.Deserialize();
			ResetSettings();
		}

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

		private void OnChartChangedLater()
		{
			// This runs later from the message queue, so the window may already be disposed.
			if (!IsDisposed)
				CreateCaption();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
				// Caption handlers and the caption name are released first, while myChartControl
				// is still valid.
				CleanupCaptionEventsAndData();

				// Stop listening for events
				myChartControl.Chart.ChartChanged             -= new ChartChanged(OnChartChanged);
				myChartControl.Chart.ChartToolChanged         -= new ChartToolChanged(ChartToolChange);
				myChartControl.Chart.SelectionManager.SelectionChanged -= new SelectionChanged(OnSelectionChanged);
				myTabs.SelectionChanged       -= new EventHandler(OnTabsSelectionChanged);

				// Panes only delete the objects their context menus created - since Chart+ContextMenus are
				// DomObjects, they will never be explicitly disposed by the underlying mechanics.  This loop
				// makes sure that all the MenuItems are removed.
				foreach(MenuItem m in TopLevelMenuItems)
					m.Dispose();

				CleanupTabControl();
			}
			base.Dispose(disposing);
		}

		public void UpdateCtrlStatus(Control ctrl)
		{
			this.OnControlRemoved(new ControlEventArgs(ctrl));
		}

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
		
			BuildMenus();
			BuildToolbars();
			InitKeys();
			ContextMenuOpenedByLayerGroup   += new ContextMenuOpened(OnContextMenuOpenedByLayerGroup);
			ContextMenuOpenedByValueScale   += new ContextMenuOpened(OnContextMenuOpenedByValueScale);
			ContextMenuOpenedByTimeScale    += new ContextMenuOpened(OnContextMenuOpenedByTimeScale);
		}
	}
}
