/*
 * Shows news stories on tabbed pages of one window. Each page keeps its own filter, settings and
 * news panel, and a single shared toolbar is handed to whichever page is active. myPages and the
 * TabControl's TabPages are kept in the same order, so one index addresses both. Code that changes
 * tabs itself raises myIsChangingTabs while doing so, so that only a tab the user picks goes
 * through the undo buffer. After deserialization, the saved pages are parked in mySerPages until
 * OnDeserialization can build their controls.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility.News;
using LorleZo;

namespace Avalanche.Application.News
{
	/// <summary>
	/// The news headlines window: one tab a page, each page listing the stories of its own filter
	/// in a news panel. The news toolbar works on the active page. Tabs are added, renamed and
	/// deleted, and the active tab changed, through undoable actions.
	/// </summary>
	[Serializable]
	public class NewsWindow : AvalancheFormBase, ISerializable, IDeserializationCallback
	{
		private NewsFacet myFacet;
		private TabControl myTabs;
		/// <summary>
		/// PageData entries in the same order as myTabs.TabPages; the index of a page here is its
		/// tab index.
		/// </summary>
		private ArrayList myPages = new ArrayList();
		private NewsToolbarEx myToolbar;
		private NewsPropertiesExt myDefaultProperties = new NewsPropertiesExt();
		private int myNewTabPageCounter;
		/// <summary>
		/// -1 means no page is active; ActivePage is then null.
		/// </summary>
		private int myActiveTab = -1;
		/// <summary>
		/// While true, OnSelectedTabChanged ignores the events raised by this class's own changes
		/// to the TabControl.
		/// </summary>
		private bool myIsChangingTabs;
		private MenuItem myTabsMenu;

		/// <summary>
		/// Pages and active index read by the serialization constructor, held until
		/// OnDeserialization creates the controls.
		/// </summary>
		private PageData[] mySerPages;
		private int mySerActiveTab;

		/// <summary>
		/// A new window with one page listing the stories of initialFilter, or of the kit's
		/// default filter when there is none.
		/// </summary>
		public NewsWindow(Kit kit, FormTemplate template, NewsFilter initialFilter)
		{
			myFacet = (NewsFacet)kit;
			myTemplate = template;
			initWindow();
			CreateNewTabPage("News", initialFilter != null ? initialFilter : myFacet.CreateDefaultFilter());
		}

		protected NewsWindow(SerializationInfo info, StreamingContext context)
		{
			// The streaming context must carry an IDictionary keyed by typeof(Kit); any other
			// context fails on the cast.
			IDictionary kitParameters = (IDictionary)context.Context;
			myFacet = (NewsFacet)kitParameters[typeof(Kit)];
			mySerPages = (PageData[])info.GetValue("Pages", typeof(PageData[]));
			mySerActiveTab = info.GetInt32("ActiveTab");
			myDefaultProperties = (NewsPropertiesExt)info.GetValue("DefaultProperties", typeof(NewsPropertiesExt));
			myNewTabPageCounter = info.GetInt32("NewTabPageCounter");
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Pages is a fresh array copy of myPages, so the stored data doesn't track later
			// changes to the list.
			info.AddValue("Pages", Pages);
			info.AddValue("ActiveTab", ActiveTab);
			info.AddValue("DefaultProperties", myDefaultProperties);
			info.AddValue("NewTabPageCounter", myNewTabPageCounter);
		}

		public void OnDeserialization(object sender)
		{
			// Controls are built only here, after the whole object graph is deserialized, so the
			// PageData objects are complete before panels are made from them.
			initWindow();
			for (int i = 0; i < mySerPages.Length; i++)
				InsertPageAt(mySerPages[i], i);
			SetActiveTab(mySerActiveTab);
			mySerPages = null;
		}

		private void initWindow()
		{
			Caption = "News";
			myToolbar = new NewsToolbarEx();
			myTabs = new TabControl();
			myTabs.Dock = DockStyle.Fill;
			myTabs.SelectedIndexChanged += new EventHandler(OnSelectedTabChanged);
			Controls.Add(myTabs);
			myTabsMenu = new MenuItem("&Tabs");
			// A MenuItem with no child items raises no Popup. This separator keeps the menu a
			// popup until OnTabsMenuPopup replaces its items.
			myTabsMenu.MenuItems.Add(new MenuItem("-"));
			myTabsMenu.Popup += new EventHandler(OnTabsMenuPopup);
		}

		protected override void Dispose(bool disposing)
		{
			// The Tabs menu is not part of Controls, so the form's own disposal does not reach it.
			if (disposing && myTabsMenu != null)
				myTabsMenu.Dispose();
			base.Dispose(disposing);
		}

		public override void DoDefaultInit()
		{
		}

		#region Pages

		public PageData[] Pages
		{
			get { return (PageData[])myPages.ToArray(typeof(PageData)); }
		}

		private PageData ActivePage
		{
			// Falls back to null for -1 and for any index that is out of range after a delete.
			get { return myActiveTab >= 0 && myActiveTab < myPages.Count ? (PageData)myPages[myActiveTab] : null; }
		}

		public int ActiveTab
		{
			get { return myActiveTab; }
			set { SetActiveTab(value); }
		}

		/// <summary>
		/// Shows the page at index; the toolbar then works on that page.
		/// </summary>
		public void SetActiveTab(int index)
		{
			// Out-of-range indexes are ignored, so the active tab and toolbar stay as they were.
			if (index < 0 || index >= myPages.Count)
				return;
			myIsChangingTabs = true;
			try
			{
				myTabs.SelectedIndex = index;
			}
			finally
			{
				myIsChangingTabs = false;
			}
			myActiveTab = index;
			UpdateToolbar();
		}

		/// <summary>
		/// Renames the active page.
		/// </summary>
		public void SetSheetName(string name)
		{
			if (ActivePage != null)
				ActivePage.Name = name;
		}

		public void InsertPageAt(PageData page, int index)
		{
			// Clamps the index into 0..Count: with 3 pages, 7 becomes 3 (an append) and -2 becomes
			// 0.
			index = Math.Max(0, Math.Min(index, myPages.Count));
			TabPage tabPage = new TabPage(page.Name);
			NewsPanel panel = new NewsPanel(myFacet, this, page.Properties, myToolbar);
			panel.Dock = DockStyle.Fill;
			panel.SubscribeToWindowEvents(new EventHandler(OnPanelClose), new EventHandler(OnPanelMinimize), new EventHandler(OnPanelMaximize));
			tabPage.Controls.Add(panel);
			page.TabPage = tabPage;
			myPages.Insert(index, page);
			myIsChangingTabs = true;
			try
			{
				// Inserting into the TabControl can change its selection; the flag keeps that from
				// being taken as a user choice.
				myTabs.TabPages.Insert(index, tabPage);
			}
			finally
			{
				myIsChangingTabs = false;
			}
			page.Panel = panel;
			SetActiveTab(index);
		}

		public void DeletePageAt(int index)
		{
			if (index < 0 || index >= myPages.Count)
				return;
			PageData page = (PageData)myPages[index];
			myPages.RemoveAt(index);
			myIsChangingTabs = true;
			try
			{
				myTabs.TabPages.Remove(page.TabPage);
			}
			finally
			{
				myIsChangingTabs = false;
			}
			// The shared toolbar lets go of the removed panel before that panel's tab is disposed.
			if (myToolbar.NewsPanel == page.Panel)
				myToolbar.NewsPanel = null;
			page.TabPage.Dispose();
			page.Panel = null;
			page.TabPage = null;
			// Resetting to -1 first means ActivePage is null when no page remains and SetActiveTab
			// returns early.
			myActiveTab = -1;
			// The page that slid into the deleted slot becomes active, or the new last one.
			// Deleting index 2 of 3 leaves 2 pages and activates index 1.
			SetActiveTab(Math.Min(index, myPages.Count - 1));
		}

		/// <summary>
		/// Adds a page named "News n" with the default settings and the kit's default filter.
		/// </summary>
		public void CreateNewTabPage()
		{
			// The counter is incremented before use, so the first call names the page "News 1".
			CreateNewTabPage("News " + (++myNewTabPageCounter), myFacet.CreateDefaultFilter());
		}

		public void CreateNewTabPage(string name, NewsFilter filter)
		{
			// The page gets DefaultProperties.Clone() rather than the shared DefaultProperties
			// object itself.
			InsertPageAt(new PageData(name, DefaultProperties.Clone(), filter), myPages.Count);
		}

		public void DecNewTabPageCounter()
		{
			// Never lowers the counter below zero.
			if (myNewTabPageCounter > 0)
				myNewTabPageCounter--;
		}

		/// <summary>
		/// The settings new pages of this window start with.
		/// </summary>
		public NewsPropertiesExt DefaultProperties
		{
			get { return myDefaultProperties; }
			set { myDefaultProperties = value; }
		}

		#endregion

		#region Active page state

		public NewsFilter NewsFilter
		{
			get { return ActivePage != null ? ActivePage.Filter : null; }
			set
			{
				if (ActivePage != null)
				{
					ActivePage.Filter = value;
					UpdateToolbar();
				}
			}
		}

		public NewsListColumn[] Columns
		{
			get { return ActivePage != null ? ActivePage.Properties.TableProperties.Columns : null; }
			set
			{
				if (ActivePage == null)
					return;
				ActivePage.Properties.TableProperties.Columns = value;
				// The new columns go both into the stored settings and to the live panel.
				ActivePage.Panel.ChangeColumnParameters(value);
			}
		}

		public NewsFilterList NewsFilterList
		{
			// Throws InvalidCastException when the template is not a NewsTemplate.
			get { return ((NewsTemplate)Template).NewsFilterList; }
			set { ((NewsTemplate)Template).NewsFilterList = value; }
		}

		public bool ShowScrollbars
		{
			get { return ActivePage != null && ActivePage.ShowScrollbars; }
			set
			{
				if (ActivePage != null)
					ActivePage.ShowScrollbars = value;
			}
		}

		public bool IsAscending
		{
			get { return ActivePage != null && ActivePage.IsAscending; }
			set
			{
				if (ActivePage != null)
					ActivePage.IsAscending = value;
			}
		}

		/// <summary>
		/// Gives the toolbar to the active page and shows that page's search on it.
		/// </summary>
		public void UpdateToolbar()
		{
			PageData page = ActivePage;
			myToolbar.NewsPanel = page != null ? page.Panel : null;
			// With no filter, the toolbar is still handed to the page but its fields are left as
			// they were.
			if (page == null || page.Filter == null)
				return;
			NewsFilter filter = page.Filter;
			string keyword = "";
			if (filter[StandardNewsAttributes.SEARCH_STRING].Length > 0)
			{
				UniversalSearchString search = filter[StandardNewsAttributes.SEARCH_STRING].GetValue(0) as UniversalSearchString;
				if (search != null)
					keyword = search.FilterText.Replace("{", " ").Replace("}", " ").Trim();
			}
			string service = "";
			uint storyNumber = 0;
			if (filter[StandardNewsAttributes.SERVICE_NUM].Length > 0)
			{
				ServiceAndNumberID id = filter[StandardNewsAttributes.SERVICE_NUM].GetValue(0) as ServiceAndNumberID;
				if (id != null)
				{
					service = id.Service;
					storyNumber = id.Number;
				}
			}
			// A category is shown only when the filter has exactly one. None, two or more give "",
			// and a non-string value also ends as "" through the ?? below.
			string category = filter[StandardNewsAttributes.CATEGORY].Length == 1 ? filter[StandardNewsAttributes.CATEGORY][0] as string : "";
			page.Panel.UpdateToolbar(keyword, service, storyNumber, category ?? "");
		}

		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myToolbar.Proxies;
		}

		#endregion

		#region Menus and events

		public override MenuItem[] TopLevelMenuItems
		{
			get { return new MenuItem[] { myTabsMenu }; }
		}

		private void OnTabsMenuPopup(object sender, EventArgs e)
		{
			// The menu is rebuilt on every opening, so the filter list and the Delete state are
			// always current.
			myTabsMenu.MenuItems.Clear();
			myTabsMenu.MenuItems.Add(new MenuItem("&New Tab", new EventHandler(OnNewTab)));
			MenuItem fromFilter = new MenuItem("New Tab From &Filter");
			NewsFilterInfo[] filters = NewsFilterList != null ? NewsFilterList.Filters : null;
			if (filters != null)
			{
				foreach (NewsFilterInfo info in filters)
				{
					// A copy for each iteration, so each delegate captures its own filter instead
					// of the shared loop variable.
					NewsFilterInfo filterInfo = info;
					fromFilter.MenuItems.Add(new MenuItem(filterInfo.Name, delegate
					{
						UndoBuffer.Get.Execute(new CreateNewTabPageFromFilterAction(this, filterInfo.Name, filterInfo.Filter));
					}));
				}
			}
			fromFilter.Enabled = fromFilter.MenuItems.Count > 0;
			myTabsMenu.MenuItems.Add(fromFilter);
			myTabsMenu.MenuItems.Add(new MenuItem("&Rename Tab...", new EventHandler(OnRenameTab)));
			MenuItem delete = new MenuItem("&Delete Tab", new EventHandler(OnDeleteTab));
			// Delete stays disabled on the last page, so the window always keeps one page.
			delete.Enabled = myPages.Count > 1;
			myTabsMenu.MenuItems.Add(delete);
		}

		private void OnNewTab(object sender, EventArgs e)
		{
			UndoBuffer.Get.Execute(new CreateNewTabPageAction(this));
		}

		private void OnRenameTab(object sender, EventArgs e)
		{
			if (ActivePage == null)
				return;
			string name = ActivePage.Name;
			// Accepted only when the dialog is confirmed, the name isn't blank and it differs from
			// the current name. The trimmed name is stored.
			if (InputBox.Execute("Rename Tab", "Tab name:", ref name, this) && name.Trim().Length > 0 && name != ActivePage.Name)
				UndoBuffer.Get.Execute(new RenameTabPageAction(this, ActivePage.Name, name.Trim()));
		}

		private void OnDeleteTab(object sender, EventArgs e)
		{
			if (myPages.Count > 1)
				UndoBuffer.Get.Execute(new DeleteTabPageAction(this, myActiveTab));
		}

		/// <summary>
		/// A tab the user picks becomes active through an undoable action.
		/// </summary>
		private void OnSelectedTabChanged(object sender, EventArgs e)
		{
			// Skips changes made by this class, a cleared selection (-1) and a reselection of the
			// active tab.
			if (myIsChangingTabs || myTabs.SelectedIndex < 0 || myTabs.SelectedIndex == myActiveTab)
				return;
			int oldTab = myActiveTab;
			// The active tab is switched before the undo action is executed; oldTab is kept so the
			// action knows where to return.
			myActiveTab = myTabs.SelectedIndex;
			UpdateToolbar();
			UndoBuffer.Get.Execute(new ChangeActiveTabAction(this, oldTab, myActiveTab));
		}

		private void OnPanelClose(object sender, EventArgs e)
		{
			Close();
		}

		private void OnPanelMinimize(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
		}

		private void OnPanelMaximize(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Maximized;
		}

		#endregion
	}
}
