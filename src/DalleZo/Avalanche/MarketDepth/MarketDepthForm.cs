/*
 * Keeps two lists in step, myPages and the tab control's TabPages, so that a tab index is also an
 * index into myPages. Every add, remove and selection change goes through helpers that update both
 * lists and then refresh the toolbar. User actions are not applied directly: typing a symbol,
 * switching, closing or renaming tabs and the menu toggles are wrapped in undo actions and run
 * through UndoBuffer. myIgnoreSelectionChanged hides the tab control's own selection events during
 * changes made by code, so they are not recorded as new undo steps. myActiveTab remembers the
 * previous selection so that a tab click can be recorded with both indexes, and all pages share
 * one MDDataSource built on the local kit.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

using LorleZo;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

using TabControl = Crownwood.Magic.Controls.TabControl;
using TabPage = Crownwood.Magic.Controls.TabPage;

namespace DalleZo.Avalanche.MarketDepth
{
	/// <summary>
	/// The market depth window: one tab a symbol, each tab a PageData with its display control.
	/// The undo actions of MarketDepthProperties.PageDataAndActions.cs act through it on the active tab.
	/// </summary>
	public class MarketDepthForm : AvalancheFormBase, DomObjectContainer
	{
		private const string CAPTION = "Market Depth";

		private TabControl myTabControl;
		private ArrayList myPages = new ArrayList();
		/// <summary>
		/// One source serves all tabs. It is created in Init from LocalKit and disposed with the
		/// form, after the pages.
		/// </summary>
		private MDDataSource myDataSource;
		/// <summary>
		/// Numbers the default names of new tabs: Sheet 1, Sheet 2 ...
		/// </summary>
		private int myNewTabPageCounter;
		/// <summary>
		/// Index of the tab last known to be selected, -1 until a page is added.
		/// OnTabSelectionChanged needs it because the tab control has already moved on by the time
		/// it reports.
		/// </summary>
		private int myActiveTab = -1;
		/// <summary>
		/// True while code itself changes pages or the selection, so OnTabSelectionChanged ignores
		/// the events that causes.
		/// </summary>
		private bool myIgnoreSelectionChanged;

		private ToolbarTextBoxProxy mySymbolEntryTextBox;
		private ToolbarButtonProxy myPickSymbolButton;
		private IToolbarItemProxy[] myProxies;

		#region Construction
		public MarketDepthForm(FormTemplate template, Kit kit)
		{
			myTemplate = template;
			// The local kit must exist before Init, which builds the data source from LocalKit.
			CreateLocalKit(kit);
			Init();
			// A new window starts with one tab named Sheet 1.
			CreateNewTabPage();
		}

		public MarketDepthForm(FormTemplate template, Kit kit, IFormatter formatter, Stream stream)
		{
			myTemplate = template;
			CreateLocalKit(kit);
			Init();
			Deserialize(formatter, stream);
		}

		private void Init()
		{
			Caption = CAPTION;
			myDataSource = new MDDataSource(LocalKit);

			myTabControl = new TabControl();
			myTabControl.Dock = DockStyle.Fill;
			myTabControl.ShowClose = true;
			myTabControl.SelectionChanged += new EventHandler(OnTabSelectionChanged);
			myTabControl.ClosePressed += new EventHandler(OnTabClosePressed);
			myTabControl.DoubleClickTab += new TabControl.DoubleClickTabHandler(OnDoubleClickTab);
			myTabControl.TabPageIPERenamed += new TabControl.TabPageIPERenamedHandler(OnTabRenamed);
			Controls.Add(myTabControl);

			initToolbar();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The toolbar handlers are unhooked first, then the pages are disposed before the
				// data source they use.
				deinitToolbar();
				foreach (PageData page in myPages)
					page.Dispose();
				myPages.Clear();
				if (myDataSource != null)
				{
					myDataSource.Dispose();
					myDataSource = null;
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Serialization
		public void Serialize(IFormatter formatter, Stream stream)
		{
			NamedValues v = new NamedValues("Data");
			v.Add("Pages", Pages);
			// The active tab is taken from the tab control and is checked against the page count
			// when loaded.
			v.Add("ActiveTab", myTabControl.SelectedIndex);
			v.Add("NewTabPageCounter", myNewTabPageCounter);
			formatter.Serialize(stream, v);
		}

		/// <summary>
		/// A layout without pages, or one that cannot be read, opens with one new tab.
		/// </summary>
		private void Deserialize(IFormatter formatter, Stream stream)
		{
			// A stream holding anything other than NamedValues gives null through the as cast, and
			// no pages are read.
			NamedValues v = formatter.Deserialize(stream) as NamedValues;
			if (v != null)
			{
				// The counter is restored before any pages are inserted, so numbering continues: a
				// saved 3 makes the next new tab Sheet 4.
				myNewTabPageCounter = v.SafeGetInt32("NewTabPageCounter", 0);
				Array pages = v.SafeGet("Pages", null) as Array;
				if (pages != null)
				{
					for (int i = 0; i < pages.Length; i++)
						InsertPageAt((PageData)pages.GetValue(i), i);
				}
			}
			// This also covers a null v: no pages were read, so the method returns here before v
			// is used again.
			if (myPages.Count == 0)
			{
				CreateNewTabPage();
				return;
			}
			int active = v.SafeGetInt32("ActiveTab", 0);
			// A saved index out of range falls back to the first tab; for example, 5 with 3 pages
			// selects tab 0.
			SetActiveTab(active >= 0 && active < myPages.Count ? active : 0);
		}

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			// Keys are positional (Page0, Page1 ...), so they shift when tabs are inserted or
			// removed.
			for (int i = 0; i < myPages.Count; i++)
				collection.Add("Page" + i, (PageData)myPages[i]);
		}
		#endregion

		#region Pages
		public PageData[] Pages
		{
			// Each call returns a new array, so changing it does not change the window's pages.
			get { return (PageData[])myPages.ToArray(typeof(PageData)); }
		}

		/// <summary>
		/// The page of the selected tab, or null when the window has no tabs.
		/// </summary>
		public PageData ActivePage
		{
			get
			{
				int index = myTabControl.SelectedIndex;
				return index >= 0 && index < myPages.Count ? (PageData)myPages[index] : null;
			}
		}

		/// <summary>
		/// Adds a tab after the last one with the default properties for new tabs and selects it.
		/// </summary>
		public void CreateNewTabPage()
		{
			// The counter only grows here. DecNewTabPageCounter lowers it again, never below zero.
			myNewTabPageCounter++;
			string tabText = "Sheet " + myNewTabPageCounter;
			MDDisplayControl displayControl = CreateDisplayControl();
			TabPage tabPage = new TabPage(tabText);
			tabPage.Controls.Add(displayControl);
			// Each tab gets its own clone of the defaults, so later changes to the defaults and to
			// this tab do not affect each other.
			PageData page = new PageData(tabPage, tabText, displayControl, MarketDepthTemplate.DefaultProperties.Clone());
			page.DataSource = myDataSource;
			AddPage(page, myPages.Count);
		}

		public void DecNewTabPageCounter()
		{
			if (myNewTabPageCounter > 0)
				myNewTabPageCounter--;
		}

		/// <summary>
		/// Puts a deserialized page back: it gets a new tab and display control, and its symbol
		/// connects again.
		/// </summary>
		public void InsertPageAt(PageData page, int index)
		{
			MDDisplayControl displayControl = CreateDisplayControl();
			TabPage tabPage = new TabPage();
			tabPage.Controls.Add(displayControl);
			page.TabPage = tabPage;
			page.DisplayControl = displayControl;
			page.DataSource = myDataSource;
			// FinishDeserializing runs only once the tab, display control and data source are in
			// place.
			page.FinishDeserializing();
			AddPage(page, index);
		}

		public void DeletePageAt(int index)
		{
			PageData page = (PageData)myPages[index];
			// Removing the selected tab makes the tab control pick another one, and the flag keeps
			// that change from being recorded. myPages is updated first so both lists stay
			// aligned.
			myIgnoreSelectionChanged = true;
			try
			{
				myPages.RemoveAt(index);
				myTabControl.TabPages.RemoveAt(index);
			}
			finally
			{
				myIgnoreSelectionChanged = false;
			}
			// The page is disposed first, then the display control and tab page that were created
			// for it.
			page.Dispose();
			page.DisplayControl.Dispose();
			page.TabPage.Dispose();
			// The new selection is whatever the tab control chose after the removal.
			myActiveTab = myTabControl.SelectedIndex;
			UpdateToolbar();
		}

		private void AddPage(PageData page, int index)
		{
			myIgnoreSelectionChanged = true;
			try
			{
				myPages.Insert(index, page);
				myTabControl.TabPages.Insert(index, page.TabPage);
				// Selecting the new tab inside the guarded block means adding a page never records
				// a tab switch of its own.
				myTabControl.SelectedTab = page.TabPage;
			}
			finally
			{
				myIgnoreSelectionChanged = false;
			}
			myActiveTab = index;
			UpdateToolbar();
		}

		private MDDisplayControl CreateDisplayControl()
		{
			MDDisplayControl displayControl = new MDDisplayControl();
			displayControl.Dock = DockStyle.Fill;
			// Each display control forwards key presses and menu requests to this form, which then
			// acts on the active page.
			displayControl.OnAlNumPressed += new AlNumPressed(OnAlNumPressed);
			displayControl.OnCtrlPagePressed += new CtrlPagePressed(OnCtrlPagePressed);
			displayControl.L2Table.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
			displayControl.L1QuoteGrid.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
			return displayControl;
		}
		#endregion

		#region Operations of the undo actions (on the active tab)
		public void SetActiveTab(int index)
		{
			// Out-of-range indexes are ignored, and the selection is left unchanged.
			if (index < 0 || index >= myPages.Count)
				return;
			myIgnoreSelectionChanged = true;
			try
			{
				myTabControl.SelectedIndex = index;
			}
			finally
			{
				myIgnoreSelectionChanged = false;
			}
			myActiveTab = index;
			UpdateToolbar();
		}

		public void SetSymbol(string symbol)
		{
			PageData page = ActivePage;
			if (page == null)
				return;
			page.Symbol = symbol;
			UpdateToolbar();
		}

		public void SetDomeView(bool domeView)
		{
			if (ActivePage != null)
				ActivePage.DomeView = domeView;
		}

		public void SetShowLevel1Quote(bool show)
		{
			if (ActivePage != null)
				ActivePage.SetShowLevel1Quote(show);
		}

		public void SetShowTicker(bool show)
		{
			if (ActivePage != null)
				ActivePage.SetShowTicker(show);
		}

		public void SetShowMeter(bool show)
		{
			if (ActivePage != null)
				ActivePage.SetShowMeter(show);
		}

		public void ShowColumn(int index, bool show)
		{
			if (ActivePage != null)
				ActivePage.ShowColumn(index, show);
		}

		public void SetSheetName(string name)
		{
			if (ActivePage != null)
				ActivePage.TabText = name;
		}

		/// <summary>
		/// Shows the active tab's symbol in the symbol box and the caption.
		/// </summary>
		public void UpdateToolbar()
		{
			PageData page = ActivePage;
			// A tab with no symbol shows an empty box and the bare caption; symbol ABC gives the
			// caption "Market Depth: ABC".
			string symbol = page != null && page.Symbol != null ? page.Symbol : "";
			// The box is null once deinitToolbar has run during disposal.
			if (mySymbolEntryTextBox != null)
				mySymbolEntryTextBox.Text = symbol;
			Caption = symbol.Length > 0 ? CAPTION + ": " + symbol : CAPTION;
		}
		#endregion

		#region Toolbar
		private void initToolbar()
		{
			mySymbolEntryTextBox = new ToolbarTextBoxProxy("SymbolEntryTextBox");
			myPickSymbolButton = new ToolbarButtonProxy("PickSymbolButton");
			myProxies = new IToolbarItemProxy[] { mySymbolEntryTextBox, myPickSymbolButton };

			mySymbolEntryTextBox.EnterKeyPressed += new EventHandler(OnSymbolEntryEnterPressed);
			mySymbolEntryTextBox.TextBoxKeyDown += new KeyEventHandler(OnSymbolEntryKeyDown);
			myPickSymbolButton.Click += new EventHandler(OnPickSymbolButtonClicked);
		}

		private void deinitToolbar()
		{
			// Returns at once when it has already run, so a second call does nothing.
			if (myProxies == null)
				return;
			mySymbolEntryTextBox.EnterKeyPressed -= new EventHandler(OnSymbolEntryEnterPressed);
			mySymbolEntryTextBox.TextBoxKeyDown -= new KeyEventHandler(OnSymbolEntryKeyDown);
			myPickSymbolButton.Click -= new EventHandler(OnPickSymbolButtonClicked);
			myProxies = null;
			mySymbolEntryTextBox = null;
			myPickSymbolButton = null;
		}

		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myProxies;
		}

		/// <summary>
		/// A symbol different from the active tab's is set through the undo buffer.
		/// </summary>
		private void ChangeSymbol(string symbol)
		{
			PageData page = ActivePage;
			if (page == null)
				return;
			// A tab without a symbol counts as empty, so entering blank text on such a tab records
			// nothing.
			string oldSymbol = page.Symbol == null ? "" : page.Symbol;
			// The symbol is normalised before comparing: " abc " becomes ABC, and if the tab
			// already shows ABC no action is added.
			symbol = symbol.Trim().ToUpper();
			if (symbol != oldSymbol)
				UndoBuffer.Get.Execute(new ChangeSymbolAction(this, oldSymbol, symbol));
		}

		private void OnSymbolEntryEnterPressed(object sender, EventArgs e)
		{
			ChangeSymbol(mySymbolEntryTextBox.Text);
			// Focus returns to the active page's display control after the symbol is entered.
			if (ActivePage != null)
				ActivePage.DisplayControl.Select();
		}

		private void OnSymbolEntryKeyDown(object sender, KeyEventArgs e)
		{
			// Escape drops the edit and shows the active tab's symbol again.
			if (e.KeyCode == Keys.Escape)
				UpdateToolbar();
		}

		private void OnPickSymbolButtonClicked(object sender, EventArgs e)
		{
			// Only the first chosen symbol is used; an empty result leaves the tab unchanged.
			string[] result = SymbolChoice.SymbolChoice.Choose(LocalKit, this, new Point(0, 0), new SymbolName(mySymbolEntryTextBox.Text), false);
			if (result.Length > 0)
				ChangeSymbol(result[0]);
		}

		/// <summary>
		/// Typing a letter or digit on the depth table starts a new symbol in the symbol box.
		/// </summary>
		private void OnAlNumPressed(char key)
		{
			mySymbolEntryTextBox.Select();
			// The key replaces the box's text and the caret is placed after it, so further typing
			// continues the symbol until Enter applies it.
			mySymbolEntryTextBox.Text = key.ToString().ToUpper();
			mySymbolEntryTextBox.SelectionStart = 1;
			mySymbolEntryTextBox.SelectionLength = 0;
		}

		/// <summary>
		/// Ctrl+PageUp and Ctrl+PageDown step to the previous and the next tab.
		/// </summary>
		private void OnCtrlPagePressed(bool pageUp)
		{
			// PageUp steps back one tab and PageDown forward one. At the first or last tab nothing
			// happens, since there is no wrap-around.
			int index = myTabControl.SelectedIndex + (pageUp ? -1 : 1);
			if (index >= 0 && index < myPages.Count)
				UndoBuffer.Get.Execute(new ChangeActiveTabAction(this, myTabControl.SelectedIndex, index));
		}
		#endregion

		#region Tabs
		private void OnTabSelectionChanged(object sender, EventArgs e)
		{
			if (myIgnoreSelectionChanged)
				return;
			// myActiveTab still holds the old index here, because the tab control has already
			// changed SelectedIndex.
			int oldIndex = myActiveTab;
			int newIndex = myTabControl.SelectedIndex;
			myActiveTab = newIndex;
			// A switch is recorded only when both indexes are valid and differ. Otherwise, for
			// example when the old index no longer exists, only the toolbar is refreshed.
			if (oldIndex >= 0 && oldIndex < myPages.Count && newIndex >= 0 && oldIndex != newIndex)
				UndoBuffer.Get.Execute(new ChangeActiveTabAction(this, oldIndex, newIndex));
			else
				UpdateToolbar();
		}

		private void OnTabClosePressed(object sender, EventArgs e)
		{
			DeleteActiveTab();
		}

		private void OnDoubleClickTab(TabControl sender, TabPage page)
		{
			myTabControl.InPlaceEditTitle(myTabControl.TabPages.IndexOf(page));
		}

		private void OnTabRenamed(TabControl sender, TabPage page, string oldName)
		{
			string newName = page.Title;
			// The edit box already changed the title; the action sets it through the page so
			// that undo restores it.
			page.Title = oldName;
			if (newName != oldName)
				UndoBuffer.Get.Execute(new RenameTabPageAction(this, oldName, newName));
		}

		/// <summary>
		/// The last tab is not closed.
		/// </summary>
		private void DeleteActiveTab()
		{
			// With a single tab nothing happens, so the window always keeps at least one tab.
			if (myPages.Count > 1 && myTabControl.SelectedIndex >= 0)
				UndoBuffer.Get.Execute(new DeleteTabPageAction(this, myTabControl.SelectedIndex));
		}
		#endregion

		#region Context menu
		/// <summary>
		/// Menu of the depth table and the quote line: layout toggles and the columns of the active
		/// layout, each through its undo action, then the tab commands.
		/// </summary>
		private MenuItem[] GetPopupMenuItems()
		{
			PageData page = ActivePage;
			if (page == null)
				return new MenuItem[0];

			ArrayList items = new ArrayList();
			// Each toggle records the opposite of the state the page had when the menu was built.
			MenuItem dome = new MenuItem("DOME View", delegate { UndoBuffer.Get.Execute(new ToggleDomeAction(this, !page.DomeView)); });
			dome.Checked = page.DomeView;
			items.Add(dome);
			MenuItem level1 = new MenuItem("Show Level 1 Quote", delegate { UndoBuffer.Get.Execute(new ToggleShowLevel1QuoteAction(this, !page.ShowLevel1Quote)); });
			level1.Checked = page.ShowLevel1Quote;
			items.Add(level1);
			MenuItem meter = new MenuItem("Show Depth Meter", delegate { UndoBuffer.Get.Execute(new ToggleShowMeterAction(this, !page.ShowMeter)); });
			meter.Checked = page.ShowMeter;
			items.Add(meter);
			MenuItem ticker = new MenuItem("Show Ticker", delegate { UndoBuffer.Get.Execute(new ToggleShowTickerAction(this, !page.ShowTicker)); });
			ticker.Checked = page.ShowTicker;
			items.Add(ticker);

			MenuItem columns = new MenuItem("Columns");
			// Columns are read from the header of the layout now shown: the DOME header in DOME
			// view, otherwise the bid header.
			HeaderControl header = page.DomeView ? page.DisplayControl.L2DomeHeader : page.DisplayControl.L2BidHeader;
			for (int i = 0; i < header.Items.Count; i++)
			{
				// Copied on every iteration so that each anonymous method captures its own index
				// and state. The loop variable i is a single variable shared by all of them.
				int index = i;
				bool visible = header.IsColumnVisible(i);
				MenuItem column = new MenuItem(header.Items[i].Text, delegate
				{
					if (visible)
						UndoBuffer.Get.Execute(new HideColumnAction(this, index));
					else
						UndoBuffer.Get.Execute(new ShowColumnAction(this, index));
				});
				column.Checked = visible;
				columns.MenuItems.Add(column);
			}
			items.Add(columns);

			items.Add(new MenuItem("-"));
			items.Add(new MenuItem("Use These Settings for New Tabs", delegate
			{
				// Records, through the undo buffer, the active tab's properties as the defaults
				// that CreateNewTabPage clones.
				UndoBuffer.Get.Execute(new MarketDepthTemplate.ChangeDefaultPropertiesForNewTabs(page.Properties));
			}));
			items.Add(new MenuItem("New Tab", delegate { UndoBuffer.Get.Execute(new CreateNewTabPageAction(this)); }));
			items.Add(new MenuItem("Rename Tab", delegate { myTabControl.InPlaceEditTitle(myTabControl.SelectedIndex); }));
			MenuItem delete = new MenuItem("Delete Tab", delegate { DeleteActiveTab(); });
			// Disabled when only one tab is left, matching the rule in DeleteActiveTab.
			delete.Enabled = myPages.Count > 1;
			items.Add(delete);
			return (MenuItem[])items.ToArray(typeof(MenuItem));
		}
		#endregion
	}
}
