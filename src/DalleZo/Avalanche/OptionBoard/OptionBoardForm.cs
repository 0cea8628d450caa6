using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

using LorleZo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

using TabControl = Crownwood.Magic.Controls.TabControl;
using TabPage = Crownwood.Magic.Controls.TabPage;

namespace DalleZo.Avalanche.OptionBoard
{
	/// <summary>
	/// The option board window: one tab an option chain query, each tab a PageData with its
	/// display control. The undo actions of OptionBoardData.cs act through it on the active tab.
	/// A query starting with "*" is replaced by one tab per contract month of its hits.
	/// </summary>
	public class OptionBoardForm : AvalancheFormBase, DomObjectContainer, IOBSystemDnDHandler
	{
		private const string CAPTION = "Option Board";

		private TabControl myTabControl;
		private ArrayList myPages = new ArrayList();
		private OBDataSource myDataSource;
		/// <summary>
		/// Numbers the default names of new tabs: Sheet 1, Sheet 2 ...
		/// </summary>
		private int myNewTabPageCounter;
		private int myActiveTab = -1;
		private bool myIgnoreSelectionChanged;
		private bool myIgnoreToolbarChanges;

		/// <summary>
		/// The last page replaced by the pages of a "*" query: where it stood and how many pages
		/// took its place, for UndoLastReplacePage.
		/// </summary>
		private PageData myReplacedPage;
		private int myReplacedIndex;
		private int myReplacingCount;

		private ToolbarTextBoxProxy mySymbolEntryTextBox;
		private ToolbarButtonProxy myPickSymbolButton;
		private ToolbarUpDownProxy myLinesUpDown;
		private ToolbarButtonProxy myShowAllButton;
		private IToolbarItemProxy[] myProxies;

		#region Construction
		public OptionBoardForm(OptionBoardTemplate template, Kit kit)
		{
			myTemplate = template;
			CreateLocalKit(kit);
			Init();
			CreateNewTabPage();
		}

		public OptionBoardForm(OptionBoardTemplate template, Kit kit, IFormatter formatter, Stream stream)
		{
			myTemplate = template;
			CreateLocalKit(kit);
			Init();
			Deserialize(formatter, stream);
		}

		private void Init()
		{
			Caption = CAPTION;
			myDataSource = new OBDataSource(LocalKit);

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
				deinitToolbar();
				foreach (PageData page in myPages)
					page.Dispose();
				myPages.Clear();
				if (myReplacedPage != null)
				{
					myReplacedPage.Dispose();
					myReplacedPage = null;
				}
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
			v.Add("ActiveTab", myTabControl.SelectedIndex);
			v.Add("NewTabPageCounter", myNewTabPageCounter);
			formatter.Serialize(stream, v);
		}

		/// <summary>
		/// A layout without pages, or one that cannot be read, opens with one new tab.
		/// </summary>
		private void Deserialize(IFormatter formatter, Stream stream)
		{
			NamedValues v = formatter.Deserialize(stream) as NamedValues;
			if (v != null)
			{
				myNewTabPageCounter = v.SafeGetInt32("NewTabPageCounter", 0);
				Array pages = v.SafeGet("Pages", null) as Array;
				if (pages != null)
				{
					for (int i = 0; i < pages.Length; i++)
						InsertPageAt((PageData)pages.GetValue(i), i);
				}
			}
			if (myPages.Count == 0)
			{
				CreateNewTabPage();
				return;
			}
			int active = v.SafeGetInt32("ActiveTab", 0);
			SetActiveTab(active >= 0 && active < myPages.Count ? active : 0);
		}

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			for (int i = 0; i < myPages.Count; i++)
				collection.Add("Page" + i, (PageData)myPages[i]);
		}
		#endregion

		#region Pages
		public PageData[] Pages
		{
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
			CreateNewTabPageAt(myPages.Count);
		}

