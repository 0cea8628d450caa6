using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Reflection;
#if !PocketPC
using LorleZo;
using AvalancheResources;
#endif
using System.Xml;

using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Runtime.Serialization;
using DalleZo.Utility.Serialization;
using DalleZo.Serialization.CleanXml;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Avalanche.Utility;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.Toolbars;

namespace Avalanche.Application.Charts {
    [Order(20)]
    public class ForwardCurvesTemplate : FormTemplate {
		private const string FORWARD_CURVES_TOOLBAR = "Forward Curves";
		internal const string FORWARD_CURVES_TOOLS_TOOLBAR = "Forward Curves Tools";
		internal const string FORWARD_CURVES_DRAWING_TOOLS_TOOLBAR = "Forward Curves Drawing Tools";

        public const string ADD_BUTTON = "ForwardCurve.AddDropDownNutton";
		public const string CHANGE_BUTTON = "ForwardCurve.ChangeDropDownButton";
		public const string DELETE_BUTTON = "ForwardCurve.DeleteButton";
		public const string BRING_TO_FRONT_BUTTON = "ForwardCurve.BringToFrontButton";
		public const string ADD_CURVES_BUTTON = "ForwardCurve.AddCurvesDropDownButton";
		public const string ADD_SPREADS_BUTTON = "ForwardCurve.AddSpreadsDropDownButton";
		public const string MODIFY_BUTTON = "ForwardCurve.ModifyDropDownButton";

		public const string CURSOR_TRACK_BUTTON = "ForwardCurve.CursorTrackDropDownButton";
		public const string PLOT_STYLE_BUTTON = "ForwardCurve.PlotStyleDropDownButton";
		public const string COLOR_PICKER = "ForwardCurve.ColorPicker";

		public const string DRAWING_TOOL_PREFIX = "ForwardCurve.DrawingTool.";
		public const string SNAP_BUTTON = "ForwardCurve.DrawingTool.SnapButton";

		public const string STUDY_PREFIX = "Study.";

		public const string MAIN_PREFIX = "ForwardCurve.";

		private static ChartsProperties myDefaultChartsProperties;

		private static bool myDefaultAbbreviateHeaders = false;
		private static bool myDefaultShowSymbolDescriptions = false;
		private static bool myAreDefaultChartsPropertiesInitialized = false;

		public override string MenuItemText {
			get {
				return "Fixed Chart";
			}
		}

		public override Shortcut MenuItemDefaultShortcut {
			get { return Shortcut.None; }
		}

		public override System.Drawing.Icon Icon {
			get {
				return AvalancheResources.AvalancheIcons.PlugInIcons.ForwardCurves;
			}
		}

		public override AvalancheForm NewForm(Kit kit) {
			ForwardCurvesWindow window = new ForwardCurvesWindow(kit, this);
			window.Icon = Icon;
			return window;
		}

		public override void SerializeForm(IFormatter formatter2, Stream stream, AvalancheForm form) {
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter2, stream);
			HierarchicalXmlFormatter formatter = adapter.Formatter;

			ForwardCurvesWindow chartWindow = (ForwardCurvesWindow) form;
			ChartTabData chartContents = chartWindow.GetChartTabData();

			Param.Check(chartContents.TabChartControls.Length == chartContents.TabNames.Length);

