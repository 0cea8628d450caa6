/*
 * Registers an options form kind with the host through a static Instance whose constructor
 * acquires shared theme records, adds the form's fields to the master field set and registers a
 * value link source. Forms are either built new for a Kit or restored from a formatter stream
 * whose context table carries that Kit. Two toolbar slots map to two toolbars, and every item name
 * they list is turned into a control and a controller by two parallel switches. Drawing-tool items
 * are named by prefixing each chart tool's name and looked up again by stripping that prefix.
 * Other form kinds get a menu entry that opens a new form preset to the chosen symbol.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Windows.Forms;

using AvalancheResources;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.OptionSourceAnalyticsValueLinks;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	[Order(40, -1)]
	public class OSFormTemplate : FormTemplate, IMenuFormSingleFutureSymbolHandler
	{
		/// <summary>
		/// Serves both as the menu text and as the toolbar name returned for the "Active Plug-in"
		/// slot.
		/// </summary>
		const string OS_TOOLBAR = "OptionSource";
		internal const string OS_DRAWING_TOOLS_TOOLBAR = "OptionSource Tools";
		internal const string DRAWING_TOOLS_TOOLBAR = "Drawing Tools";

		/// <summary>
		/// These names are the switch keys in CreateToolbarItem and CreateToolbarItemController, so
		/// renaming one means updating both switches and the item lists in DefinedToolbars and
		/// DefinedToolbarItemGroups; the first three are handled by both switches though no default
		/// toolbar list includes them.
		/// </summary>
		public const string INSERT_SYMBOL_BUTTON = "OS_InsertSymbolButton";
		public const string INSERT_TITLE_BUTTON = "OS_InsertTitleButton";
		public const string RESIZE_FONT_BUTTON = "OS_ResizeFontButton";
		public const string COLUMN_SET_COMBO_BOX = "OS_ColumnSetComboBox";
		public const string SHOW_TEST = "OS_ShowTest";
		public const string RECALCULATE_RANGE = "OS_RecalculateRange";
		public const string OPTION_SELECTION_MODE_COMBO_BOX = "OS_OptionSelectionModeComboBox";
		public const string LINES_UP_DOWN = "OS_LinesUpDown";
		public const string LINES_SHOW_ALL = "OS_LinesShowAll";
		public const string LINES_HIDE_ZERO_QTY = "OS_LinesHideZeroQty";
		public const string VALUATION_DATE = "OS_ValuationDate";
		/// <summary>
		/// The trailing dot is part of the prefix, 14 characters in all, so a tool named Fib
		/// becomes "OSDrawingTool.Fib" and Substring(14) gives back "Fib".
		/// </summary>
		public const string OS_DRAWING_TOOL_PREFIX = "OSDrawingTool.";

		/// <summary>
		/// QueryMenuSingle compares the querying template against this reference to hide its own
		/// menu entry.
		/// </summary>
		public static readonly OSFormTemplate Instance = new OSFormTemplate();

		/// <summary>
		/// Non-null only while a theme instance is held, which lets DeinitThemes release exactly
		/// once per acquisition.
		/// </summary>
		ThemeRecordCollection myThemeRecordCollection;


		public OSFormTemplate() : base()
		{
			// Each constructor call acquires a theme instance and appends the full OSFields set to
			// the shared master set.
			InitThemes();
			RecordFieldSet.MasterSet.AddRange( OSFields.All );

			ValueLinkSource.RegisterUserDefinedSource( OSAValueLinkSource.Instance );
		}


		/// <summary>
		/// Runs the same release as Dispose; because DeinitThemes clears the field, a finalizer
		/// that runs after Dispose releases nothing more.
		/// </summary>
		~OSFormTemplate()
		{
			DeinitThemes();
		}


		public override void Dispose()
		{
			DeinitThemes();
			base.Dispose ();
		}


		#region FormTemplate overrides

		public override string MenuItemText
		{
			get { return OS_TOOLBAR; }
		}


		public override string GroupText
		{
			get { return "Options";}
		}


		public override Icon Icon
		{
			get { return AvalancheIcons.PlugInIcons.Option; }
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get { return Shortcut.None; }
		}


		#region Serialization handlers

		/// <summary>
		/// The new form takes the template's icon, so all forms of this kind show the same one.
		/// </summary>
		public override AvalancheForm NewForm( Kit kit )
		{
			OSForm result = new OSForm( this, kit );
			result.Icon = this.Icon;
			return result;
		}


		/// <summary>
		/// The formatter's context must be an IDictionary keyed by typeof(Kit); a different context
		/// type makes the cast throw, and a missing key yields a null kit passed to the form.
		/// </summary>
		public override AvalancheForm DeserializeForm( IFormatter formatter, Stream stream )
		{
			IDictionary contextTable = (IDictionary) formatter.Context.Context;
			Kit kit = (Kit) contextTable[ typeof( Kit ) ];
			OSForm result = new OSForm( this, formatter, stream, kit );
			result.Icon = this.Icon;
			return result;
		}


		public override void SerializeForm( IFormatter formatter, Stream stream, AvalancheForm form )
		{
			// Throws InvalidCastException if handed a form of another kind.
			OSForm osForm = (OSForm)form;
			osForm.Serialize( formatter, stream );
		}

		#endregion



		void InitThemes()
		{
			myThemeRecordCollection = ThemeRecordCollection.GetInstance();
		}


		void DeinitThemes()
		{
			// Releases only what InitThemes acquired; nulling the field makes a repeated call a
			// no-op.
			if (myThemeRecordCollection != null)
			{
				ThemeRecordCollection.ReleaseInstance();
				myThemeRecordCollection = null;
			}
		}

		#endregion



        #region Toolbars stuff


		public override string[] DefinedToolbarSlotNames()
		{
			// The literal "Active Plug-in" must match the case label in GetToolbarNameForSlot, or
			// that slot falls through to its own name.
			return new string[] { "Active Plug-in", DRAWING_TOOLS_TOOLBAR };
		}


		public override string GetToolbarNameForSlot( string slotName )
		{
			switch ( slotName )
			{
				case "Active Plug-in":
					return OS_TOOLBAR;
				case DRAWING_TOOLS_TOOLBAR:
					return OS_DRAWING_TOOLS_TOOLBAR;
				default:
					// Unknown slots map to a toolbar of the same name.
					return slotName;
			}
		}


		/// <summary>
		/// Names such as "SymbolEntryTextBox" or "Separator" are not case labels in this class's
		/// CreateToolbarItem; only the OS_ constants and prefixed drawing-tool names are built
		/// here.
		/// </summary>
		public override ToolbarInfo[] DefinedToolbars()
		{
			// override the predefined toolbars for the PlugIn slot
			ToolbarInfo[] toolbars = new ToolbarInfo[2] { new ToolbarInfo( OS_TOOLBAR, true, new string[] {

																		"SymbolEntryTextBox",

																		"PickSymbolButton",

																		LINES_UP_DOWN,
																		LINES_SHOW_ALL,
																		LINES_HIDE_ZERO_QTY,
																		OPTION_SELECTION_MODE_COMBO_BOX,

																		"BestFitButton",
																		"FitColumnsButton",

																		COLUMN_SET_COMBO_BOX,
																		VALUATION_DATE,

																		SHOW_TEST,
																		RECALCULATE_RANGE,

																		"Separator",

																		"SnapshotToggleButton",
																		"SnapshotRefreshButton"

																  }),
															 new ToolbarInfo( OS_DRAWING_TOOLS_TOOLBAR, true, GetChartToolNames() )

			};

			return toolbars;
		}


		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			// override the predefined toolbars for the PlugIn slot
			ToolbarItemGroupInfo[] toolbarItemGroups = new ToolbarItemGroupInfo[] {		new ToolbarItemGroupInfo( OS_TOOLBAR,
																				"OptionSource toolbar items",
																				true,
																				new ToolbarItemInfo[] {

																					new ToolbarItemInfo( LINES_UP_DOWN, "Number of strikes", AvalancheImages.ToolbarEditor.UpDown ),

																					new ToolbarItemInfo( LINES_SHOW_ALL, "Show all strikes", AvalancheImages.ToolbarEditor.Button ),

																					new ToolbarItemInfo( LINES_HIDE_ZERO_QTY, "Hide zero-Qty lines", AvalancheImages.ToolbarEditor.Button ),

																					new ToolbarItemInfo( OPTION_SELECTION_MODE_COMBO_BOX, "Option ordering", AvalancheImages.ToolbarEditor.TextComboBox ),

																					new ToolbarItemInfo( COLUMN_SET_COMBO_BOX, "Column set", AvalancheImages.ToolbarEditor.TextComboBox ),

																					new ToolbarItemInfo( VALUATION_DATE, "Valuation date", AvalancheImages.ToolbarEditor.Unknown ),

																					new ToolbarItemInfo( SHOW_TEST, "Analyze", AvalancheImages.ToolbarEditor.Button ),
																					new ToolbarItemInfo( RECALCULATE_RANGE, "Reinit Range", AvalancheImages.ToolbarEditor.Button )
																				}),
																			new ToolbarItemGroupInfo( OS_DRAWING_TOOLS_TOOLBAR,
                                                                                                    "Drawing tools toolbar items",
                                                                                                    true,
                                                                                                    GetChartToolToolbarItemInfos()
                                                                                                    )
						};

			return toolbarItemGroups;
		}


		string[] GetChartToolNames()
		{
			string[] chartToolNames = OSChartTools.GetChartToolNames();

			// Rewrites each element of the array it got from OSChartTools to its prefixed item
			// name.
			for (int i = 0; i < chartToolNames.Length; i++)
			{
				chartToolNames[i] = OS_DRAWING_TOOL_PREFIX + chartToolNames[i];
			}

			return chartToolNames;
		}


		ToolbarItemInfo[] GetChartToolToolbarItemInfos()
		{
			// One entry per chart tool; the item name is prefixed while the caption shown is the
			// plain tool name.
			ToolbarItemInfo[] chartToolInfos = new ToolbarItemInfo[OSChartTools.All.Length];

			for (int i = 0; i < OSChartTools.All.Length; i++)
			{
				ChartToolInfo chartTool = OSChartTools.All[ i ];
				chartToolInfos[ i ] = new ToolbarItemInfo( OS_DRAWING_TOOL_PREFIX + chartTool.Name, chartTool.Name, chartTool.Image  );
			}

			return chartToolInfos;
		}


		/// <summary>
		/// Any name not matched, including a prefixed name whose tool lookup fails, yields
		/// ControlledToolbarItem.EMPTY rather than null.
		/// </summary>
		public override ControlledToolbarItem CreateToolbarItem( string name )
		{
			switch ( name )
			{
				case INSERT_SYMBOL_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.QuotesToolbar.InsertSymbol, "Insert Symbol", "Insert Symbol(s)", LorleZo.ToolbarItemDisplayStyle.ImageAndText );

				case INSERT_TITLE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.QuotesToolbar.InsertTitle, "Insert Title", "Insert Title", LorleZo.ToolbarItemDisplayStyle.ImageAndText );

				case RESIZE_FONT_BUTTON:
					return ToolbarBuilder.CreateControlledCheckButton( AvalancheImages.QuotesToolbar.ResizeFont, "Resize Font", "Toggle font resizing", LorleZo.ToolbarItemDisplayStyle.ImageAndText );

				case COLUMN_SET_COMBO_BOX:
				{
					LorleZo.ToolbarTextComboBox columnSetComboBox = ToolbarBuilder.CreateTextComboBox( 200 );
					// DropDownList allows picking listed entries only, with no typed text, and
					// Sorted keeps them alphabetical whatever order they are added in.
					columnSetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					columnSetComboBox.ComboBox.Sorted = true;

					return new ControlledToolbarItem( columnSetComboBox );
				}
				case LINES_UP_DOWN:
				{
					LorleZo.ToolbarLabel strikesLabel = new LorleZo.ToolbarLabel( null, "Strikes:", "Strikes:", "Number of Strikes To Display", LorleZo.ToolbarItemDisplayStyle.Text  );

					// The label and the up-down control are wrapped together as one toolbar item.
					return new ControlledToolbarItem( strikesLabel, ToolbarBuilder.CreateNumericUpDown( 5, 100 ) );
				}

				case LINES_SHOW_ALL:
					return ToolbarBuilder.CreateControlledCheckButton(null, "Show All Strikes", "Show All Strikes", LorleZo.ToolbarItemDisplayStyle.Text );

				case LINES_HIDE_ZERO_QTY:
					return ToolbarBuilder.CreateControlledCheckButton(null, "Hide Zero-Qty Lines", "Hide Zero-Qty Lines", LorleZo.ToolbarItemDisplayStyle.Text );

				case OPTION_SELECTION_MODE_COMBO_BOX:
				{
					// Built exactly like the column-set combo; both also share the text-combo
					// controller type.
					LorleZo.ToolbarTextComboBox columnSetComboBox = ToolbarBuilder.CreateTextComboBox( 200 );
					columnSetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					columnSetComboBox.ComboBox.Sorted = true;

					return new ControlledToolbarItem( columnSetComboBox );
				}

				case SHOW_TEST:
					return ToolbarBuilder.CreateControlledCheckButton(null, "Analyze", "Analyze", LorleZo.ToolbarItemDisplayStyle.Text );

				case RECALCULATE_RANGE:
					return ToolbarBuilder.CreateControlledPushButton(null, "Reinit Range", "Reinit Analyze Range", LorleZo.ToolbarItemDisplayStyle.Text );

				case VALUATION_DATE:
				{
					LorleZo.ToolbarLabel valDateLabel = new LorleZo.ToolbarLabel( null, "Valuation Date:", "Valuation Date:", "Valuation Date", LorleZo.ToolbarItemDisplayStyle.Text  );

					LorleZo.ToolbarDatePicker valDate = new LorleZo.ToolbarDatePicker();

					// Label and date picker form one item, matched by a date-picker controller of
					// the same name.
					return new ControlledToolbarItem(valDateLabel, valDate );
				}

				default:
				{
					// Only prefixed names are treated as drawing tools; the stripped name must
					// resolve through GetChartToolInfoByName or the case breaks to EMPTY.
					if (name.StartsWith( OS_DRAWING_TOOL_PREFIX ))
					{
						string chartToolName = name.Substring(OS_DRAWING_TOOL_PREFIX.Length);

						ChartToolInfo chartToolInfo = OSChartTools.GetChartToolInfoByName(chartToolName);

						if (chartToolInfo != null)
						{
                            return ToolbarBuilder.CreateControlledPushButton(chartToolInfo.Image, chartToolInfo.Name, chartToolInfo.Name, LorleZo.ToolbarItemDisplayStyle.ImageOnly);
						}
					}
					break;
				}
			}

			return ControlledToolbarItem.EMPTY;
		}


		/// <summary>
		/// Must accept the same names as CreateToolbarItem; unlike that method, an unmatched name
		/// returns null.
		/// </summary>
		public override LorleZo.IToolbarItemController CreateToolbarItemController( string name )
		{
			switch ( name )
			{
				case INSERT_SYMBOL_BUTTON:
				case INSERT_TITLE_BUTTON:
				case RESIZE_FONT_BUTTON:
					return new LorleZo.ToolbarButtonController( name );

				case LINES_UP_DOWN:
					return new LorleZo.ToolbarUpDownController( name );
				case LINES_SHOW_ALL:
					return new LorleZo.ToolbarButtonController( name );
				case LINES_HIDE_ZERO_QTY:
					return new LorleZo.ToolbarButtonController( name );

				case COLUMN_SET_COMBO_BOX:
				case OPTION_SELECTION_MODE_COMBO_BOX:
					return new LorleZo.ToolbarTextComboBoxController( name );

				case SHOW_TEST:
					return new LorleZo.ToolbarButtonController( name );

				case RECALCULATE_RANGE:
					return new LorleZo.ToolbarButtonController( name );

				case VALUATION_DATE:
					return new LorleZo.ToolbarDatePickerController( name );

				default:
				{
					if (name.StartsWith( OS_DRAWING_TOOL_PREFIX ))
					{
						string chartToolName = name.Substring(OS_DRAWING_TOOL_PREFIX.Length);
						ChartToolInfo chartToolInfo = OSChartTools.GetChartToolInfoByName(chartToolName);

						if (chartToolInfo != null)
						{
							// All drawing tools share the push-button controller; the name keeps
							// its prefix so the controller matches the item.
							return new LorleZo.ToolbarButtonController( name );
						}
					}
					break;
				}
			}

			return null;
		}

		#endregion


		#region IMenuFormSingleFutureSymbolHandler Members

		public MenuSymbolHandlerPosition MenuPosition
		{
			get
			{
				// Places this template's entry at the bottom of symbol context menus.
				return MenuSymbolHandlerPosition.Bottom;
			}
		}

		public MenuItem[] QueryMenuSingle( object QueryingTemplate, string Symbol )
		{
			// Asked by its own template, it offers nothing, so an options form never lists an
			// entry to open another options form.
			if( QueryingTemplate == Instance )
				return new MenuItem[] {};
      
			// create the subItem(s)
			MenuItem item = new MenuItem(
				"Show OptionSource for " + Symbol,
				new SymbolEventHandler( Symbol, new SymbolHandler( OnNewFormFromOther ) ).DoHandle );

			// return it
			return new MenuItem[] { item };
		}

		private void OnNewFormFromOther( string symbol )
		{
			// The factory creates the form for this template's Moniker and hands the OnSetSymbol
			// action the symbol to apply.
			AvalancheFormFactory.Instance.Create( this.Moniker, new OnSetSymbol( symbol ), "New OptionSource for " + symbol );
		}


		#endregion
	}

	/// <summary>
	/// Marked serializable so the action and its symbol field can go through serialization.
	/// </summary>
	[Serializable]
	class OnSetSymbol : AvalancheFormFactory.FormAction
	{
		string mySymbol;

		public OnSetSymbol( string symbol )
		{
			mySymbol = symbol;
		}

		/// <summary>
		/// The cast uses as, so a form that is not an OSForm gives null and the call throws
		/// NullReferenceException.
		/// </summary>
		public void Do( AvalancheForm oldForm )
		{
			( oldForm as OSForm ).SetSearchQuery( mySymbol );
		}
	}
}