		public void CreateNewTabPageAt(int index)
		{
			myNewTabPageCounter++;
			AddPage(NewPage("Sheet " + myNewTabPageCounter, OptionBoardTemplate.DefaultProperties.Clone()), index);
		}

		public void DecNewTabPageCounter()
		{
			if (myNewTabPageCounter > 0)
				myNewTabPageCounter--;
		}

		/// <summary>
		/// Puts a deserialized page back: it gets a new tab and display control, and its query
		/// runs again.
		/// </summary>
		public void InsertPageAt(PageData page, int index)
		{
			OBDisplayControl displayControl = CreateDisplayControl();
			TabPage tabPage = new TabPage();
			tabPage.Controls.Add(displayControl);
			page.TabPage = tabPage;
			page.DisplayControl = displayControl;
			page.DataSource = myDataSource;
			AddPage(page, index);
			page.FinishDeserializing();
		}

		public void DeletePageAt(int index)
		{
			PageData page = RemovePageAt(index);
			page.Dispose();
			page.DisplayControl.Dispose();
		}

		/// <summary>
		/// Takes the page out of the window without disposing it.
		/// </summary>
		private PageData RemovePageAt(int index)
		{
			PageData page = (PageData)myPages[index];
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
			myActiveTab = myTabControl.SelectedIndex;
			UpdateToolbar();
			return page;
		}

		private PageData NewPage(string tabText, OptionBoardProperties properties)
		{
			OBDisplayControl displayControl = CreateDisplayControl();
			TabPage tabPage = new TabPage(tabText);
			tabPage.Controls.Add(displayControl);
			PageData page = new PageData(tabPage, tabText, displayControl, properties);
			page.DataSource = myDataSource;
			return page;
		}

		private void AddPage(PageData page, int index)
		{
			myIgnoreSelectionChanged = true;
			try
			{
				myPages.Insert(index, page);
				myTabControl.TabPages.Insert(index, page.TabPage);
				myTabControl.SelectedTab = page.TabPage;
			}
			finally
			{
				myIgnoreSelectionChanged = false;
			}
			myActiveTab = index;
			UpdateToolbar();
		}

		private OBDisplayControl CreateDisplayControl()
		{
			OBDisplayControl displayControl = new OBDisplayControl();
			displayControl.Dock = DockStyle.Fill;
			displayControl.Grid.AlNumPressed = new AlNumPressed(OnAlNumPressed);
			displayControl.Grid.CtrlPagePressed = new CtrlPagePressed(OnCtrlPagePressed);
			displayControl.Grid.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
			displayControl.Grid.DnDHandler = this;
			displayControl.UnderlyerGrid.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
			return displayControl;
		}

		/// <summary>
		/// Replaces a page whose "*" query found several contract months by one page a month,
		/// each with the page's settings and its own query. The replaced page is kept for
		/// UndoLastReplacePage. Without expressions nothing is replaced.
		/// </summary>
		public void ReplacePageByPages(PageData page, string[] expressions)
		{
			int index = myPages.IndexOf(page);
			if (expressions == null || expressions.Length == 0 || index < 0)
				return;
			if (myReplacedPage != null)
				myReplacedPage.Dispose();
			myReplacedPage = RemovePageAt(index);
			myReplacedIndex = index;
			myReplacingCount = expressions.Length;
			for (int i = 0; i < expressions.Length; i++)
			{
				PageData newPage = NewPage(expressions[i], page.Properties.Clone());
				AddPage(newPage, index + i);
				newPage.Expression = expressions[i];
			}
			SetActiveTab(index);
		}

		/// <summary>
		/// Takes out the pages of the last "*" query and puts the page they replaced back.
		/// </summary>
		public void UndoLastReplacePage()
		{
			if (myReplacedPage == null)
				return;
			for (int i = 0; i < myReplacingCount && myReplacedIndex < myPages.Count; i++)
				DeletePageAt(myReplacedIndex);
			AddPage(myReplacedPage, Math.Min(myReplacedIndex, myPages.Count));
			myReplacedPage = null;
		}
		#endregion