			//<TabbedChart>
			formatter.BeginWriteBlock("TabbedChart");
			{
				//<SelectedTab>#</SelectedTab>
				formatter.BeginWriteBlock("SelectedTab");
				{
					XmlStringSerializer ser = new XmlStringSerializer("SelectedTab");
					ser.Serialize(chartContents.SelectedTab.ToString());
					formatter.EmitRawXml(ser.Content);
				}
				formatter.EndWriteBlock();

				//<NumTabs>#</NumTabs>
				formatter.BeginWriteBlock("NumTabs");
				{
					XmlStringSerializer ser = new XmlStringSerializer("NumTabs");
					ser.Serialize(chartContents.TabChartControls.Length.ToString());
					formatter.EmitRawXml(ser.Content);
				}
				formatter.EndWriteBlock();

				for (int i = 0; i < chartContents.TabChartControls.Length; ++i) {
					ChartControl chartControl = chartContents.TabChartControls[i];
					string title = chartContents.TabNames[i];

					//<Chart>
					formatter.BeginWriteBlock("Chart");
					{
						//<Title>###</Title>
						XmlStringSerializer ser = new XmlStringSerializer("Title");
						ser.Serialize(title);
						formatter.EmitRawXml(ser.Content);

						SerializedSaveable al = SaveableSerializer.Serialize(
							new Saveable[]{
											  chartControl.Chart.TimeSeriesProperties.Aggregation,
											  chartControl
										  }, "ChartTabData");

						//<Graph>
						formatter.BeginWriteBlock("Graph");
						formatter.EmitRawXml(al.GraphPart);
						formatter.EndWriteBlock();

						//<Hierarchy>
						formatter.BeginWriteBlock("Hierarchy");
						formatter.EmitRawXml(al.HierarchicalPart);
						formatter.EndWriteBlock();
					}
					//</Chart>
					formatter.EndWriteBlock();
				}
			}
			//</TabbedChart>
			formatter.EndWriteBlock();
		}

		//-----------------------------------------------------------
		public override AvalancheForm DeserializeForm(IFormatter formatter2, Stream stream) {
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter2, stream);
			HierarchicalXmlFormatter formatter = adapter.Formatter;
			formatter.Context = formatter2.Context;

			string name;
			int size;
			formatter.BeginReadBlock(out name, out size);
			if (name == "TabbedChart") {
				//<SelectedTab>#</SelectedTab>
				formatter.BeginReadBlock();
				string rawXml = formatter.ReadRawXml();
				XmlStringDeserializer deser = new XmlStringDeserializer(rawXml);
				string numStr = (string) deser.Deserialize();
				int selectedTab = int.Parse(numStr);
				formatter.EndReadBlock();

				//<NumTabs>#</NumTabs>
				formatter.BeginReadBlock();
				rawXml = formatter.ReadRawXml();
				deser = new XmlStringDeserializer(rawXml);
				numStr = (string) deser.Deserialize();
				int numTabs = int.Parse(numStr);
				formatter.EndReadBlock();

				ChartControl[] chartControls = new ChartControl[numTabs];
				string[] tabNames = new string[numTabs];
				IDictionary context = new Hashtable((IDictionary) formatter.Context.Context);
				Kit kit = (Kit) context[typeof(Kit)];
				Param.Check(kit != null);
				for (int i = 0; i < numTabs; ++i) {
					//<Chart>
					formatter.BeginReadBlock();

					//<Title></Title>
					rawXml = formatter.ReadRawXml();
					deser = new XmlStringDeserializer(rawXml);
					tabNames[i] = (string) deser.Deserialize();

					//<Graph>
					formatter.BeginReadBlock();
					string graphPart = formatter.ReadRawXml();
					formatter.EndReadBlock();

					//<Hierarchy>
					formatter.BeginReadBlock();
					string hierarchyPart = formatter.ReadRawXml();
					formatter.EndReadBlock();

					formatter.EndReadBlock();

					StringReader myReader = new StringReader(hierarchyPart);
					XmlTextReader xmlReader = new XmlTextReader(myReader);
					Param.Check(xmlReader.Read());

					using (new XmlReadBlock(xmlReader, "ChartTabData")) {
						Aggregation aggregation = new Aggregation(xmlReader);

						MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(graphPart));
						IFormatter binaryFormatter = new CleanXmlFormatter();

						binaryFormatter.Binder = new IgnoreCaseAndAssemblyChangerSerializationBinder();
						ISurrogateSelector nonSerialized = new NonSerializedEventsSurrogateSelector();
						ISurrogateSelector surrogateSelector = new RefCountedSurrogateSelector();
						surrogateSelector.ChainSelector(nonSerialized);

						binaryFormatter.SurrogateSelector = surrogateSelector;

						SimpleTimeSeriesProperties timeSeriesProperties = new SimpleTimeSeriesProperties(aggregation);
						context["TimeSeriesProperties"] = timeSeriesProperties;
						context["StudyTemplates"] = ChartsTemplate.StudyTemplates;

						binaryFormatter.Context = new StreamingContext(StreamingContextStates.All, context);

						object[] savedObjects = (object[]) binaryFormatter.Deserialize(memoryStream);
						memoryStream.Close();

						ObjectToIdAndBackMapImpl map = new ObjectToIdAndBackMapImpl(savedObjects);

						chartControls[i] = new ChartControl(kit, xmlReader, map, timeSeriesProperties);
						UndoBuffer.Get.ReturnReadFormatter(binaryFormatter);
					}
				}

