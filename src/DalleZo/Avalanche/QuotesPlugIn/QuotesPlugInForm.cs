/*
 * Registers a "Quotes Board" plug-in with the host and defines the value-type settings records it
 * persists. QuotesPlugInFormTemplate supplies menu text, shortcut, icon and toolbar layout. It
 * creates or deserializes QuotesPlugInForm instances. It also builds context-menu items whose
 * click handlers ask AvalancheFormFactory for a new board, passing a serializable FormAction that
 * inserts the chosen symbols or expression. The S*Record structs implement ILoadSave, and
 * composite records load and save their parts in a fixed order on one stream. Load must therefore
 * consume nodes in exactly the order Save writes them, or every later field is misread.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


using AvalancheResources;
using DalleZo.Utility;
using HierarchicalReadAdapter = DalleZo.Utility.Serialization.HierarchicalReadAdapter;
using HierarchicalWriteAdapter = DalleZo.Utility.Serialization.HierarchicalWriteAdapter;
using NamedValues = DalleZo.Utility.Serialization.NamedValues;


using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.SpreadMatrix;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Toolbars;
using LorleZo;


using Default = DalleZo.Avalanche.QuotesPlugIn.QuotesPlugInFormTemplate;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// Singleton-style template exposed through Instance. It holds one ThemeRecordCollection
	/// reference from construction until Dispose or finalization, and it answers the host's
	/// menu-handler interfaces by delegating single-symbol and record-source queries to the
	/// multi-symbol path.
	/// </summary>
	[OrderAttribute(30)]
	public class QuotesPlugInFormTemplate : FormTemplate, IMenuFormMultiHandler, IMenuFormSingleSymbolHandler, IMenuFormSingleRecordSourceHandler, IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler
	{
		public static readonly QuotesPlugInFormTemplate Instance = new QuotesPlugInFormTemplate();

		private const string QUOTES_TOOLBAR = "Quotes";
		public const string INSERT_SYMBOL_BUTTON = "InsertSymbolButton";
		public const string INSERT_TITLE_BUTTON = "InsertTitleButton";
		public const string RESIZE_FONT_BUTTON = "ResizeFontButton";
		public const string COLUMN_SET_COMBO_BOX = "QuotesColumnSetComboBox";

		/// <summary>
		/// Set by InitThemes and cleared by DeinitThemes; the null test in DeinitThemes uses it to
		/// ensure ReleaseInstance runs at most once per GetInstance.
		/// </summary>
		ThemeRecordCollection myThemeRecordCollection;			

		/// <summary>
		/// Cleared after each click handler has requested its form.
		/// </summary>
		DalleZo.Windows.Forms.Utility.MenuItemDisposer myMultiSymbolHandlerMenuItemsDisposer = new DalleZo.Windows.Forms.Utility.MenuItemDisposer();

		public QuotesPlugInFormTemplate() : base()
		{
			InitThemes();
		}

		/// <summary>
		/// The finalizer and Dispose both call DeinitThemes. Because DeinitThemes nulls the field,
		/// a finalizer running after Dispose does not release the shared collection a second time.
		/// </summary>
		~QuotesPlugInFormTemplate()
		{
			DeinitThemes();
		}

		public override void Dispose()
		{
			DeinitThemes();
			base.Dispose();
		}

		public override string MenuItemText
		{
			get
			{
				return "Quotes Board";
			}
		}

		public override string GroupText
		{
			get { return QUOTES_TOOLBAR; }
		}

		public override Icon Icon
		{
			get
			{
				return (AvalancheIcons.PlugInIcons.Quotes);
			}
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get
			{
				return Shortcut.F3;
			}
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			QuotesPlugInForm quotesBoard = new QuotesPlugInForm(this, kit);
			quotesBoard.Icon = Icon;
			return quotesBoard;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			// Precondition: the formatter's streaming context carries an IDictionary that maps
			// typeof(Kit) to the Kit the restored board should use. Any other context object makes
			// this cast throw.
			IDictionary context = (IDictionary) formatter.Context.Context;
			Kit kit = (Kit) context[typeof(Kit)];

			QuotesPlugInForm board = new QuotesPlugInForm(this, formatter, stream, kit);
			board.Icon = Icon;
			return (board);
		}

		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			// Throws InvalidCastException if the host passes a form of another type; serialization
			// itself is delegated to the board.
			QuotesPlugInForm board = (QuotesPlugInForm) form;
			board.Serialize(formatter, stream);
		}		

		/// <summary>
		/// Serializable so the factory can hold the request with the form. Do inserts the stored
		/// symbols only when the form is a QuotesPlugInForm; any other form is silently ignored.
		/// </summary>
		[Serializable]
		public class MultiSymbolHandlerFormAction : AvalancheFormFactory.FormAction
		{
			string[] mySymbols;

			public MultiSymbolHandlerFormAction(string[] symbols)
			{
				mySymbols = symbols;
			}

			public void Do(AvalancheForm form)
			{
				QuotesPlugInForm board = form as QuotesPlugInForm;

				if (board != null)
				{
					board.InsertSymbols(mySymbols);
				}
			}
		}

		/// <summary>
		/// Same pattern as MultiSymbolHandlerFormAction, but it carries one aggregated expression
		/// such as "=DAILY:IBM" and inserts it as a one-element symbol array.
		/// </summary>
		[Serializable]
		public class SingleChartExpressionHandlerFormAction : AvalancheFormFactory.FormAction
		{
			string myExpression;

			public SingleChartExpressionHandlerFormAction(string expression)
			{
				myExpression = expression;
			}

			public void Do(AvalancheForm form)
			{
				QuotesPlugInForm board = form as QuotesPlugInForm;

				if (board != null)
				{
					board.InsertSymbols(new string[]{myExpression});
				}
			}
		}

		private void InitThemes()
		{
			myThemeRecordCollection = ThemeRecordCollection.GetInstance();
		}

		private void DeinitThemes()
		{
			if (myThemeRecordCollection != null)
			{
				ThemeRecordCollection.ReleaseInstance();
				myThemeRecordCollection = null;
			}
		}

		#region IMenuFormMultiHandler interface

		public MenuItem[] QueryMenuMulti(object QueryingTemplate, string[] Symbols)
		{
			// One symbol names it in the caption, e.g. "Show Quote for IBM"; two or more use a
			// generic caption. An empty array also takes the generic branch.
			string menuItemText = (Symbols.Length == 1) ? "Show Quote for " + Symbols[0]
				: "Show Quotes for Selected Symbols";

			// The event handler object binds this Symbols array to OnMultiSymbolHandler_Clicked,
			// so the click later receives the same symbols that built the menu.
			MenuItem menuItem = new MenuItem(menuItemText, new EventHandler(new MultiSymbolsEventHandler(Symbols, new MultiSymbolsHandler(OnMultiSymbolHandler_Clicked)).DoHandle));

			return new MenuItem[] { menuItem };
		}

		#endregion

		#region IMenuFormSingleHandler interface

		public MenuItem [] QueryMenuSingle(object QueryingTemplate, string Symbol)
		{
			// Wraps the single symbol in a one-element array, so single-symbol and record-source
			// queries produce the same item and caption as a one-symbol multi query.
			return QueryMenuMulti(QueryingTemplate, new string[]{Symbol});
		}
		#endregion
		#region IMenuFormSingleRecordSourceHandler interface
		public MenuItem[] QueryMenuSingleRecordSource(object QueryingTemplate, string Expression)
		{
			return QueryMenuSingle(QueryingTemplate, Expression);
		}
		#endregion
		
		#region IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler interface
		public MenuItem[] QueryMenuSingleChartSourceWithDefaultField(object QueryingTemplate, string Expression, Aggregation preferredIntradayAggregation)
		{
			string menuItemText = "Show Quote for " + Expression;

			TimeSeriesSuite.Aggregation[] aggregations;
			// With the enablement on, the submenu lists eight aggregations, adding Quarterly,
			// Semiannually and Annually. Otherwise it lists five, from Tick through Monthly, with
			// the caller's preferred intraday aggregation second.
			if (EnablementsHandler.Instance.DisplayQSAAggregations)
			{
				aggregations = new TimeSeriesSuite.Aggregation[]
				{
					Aggregation.Tick,
					preferredIntradayAggregation,
					Aggregation.Daily,
					Aggregation.Weekly,
					Aggregation.Monthly,
					Aggregation.Quarterly,
					Aggregation.Semiannually,
					Aggregation.Annually};
			}
			else
			{
				aggregations = new TimeSeriesSuite.Aggregation[]
				{
					Aggregation.Tick,
					preferredIntradayAggregation,
					Aggregation.Daily,
					Aggregation.Weekly,
					Aggregation.Monthly};
			}

			MenuItem menuItem = new MenuItem(menuItemText);

			foreach (TimeSeriesSuite.Aggregation agg in aggregations)
			{
				// The submenu label comes from AggregationType.ToString(), but the handler
				// receives agg.ToString() upper-cased. That second string becomes the prefix of
				// the expression built on click.
				menuItem.MenuItems.Add(new MenuItem(agg.AggregationType.ToString(), new EventHandler(new SymbolAndAggregationEventHandler(Expression, agg.ToString().ToUpper(), new SymbolAndAggregationHandler(OnSingleChartExpressionHandler_Clicked)).DoHandle)));
			}

			return new MenuItem[] { menuItem };
		}

		private void OnSingleChartExpressionHandler_Clicked(string symbol, string agg)
		{
			if (symbol != null)
			{
				// Builds "=<AGG>:<symbol>", first stripping one leading "=" from the symbol. With
				// agg "DAILY", both "=IBM" and "IBM" give "=DAILY:IBM". A null symbol skips the
				// whole request.
				string expression = "=" + agg + ":" + (symbol.StartsWith("=") ? symbol.Substring(1) : symbol);

				string formTitle = "Show Quote for " + expression;

				AvalancheFormFactory.Instance.Create(Moniker, new SingleChartExpressionHandlerFormAction(expression), formTitle);

				myMultiSymbolHandlerMenuItemsDisposer.Clear();
			}
		}
		#endregion
		#region IMenuFormMultiHandler interface
		private void OnMultiSymbolHandler_Clicked(string[] symbols)
		{
			if (symbols != null)
			{
				// Same caption rule as QueryMenuMulti, so the new form's title matches the menu
				// text that was clicked.
				string formTitle = (symbols.Length == 1) ? "Show Quote for " + symbols[0]
					: "Show Quotes for Selected Symbols";

				AvalancheFormFactory.Instance.Create(Moniker, new MultiSymbolHandlerFormAction(symbols), formTitle);

				myMultiSymbolHandlerMenuItemsDisposer.Clear();
			}
		}
		#endregion

		public MenuSymbolHandlerPosition MenuPosition
		{
			get
			{
				// Places this plug-in's symbol menu items above the separator in the host's
				// context menu.
				return MenuSymbolHandlerPosition.ABOVE_SEPARATOR;
			}
		}
	
		public override ToolbarInfo[] DefinedToolbars()
		{
			// One toolbar, shown by default, with six items in display order. BestFitButton and
			// FitColumnsButton are named here only: this template's CreateToolbarItem returns
			// EMPTY for them and CreateToolbarItemController returns null.
			return new ToolbarInfo[]
				{
					new ToolbarInfo(QUOTES_TOOLBAR, true,
									INSERT_SYMBOL_BUTTON,
									INSERT_TITLE_BUTTON,
									"BestFitButton",
									"FitColumnsButton",
									RESIZE_FONT_BUTTON,
									COLUMN_SET_COMBO_BOX)
				};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[]
				{
					new ToolbarItemGroupInfo(QUOTES_TOOLBAR, "Quotes toolbar items", true,
											 new ToolbarItemInfo(INSERT_SYMBOL_BUTTON, "Insert symbol(s)", AvalancheImages.QuotesToolbar.InsertSymbol),
											 new ToolbarItemInfo(INSERT_TITLE_BUTTON, "Insert title", AvalancheImages.QuotesToolbar.InsertTitle),
											 new ToolbarItemInfo(RESIZE_FONT_BUTTON, "Resize font", AvalancheImages.QuotesToolbar.ResizeFont),
											 new ToolbarItemInfo(COLUMN_SET_COMBO_BOX, "Column set", AvalancheImages.ToolbarEditor.TextComboBox))
				};
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch(name)
			{
				case INSERT_SYMBOL_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.QuotesToolbar.InsertSymbol,
						"Insert Symbol", "Insert Symbol(s)", ToolbarItemDisplayStyle.Image);
				case INSERT_TITLE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.QuotesToolbar.InsertTitle,
						"Insert Title", "Insert Title", ToolbarItemDisplayStyle.Image);
				case RESIZE_FONT_BUTTON:
					// Resize font is a check button, so it toggles state instead of firing once
					// like the two insert buttons.
					return ToolbarBuilder.CreateControlledCheckButton(AvalancheImages.QuotesToolbar.ResizeFont,
						"Resize Font", "Toggle font resizing", ToolbarItemDisplayStyle.Image);
				case COLUMN_SET_COMBO_BOX:
					// 150 is the combo box width passed to the builder. DropDownList restricts the
					// user to existing column set names, and Sorted keeps them in alphabetical
					// order.
					var columnSetComboBox = ToolbarBuilder.CreateTextComboBox(150);
					columnSetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					columnSetComboBox.ComboBox.Sorted = true;
					return new ControlledToolbarItem(columnSetComboBox);
				default:
					return ControlledToolbarItem.EMPTY;
			}
		}

		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			switch(name)
			{
				case INSERT_SYMBOL_BUTTON:
				case INSERT_TITLE_BUTTON:
				case RESIZE_FONT_BUTTON:
					// All three buttons share one controller type, told apart by the item name
					// passed in.
					return new LorleZo.ToolbarButtonController(name);
				case COLUMN_SET_COMBO_BOX:
					return new LorleZo.ToolbarTextComboBoxController(name);
			}

			// Reached for any name not created here, including BestFitButton and FitColumnsButton.
			return null;
		}
	}

	/// <summary>
	/// Colour and width of one grid line. Default is light gray, 1 pixel wide.
	/// </summary>
	public struct SLineRecord : ILoadSave
	{
		public Color Color;
		public int Width;

		public static SLineRecord CreateDefault()
		{
			return new SLineRecord{Color = Color.LightGray, Width = 1};
		}

		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);

			// Values are read purely by position: Color first, then Width, matching Save. The node
			// names written by Save are not checked here.
			Color = (Color) reader.Deserialize();
			Width = (int) reader.Deserialize();
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);

			writer.Serialize(Color, "Color");
			writer.Serialize(Width, "Width");

			writer.Flush();
		}
	}

	/// <summary>
	/// Nests two SLineRecords on one stream. Horizontal must be loaded before Vertical because Save
	/// writes it first.
	/// </summary>
	public struct SGridLinesRecord : ILoadSave
	{
		public SLineRecord Horizontal;
		public SLineRecord Vertical;

		public static SGridLinesRecord CreateDefault()
		{
			return new SGridLinesRecord {Horizontal = SLineRecord.CreateDefault(), Vertical = SLineRecord.CreateDefault()};
		}

		public void Load(IFormatter formatter, Stream stream)
		{
			Horizontal.Load(formatter, stream);
			Vertical.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Horizontal.Save(formatter, stream);
			Vertical.Save(formatter, stream);
		}
	}

	/// <summary>
	/// Whether each scroll bar is hidden; both are shown by default. Load reads the two bools in
	/// the same order Save writes them.
	/// </summary>
	public struct SScrollBarsRecord : ILoadSave
	{
		public bool HideHorizontal;
		public bool HideVertical;

		public static SScrollBarsRecord CreateDefault()
		{
			return new SScrollBarsRecord{HideHorizontal = false, HideVertical = false};
		}

		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);

			HideHorizontal = (bool) reader.Deserialize();
			HideVertical = (bool) reader.Deserialize();
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);

			writer.Serialize(HideHorizontal, "HideHorizontal");
			writer.Serialize(HideVertical, "HideVertical");

			writer.Flush();
		}
	}

	/// <summary>
	/// Direction colouring settings for quote cells: three cell-name strings and six colours.
	/// Default sets up to green and down to red, and the high and low colours copy up and down.
	/// </summary>
	public struct SDirectionRecord : ILoadSave
	{
		public string PaintCellName;
		public string FlashCellName;
		public string NewHLCellName;
		public Color ChangeUp;
		public Color ChangeDown;
		public Color ChangeZero;
		public Color ChangeUndefined;
		public Color ChangeHigh;
		public Color ChangeLow;


		public static SDirectionRecord CreateDefault()
		{
			SDirectionRecord dirColors = new SDirectionRecord();

			dirColors.PaintCellName = "All cells";
			dirColors.FlashCellName = "Symbol";
			dirColors.NewHLCellName = "(none)";
			dirColors.ChangeUp = Color.Green;
			dirColors.ChangeDown = Color.Red;
			dirColors.ChangeZero = Color.Black;
			dirColors.ChangeUndefined = Color.Black;
			dirColors.ChangeHigh = dirColors.ChangeUp;
			dirColors.ChangeLow = dirColors.ChangeDown;

			return dirColors;
		}

		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);

			// Accepts two layouts. If the first node is named "PaintCellName", the fields are a
			// flat sequence. Otherwise a single NamedValues node is read, which is what Save
			// writes.
			if (reader.PeekNodeName() == "PaintCellName")
			{
				PaintCellName = (string) reader.Deserialize();
				FlashCellName = (string) reader.Deserialize();
				// NewHLCellName is optional in the flat layout; when absent it gets the same
				// "(none)" value as CreateDefault.
				if (reader.PeekNodeName() == "NewHLCellName")
				{
					NewHLCellName = (string) reader.Deserialize();
				}
				else
				{
					NewHLCellName = "(none)";
				}
				ChangeUp = (Color) reader.Deserialize();
				ChangeDown = (Color) reader.Deserialize();
				ChangeZero = (Color) reader.Deserialize();
				ChangeUndefined = (Color) reader.Deserialize();
				// The flat layout stores no high or low colours, so they are copied from the up
				// and down colours, as in CreateDefault.
				ChangeHigh = ChangeUp;
				ChangeLow = ChangeDown;
			}
			else
			{
				NamedValues nameValues = (NamedValues) reader.Deserialize();

				PaintCellName = (string) nameValues.Get("PaintCellName");
				FlashCellName = (string) nameValues.Get("FlashCellName");
				// NewHLCellName is optional in the NamedValues layout too. All other keys are read
				// without a Contains check.
				if (nameValues.Contains("NewHLCellName"))
				{
					NewHLCellName = (string) nameValues.Get("NewHLCellName");
				}
				else
				{
					NewHLCellName = "(none)";
				}
				ChangeUp = (Color) nameValues.Get("ChangeUp");
				ChangeDown = (Color) nameValues.Get("ChangeDown");
				ChangeZero = (Color) nameValues.Get("ChangeZero");
				ChangeUndefined = (Color) nameValues.Get("ChangeUndefined");
				ChangeHigh = (Color) nameValues.Get("ChangeHigh");
				ChangeLow = (Color) nameValues.Get("ChangeLow");
			}
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);

			// Save always writes the NamedValues layout with all nine entries, so a file saved
			// here loads through the else branch of Load.
			NamedValues nameValues = new NamedValues("Direction");

			nameValues.Add("PaintCellName", PaintCellName);
			nameValues.Add("FlashCellName", FlashCellName);
			nameValues.Add("NewHLCellName", NewHLCellName);
			nameValues.Add("ChangeUp", ChangeUp);
			nameValues.Add("ChangeDown", ChangeDown);
			nameValues.Add("ChangeZero", ChangeZero);
			nameValues.Add("ChangeUndefined", ChangeUndefined);
			nameValues.Add("ChangeHigh", ChangeHigh);
			nameValues.Add("ChangeLow", ChangeLow);

			writer.Serialize(nameValues, "Direction");

			writer.Flush();
		}
	}

	public struct SAlignment : ILoadSave
	{
		public EHorAlign HorAlign;
		public EVerAlign VerAlign;

		public SAlignment(EHorAlign horAlign, EVerAlign verAlign)
		{
			HorAlign = horAlign;
			VerAlign = verAlign;
		}

		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);

			// The name of the next node selects between the integer form and the enum form. Either
			// way, HorAlign is read before VerAlign, matching Save.
			if (reader.PeekNodeName() != "HorAlign")
			{
				//At some point in 1.5 development, SAlignment.HorAlign stated to be of type EHorAlign instead of just int. 
				//There's bunch of settings files that save it as int, despite it being an enum.
				int horAlign = (int)reader.Deserialize();
				int verAlign = (int)reader.Deserialize();
				HorAlign = (EHorAlign)horAlign;
				VerAlign = (EVerAlign)verAlign;
			}
			else
			{
				HorAlign = (EHorAlign)reader.Deserialize();
				VerAlign = (EVerAlign)reader.Deserialize();
			}
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);
			
			writer.Serialize(HorAlign, "HorAlign");
			writer.Serialize(VerAlign, "VerAlign");

			writer.Flush();
		}
	}

	/// <summary>
	/// Per-cell-type alignment. Load and Save process Alternate, Default, Title, Header in that
	/// order.
	/// </summary>
	public struct SAlignmentRecord : ILoadSave
	{
		public SAlignment Alternate;
		public SAlignment Default;
		public SAlignment Title;
		public SAlignment Header;
		
		public static SAlignmentRecord CreateDefault()
		{
            // Every cell type is vertically centred. Headers are right-aligned and all other cell
            // types are left-aligned.
            return new SAlignmentRecord { 
                Alternate = new SAlignment(EHorAlign.Left, EVerAlign.Middle),
                Default = new SAlignment(EHorAlign.Left, EVerAlign.Middle),
                Title = new SAlignment(EHorAlign.Left, EVerAlign.Middle),
                Header = new SAlignment(EHorAlign.Right, EVerAlign.Middle)
            };
		}

		public void Load(IFormatter formatter, Stream stream)
		{
			Alternate.Load(formatter, stream);
			Default.Load(formatter, stream);
			Title.Load(formatter, stream);
			Header.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Alternate.Save(formatter, stream);
			Default.Save(formatter, stream);
			Title.Save(formatter, stream);
			Header.Save(formatter, stream);
		}

		/// <summary>
		/// Cell types not listed here fall back to Default. Because this is a struct, Get returns a
		/// copy, and a change takes effect only once it is passed back through Set on the owning
		/// record.
		/// </summary>
		internal SAlignment Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					return Alternate;
				case ECellType.Default:
					return Default;
				case ECellType.Title:
					return Title;
				case ECellType.Header:
					return Header;
				default:
					return Default;
			}
		}

		/// <summary>
		/// Unlike Get, cell types not listed here are ignored, so no field changes.
		/// </summary>
		internal void Set(ECellType cellType, SAlignment val)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					Alternate = val;
					break;
				case ECellType.Default:
					Default = val;
					break;
				case ECellType.Title:
					Title = val;
					break;
				case ECellType.Header:
					Header = val;
					break;
			}
		}
	}
	
	/// <summary>
	/// Foreground and background colour pair, loaded in the same Fg-then-Bg order that Save writes.
	/// </summary>
	public struct SColorPair : ILoadSave
	{
		public System.Drawing.Color Fg;
		public System.Drawing.Color Bg;

		public SColorPair(Color fgColor, Color bgColor)
		{
			Fg = fgColor;
			Bg = bgColor;
		}
		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);

			Fg = (Color) reader.Deserialize();
			Bg = (Color) reader.Deserialize();
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);

			writer.Serialize(Fg, "Fg");
			writer.Serialize(Bg, "Bg");

			writer.Flush();
		}
	}

	/// <summary>
	/// Colour pair per cell type, with the same Alternate, Default, Title, Header stream order as
	/// SAlignmentRecord. It has no CreateDefault, so a new instance holds empty Color values until
	/// it is loaded or set.
	/// </summary>
	public struct SColorPairRecord : ILoadSave
	{
		public SColorPair Alternate;
		public SColorPair Default;
		public SColorPair Title;
		public SColorPair Header;

		public void Load(IFormatter formatter, Stream stream)
		{
			Alternate.Load(formatter, stream);
			Default.Load(formatter, stream);
			Title.Load(formatter, stream);
			Header.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Alternate.Save(formatter, stream);
			Default.Save(formatter, stream);
			Title.Save(formatter, stream);
			Header.Save(formatter, stream);
		}

		/// <summary>
		/// Same fallback rule as SAlignmentRecord.Get: unlisted cell types return Default.
		/// </summary>
		internal SColorPair Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					return Alternate;
				case ECellType.Default:
					return Default;
				case ECellType.Title:
					return Title;
				case ECellType.Header:
					return Header;
				default:
					return Default;
			}
		}

		/// <summary>
		/// Unlisted cell types are ignored, and the struct copy semantics described for
		/// SAlignmentRecord.Set apply here as well.
		/// </summary>
		internal void Set(ECellType cellType, SColorPair val)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					Alternate = val;
					break;
				case ECellType.Default:
					Default = val;
					break;
				case ECellType.Title:
					Title = val;
					break;
				case ECellType.Header:
					Header = val;
					break;
			}
		}
	}

	/// <summary>
	/// Two SColorPairRecords: one for normal cells and one for selected cells. Normal is saved and
	/// loaded before Selected.
	/// </summary>
	public struct SColorPairRecord2 : ILoadSave
	{
		public SColorPairRecord Normal;
		public SColorPairRecord Selected;

		public void Load(IFormatter formatter, Stream stream)
		{
			Normal.Load(formatter, stream);
			Selected.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Normal.Save(formatter, stream);
			Selected.Save(formatter, stream);
		}

		/// <summary>
		/// True selects the Selected record and false the Normal one. The result is a copy, so
		/// changes must go back through Set.
		/// </summary>
		internal SColorPairRecord Get(bool isSelected)
		{
			return isSelected ? Selected : Normal;
		}

		internal void Set(bool isSelected, SColorPairRecord val)
		{
			if (isSelected)
				Selected = val;
			else
				Normal = val;
		}
	}
}