		#region Operations of the undo actions (on the active tab)
		public void SetActiveTab(int index)
		{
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
			((PageData)myPages[index]).WakeUpDataSources();
			UpdateToolbar();
		}

		public void SetSearchExpression(string expression)
		{
			PageData page = ActivePage;
			if (page == null)
				return;
			page.Expression = expression;
			UpdateToolbar();
		}

		public void SetShowAllRows(bool showAll)
		{
			if (ActivePage != null)
				ActivePage.ShowAll = showAll;
			UpdateToolbar();
		}

		public void SetUseShortText(bool useShortText)
		{
			if (ActivePage != null)
				ActivePage.UseShortText = useShortText;
		}

		public void SetHideScrollbar(bool hideScrollbar)
		{
			if (ActivePage != null)
				ActivePage.HideScrollbar = hideScrollbar;
		}

		public void SetSheetName(string name)
		{
			if (ActivePage != null)
				ActivePage.TabText = name;
		}

		/// <summary>
		/// Shows the active tab's query, strike count and "show all" in the toolbar and its query in
		/// the caption.
		/// </summary>
		public void UpdateToolbar()
		{
			PageData page = ActivePage;
			string expression = page != null && page.Expression != null ? page.Expression : "";
			myIgnoreToolbarChanges = true;
			try
			{
				if (mySymbolEntryTextBox != null)
					mySymbolEntryTextBox.Text = expression;
				if (myLinesUpDown != null && page != null)
					myLinesUpDown.Value = page.LinesToDisplay;
				if (myShowAllButton != null && page != null)
					myShowAllButton.Checked = page.ShowAll;
			}
			finally
			{
				myIgnoreToolbarChanges = false;
			}
			Caption = expression.Length > 0 ? CAPTION + ": " + expression : CAPTION;
		}
		#endregion

		#region Toolbar
		private void initToolbar()
		{
			mySymbolEntryTextBox = new ToolbarTextBoxProxy("SymbolEntryTextBox");
			myPickSymbolButton = new ToolbarButtonProxy("PickSymbolButton");
			myLinesUpDown = new ToolbarUpDownProxy(OptionBoardTemplate.LINES_UP_DOWN);
			myShowAllButton = new ToolbarButtonProxy(OptionBoardTemplate.SHOW_ALL_BUTTON);
			myProxies = new IToolbarItemProxy[] { mySymbolEntryTextBox, myPickSymbolButton, myLinesUpDown, myShowAllButton };

			mySymbolEntryTextBox.EnterKeyPressed += new EventHandler(OnSymbolEntryEnterPressed);
			mySymbolEntryTextBox.TextBoxKeyDown += new KeyEventHandler(OnSymbolEntryKeyDown);
			myPickSymbolButton.Click += new EventHandler(OnPickSymbolButtonClicked);
			myLinesUpDown.ValueChanged += new EventHandler(OnLinesChanged);
			myShowAllButton.Click += new EventHandler(OnShowAllClicked);
		}

