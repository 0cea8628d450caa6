/*
 * Hosts a grid of quote cells in an application form and connects it to menus, the toolbar, the
 * clipboard, drag and drop, symbol links, serialization and printing. The form owns a
 * QGridDataSource holding the cells and a QuotesGridDisplayControl that draws them, and it routes
 * every user edit through UndoBuffer.Get as UserAction/UndoAction objects. Display settings live
 * in one SQuotesGridProperties object, myProps, which ApplyProperties pushes onto the control and
 * the data source after any change. Dragging out of and dropping into the same grid are joined by
 * shared flags so that one composite undo step records the whole move or copy. Printing lays out
 * one page of cells with GDI+ objects that exist only while PrintPage runs.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Text;

using LorleZo;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.CrashReporting;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.SymbolChoice;

namespace DalleZo.Avalanche.QuotesGrid
{	
	/// <summary>
	/// Form that shows a grid of quote cells.
	/// </summary>
	[Serializable]
	public class QuotesGridForm: AvalancheFormBase, IPrintable, DomObjectContainer, DomObject, IToolbarSource, IQGSystemDnDHandler, ISymbolEditReplacer, ISymbolLinkClient
	{
		#region Action classes

		/// <summary>
		/// Form-level action that puts one symbol into cell (0,0) of a quotes grid. Do ignores
		/// forms that are not QuotesGridForm and a null symbol, and it runs SetSymbolAction
		/// directly rather than through UndoBuffer.Get.Execute as the menu handlers do.
		/// </summary>
		[Serializable]
		public class OnSetSymbol: AvalancheFormFactory.FormAction
		{
			string mySymbol;

			public OnSetSymbol(string symbol)
			{
				mySymbol = symbol;
			}

			#region IFormAction Members

			public void Do(AvalancheForm form)
			{
				QuotesGridForm qgform = form as QuotesGridForm;
				if (qgform != null)
				{
					if (mySymbol != null)
					{
						UserAction action = new SetSymbolAction(qgform, mySymbol);
						action.PerformUserAction();
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Form-level action that inserts a list of symbols starting at cell (0,0). Non-grid forms
		/// and a null array are ignored, and the SetSymbolsAction is run directly rather than
		/// through the undo buffer.
		/// </summary>
		[Serializable]
		public class OnSetSymbols: AvalancheFormFactory.FormAction
		{
			string[] mySymbols;

			public OnSetSymbols(string[] symbols)
			{
				mySymbols = symbols;
			}

			#region IFormAction Members

			public void Do(AvalancheForm form)
			{
				QuotesGridForm qgform = form as QuotesGridForm;
				if (qgform != null)
				{
					if (mySymbols != null)
					{
						UserAction action = new SetSymbolsAction(qgform, mySymbols);
						action.PerformUserAction();
					}
				}
			}

			#endregion
		}

		/* Undo */

		[Serializable]
		class ChangeFormDisplaySettingsAction: UserAction, UndoAction
		{
			/// <summary>
			/// Only a reference to the form is serialized with the action, so the undo history does
			/// not carry a copy of the whole form.
			/// </summary>
			[SerializeReferenceOnly]
			QuotesGridForm myQGForm;
			/// <summary>
			/// Both snapshots are private clones, so later edits to the dialog's object or to the
			/// form's live properties cannot alter what redo or undo restores.
			/// </summary>
			SQuotesGridProperties myNewProps, myOldProps;

			public ChangeFormDisplaySettingsAction(QuotesGridForm form, SQuotesGridProperties newprops)
			{
				myQGForm = form;
				// Cloning here, and cloning again on each apply, keeps the stored snapshots
				// untouched even when the form later changes the object it was given.
				myNewProps = newprops.Clone();
				myOldProps = form.FormProperties.Clone();
			}

			#region UndoAction Members

			public string GetActionName()
			{
				return "Quotes Grid Display Settings";
			}

			public UndoAction PerformUserAction()
			{
				// Redo installs a fresh copy and then ApplyProperties copies the values onto the
				// control; setting FormProperties alone would not change what is displayed.
				myQGForm.FormProperties = myNewProps.Clone();
				myQGForm.ApplyProperties();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myQGForm.FormProperties = myOldProps.Clone();
				myQGForm.ApplyProperties();
				return this;
			}

			#endregion
		}

		/// <summary>
		/// Undoable action that replaces cell (0,0) with a new cell for the given symbol. Undo sets
		/// that cell to null rather than restoring the previous contents.
		/// </summary>
		[Serializable]
		public class SetSymbolAction: UserAction, UndoAction
		{
			string mySymbol;
			[SerializeReferenceOnly]
			QuotesGridForm myForm;

			public SetSymbolAction(QuotesGridForm form, string symbol)
			{
				myForm = form;
				mySymbol = symbol;
			}

			public string GetActionName()
			{
				return "Set Symbol";
			}

			public UndoAction PerformUserAction()
			{
				// A new cell object is built on each redo, so redo after undo does not reuse the
				// cell that undo removed.
				QGridCellDataSource cell = new QGridCellDataSource(mySymbol);
				QGridDataSource dataSource = myForm.myDataSource;
				if (dataSource != null)
				{
					dataSource[0,0] = cell;
					// The assignment alone does not repaint; InvalidateCell marks the one changed
					// cell for redraw.
					dataSource.InvalidateCell(0,0);
				}
				return this;
			}

			public UserAction PerformUndoAction()
			{
				QGridDataSource dataSource = myForm.myDataSource;
				if (dataSource != null)
				{
					dataSource[0,0] = null;
					dataSource.InvalidateCell(0,0);
				}
				return this;
			}
		}

		/// <summary>
		/// Undoable action that inserts a symbol list starting at row 0, column 0 through the data
		/// source's InsertSymbols.
		/// </summary>
		[Serializable]
		public class SetSymbolsAction: UserAction, UndoAction
		{
			string[] mySymbols;
			[SerializeReferenceOnly]
			QuotesGridForm myForm;

			public SetSymbolsAction(QuotesGridForm form, string[] symbols)
			{
				myForm = form;
				mySymbols = symbols;
			}

			public string GetActionName()
			{
				return "Set Symbols";
			}

			public UndoAction PerformUserAction()
			{
				QGridDataSource dataSource = myForm.myDataSource;
				if (dataSource != null)
				{
					dataSource.InsertSymbols(0,0,mySymbols);
					dataSource.InvalidateAll();
				}
				return this;
			}

			public UserAction PerformUndoAction()
			{
				QGridDataSource dataSource = myForm.myDataSource;
				if (dataSource != null)
				{
					// Undo clears row 0 from column 0 up to the number of inserted symbols. For
					// three symbols it nulls cells [0,0], [0,1] and [0,2], whatever the insert
					// shifted elsewhere.
					for (int i=0; i<mySymbols.Length; i++)
						dataSource[0,i] = null;
					dataSource.InvalidateAll();
				}
				return this;
			}
		}

		/// <summary>
		/// Undoable show/hide of candlesticks. Undo writes the negation of myShow instead of a
		/// saved old value; callers pass the negation of the current state, so undo returns the
		/// grid to where it was.
		/// </summary>
		[Serializable]
		public class ToggleCandlesticksAction: UserAction, UndoAction
		{
			bool myShow;

			[SerializeReferenceOnly]
			QuotesGridForm myForm;

			public ToggleCandlesticksAction(QuotesGridForm form, bool show)
			{
				myForm = form;
				myShow = show;
			}

			public string GetActionName()
			{
				if (myShow == false)
					return "Hide Candlesticks";
				else
					return "Show Candlesticks";
			}


			public UndoAction PerformUserAction()
			{
				// The action writes into the form's live myProps, so the change sticks in the
				// form's settings and is serialized with it.
				myForm.myProps.ShowCandlesticks = myShow;
				myForm.ApplyProperties();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myProps.ShowCandlesticks = !myShow;
				myForm.ApplyProperties();
				return this;
			}
		}

		/// <summary>
		/// Undoable show/hide of scrollbars that works the same way as ToggleCandlesticksAction:
		/// redo writes myShow and undo writes its negation, then both reapply the properties.
		/// </summary>
		[Serializable]
		public class ToggleScrollbarsAction: UserAction, UndoAction
		{
			bool myShow;

			[SerializeReferenceOnly]
			QuotesGridForm myForm;

			public ToggleScrollbarsAction(QuotesGridForm form, bool show)
			{
				myForm = form;
				myShow = show;
			}

			public string GetActionName()
			{
				if (myShow == false)
					return "Hide Scrollbars";
				else
					return "Show Scrollbars";
			}

			public UndoAction PerformUserAction()
			{
				myForm.myProps.ShowScrollbars = myShow;
				myForm.ApplyProperties();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myProps.ShowScrollbars = !myShow;
				myForm.ApplyProperties();
				return this;
			}
		}

		/// <summary>
		/// Undoable show/hide of expanded symbol names. ApplyProperties passes the flag on to the
		/// data source, not to the display control.
		/// </summary>
		[Serializable]
		public class ToggleExpandedNamesAction: UserAction, UndoAction
		{
			bool myShow;

			[SerializeReferenceOnly]
			QuotesGridForm myForm;

			public ToggleExpandedNamesAction(QuotesGridForm form, bool show)
			{
				myForm = form;
				myShow = show;
			}

			public string GetActionName()
			{
				if (myShow == false)
					return "Hide Expanded Names";
				else
					return "Show Expanded Names";
			}

			public UndoAction PerformUserAction()
			{
				myForm.myProps.ShowExpandedNames = myShow;
				myForm.ApplyProperties();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myProps.ShowExpandedNames = !myShow;
				myForm.ApplyProperties();
				return this;
			}
		}

		#endregion

		/// <summary>
		/// Designer container; it is disposed in Dispose when it has been created.
		/// </summary>
		private Container components = null;

		/// <summary>
		/// Built once in CommonInit and returned by TopLevelMenuItems; Dispose iterates it, so it
		/// must be set before the form is disposed.
		/// </summary>
		private MenuItem[] myTopLevelMenuItems;

		/// <summary>
		/// True only while OnSystemDragStart is running its own drag, so executeDropOrPaste can
		/// tell a drop that came from this same grid.
		/// </summary>
		bool myAmIDragSource;
		/// <summary>
		/// Set by executeDropOrPaste when the drag that started here lands on this grid;
		/// OnSystemDragStart then performs the insert itself after the drag ends.
		/// </summary>
		bool myAmIDropTarget;
		/// <summary>
		/// Cell where a same-grid drop landed (X is column, Y is row); read after the drag loop
		/// returns.
		/// </summary>
		Point myDropTargetPos;

		ToolbarButtonProxy btnInsertSymbols;
		ToolbarButtonProxy btnDeleteSymbols;

		/// <summary>
		/// Toolbar proxies handed out by GetToolbarItemProxies; filled by BuildToolbar.
		/// </summary>
		IToolbarItemProxy[] myProxies;

		QuotesGridDisplayControl myQuotesGridDisplayControl;
		/// <summary>
		/// Current display settings; every change is followed by ApplyProperties so the control and
		/// data source stay in step.
		/// </summary>
		SQuotesGridProperties myProps;
		QGridDataSource myDataSource;
		#region Printing variables

		/// <summary>
		/// Print layout sizes in page units, recomputed from the text font at the start of each
		/// PrintPage call.
		/// </summary>
		int myPrintLineHeight;
		int myPrintCellHeight;
		int myPrintCandleStickWidth;
		int myPrintCellWidth;
		int myPrintHeaderWidth;
		/// <summary>
		/// Print brushes and pens are created in PrintPage for one page and disposed and set to
		/// null before it returns; the candle ones are created only when candlesticks are shown.
		/// </summary>
		Brush myPrintTextBrush;
		Pen myPrintGridPen;
		Brush myPrintPositiveCandleBrush;
		Brush myPrintNegativeCandleBrush;
		Pen myPrintCandleOutlinePen;
		Brush myPrintMovingUpBrush;
		Brush myPrintMovingDownBrush;
		Brush myPrintMovingZeroBrush;

		#endregion

		#region Construction & destruction

		/// <summary>
		/// Builds a new, empty grid. The data source must exist before the control is bound to it,
		/// and the control must exist before ApplyDefaultProperties, which returns early while the
		/// control is null.
		/// </summary>
		public QuotesGridForm(Kit kit, FormTemplate template)
		{
			ClientSize = new Size(600, 400);
			CreateLocalKit(kit);
			myDataSource = new QGridDataSource(base.LocalKit);
			myTemplate = template;
			Caption = "Quotes Grid";
			myQuotesGridDisplayControl = new QuotesGridDisplayControl();

			myQuotesGridDisplayControl.DataSource = myDataSource;

			// Copies the template's default properties onto the new control and data source.
			ApplyDefaultProperties();

			// The control calls back into this form to build context menus, send symbol links and
			// handle system drag and drop.
			myQuotesGridDisplayControl.PopupMenuItemsDelegate = new QuotesGridDisplayControl.PopupMenuItemsDelegateType(this.GetPopupMenuItems);
			myQuotesGridDisplayControl.SendSymbolLinkDelegate = new SendSymbolLinkDelegateType(this.SendSymbolLink);
			myQuotesGridDisplayControl.DnDHandler = this;
			
			myQuotesGridDisplayControl.Dock = System.Windows.Forms.DockStyle.Fill;
			myQuotesGridDisplayControl.AllowDrop = true;

			Controls.Add(this.myQuotesGridDisplayControl);

			//by default form follows active chart
			SymbolLinkLevel = ESymbolLinkLevel.FollowsActiveTemplate;
			SymbolLinkTrigger = ESymbolLinkTrigger.SingleClickAndArrowHit;

			// Toolbar and menus are built last, since the View menu reads the control's and data
			// source's current state.
			BuildToolbar();
			CommonInit();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="template"></param>
		/// <param name="formatter"></param>
		/// <param name="stream"></param>
		public QuotesGridForm
			(Kit kit
			, FormTemplate template
			, System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			// Rebuilds a grid from a stream. The read order (properties, display control, data
			// source, then the optional link level and link trigger) must stay the same as in
			// Serialize.
			CreateLocalKit(kit);
			myDataSource = new QGridDataSource(base.LocalKit);

			myTemplate = template;

			Caption = "Quotes Grid";

			HierarchicalAdapter hierarchicalAdapter
				= new HierarchicalAdapter(formatter, stream);

			hierarchicalAdapter.BeginRead();

			// The display control comes back from the stream as an object, so this constructor
			// does not create one with new.
			myProps = (SQuotesGridProperties)hierarchicalAdapter.Formatter.Deserialize();
			myQuotesGridDisplayControl = (QuotesGridDisplayControl)hierarchicalAdapter.Formatter.Deserialize();

			myDataSource = new QGridDataSource(base.LocalKit);
			myDataSource.Deserialize(hierarchicalAdapter.Formatter, hierarchicalAdapter.ReadStream);
			
			// The link level and trigger are read only when the next node carries their name;
			// otherwise the same defaults as the first constructor are used, so a stream that ends
			// before them still loads.
			if(hierarchicalAdapter.Formatter.PeekNodeName() == "SymbolLinkLevel")
				SymbolLinkLevel = (ESymbolLinkLevel)hierarchicalAdapter.Formatter.Deserialize();
			else
				SymbolLinkLevel = ESymbolLinkLevel.FollowsActiveTemplate;

			if(hierarchicalAdapter.Formatter.PeekNodeName() == "SymbolLinkTrigger")
				SymbolLinkTrigger = (ESymbolLinkTrigger)hierarchicalAdapter.Formatter.Deserialize();
			else
				SymbolLinkTrigger = ESymbolLinkTrigger.SingleClickAndArrowHit;

			// Applied after the control is deserialized, so the stored properties override
			// whatever state the control carried.
			ApplyProperties();

			// The deserialized control is rebound to the freshly built data source, and its
			// delegates are attached here because they are set after reading.
			myQuotesGridDisplayControl.DataSource = myDataSource;

			myQuotesGridDisplayControl.PopupMenuItemsDelegate = new QuotesGridDisplayControl.PopupMenuItemsDelegateType(this.GetPopupMenuItems);
			myQuotesGridDisplayControl.SendSymbolLinkDelegate = new SendSymbolLinkDelegateType(this.SendSymbolLink);
			myQuotesGridDisplayControl.DnDHandler = this;
			
			myQuotesGridDisplayControl.Dock = System.Windows.Forms.DockStyle.Fill;
			myQuotesGridDisplayControl.AllowDrop = true;

			Controls.Add(this.myQuotesGridDisplayControl);
			
			BuildToolbar();
			CommonInit();

			// EndRead comes after BuildToolbar and CommonInit, so the adapter stays in read mode
			// for the whole constructor.
			hierarchicalAdapter.EndRead();
		}

		/// <summary>
		/// Builds the View menu shared by both constructors. Its items are regenerated on every
		/// popup so that the check marks follow the current state.
		/// </summary>
		private void CommonInit()
		{
			MenuItem viewMenu = new MenuItem("&View", GetViewMenuItems());
			viewMenu.Popup += new EventHandler(OnViewMenuPopup);

			myTopLevelMenuItems = new MenuItem[]
								{
									viewMenu
								};
		}

		#endregion

		#region Serialization and deserialization

		/// <summary>
		/// Writes the form as properties, display control (named "QGDC"), data source, link level
		/// and link trigger, in the order the stream constructor reads them back.
		/// </summary>
		public void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			HierarchicalAdapter hierarchicalAdapter
				= new HierarchicalAdapter(formatter, stream);

			hierarchicalAdapter.BeginWrite();				
			hierarchicalAdapter.Formatter.Serialize(myProps);

			hierarchicalAdapter.Formatter.Serialize(myQuotesGridDisplayControl, "QGDC");

			myDataSource.Serialize(hierarchicalAdapter.Formatter, hierarchicalAdapter.WriteStream);
			hierarchicalAdapter.Formatter.Serialize(SymbolLinkLevel, "SymbolLinkLevel");
			hierarchicalAdapter.Formatter.Serialize(SymbolLinkTrigger, "SymbolLinkTrigger");

			hierarchicalAdapter.EndWrite();
			
		}

		/// <summary>
		/// Empty; loading happens in the stream constructor instead.
		/// </summary>
		public void Deserialize(System.Runtime.Serialization.Formatter formatter, System.IO.Stream stream)
		{
		}

		#endregion

		/// <summary>
		/// Disposes the top-level menu items and the data source only on an explicit dispose, then
		/// lets the base class clean up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
				GC.SuppressFinalize(this);

			if(disposing)
			{
				foreach(MenuItem mi in myTopLevelMenuItems)
					mi.Dispose();

				myDataSource.Dispose();

				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Caption = "QuotesGridForm";
			this.ClientSize = new System.Drawing.Size(400, 302);
			this.Name = "QuotesGridForm";
			this.Text = "Quotes Grid";
		}
		#endregion

		#region Toolbar

		/// <summary>
		/// Creates the two toolbar proxies, wires their clicks to insert and delete, and stores
		/// them in the array that GetToolbarItemProxies returns.
		/// </summary>
		private void BuildToolbar()
		{
			btnInsertSymbols = new ToolbarButtonProxy("QuotesGridInsertSymbolButton");
			btnDeleteSymbols = new ToolbarButtonProxy("QuotesGridDeleteSymbolButton");

			myProxies = new IToolbarItemProxy[]
					{
						btnInsertSymbols,
						btnDeleteSymbols,
					};

			btnInsertSymbols.Click += new EventHandler(OnInsertSymbols);
			btnDeleteSymbols.Click += new EventHandler(OnDeleteSymbols);

			UpdateToolbarEnablements();
		}

		#endregion

		#region Messages onActivate/onDeactivate

		/// <summary>
		/// Moves keyboard focus to the grid control whenever the form is activated.
		/// </summary>
		public override void onActivate(System.Windows.Forms.Form parent)
		{
			if(myQuotesGridDisplayControl != null)
				myQuotesGridDisplayControl.Focus();
		}

		public override void onDeactivate(System.Windows.Forms.Form parent)
		{
		}

		#endregion

		//just stub. Prevent from standart form init
		public override void DoDefaultInit()
		{
		}

		/// <summary>
		/// Asks the user for symbols and inserts them as one undoable action at the control's
		/// current cell; CurrentPos.Y is the row and CurrentPos.X the column. Nothing happens when
		/// the chooser returns an empty array.
		/// </summary>
		private void OnInsertSymbols(object sender, EventArgs e)
		{
			string[] symbols = SymbolChoice.SymbolChoice.Choose(base.LocalKit, this, new Point(0,0), new SymbolName(""), true, false);
			if (symbols.Length == 0)
				return;

			UndoBuffer.Get.Execute(new InsertSymbolsAction(myDataSource, myQuotesGridDisplayControl.CurrentPos.Y, myQuotesGridDisplayControl.CurrentPos.X, symbols));
			myQuotesGridDisplayControl.Focus();
		}

		/// <summary>
		/// Clears every selected cell as one undoable ClearSymbolsAction; with no selection nothing
		/// is recorded.
		/// </summary>
		private void OnDeleteSymbols(object sender, EventArgs e)
		{
			QGridCellDataSource[] cells = myQuotesGridDisplayControl.SelectedCells;
			if (cells.Length > 0)
			{
				UndoBuffer.Get.Execute(new ClearSymbolsAction(myDataSource, cells));
				myQuotesGridDisplayControl.Focus();
			}
		}

		/// <summary>
		/// Selects the bounding range of occupied cells. With rows 2..4 and columns 1..5 in use, it
		/// selects from (column 1, row 2) with a height of 3 rows and a width of 5 columns.
		/// </summary>
		private void OnSelectAll(object sender, EventArgs e)
		{
			if ( (myDataSource.MinColumnIndex <= myDataSource.MaxColumnIndex)
				|| (myDataSource.MinRowIndex <= myDataSource.MaxRowIndex) )
				myQuotesGridDisplayControl.SelectCells
					(new Point(myDataSource.MinColumnIndex,myDataSource.MinRowIndex), myDataSource.MaxRowIndex - myDataSource.MinRowIndex + 1, myDataSource.MaxColumnIndex - myDataSource.MinColumnIndex + 1);
		}

		private void UpdateToolbarEnablements()
		{
		}

		#region Menus

		/// <summary>
		/// Return the menu items for this form (other than "File" and "Window").
		/// </summary>
		public override MenuItem[] TopLevelMenuItems
		{
			get
			{
				return myTopLevelMenuItems;
			}
		}

		#region Edit menu

		/// <summary>
		/// Rebuilt on each access, so the enabled state and the paste label reflect the current
		/// selection and clipboard.
		/// </summary>
		public override MenuItem[] EditMenuItems
		{
			get
			{
				return GetEditMenuItems();
			}
		}

		#endregion

		#region View menu contents

		/// <summary>
		/// Menu entries are replaced rather than updated, so check marks always come from the
		/// current control and data source state.
		/// </summary>
		void OnViewMenuPopup(object sender, EventArgs e)
		{
			// Must allow for global menu provider feature to do its thing - rebuild menu at pop-up time.
			MenuItem viewMenu = (MenuItem)sender;

			viewMenu.MenuItems.Clear();
			viewMenu.MenuItems.AddRange(GetViewMenuItems());
		}

		/// <summary>
		/// Builds the View entries. Check marks come from the control for scrollbars and
		/// candlesticks and from the data source for expanded names.
		/// </summary>
		private MenuItem[] GetViewMenuItems()
		{
			MenuItem showScrollbarsMenu = new MenuItem("Scrollbars", new EventHandler(OnMenuScrollbars));
			showScrollbarsMenu.Checked = myQuotesGridDisplayControl.ShowScrollBars;
			MenuItem showCandleSticksMenu = new MenuItem("Candlesticks", new EventHandler(OnMenuCandlesticks));
			showCandleSticksMenu.Checked = myQuotesGridDisplayControl.ShowCandleSticks;
			MenuItem showExpandedNamesMenu = new MenuItem("Show Expanded Names", new EventHandler(OnMenuExpandedNames));
			showExpandedNamesMenu.Checked = myDataSource.ShowExpandedSymbolNames;
			MenuItem displaySettingsMenu = new MenuItem("Display Settings", new EventHandler(OnMenuProperties));
			return new MenuItem[]
						{
							showScrollbarsMenu,
							showCandleSticksMenu,
							showExpandedNamesMenu,
							new MenuItem("-"),
							displaySettingsMenu
						};
		}
		#endregion

		#region Edit menu contents

		/// <summary>
		/// Builds the Paste item with a label that describes the clipboard. A grid block or a
		/// symbol list is named by its single symbol or as "Symbols"; anything else, including a
		/// clipboard that raises ClipboardException, leaves the text empty and the item disabled.
		/// </summary>
		private MenuItem getPasteMenuItem()
		{
			string txt = "";
			try
			{
				IDataObject dobj = ClipboardWrapper.GetDataObject();
				// The grid block format is checked first, so data carrying both formats is
				// described by its block.
				if (dobj.GetDataPresent(DEFormats.DEQuotesGridBlockFormat))
				{
					DEQuotesGridBlock block = (DEQuotesGridBlock)dobj.GetData(DEFormats.DEQuotesGridBlockFormat);
					if (block.Cells.Length == 1)
						txt = " " + block.Cells[0].Symbol;
					else if (block.Cells.Length > 1)
						txt = " Symbols";
				}
				else if (dobj.GetDataPresent(DEFormats.DESymbolFormat))
				{
					DESymbols symbols = (DESymbols)dobj.GetData(DEFormats.DESymbolFormat);
					if (symbols.Count == 1)
						txt = " " + symbols[0].RecordExpression;
					else if (symbols.Count > 1)
						txt = " Symbols";
				}
			}
			catch (ClipboardException) {}
			MenuItem pasteMenuItem = new MenuItem("&Paste" + txt, new EventHandler(OnMenuPaste));
			pasteMenuItem.Enabled = txt != "";
			return pasteMenuItem;
		}

		/// <summary>
		/// Builds the Edit menu. Select All is disabled when the data source's index ranges are
		/// empty, and the cell operations are disabled when no symbol is selected.
		/// </summary>
		private MenuItem[] GetEditMenuItems()
		{
			MenuItem insertSymbolsMenu = new MenuItem("Insert Symbols", new EventHandler(this.OnInsertSymbols));

			MenuItem selectAllMenu = new MenuItem("Select &All", new EventHandler(this.OnSelectAll));
			if ( (myDataSource.MinColumnIndex > myDataSource.MaxColumnIndex)
				|| (myDataSource.MinRowIndex > myDataSource.MaxRowIndex) )
				selectAllMenu.Enabled = false;

			MenuItem copyCellsMenu = new MenuItem("&Copy", new EventHandler(this.OnMenuCopy));
			MenuItem cutCellsMenu = new MenuItem("Cu&t", new EventHandler(this.OnMenuCut));
			MenuItem pasteCellsMenu = getPasteMenuItem();
		
			MenuItem copyAsTextMenu = new MenuItem("Copy As &Text", new EventHandler(this.OnMenuCopyAsText));
			MenuItem copyAsDDELinkMenu = new MenuItem("Copy As &DDE Link", new EventHandler(this.OnMenuCopyAsDDELink));
			MenuItem copyAsDDELinkWthHeadersMenu = new MenuItem("Copy As DDE Link With &Headers", new EventHandler(this.OnMenuCopyAsDDELinkWithHeaders));
			MenuItem deleteMenu = new MenuItem("Delete", new EventHandler(this.OnDeleteSymbols));

			//if cells are not selected - disable operations with cells
			if (myQuotesGridDisplayControl.SelectedSymbols.Length == 0)
			{	
				copyCellsMenu.Enabled = false;
				cutCellsMenu.Enabled = false;
				copyAsTextMenu.Enabled = false;
				copyAsDDELinkMenu.Enabled = false;
				copyAsDDELinkWthHeadersMenu.Enabled = false;
				deleteMenu.Enabled = false;
			}

			return new MenuItem[]
					{
						insertSymbolsMenu,
						new MenuItem("-"),
						selectAllMenu,
						new MenuItem("-"),
						copyCellsMenu, cutCellsMenu, pasteCellsMenu,
						new MenuItem("-"),
						copyAsTextMenu, copyAsDDELinkMenu, copyAsDDELinkWthHeadersMenu,
						new MenuItem("-"),
						deleteMenu
					};

		}
		#endregion

		#region Popup menu contents

		/// <summary>
		/// Builds the grid's context menu. With an empty selection it offers insert, View and a
		/// reduced Edit menu; with a selection it adds Copy, Cut, Delete and the text and DDE
		/// copies, plus symbol-specific entries from PopUpMenuManager for one cell or for several
		/// symbols. Form-wide items and Display Settings always end the menu.
		/// </summary>
		private MenuItem[] GetPopupMenuItems(bool isEmptySelection)
		{
			MenuItem insertSymbolsMenu = new MenuItem("Insert Symbols", new EventHandler(this.OnInsertSymbols));

			MenuItem selectAllMenu = new MenuItem("Select All", new EventHandler(this.OnSelectAll));
			if ( (myDataSource.MinColumnIndex > myDataSource.MaxColumnIndex)
				|| (myDataSource.MinRowIndex > myDataSource.MaxRowIndex) )
				selectAllMenu.Enabled = false;

			MenuItem settingsMenu = new MenuItem("Display Settings...", new EventHandler(this.OnMenuProperties));

			MenuItem showScrollbarsMenu = new MenuItem("Scrollbars", new EventHandler(this.OnMenuScrollbars));
			showScrollbarsMenu.Checked = myQuotesGridDisplayControl.ShowScrollBars;

			MenuItem showCandlestickMenu = new MenuItem("Candlesticks", new EventHandler(this.OnMenuCandlesticks));
			showCandlestickMenu.Checked = myQuotesGridDisplayControl.ShowCandleSticks;

			MenuItem showExpandedNamesMenu = new MenuItem("Show Expanded Names", new EventHandler(OnMenuExpandedNames));
			showExpandedNamesMenu.Checked = myDataSource.ShowExpandedSymbolNames;

			MenuItem[] formMenuItems = AvalancheFormMenuItems.Get(this);

			ArrayList items = new ArrayList();

			MenuItem viewMenu = new MenuItem("View");
			viewMenu.MenuItems.AddRange(
				new MenuItem[]
				{
					showScrollbarsMenu,
					showCandlestickMenu,
					showExpandedNamesMenu
				}
				);

			MenuItem editMenu = new MenuItem("Edit");
			if (isEmptySelection)
			{
				editMenu.MenuItems.AddRange(
					new MenuItem[]
					{
						selectAllMenu,
						new MenuItem("-"),
						getPasteMenuItem()
					}
					);

				items.AddRange(
					new MenuItem[]
					{
						insertSymbolsMenu,
						new MenuItem("-"),
						viewMenu,
						editMenu
					}
					);
			}
			else
			{
				editMenu.MenuItems.AddRange(
					new MenuItem[]
					{
						selectAllMenu,
						new MenuItem("-"),
						new MenuItem("Copy", new EventHandler(this.OnMenuCopy)),
						new MenuItem("Cu&t", new EventHandler(this.OnMenuCut)),
						getPasteMenuItem(),
						new MenuItem("Delete", new EventHandler(this.OnDeleteSymbols)),
						new MenuItem("-"),
						new MenuItem("Copy As Text", new EventHandler(this.OnMenuCopyAsText)),
						new MenuItem("Copy As DDE Link", new EventHandler(this.OnMenuCopyAsDDELink)),
						new MenuItem("Copy As DDE Link With Headers", new EventHandler(this.OnMenuCopyAsDDELinkWithHeaders))
					}
					);

				items.Add(insertSymbolsMenu);
				items.Add(new MenuItem("-"));

				// The symbol-specific entries depend on the cell's data source, so a single valid
				// cell is examined case by case, while any other count gets the multi-symbol
				// entries.
				QGridCellDataSource[] cells = myQuotesGridDisplayControl.SelectedCells;
				if (cells.Length == 1)
				{
					QGridCellDataSource dataSource = cells[0];
					if (dataSource.IsValid())
					{
						// Every Get* call here hands back a counted reference, so each branch
						// below ends with a matching DecrementRefCount.
						RecordDataSource recordDataSource = dataSource.GetRecordDataSource();

						string symbolName = dataSource.SymbolName;
						string ergName = dataSource.ErgonomicName;

						// A cell bound directly to a symbol uses the cell's own name and the
						// cell's future flag.
						if (recordDataSource is SymbolBoundRecordDataSource)
						{
							items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingle(QuotesGridTemplate.Instance,
								symbolName, dataSource.IsFuture, ergName));
						} // SBRDS
						else if (recordDataSource is ChartDataSourceBasedRecordDataSource)
						{
							ChartDataSource chartDataSource = ((ChartDataSourceBasedRecordDataSource)recordDataSource).GetChartDataSource();
							// Chart-based cells switch to the chart source's technical name;
							// aggregation-specific sources may then replace it with the inner name
							// of a modifier source, reached either directly or through an
							// expression.
							symbolName = chartDataSource.GetName(KindOfName.Technical);

							if (chartDataSource.IsAggregationSpecific())
							{
								if (chartDataSource is ExpressionChartDataSource)
								{
									ExpressionChartDataSource expr = (ExpressionChartDataSource)chartDataSource;
									ChartDataSource inner = expr.GetInnerDataSource();
									if (inner is ModifierChartDataSource)
									{
										ModifierChartDataSource mod = (ModifierChartDataSource)inner;

										symbolName = mod.GetInnerName();
									} // M
									inner.DecrementRefCount();
								} // E
								else if (chartDataSource is ModifierChartDataSource)
								{
									ModifierChartDataSource mod = (ModifierChartDataSource)chartDataSource;

									symbolName = mod.GetInnerName();
								} // M
								TimeSeries timeSeries = chartDataSource.GetTimeSeries();
								Aggregation aggregation = timeSeries.GetAggregation();
								// Sparse aggregations pass the aggregation to the menu builder;
								// the other branch calls the overloads that take only the name.
								if (aggregation.AggregationType == AggregationType.Sparse) // TICK
								{
									if (chartDataSource.IsWithDefaultField())
										items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(QuotesGridTemplate.Instance,
											symbolName, aggregation));
									else
										items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(QuotesGridTemplate.Instance,
											symbolName, aggregation));
								} // S
								else
								{
									if (chartDataSource.IsWithDefaultField())
										items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(QuotesGridTemplate.Instance,
											symbolName));
									else
										items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(QuotesGridTemplate.Instance,
											symbolName));
								} // not S
								timeSeries.DecrementRefCount();
							} // ASP
							else
							{
								items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(QuotesGridTemplate.Instance,
									symbolName));
							} // not ASP
							chartDataSource.DecrementRefCount();
						} // DBRDS
						else
						{
							items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(QuotesGridTemplate.Instance,
								symbolName));
						} // not SBRDS not DBRDS

						recordDataSource.DecrementRefCount();
					}
				}
				else
				{
					items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForMulti(QuotesGridTemplate.Instance, myQuotesGridDisplayControl.SelectedSymbols));
				}

				// Adds a separator only when the list does not already end with one, so symbol
				// entries are kept apart from View and Edit without a double separator.
				if (items.Count > 0 && ((MenuItem)items[items.Count-1]).Text != "-")
					items.Add(new MenuItem("-"));

				items.Add(viewMenu);
				items.Add(editMenu);
			}

			if (formMenuItems.Length > 0)
			{
				items.Add(new MenuItem("-"));
				items.AddRange(formMenuItems);
			}
			items.Add(new MenuItem("-"));
			items.Add(settingsMenu);

			return (MenuItem[])items.ToArray(typeof(MenuItem));
		}
		#endregion

		#region Cell's context menu actions

		#region Copy & Cut

		/// <summary>
		/// Copies the selected cells to the clipboard in both the grid block format and the symbol
		/// list format. A clipboard failure shows the data-exchange dialog, and any other exception
		/// goes to the crash reporter.
		/// </summary>
		private void OnMenuCopy(object sender, EventArgs e)
		{
			QGridCellDataSource[] cells = myQuotesGridDisplayControl.SelectedCells;

			if (cells.Length == 0)
				return;

			IDataObject dobj = prepareDataTransferObject(cells);

			try
			{
				ClipboardWrapper.SetDataObject(dobj, true);
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(this);
			}
			catch (System.Exception exc)
			{
				CrashReporter.Instance.ProblemReport(exc);
			}
		}

		/// <summary>
		/// Cut puts the cells on the clipboard first and clears them only if that succeeded,
		/// because an exception skips the ClearSymbolsAction.
		/// </summary>
		private void OnMenuCut(object sender, EventArgs e)
		{
			QGridCellDataSource[] cells = myQuotesGridDisplayControl.SelectedCells;

			if (cells.Length == 0)
				return;

			IDataObject dataObject = prepareDataTransferObject(cells);

			try
			{
				ClipboardWrapper.SetDataObject(dataObject, true);

				//delete cells
				UndoBuffer.Get.Execute(new ClearSymbolsAction(myDataSource, myQuotesGridDisplayControl.SelectedCells));
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(this);
			}
			catch (System.Exception exc)
			{
				CrashReporter.Instance.ProblemReport(exc);
			}
		}

		#endregion

		#region Copying as text
		/// <summary>
		/// Writes the selection as tab-separated text. Each grid row becomes six text lines (name,
		/// open, high, low, last, delta) and each line has one field per column, so a 2 x 3
		/// selection gives 12 lines of 3 fields; empty cells leave blank fields and no tab follows
		/// the last column.
		/// </summary>
		private void OnMenuCopyAsText(object sender, EventArgs e)
		{
			StringBuilder buffer = new StringBuilder();
			Rectangle selectedRectangle = myQuotesGridDisplayControl.SelectedRectangle;

			for (int row=selectedRectangle.Y; row < selectedRectangle.Y + selectedRectangle.Height; row++)
			{
				for (int linenumber = 0; linenumber < 6; linenumber++)
				{
					for (int col=selectedRectangle.X; col < selectedRectangle.X + selectedRectangle.Width; col++)
					{
	
						if (myDataSource[row, col] != null)
						{
							switch (linenumber)
							{
								case 0:
									buffer.Append(myDataSource[row, col].ErgonomicName);   break;
								case 1:
									buffer.Append(myDataSource[row, col].StrOpen);         break;
								case 2:
									buffer.Append(myDataSource[row, col].StrHigh);         break;
								case 3:
									buffer.Append(myDataSource[row, col].StrLow);          break;
								case 4:
									buffer.Append(myDataSource[row, col].StrLast);         break;
								case 5:
									buffer.Append(myDataSource[row, col].StrDelta);        break;
							}
						}

						if (col != selectedRectangle.X + selectedRectangle.Width-1) 
							buffer.Append("\t");

					}
					buffer.Append("\r\n");
				}
			}

			string dataObject = buffer.ToString();

			try
			{
				ClipboardWrapper.SetDataObject(dataObject, true);
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(this);
			}
			catch (Exception exc)
			{
				CrashReporter.Instance.ProblemReport(exc);
			}
		}

		private void OnMenuCopyAsDDELink(object sender, EventArgs e)
		{
			CopyAsDDELink(false);
		}

		private void OnMenuCopyAsDDELinkWithHeaders(object sender, EventArgs e)
		{
			CopyAsDDELink(true);
		}

		/// <summary>
		/// Thin wrapper so every item in the links below goes through DDEItemEncoder the same way.
		/// </summary>
		private string ddeEncode(string ddeItem)
		{
			return DDEItemEncoder.Encode(ddeItem);
		}

		/// <summary>
		/// Writes the selection as spreadsheet DDE formulas in the same six-lines-per-row layout as
		/// Copy As Text, with an optional header in front of each line. Expression cells use "txt"
		/// and "rec" items built from the name; other cells use "sen" for the name and "fld" items
		/// such as the name followed by ".Open", each wrapped as =FSDDE|Quote!'…'.
		/// </summary>
		private void CopyAsDDELink(bool withHeaders)
		{
			string Quote = "=FSDDE|Quote!'";
			string DDELink = "'";
			string[] headers = new string[] {"Symbol", "O", "H", "L", "T", "Δ"};

			StringBuilder buffer = new StringBuilder();
			Rectangle selectedRectangle = myQuotesGridDisplayControl.SelectedRectangle;

			//for each row in selection
			for (int row=selectedRectangle.Y; row < selectedRectangle.Y + selectedRectangle.Height; row++)
			{
				for (int lineNumber = 0; lineNumber < 6; lineNumber++)
				{
					//if need - add header
					if (withHeaders == true) 
						buffer.Append(headers[lineNumber] + ":\t");

					for (int col=selectedRectangle.X; col < selectedRectangle.X + selectedRectangle.Width; col++)
					{
	
						if (myDataSource[row, col] != null)
						{
							//FSDDE with optimized dde links
							if (myDataSource[row, col].IsExpression) // Text
							{
								switch (lineNumber)
								{
									case 0:
										buffer.Append(Quote + "txt" + ":" + ddeEncode(myDataSource[row, col].SymbolName) + DDELink);   break;
									case 1:
										buffer.Append(Quote + "rec" + ":" + "=(" + ddeEncode(myDataSource[row, col].SymbolName.Substring(1)) + ").Open'");         break;
									case 2:
										buffer.Append(Quote + "rec" + ":" + "=(" + ddeEncode(myDataSource[row, col].SymbolName.Substring(1)) + ").High'");         break;
									case 3:
										buffer.Append(Quote + "rec" + ":" + "=(" + ddeEncode(myDataSource[row, col].SymbolName.Substring(1)) + ").Low'");         break;
									case 4:
										buffer.Append(Quote + "rec" + ":" + ddeEncode(myDataSource[row, col].SymbolName)      + DDELink);     break;
									case 5:
										buffer.Append(Quote + "rec" + ":" + "=(" + ddeEncode(myDataSource[row, col].SymbolName.Substring(1)) + ").Change'");             break;
								}
							} // Text
							else
							{
								buffer.Append(Quote);
								switch (lineNumber)
								{
									case 0:
										buffer.Append("sen" + ":" + ddeEncode(myDataSource[row, col].SymbolName));   break;
									case 1:
										buffer.Append("fld" + ":" + ddeEncode(myDataSource[row, col].SymbolName) + ".Open"); break;
									case 2:
										buffer.Append("fld" + ":" + ddeEncode(myDataSource[row, col].SymbolName) + ".High"); break;
									case 3:
										buffer.Append("fld" + ":" + ddeEncode(myDataSource[row, col].SymbolName) + ".Low"); break;
									case 4:
										buffer.Append("fld" + ":" + ddeEncode(myDataSource[row, col].SymbolName) + ".Last"); break;
									case 5:
										buffer.Append("fld" + ":" + ddeEncode(myDataSource[row, col].SymbolName) + ".Change"); break;
								}
								buffer.Append(DDELink);
							}
						} // not null

						if (col != selectedRectangle.X + selectedRectangle.Width-1) 
							buffer.Append("\t");

					} // col

					buffer.Append("\r\n");
				} // line
			} // row

			string dataObject = buffer.ToString();

			//copy symbols to clipboard
			try
			{
				ClipboardWrapper.SetDataObject(dataObject, true);
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(this);
			}
			catch (System.Exception exc)
			{
				CrashReporter.Instance.ProblemReport(exc);
			}
		}
		#endregion
		#region Paste
		/// <summary>
		/// Pastes the clipboard at the current cell. The menu text minus its leading "&amp;"
		/// becomes the undo name, so "&amp;Paste Symbols" is recorded as "Paste Symbols", and the
		/// inserts and selection change are grouped into one composite action.
		/// </summary>
		private void OnMenuPaste(object sender, EventArgs e)
		{
			try
			{
				IDataObject dataObject = ClipboardWrapper.GetDataObject();

				string name = ((MenuItem)sender).Text;
				if (name.StartsWith("&"))
				{
					name = name.Substring(1);
				}

				UndoBuffer.Get.BeginCompositeAction(name);
				// isDrop is false, so the same-grid drag shortcut in executeDropOrPaste is skipped
				// and the symbols are inserted immediately.
				executeDropOrPaste(dataObject, myQuotesGridDisplayControl.CurrentPos, false);
				UndoBuffer.Get.EndCompositeAction();
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(this);
			}
		}


		#endregion
		#endregion
		#endregion

		#region Action methods for menu & toolbox

		/// <summary>
		/// Each toggle passes the opposite of the state currently shown, so it flips the setting
		/// and its undo flips it back.
		/// </summary>
		private void OnMenuCandlesticks(object sender, EventArgs e)
		{
			UndoBuffer.Get.Execute(new ToggleCandlesticksAction(this, !(myQuotesGridDisplayControl.ShowCandleSticks)));
		}

		private void OnMenuScrollbars(object sender, EventArgs e)
		{
			UndoBuffer.Get.Execute(new ToggleScrollbarsAction(this, !(myQuotesGridDisplayControl.ShowScrollBars)));
        }

		private void OnMenuExpandedNames(object sender, EventArgs e)
		{
			UndoBuffer.Get.Execute(new ToggleExpandedNamesAction(this, !(myDataSource.ShowExpandedSymbolNames)));
        }

		/// <summary>
		/// Opens the settings dialog on the current properties. Changes come back through
		/// OnApplyPropertiesToHandler, not through this method.
		/// </summary>
		private void OnMenuProperties(object sender, EventArgs e)
		{
			using (QuotesGridPropertiesDialog dialog = new QuotesGridPropertiesDialog(this))
			{
				dialog.ApplyTo = new QuotesGridPropertiesDialog.ApplyToHandler(this.OnApplyPropertiesToHandler);

				myProps.Clone();//memento

				dialog.setData(myProps);
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// Applies new settings to every quotes-grid form in the environment whose properties
		/// differ, and optionally to the defaults for new windows, all in one composite undo
		/// action. The action name tells whether the defaults, the open windows or both changed,
		/// and nothing is executed when no form and no default differs.
		/// </summary>
		private void OnApplyPropertiesToHandler(AvalancheEnvironmentForms env, SQuotesGridProperties newcp, bool isChangeDefaultChecked)
		{
			CompositeAction winAction = new CompositeAction("");
			bool windStatus = false;
			bool defStatus = false;
			foreach(AvalancheForm form in env.FormSet)
			{
				if(form is QuotesGridForm)
				{
					QuotesGridForm quotesGridForm = form as QuotesGridForm;
					SQuotesGridProperties QGdef = quotesGridForm.FormProperties;

					// Each form gets its own ChangeFormDisplaySettingsAction, so undo restores
					// each form's own earlier settings even if they differed from one another.
					if(!newcp.Equals(QGdef))
					{
					
						UserAction formAction = new ChangeFormDisplaySettingsAction(quotesGridForm, newcp);
						winAction.AddUserAction(formAction);
						windStatus = true;
					}
				}
			}//foreach

			if (isChangeDefaultChecked)
			{
				if (!newcp.Equals(QuotesGridTemplate.DefaultFormProperties))
				{
					UserAction defAction = new QuotesGridTemplate.ChangeDefaultPropertiesForNewWindows(newcp);
					winAction.AddUserAction(defAction);
					defStatus = true;
				}
			}
			
			if (winAction.ActionCount > 0)
			{
				if (defStatus == true)
				{
					if (windStatus == true)
						winAction.SetActionName("Change Default and Display Settings For " + env.AvalancheEnvironmentName);
					else
						winAction.SetActionName("Change Default Quotes Grid Display Settings");
				}
				else
				{
					if (windStatus == true)
						winAction.SetActionName("Change Display Settings For " + env.AvalancheEnvironmentName);
				}
				UndoBuffer.Get.Execute(winAction);
			}
		}

		#endregion

		#region IPrintable Members

		public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
		{
			return true;
		}

		public void CreateSnapshot(WSPrintFlags wsPrintFlags)
		{
		}

		public void DropSnapshot()
		{
		}

		public void BeginPrint(WSPrintEventArgs e)
		{
		}

		/// <summary>
		/// Prints a single page of cells starting at the grid's scroll origin. Only the occupied
		/// top-left extent within the page range is printed, and the job is cancelled when the page
		/// fits no cell, when no cell in range is occupied, or when the user cancels the wait for
		/// cells that are still downloading.
		/// </summary>
		public void PrintPage(WSPrintPageEventArgs e)
		{
			e.HasMorePages = false;

			CalculatePrintCellSizes(e.Graphics);

			// Zero in either dimension means the margins cannot hold even one cell plus the header
			// column.
			Size pageCellRange = CalculatePageCellRange(e.MarginBounds.Width, e.MarginBounds.Height);
			if (pageCellRange.Width == 0 || pageCellRange.Height == 0)
			{
				e.Cancel = true;
				return;
			}

			Point origin = AdjustedOrigin(pageCellRange);

			ArrayList cells = new ArrayList();
			Size cellsToPrint = new Size(0, 0);
			// cellsToPrint grows to the farthest occupied row and column, so empty trailing rows
			// and columns are not drawn while gaps inside the extent are.
			for (int row=0; row<pageCellRange.Height; row++)
			{
				for (int col=0; col<pageCellRange.Width; col++)
				{
					if (myDataSource[origin.Y + row, origin.X + col] != null)
					{
						if (cellsToPrint.Height < row+1)
							cellsToPrint.Height = row+1;
						if (cellsToPrint.Width < col+1)
							cellsToPrint.Width = col+1;
						cells.Add(myDataSource[origin.Y + row, origin.X + col]);

						string str = myDataSource[origin.Y + row, origin.X + col].StrLast;
					}
				}
			}
			if (cells.Count == 0)
			{
				e.Cancel = true;
				return;
			}

			ArrayList downloading = new ArrayList();
			foreach (QGridCellDataSource dataSource in cells)
			{
				// cells - are already recalculated
				if (dataSource.StatusCode == StatusCode.Downloading)
				{
					downloading.Add(dataSource);
				}
			}
			// A modal progress dialog lists only the cells still downloading; printing continues
			// only if it is not cancelled.
			if (downloading.Count != 0)
			{
				using (QuotesGridDownloadProgress dlgProgress = new QuotesGridDownloadProgress(
					(QGridCellDataSource[])downloading.ToArray(typeof(QGridCellDataSource))))
				{
					// Show the dialog box as a modal dialog and determine if DialogResult = OK.
					if (dlgProgress.ShowDialog(this) == DialogResult.Cancel)
					{
						e.Cancel = true;
						return;
					}
				}
			}

			// Colour pages use the configured colours; other pages use black text, grey grid lines
			// and white/grey candles.
			if (e.PageSettings.Color)
			{
				myPrintTextBrush = new SolidBrush(myProps.TextColor);
				myPrintGridPen = new Pen(myProps.GridLinesColor);
				if (myProps.ShowCandlesticks != false)
				{
					myPrintPositiveCandleBrush = new SolidBrush(myProps.CandlestickPositiveColor);
					myPrintNegativeCandleBrush = new SolidBrush(myProps.CandlestickNegativeColor);
					myPrintCandleOutlinePen = new Pen(myProps.CandlestickOutlineColor);
				}
				myPrintMovingUpBrush = new SolidBrush(myProps.MovingUpColor);
				myPrintMovingDownBrush = new SolidBrush(myProps.MovingDownColor);
				myPrintMovingZeroBrush = new SolidBrush(myProps.MovingZeroColor);
			}
			else
			{
				myPrintTextBrush = new SolidBrush(Color.Black);
				myPrintGridPen = new Pen(Color.Gray);
				if (myProps.ShowCandlesticks != false)
				{
					myPrintPositiveCandleBrush = new SolidBrush(Color.White);
					myPrintNegativeCandleBrush = new SolidBrush(Color.Gray);
					myPrintCandleOutlinePen = new Pen(Color.Black);
				}
				myPrintMovingUpBrush = new SolidBrush(Color.Black);
				myPrintMovingDownBrush = new SolidBrush(Color.Black);
				myPrintMovingZeroBrush = new SolidBrush(Color.Black);
			}

			// Only the outer top and left edges are drawn here; every header and data cell draws
			// its own bottom and right edges.
			e.Graphics.DrawLine(myPrintGridPen, e.MarginBounds.Left, e.MarginBounds.Top,
				e.MarginBounds.Left + myPrintHeaderWidth + cellsToPrint.Width * myPrintCellWidth, e.MarginBounds.Top);
			e.Graphics.DrawLine(myPrintGridPen, e.MarginBounds.Left, e.MarginBounds.Top,
				e.MarginBounds.Left, e.MarginBounds.Top + cellsToPrint.Height * myPrintCellHeight);

			for (int row=0; row<cellsToPrint.Height; row++)
			{
				PrintHeaderCell(e.Graphics,
					e.MarginBounds.Left + 1, e.MarginBounds.Top + row * myPrintCellHeight + 1);

				for (int col=0; col<cellsToPrint.Width; col++)
				{
					PrintCell(e.Graphics,
						e.MarginBounds.Left + myPrintHeaderWidth + col * myPrintCellWidth + 1,
						e.MarginBounds.Top + row * myPrintCellHeight + 1,
						myDataSource[origin.Y + row, origin.X + col]);
				}
			}

			// Candle objects exist only when candlesticks are shown, so they are disposed under
			// the same test they were created under.
			myPrintTextBrush.Dispose();
			myPrintGridPen.Dispose();
			if (myProps.ShowCandlesticks != false)
			{
				myPrintPositiveCandleBrush.Dispose();
				myPrintNegativeCandleBrush.Dispose();
				myPrintCandleOutlinePen.Dispose();
			}
			myPrintMovingUpBrush.Dispose();
			myPrintMovingDownBrush.Dispose();
			myPrintMovingZeroBrush.Dispose();

			myPrintTextBrush = null;
			myPrintGridPen = null;
			myPrintPositiveCandleBrush = null;
			myPrintNegativeCandleBrush = null;
			myPrintCandleOutlinePen = null;
			myPrintMovingUpBrush = null;
			myPrintMovingDownBrush = null;
			myPrintMovingZeroBrush = null;
		}

		public void EndPrint(WSPrintEventArgs e)
		{
		}

		/// <summary>
		/// Sizes cells from the text font. If "HHHHH.HH" measures 60 x 14 and "H" is 9 wide, a line
		/// is 14, a cell is 6*14+4 = 88 high and 60+13+4 = 77 wide with candlesticks (13 being
		/// 9+4), and the header column is 14 wide.
		/// </summary>
		private void CalculatePrintCellSizes(Graphics g)
		{
			Size stringSize = g.MeasureString("HHHHH.HH", myProps.TextFont).ToSize();
			myPrintLineHeight = stringSize.Height;
			myPrintCellHeight = 6 * myPrintLineHeight + 4;
			myPrintCandleStickWidth = g.MeasureString("H", myProps.TextFont).ToSize().Width + 4;
			myPrintCellWidth = stringSize.Width + (myProps.ShowCandlesticks ? myPrintCandleStickWidth : 0) + 4;
			myPrintHeaderWidth = g.MeasureString("H", myProps.TextFont).ToSize().Width + 5;
		}

		/// <summary>
		/// Whole cells that fit after the header column. With the sizes above, a 650 x 900 margin
		/// area gives (650-14)/77 = 8 columns and 900/88 = 10 rows.
		/// </summary>
		private Size CalculatePageCellRange(int pageWidth, int pageHeight)
		{
			return new Size((pageWidth - myPrintHeaderWidth) / myPrintCellWidth, pageHeight / myPrintCellHeight); ;
		}

		/// <summary>
		/// Starts from the control's scroll origin and pulls it back when the page range would run
		/// past the grid's maximum cell counts, then floors both coordinates at zero.
		/// </summary>
		private Point AdjustedOrigin(Size cellRange)
		{
			Point origin = myQuotesGridDisplayControl.Origin;
			if (origin.X + cellRange.Width > QuotesGridDisplayControl.MAX_CELLS_X)
				origin.X = QuotesGridDisplayControl.MAX_CELLS_X - cellRange.Width + 1;
			if (origin.Y + cellRange.Height > QuotesGridDisplayControl.MAX_CELLS_Y)
				origin.Y = QuotesGridDisplayControl.MAX_CELLS_Y - cellRange.Height + 1;
			if (origin.X < 0)
				origin.X = 0;
			if (origin.Y < 0)
				origin.Y = 0;
			return origin;
		}

		/// <summary>
		/// Draws the row labels for one grid row. They start one line down so they line up with the
		/// price lines of the data cells, whose first line holds the symbol name.
		/// </summary>
		private void PrintHeaderCell(Graphics g, int xc, int yc)
		{
			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Center;

			Rectangle textBox = new Rectangle(xc + 2,
				yc + myPrintLineHeight + 2, myPrintHeaderWidth - 4, myPrintLineHeight);

			g.DrawString("O", myProps.TextFont, myPrintTextBrush, textBox, stringFormat);

			textBox.Offset(0, myPrintLineHeight);
			g.DrawString("H", myProps.TextFont, myPrintTextBrush, textBox, stringFormat);
			textBox.Offset(0, myPrintLineHeight);
			g.DrawString("L", myProps.TextFont, myPrintTextBrush, textBox, stringFormat);
			textBox.Offset(0, myPrintLineHeight);
			g.DrawString("T", myProps.TextFont, myPrintTextBrush, textBox, stringFormat);
			textBox.Offset(0, myPrintLineHeight);
			g.DrawString("Δ:", myProps.TextFont, myPrintTextBrush, textBox, stringFormat);

			g.DrawLine(myPrintGridPen, 
				xc, yc + myPrintCellHeight - 1, xc + myPrintHeaderWidth - 1, yc + myPrintCellHeight - 1);
			g.DrawLine(myPrintGridPen, 
				xc + myPrintHeaderWidth - 1, yc, xc + myPrintHeaderWidth - 1, yc + myPrintCellHeight - 1);
		}

		/// <summary>
		/// Text in a part of the cell that is not set to colour on change uses the plain text
		/// brush; otherwise a falling delta uses the moving-down brush, a rising one the moving-up
		/// brush, and a zero delta the plain text brush.
		/// </summary>
		private Brush GetPrintTextBrush(bool active, PriceDirection deltaDir, PriceDirection lastDir)
		{
			if (active == false)
				return myPrintTextBrush;
			if (deltaDir == PriceDirection.Down)
				return myPrintMovingDownBrush;
			if (deltaDir == PriceDirection.Up)
				return myPrintMovingUpBrush;
			return myPrintTextBrush;
		}

		/// <summary>
		/// Draws one cell: the name, five right-aligned price lines, an error marker, an optional
		/// candlestick, and the cell's bottom and right grid edges. A null cell gets only the
		/// edges.
		/// </summary>
		private void PrintCell(Graphics g, int xc, int yc, QGridCellDataSource cds)
		{
			if (cds != null)
			{
				Price delta = cds.Delta;
				PriceDirection deltaDir;
				// An undefined delta is treated like zero, so the cell keeps its plain colour.
				if (delta == Price.UNDEFINED || (double)delta == 0f)
					deltaDir = PriceDirection.Zero;
				else if ((double)delta > 0f)
					deltaDir = PriceDirection.Up;
				else
					deltaDir = PriceDirection.Down;

				// ColorOnChange chooses which texts are coloured: Symbol colours the name, Last
				// the last price, and WholeCell every line.
				Brush symbolBrush = GetPrintTextBrush(myProps.ColorOnChange == EColorChange.Symbol || myProps.ColorOnChange == EColorChange.WholeCell, deltaDir, cds.LastChange);
				Brush lastBrush = GetPrintTextBrush(myProps.ColorOnChange == EColorChange.Last || myProps.ColorOnChange == EColorChange.WholeCell, deltaDir, cds.LastChange);
				Brush otherBrush = GetPrintTextBrush(myProps.ColorOnChange == EColorChange.WholeCell, deltaDir, cds.LastChange);

				StringFormat stringFormatLeft = new StringFormat();
				stringFormatLeft.Trimming = StringTrimming.EllipsisCharacter;
				StringFormat stringFormatRight = new StringFormat();
				stringFormatRight.Alignment = StringAlignment.Far;

				Rectangle textBox = new Rectangle(xc + 2,
					yc + 2, myPrintCellWidth - 4, myPrintLineHeight);
				// Price lines start one line down and are narrowed by the candle width when
				// candles are shown, so the numbers do not run under the candle.
				Rectangle textBoxA = new Rectangle(xc + 2,
					yc + myPrintLineHeight + 2, (myProps.ShowCandlesticks ? myPrintCellWidth - myPrintCandleStickWidth : myPrintCellWidth) - 4, myPrintLineHeight);

				g.DrawString(cds.ErgonomicName, myProps.TextFont, symbolBrush, textBox, stringFormatLeft);

				g.DrawString(cds.StrOpen, myProps.TextFont, otherBrush, textBoxA, stringFormatRight);
				textBoxA.Offset(0, myPrintLineHeight);
				g.DrawString(cds.StrHigh, myProps.TextFont, otherBrush, textBoxA, stringFormatRight);
				textBoxA.Offset(0, myPrintLineHeight);
				g.DrawString(cds.StrLow, myProps.TextFont, otherBrush, textBoxA, stringFormatRight);
				textBoxA.Offset(0, myPrintLineHeight);
				g.DrawString(cds.StrLast, myProps.TextFont, lastBrush, textBoxA, stringFormatRight);
				textBoxA.Offset(0, myPrintLineHeight);
				g.DrawString(cds.StrDelta, myProps.TextFont, otherBrush, textBoxA, stringFormatRight);

				if (cds.StatusCode == StatusCode.Error)
					g.FillRectangle(Brushes.Red, xc + myPrintCellWidth - 5, yc + 1, 3, 4);

				// A candle is drawn only for an Ok cell whose four prices are defined and
				// consistent, with High the largest and Low the smallest.
				if (myProps.ShowCandlesticks != false && cds.StatusCode == StatusCode.Ok &&
					cds.Open != Price.UNDEFINED && cds.High != Price.UNDEFINED &&
					cds.Low != Price.UNDEFINED && cds.Last != Price.UNDEFINED &&
					(double)cds.High >= (double)cds.Low && (double)cds.High >= (double)cds.Open && (double)cds.High >= (double)cds.Last &&
					(double)cds.Low <= (double)cds.Open && (double)cds.Low <= (double)cds.Last)
				{
					double range = (double)cds.High - (double)cds.Low;
					// When High equals Low there is no height to scale against, so a flat line is
					// drawn 3.5 lines down the cell.
					if (range == 0)
					{
						g.DrawLine(myPrintCandleOutlinePen, xc + myPrintCellWidth - myPrintCandleStickWidth,
							yc + (7 * myPrintLineHeight) / 2, xc + myPrintCellWidth - 5,
							yc + (7 * myPrintLineHeight) / 2);
					}
					else
					{
						g.DrawLine(myPrintCandleOutlinePen, xc + myPrintCellWidth - myPrintCandleStickWidth / 2 - 3,
							yc + (3 * myPrintLineHeight) / 2, xc + myPrintCellWidth - myPrintCandleStickWidth / 2 - 3,
							yc + myPrintCellHeight - myPrintLineHeight / 2);

						// Maps prices into the cell from half a line below the top line to half a
						// line above the bottom. With a line of 10 (cell 64, span 44), Low 10,
						// High 20, Open 12 and Last 18, bottom = 59 - 8 = 51 and top = 59 - 35 =
						// 24, giving a rising body 27 high.
						int range2 = myPrintCellHeight - 2 * myPrintLineHeight;
						int bottom = myPrintCellHeight - myPrintLineHeight / 2 - (int)((Math.Min((double)cds.Open, (double)cds.Last) - (double)cds.Low) / range * range2);
						int top = myPrintCellHeight - myPrintLineHeight / 2 - (int)((Math.Max((double)cds.Open, (double)cds.Last) - (double)cds.Low) / range * range2);

						// When the body rounds to zero height it is drawn as a horizontal line at
						// the open/last level.
						if (bottom != top)
						{
							Rectangle rect = new Rectangle(xc + myPrintCellWidth - myPrintCandleStickWidth,
								yc + top, myPrintCandleStickWidth - 6, bottom - top);
							if ((double)cds.Open > (double)cds.Last)
							{
								g.FillRectangle(myPrintNegativeCandleBrush, rect);
							}
							else
							{
								g.FillRectangle(myPrintPositiveCandleBrush, rect);
							}
							g.DrawRectangle(myPrintCandleOutlinePen, rect);
						}
						else
						{
							g.DrawLine(myPrintCandleOutlinePen, xc + myPrintCellWidth - myPrintCandleStickWidth,
								yc + top, xc + myPrintCellWidth - 5, yc + top);
						}
					}
				}
			}
			g.DrawLine(myPrintGridPen, 
				xc, yc + myPrintCellHeight - 1, xc + myPrintCellWidth - 1, yc + myPrintCellHeight - 1);
			g.DrawLine(myPrintGridPen, 
				xc + myPrintCellWidth - 1, yc, xc + myPrintCellWidth - 1, yc + myPrintCellHeight - 1);
		}

		#endregion IPrintable Members

		#region OLD

		/// <summary>
		/// Replaces the form's settings with a clone of the template defaults and applies them; it
		/// does nothing until the display control exists.
		/// </summary>
		public void ApplyDefaultProperties()
		{
			//set init params from template;
			if(myQuotesGridDisplayControl == null)
				return;

			myProps = QuotesGridTemplate.DefaultFormProperties.Clone();
			ApplyProperties();
		}

		/// <summary>
		/// Copies every display setting from myProps onto the control and the expanded-names flag
		/// onto the data source. Any code that changes myProps must call this to make the change
		/// visible.
		/// </summary>
		private void ApplyProperties()
		{
			Debug.Assert(myQuotesGridDisplayControl != null);
			if(myQuotesGridDisplayControl == null)
				return;

			myQuotesGridDisplayControl.Font = myProps.TextFont;
			myQuotesGridDisplayControl.TextColor = myProps.TextColor;
			myQuotesGridDisplayControl.BackgroundColor = myProps.BackgroundColor;
			myQuotesGridDisplayControl.GridColor = myProps.GridLinesColor;
			myQuotesGridDisplayControl.SelectionBorderColor = myProps.SelectionBorderColor;
			myQuotesGridDisplayControl.SelectionAnchorBorderColor = myProps.SelectionAnchorBorderColor;
			myQuotesGridDisplayControl.SelectionTextColor = myProps.SelectionTextColor;
			myQuotesGridDisplayControl.SelectionBackgroundColor = myProps.SelectionBackgroundColor;
			myQuotesGridDisplayControl.CandleStickOutlineColor = myProps.CandlestickOutlineColor;
			myQuotesGridDisplayControl.PositiveCandleColor = myProps.CandlestickPositiveColor;
			myQuotesGridDisplayControl.NegativeCandleColor = myProps.CandlestickNegativeColor;
			myQuotesGridDisplayControl.MovingUpColor = myProps.MovingUpColor;
			myQuotesGridDisplayControl.MovingZeroColor = myProps.MovingZeroColor;
			myQuotesGridDisplayControl.MovingDownColor = myProps.MovingDownColor;
			myQuotesGridDisplayControl.ShowCandleSticks = myProps.ShowCandlesticks;
			myQuotesGridDisplayControl.ShowScrollBars = myProps.ShowScrollbars;
			myQuotesGridDisplayControl.ColorOnChange = myProps.ColorOnChange;
			myQuotesGridDisplayControl.FlashOnChange = myProps.FlashOnChange;
			myQuotesGridDisplayControl.NewHLOnChange = myProps.NewHLOnChange;
			
			myDataSource.ShowExpandedSymbolNames = myProps.ShowExpandedNames;
		}

		/// <summary>
		/// Passes focus straight through to the grid control.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			if(myQuotesGridDisplayControl != null)
				myQuotesGridDisplayControl.Focus();
		}
		#endregion

		#region IToolbarSource Members

		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myProxies;
		}

		#endregion

		#region IQGSystemDNDHandler Members

		/// <summary>
		/// Accepts a grid block with copy or move and a symbol list with copy only, limited to what
		/// the source allows. It gives the control the dragged symbols to show and returns false
		/// for any other data.
		/// </summary>
		public bool OnSystemDragEnter(DragEventArgs args)
		{
			args.Effect = DragDropEffects.None;

			if(args.Data.GetDataPresent(DEFormats.DEQuotesGridBlockFormat))
			{
				DEQuotesGridBlock block = (DEQuotesGridBlock)args.Data.GetData(DEFormats.DEQuotesGridBlockFormat);
				myQuotesGridDisplayControl.DNDSymbols =  (string[])block;
				args.Effect = args.AllowedEffect & (DragDropEffects.Copy | DragDropEffects.Move);
				return true;
			}
			else if(args.Data.GetDataPresent(DEFormats.DESymbolFormat))
			{				
				DESymbols symbols = (DESymbols)args.Data.GetData(DEFormats.DESymbolFormat);
				myQuotesGridDisplayControl.DNDSymbols =  symbols.GetRecordExpressions();
				args.Effect = args.AllowedEffect & DragDropEffects.Copy;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Drag-over repeats the enter checks, so the effect and the preview stay current on every
		/// move.
		/// </summary>
		public bool OnSystemDragOver(DragEventArgs args)
		{
			return OnSystemDragEnter(args);
		}

		/// <summary>
		/// Turns a cell into symbol info for data exchange, using the same source-type cases as the
		/// context menu and releasing each counted reference it obtains. Invalid cells and cells
		/// without a record source give null.
		/// </summary>
		DESymbolInfo ConvertCellSourceToSymbolInfo(QGridCellDataSource dataSource)
		{
			if (dataSource.IsValid())
			{
				RecordDataSource recordDataSource = dataSource.GetRecordDataSource();

				if (recordDataSource == null)
					return null;
				string symbolName = dataSource.SymbolName;

				if (recordDataSource is SymbolBoundRecordDataSource)
				{
					recordDataSource.DecrementRefCount();
					// For symbol-bound cells all three names are the cell's symbol name.
					return new DESymbolInfo(symbolName, symbolName, symbolName);
				}

				DESymbolInfo info;
				if (recordDataSource is ChartDataSourceBasedRecordDataSource)
				{
					ChartDataSource chartDataSource = ((ChartDataSourceBasedRecordDataSource)recordDataSource).GetChartDataSource();
					symbolName = chartDataSource.GetName(KindOfName.Technical);

					if (chartDataSource.IsAggregationSpecific())
					{
						if (chartDataSource is ExpressionChartDataSource)
						{
							ExpressionChartDataSource expr = (ExpressionChartDataSource)chartDataSource;
							ChartDataSource inner = expr.GetInnerDataSource();
							if (inner is ModifierChartDataSource)
							{
								ModifierChartDataSource mod = (ModifierChartDataSource)inner;

								symbolName = mod.GetInnerName();
							} // M
							inner.DecrementRefCount();
						} // E
						else if (chartDataSource is ModifierChartDataSource)
						{
							ModifierChartDataSource mod = (ModifierChartDataSource)chartDataSource;

							symbolName = mod.GetInnerName();
						} // M
						// Aggregation-specific sources keep the cell's own name as the second
						// value and use the resolved inner or technical name as the third.
						info = new DESymbolInfo(null, dataSource.SymbolName, symbolName);
					} // ASP
					else
					{
						info = new DESymbolInfo(null, symbolName, symbolName);
					}
					chartDataSource.DecrementRefCount();
				} // DBRDS
				else
				{
					info = new DESymbolInfo(null, symbolName, symbolName);
				} // not SBRDS not DBRDS

				recordDataSource.DecrementRefCount();
				return info;
			}
			return null;
		}

		/// <summary>
		/// Packs the given cells into a data object holding both a relative grid block and a symbol
		/// list. The caller must pass at least one cell, since the first element seeds the bounds.
		/// </summary>
		private DataObject prepareDataTransferObject(QGridCellDataSource[] srcs)
		{
			DESymbols symbols = new DESymbols();

			//find min row and min col
			Point topleft = new Point(srcs[0].Column, srcs[0].Row);
			Point bottomright = topleft;
			for (int i=0; i<srcs.Length; i++)
			{
				if (topleft.X > srcs[i].Column)
					topleft.X = srcs[i].Column;
				if (topleft.Y > srcs[i].Row)
					topleft.Y = srcs[i].Row;
				if (bottomright.X < srcs[i].Column)
					bottomright.X = srcs[i].Column;
				if (bottomright.Y < srcs[i].Row)
					bottomright.Y = srcs[i].Row;
			}

			ArrayList symbolCells = new ArrayList();
			for (int i=0; i<srcs.Length; i++)
			{
				DESymbolInfo info = ConvertCellSourceToSymbolInfo(srcs[i]);
				// Cells that give no symbol info are left out of both formats, but they still
				// count toward the block's bounds.
				if (info != null)
				{
					symbols.Add(info);
					symbolCells.Add(new DEQuotesGridCellInfo(
						srcs[i].SymbolName, srcs[i].Row - topleft.Y, srcs[i].Column - topleft.X));
				}
			}

			DEQuotesGridBlock block = new DEQuotesGridBlock(
				(DEQuotesGridCellInfo[])symbolCells.ToArray(typeof(DEQuotesGridCellInfo)),
				bottomright.X - topleft.X + 1, bottomright.Y - topleft.Y + 1);

			DataObject transferPackage = new DataObject(DEFormats.DEQuotesGridBlockFormat, block);
			transferPackage.SetData(DEFormats.DESymbolFormat, symbols);
			return transferPackage;
		}

		/// <summary>
		/// Runs a drag from the selection inside one composite undo action. If the drop lands on
		/// this grid, executeDropOrPaste only records the target, and the insert is done here after
		/// DoSystemDragDrop returns, so the clear and insert form one undo step.
		/// </summary>
		public void OnSystemDragStart(EventArgs e)
		{
			myAmIDropTarget = myAmIDragSource = false;
			QGridCellDataSource[] srcs = myQuotesGridDisplayControl.SelectedCells;
			if (srcs.Length == 0)
				return;

			DataObject transferPackage = prepareDataTransferObject(srcs);

			string actionname = "Drag and Drop";
			UndoBuffer.Get.BeginCompositeAction(actionname);

			myAmIDropTarget = false;
			myAmIDragSource = true;
			// DoSystemDragDrop returns only when the drag ends; the drop handler may set
			// myAmIDropTarget and myDropTargetPos while it runs.
			DragDropEffects dde = myQuotesGridDisplayControl.DoSystemDragDrop(transferPackage, DragDropEffects.Copy | DragDropEffects.Move);

			if (dde == DragDropEffects.Move)
			{
				// A move inside the grid clears the source cells and reinserts the block row by
				// row at the target, between an increment and a decrement of the data source's
				// reference counts, and then selects the moved block.
				if (myAmIDropTarget)
				{
					// We should move cells within grid.
					UndoBuffer.Get.Execute(new IncrementRefCountsAction(myDataSource));

					UndoBuffer.Get.Execute(new ClearSymbolsAction(myDataSource, myQuotesGridDisplayControl.SelectedCells));

					DEQuotesGridBlock block = ((DEQuotesGridBlock)transferPackage.GetData(DEFormats.DEQuotesGridBlockFormat));
					for (int i=0; i<block.Height; i++)
					{
						UndoBuffer.Get.Execute(new InsertSymbolsAction(myDataSource, myDropTargetPos.Y + i, myDropTargetPos.X, block.GetRowSymbols(i)));
					}

					UndoBuffer.Get.Execute(new DecrementRefCountsAction(myDataSource));

					UndoBuffer.Get.Execute(new ChangeSelectionAction(myQuotesGridDisplayControl, 
						new Rectangle(myDropTargetPos, new Size(block.Width, block.Height))));

					actionname = "Move Symbols";
				}
				else
				{
					UndoBuffer.Get.Execute(new ClearSymbolsAction(myDataSource, myQuotesGridDisplayControl.SelectedCells));

					// For a move to another target, the undo name is built from the names that
					// target wrote back into the data object, as executeDropOrPaste does for this
					// grid.
					string target = (string)transferPackage.GetData(DEFormats.DEDropDescriptionFormat);
					actionname = "Move " + (string)transferPackage.GetData(DEFormats.DEWhatDroppedFormat);
					if (target != "Quotes Grid")
						actionname += " from " + "Quotes Grid" + " to " + target;
				}
			}
			else if (dde == DragDropEffects.Copy)
			{
				// A copy inside the grid inserts the block at the target without touching the
				// source; a copy to another target changes nothing here.
				if (myAmIDropTarget)
				{
					DEQuotesGridBlock block = ((DEQuotesGridBlock)transferPackage.GetData(DEFormats.DEQuotesGridBlockFormat));
					for (int i=0; i<block.Height; i++)
					{
						UndoBuffer.Get.Execute(new InsertSymbolsAction(myDataSource, myDropTargetPos.Y + i, myDropTargetPos.X, block.GetRowSymbols(i)));
					}

					UndoBuffer.Get.Execute(new ChangeSelectionAction(myQuotesGridDisplayControl, 
						new Rectangle(myDropTargetPos, new Size(block.Width, block.Height))));

					actionname = "Copy Symbols";
				}
			}
			UndoBuffer.Get.EndCompositeAction(actionname);

			// Both flags are reset so that a later drop from elsewhere is inserted directly.
			myAmIDropTarget = false;
			myAmIDragSource = false;
		}

		/// <summary>
		/// Inserts dropped or pasted data at a cell. A grid block is inserted row by row, which
		/// keeps its shape; a symbol list goes into one row. It then selects the inserted area and
		/// writes an action name, a description of what was dropped and the target name back into
		/// the data object for the drag source's undo name.
		/// </summary>
		public void executeDropOrPaste(IDataObject dobj, Point insertAt, bool isDrop)
		{
			// A drop of this grid's own drag is only recorded; OnSystemDragStart performs it once
			// the drag loop returns.
			if (isDrop && myAmIDragSource)
			{
				myAmIDropTarget = true;
				myDropTargetPos = insertAt;
				return;
			}

			if (dobj.GetDataPresent(DEFormats.DEQuotesGridBlockFormat))
			{
				DEQuotesGridBlock block = (DEQuotesGridBlock)dobj.GetData(DEFormats.DEQuotesGridBlockFormat);
				for (int i=0; i<block.Height; i++)
				{
					UndoBuffer.Get.Execute(new InsertSymbolsAction(myDataSource, insertAt.Y + i, insertAt.X, block.GetRowSymbols(i)));
				}

				UndoBuffer.Get.Execute(new ChangeSelectionAction(myQuotesGridDisplayControl,
					new Rectangle(insertAt, new Size(block.Width, block.Height))));

				dobj.SetData(DEFormats.DEDropActionNameFormat, "Add Symbols To Quotes Grid");
				dobj.SetData(DEFormats.DEWhatDroppedFormat, (block.Cells.Length == 1) ? block.Cells[0].Symbol : block.Cells.Length.ToString() + " Symbols");
				dobj.SetData(DEFormats.DEDropDescriptionFormat, "Quotes Grid");
			}
			else if (dobj.GetDataPresent(DEFormats.DESymbolFormat))
			{
				DESymbols symbols = (DESymbols)dobj.GetData(DEFormats.DESymbolFormat);
				// The selection is symbols.Count cells wide and one row high, matching the
				// single-row insert.
				UndoBuffer.Get.Execute(new InsertSymbolsAction(myDataSource, insertAt.Y, insertAt.X, symbols.GetRecordExpressions()));

				UndoBuffer.Get.Execute(new ChangeSelectionAction(myQuotesGridDisplayControl,
					new Rectangle(insertAt, new Size(symbols.Count, 1))));

				dobj.SetData(DEFormats.DEDropActionNameFormat, "Add Symbols To Quotes Grid");
				dobj.SetData(DEFormats.DEWhatDroppedFormat, (symbols.Count == 1) ? symbols[0].RecordExpression : symbols.Count.ToString() + " Symbols");
				dobj.SetData(DEFormats.DEDropDescriptionFormat, "Quotes Grid");
			}
		}

		/// <summary>
		/// System drops always take the drop path, so a drag that started in this grid is only
		/// recorded here.
		/// </summary>
		public void OnSystemDragDrop(DragEventArgs args, Point insertAt)
		{
			IDataObject dobj = args.Data;
			executeDropOrPaste(dobj, insertAt, true);
		}

		#endregion

		#region Form properties IO

		/// <summary>
		/// Returns and stores the live object without copying, so callers that change it must also
		/// apply it; ChangeFormDisplaySettingsAction clones before assigning.
		/// </summary>
		internal SQuotesGridProperties FormProperties
		{
			get
			{
				return myProps;
			}
			set
			{
				myProps = value;
			}
		}
		#endregion

		#region Symbol link

		public new ESymbolLinkLevel SymbolLinkLevel
		{
			get{ return base.SymbolLinkLevel;}
			set{ base.SymbolLinkLevel = value;}
		}

		public new ESymbolLinkTrigger SymbolLinkTrigger
		{
			get{ return base.SymbolLinkTrigger;}
			set{ base.SymbolLinkTrigger = value;}
		}

		/// <summary>
		/// Sends a symbol to linked forms when forced, or when the click matches the configured
		/// trigger: an Alt single click, a plain double click, or a plain single click. It returns
		/// whether the link was sent.
		/// </summary>
		bool SendSymbolLink(string symbol, bool doubleClick, bool altPressed, bool forced)
		{
			ESymbolLinkTrigger trigger = GetSymbolLinkTrigger();
			if ( forced
				|| ((doubleClick==false && altPressed && trigger == ESymbolLinkTrigger.AltSingleClick)
				|| (doubleClick && !altPressed && trigger == ESymbolLinkTrigger.DoubleClick)
				|| (doubleClick==false && !altPressed && trigger == ESymbolLinkTrigger.SingleClick)) )
			{
				SymbolLinksManager.Instance.PropagateLink(this, SymbolLinkLevel, symbol);
				return true;
			}
			return false;

		}

		#endregion

		#region ISymbolEditReplacer Members

		/// <summary>
		/// Replaces every cell whose symbol name equals oldSymbol, scanning the occupied index
		/// range, inside one composite undo action named after both symbols. It returns the number
		/// of cells changed and repaints the control only when that number is above zero.
		/// </summary>
		public int ReplaceSymbol(string oldSymbol, string newSymbol)
		{
			int count = 0;

			UndoBuffer.Get.BeginCompositeAction("Replace symbol "+ oldSymbol + " with " + newSymbol);
			for (int row=myDataSource.MinRowIndex; row<=myDataSource.MaxRowIndex; row++)
			{
				for (int col=myDataSource.MinColumnIndex; col<=myDataSource.MaxColumnIndex; col++)
				{
					if (myDataSource[row,col] != null)
					{
						QGridCellDataSource cds = myDataSource[row,col];
						if (cds.SymbolName == oldSymbol)
						{
							count++;
							UndoBuffer.Get.Execute(new ChangeSymbolAction(myDataSource, row, col, oldSymbol, newSymbol));
						}
					}
				}
			}
			UndoBuffer.Get.EndCompositeAction();

			if (count > 0)
				myQuotesGridDisplayControl.Invalidate();

			return count;
		}
		#endregion

		#region DomObjectContainer Members

		/// <summary>
		/// Exposes the control and the data source as named sub-objects; "QGDC" is also the name
		/// the control is serialized under.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("QGDC", myQuotesGridDisplayControl);
			collection.Add("QGDS", myDataSource);
		}

		#endregion
	}

}
