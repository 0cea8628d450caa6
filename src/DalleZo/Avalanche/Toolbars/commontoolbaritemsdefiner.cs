/*
 * Publishes two named groups of toolbar items, File/Edit and Common, and builds the control and
 * the controller for any item in them. It declares no toolbars or slots of its own. A caller reads
 * the group catalogue, then passes an item name to CreateToolbarItem for the control and to
 * CreateToolbarItemController for its controller, so the string constants are the keys shared by
 * all three. The aggregation combo box adds a right-arrow context menu. The arrow handler records
 * which combo was clicked in a field. The menu's selection handler later writes the chosen
 * aggregation into that combo and calls SendEnter on it.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.Drawing;

using AvalancheResources;
using LorleZo;
using UtilityLibrary.WinControls;

using DalleZo.Avalanche.TimeSeriesSuite;

#endregion

namespace DalleZo.Avalanche.Toolbars
{
	#region CommonToolbarItemsDefiner Class

	/// <summary>
	/// Acts as a pure item provider: the three toolbar and slot members return empty arrays or
	/// null, and all real work sits in the item group, item and controller factories.
	/// </summary>
	public class CommonToolbarItemsDefiner : IToolbarDefiner
	{
		#region Constants

		/// <summary>
		/// The string values, not the constant names, are the keys matched by every switch in this
		/// class and stored in each ToolbarItemInfo. Changing a value changes the name callers must
		/// pass. For example, AUTO_FIT_BUTTON is looked up as "FitColumnsButton", not
		/// "AutoFitButton".
		/// </summary>
		public const string NEW_TOP_LEVEL_WINDOW_BUTTON = "NewTopLevelWindowButton";
		public const string NEW_WORKSPACE_BUTTON = "NewWorkspaceButton";
		public const string OPEN_WORKSPACE_BUTTON = "OpenWorkspaceButton";
		public const string CLOSE_WORKSPACE_BUTTON = "CloseWorkspaceButton";
		public const string SAVE_WORKSPACE_BUTTON = "SaveWorkspaceButton";
		public const string PAGE_SETUP_BUTTON = "PageSetupButton";
		public const string PRINT_BUTTON = "PrintButton";
		public const string PRINT_PREVIEW_BUTTON = "PrintPreviewButton";
		public const string PRINT_ALL_BUTTON = "PrintAllButton";
		public const string PRINT_PREVIEW_ALL_BUTTON = "PrintPreviewAllButton";
		public const string PRINT_PAGE_BUTTON = "PrintPageButton";
		public const string PRINT_PREVIEW_PAGE_BUTTON = "PrintPreviewPageButton";
		public const string EMAIL_WINDOW_BUTTON = "EMailWindowButton";
		public const string IMPORT_PAGE_BUTTON = "ImportPageButton";
		public const string IMPORT_WINDOW_BUTTON = "ImportWindowButton";
		public const string EXPORT_PAGE_BUTTON = "ExportPageButton";
		public const string EXPORT_WINDOW_BUTTON = "ExportWindowButton";
		public const string EXPORT_IMAGE_BUTTON = "ExportImageButton";
		public const string EXPORT_GUI_BUTTON = "ExportGUIButton";
		public const string UNDO_BUTTON = "UndoButton";
		public const string REDO_BUTTON = "RedoButton";

		/// <summary>
		/// Names of the Common group items; the Common group also holds the navigation, separator
		/// and snapshot names declared below.
		/// </summary>
		public const string SYMBOL_ENTRY_COMBO_BOX = "SymbolEntryComboBox";
		public const string SYMBOL_ENTRY_TEXT_BOX = "SymbolEntryTextBox";
		public const string PICK_SYMBOL_BUTTON = "PickSymbolButton";
		public const string AGGREGATION_COMBO_BOX = "AggregationComboBox";
		public const string GO_TO_LAST_TIME_BUTTON = "GoToLastTimeButton";
		public const string BEST_FIT_BUTTON = "BestFitButton";
		public const string AUTO_FIT_BUTTON = "FitColumnsButton";
		
		public const string GO_BACK_BUTTON = "GoBackButton";
		public const string GO_FORWARD_BUTTON = "GoForwardButton";
		
		public const string SNAPSHOT_TOGGLE_BUTTON = "SnapshotToggleButton";
		public const string SNAPSHOT_REFRESH_BUTTON = "SnapshotRefreshButton";
		/// <summary>
		/// This name is used both as the item key and as its description in the Common group.
		/// </summary>
		public const string SEPARATOR = "Separator";

		#endregion

		#region IToolbarDefiner Members
	
		/// <summary>
		/// Declares no slot names, so callers get an empty array rather than null.
		/// </summary>
		public string[] DefinedToolbarSlotNames()
		{ 
			return new string[0]; 
		}

		/// <summary>
		/// An empty array with an empty initializer; this definer contributes no toolbars, only
		/// items that other toolbars can include.
		/// </summary>
		public ToolbarInfo[] DefinedToolbars()
		{ 
			return new ToolbarInfo[0] {}; 
		}

		/// <summary>
		/// Returns null for every slot name, which is consistent with the empty slot list above.
		/// </summary>
		public string GetToolbarNameForSlot(string slotName)
		{
			return null;
		}

		/// <summary>
		/// Builds two groups in a fixed order, File/Edit first, then Common. Each item pairs a name
		/// constant with a description and an editor image. A new array is built on each call.
		/// Print All and Print Page reuse the Print image, and the two preview variants reuse the
		/// PrintPreview image. The snapshot toggle uses the Delete image, both here and when its
		/// button is created.
		/// </summary>
		public ToolbarItemGroupInfo[] DefinedToolbarItemGroups() 
		{	
			return new ToolbarItemGroupInfo[] 
			{
				new ToolbarItemGroupInfo("File/Edit", "File/Edit toolbar items", false, new ToolbarItemInfo[] 
				{ 
					// File/Edit group
					new ToolbarItemInfo(NEW_TOP_LEVEL_WINDOW_BUTTON, "New top level window", AvalancheImages.FileMenu.NewTopLevelWindow),
					new ToolbarItemInfo(NEW_WORKSPACE_BUTTON, "New workspace", AvalancheImages.FileMenu.NewWorkspace),
					new ToolbarItemInfo(OPEN_WORKSPACE_BUTTON, "Open workspace", AvalancheImages.FileMenu.OpenWorkspace),
					new ToolbarItemInfo(CLOSE_WORKSPACE_BUTTON, "Close workspace", AvalancheImages.FileMenu.CloseWorkspace),
					new ToolbarItemInfo(SAVE_WORKSPACE_BUTTON, "Save workspace", AvalancheImages.FileMenu.SaveWorkspace),
					new ToolbarItemInfo(PAGE_SETUP_BUTTON, "Page setup", AvalancheImages.FileMenu.PageSetup),
					new ToolbarItemInfo(PRINT_BUTTON, "Print", AvalancheImages.FileMenu.Print),
					new ToolbarItemInfo(PRINT_PREVIEW_BUTTON, "Print preview", AvalancheImages.FileMenu.PrintPreview),
					new ToolbarItemInfo(PRINT_ALL_BUTTON, "Print all windows in page", AvalancheImages.FileMenu.Print),
					new ToolbarItemInfo(PRINT_PREVIEW_ALL_BUTTON, "Print preview all windows in page", AvalancheImages.FileMenu.PrintPreview),
					new ToolbarItemInfo(PRINT_PAGE_BUTTON, "Print page image", AvalancheImages.FileMenu.Print),
					new ToolbarItemInfo(PRINT_PREVIEW_PAGE_BUTTON, "Print preview page image", AvalancheImages.FileMenu.PrintPreview),
					new ToolbarItemInfo(EMAIL_WINDOW_BUTTON, "E-mail window", AvalancheImages.FileMenu.EMailWindow),
					new ToolbarItemInfo(IMPORT_PAGE_BUTTON, "Import workspace page", AvalancheImages.FileMenu.ImportPage),
					new ToolbarItemInfo(IMPORT_WINDOW_BUTTON, "Import window", AvalancheImages.FileMenu.ImportWindow),
					new ToolbarItemInfo(EXPORT_PAGE_BUTTON, "Export workspace page", AvalancheImages.FileMenu.ExportPage),
					new ToolbarItemInfo(EXPORT_WINDOW_BUTTON, "Export window", AvalancheImages.FileMenu.ExportWindow),
					new ToolbarItemInfo(EXPORT_IMAGE_BUTTON, "Export image", AvalancheImages.FileMenu.ExportImage),
					new ToolbarItemInfo(EXPORT_GUI_BUTTON, "Export GUI", AvalancheImages.FileMenu.ExportGUI),
					new ToolbarItemInfo(UNDO_BUTTON, "Undo", AvalancheImages.FileMenu.Undo),
					new ToolbarItemInfo(REDO_BUTTON, "Redo", AvalancheImages.FileMenu.Redo)
				}),

				new ToolbarItemGroupInfo("Common", "Common toolbar items", false, new ToolbarItemInfo[] 
				{
					// Common group
					new ToolbarItemInfo(SYMBOL_ENTRY_COMBO_BOX, "Right-Click on Arrow for Lookup Options", AvalancheImages.ToolbarEditor.TextComboBox),
					new ToolbarItemInfo(SYMBOL_ENTRY_TEXT_BOX, "Symbol entry text box", AvalancheImages.ToolbarEditor.TextBox),
					new ToolbarItemInfo(PICK_SYMBOL_BUTTON, "Pick symbol", AvalancheImages.ToolbarEditor.Button),
					new ToolbarItemInfo(AGGREGATION_COMBO_BOX, "Aggregation", AvalancheImages.ToolbarEditor.TextComboBox),
					new ToolbarItemInfo(GO_TO_LAST_TIME_BUTTON, "Go to last time", AvalancheImages.HistoricDataToolbar.GoToLast),
					new ToolbarItemInfo(BEST_FIT_BUTTON, "Best fit", AvalancheImages.QuotesToolbar.BestFit),
					new ToolbarItemInfo(AUTO_FIT_BUTTON, "Fit columns", AvalancheImages.QuotesToolbar.FitColumnsToWindow),

					new ToolbarItemInfo(GO_BACK_BUTTON, "Go back", AvalancheImages.GoBack),
					new ToolbarItemInfo(GO_FORWARD_BUTTON, "Go forward", AvalancheImages.GoForward),

					new ToolbarItemInfo(SEPARATOR, SEPARATOR, AvalancheImages.ToolbarEditor.Separator),

					new ToolbarItemInfo(SNAPSHOT_TOGGLE_BUTTON, "Snapshot", AvalancheImages.Delete),
					new ToolbarItemInfo(SNAPSHOT_REFRESH_BUTTON, "Refresh", AvalancheImages.Refresh)
				})
			};
		}

		/// <summary>
		/// Holds the aggregation combo whose arrow was most recently right-clicked. It is written
		/// by AggregationCombo_RightButtonArrowClick and read by OnAggregationSelect. One field
		/// serves every aggregation combo this instance creates, so the last click wins. It stays
		/// null until the first arrow click.
		/// </summary>
		ToolbarTextComboBox myPopupMenuControl;

		/// <summary>
		/// Builds a new control for the given item name on each call. Unknown names, including
		/// null, fall through the switch and return ControlledToolbarItem.EMPTY rather than null.
		/// The case order has no effect; each name matches exactly one case.
		/// </summary>
		public ControlledToolbarItem CreateToolbarItem(string name) 
		{
			switch (name)
			{
					#region Common Toolbar Items

				case SYMBOL_ENTRY_COMBO_BOX:
				{
					// The symbol entry combo is an auto-complete text box from ToolbarBuilder.
					// Casing is forced to upper so that typed symbols arrive uppercase.
					ToolbarAutoCompleteTextBox symbolEntryTextComboBox = ToolbarBuilder.CreateSymbolAutoCompleteTexBox();
					symbolEntryTextComboBox.CharacterCasing = CharacterCasing.Upper;
					symbolEntryTextComboBox.Size = new Size(200, 20);
					symbolEntryTextComboBox.ToolTip = "Right-Click the arrow to choose Lookup Mode";
					return new ControlledToolbarItem(symbolEntryTextComboBox);
				}

				case SYMBOL_ENTRY_TEXT_BOX:
				{
					// For the plain text box, casing is set on the inner TextBox. It is narrower
					// than the auto-complete combo: 184 wide against 200.
					ToolbarTextBox symbolEntryTextBox = ToolbarBuilder.CreateTextBox();
					symbolEntryTextBox.TextBox.CharacterCasing = CharacterCasing.Upper;
					symbolEntryTextBox.Size = new Size(184, 20);
					return new ControlledToolbarItem(symbolEntryTextBox);
				}

				case PICK_SYMBOL_BUTTON:
					// The only text-only button here: it shows "..." even though it is given the
					// Lookup image.
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Lookup, "...", "Symbol Search", ToolbarItemDisplayStyle.TextOnly);

				case AGGREGATION_COMBO_BOX:
				{
					// Fills the drop-down with a fixed 14 entries: Tick, ten intraday intervals,
					// then Daily, Weekly and Monthly. Finer tick-bar choices are offered only
					// through the right-arrow menu.
					ToolbarTextComboBox aggregationTextComboBox = ToolbarBuilder.CreateTextComboBox();
					aggregationTextComboBox.Size = new Size(112, 21);
					aggregationTextComboBox.ToolTip = "Right-Click the arrow to see other Aggregations";
					// The largest list built here has 17 entries, when the optional three are
					// added, which is below this limit of 20.
					aggregationTextComboBox.MaxDropDownItems = 20;
					aggregationTextComboBox.Items.Add(Aggregation.Tick); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday1min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday2min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday3min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday4min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday5min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday10min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday15min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday20min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday30min); 
					aggregationTextComboBox.Items.Add(Aggregation.Intraday60min); 

					aggregationTextComboBox.Items.Add(Aggregation.Daily); 
					aggregationTextComboBox.Items.Add(Aggregation.Weekly); 
					aggregationTextComboBox.Items.Add(Aggregation.Monthly);
          
				    // The enablement flag is read once, when the combo is built. A combo created
				    // before the flag changes keeps the list it was given. The right-arrow menu,
				    // by contrast, rereads the flag on each click.
				    if (EnablementsHandler.Instance.DisplayQSAAggregations)
				    {
				        aggregationTextComboBox.Items.Add(Aggregation.Quarterly);
				        aggregationTextComboBox.Items.Add(Aggregation.Semiannually);
				        aggregationTextComboBox.Items.Add(Aggregation.Annually);
				    }

					// Called only after every item, including any optional ones, has been added.
					aggregationTextComboBox.FitOptimalSize();

					// Each aggregation combo created here subscribes to this instance's handler.
					// That handler is where the shared myPopupMenuControl field gets set.
					aggregationTextComboBox.RightButtonArrowClick += new EventHandler(AggregationCombo_RightButtonArrowClick);

					return new ControlledToolbarItem(aggregationTextComboBox);
				}

				case GO_TO_LAST_TIME_BUTTON:
					// The buttons from here on are image-only. Their second argument is text and
					// their third is tooltip text, and the image matches the one listed in the
					// item group.
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.HistoricDataToolbar.GoToLast, "Go To Last Time", "Go to most recent data", ToolbarItemDisplayStyle.ImageOnly);

				case BEST_FIT_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.QuotesToolbar.BestFit, "Best Fit", "Best Fit", ToolbarItemDisplayStyle.ImageOnly);

				case AUTO_FIT_BUTTON:
					// Fit Columns is created as a check button, so it toggles; Best Fit and the
					// others here are push buttons.
					return ToolbarBuilder.CreateControlledCheckButton(AvalancheImages.QuotesToolbar.FitColumnsToWindow, "Fit Columns", "Toggle fit columns to window", ToolbarItemDisplayStyle.ImageOnly);

				case GO_BACK_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.GoBack, "Back", "Go Back", ToolbarItemDisplayStyle.ImageOnly);

				case GO_FORWARD_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.GoForward, "Forward", "Go Forward", ToolbarItemDisplayStyle.ImageOnly);

				case SNAPSHOT_TOGGLE_BUTTON:
					// Snapshot is a check button for toggling the mode. Refresh below is a push
					// button.
					return ToolbarBuilder.CreateControlledCheckButton(AvalancheImages.Delete, "Snapshot", "Snapshot mode", ToolbarItemDisplayStyle.ImageOnly);

				case SNAPSHOT_REFRESH_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Refresh, "Refresh", "Refresh Snapshot", ToolbarItemDisplayStyle.ImageOnly);

				case SEPARATOR:
					// A separator needs no builder call; a new ToolbarSeparator is wrapped
					// directly.
					return new ControlledToolbarItem(new ToolbarSeparator());

					#endregion
			
					#region File/Edit Toolbar

				// File/Edit buttons are all image-only push buttons. Each tooltip is a longer form
				// of its text, and the images match those in the item group.
				case NEW_TOP_LEVEL_WINDOW_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.NewTopLevelWindow, "New Window", "New Top Level Window", ToolbarItemDisplayStyle.ImageOnly);

				case NEW_WORKSPACE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.NewWorkspace, "New", "New Workspace", ToolbarItemDisplayStyle.ImageOnly);
				
				case OPEN_WORKSPACE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.OpenWorkspace, "Open", "Open Workspace", ToolbarItemDisplayStyle.ImageOnly);

				case CLOSE_WORKSPACE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.CloseWorkspace, "Close", "Close Workspace", ToolbarItemDisplayStyle.ImageOnly);

				case SAVE_WORKSPACE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.SaveWorkspace, "Save", "Save Workspace", ToolbarItemDisplayStyle.ImageOnly);

				case PAGE_SETUP_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.PageSetup, "Page Setup", "Page Setup", ToolbarItemDisplayStyle.ImageOnly);

				case PRINT_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.Print, "Print", "Print", ToolbarItemDisplayStyle.ImageOnly);

				case PRINT_PREVIEW_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.PrintPreview, "Print Preview", "Print Preview", ToolbarItemDisplayStyle.ImageOnly);

				case PRINT_ALL_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.Print, "Print All", "Print All Windows In Page", ToolbarItemDisplayStyle.ImageOnly);

				case PRINT_PREVIEW_ALL_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.PrintPreview, "Print Preview All", "Print Preview All Windows In Page", ToolbarItemDisplayStyle.ImageOnly);

				case PRINT_PAGE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.Print, "Print Page", "Print Page Image", ToolbarItemDisplayStyle.ImageOnly);

				case PRINT_PREVIEW_PAGE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.PrintPreview, "Print Preview Page", "Print Preview Page Image", ToolbarItemDisplayStyle.ImageOnly);

				case EMAIL_WINDOW_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.EMailWindow, "E-mail Window", "E-mail Window Image", ToolbarItemDisplayStyle.ImageOnly);

				case IMPORT_PAGE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.ImportPage, "Import Page", "Import Workspace Page", ToolbarItemDisplayStyle.ImageOnly);

				case IMPORT_WINDOW_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.ImportWindow, "Import Window", "Import Window", ToolbarItemDisplayStyle.ImageOnly);

				case EXPORT_PAGE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.ExportPage, "Export Page", "Export Workspace Page", ToolbarItemDisplayStyle.ImageOnly);

				case EXPORT_WINDOW_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.ExportWindow, "Export Window", "Export Window", ToolbarItemDisplayStyle.ImageOnly);

				case EXPORT_IMAGE_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.ExportImage, "Export Image", "Export Image", ToolbarItemDisplayStyle.ImageOnly);

				case EXPORT_GUI_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.ExportGUI, "Export GUI", "Export GUI", ToolbarItemDisplayStyle.ImageOnly);

				case UNDO_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.Undo, "Undo", "Undo", ToolbarItemDisplayStyle.ImageOnly);

				case REDO_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.FileMenu.Redo, "Redo", "Redo", ToolbarItemDisplayStyle.ImageOnly);
			
					#endregion

			}
			
			// Reached for any name that no case matched.
			return ControlledToolbarItem.EMPTY;
		}

		/// <summary>
		/// Builds a fresh context menu on each click, so nothing is cached between clicks. Every
		/// leaf item's text is an Aggregation value's ToString, and each leaf calls
		/// OnAggregationSelect. The parent items "TickBar", "Ticks Per Bar", "Seconds Per Bar",
		/// "Volume Per Bar", "Price Changes Per Bar" and "Intraday" have no handler and only open
		/// submenus. The top level is Tick, the TickBar submenu, the Intraday submenu, then Daily,
		/// Weekly and Monthly.
		/// </summary>
		private void AggregationCombo_RightButtonArrowClick(object sender, EventArgs e)
		{
			ContextMenu menu = new ContextMenu(
						new MenuItem[]
						{
							new MenuItem(Aggregation.Tick.ToString(), new EventHandler(OnAggregationSelect)), 
							new MenuItem("TickBar", new MenuItem[]
							{ // Begin tickbar sub-menu
								new MenuItem("Ticks Per Bar", new MenuItem[] 
								{ 
									new MenuItem(Aggregation.TickBar1T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar10T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar50T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar100T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar133T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar233T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar500T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar1000T.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar5000T.ToString(), new EventHandler(OnAggregationSelect)), 
								}),
								new MenuItem("Seconds Per Bar", new MenuItem[] 
								{ 
									new MenuItem(Aggregation.TickBar1S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar2S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar3S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar4S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar5S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar10S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar15S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar20S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar30S.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar45S.ToString(), new EventHandler(OnAggregationSelect)), 
								}),
								new MenuItem("Volume Per Bar", new MenuItem[] 
								{ 
									new MenuItem(Aggregation.TickBar1000V.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar5000V.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar10000V.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar25000V.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar50000V.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar100000V.ToString(), new EventHandler(OnAggregationSelect)), 
								}),
								new MenuItem("Price Changes Per Bar", new MenuItem[] 
								{ 
									new MenuItem(Aggregation.TickBar2P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar3P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar4P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar5P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar10P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar50P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar100P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar250P.ToString(), new EventHandler(OnAggregationSelect)), 
									new MenuItem(Aggregation.TickBar500P.ToString(), new EventHandler(OnAggregationSelect)), 
								})
							}), // End tickbar sub-menu
							new MenuItem("Intraday", new MenuItem[] 
							{ 
								new MenuItem(Aggregation.Intraday1min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday2min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday3min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday4min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday5min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday10min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday15min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday20min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday30min.ToString(), new EventHandler(OnAggregationSelect)),
								new MenuItem(Aggregation.Intraday60min.ToString(), new EventHandler(OnAggregationSelect)), 
							}),
							new MenuItem(Aggregation.Daily.ToString(), new EventHandler(OnAggregationSelect)), 
							new MenuItem(Aggregation.Weekly.ToString(), new EventHandler(OnAggregationSelect)), 
							new MenuItem(Aggregation.Monthly.ToString(), new EventHandler(OnAggregationSelect))
						});
		    // The flag is checked on each click. When it is set, Quarterly, Semiannually and
		    // Annually are appended after Monthly at the top level.
		    if (EnablementsHandler.Instance.DisplayQSAAggregations)
		    {
		        menu.MenuItems.AddRange(
		       new MenuItem[]
						{
						    new MenuItem(Aggregation.Quarterly.ToString(), new EventHandler(OnAggregationSelect)),
              new MenuItem(Aggregation.Semiannually.ToString(), new EventHandler(OnAggregationSelect)),
              new MenuItem(Aggregation.Annually.ToString(), new EventHandler(OnAggregationSelect))
						});
		    }

			// The sender must be stored before the menu is shown, because the selection handler
			// has no other way to reach the combo that opened the menu. The as-cast leaves the
			// field null if the sender is some other type.
			myPopupMenuControl = sender as ToolbarTextComboBox;
			// A direct cast: a sender that is not a Control throws InvalidCastException here,
			// before the menu is shown.
			Control senderControl = (Control)sender;
			// Shows the menu at the bottom edge, 12 pixels in from the right, which is the arrow
			// end. For example, a 112 by 21 control opens it at (100, 21).
			menu.Show(senderControl, new Point(senderControl.Width - 12, senderControl.Height));
		}

		/// <summary>
		/// Copies the clicked menu item's text into the remembered combo. For example, choosing
		/// Daily sets the text to Aggregation.Daily.ToString(). SendEnter is then called on that
		/// same combo. The text is assigned first, so SendEnter works with the chosen value. It
		/// relies on the arrow handler having set myPopupMenuControl, which it always does before
		/// any menu built there is shown.
		/// </summary>
		private void OnAggregationSelect(object sender, EventArgs e)
		{
			myPopupMenuControl.Text = ((MenuItem)sender).Text;
			myPopupMenuControl.SendEnter();
		}

		/// <summary>
		/// Returns a new controller for the item name, with the name passed into the controller.
		/// The three text inputs each get their own controller type. Every button, push or check,
		/// gets a ToolbarButtonController. Unlike CreateToolbarItem, which falls back to EMPTY,
		/// this returns null for names it does not list, so callers must handle null.
		/// </summary>
		public IToolbarItemController CreateToolbarItemController(string name) 
		{
			switch (name)
			{
				// Each controller type matches the control type built in CreateToolbarItem: an
				// auto-complete controller for the auto-complete box, a combo controller for
				// aggregation, and a text box controller for the plain symbol box.
				case SYMBOL_ENTRY_COMBO_BOX:
					return new ToolbarAutoCompleteTextController(name);

				case AGGREGATION_COMBO_BOX:
					return new ToolbarTextComboBoxController(name);

				case SYMBOL_ENTRY_TEXT_BOX:
					return new ToolbarTextBoxController(name);

				// The Common group buttons share one controller type. That includes Fit Columns,
				// even though it is built as a check button.
				case PICK_SYMBOL_BUTTON:
				case GO_TO_LAST_TIME_BUTTON:
				case BEST_FIT_BUTTON:
				case AUTO_FIT_BUTTON:
				case GO_BACK_BUTTON:
				case GO_FORWARD_BUTTON:
					return new ToolbarButtonController(name);

					#region File/Edit Toolbar

				// All 21 File/Edit buttons map to the same controller type.
				case NEW_TOP_LEVEL_WINDOW_BUTTON:
				case NEW_WORKSPACE_BUTTON:
				case OPEN_WORKSPACE_BUTTON:
				case CLOSE_WORKSPACE_BUTTON:
				case SAVE_WORKSPACE_BUTTON:
				case PAGE_SETUP_BUTTON:
				case PRINT_BUTTON:
				case PRINT_PREVIEW_BUTTON:
				case PRINT_ALL_BUTTON:
				case PRINT_PREVIEW_ALL_BUTTON:
				case PRINT_PAGE_BUTTON:
				case PRINT_PREVIEW_PAGE_BUTTON:
				case EMAIL_WINDOW_BUTTON:
				case IMPORT_PAGE_BUTTON:
				case IMPORT_WINDOW_BUTTON:
				case EXPORT_PAGE_BUTTON:
				case EXPORT_WINDOW_BUTTON:
				case EXPORT_IMAGE_BUTTON:
				case EXPORT_GUI_BUTTON:
				case UNDO_BUTTON:
				case REDO_BUTTON:
					return new ToolbarButtonController(name);

					#endregion
			
			    // The Snapshot check button and the Refresh push button also use
			    // ToolbarButtonController.
			    case SNAPSHOT_TOGGLE_BUTTON:
                case SNAPSHOT_REFRESH_BUTTON:
			        return new ToolbarButtonController(name);
			}
			
			// Reached for SEPARATOR, which has no case here, and for any unknown or null name.
			return null;
		}

		#endregion
	}

	#endregion
}