		private void deinitToolbar()
		{
			if (myProxies == null)
				return;
			mySymbolEntryTextBox.EnterKeyPressed -= new EventHandler(OnSymbolEntryEnterPressed);
			mySymbolEntryTextBox.TextBoxKeyDown -= new KeyEventHandler(OnSymbolEntryKeyDown);
			myPickSymbolButton.Click -= new EventHandler(OnPickSymbolButtonClicked);
			myLinesUpDown.ValueChanged -= new EventHandler(OnLinesChanged);
			myShowAllButton.Click -= new EventHandler(OnShowAllClicked);
			myProxies = null;
		}

		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myProxies;
		}

		/// <summary>
		/// A query different from the active tab's is set through the undo buffer.
		/// </summary>
		private void ChangeSymbol(string symbol)
		{
			PageData page = ActivePage;
			if (page == null)
				return;
			string oldSymbol = page.Expression == null ? "" : page.Expression;
			symbol = symbol.Trim().ToUpper();
			if (symbol != oldSymbol)
				UndoBuffer.Get.Execute(new ChangeSymbolAction(this, oldSymbol, symbol));
		}

		private void OnSymbolEntryEnterPressed(object sender, EventArgs e)
		{
			ChangeSymbol(mySymbolEntryTextBox.Text);
			if (ActivePage != null)
				ActivePage.DisplayControl.Select();
		}

		private void OnSymbolEntryKeyDown(object sender, KeyEventArgs e)
		{
			// Escape drops the edit and shows the active tab's query again.
			if (e.KeyCode == Keys.Escape)
				UpdateToolbar();
		}

		private void OnPickSymbolButtonClicked(object sender, EventArgs e)
		{
			string[] result = SymbolChoice.SymbolChoice.Choose(LocalKit, this, new Point(0, 0), new SymbolName(mySymbolEntryTextBox.Text), false);
			if (result.Length > 0)
				ChangeSymbol(result[0]);
		}

		private void OnLinesChanged(object sender, EventArgs e)
		{
			if (myIgnoreToolbarChanges || ActivePage == null)
				return;
			ActivePage.LinesToDisplay = (int)myLinesUpDown.Value;
		}

		private void OnShowAllClicked(object sender, EventArgs e)
		{
			if (ActivePage != null)
				UndoBuffer.Get.Execute(new ToggleShowAllRowsAction(this, !ActivePage.ShowAll));
		}

		/// <summary>
		/// Typing a letter or digit on the board starts a new query in the symbol box.
		/// </summary>
		private void OnAlNumPressed(char key)
		{
			mySymbolEntryTextBox.Select();
			mySymbolEntryTextBox.Text = key.ToString().ToUpper();
			mySymbolEntryTextBox.SelectionStart = 1;
			mySymbolEntryTextBox.SelectionLength = 0;
		}

		/// <summary>
		/// Ctrl+PageUp and Ctrl+PageDown step to the previous and the next tab.
		/// </summary>
		private void OnCtrlPagePressed(bool pageUp)
		{
			int index = myTabControl.SelectedIndex + (pageUp ? -1 : 1);
			if (index >= 0 && index < myPages.Count)
				UndoBuffer.Get.Execute(new ChangeActiveTabAction(this, myTabControl.SelectedIndex, index));
		}

		/// <summary>
		/// Dragging the selection out of the board carries it as text.
		/// </summary>
		public void OnSystemDragStart(EventArgs e)
		{
			PageData page = ActivePage;
			if (page == null || page.IsSelectionEmpty)
				return;
			page.DoSystemDragDrop(new DataObject(DataFormats.Text, page.GetSelectionAsText()), DragDropEffects.Copy);
		}
		#endregion

		#region Tabs
		private void OnTabSelectionChanged(object sender, EventArgs e)
		{
			if (myIgnoreSelectionChanged)
				return;
			int oldIndex = myActiveTab;
			int newIndex = myTabControl.SelectedIndex;
			myActiveTab = newIndex;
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
			if (myPages.Count > 1 && myTabControl.SelectedIndex >= 0)
				UndoBuffer.Get.Execute(new DeleteTabPageAction(this, myTabControl.SelectedIndex));
		}
		#endregion

		#region Context menu and display settings
		/// <summary>
		/// Menu of the strike grid and the underlyer row: display settings and toggles through
		/// their undo actions, copying, then the tab commands.
		/// </summary>
		private MenuItem[] GetPopupMenuItems()
		{
			PageData page = ActivePage;
			if (page == null)
				return new MenuItem[0];

			ArrayList items = new ArrayList();
			items.Add(new MenuItem("Display Settings...", delegate { EditDisplaySettings(); }));
			MenuItem showAll = new MenuItem("Show All Strikes", delegate { UndoBuffer.Get.Execute(new ToggleShowAllRowsAction(this, !page.ShowAll)); });
			showAll.Checked = page.ShowAll;
			items.Add(showAll);
			MenuItem shortText = new MenuItem("Use Abbreviated Column Names", delegate { UndoBuffer.Get.Execute(new ToggleUseShortTextAction(this, !page.UseShortText)); });
			shortText.Checked = page.UseShortText;
			items.Add(shortText);
			MenuItem hideScrollbar = new MenuItem("Hide Scrollbar", delegate { UndoBuffer.Get.Execute(new ToggleHideScrollbarAction(this, !page.HideScrollbar)); });
			hideScrollbar.Checked = page.HideScrollbar;
			items.Add(hideScrollbar);

			items.Add(new MenuItem("-"));
			MenuItem copy = new MenuItem("Copy", delegate { Clipboard.SetDataObject(page.GetSelectionAsText(), true); });
			copy.Enabled = !page.IsSelectionEmpty;
			items.Add(copy);
			MenuItem copyDde = new MenuItem("Copy DDE Link", delegate { Clipboard.SetDataObject(page.GetSelectionAsLink(false, false), true); });
			copyDde.Enabled = !page.IsSelectionEmpty;
			items.Add(copyDde);
			items.Add(new MenuItem("Copy All as DDE Links", delegate { Clipboard.SetDataObject(page.GetRowsAsLink(false, false, true), true); }));

			items.Add(new MenuItem("-"));
			items.Add(new MenuItem("Use These Settings for New Tabs", delegate
			{
				UndoBuffer.Get.Execute(new OptionBoardTemplate.ChangeDefaultPropertiesForNewTabs(page.Properties));
			}));
			items.Add(new MenuItem("New Tab", delegate { UndoBuffer.Get.Execute(new CreateNewTabPageAction(this)); }));
			items.Add(new MenuItem("Insert Tab", delegate { UndoBuffer.Get.Execute(new InsertNewTabPageAction(this, myTabControl.SelectedIndex)); }));
			items.Add(new MenuItem("Rename Tab", delegate { myTabControl.InPlaceEditTitle(myTabControl.SelectedIndex); }));
			MenuItem delete = new MenuItem("Delete Tab", delegate { DeleteActiveTab(); });
			delete.Enabled = myPages.Count > 1;
			items.Add(delete);
			return (MenuItem[])items.ToArray(typeof(MenuItem));
		}

		private void EditDisplaySettings()
		{
			PageData page = ActivePage;
			if (page == null)
				return;
			using (OptionBoardPropertiesDialog dialog = new OptionBoardPropertiesDialog(this))
			{
				dialog.setData(page.Properties.Clone());
				dialog.ApplyTo = new OptionBoardPropertiesDialog.ApplyToHandler(OnApplyDisplaySettings);
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// Applies the settings to the active tab, or to every tab of the option boards of a wider
		/// level, each change an undo step; "Change default" makes them the settings of new tabs.
		/// </summary>
		private void OnApplyDisplaySettings(AvalancheEnvironmentForms level, OptionBoardProperties properties, bool isChangeDefaultChecked)
		{
			if (level is OptionBoardPropertiesDialog.TabEnvironment)
			{
				if (ActivePage != null)
					UndoBuffer.Get.Execute(new ChangeTabDisplaySettingsAction(this, ActivePage, properties));
			}
			else
			{
				foreach (AvalancheForm form in level.FormSet)
				{
					OptionBoardForm board = form as OptionBoardForm;
					if (board == null)
						continue;
					foreach (PageData page in board.Pages)
						UndoBuffer.Get.Execute(new ChangeTabDisplaySettingsAction(board, page, properties));
				}
			}
			if (isChangeDefaultChecked)
				UndoBuffer.Get.Execute(new OptionBoardTemplate.ChangeDefaultPropertiesForNewTabs(properties));
		}
		#endregion
	}
}