				ChartTabData contents = new ChartTabData(selectedTab, tabNames, chartControls);
				ForwardCurvesWindow chartWindow = new ForwardCurvesWindow(kit, contents);
				chartWindow.Template = this;
				chartWindow.UpdateToolbarAndMenuEnablements();
				chartWindow.Icon = Icon;

				return chartWindow;
			} else if (name == "Chart") {
				//<Graph>
				formatter.BeginReadBlock();
				string graphPart = formatter.ReadRawXml();
				formatter.EndReadBlock();

				//<Hierarchy>
				formatter.BeginReadBlock();
				string hierarchyPart = formatter.ReadRawXml();
				formatter.EndReadBlock();
				formatter.EndReadBlock();

				StringReader myReader = new StringReader(hierarchyPart);
				XmlTextReader xmlReader = new XmlTextReader(myReader);
				Param.Check(xmlReader.Read());

				using (new XmlReadBlock(xmlReader, "ChartData")) {
					Aggregation aggregation = new Aggregation(xmlReader);

					MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(graphPart));
					IFormatter binaryFormatter = !CleanXmlFormatter.IsSoap(graphPart) ? new CleanXmlFormatter() : new SoapFormatter();

					if (binaryFormatter is SoapFormatter) { 
						binaryFormatter.Binder = new OldFormatSoapAndAssemblyChangerBinder();
					} else { 
						binaryFormatter.Binder = new IgnoreCaseAndAssemblyChangerSerializationBinder();
					}

					ISurrogateSelector nonSerialized = new NonSerializedEventsSurrogateSelector();
					ISurrogateSelector surrogateSelector = new RefCountedSurrogateSelector();
					surrogateSelector.ChainSelector(nonSerialized);

					binaryFormatter.SurrogateSelector = surrogateSelector;

					IDictionary context = new Hashtable((IDictionary) formatter.Context.Context);
					SimpleTimeSeriesProperties timeSeriesProperties = new SimpleTimeSeriesProperties(aggregation);
					context.Add("TimeSeriesProperties", timeSeriesProperties);
					context["StudyTemplates"] = ChartsTemplate.StudyTemplates;

					binaryFormatter.Context = new StreamingContext(StreamingContextStates.All, context);

					object[] savedObjects =  (object[]) binaryFormatter.Deserialize(memoryStream);
					memoryStream.Close();

					ObjectToIdAndBackMapImpl map = new ObjectToIdAndBackMapImpl(savedObjects);

					Kit kit = (Kit) context[typeof(Kit)];
					Param.Check(kit != null);
					ForwardCurvesWindow chartWindow = new ForwardCurvesWindow(kit, xmlReader, map, timeSeriesProperties);

					chartWindow.Template = this;
					chartWindow.UpdateToolbarAndMenuEnablements();
					chartWindow.Icon = Icon;
					UndoBuffer.Get.ReturnReadFormatter(binaryFormatter);
					return chartWindow;
				}
			} else {
				Param.Check(false, "Neither a single tab or a tabbed chart");
				return null;
			}
		}

		//-----------------------------------------------------------
		private FileInfo GetApplicationDataFile(string fileName) {
			DirectoryInfo dataDirectory = new DirectoryInfo(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DalleZo Workstation Data");
			if (!dataDirectory.Exists) {
				dataDirectory.Create();
			}

			return new FileInfo(dataDirectory.FullName + '\\' + fileName);
		}

		//-----------------------------------------------------------
		public override void SerializeTemplateData(IFormatter formatter, Stream stream) {
			base.SerializeTemplateData(formatter, stream);
			NamedValues data = new NamedValues("ChartsProperties");
			data.Add("ChartsProperties", DefaultChartsProperties);
			data.Add("AbbreviateHeaderNames", myDefaultAbbreviateHeaders);
			data.Add("ShowSymbolDescriptions", myDefaultShowSymbolDescriptions);

			formatter.Serialize(stream, data);
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream) {
			base.DeserializeTemplateData(formatter, stream);
			myDefaultAbbreviateHeaders = false;
			myDefaultShowSymbolDescriptions = false;

			NamedValues data = (NamedValues) formatter.Deserialize(stream);
            if(data != null && data.Contains("ShowingHeaders")) {
				MakeSureDefaultChartPropertiesAreInitialized();
                myDefaultChartsProperties.ShowingHeaders = data.GetBoolean("ShowingHeaders");
			}

			if (data != null && data.Contains("ChartsProperties")) {           
				DefaultChartsProperties = (ChartsProperties) data.Get("ChartsProperties");
				// try to initialize program-defined properties. Will not initizlize
				// user-defined ones
				myDefaultChartsProperties.InitObjectNameTogglesIfRequired();
				if (data.Contains("AbbreviateHeaderNames")) {
					myDefaultAbbreviateHeaders = (bool)data.Get("AbbreviateHeaderNames");
				}
				if (data.Contains("ShowSymbolDescriptions")) {
					myDefaultShowSymbolDescriptions = (bool)data.Get("ShowSymbolDescriptions");
				}
			}          
		}

		public override void ResetTemplateData() {
			DefaultChartsProperties = GetInitializedChartsProperties();
		}
		
		public MenuSymbolHandlerPosition MenuPosition {
			get { return MenuSymbolHandlerPosition.ON_COMMON_MENU; }
		}

		public override string[] DefinedToolbarSlotNames() {
			return new string[] { "Active Plug-in", "Drawing Tools", "Chart Tools" };
		}

		public override ToolbarInfo[] DefinedToolbars() {
			ToolbarInfo[] result = new ToolbarInfo[] {
											   new ToolbarInfo(FORWARD_CURVES_TOOLBAR, true, new string[] { "SymbolEntryComboBox", "PickSymbolButton","Separator",
  ADD_BUTTON,CHANGE_BUTTON, DELETE_BUTTON,"Separator", ADD_CURVES_BUTTON,ADD_SPREADS_BUTTON,MODIFY_BUTTON,"Separator",BRING_TO_FRONT_BUTTON}),
  new ToolbarInfo(FORWARD_CURVES_TOOLS_TOOLBAR, true,new string[] {
  CURSOR_TRACK_BUTTON, PLOT_STYLE_BUTTON, COLOR_PICKER}),   
   new ToolbarInfo(FORWARD_CURVES_DRAWING_TOOLS_TOOLBAR, true, GetDrawingToolNames()),                        
            };
			return result;
		}

		public override string GetToolbarNameForSlot(string slotName) {
		    switch (slotName) {
		        case "Active Plug-in": return FORWARD_CURVES_TOOLBAR;
		        case "Drawing Tools": return FORWARD_CURVES_DRAWING_TOOLS_TOOLBAR;
		        case "Chart Tools": return FORWARD_CURVES_TOOLS_TOOLBAR;
		    }

		    return slotName;
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups() {
			ToolbarItemGroupInfo[] result = new ToolbarItemGroupInfo[] {
			  new ToolbarItemGroupInfo(FORWARD_CURVES_TOOLBAR, "Forward Curves main toolbar items", true, new ToolbarItemInfo[] {
  new ToolbarItemInfo(ADD_BUTTON, "Add symbol", AvalancheImages.Add), 
  new ToolbarItemInfo(CHANGE_BUTTON, "Replace symbol", AvalancheImages.Change), 
  new ToolbarItemInfo(DELETE_BUTTON, "Delete selected object", AvalancheImages.Delete), 
  new ToolbarItemInfo(BRING_TO_FRONT_BUTTON, "Bring to front", AvalancheImages.BringToFront), 
  new ToolbarItemInfo(ADD_CURVES_BUTTON, "Add Forward Curve", AvalancheImages.AddCurves), 
  new ToolbarItemInfo(ADD_SPREADS_BUTTON, "Add Forward Curve Spread", AvalancheImages.AddSpreads), 
  new ToolbarItemInfo(MODIFY_BUTTON, "Modify", AvalancheImages.Modify)}),
  new ToolbarItemGroupInfo(FORWARD_CURVES_TOOLS_TOOLBAR, "Forward Curves tools toolbar items", true, new ToolbarItemInfo[]{
  new ToolbarItemInfo(CURSOR_TRACK_BUTTON, "Cursor tracking",  AvalancheImages.ToolbarEditor.DropDownButton),
  new ToolbarItemInfo(PLOT_STYLE_BUTTON, "Plot style", AvalancheImages.ToolbarEditor.DropDownButton), 
  new ToolbarItemInfo(COLOR_PICKER, "Color picker", AvalancheImages.ToolbarEditor.ColorPicker)}),
  new ToolbarItemGroupInfo(FORWARD_CURVES_DRAWING_TOOLS_TOOLBAR, "Forward Curves Drawing tools toolbar items", true, GetDrawingToolToolbarItemInfos())
            };
			return result;
		}

		private string[] GetDrawingToolNames() {
			ToolbarItemInfo[] infos = GetDrawingToolToolbarItemInfos();
			int length = infos.Length;
			string[] result = new string[length];

			for (int i = 0; i < length; ++i) {
				result[i] = infos[i].Name;
			}
			return result;
		}
		private ToolbarItemInfo[] GetDrawingToolToolbarItemInfos() {
			StretchedChartCompatibleChartToolTemplate[] variableChartTools
				= PlugInManager.Instance.StretchedChartCompatibleChartToolTemplates;
			ToolbarItemInfo[] result = new ToolbarItemInfo[variableChartTools.Length + 1];
			int i = 0;
			foreach (ChartToolTemplate template in variableChartTools) {
				result[i++] = new ToolbarItemInfo(DRAWING_TOOL_PREFIX + template.Name, template.Name, template.Image);
			}
			result[i] = new ToolbarItemInfo(SNAP_BUTTON, "Snap to chart values", AvalancheImages.Annotations.SnapTool);
			return result;

		}

		private ToolbarItemInfo[] GetStudyToolbarItemInfos() {
			StudyCreator[] studyCreators = ChartsTemplate.GetStudyCreators();
			ToolbarItemInfo[] result = new ToolbarItemInfo[studyCreators.Length];

			int i = 0;
			foreach (StudyCreator studyCreator in studyCreators) {
				 result[i++] = new ToolbarItemInfo(STUDY_PREFIX + studyCreator.GetUniqueName(),  studyCreator.GetDescription(), AvalancheImages.ChartToolsToolbar.ChartStudy);
			}
			return result;
			
		}

		public override ControlledToolbarItem CreateToolbarItem(string name) {
			if (name.StartsWith(DRAWING_TOOL_PREFIX)) {
				switch (name) {
					case SNAP_BUTTON: return ToolbarBuilder.CreateControlledCheckButton(AvalancheImages.Annotations.SnapTool, "Snap", "Snap to Chart Values", ToolbarItemDisplayStyle.Icon);
				}

				string toolName = name.Substring(DRAWING_TOOL_PREFIX.Length);
				ChartToolTemplate template = PlugInManager.Instance.FindChartToolTemplate(toolName);
				if (template != null) {
					return ToolbarBuilder.CreateControlledPushButton(template.Image, template.Name, template.Name, ToolbarItemDisplayStyle.Icon);
				}
				
				return ControlledToolbarItem.EMPTY;
			} else if (name.StartsWith(STUDY_PREFIX)) {
				string toolName = name.Substring(STUDY_PREFIX.Length);
				StudyCreator studyCreator = ChartsTemplate.FindStudyCreator(toolName);
				if (studyCreator != null) {
					return new ControlledToolbarItem(new ChartsTemplate.StudyToolbarButton(studyCreator));
				} else {
					return ControlledToolbarItem.EMPTY;
				}
			}


			switch (name) {
				case ADD_BUTTON: return ToolbarBuilder.CreateControlledDropDownButton(AvalancheImages.Add, "Add", "Add Symbol or Expression", ToolbarItemDisplayStyle.TextAndIcon);
				case ADD_CURVES_BUTTON: return ToolbarBuilder.CreateControlledDropDownButton(AvalancheImages.AddCurves, "Add Forward Curve", "Add Forward Curve", ToolbarItemDisplayStyle.TextAndIcon);
				case ADD_SPREADS_BUTTON: return ToolbarBuilder.CreateControlledDropDownButton(AvalancheImages.AddSpreads, "Add Forward Curve Spread", "Add Forward Curve Spread", ToolbarItemDisplayStyle.TextAndIcon);
				case MODIFY_BUTTON: return ToolbarBuilder.CreateControlledDropDownButton(AvalancheImages.Modify, "Modify", "Modify Forward Curve or Spread", ToolbarItemDisplayStyle.TextAndIcon);
				case CHANGE_BUTTON: return ToolbarBuilder.CreateControlledDropDownButton(AvalancheImages.Change, "Change", "Replace symbol or expression on the chart", ToolbarItemDisplayStyle.TextAndIcon);
				case DELETE_BUTTON: return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Delete, "Delete", "Delete selected object", ToolbarItemDisplayStyle.TextAndIcon);
				case BRING_TO_FRONT_BUTTON: return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.BringToFront, "Bring to Front", "Move object in front of other objects", ToolbarItemDisplayStyle.TextAndIcon);

				case CURSOR_TRACK_BUTTON: return ToolbarBuilder.CreateControlledDropDownButton(null, "Tracking...", "Change track style of cursor", ToolbarItemDisplayStyle.TextAndIcon);
				case PLOT_STYLE_BUTTON: return ToolbarBuilder.CreateControlledDropDownButton(null, "Plot Style...", "Change plot style", ToolbarItemDisplayStyle.TextAndIcon);

				case COLOR_PICKER:
					ToolbarColorPicker colorPicker = ToolbarBuilder.CreateColorPicker();
					colorPicker.Text = "Color";
					colorPicker.DisplayStyle = ToolbarItemDisplayStyle.TextAndIcon;
					return new ControlledToolbarItem(colorPicker);

				default: return ControlledToolbarItem.EMPTY;
			}

		}

		public override IToolbarItemController CreateToolbarItemController(string name) {
			if (name.StartsWith(DRAWING_TOOL_PREFIX)) {
				switch (name) {
					case SNAP_BUTTON: return new ToolbarButtonController(name);
				}

				
				string toolName = name.Substring(DRAWING_TOOL_PREFIX.Length);
				ChartToolTemplate template = PlugInManager.Instance.FindChartToolTemplate(toolName);
				if (template == null) {
					return null;
				} else {
					return new ToolbarButtonController(name);
				}
			} else if (name.StartsWith(STUDY_PREFIX)) {
				string toolName = name.Substring(STUDY_PREFIX.Length);
				StudyCreator studyCreator = ChartsTemplate.FindStudyCreator(toolName);
				if (studyCreator == null) {
					return null;
				} else {
					 return new ToolbarButtonController(name);
				}
			} else {
				switch (name) {
					case ADD_BUTTON:
					case CHANGE_BUTTON:
					case ADD_CURVES_BUTTON:
					case ADD_SPREADS_BUTTON:
					case MODIFY_BUTTON:
					case CURSOR_TRACK_BUTTON:
					case PLOT_STYLE_BUTTON:
						 return new ToolbarDropDownButtonController(name); 

					case DELETE_BUTTON:
					case BRING_TO_FRONT_BUTTON:
						return new ToolbarButtonController(name);

					case COLOR_PICKER:
						return new ToolbarColorPickerController(name);

					default: return null;
				}
			}
		}

		public static bool ShowingHeaders {
			get { return DefaultChartsProperties.ShowingHeaders; }
			set {
				MakeSureDefaultChartPropertiesAreInitialized();
				myDefaultChartsProperties.ShowingHeaders = value; 
			}
		}

		public static ChartsProperties DefaultChartsProperties {
			get { 
				MakeSureDefaultChartPropertiesAreInitialized();
				return myDefaultChartsProperties; 
			}

			set {
				myAreDefaultChartsPropertiesInitialized = true;
				myDefaultChartsProperties = value;
			}
		}

		private static void MakeSureDefaultChartPropertiesAreInitialized() {
			if (!myAreDefaultChartsPropertiesInitialized) {
				myDefaultChartsProperties = GetInitializedChartsProperties();
				// try to initialize program-defined properties. Will not initizlize
				// user-defined ones
				myDefaultChartsProperties.InitObjectNameTogglesIfRequired();
				myAreDefaultChartsPropertiesInitialized = true;
			}
		}

		public static bool DefaultAbbreviateHeaders {
			get { return myDefaultAbbreviateHeaders; }
			set { myDefaultAbbreviateHeaders = value; }
		}

		public static bool DefaultShowSymbolDescriptions {
			get { return myDefaultShowSymbolDescriptions; }
			set { myDefaultShowSymbolDescriptions = value; }
		}

		private static ChartsProperties GetInitializedChartsProperties() {
			ChartColors colors = new ChartColors();
			ChartsProperties result = new ChartsProperties();
			result.GetFromChartColors(colors);
			colors.Dispose();

			return result;
		}

		public IStartupOption GetDefaultStartupOption() {
			if (myStartupOptions == null) {
				RecreateStartupOptions();
			}
			return myStartupOptions[0];
		}

		public IStartupOption[] GetStartupOptions() {
			if (myStartupOptions == null) {
				RecreateStartupOptions();
			}

			return myStartupOptions;
		}

		private IStartupOption[] myStartupOptions = null;

		private IStartupOption myCurrentStartupOption = null;

		[field:NonSerialized]
		public event EventHandler StartupOptionsChangedEvent;

		public void OnStartupOptionsChanged() {
			RecreateStartupOptions();
			FireStartupOptionsChanged();
		}

		private void FireStartupOptionsChanged() {
			if (StartupOptionsChangedEvent != null) { 
				StartupOptionsChangedEvent(this, null);
			}
		}

		public void SetStartupOption(IStartupOption startupOption) {
			myCurrentStartupOption = startupOption;
		}

		private void OnNewFormFromUserTemplate(object sender, EventArgs e) {
			MenuItem item = (MenuItem) sender;
			if (item.Text == "Fixed Chart") {
				AvalancheFormFactory.Instance.Create(this.Moniker, new ForwardCurvesWindow.OnApplyTemplate(item.Text), "New Fixed Chart Window");
			} else if (item.Text == "Stretch Chart") {
				AvalancheFormFactory.Instance.Create(this.Moniker, new ForwardCurvesWindow.OnApplyTemplate(item.Text), "New Stretch Chart Window");
			}

		}
			
		private void RecreateStartupOptions() {
			ArrayList items = new ArrayList();
			items.Add(new MenuItem("Fixed Chart", new EventHandler(this.OnNewFormFromUserTemplate)));
			items.Add(new MenuItem("Stretch Chart", new EventHandler(this.OnNewFormFromUserTemplate)));

			if (myStartupOptions != null) { 
				foreach (MyStartupOption option in this.myStartupOptions) {
					option.Dispose();
				}
			}

			myStartupOptions = new MyStartupOption[items.Count];
			for (int i = 0; i < items.Count; ++i) {
				MenuItem item = items[i] as MenuItem;
				myStartupOptions[i] = new MyStartupOption(item.Text, item);
			}
		}


		public static readonly ForwardCurvesTemplate Instance = new ForwardCurvesTemplate();


		
		//------------------------------------------------------------
		private class IgnoreCaseAndAssemblyChangerSerializationBinder : SerializationBinder {
			public override Type BindToType(string assemblyName, string typeName) {
				if (assemblyName.ToLower().StartsWith("dallezo.avalanche.charts.functions")) { 
					assemblyName = "DalleZo.Avalanche.ExpressionFunctions";
				}

				Assembly assembly = Assembly.Load(assemblyName);

				return ChartsTemplate.SavedChartType(assembly.GetType(typeName, true, true));
			}
		}

		//-----------------------------------------------------------
		[Serializable]
		public class ChangeDefaultPropertiesForNewWindows : DoAndUndoUserAction {
			private ChartsProperties myOldChartsProperties;
			private ChartsProperties myNewChartsProperties;

			public ChangeDefaultPropertiesForNewWindows(ChartsProperties newChartsProperties) {
				myNewChartsProperties = newChartsProperties;
				myOldChartsProperties = ForwardCurvesTemplate.DefaultChartsProperties;
			}

			public ChangeDefaultPropertiesForNewWindows(ChartsProperties oldChartsProperties, ChartsProperties newChartsProperties) {
				myNewChartsProperties = newChartsProperties;
				myOldChartsProperties = oldChartsProperties;
			}

			protected override DoAndUndoUserAction Perform() {
				ForwardCurvesTemplate.DefaultChartsProperties = myNewChartsProperties;
				return new ForwardCurvesTemplate.ChangeDefaultPropertiesForNewWindows(myNewChartsProperties, myOldChartsProperties);
			}

			public override string GetActionName() {
				return "Change Default Display Settings";
			}
		}

		//------------------------------------------------------------
		private class OldFormatSoapAndAssemblyChangerBinder : SerializationBinder {
			public override Type BindToType(string assemblyName, string typeName) {
				if (typeName == "DalleZo.Avalanche.TimeSeriesSuite.Studies.LevelLine") {
					return typeof(ForwardCurvesTemplate.OldLevelLine);
				}
				if (assemblyName.ToLower().StartsWith("dallezo.avalanche.charts.functions")) { 
					assemblyName = "DalleZo.Avalanche.ExpressionFunctions";
				}

				Assembly assembly = Assembly.Load(assemblyName);

				return ChartsTemplate.SavedChartType(assembly.GetType(typeName, true, true));
			}
		}

		//------------------------------------------------------------
		[Serializable]
		public class OldLevelLine : IObjectReference {
			public string Name;
			public double Value;
			public Color Color = Color.Transparent;

			public object GetRealObject(System.Runtime.Serialization.StreamingContext context) {
				DalleZo.Avalanche.TimeSeriesSuite.Studies.LevelLine result = new DalleZo.Avalanche.TimeSeriesSuite.Studies.LevelLine();
				result.Name = Name;
				result.Value = Value;
				result.Color = Color;
				return result;
			}
		}
	}
}
