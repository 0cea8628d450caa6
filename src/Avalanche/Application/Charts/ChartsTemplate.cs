/*
 * Creates, saves and restores chart windows, holds the defaults that all chart windows share, and
 * supplies the chart toolbars, study buttons and startup menu. SerializeForm writes a window as a
 * tabbed block in which each tab is split into an object-graph part and a hierarchical XML part.
 * DeserializeForm reads that block back and also reads the older single-chart layout written by
 * OldSerializeForm. Study templates, default chart properties, plot-style defaults and user
 * templates live in static fields that all windows share. SerializeTemplateData and
 * DeserializeTemplateData write and read them, together with default tracking, as NamedValues in
 * one fixed order that must match on both sides. Changes to study-template defaults and to user
 * templates are wrapped in undoable actions, and any change to the user templates rebuilds the
 * startup options through OnStartupOptionsChanged.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.Utility;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using LorleZo;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// Answers menu queries from other templates for a symbol, a record source or a chart source,
	/// and sends all three to QueryMenuSingle. It also supplies startup options built from the user
	/// templates.
	/// </summary>
	[Order(10)]
	public class ChartsTemplate : FormTemplate, 
		IMenuFormSingleSymbolWithAggregationHandler,
		IMenuFormSingleRecordSourceWithAggregationHandler,
		IMenuSingleRecordSourceHandlerBase,
		IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler,
		IMenuSingleChartSourceWithDefaultFieldHandlerBase,
		IStartupOptionSource
	{
		#region defining data

		/// <summary>
		/// Internal name of the main toolbar. GetToolbarNameForSlot maps the public slot name
		/// "Active Plug-in" onto it, so code outside sees only the slot.
		/// </summary>
		private const string CHARTS_TOOLBAR = "Charts";
		public const string CHART_TOOLS_TOOLBAR = "Chart Tools";
		public const string DRAWING_TOOLS_TOOLBAR = "Drawing Tools";

		/// <summary>
		/// These item names are used as entries in the DefinedToolbars layout and as switch keys in
		/// both CreateToolbarItem and CreateToolbarItemController. All three places must use the
		/// same constants, or the item resolves to EMPTY and to a null controller.
		/// </summary>
		public const string ADD_BUTTON = "AddDropDownNutton";
		public const string CHANGE_BUTTON = "ChangeDropDownButton";
		public const string DELETE_BUTTON = "DeleteButton";
		public const string BRING_TO_FRONT_BUTTON = "BringToFrontButton";
		public const string COMPRESS_BUTTON = "CompressChartButton";
		public const string EXPAND_BUTTON = "ExpandChartButton";
		public const string CURSOR_TRACK_BUTTON = "CursorTrackDropDownButton";
		public const string PLOT_STYLE_BUTTON = "PlotStyleDropDownButton";
		public const string COLOR_PICKER = "ColorPicker";
		public const string ALTERNATE_COLOR_PICKER = "AlternateColorPicker";

		/// <summary>
		/// A drawing-tool item name is this prefix plus the chart tool template's Name, so a tool
		/// named Line becomes "DrawingTool.Line". The two built-in buttons below share the prefix
		/// and are matched before any plug-in lookup.
		/// </summary>
		public const string DRAWING_TOOL_PREFIX = "DrawingTool.";
		public const string ZOOM_OUT_BUTTON = DRAWING_TOOL_PREFIX + "ZoomOutButton";
		public const string SNAP_BUTTON = DRAWING_TOOL_PREFIX + "SnapButton";

		/// <summary>
		/// A study item name is this prefix plus StudyCreator.GetUniqueName(). CreateToolbarItem
		/// and CreateToolbarItemController strip the prefix off again to find the creator.
		/// </summary>
		public const string STUDY_PREFIX = "Study.";

		/// <summary>
		/// Per-plot-style defaults shared by all chart windows. DeserializeTemplateData and
		/// ResetTemplateData replace the whole object, so callers should not keep a reference to it
		/// across those calls.
		/// </summary>
		private static PlotStyleAdditionalSettings myDefaultPlotStyleSettings = new PlotStyleAdditionalSettings();

		/// <summary>
		/// Shared by all windows. Every value is disposed when the set is reloaded or reset, and
		/// the startup menu is rebuilt from the keys.
		/// </summary>
		private static Hashtable myUserTemplates = new Hashtable();		// name, UserTemplate
		/// <summary>
		/// User-defined study templates. They are kept outside the template stream, in
		/// MyStudies.xml under the application data folder.
		/// </summary>
		private static StudyTemplateCollection myStudyTemplates = new StudyTemplateCollection();
		/// <summary>
		/// Built-in study templates. The template stream stores only configuration data for these,
		/// and DeserializeTemplateData applies it to the collection returned by
		/// StandardStudyTemplates.StudyTemplates.
		/// </summary>
		private static StudyTemplateCollection myStandardStudyTemplates = StandardStudyTemplates.StudyTemplates;
		/// <summary>
		/// Filled once by the static constructor and never persisted. These templates appear in
		/// StudyTemplates, but GetStudyCreators does not turn them into
		/// StudyTemplateBasedStudyCreator entries as it does the other two sets.
		/// </summary>
		private static StudyTemplateCollection myAdditionalStudyTemplates = new StudyTemplateCollection();
		/// <summary>
		/// Lazily built default properties for new chart windows. The flag below separates "not yet
		/// built" from "explicitly assigned", so lazy initialization never overwrites a deliberate
		/// assignment.
		/// </summary>
		private static ChartsProperties myDefaultChartsProperties;
		private static bool myAreDefaultChartsPropertiesInitialized;

		public override string MenuItemText
		{
			get { return "Chart"; }
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get { return Shortcut.F2; }
		}

		public override Icon Icon
		{
			get { return AvalancheResources.AvalancheIcons.PlugInIcons.Chart; }
		}

		#endregion

		/// <summary>
		/// Runs once before the class is first used. It registers the two volatility study
		/// templates, which also have dedicated creators in GetStudyCreators.
		/// </summary>
		static ChartsTemplate()
		{
			myAdditionalStudyTemplates.Add(HistoricVolatility.GetStudyTemplate());
			myAdditionalStudyTemplates.Add(HistoricImpliedVolatility.GetStudyTemplate());
		}

		/// <summary>
		/// Returns a new PlotStyleAdditionalSettings constructed from the shared defaults, not the
		/// shared instance itself. GetPlotStyleDefaultsFor, by contrast, hands out the stored
		/// per-style entry directly.
		/// </summary>
		public static PlotStyleAdditionalSettings GetPlotStyleDefaults()
		{
			return new PlotStyleAdditionalSettings(myDefaultPlotStyleSettings);
		}

		public static AdditionalSettings GetPlotStyleDefaultsFor(DalleZo.Avalanche.Charts.PlotStyle style)
		{
			return myDefaultPlotStyleSettings[style];
		}

		/// <summary>
		/// Writes straight into the shared defaults. The change reaches every later lookup and is
		/// persisted by the next SerializeTemplateData.
		/// </summary>
		public static void SetPlotStyleDefaultsFor(DalleZo.Avalanche.Charts.PlotStyle style, AdditionalSettings settings)
		{
			myDefaultPlotStyleSettings[style] = settings;
		}

		/// <summary>
		/// Exposes the live table, not a copy. Code that changes it directly bypasses the undo
		/// actions and the startup-option refresh that those actions trigger.
		/// </summary>
		public static Hashtable UserTemplates
		{
			get { return myUserTemplates; }
		}

		/// <summary>
		/// Creates an empty chart window for this template. A new window is linked to other windows
		/// by date and takes this template's current DefaultTracking.
		/// </summary>
		public override AvalancheForm NewForm(Kit kit)
		{
			ChartWindow form = new ChartWindow(kit, this);
			form.Icon = Icon;
			form.InitDefaultTracking(DefaultTracking);
			form.SymbolLinkLevel = ESymbolLinkLevel.ByDate;
			return form;
		}

		#region very old serialization
		/// <summary>
		/// Writes the legacy single-chart layout: one Chart block that holds a Graph block and a
		/// Hierarchy block. SaveableSerializer produces both parts from the window's aggregation
		/// followed by the window, under the root name ChartData. The "Chart" branch of
		/// DeserializeForm reads exactly this shape and reads the aggregation before the window, so
		/// the order of the Saveable array must not change.
		/// </summary>
		public void OldSerializeForm(IFormatter formatter2, Stream stream, AvalancheForm form)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter2, stream);
			HierarchicalXmlFormatter xmlFormatter = adapter.Formatter;
			ChartWindow window = (ChartWindow)form;
			SerializedSaveable serializedSaveable = 
				SaveableSerializer.Serialize(
				new Saveable[]{
								  window.Aggregation,
								  window
							  },
				"ChartData");
			xmlFormatter.BeginWriteBlock("Chart"); 
			xmlFormatter.BeginWriteBlock("Graph");
			xmlFormatter.EmitRawXml(serializedSaveable.GraphPart);
			xmlFormatter.EndWriteBlock();
			xmlFormatter.BeginWriteBlock("Hierarchy");
			xmlFormatter.EmitRawXml(serializedSaveable.HierarchicalPart);
			xmlFormatter.EndWriteBlock();
			xmlFormatter.EndWriteBlock();
			adapter.Flush();
		}
		#endregion


		#region serialization of chart instance
		/// <summary>
		/// Writes the current layout: a TabbedChart block holding SelectedTab and NumTabs as
		/// string-serialized values, then one Chart block per tab, then SymbolLinkLevel. Each tab
		/// block starts with raw Title XML placed directly inside it. Graph and Hierarchy blocks
		/// from SaveableSerializer follow, built from the tab's aggregation first and its
		/// ChartControl second under the root ChartTabData. DeserializeForm walks the structure in
		/// the same order, so any new block must be added there at the matching position.
		/// </summary>
		public override void SerializeForm(IFormatter formatter2, Stream stream, AvalancheForm form)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter2, stream);
			HierarchicalXmlFormatter xmlFormatter = adapter.Formatter;
			ChartWindow chartWindow = (ChartWindow)form;
			ChartTabData tabData = chartWindow.GetChartTabData();
			// Tab controls and tab names are paired by index below, so both arrays must have the
			// same length.
			Param.Check(tabData.TabChartControls.Length == tabData.TabNames.Length);
			xmlFormatter.BeginWriteBlock("TabbedChart"); 
			
			// The selected index and the tab count are each written as a string in its own block.
			// The reader turns them back into numbers with Int32.Parse, so the text "2" becomes 2.
			xmlFormatter.BeginWriteBlock("SelectedTab"); 
			XmlStringSerializer selectedTabSerializer = new XmlStringSerializer("SelectedTab");
			selectedTabSerializer.Serialize(tabData.SelectedTab.ToString());
			xmlFormatter.EmitRawXml(selectedTabSerializer.Content);
			xmlFormatter.EndWriteBlock();
			xmlFormatter.BeginWriteBlock("NumTabs"); 
			XmlStringSerializer numTabsSerializer = new XmlStringSerializer("NumTabs");
			numTabsSerializer.Serialize(tabData.TabChartControls.Length.ToString());
			xmlFormatter.EmitRawXml(numTabsSerializer.Content);
			xmlFormatter.EndWriteBlock();

			// Tabs are written in array order and the reader rebuilds them at the same indexes, so
			// SelectedTab still points at the same tab after loading.
			for (int i = 0; i < tabData.TabChartControls.Length; ++i)
			{
				ChartControl chartControl = tabData.TabChartControls[i];
				String tabName = tabData.TabNames[i];
				xmlFormatter.BeginWriteBlock("Chart"); 
				
				// The title is emitted without an enclosing block. DeserializeForm reads it as the
				// first raw XML right after it opens the tab's Chart block.
				XmlStringSerializer titleSerializer = new XmlStringSerializer("Title");
				titleSerializer.Serialize(tabName);
				xmlFormatter.EmitRawXml(titleSerializer.Content);

				// The aggregation comes from this tab's own chart, so tabs can differ in
				// aggregation. It is listed before the control because the reader constructs the
				// Aggregation from the hierarchical stream before the ChartControl.
				SerializedSaveable serializedSaveable = 
					SaveableSerializer.Serialize(
					new Saveable[]	{
									chartControl.Chart.TimeSeriesProperties.Aggregation,
									chartControl
									},
					"ChartTabData");

				xmlFormatter.BeginWriteBlock("Graph");
				xmlFormatter.EmitRawXml(serializedSaveable.GraphPart);
				xmlFormatter.EndWriteBlock();

				xmlFormatter.BeginWriteBlock("Hierarchy");
				xmlFormatter.EmitRawXml(serializedSaveable.HierarchicalPart);
				xmlFormatter.EndWriteBlock();

				xmlFormatter.EndWriteBlock();
			}
			// Written after all the tabs and detected by a node-name peek on reading, so files
			// saved without this value still load and use ByDate.
			xmlFormatter.Serialize(((ChartWindow)form).SymbolLinkLevel, "SymbolLinkLevel");
			xmlFormatter.EndWriteBlock();
		}
		#endregion

		#region deserialization of chart instance
		/// <summary>
		/// Reads either layout written above, choosing by the name of the outer block: TabbedChart
		/// or the legacy Chart. For each chart, the object-graph part is deserialized with a
		/// CleanXmlFormatter, or with a SoapFormatter for old SOAP data. That formatter's context
		/// carries the kit, the time-series properties built from the aggregation, and the current
		/// study templates. The resulting objects go through an id map to the ChartControl or
		/// ChartWindow constructor, which reads the hierarchical part. Any other outer block name
		/// fails Param.Check.
		/// </summary>
		public override AvalancheForm DeserializeForm(IFormatter formatter2, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter2, stream);
			HierarchicalXmlFormatter xmlFormatter = adapter.Formatter;
			// The inner formatter must see the outer formatter's context, because the Kit is
			// looked up in it below.
			xmlFormatter.Context = formatter2.Context;

			string chartType;
			int numBlocks;
			// Opens the outermost block and reports its name, which selects between the tabbed
			// layout and the legacy single-chart layout.
			xmlFormatter.BeginReadBlock(out chartType, out numBlocks);

			if (chartType == "TabbedChart")
			{
				// SelectedTab and NumTabs are read in the order SerializeForm wrote them. A
				// non-numeric value makes Int32.Parse throw FormatException.
				xmlFormatter.BeginReadBlock();
				string selectedTabAsString = xmlFormatter.ReadRawXml();
				XmlStringDeserializer deserializer = new XmlStringDeserializer(selectedTabAsString);
				String selectedTabString = (String)deserializer.Deserialize();
				int selectedTab = Int32.Parse(selectedTabString);
				xmlFormatter.EndReadBlock();

				xmlFormatter.BeginReadBlock();
				string numTabsAsString = xmlFormatter.ReadRawXml();
				XmlStringDeserializer deserializerNumTabs = new XmlStringDeserializer(numTabsAsString);
				String numTabsAsStringT = (String)deserializerNumTabs.Deserialize();
				int numTabs = Int32.Parse(numTabsAsStringT);
				xmlFormatter.EndReadBlock();
	
				// numTabs sizes both arrays. With zero tabs the arrays are empty and the loop
				// below does not run.
				ChartControl[] chartControls = new ChartControl[numTabs];
				String[] tabNames = new String[numTabs];
				// A copy of the caller's context dictionary, so the per-tab entries added below do
				// not leak into the caller's context. The same copy is reused for every tab, and
				// each tab overwrites the previous tab's entries.
				IDictionary dict = new Hashtable((IDictionary)xmlFormatter.Context.Context);
				// Every ChartControl needs the Kit, so this check fails before any tab is read if
				// the context lacks it.
				Kit kit = (Kit)dict[typeof(Kit)];
				Param.Check(kit != null);

				for (int i = 0; i < numTabs; ++i)
				{
					// Opens the tab's Chart block. Its first raw XML is the Title, which was
					// written without a block of its own.
					xmlFormatter.BeginReadBlock();
					string tabNameAsString = xmlFormatter.ReadRawXml();
					XmlStringDeserializer deserializerTabName = new XmlStringDeserializer(tabNameAsString);
					tabNames[i] = (String)deserializerTabName.Deserialize();

					xmlFormatter.BeginReadBlock();
					string graphPart = xmlFormatter.ReadRawXml();
					xmlFormatter.EndReadBlock();

					xmlFormatter.BeginReadBlock();
					string hierarchicalPart = xmlFormatter.ReadRawXml();
					xmlFormatter.EndReadBlock();

					// Closes the tab's Chart block only after Graph and Hierarchy have been
					// consumed, matching the nesting that SerializeForm wrote.
					xmlFormatter.EndReadBlock();

					// The hierarchical part is parsed with its own XML reader, separate from the
					// outer stream, and reading happens inside the ChartTabData root that
					// SaveableSerializer wrote.
					StringReader hStringReader = new StringReader(hierarchicalPart);
					XmlTextReader hReader = new XmlTextReader(hStringReader);
					Param.Check(hReader.Read());		// xml header

					using (XmlReadBlock chartTabDataBlock = new XmlReadBlock(hReader, "ChartTabData"))
					{
						// This must be read first. SerializeForm put the aggregation ahead of the
						// ChartControl, and the time-series properties built from it are needed in
						// the graph formatter's context.
						Aggregation aggregation = new Aggregation(hReader);
						// The graph part is held as text, so it is encoded as UTF-8 bytes for the
						// formatter to read.
						MemoryStream memStream = 
							new MemoryStream(System.Text.Encoding.UTF8.GetBytes(graphPart));
						IFormatter formatter = new CleanXmlFormatter();
						// The binder redirects an old assembly prefix and passes every bound type
						// through SavedChartType. The surrogate selector chains
						// RefCountedSurrogateSelector with NonSerializedEventsSurrogateSelector.
						formatter.Binder = new IgnoreCaseAndAssemblyChangerSerializationBinder();
						ISurrogateSelector nonSerializedSelector = new NonSerializedEventsSurrogateSelector();
						ISurrogateSelector s = new RefCountedSurrogateSelector();
						s.ChainSelector(nonSerializedSelector);
						formatter.SurrogateSelector = s;


						SimpleTimeSeriesProperties tsProperties = new SimpleTimeSeriesProperties(aggregation);
						// Deserialized objects find this tab's time-series properties and the
						// combined study templates in the streaming context under these keys. The
						// indexer replaces the previous tab's entries.
						dict["TimeSeriesProperties"] = tsProperties;
						dict["StudyTemplates"] = StudyTemplates;
						formatter.Context = new StreamingContext(StreamingContextStates.All, dict);
						// The graph part deserializes to an object array. ObjectToIdAndBackMapImpl
						// wraps that array as the IdToObjectMap, which is passed to the
						// ChartControl constructor together with the hierarchical reader.
						object[] graphObjects = (object[])formatter.Deserialize(memStream);
						memStream.Close();

						IdToObjectMap map = new ObjectToIdAndBackMapImpl(graphObjects);
						chartControls[i] = new ChartControl(kit, hReader, map, tsProperties);
						// Hands the formatter to UndoBuffer's ReturnReadFormatter once this tab's
						// graph has been read.
						UndoBuffer.Get.ReturnReadFormatter(formatter);
					}
				}

				// The tab data is assembled only after every tab has been read, so a failure on
				// any tab aborts the whole window.
				ChartTabData tabData = new ChartTabData(selectedTab, tabNames, chartControls);
				ChartWindow chartNormal = new ChartWindow(kit, tabData);

				// Files written without SymbolLinkLevel fall back to ByDate, the same level
				// NewForm gives a fresh window.
				if (adapter.Formatter.PeekNodeName() == "SymbolLinkLevel")
				{
					chartNormal.SymbolLinkLevel = (ESymbolLinkLevel)adapter.Formatter.Deserialize();
				}
				else
				{
					chartNormal.SymbolLinkLevel = ESymbolLinkLevel.ByDate;
				}

				// A restored tabbed window gets the same template, default tracking, icon and
				// enablement refresh that a new window gets.
				chartNormal.Template = this;
				chartNormal.InitDefaultTracking(DefaultTracking);
				chartNormal.UpdateToolbarAndMenuEnablements();
				chartNormal.Icon = Icon;
				return chartNormal;
			}
			// Legacy single-chart layout from OldSerializeForm: Graph and Hierarchy blocks under
			// Chart, with ChartData as the hierarchical root and no tab title or SymbolLinkLevel.
			if (chartType == "Chart")
			{
				xmlFormatter.BeginReadBlock();
				string graphPart = xmlFormatter.ReadRawXml();
				xmlFormatter.EndReadBlock();

				xmlFormatter.BeginReadBlock();
				string hierarchicalPart = xmlFormatter.ReadRawXml();
				xmlFormatter.EndReadBlock();
				xmlFormatter.EndReadBlock();

				StringReader hStringReader = new StringReader(hierarchicalPart);
				XmlTextReader hReader = new XmlTextReader(hStringReader);
				Param.Check(hReader.Read());		// xml header

				using (XmlReadBlock chartDataBlock = new XmlReadBlock(hReader, "ChartData"))
				{
					// As in the tabbed branch, the aggregation is the first element inside
					// ChartData, because OldSerializeForm saved it before the window.
					Aggregation aggregation = new Aggregation(hReader);
					// create another formatter because we don't fully know context now, closed and disposed automatically
					MemoryStream memStream = 
						new MemoryStream(System.Text.Encoding.UTF8.GetBytes(graphPart));
					IFormatter formatter;

					// The graph text is inspected to choose the formatter. SOAP data goes to
					// SoapFormatter with the binder that also maps the old LevelLine type;
					// anything else goes to CleanXmlFormatter.
					if (!CleanXmlFormatter.IsSoap(graphPart))
					{
						formatter = new CleanXmlFormatter();
					}
					else
					{
						formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
					}

					if (formatter is System.Runtime.Serialization.Formatters.Soap.SoapFormatter)
					{
						formatter.Binder = new OldFormatSoapAndAssemblyChangerBinder();
					}
					else
					{
						formatter.Binder = new IgnoreCaseAndAssemblyChangerSerializationBinder();
					}
					ISurrogateSelector nonSerializedSelector = new NonSerializedEventsSurrogateSelector();
					ISurrogateSelector s = new RefCountedSurrogateSelector();
					s.ChainSelector(nonSerializedSelector);
					formatter.SurrogateSelector = s;

					// Built fresh for this one chart, so Add cannot collide with an earlier
					// TimeSeriesProperties entry.
					IDictionary dict = new Hashtable((IDictionary)xmlFormatter.Context.Context);
					SimpleTimeSeriesProperties tsProperties = new SimpleTimeSeriesProperties(aggregation);
					dict.Add("TimeSeriesProperties", tsProperties);
					dict["StudyTemplates"] = StudyTemplates;
					formatter.Context = new StreamingContext(StreamingContextStates.All, dict);
					object[] graphObjects = (object[])formatter.Deserialize(memStream);
					memStream.Close();

					IdToObjectMap map = new ObjectToIdAndBackMapImpl(graphObjects);
					// The Kit is read from the same copied context. Unlike in the tabbed branch,
					// it is checked only after the graph has been deserialized.
					Kit kit = (Kit)dict[typeof(Kit)];
					Param.Check(kit != null);
					// This path sets only the template, the enablements and the icon, since the
					// legacy layout stores no SymbolLinkLevel.
					ChartWindow chartNormal = new ChartWindow(kit, hReader, map, tsProperties);
					chartNormal.Template = this;
					chartNormal.UpdateToolbarAndMenuEnablements();
					chartNormal.Icon = Icon;
					UndoBuffer.Get.ReturnReadFormatter(formatter);
					return chartNormal;
				}
			}
			// Reached for any outer block name other than TabbedChart or Chart.
			Param.Check(false, "Neither a single tab or a tabbed chart");
			return null;
		}

		/// <summary>
		/// Resolves a file in a fixed subfolder of the user's roaming application-data folder,
		/// creating the folder first if it is missing. The file itself is neither created nor
		/// checked here.
		/// </summary>
		private FileInfo GetApplicationDataFile(string fileName)
		{
			string fileFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
				@"\DalleZo Workstation Data";
			DirectoryInfo fileDir = new DirectoryInfo(fileFolder);
			if (!fileDir.Exists)
			{
				fileDir.Create();
			}

			return new FileInfo(fileDir.FullName + "\\" + fileName);
		}

		/// <summary>
		/// Binds type names from the clean XML graph. An assembly name that starts with the old
		/// charts-functions prefix, in any case, is redirected to the ExpressionFunctions assembly.
		/// The type is then looked up ignoring case, a lookup failure throws, and the result must
		/// pass SavedChartType.
		/// </summary>
		private class IgnoreCaseAndAssemblyChangerSerializationBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// The comparison uses the lower-cased name, so a mixed-case assembly name with
				// that prefix still matches. The whole name, including any version part, is then
				// replaced by the bare target assembly name.
				if (assemblyName.ToLower().StartsWith("dallezo.avalanche.charts.functions"))
				{
					assemblyName = "DalleZo.Avalanche.ExpressionFunctions";
				}

				Assembly assembly = Assembly.Load(assemblyName);
				return SavedChartType(assembly.GetType(typeName, true, true));
			}
		}

		/// <summary>
		/// A saved chart holds this program's own types and, of the framework's, only plain values
		/// (primitives, enums, strings, dates, colours, lists); any other type that its data names
		/// is refused, so that opening the file cannot create it.
		/// </summary>
		internal static Type SavedChartType(Type type)
		{
			// Array types are unwrapped to their innermost element, for example string[][] to
			// string and Color[] to Color, so an array is judged by what it contains.
			Type element = type;
			while (element.HasElementType)
			{
				element = element.GetElementType();
			}
			// A type passes if it is declared in ChartsTemplate's own assembly, is primitive or an
			// enum, or appears in ourSavedFrameworkTypes. For example, int[] passes as primitive,
			// while a framework Hashtable is refused.
			if (element.Assembly != typeof(ChartsTemplate).Assembly && !element.IsPrimitive && !element.IsEnum
				&& Array.IndexOf(ourSavedFrameworkTypes, element) < 0)
			{
				// The exception stops deserialization of the whole chart. The message names the
				// type as requested, array brackets included.
				throw new SerializationException("Type " + type.FullName + " is not allowed in a saved chart");
			}
			return type;
		}

		/// <summary>
		/// Compared by equality through Array.IndexOf. Only these exact types count; a derived type
		/// or a generic collection does not match.
		/// </summary>
		private static readonly Type[] ourSavedFrameworkTypes = { typeof(object), typeof(string), typeof(DateTime), typeof(TimeSpan),
			typeof(Guid), typeof(Color), typeof(ArrayList) };

		/// <summary>
		/// Binder for SOAP-format charts. It works like the clean XML binder, except that the old
		/// LevelLine type name is bound to OldLevelLine.
		/// </summary>
		private class OldFormatSoapAndAssemblyChangerBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Matched on the exact full type name, whatever the assembly, and returned
				// directly.
				if (typeName == "DalleZo.Avalanche.TimeSeriesSuite.Studies.LevelLine")
				{
					return typeof(OldLevelLine);
				}
				if (assemblyName.ToLower().StartsWith("dallezo.avalanche.charts.functions"))
				{
					assemblyName = "DalleZo.Avalanche.ExpressionFunctions";
				}

				Assembly assembly = Assembly.Load(assemblyName);
				return SavedChartType(assembly.GetType(typeName, true, true));
			}
		}

		/// <summary>
		/// Holds the fields of the old LevelLine format. Because it implements IObjectReference,
		/// the formatter replaces it with the object that GetRealObject returns.
		/// </summary>
		[Serializable]
		public class OldLevelLine : IObjectReference
		{
			public string Name;
			public double Value;
			public Color Color = Color.Transparent;

			/// <summary>
			/// Copies name, value and colour into a new LevelLine. Width and dash style keep
			/// whatever LevelLine's constructor sets.
			/// </summary>
			public object GetRealObject(StreamingContext context)
			{
				LevelLine ll = new LevelLine();
				ll.Name = Name;
				ll.Value = Value;
				ll.Color = Color;
				return ll;
			}
		}
		#endregion

		#region serialization of this template

		/// <summary>
		/// Writes the template's shared state after the base data. User study templates go to
		/// MyStudies.xml outside the stream. Five NamedValues objects then go into the stream in a
		/// fixed order: studies configuration, charts properties, plot-style defaults, user
		/// templates, default tracking. DeserializeTemplateData reads them back by position, so the
		/// order must be the same in both places.
		/// </summary>
		public override void SerializeTemplateData(IFormatter formatter, Stream stream)
		{
			base.SerializeTemplateData(formatter, stream);
			// A failure writing this file is logged and swallowed, so the stream below is still
			// written in full.
			FileInfo templateDataFile = GetApplicationDataFile("MyStudies.xml");
			try
			{
				using (FileStream spadFileStream = templateDataFile.Create())
				{
					XmlSerializer xmlS = new XmlSerializer(typeof(StudyTemplateCollection));
					xmlS.Serialize(spadFileStream, myStudyTemplates);
				}
			}
			catch (Exception ex)
			{
				ExceptionLog.Log(ex);
				// ignore.
			}
			{
				// Only configuration data of the standard templates is stored, not the templates
				// themselves. Loading applies it onto StandardStudyTemplates.StudyTemplates.
				NamedValues studyConfigurationData = new NamedValues("StudyTemplates");
				studyConfigurationData.Add("StudyTemplatesConfigurationData",
					myStandardStudyTemplates.GetConfigurationData());
				studyConfigurationData.Add("StudyTemplatesPlotDefinitionsConfigurationData",
					myStandardStudyTemplates.GetPlotDefinitionsConfigurationData());
				studyConfigurationData.Add("StudyTemplatesLevelLinesConfigurationData",
					myStandardStudyTemplates.GetLevelLineDefinitionsConfigurationData());
				studyConfigurationData.Add("StudyBandsConfigurationData",
					myStandardStudyTemplates.GetBandsConfigurationData());
				formatter.Serialize(stream, studyConfigurationData);
			}
			{
				NamedValues chartsProperties = new NamedValues("ChartsProperties");
				// Reading the property builds the defaults if they do not exist yet, so a value is
				// always written.
				chartsProperties.Add("ChartsProperties", DefaultChartsProperties);
				formatter.Serialize(stream, chartsProperties);
			}
			{
				NamedValues namedValues = new NamedValues("PlotStyleDefaults");
				namedValues.Add("PlotStyleDefaults", myDefaultPlotStyleSettings);
				formatter.Serialize(stream, namedValues);
			}
			{
				NamedValues namedValues = new NamedValues("UserTemplates");
				// Keys and values are written as two parallel arrays. Hashtable enumerates Keys
				// and Values in matching order, so names[i] belongs to userTemplates[i].
				String[] names = new String[myUserTemplates.Count];
				UserTemplate[] userTemplates = new UserTemplate[myUserTemplates.Count];
				myUserTemplates.Keys.CopyTo(names, 0);
				myUserTemplates.Values.CopyTo(userTemplates, 0);
				namedValues.Add("Names", names);
				namedValues.Add("Values", userTemplates);
				formatter.Serialize(stream, namedValues);


				// Written as a separate NamedValues and is the fifth and last object in the
				// stream.
				namedValues = new NamedValues("DefaultTracking");
				namedValues.Add("Value", myDefaultTracking);
				formatter.Serialize(stream, namedValues);
			}
		}
		#endregion

		#region deserialization of this template

		/// <summary>
		/// Restores the state SerializeTemplateData wrote, reading the five NamedValues by
		/// position. Any of them may be null, and its value then falls back to a default. User
		/// studies come from MyStudies.xml instead, and the startup options are rebuilt and
		/// announced at the end.
		/// </summary>
		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			base.DeserializeTemplateData(formatter, stream);

			FileInfo templateDataFile = GetApplicationDataFile("MyStudies.xml");
			// If MyStudies.xml is missing or unreadable, the user study collection becomes empty
			// rather than keeping the previous one.
			if (templateDataFile.Exists)
			{
				try
				{
					using (FileStream spadFileStream = templateDataFile.OpenRead())
					{
						XmlSerializer xmlS = new XmlSerializer(typeof(StudyTemplateCollection));

						myStudyTemplates = (StudyTemplateCollection)xmlS.Deserialize(spadFileStream);
					}
				}
				catch (Exception)
				{
					myStudyTemplates = new StudyTemplateCollection();
				}
			}
			else
			{
				myStudyTemplates = new StudyTemplateCollection();
			}
			{
				NamedValues namedValues;

				// Three cases. Current data holds configuration arrays that are applied to the
				// standard templates, with each array after the first optional. An older stream
				// may instead hold the whole collection under StudyTemplates. Anything else
				// restores the built-in standard templates.
				namedValues = (NamedValues)formatter.Deserialize(stream);
				if (namedValues != null && namedValues.Contains("StudyTemplatesConfigurationData"))
				{
					StudyConfigurationData[] configurationData =
						(StudyConfigurationData[])namedValues.Get("StudyTemplatesConfigurationData");
					// The main configuration is applied first, then the optional plot, level-line
					// and band data, in that order.
					myStandardStudyTemplates = StandardStudyTemplates.StudyTemplates;
					myStandardStudyTemplates.ApplyConfigurationData(configurationData);
					if (namedValues.Contains("StudyTemplatesPlotDefinitionsConfigurationData"))
					{
						StudyPlotDefinitionsConfigurationData[] plotConfigurationData =
							(StudyPlotDefinitionsConfigurationData[])namedValues.Get("StudyTemplatesPlotDefinitionsConfigurationData");
						myStandardStudyTemplates.ApplyPlotDefinitionsConfigurationData(plotConfigurationData);
					}
					if (namedValues.Contains("StudyTemplatesLevelLinesConfigurationData"))
					{
						StudyLevelLinesConfigurationData[] levelLinesConfigurationData =
							(StudyLevelLinesConfigurationData[])namedValues.Get("StudyTemplatesLevelLinesConfigurationData");
						myStandardStudyTemplates.ApplyLevelLineDefinitionsConfigurationData(levelLinesConfigurationData);
					}
					if (namedValues.Contains("StudyBandsConfigurationData"))
					{
						StudyBandsConfigurationData[] bandsConfigurationData =
							(StudyBandsConfigurationData[])namedValues.Get("StudyBandsConfigurationData");
						myStandardStudyTemplates.ApplyBandsConfigurationData(bandsConfigurationData);
					}
				}
				else if (namedValues != null && namedValues.Contains("StudyTemplates"))
				{
					myStandardStudyTemplates = (StudyTemplateCollection)namedValues.Get("StudyTemplates");
				}
				else
				{
					myStandardStudyTemplates = StandardStudyTemplates.StudyTemplates;
				}
				// The second object holds the charts properties. A ShowingHeaders key comes from
				// streams that stored only that flag, and it is applied onto the lazily built
				// defaults.
				namedValues = (NamedValues)formatter.Deserialize(stream);
				if (namedValues != null && namedValues.Contains("ShowingHeaders"))
				{
					// old setting as bool standalone; all else is null; fall back to DefaultChartsProperties.ShowingHeaders
					MakeSureDefaultChartPropertiesAreInitialized();
					myDefaultChartsProperties.ShowingHeaders = namedValues.GetBoolean("ShowingHeaders");
				}
				// A full ChartsProperties replaces the defaults through the setter, which marks
				// them initialized. InitObjectNameTogglesIfRequired then runs on it, as it does in
				// lazy initialization.
				if (namedValues != null && namedValues.Contains("ChartsProperties"))
				{
					DefaultChartsProperties = (ChartsProperties)namedValues.Get("ChartsProperties");
					myDefaultChartsProperties.InitObjectNameTogglesIfRequired();
					if (namedValues.Contains("AbbreviateHeaderNames"))
					{
						// intermediate setting as standalone
						myDefaultChartsProperties.SimpleStudyHeaders = (bool)namedValues.Get("AbbreviateHeaderNames");
					}
				}
				// if no charts properties, continue using defaults
				namedValues = (NamedValues)formatter.Deserialize(stream);
				// If the plot-style block is missing, the defaults are reset to fresh ones rather
				// than keeping the current ones.
				if (namedValues != null && namedValues.Contains("PlotStyleDefaults"))
				{
					myDefaultPlotStyleSettings = (PlotStyleAdditionalSettings)namedValues.Get("PlotStyleDefaults");
				}
				else
				{
					myDefaultPlotStyleSettings = new PlotStyleAdditionalSettings();
				}
				// Old templates are disposed and removed before loading, so a reload neither
				// appends to nor mixes with the previous set.
				if (myUserTemplates.Count != 0)
				{
					// Do not forget to clean up old templates in order to avoid memory leaks!
					foreach (UserTemplate ut in myUserTemplates.Values)
					{
						ut.Dispose();
					}
					myUserTemplates.Clear();
				}
				// Names and templates are paired again by index. A duplicate name makes
				// Hashtable.Add throw ArgumentException.
				namedValues = (NamedValues)formatter.Deserialize(stream);
				if (namedValues != null)
				{
					String[]	names			= (String[])namedValues["Names"];
					UserTemplate[] userTemplates = (UserTemplate[])namedValues["Values"];
					for (int i = 0; i < names.Length; ++i)
					{
						myUserTemplates.Add(names[i], userTemplates[i]);
					}
				}

				// If this block is missing, tracking resets to None.
				namedValues = (NamedValues)formatter.Deserialize(stream);
				if (namedValues != null)
				{
					DefaultTracking = (DefaultTracking)namedValues["Value"];
				}
				else
				{
					DefaultTracking = DefaultTracking.None;
				}

				// Rebuilds the startup menu from the loaded user templates and raises
				// StartupOptionsChangedEvent.
				OnStartupOptionsChanged();
			}
		}

		/// <summary>
		/// Returns chart defaults, standard studies, plot-style defaults, user templates and
		/// tracking to their initial values. The user study collection loaded from MyStudies.xml is
		/// not touched. Existing user templates are disposed first, and startup options are rebuilt
		/// at the end.
		/// </summary>
		public override void ResetTemplateData()
		{
			DefaultChartsProperties = GetInitializedChartsProperties();
			myStandardStudyTemplates = StandardStudyTemplates.StudyTemplates;
			myDefaultPlotStyleSettings = new PlotStyleAdditionalSettings();

			// Do not forget to clean up old templates in order to avoid memory leaks!
			if (myUserTemplates.Count != 0)
			{
				foreach (UserTemplate ut in myUserTemplates.Values)
				{
					ut.Dispose();
				}
				myUserTemplates.Clear();
			}
			myUserTemplates = new Hashtable();
			DefaultTracking = DefaultTracking.None;
			OnStartupOptionsChanged();
		}
		#endregion

		#region IMenuFormSingleSymbolWithAggregationHandler Members

		/// <summary>
		/// Places these entries in the ChartAndStudy position of other templates' symbol menus.
		/// </summary>
		public MenuSymbolHandlerPosition MenuPosition
		{
			get { return MenuSymbolHandlerPosition.ChartAndStudy; }
		}

		/// <summary>
		/// Builds one "Show Chart for" submenu with an entry per aggregation. The chart template
		/// itself gets no entries; the check compares exact types. Each entry captures the symbol
		/// and the aggregation's ToString text and passes both to OnNewFormFromOther when clicked.
		/// </summary>
		public MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol, Aggregation preferredIntradayAggregation)
		{
			if (QueryingTemplate.GetType() == typeof(ChartsTemplate))
			{
				return new MenuItem[0];
			}

			MenuItem m = new MenuItem("Show Chart for " + Symbol);
			// Five aggregations normally, or eight when DisplayQSAAggregations is set, which adds
			// quarterly, semiannual and annual. The caller's preferred intraday aggregation always
			// sits second, after Tick.
			Aggregation[] aggs = 
				EnablementsHandler.Instance.DisplayQSAAggregations ? new Aggregation[]
					{
						Aggregation.Tick,
						preferredIntradayAggregation,
						Aggregation.Daily,
						Aggregation.Weekly,
						Aggregation.Monthly,
						Aggregation.Quarterly,
						Aggregation.Semiannually,
						Aggregation.Annually
					}
					: new Aggregation[]
					{
						Aggregation.Tick,
						preferredIntradayAggregation,
						Aggregation.Daily,
						Aggregation.Weekly,
						Aggregation.Monthly
					};

			foreach (Aggregation agg in aggs)
			{
				// The item shows the AggregationType name, while the handler receives the
				// aggregation's full ToString text.
				m.MenuItems.Add(new MenuItem(agg.AggregationType.ToString(),
					new EventHandler(new SymbolAndAggregationEventHandler(Symbol, agg.ToString(),
					new SymbolAndAggregationHandler(OnNewFormFromOther)).DoHandle)));
			}
			return new MenuItem[] { m };
		}

		/// <summary>
		/// Record sources, and chart sources with a default field, get the same submenu as a plain
		/// symbol, with the expression in place of the symbol.
		/// </summary>
		public MenuItem[] QueryMenuSingleRecordSource(object QueryingTemplate, string Expression, Aggregation preferredIntradayAggregation)
		{
			return QueryMenuSingle(QueryingTemplate, Expression, preferredIntradayAggregation);
		}

		public MenuItem[] QueryMenuSingleChartSourceWithDefaultField(object QueryingTemplate, string Expression, Aggregation preferredIntradayAggregation)
		{
			return QueryMenuSingle(QueryingTemplate, Expression, preferredIntradayAggregation);
		}

		/// <summary>
		/// Creates a new window through AvalancheFormFactory using this template's Moniker.
		/// OnSetSymbolAndAggregation carries the symbol and aggregation, and the text, shaped "New
		/// &lt;agg&gt; Chart for &lt;symbol&gt;", becomes the action name.
		/// </summary>
		private void OnNewFormFromOther(string symbol, string agg)
		{
			String actionName = "New " + agg + " Chart for " + symbol;
			AvalancheFormFactory.Instance.Create(Moniker,
				new ChartWindow.OnSetSymbolAndAggregation(symbol, agg), actionName);
		}
		#endregion

		#region studies

		/// <summary>
		/// Opens the study editor modally, owned by the active form, directly on the user study
		/// collection. Changes reach disk only at the next SerializeTemplateData.
		/// </summary>
		public static void EditStudies()
		{
			using (StudyCollectionEditor scEditor = new StudyCollectionEditor(myStudyTemplates))
			{
				scEditor.ShowDialog(Form.ActiveForm);
			}
		}

		/// <summary>
		/// Every read allocates a new collection filled in the order standard, user, additional.
		/// The editing actions below call it on each Perform, so the collection is rebuilt for
		/// every do and undo.
		/// </summary>
		public static StudyTemplateCollection StudyTemplates
		{
			get
			{
				StudyTemplateCollection coll = new StudyTemplateCollection();
				foreach (StudyTemplate5 t in myStandardStudyTemplates)
				{
					coll.Add(t);
				}
				foreach (StudyTemplate5 t in myStudyTemplates)
				{
					coll.Add(t);
				}
				foreach (StudyTemplate5 t in myAdditionalStudyTemplates)
				{
					coll.Add(t);
				}
				return coll;
			}
		}


		/// <summary>
		/// Lists creators in toolbar order: one per standard study template and one per user study
		/// template, then the combined volume and open-interest creator if both templates exist,
		/// then linear regression and the two volatility creators. The templates added in the
		/// static constructor are not listed from the template sets; the volatility studies come in
		/// through their own creators.
		/// </summary>
		public static StudyCreator[] GetStudyCreators()
		{
			ArrayList studyCreatorList = new ArrayList();
			foreach (StudyTemplate5 t in myStandardStudyTemplates)
			{
				studyCreatorList.Add(new StudyTemplateBasedStudyCreator(t));
			}
			foreach (StudyTemplate5 t in myStudyTemplates)
			{
				studyCreatorList.Add(new StudyTemplateBasedStudyCreator(t));
			}

			StudyCreator volumeAndOISc = GetVolumeAndOpenInterestStudy();
			if (volumeAndOISc != null)
			{
				studyCreatorList.Add(volumeAndOISc);
			}
			studyCreatorList.Add(new LeastSquaresLinearRegressionCreator());
			studyCreatorList.Add(new HistoricVolatilityCreator());
			studyCreatorList.Add(new HistoricImpliedVolatilityCreator());
			return (StudyCreator[])studyCreatorList.ToArray(typeof(StudyCreator));
		}

		/// <summary>
		/// Rebuilds the full creator list on every call. It returns the first creator whose unique
		/// name equals the argument exactly (case-sensitive), or null if none does.
		/// </summary>
		public static StudyCreator FindStudyCreator(string uniqueName)
		{
			foreach (StudyCreator sc in GetStudyCreators())
			{
				if (sc.GetUniqueName().Equals(uniqueName))
				{
					return sc;
				}
			}
			return null;
		}

		/// <summary>
		/// Scans the built-in standard templates by LongName; if a name appears more than once, the
		/// last match wins. Returns null unless both Volume and Open Interest are found.
		/// </summary>
		private static StudyCreator GetVolumeAndOpenInterestStudy()
		{
			StudyTemplate5 volume = null;
			StudyTemplate5 openInterest = null;

			foreach (StudyTemplate5 t in StandardStudyTemplates.StudyTemplates)
			{
				if (t.LongName == "Volume")
				{
					volume = t;
				}
				else if (t.LongName == "Open Interest")
				{
					openInterest = t;
				}
			}

			if (volume != null && openInterest != null)
			{
				return new VolumeAndOpenInterestStudyCreator(volume, openInterest);
			}
			return null;
		}
		#endregion

		#region methods of Plugin

		/// <summary>
		/// "Active Plug-in" resolves to the Charts toolbar through GetToolbarNameForSlot, while
		/// each of the two tool toolbars is its own slot.
		/// </summary>
		public override string[] DefinedToolbarSlotNames()
		{
			return new String[] {
				"Active Plug-in",
				DRAWING_TOOLS_TOOLBAR,
				CHART_TOOLS_TOOLBAR};
		}

		/// <summary>
		/// Three toolbars. The drawing-tools toolbar lists whatever chart tool plug-ins are loaded
		/// when this is called, followed by Zoom out and Snap.
		/// </summary>
		public override ToolbarInfo[] DefinedToolbars()
		{
			ToolbarInfo[] result = new ToolbarInfo[3];
			result[0] = new ToolbarInfo(CHARTS_TOOLBAR, true,
				"SymbolEntryComboBox",
				"PickSymbolButton",
				"Separator",
				ADD_BUTTON,
				CHANGE_BUTTON,
				DELETE_BUTTON,
				"Separator",
				"AggregationComboBox",
				BRING_TO_FRONT_BUTTON,
				"Separator",
				COMPRESS_BUTTON,
				EXPAND_BUTTON);
			result[1] = new ToolbarInfo(CHART_TOOLS_TOOLBAR, true,
				CURSOR_TRACK_BUTTON,
				PLOT_STYLE_BUTTON,
				COLOR_PICKER,
				ALTERNATE_COLOR_PICKER);
			result[2] = new ToolbarInfo(DRAWING_TOOLS_TOOLBAR, true, GetDrawingToolNames());
			return result;
		}

		/// <summary>
		/// Any slot other than "Active Plug-in" is taken to be a toolbar name itself.
		/// </summary>
		public override string GetToolbarNameForSlot(string slotName)
		{
			switch (slotName)
			{
				case "Active Plug-in":
					return CHARTS_TOOLBAR;
				default:
					return slotName;
			}
		}

		/// <summary>
		/// Four groups. The studies group passes false and is not among the toolbars
		/// DefinedToolbars returns. Its items are generated from GetStudyCreators, one per creator.
		/// </summary>
		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			ToolbarItemGroupInfo[] result = new ToolbarItemGroupInfo[4];
			result[0] = new ToolbarItemGroupInfo(CHARTS_TOOLBAR,
				"Charts main toolbar items", true,
				new ToolbarItemInfo(ADD_BUTTON, "Add symbol",
				AvalancheResources.AvalancheImages.Add),
				new ToolbarItemInfo(CHANGE_BUTTON, "Replace symbol",
				AvalancheResources.AvalancheImages.Change),
				new ToolbarItemInfo(DELETE_BUTTON, "Delete selected object",
				AvalancheResources.AvalancheImages.Delete),
				new ToolbarItemInfo(BRING_TO_FRONT_BUTTON, "Bring to front",
				AvalancheResources.AvalancheImages.BringToFront),
				new ToolbarItemInfo(COMPRESS_BUTTON, "Compress chart",
				AvalancheResources.AvalancheImages.ChartToolsToolbar.ChartCondense),
				new ToolbarItemInfo(EXPAND_BUTTON, "Expand chart",
				AvalancheResources.AvalancheImages.ChartToolsToolbar.ChartExpand)
				);
			result[1] = new ToolbarItemGroupInfo(CHART_TOOLS_TOOLBAR,
				"Chart tools toolbar items", true,
				new ToolbarItemInfo(CURSOR_TRACK_BUTTON, "Cursor tracking",
				AvalancheResources.AvalancheImages.ToolbarEditor.DropDownButton),
				new ToolbarItemInfo(PLOT_STYLE_BUTTON, "Plot style",
				AvalancheResources.AvalancheImages.ToolbarEditor.DropDownButton),
				new ToolbarItemInfo(COLOR_PICKER, "Color picker",
				AvalancheResources.AvalancheImages.ToolbarEditor.ColorPicker),
				new ToolbarItemInfo(ALTERNATE_COLOR_PICKER, "Alternate color picker",
				AvalancheResources.AvalancheImages.ToolbarEditor.ColorPicker
				));
			result[2] = new ToolbarItemGroupInfo(DRAWING_TOOLS_TOOLBAR,
				"Drawing tools toolbar items", true, GetDrawingToolToolbarItemInfos());
			result[3] = new ToolbarItemGroupInfo("Studies", "Studies toolbar items",
				false, GetStudyToolbarItemInfos());

			return result;
		}

		/// <summary>
		/// Names only, in the same order as the item infos they come from.
		/// </summary>
		private String[] GetDrawingToolNames()
		{
			ToolbarItemInfo[] infos = GetDrawingToolToolbarItemInfos();
			int count = infos.Length;
			String[] result = new String[count];
			for (int i = 0; i < count; ++i)
			{
				result[i] = infos[i].Name;
			}
			return result;
		}

		/// <summary>
		/// Plug-in chart tools come first in PlugInManager order, then Zoom out and Snap. For
		/// example, three loaded tools give a five-element array with Zoom out at index 3 and Snap
		/// at index 4.
		/// </summary>
		private ToolbarItemInfo[] GetDrawingToolToolbarItemInfos()
		{
			ChartToolTemplate[] tools = PlugInManager.Instance.ChartToolTemplates;
			ToolbarItemInfo[] drawingToolInfos = new ToolbarItemInfo[tools.Length + 2];
			int i = 0;
			foreach (ChartToolTemplate t in tools)
			{
				drawingToolInfos[i++] =
					new ToolbarItemInfo(DRAWING_TOOL_PREFIX + t.Name, t.Name, t.Image);
			}
			drawingToolInfos[i++] = new ToolbarItemInfo(
				ZOOM_OUT_BUTTON, "Zoom out", AvalancheResources.AvalancheImages.Annotations.ZoomOutTool);
			drawingToolInfos[i] = new ToolbarItemInfo(
				SNAP_BUTTON, "Snap to chart values", AvalancheResources.AvalancheImages.Annotations.SnapTool);
			return drawingToolInfos;
		}

		/// <summary>
		/// One item per study creator, named STUDY_PREFIX plus the unique name, labelled with the
		/// description and using the shared study image.
		/// </summary>
		private ToolbarItemInfo[] GetStudyToolbarItemInfos()
		{
			StudyCreator[] creators = GetStudyCreators();
			ToolbarItemInfo[] studyToolInfos = new ToolbarItemInfo[creators.Length];
			int i = 0;
			foreach (StudyCreator creator in creators)
			{
				studyToolInfos[i++] =
					new ToolbarItemInfo(STUDY_PREFIX + creator.GetUniqueName(), creator.GetDescription(),
					AvalancheResources.AvalancheImages.ChartToolsToolbar.ChartStudy);
			}
			return studyToolInfos;
		}

		/// <summary>
		/// Resolves an item name in three steps: drawing-tool prefix, then study prefix, then the
		/// fixed names. A name that matches nothing gives ControlledToolbarItem.EMPTY rather than
		/// null.
		/// </summary>
		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			// drawing tools
			if (name.StartsWith(ChartsTemplate.DRAWING_TOOL_PREFIX))
			{
				// Zoom out and Snap also carry the drawing prefix, so they are checked before the
				// plug-in lookup. Snap is a check button; every other item in this branch is a
				// push button.
				switch (name)
				{
					case ZOOM_OUT_BUTTON:
						return ToolbarBuilder.CreateControlledPushButton(
							AvalancheResources.AvalancheImages.Annotations.ZoomOutTool,
							"Zoom Out", "Zoom Out",
							ToolbarItemDisplayStyle.ImageOnlyEnabled);
					case SNAP_BUTTON:
						return ToolbarBuilder.CreateControlledCheckButton(
							AvalancheResources.AvalancheImages.Annotations.SnapTool,
							"Snap", "Snap to Chart Values",
							ToolbarItemDisplayStyle.ImageOnlyEnabled);
				}
				// For example, "DrawingTool.Line" yields "Line", which is looked up among the
				// plug-in chart tools. A tool removed since the layout was saved gives EMPTY.
				String chartToolName = name.Substring(DRAWING_TOOL_PREFIX.Length);
				ChartToolTemplate template = PlugInManager.Instance.FindChartToolTemplate(chartToolName);
				if (template != null)
				{
					return ToolbarBuilder.CreateControlledPushButton(
						template.Image, template.Name, template.Name,
						ToolbarItemDisplayStyle.ImageOnlyEnabled);
				}
				return ControlledToolbarItem.EMPTY;
			}

			// studies
			if (name.StartsWith(ChartsTemplate.STUDY_PREFIX))
			{
				// The study name is looked up through FindStudyCreator, which rebuilds the creator
				// list on each call.
				String studyName = name.Substring(ChartsTemplate.STUDY_PREFIX.Length);
				StudyCreator creator = ChartsTemplate.FindStudyCreator(studyName);
				if (creator != null)
				{
					return new ControlledToolbarItem(new StudyToolbarButton(creator));
				}
				return ControlledToolbarItem.EMPTY;
			}

			// other
			switch (name)
			{
				case ADD_BUTTON:
					return ToolbarBuilder.CreateControlledDropDownButton(
						AvalancheResources.AvalancheImages.Add,
						"Add", "Add Symbol or Expression", ToolbarItemDisplayStyle.ImageAndTextEnabled);
				case CHANGE_BUTTON:
					return ToolbarBuilder.CreateControlledDropDownButton(
						AvalancheResources.AvalancheImages.Change,
						"Change", "Replace symbol or expression on the chart",
						ToolbarItemDisplayStyle.ImageAndTextEnabled);
				case DELETE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheResources.AvalancheImages.Delete,
						"Delete", "Delete selected object",
						ToolbarItemDisplayStyle.ImageAndTextEnabled);
				case BRING_TO_FRONT_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheResources.AvalancheImages.BringToFront,
						"Bring to Front", "Move object in front of other objects",
						ToolbarItemDisplayStyle.ImageAndTextEnabled);
				case COMPRESS_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheResources.AvalancheImages.ChartToolsToolbar.ChartCondense,
						"Compress", "Compress Chart",
						ToolbarItemDisplayStyle.ImageOnlyEnabled);
				case EXPAND_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheResources.AvalancheImages.ChartToolsToolbar.ChartExpand,
						"Expand", "Expand Chart", ToolbarItemDisplayStyle.ImageOnlyEnabled);
				case CURSOR_TRACK_BUTTON:
					// The two drop-downs have no image; their text is shown instead.
					return ToolbarBuilder.CreateControlledDropDownButton(
						null, "Tracking...", "Change track style of cursor",
						ToolbarItemDisplayStyle.ImageAndTextEnabled);
				case PLOT_STYLE_BUTTON:
					return ToolbarBuilder.CreateControlledDropDownButton(
						null, "Plot Style...", "Change plot style",
						ToolbarItemDisplayStyle.ImageAndTextEnabled);
				// Both colour pickers come from ToolbarBuilder and differ only in caption and
				// display style: the main one shows text, the alternate one shows only an image.
				case COLOR_PICKER:
				{
					ToolbarColorPicker resultColor = ToolbarBuilder.CreateColorPicker();
					resultColor.Text = "Color";
					resultColor.DisplayStyle = ToolbarItemDisplayStyle.ImageAndTextEnabled;
					return new ControlledToolbarItem(resultColor);
				}
				case ALTERNATE_COLOR_PICKER:
				{
					ToolbarColorPicker resultColor = ToolbarBuilder.CreateColorPicker();
					resultColor.Text = "Alternate Color";
					resultColor.DisplayStyle = ToolbarItemDisplayStyle.ImageOnlyEnabled;
					return new ControlledToolbarItem(resultColor);
				}
				default:
					return ControlledToolbarItem.EMPTY;
			}
		}

		/// <summary>
		/// Mirrors CreateToolbarItem's name resolution and must stay in step with it. Unknown
		/// names, and missing tools or studies, give null here instead of EMPTY. Each controller is
		/// keyed by the same item name.
		/// </summary>
		public override IToolbarItemController CreateToolbarItemController(String name)
		{
			// drawing tools
			if (name.StartsWith(ChartsTemplate.DRAWING_TOOL_PREFIX))
			{
				switch (name)
				{
					case ZOOM_OUT_BUTTON:
					case SNAP_BUTTON:
						return new ToolbarButtonController(name);
				}
				String chartToolName = name.Substring(ChartsTemplate.DRAWING_TOOL_PREFIX.Length);
				ChartToolTemplate template = PlugInManager.Instance.FindChartToolTemplate(chartToolName);
				if (template == null)
				{
					return null;
				}
				return new ToolbarButtonController(name);
			}

			// studies
			if (name.StartsWith(ChartsTemplate.STUDY_PREFIX))
			{
				String studyName = name.Substring(ChartsTemplate.STUDY_PREFIX.Length);
				StudyCreator creator = ChartsTemplate.FindStudyCreator(studyName);
				if (creator == null)
				{
					return null;
				}
				return new ToolbarButtonController(name);
			}

			// other
			switch (name)
			{
				// Drop-down items get a drop-down controller, plain buttons a button controller,
				// and colour pickers a colour-picker controller, matching the item types created
				// above.
				case ADD_BUTTON:
				case CHANGE_BUTTON:
				case CURSOR_TRACK_BUTTON:
				case PLOT_STYLE_BUTTON:
					return new ToolbarDropDownButtonController(name);
				case DELETE_BUTTON:
				case BRING_TO_FRONT_BUTTON:
				case COMPRESS_BUTTON:
				case EXPAND_BUTTON:
					return new ToolbarButtonController(name);
				case COLOR_PICKER:
				case ALTERNATE_COLOR_PICKER:
					return new ToolbarColorPickerController(name);
				default:
					return null;
			}
		}
		#endregion

		#region new action stuff

		/// <summary>
		/// The getter goes through DefaultChartsProperties, so it builds the defaults on first use.
		/// The setter makes sure of the same explicitly before writing.
		/// </summary>
		public static bool ShowingHeaders
		{
			get
			{
				return DefaultChartsProperties.ShowingHeaders;
			}
			set
			{
				MakeSureDefaultChartPropertiesAreInitialized();
				myDefaultChartsProperties.ShowingHeaders = value;
			}
		}

		/// <summary>
		/// The setter marks the defaults initialized. Any assigned value, null included, is then
		/// returned as is, and lazy initialization never overwrites it.
		/// </summary>
		public static ChartsProperties DefaultChartsProperties
		{
			get
			{
				MakeSureDefaultChartPropertiesAreInitialized();
				return myDefaultChartsProperties;
			}
			set
			{
				myAreDefaultChartsPropertiesInitialized = true;
				myDefaultChartsProperties = value;
			}
		}

		/// <summary>
		/// Builds default properties from default chart colours. After the first call, or after any
		/// assignment through the setter, it does nothing.
		/// </summary>
		private static void MakeSureDefaultChartPropertiesAreInitialized()
		{
			if (!myAreDefaultChartsPropertiesInitialized)
			{
				myDefaultChartsProperties = GetInitializedChartsProperties();
				myDefaultChartsProperties.InitObjectNameTogglesIfRequired();
				myAreDefaultChartsPropertiesInitialized = true;
			}
		}

		/// <summary>
		/// The ChartColors object only supplies default colours and is disposed once
		/// ChartsProperties has taken them.
		/// </summary>
		private static ChartsProperties GetInitializedChartsProperties()
		{
			ChartColors chartColors = new ChartColors(); // default colors
			ChartsProperties result = new ChartsProperties();
			result.GetFromChartColors(chartColors);
			chartColors.Dispose();
			return result;
		}

		/// <summary>
		/// Undoable change of the default chart properties for new windows. Perform installs the
		/// new value and returns the reverse action with old and new swapped, so undo and redo
		/// alternate between two instances of this class.
		/// </summary>
		[Serializable]
		public class ChangeDefaultPropertiesForNewWindows : DoAndUndoUserAction
		{
			private ChartsProperties myOldChartsProperties;
			private ChartsProperties myNewChartsProperties;

			/// <summary>
			/// Captures the current defaults as the old value when the action is constructed, not
			/// when it is performed.
			/// </summary>
			public ChangeDefaultPropertiesForNewWindows(
				ChartsProperties newChartsProperties)
			{
				myNewChartsProperties = newChartsProperties;
				myOldChartsProperties = ChartsTemplate.DefaultChartsProperties;
			}

			public ChangeDefaultPropertiesForNewWindows(ChartsProperties oldChartsProperties,
				ChartsProperties newChartsProperties)
			{
				myNewChartsProperties = newChartsProperties;
				myOldChartsProperties = oldChartsProperties;
			}

			protected override DoAndUndoUserAction Perform()
			{
				ChartsTemplate.DefaultChartsProperties = myNewChartsProperties;
				return new ChangeDefaultPropertiesForNewWindows(myNewChartsProperties,
					myOldChartsProperties);
			}

			public override string GetActionName()
			{
				return "Change Default Chart Display Settings";
			}
        }
		#endregion

		#region template modify actions

		/// <summary>
		/// Turns a study's notification that a property default changed into the matching undoable
		/// action on the study template, chosen by the notification's runtime type. A composite
		/// notification becomes a CompositeAction built recursively from its parts. A notification
		/// of any other type gives null.
		/// </summary>
		public static UserAction GetChangeDefaultPropertyAction(
			Study.PropertyDefaultValueChanged pdvc)
		{
			StudyTemplate5 t = StudyTemplates[pdvc.Guid];
			StudyTemplateField templateField = t.Fields[pdvc.PropertyName];

			if (pdvc is Study.IntPropertyDefaultValueChanged)
			{
				Study.IntPropertyDefaultValueChanged l = (Study.IntPropertyDefaultValueChanged)pdvc;
				return new ChangeDefaultIntProperty(pdvc.Guid, pdvc.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.DoublePropertyDefaultValueChanged)
			{
				Study.DoublePropertyDefaultValueChanged l = (Study.DoublePropertyDefaultValueChanged)pdvc;
				return new ChangeDefaultDoubleProperty(pdvc.Guid, pdvc.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.EnumPropertyDefaultValueChanged)
			{
				Study.EnumPropertyDefaultValueChanged l = (Study.EnumPropertyDefaultValueChanged)pdvc;
				return new ChangeDefaultEnumProperty(pdvc.Guid, pdvc.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.FieldPropertyDefaultValueChanged)
			{
				Study.FieldPropertyDefaultValueChanged l = (Study.FieldPropertyDefaultValueChanged)pdvc;
				// Field defaults sit inside a data-source property, so this action also needs the
				// data source's property name to find them.
				return new ChangeDefaultFieldProperty(pdvc.Guid, l.DataSourcePropertyName, pdvc.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.DataSourcePropertyDefaultValueChanged)
			{
				Study.DataSourcePropertyDefaultValueChanged l = (Study.DataSourcePropertyDefaultValueChanged)pdvc;
				return new ChangeDefaultDataSourceProperty(pdvc.Guid, pdvc.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.PlotColorDefaultValueChanged)
			{
				Study.PlotColorDefaultValueChanged l = (Study.PlotColorDefaultValueChanged)pdvc;
				return new ChangeDefaultTemplatePlotColor(pdvc.Guid, l.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.BandColorDefaultValueChanged)
			{
				Study.BandColorDefaultValueChanged l = (Study.BandColorDefaultValueChanged)pdvc;
				return new ChangeDefaultTemplateBandColor(pdvc.Guid, l.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.LinePlotDashStyleDefaultValueChanged)
			{
				Study.LinePlotDashStyleDefaultValueChanged l = (Study.LinePlotDashStyleDefaultValueChanged)pdvc;
				return new ChangeDefaultTemplateLinePlotDashStyle(pdvc.Guid, l.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.LinePlotLineWidthDefaultValueChanged)
			{
				Study.LinePlotLineWidthDefaultValueChanged l = (Study.LinePlotLineWidthDefaultValueChanged)pdvc;
				return new ChangeDefaultTemplateLinePlotWidth(pdvc.Guid, l.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.LevelLineLooksDefaultValueChanged)
			{
				Study.LevelLineLooksDefaultValueChanged l = (Study.LevelLineLooksDefaultValueChanged)pdvc;
				return new ChangeDefaultTemplateLevelLineLook(pdvc.Guid, l.PropertyName,
					l.OldColor, l.NewColor, l.OldWidth, l.NewWidth, l.OldStyle, l.NewStyle);
			}
			if (pdvc is Study.LevelLineValueDefaultValueChanged)
			{
				Study.LevelLineValueDefaultValueChanged l = (Study.LevelLineValueDefaultValueChanged)pdvc;
				return new ChangeDefaultTemplateLevelLineValue(pdvc.Guid, l.PropertyName,
					l.OldValue, l.NewValue);
			}
			if (pdvc is Study.CompositePropertyDefaultValueChanged)
			{
				Study.CompositePropertyDefaultValueChanged cpdvc =
					(Study.CompositePropertyDefaultValueChanged)pdvc;
				// The composite has an empty name, and the template-default actions it collects
				// return null names.
				CompositeAction result = new CompositeAction("");
				foreach (Study.PropertyDefaultValueChanged l in cpdvc.GetAll())
				{
					result.AddUserAction(GetChangeDefaultPropertyAction(l));
				}
				return result;
			}
			return null;
		}

		/// <summary>
		/// Changes the colour, width and dash style of one named level line in a study template
		/// together. Perform applies the new values and returns an action with each pair swapped,
		/// which restores all three at once.
		/// </summary>
		[Serializable]
		public class ChangeDefaultTemplateLevelLineLook : DoAndUndoUserAction
		{
			private readonly Guid myGuid;
			private readonly String myLineName;
			private readonly Color myPrevVal;
			private readonly Color myNewVal;
			private readonly float myOldWidth;
			private readonly float myNewWidth;
			private readonly System.Drawing.Drawing2D.DashStyle myOldStyle;
			private readonly System.Drawing.Drawing2D.DashStyle myNewStyle;

			public ChangeDefaultTemplateLevelLineLook(Guid guid, String lineName,
				Color prevVal, Color newVal, float oldWidth, float newWidth,
				System.Drawing.Drawing2D.DashStyle oldStyle, System.Drawing.Drawing2D.DashStyle newStyle)
			{
				myGuid = guid;
				myLineName = lineName;
				myPrevVal = prevVal;
				myNewVal = newVal;
				myOldWidth = oldWidth;
				myNewWidth = newWidth;
				myOldStyle = oldStyle;
				myNewStyle = newStyle;
			}

			protected override DoAndUndoUserAction Perform()
			{
				// Both lookups happen at Perform time, so the template and the line are found
				// again on every do and undo.
				StudyTemplate5 t = StudyTemplates[myGuid];
				LevelLine l = t.LevelLines[myLineName];
				l.Color = myNewVal;
				l.Width = myNewWidth;
				l.DashStyle = myNewStyle;
				return new ChangeDefaultTemplateLevelLineLook(myGuid,
					myLineName, myNewVal, myPrevVal, myNewWidth, myOldWidth, myNewStyle, myOldStyle);
			}

			public override String GetActionName()
			{
				// Returns no name, as does every template-default action below.
				return null;
			}
		}

		/// <summary>
		/// Same swap pattern for a level line's numeric value: Perform sets the new value and
		/// returns the reverse action.
		/// </summary>
		[Serializable]
		public class ChangeDefaultTemplateLevelLineValue : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myLineName;
			private double myPrevVal;
			private double myNewVal;

			public ChangeDefaultTemplateLevelLineValue(Guid guid, String lineName,
				double prevVal, double newVal)
			{
				myGuid = guid;
				myLineName = lineName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				LevelLine l = t.LevelLines[myLineName];
				l.Value = myNewVal;
				return new ChangeDefaultTemplateLevelLineValue(myGuid, myLineName,
					myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Plot dash style. The plot is cast to LineLikePlotDefinition, so the named plot must be
		/// line-like.
		/// </summary>
		[Serializable]
		public class ChangeDefaultTemplateLinePlotDashStyle : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myPlotName;
			private System.Drawing.Drawing2D.DashStyle myPrevVal;
			private System.Drawing.Drawing2D.DashStyle myNewVal;

			public ChangeDefaultTemplateLinePlotDashStyle(Guid guid, String plotName,
				System.Drawing.Drawing2D.DashStyle prevVal, System.Drawing.Drawing2D.DashStyle newVal)
			{
				myGuid = guid;
				myPlotName = plotName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				LineLikePlotDefinition l = (LineLikePlotDefinition)t.Plots[myPlotName];
				l.PenDashStyle = myNewVal;
				return new ChangeDefaultTemplateLinePlotDashStyle(myGuid,
					myPlotName, myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Plot pen width, with the same cast and swap pattern as the dash-style action.
		/// </summary>
		[Serializable]
		public class ChangeDefaultTemplateLinePlotWidth : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myPlotName;
			private float myPrevVal;
			private float myNewVal;

			public ChangeDefaultTemplateLinePlotWidth(Guid guid, String plotName,
				float prevVal, float newVal)
			{
				myGuid = guid;
				myPlotName = plotName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				LineLikePlotDefinition l = (LineLikePlotDefinition)t.Plots[myPlotName];
				l.PenWidth = myNewVal;
				return new ChangeDefaultTemplateLinePlotWidth(myGuid,
					myPlotName, myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Plot colour. This works on any PlotDefinition, so no cast is needed.
		/// </summary>
		[Serializable]
		public class ChangeDefaultTemplatePlotColor : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myPlotName;
			private Color myPrevVal;
			private Color myNewVal;

			public ChangeDefaultTemplatePlotColor(Guid guid, String plotName,
				Color prevVal, Color newVal)
			{
				myGuid = guid;
				myPlotName = plotName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				PlotDefinition l = t.Plots[myPlotName];
				l.Color = myNewVal;
				return new ChangeDefaultTemplatePlotColor(myGuid,
					myPlotName, myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Colour of a named band in the template, with the same swap pattern.
		/// </summary>
		[Serializable]
		public class ChangeDefaultTemplateBandColor : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myBandName;
			private Color myPrevVal;
			private Color myNewVal;

			public ChangeDefaultTemplateBandColor(Guid guid, String bandName,
				Color prevVal, Color newVal)
			{
				myGuid = guid;
				myBandName = bandName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				Band l = t.Bands[myBandName];
				l.Color = myNewVal;
				return new ChangeDefaultTemplateBandColor(myGuid, myBandName,
					myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}


		/// <summary>
		/// Enum default of a study field. The field's value is cast to EnumProperty and its
		/// DefaultValue is replaced.
		/// </summary>
		[Serializable]
		public class ChangeDefaultEnumProperty : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myPropertyName;
			private EnumValue myPrevVal;
			private EnumValue myNewVal;

			public ChangeDefaultEnumProperty(Guid guid, String propertyName,
				EnumValue prevVal, EnumValue newVal)
			{
				myGuid = guid;
				myPropertyName = propertyName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				StudyTemplateField field = t.Fields[myPropertyName];
				((EnumProperty)field.Value).DefaultValue = myNewVal;
				return new ChangeDefaultEnumProperty(myGuid, myPropertyName,
					myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Int default, same pattern, with IntProperty.
		/// </summary>
		[Serializable]
		public class ChangeDefaultIntProperty : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myPropertyName;
			private IntValue myPrevVal;
			private IntValue myNewVal;

			public ChangeDefaultIntProperty(Guid guid, String propertyName,
				IntValue prevVal, IntValue newVal)
			{
				myGuid = guid;
				myPropertyName = propertyName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				StudyTemplateField field = t.Fields[myPropertyName];
				((IntProperty)field.Value).DefaultValue = myNewVal;
				return new ChangeDefaultIntProperty(myGuid, myPropertyName,
					myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Double default, same pattern, with DoubleProperty.
		/// </summary>
		[Serializable]
		public class ChangeDefaultDoubleProperty : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myPropertyName;
			private DoubleValue myPrevVal;
			private DoubleValue myNewVal;

			public ChangeDefaultDoubleProperty(Guid guid, String propertyName,
				DoubleValue prevVal, DoubleValue newVal)
			{
				myGuid = guid;
				myPropertyName = propertyName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				StudyTemplateField field = t.Fields[myPropertyName];
				((DoubleProperty)field.Value).DefaultValue = myNewVal;
				return new ChangeDefaultDoubleProperty(myGuid, myPropertyName,
					myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Default of a field inside a data-source property. The outer field is looked up by the
		/// data-source name and cast to DataSourceAndFieldsProperty, and the nested field is then
		/// looked up by property name.
		/// </summary>
		[Serializable]
		public class ChangeDefaultFieldProperty : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myDataSourcePropertyName;
			private String myPropertyName;
			private string myPrevVal;
			private string myNewVal;

			public ChangeDefaultFieldProperty(Guid guid, String dataSourcePropertyName,
				String propertyName,
				string prevVal, string newVal)
			{
				myGuid = guid;
				myDataSourcePropertyName = dataSourcePropertyName;
				myPropertyName = propertyName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				StudyTemplateField dataSourceField = t.Fields[myDataSourcePropertyName];
				FieldProperty fieldProperty =
					((DataSourceAndFieldsProperty)dataSourceField.Value).Fields[myPropertyName];
				fieldProperty.DefaultValue = myNewVal;
				return new ChangeDefaultFieldProperty(myGuid, myDataSourcePropertyName,
					myPropertyName, myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		/// <summary>
		/// Default data source of a study field. The stored string is wrapped in a new SymbolName
		/// on every Perform, so undo and redo exchange strings, not SymbolName objects.
		/// </summary>
		[Serializable]
		public class ChangeDefaultDataSourceProperty : DoAndUndoUserAction
		{
			private Guid myGuid;
			private String myPropertyName;
			private string myPrevVal;
			private string myNewVal;

			public ChangeDefaultDataSourceProperty(Guid guid, String propertyName,
				string prevVal, string newVal)
			{
				myGuid = guid;
				myPropertyName = propertyName;
				myPrevVal = prevVal;
				myNewVal = newVal;
			}

			protected override DoAndUndoUserAction Perform()
			{
				StudyTemplate5 t = StudyTemplates[myGuid];
				StudyTemplateField dataSourceField = t.Fields[myPropertyName];
				((DataSourceAndFieldsProperty)dataSourceField.Value).DefaultValue = 
					new SymbolName(myNewVal);
				return new ChangeDefaultDataSourceProperty(myGuid, myPropertyName,
					myNewVal, myPrevVal);
			}

			public override String GetActionName()
			{
				return null;
			}
		}

		#endregion

		#region user templates

		#region Add template

		/// <summary>
		/// One instance serves both directions. PerformUserAction adds the template and returns
		/// itself as the undo; PerformUndoAction removes it and returns itself as the redo. Adding
		/// a name that already exists makes Hashtable.Add throw. Both directions rebuild the
		/// startup menu.
		/// </summary>
		[Serializable]
		internal class AddTemplateAction : UserAction, UndoAction
		{
			String myTemplateName;
			UserTemplate myTemplate;

			public AddTemplateAction(String templateName, UserTemplate template)
			{
				myTemplateName = templateName;
				myTemplate = template;
			}

			public UndoAction PerformUserAction()
			{
				myUserTemplates.Add(myTemplateName, myTemplate);
				Instance.OnStartupOptionsChanged();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myUserTemplates.Remove(myTemplateName);
				Instance.OnStartupOptionsChanged();
				return this;
			}

			public String GetActionName()
			{
				return "Add Charts Template";
			}
		}
		#endregion

		#region Delete template

		/// <summary>
		/// Captures the template object at construction, so undo re-adds the very same instance.
		/// The template is not disposed on delete, which keeps it usable for undo.
		/// </summary>
		[Serializable]
		internal class DeleteTemplateAction : UserAction, UndoAction
		{
			String myTemplateName;
			UserTemplate myTemplate;

			public DeleteTemplateAction(String templateName)
			{
				myTemplateName = templateName;
				myTemplate = (UserTemplate)myUserTemplates[templateName];
			}

			public UndoAction PerformUserAction()
			{
				myUserTemplates.Remove(myTemplateName);
				Instance.OnStartupOptionsChanged();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myUserTemplates.Add(myTemplateName, myTemplate);
				Instance.OnStartupOptionsChanged();
				return this;
			}

			public String GetActionName()
			{
				return "Delete Charts Template";
			}
		}
		#endregion

		#region Rename template

		/// <summary>
		/// Moves the entry from the old name to the new one, and back on undo; the template object
		/// itself is unchanged. An entry already under the target name is replaced by the indexer.
		/// </summary>
		[Serializable]
		internal class RenameTemplateAction : UserAction, UndoAction
		{
			String myOldTemplateName;
			String myNewTemplateName;

			public RenameTemplateAction(String oldTemplateName, String newTemplateName)
			{
				myOldTemplateName = oldTemplateName;
				myNewTemplateName = newTemplateName;
			}

			public UndoAction PerformUserAction()
			{
				myUserTemplates[myNewTemplateName] = myUserTemplates[myOldTemplateName];
				myUserTemplates.Remove(myOldTemplateName);
				Instance.OnStartupOptionsChanged();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myUserTemplates[myOldTemplateName] = myUserTemplates[myNewTemplateName];
				myUserTemplates.Remove(myNewTemplateName);
				Instance.OnStartupOptionsChanged();
				return this;
			}

			public String GetActionName()
			{
				return "Rename Charts Template";
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// The single shared instance, which the nested actions use to refresh startup options.
		/// Static field initializers run in textual order, so the static collections declared
		/// earlier already exist when it is constructed.
		/// </summary>
		public static readonly ChartsTemplate Instance = new ChartsTemplate();

		/// <summary>
		/// A per-instance setting, unlike the static defaults above. NewForm and restored tabbed
		/// charts pass it to InitDefaultTracking, and it is persisted as the last template block.
		/// </summary>
		public DefaultTracking DefaultTracking
		{
			get
			{
				return myDefaultTracking;
			}
			set
			{
				myDefaultTracking = value;
			}
		}

		private DefaultTracking myDefaultTracking;

		#region IStartupOptionSource Members

		/// <summary>
		/// Cached startup options, built on first request and rebuilt by OnStartupOptionsChanged.
		/// The old ImageStartupOption objects are disposed when they are replaced.
		/// </summary>
		private IStartupOption[] myStartupOptions;
		private IStartupOption myCurrentStartupOption;

		/// <summary>
		/// No default option is offered; the chart template lists only user templates.
		/// </summary>
		public IStartupOption GetDefaultStartupOption()
		{
			return null;
		}

		public IStartupOption[] GetStartupOptions()
		{
			if (myStartupOptions == null)
			{
				RecreateStartupOptions();
			}
			return myStartupOptions;
		}

		public event EventHandler StartupOptionsChangedEvent;

		/// <summary>
		/// Rebuilds first and then notifies, so handlers of StartupOptionsChangedEvent already see
		/// the new options through GetStartupOptions.
		/// </summary>
		public void OnStartupOptionsChanged()
		{
			RecreateStartupOptions();
			FireStartupOptionsChanged();
		}

		/// <summary>
		/// Raised with this template as sender and null event arguments. Nothing happens when there
		/// are no subscribers.
		/// </summary>
		private void FireStartupOptionsChanged()
		{
			if (StartupOptionsChangedEvent != null)
			{
				StartupOptionsChangedEvent(this, null);
			}
		}

		public void SetStartupOption(IStartupOption startupOption)
		{
			myCurrentStartupOption = startupOption;
		}
		#endregion

		/// <summary>
		/// Menu click handler for a user template. It relies on the clicked item's Text being the
		/// template name that RecreateStartupOptions passed when building it. It then creates a new
		/// window through the factory, with OnApplyTemplateToNewWindow carrying that name.
		/// </summary>
		private void OnNewFormFromUserTemplate(Object sender, EventArgs e)
		{
			String name = ((MenuItem)sender).Text;
			String actionName = "New Chart From Template";

			AvalancheFormFactory.Instance.Create(Moniker,
				new ChartWindow.OnApplyTemplateToNewWindow(name), actionName);
		}

		/// <summary>
		/// Toolbar button for one study creator. The caption is the creator's short name, falling
		/// back to its description when Text is left null, and the tooltip always reads the
		/// description.
		/// </summary>
		public class StudyToolbarButton : ToolbarPushButton
		{
			StudyCreator myStudyCreator;

			public StudyToolbarButton(StudyCreator studyCreator)
				: base(AvalancheResources.AvalancheImages.ChartToolsToolbar.ChartStudy,
				studyCreator.GetShortName(), studyCreator.GetDescription(), null,
				ToolbarItemDisplayStyle.ImageAndTextEnabled)
			{
				myStudyCreator = studyCreator;
				if (Text == null)
				{
					Text = studyCreator.GetDescription();
				}
			}

			public override string ToolTip
			{
				get
				{
					return myStudyCreator.GetDescription();
				}
				// A value set here is passed to the base, but the getter above never returns it.
				set
				{
					base.ToolTip = value;
				}
			}
		}

		/// <summary>
		/// Rebuilds the startup menu from the user templates as picture menu items sorted by name.
		/// They are laid out in several menu columns when the grid fits on the screen, and in a
		/// single column otherwise. Each item is 132 pixels wide and 128 plus the menu font height
		/// plus 12 pixels tall. The previous options are disposed before the new ones are stored.
		/// </summary>
		private void RecreateStartupOptions()
		{
			ArrayList templateNames = new ArrayList();
			foreach (string key in myUserTemplates.Keys)
			{
				templateNames.Add(key);
			}
			templateNames.Sort();

			// With no templates, the result is an empty array and no layout is computed.
			if (templateNames.Count == 0)
			{
				myStartupOptions = new SimpleStartupOption[0];
				return;
			}

			// create a menu items of the correct ascpect ratio in pictures
			// assume all "screenshots" have the same aspect ratio, the maximum size is
			// based on a menu bar item height.

			// these values are designed so that a reasonable bitmap height and width of one item is about 128 x 128
			const int width = 132;	// single width is 124, resolution got reduced by * .8
			const int imageHeight = 128;
			const int additionalPixelsDueToText = 12;

			// Text height is measured with the active form's graphics if there is an active form,
			// otherwise with a temporary control that is disposed afterwards. The screen used is
			// the one showing the active form, or else the primary screen.
			Control control = Form.ActiveForm;
			int height;
			int screenWidth, screenHeight;
			if (control != null)
			{
				using (Graphics graphics = control.CreateGraphics())
				{
					// Measuring "H" in the menu font gives the caption's line height. For example,
					// 16 pixels makes each item 128 + 16 + 12 = 156 pixels tall.
					Size size = graphics.MeasureString("H", SystemInformation.MenuFont).ToSize();
					height = imageHeight + size.Height + additionalPixelsDueToText;
				}
				screenWidth = Screen.FromControl(control).Bounds.Width;
				screenHeight = Screen.FromControl(control).Bounds.Height;
			}
			else
			{
				using (Control ctrl = new Control())
				{
					using (Graphics graphics = ctrl.CreateGraphics())
					{
						Size size = graphics.MeasureString("H", SystemInformation.MenuFont).ToSize();
						height = imageHeight + size.Height + additionalPixelsDueToText;
					}
					screenWidth = Screen.PrimaryScreen.Bounds.Width;
					screenHeight = Screen.PrimaryScreen.Bounds.Height;
				}
			}

			double screenAspectRatio = screenWidth / (double)screenHeight;

			// The starting value of 1000 is so far from any real screen ratio that the first pass
			// of the loop always replaces it.
			double itemsAspectRatio = 1000.0; // having a dummy value for a worst case...
			int columns = 1; // biggest value resulting in one column
			int templateCount = templateNames.Count;
			// Tries column counts from 1 upward and stops at the first one whose grid ratio is no
			// closer to the screen ratio than the best so far. A tie also stops the search.
			for (int newColumns = 1; newColumns <= templateCount; ++newColumns) // biggest value resulting in one row
			{
				int rows = (int)Math.Ceiling((double)templateCount / newColumns);
				double newItemsAspectRatio = ((double)rows * width / newColumns) / height;

				if (!(Math.Abs(newItemsAspectRatio - screenAspectRatio) <	
					Math.Abs(itemsAspectRatio - screenAspectRatio)))
				{
					break;
				}
				itemsAspectRatio = newItemsAspectRatio;
				columns = rows;
			}

			// The row count is the template count divided by the column count, rounded up. For
			// example, 5 templates over 2 columns need 3 rows.
			int rowCount = (int)Math.Ceiling((double)templateCount / columns);
			int columnCount = columns;
			ArrayList menuItems = new ArrayList();
			// If the grid would be taller or wider than the screen, the templates are listed one
			// after another in name order with no column breaks.
			if (rowCount * height > screenHeight || columnCount * width > screenWidth)
			{
				// fall back to a single column plan with less good screen usage
				foreach (string templateName in templateNames)
				{
					UserTemplate template = myUserTemplates[templateName] as UserTemplate;

					PictureMenuItem picMenuItem = new PictureMenuItem(templateName,
						template.PreviewImage as Bitmap,
						new EventHandler(OnNewFormFromUserTemplate));
					menuItems.Add(picMenuItem);
				}
			}
			else
			{
				// The grid is filled row by row in name order, and cells past the last template
				// stay null. For example, 5 templates in 3 rows by 2 columns leave row 2, column 1
				// empty.
				MenuItem[,] items = new MenuItem[rowCount, columnCount];

				int row = 0, col = 0;
				foreach (string templateName in templateNames)
				{
					UserTemplate template = myUserTemplates[templateName] as UserTemplate;

					PictureMenuItem picMenuItem = new PictureMenuItem(templateName,
						template.PreviewImage as Bitmap,
						new EventHandler(OnNewFormFromUserTemplate));
					items[row, col++] = picMenuItem;
					if (col == columnCount)
					{
						col = 0;
						++row;
					}
				}

				// Each column is emitted from top to bottom, and Break on its first item starts a
				// new menu column there. For the 3 by 2 grid with templates A to E, the order is
				// A, C, E, then B, D.
				for (int c = 0; c < columnCount; ++c)
				{
					items[0, c].Break = true;

					// traverse column-wise - giving down-first effect (according to spec)
					for (int r = 0; r < rowCount; ++r)
					{
						if (items[r, c] != null)
						{
							menuItems.Add(items[r, c]);
						}
					}
				}
			}
			// The previous options are disposed before being replaced. An empty previous array has
			// nothing to dispose.
			if (myStartupOptions != null)
			{
				foreach (ImageStartupOption imageStartupOption in myStartupOptions)
				{
					imageStartupOption.Dispose();
				}
			}

			// Each option wraps one menu item and takes that item's text as its name, in the order
			// the items were emitted above.
			myStartupOptions = new ImageStartupOption[menuItems.Count];
			for (int t = 0; t < menuItems.Count; ++t)
			{
				MenuItem menuItem = menuItems[t] as MenuItem;
				myStartupOptions[t] = new ImageStartupOption(menuItem.Text, menuItem);
			}
		}
	}
}
