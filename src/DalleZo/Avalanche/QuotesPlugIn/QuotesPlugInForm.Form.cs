/*
 * Runs a tabbed quotes window in which each tab is a QTabPage holding data sources and grids. Tab
 * changes from the tab strip and the menus go through undoable actions that call back into private
 * helpers such as addNewTab, removeTabAt and the string save and restore. Any change of selection
 * or page ends in UpdateActiveDataSource, which moves the single toolbar to the selected page's
 * active data source and updates the caption. Serialize writes the window options and then every
 * tab in order, and Deserialize reads them back in the same order, adding a blank sheet if none
 * were stored.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using LorleZo;

using TabControl = Crownwood.Magic.Controls.TabControl;
using TabPage = Crownwood.Magic.Controls.TabPage;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// The quotes board window: sheets of quotes on tabs, each a QTabPage with its grids. The
	/// toolbar follows the data source of the grid in use, and keys go to that grid first.
	/// </summary>
	public class QuotesPlugInForm : AvalancheFormBase, DomObjectContainer, ISymbolEditReplacer, ISymbolLinkClient
	{
		/// <summary>
		/// The base caption; UpdateActiveDataSource adds the selected tab's title after it.
		/// </summary>
		private const string CAPTION = "Quotes";

		private TabControl myTabControl;
		/// <summary>
		/// One toolbar for the whole window, attached to at most one data source at a time.
		/// </summary>
		private QuotesToolbar myToolbar = new QuotesToolbar();
		/// <summary>
		/// The data source the toolbar is attached to, or null. It changes only through
		/// SetActiveDataSource, so every activate call is paired with a deactivate call.
		/// </summary>
		private QDataSource myActiveDataSource;
		/// <summary>
		/// Applied to each page in addTab and pushed to every page by the ShowLongErgonomicName
		/// setter.
		/// </summary>
		private bool myShowLongErgonomicName;
		/// <summary>
		/// Source of the "Sheet N" numbers. It is saved with the window, only grows through
		/// addNewTab and shrinks only when Add Tab is undone.
		/// </summary>
		private int myNewTabCounter;

		#region Construction
		/// <summary>
		/// A new window starts with one tab, named "Sheet 1".
		/// </summary>
		public QuotesPlugInForm(QuotesPlugInFormTemplate template, Kit kit)
		{
			Init(template, kit);
			addNewTab();
		}

		public QuotesPlugInForm(QuotesPlugInFormTemplate template, IFormatter formatter, Stream stream, Kit kit)
		{
			Init(template, kit);
			Deserialize(formatter, stream);
		}

		/// <summary>
		/// Shared by both constructors and run before any tab is added, because addTab needs
		/// myTabControl and LocalKit. KeyPreview makes the form's OnKeyDown see keys before the
		/// focused control does.
		/// </summary>
		private void Init(FormTemplate template, Kit kit)
		{
			myTemplate = template;
			CreateLocalKit(kit);

			myTabControl = new TabControl();
			myTabControl.Dock = DockStyle.Fill;
			myTabControl.ShowClose = true;
			myTabControl.PageDragEnabled = true;
			myTabControl.SelectionChanged += new EventHandler(myTabControl_SelectionChanged);
			myTabControl.ClosePressed += new EventHandler(myTabControl_ClosePressed);
			myTabControl.MouseUp += new MouseEventHandler(myTabControl_MouseUp);
			myTabControl.DoubleClickTab += new TabControl.DoubleClickTabHandler(myTabControl_DoubleClickTab);
			myTabControl.TabPageIPERenamed += new TabControl.TabPageIPERenamedHandler(myTabControl_TabPageIPERenamed);
			myTabControl.PageDragEnd += new Crownwood.Magic.Controls.TwoPagesEvent(myTabControl_PageDragEnd);
			Controls.Add(myTabControl);

			KeyPreview = true;
			Caption = CAPTION;
			// These two link defaults are also the fallbacks Deserialize uses when the stream
			// lacks them.
			SymbolLinkLevel = ESymbolLinkLevel.FollowsActiveTemplate;
			SymbolLinkTrigger = ESymbolLinkTrigger.SingleClickAndArrowHit;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The toolbar is detached before the pages, and so their data sources, are
				// disposed.
				SetActiveDataSource(null);
				foreach (QTabPage page in Pages)
					page.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Serialization
		/// <summary>
		/// Write order is options first, then a "TabPages" block with one entry per tab in tab
		/// order; Deserialize depends on this order and on TabPagesCount to know how many tabs to
		/// read.
		/// </summary>
		public void Serialize(IFormatter formatter, Stream stream)
		{
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginWrite();
			NamedValues options = new NamedValues("QuotesBoard");
			options["TabPagesCount"] = myTabControl.TabPages.Count;
			options["SelectedTabIndex"] = myTabControl.SelectedIndex;
			options["NewTabCounter"] = myNewTabCounter;
			options["HideTabControl"] = HideTabControl;
			options["ShowLongErgonomicName"] = myShowLongErgonomicName;
			options["SymbolLinkLevel"] = SymbolLinkLevel;
			options["SymbolLinkTrigger"] = SymbolLinkTrigger;
			adapter.Formatter.Serialize(options);
			adapter.Formatter.BeginWriteBlock("TabPages");
			foreach (QTabPage page in Pages)
				page.Serialize(adapter.Formatter, adapter.WriteStream);
			adapter.Formatter.EndWriteBlock();
			adapter.EndWrite();
		}

		private void Deserialize(IFormatter formatter, Stream stream)
		{
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginRead();
			NamedValues options = (NamedValues)adapter.Formatter.Deserialize();
			// The tab count has no fallback and must be present; every other option has a default
			// for streams that lack it.
			int tabCount = options.GetInt32("TabPagesCount");
			// When the counter is missing it falls back to the tab count; with 3 tabs, the next
			// new tab is "Sheet 4".
			myNewTabCounter = options.SafeGetInt32("NewTabCounter", tabCount);
			myShowLongErgonomicName = options.SafeGetBoolean("ShowLongErgonomicName", false);
			SymbolLinkLevel = (ESymbolLinkLevel)options.SafeGet("SymbolLinkLevel", ESymbolLinkLevel.FollowsActiveTemplate);
			SymbolLinkTrigger = (ESymbolLinkTrigger)options.SafeGet("SymbolLinkTrigger", ESymbolLinkTrigger.SingleClickAndArrowHit);
			adapter.Formatter.BeginReadBlock();
			for (int i = 0; i < tabCount; i++)
				addTab(loadTab(adapter.Formatter, adapter.ReadStream), i);
			adapter.Formatter.EndReadBlock();
			adapter.EndRead();

			// The window always has at least one tab.
			if (myTabControl.TabPages.Count == 0)
				addNewTab();
			int selected = options.SafeGetInt32("SelectedTabIndex", 0);
			// An index outside the loaded tabs is ignored, and the last loaded tab stays selected.
			if (selected >= 0 && selected < myTabControl.TabPages.Count)
				myTabControl.SelectedIndex = selected;
			// Applied last, once the pages exist.
			HideTabControl = options.SafeGetBoolean("HideTabControl", false);
		}

		/// <summary>
		/// Wires the page to the same menu and link callbacks that addNewTab uses.
		/// </summary>
		private QTabPage loadTab(IFormatter formatter, Stream stream)
		{
			return new QTabPage(LocalKit, new AddTabOptionsMenuItems(tabOptMenu), new ViewSymbolMenuItems(viewSymbolMenuItems),
				new SendSymbolLinkDelegateType(SendSymbolLink), formatter, stream);
		}

		/// <summary>
		/// Writes one tab to an XML string; restoreTabFromString reverses this, so DeleteTabAction
		/// can keep a deleted sheet as text.
		/// </summary>
		private string saveTabToString(int index)
		{
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
			formatter.BeginWrite();
			((QTabPage)myTabControl.TabPages[index]).Serialize(formatter, formatter.WriteStream);
			formatter.EndWrite();
			return formatter.ContentAsXml;
		}

		private void restoreTabFromString(string content, int index)
		{
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
			formatter.BeginRead(content);
			QTabPage page = loadTab(formatter, formatter.ReadStream);
			formatter.EndRead();
			// The restored page goes back at the given index and becomes the selected tab.
			addTab(page, index);
		}

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			// Pages are named "Tab0", "Tab1" and so on, in tab order.
			int i = 0;
			foreach (QTabPage page in Pages)
				collection.Add("Tab" + (i++), page);
		}
		#endregion

		#region Tabs
		/// <summary>
		/// A new array on each read, with every tab page cast to QTabPage, so code that loops over
		/// it does not see tabs added or removed during the loop.
		/// </summary>
		private QTabPage[] Pages
		{
			get
			{
				QTabPage[] pages = new QTabPage[myTabControl.TabPages.Count];
				for (int i = 0; i < pages.Length; i++)
					pages[i] = (QTabPage)myTabControl.TabPages[i];
				return pages;
			}
		}

		private QTabPage ActivePage
		{
			// Null when nothing is selected or the selected page is not a QTabPage.
			get { return myTabControl.SelectedTab as QTabPage; }
		}

		private void addNewTab()
		{
			// The counter goes up before it is used, so the first tab of a new window is "Sheet
			// 1".
			myNewTabCounter++;
			QTabPage page = new QTabPage(LocalKit, new AddTabOptionsMenuItems(tabOptMenu), new ViewSymbolMenuItems(viewSymbolMenuItems),
				new SendSymbolLinkDelegateType(SendSymbolLink), "Sheet " + myNewTabCounter);
			addTab(page, myTabControl.TabPages.Count);
		}

		private void addTab(QTabPage page, int index)
		{
			// Order matters here: subscribe to the page, apply the name option, insert and select
			// it, then move the toolbar to it.
			page.ActiveDataSourceChanged += new QTabPageEventHandler(OnActiveDataSourceChanged);
			page.QControlSet.fixShowLongErgonomicName(myShowLongErgonomicName);
			myTabControl.TabPages.Insert(index, page);
			myTabControl.SelectedTab = page;
			UpdateActiveDataSource();
		}

		private void removeTabAt(int index)
		{
			QTabPage page = (QTabPage)myTabControl.TabPages[index];
			// When the page owns the toolbar's data source, the toolbar is detached first so it
			// never points at a disposed source.
			if (myActiveDataSource != null && Array.IndexOf(page.AllDataSources, myActiveDataSource) >= 0)
				SetActiveDataSource(null);
			page.ActiveDataSourceChanged -= new QTabPageEventHandler(OnActiveDataSourceChanged);
			myTabControl.TabPages.RemoveAt(index);
			page.Dispose();
			// After the removal, the toolbar follows whichever tab is selected now.
			UpdateActiveDataSource();
		}

		/// <summary>
		/// The menu the data sources show under "Tab options", and the tab strip's own menu.
		/// </summary>
		private bool tabOptMenu(MenuItem item)
		{
			// Adds the current tab options under the given item; it is built fresh on every call,
			// so it always reflects the tabs at that moment.
			item.MenuItems.AddRange(TabOptionMenuItems);
			return true;
		}

		private MenuItem[] TabOptionMenuItems
		{
			get
			{
				// Rename is disabled when there is no selected page, and Delete when only one tab
				// is left.
				string title = ActivePage != null ? ActivePage.Title : "";
				MenuItem add = new MenuItem("Add Tab", delegate { UndoBuffer.Get.Execute(new AddTabAction(this)); });
				MenuItem rename = new MenuItem("Rename Tab " + title, delegate { HideTabControl = false; myTabControl.InPlaceEditTitle(myTabControl.SelectedIndex); });
				rename.Enabled = title.Length > 0;
				MenuItem delete = new MenuItem("Delete Tab " + title, delegate { actionDeleteSelectedTab(); });
				delete.Enabled = myTabControl.TabPages.Count > 1;
				MenuItem hide = new MenuItem("Hide Tabs", delegate { ToggleHideTabs(); });
				hide.Checked = HideTabControl;

				// Layout is four commands, a separator, then one entry per tab; for example, 3
				// tabs give 8 items.
				MenuItem[] items = new MenuItem[5 + myTabControl.TabPages.Count];
				items[0] = add;
				items[1] = rename;
				items[2] = delete;
				items[3] = hide;
				items[4] = new MenuItem("-");
				for (int i = 0; i < myTabControl.TabPages.Count; i++)
				{
					// A per-iteration copy: the for variable i is shared by all iterations, so a
					// delegate capturing i would see its final value.
					int index = i;
					// Only the first nine tabs get an access key, their digit; tab 10 reads "10. "
					// plus its title with no key.
					items[5 + i] = new MenuItem((i < 9 ? "&" : "") + (i + 1) + ". " + myTabControl.TabPages[i].Title,
						delegate { myTabControl.SelectedIndex = index; });
					items[5 + i].Checked = i == myTabControl.SelectedIndex;
				}
				return items;
			}
		}

		/// <summary>
		/// The last tab is not deleted.
		/// </summary>
		private void actionDeleteSelectedTab()
		{
			// Deletion goes through the undo buffer, and only when another tab remains and one is
			// selected.
			if (myTabControl.TabPages.Count > 1 && myTabControl.SelectedIndex >= 0)
				UndoBuffer.Get.Execute(new DeleteTabAction(this, myTabControl.SelectedIndex));
		}

		private void myTabControl_SelectionChanged(object sender, EventArgs e)
		{
			UpdateActiveDataSource();
		}

		private void myTabControl_ClosePressed(object sender, EventArgs e)
		{
			actionDeleteSelectedTab();
		}

		private void myTabControl_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				new ContextMenu(TabOptionMenuItems).Show(myTabControl, new Point(e.X, e.Y));
		}

		private void myTabControl_DoubleClickTab(TabControl sender, TabPage page)
		{
			sender.SelectedTab = page;
			// Starts title editing on the tab; finishing the edit raises TabPageIPERenamed.
			sender.InPlaceEditTitle(sender.TabPages.IndexOf(page));
		}

		private void myTabControl_TabPageIPERenamed(TabControl sender, TabPage page, string oldName)
		{
			// An unchanged name adds no undo step; the action sets the title again and refreshes
			// the caption.
			if (page.Title != oldName)
				UndoBuffer.Get.Execute(new RenameTabAction(this, sender.TabPages.IndexOf(page), oldName, page.Title));
		}

		private void myTabControl_PageDragEnd(TabControl ctrl, int from, int to)
		{
			// The drag has already moved the tab, which MoveTabAction skips the first time it
			// runs.
			UndoBuffer.Get.Execute(new MoveTabAction(this, from, to));
		}
		#endregion

		#region Active data source and toolbar
		private void OnActiveDataSourceChanged(QTabPage page)
		{
			UpdateActiveDataSource();
		}

		private void UpdateActiveDataSource()
		{
			// The toolbar follows the selected page's active data source, or is detached when
			// there is no page.
			SetActiveDataSource(ActivePage != null ? ActivePage.ActiveDataSource : null);
			// For example, "Quotes - Sheet 2".
			Caption = ActivePage != null ? CAPTION + " - " + ActivePage.Title : CAPTION;
		}

		private void SetActiveDataSource(QDataSource dataSource)
		{
			// Setting the same source again makes no toolbar calls, so repeated updates are cheap.
			if (dataSource == myActiveDataSource)
				return;
			if (myActiveDataSource != null)
				myToolbar.OnDataSourceDeactivate(myActiveDataSource);
			myActiveDataSource = dataSource;
			if (myActiveDataSource != null)
				myToolbar.OnDataSourceActivate(myActiveDataSource);
		}

		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myToolbar.Proxies;
		}

		public override void onDeactivate(Form parent)
		{
			// When the window is deactivated, an open cell edit is closed with true passed as the
			// cancel flag.
			if (myActiveDataSource != null)
				myActiveDataSource.CloseInPlaceEditor(true);
		}

		/// <summary>
		/// The grid in use sees keys first, while no tab title is being edited.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The page gets the key first unless a tab title is being edited; the base handler
			// runs only when the page leaves the key unhandled.
			if (!myTabControl.InPlaceEditingActive && ActivePage != null)
				ActivePage.PreviewKey(e);
			if (!e.Handled)
				base.OnKeyDown(e);
		}
		#endregion

		#region Options shared by all sheets
		public bool HideTabControl
		{
			// Stored in the tab control, which is why Deserialize sets it only after the tabs
			// exist.
			get { return myTabControl.HideTabsAlways; }
			set { myTabControl.HideTabsAlways = value; }
		}

		public void ToggleHideTabs()
		{
			// Runs through the undo buffer so the change can be undone.
			UndoBuffer.Get.Execute(new ToggleOptionAction(this, true));
		}

		/// <summary>
		/// Shows the contract name instead of the symbol in every grid of the window.
		/// </summary>
		public bool ShowLongErgonomicName
		{
			get { return myShowLongErgonomicName; }
			set
			{
				// Each page gets the new value, and every grid is invalidated so it redraws with
				// the changed names.
				myShowLongErgonomicName = value;
				foreach (QTabPage page in Pages)
				{
					page.QControlSet.fixShowLongErgonomicName(value);
					foreach (QControl control in page.AllQControls)
						control.Grid.InvalidateAll();
				}
			}
		}

		public void ToggleShowLongErgonomicName()
		{
			UndoBuffer.Get.Execute(new ToggleOptionAction(this, false));
		}

		public MenuItem[] GetAvalancheFormMenuItems()
		{
			return AvalancheFormMenuItems.Get(this);
		}
		#endregion

		#region Symbols
		/// <summary>
		/// Symbols handed to the window from other windows are added to the grid in use.
		/// </summary>
		public void InsertSymbols(string[] symbols)
		{
			// Nothing happens when no grid is active or the array is empty.
			if (myActiveDataSource != null && symbols.Length > 0)
				myActiveDataSource.AppendInstrumentRange(symbols);
		}

		private MenuItem[] viewSymbolMenuItems(string symbol)
		{
			// The query names this window's template as the asker, with the default aggregation.
			return PopUpMenuManager.Instance.GetMenuItemsForSingle(QuotesPlugInFormTemplate.Instance, symbol);
		}

		/// <summary>
		/// A forced link always goes out; otherwise the click has to match the link trigger. The
		/// grid asks with no symbol whether its click links; the row's symbol follows from the
		/// data source's mouse handler.
		/// </summary>
		private bool SendSymbolLink(string symbol, bool doubleClick, bool altPressed, bool forced)
		{
			// Example: with trigger DoubleClick, a double click without Alt links, while the same
			// click with Alt returns false. Only the three triggers tested here match clicks, so
			// with SingleClickAndArrowHit only forced calls pass.
			ESymbolLinkTrigger trigger = GetSymbolLinkTrigger();
			if (forced
				|| (!doubleClick && altPressed && trigger == ESymbolLinkTrigger.AltSingleClick)
				|| (doubleClick && !altPressed && trigger == ESymbolLinkTrigger.DoubleClick)
				|| (!doubleClick && !altPressed && trigger == ESymbolLinkTrigger.SingleClick))
			{
				// A null symbol only answers whether the click links; nothing is sent.
				if (symbol != null)
					SymbolLinksManager.Instance.PropagateLink(this, SymbolLinkLevel, symbol);
				return true;
			}
			return false;
		}

		public int ReplaceSymbol(string oldSymbol, string newSymbol)
		{
			// Total number of replacements across every data source on every tab.
			int count = 0;
			foreach (QTabPage page in Pages)
			{
				foreach (QDataSource dataSource in page.AllDataSources)
					count += dataSource.ReplaceSymbol(oldSymbol, newSymbol);
			}
			return count;
		}
		#endregion

		#region Undo actions
		/// <summary>
		/// Undoing removes the last tab, which is where addNewTab put the new one.
		/// </summary>
		[Serializable]
		private class AddTabAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QuotesPlugInForm myForm;

			public AddTabAction(QuotesPlugInForm form)
			{
				myForm = form;
			}

			public string GetActionName()
			{
				return "Add Tab";
			}

			/// <summary>
			/// Redo reaches here too, so each redo adds a fresh sheet.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				myForm.addNewTab();
				return this;
			}

			/// <summary>
			/// The new tab is the last one; its number is given out again.
			/// </summary>
			public UserAction PerformUndoAction()
			{
				// Depends on the added tab still being the last one when the undo runs.
				myForm.removeTabAt(myForm.myTabControl.TabPages.Count - 1);
				// Gives the number back, so undoing "Sheet 4" and then redoing creates "Sheet 4"
				// again.
				myForm.myNewTabCounter--;
				return this;
			}
		}

		[Serializable]
		private class DeleteTabAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QuotesPlugInForm myForm;
			private int myIndex;
			private string myContent;

			public DeleteTabAction(QuotesPlugInForm form, int index)
			{
				myForm = form;
				myIndex = index;
			}

			public string GetActionName()
			{
				return "Delete Tab";
			}

			/// <summary>
			/// The sheet is saved before it goes, so undo puts it back at the same place.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				// The content is saved again on every redo, so it always matches the tab being
				// removed.
				myContent = myForm.saveTabToString(myIndex);
				myForm.removeTabAt(myIndex);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				// The sheet is rebuilt from the saved XML at its old index and selected.
				myForm.restoreTabFromString(myContent, myIndex);
				return this;
			}
		}

		[Serializable]
		private class RenameTabAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QuotesPlugInForm myForm;
			private int myIndex;
			private string myOldName;
			private string myNewName;

			public RenameTabAction(QuotesPlugInForm form, int index, string oldName, string newName)
			{
				myForm = form;
				myIndex = index;
				myOldName = oldName;
				myNewName = newName;
			}

			public string GetActionName()
			{
				return "Rename Tab";
			}

			public UndoAction PerformUserAction()
			{
				myForm.myTabControl.TabPages[myIndex].Title = myNewName;
				// UpdateActiveDataSource also refreshes the caption, which shows the title.
				myForm.UpdateActiveDataSource();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myTabControl.TabPages[myIndex].Title = myOldName;
				myForm.UpdateActiveDataSource();
				return this;
			}
		}

		[Serializable]
		private class MoveTabAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QuotesPlugInForm myForm;
			private int myFrom;
			private int myTo;
			/// <summary>
			/// True until the first PerformUserAction, which only clears it; every later redo moves
			/// the tab itself.
			/// </summary>
			private bool myFirstTime = true;

			public MoveTabAction(QuotesPlugInForm form, int from, int to)
			{
				myForm = form;
				myFrom = from;
				myTo = to;
			}

			public string GetActionName()
			{
				return "Move Tab";
			}

			/// <summary>
			/// The first time the tab strip has moved the tab already.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				if (!myFirstTime)
					myForm.myTabControl.MoveTab(myFrom, myTo);
				myFirstTime = false;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				// Undo moves the tab from myTo back to myFrom.
				myForm.myTabControl.MoveTab(myTo, myFrom);
				return this;
			}
		}

		/// <summary>
		/// Toggles the tab strip (hideTabs) or the contract names; undo toggles back.
		/// </summary>
		[Serializable]
		private class ToggleOptionAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QuotesPlugInForm myForm;
			private bool myHideTabs;

			public ToggleOptionAction(QuotesPlugInForm form, bool hideTabs)
			{
				myForm = form;
				myHideTabs = hideTabs;
			}

			public string GetActionName()
			{
				return myHideTabs ? "Toggle Tabs Visibility" : "Toggle Contract Name";
			}

			public UndoAction PerformUserAction()
			{
				if (myHideTabs)
					myForm.HideTabControl = !myForm.HideTabControl;
				else
					myForm.ShowLongErgonomicName = !myForm.ShowLongErgonomicName;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				// Toggling twice restores the old value, so undo just toggles again.
				PerformUserAction();
				return this;
			}
		}
		#endregion
	}
}
