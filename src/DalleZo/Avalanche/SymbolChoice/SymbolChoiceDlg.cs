/*
 * Lets the user find and choose symbols through the kit's search facet. A typed query becomes a
 * LiveSymbolSearch whose status events fill the category list. Selecting a category starts a
 * LiveSymbolList or LiveForexList whose events fill the symbol list. Each live object is
 * unsubscribed and has its ref count decremented when it is replaced or the dialog is disposed.
 * Status callbacks are marshalled to the UI thread with BeginInvoke, and events from replaced
 * objects are ignored. Additional searches of the kit get their own tab pages, and the search
 * preferences are a static object shared by every instance.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.SymbolChoice
{
	/// <summary>
	/// The full symbol choice. The Search page looks the text up through the kit's
	/// SymbolSearchFacet (by ID, by description or by exchange), lists the categories found and,
	/// for the selected one, its symbols or forex rates. Each additional search of the kit gets a
	/// page of its own. GetResult gives the chosen symbols after OK.
	/// </summary>
	public class SymbolChoiceDlg : Form
	{
		/// <summary>
		/// The search preferences, shared by every symbol choice of the session.
		/// </summary>
		internal static SymbolChoiceDefaults Defaults = SymbolChoiceDefaults.CreateDefault();

		/// <summary>
		/// The search type of symbol autocompletion, shared with SymbolsAutoComplete.
		/// </summary>
		internal static readonly AutoCompleteDefaults AutoCompleteDefaults = new AutoCompleteDefaults();

		public SymbolChoiceDlg(string initString, Kit kit, bool multiChoice, bool showExpiredSymbols)
		{
			// A kit that is not a SymbolSearchFacet leaves myFacet null: no additional pages are
			// added and the Search button stays disabled.
			myFacet = kit as SymbolSearchFacet;
			// This must be set before InitializeComponent, which copies it into
			// lvSymbols.MultiSelect.
			myMultiChoice = multiChoice;
			myShowExpiredSymbols = showExpiredSymbols;

			InitializeComponent();
			ApplyDefaults();

			if (myFacet != null)
			{
				foreach (string designator in myFacet.GetAdditionalSearchDesignators())
				{
					AddAdditionalSearch(myFacet.GetAdditionalSearch(designator));
				}
			}
			btnSearch.Enabled = myFacet != null;

			txtSearch.Text = initString;
			// A non-blank initial text starts a search at once; a blank one waits for the Search
			// button.
			if (myFacet != null && initString.Trim().Length > 0)
			{
				StartSearch();
			}
		}

		#region Properties set by SymbolChoice
		/// <summary>
		/// The dialog has no page of previous prices; every caller keeps it hidden.
		/// </summary>
		public bool NumPrevPricesVisible { get; set; }

		/// <summary>
		/// The dialog has no continuation page; no caller asks for one.
		/// </summary>
		public bool ContinuationTabVisible { get; set; }

		/// <summary>
		/// When hidden, symbols are returned as they are, never as forwards.
		/// </summary>
		public bool ReturnAsForwardsVisible
		{
			get { return chkReturnAsForwards.Visible; }
			set { chkReturnAsForwards.Visible = value; }
		}

		/// <summary>
		/// Only categories of this type are listed; null lists all.
		/// </summary>
		public SymbolType SymbolTypeFilter
		{
			get { return mySymbolTypeFilter; }
			set
			{
				mySymbolTypeFilter = value;
				// Changing the filter refills the categories from the current search, without
				// starting a new search.
				FillCategories();
			}
		}

		public void ApplySymbolTypeFilterToAdditionalSearches(SymbolType filter)
		{
			foreach (AdditionalSearch search in myAdditionalSearches.Values)
			{
				search.SetSymbolTypeFilter(filter);
			}
		}
		#endregion

		/// <summary>
		/// The chosen symbols: the hits of the additional search whose page is shown, else the
		/// selected symbols of the Search page, else the text typed there.
		/// </summary>
		public string[] GetResult()
		{
			// The Search page is not a key of the Hashtable, so the lookup gives null there and
			// the code falls through to the list selection.
			AdditionalSearch additional = myAdditionalSearches[tabPages.SelectedTab] as AdditionalSearch;
			if (additional != null)
			{
				return additional.Hits;
			}

			ArrayList result = new ArrayList();
			foreach (ListViewItem item in lvSymbols.SelectedItems)
			{
				result.Add(ResultFor(item.Tag));
			}
			// With nothing selected, the typed text itself is the result: typing " abc " returns a
			// single entry, "ABC", since the box upper-cases input and the text is trimmed.
			if (result.Count == 0 && txtSearch.Text.Trim().Length > 0)
			{
				result.Add(txtSearch.Text.Trim());
			}
			return (string[])result.ToArray(typeof(string));
		}

		/// <summary>
		/// Closes the dialog with OK; additional searches call it when the user picks a hit.
		/// </summary>
		public void ExitOk()
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private string ResultFor(object hit)
		{
			SearchedSymbol symbol = hit as SearchedSymbol;
			if (symbol != null)
			{
				// The forward is returned only when the check box is visible and checked and the
				// symbol has a non-empty Forward. Otherwise the plain Symbol is returned.
				bool asForward = chkReturnAsForwards.Visible && chkReturnAsForwards.Checked &&
					symbol.Forward != null && symbol.Forward.Length > 0;
				return asForward ? symbol.Forward : symbol.Symbol;
			}
			// Symbol list items are tagged only with SearchedSymbol or SearchedForex, so anything
			// that is not a symbol is taken as a forex.
			return ((SearchedForex)hit).Symbol;
		}

		#region Searching
		private void StartSearch()
		{
			string query = txtSearch.Text.Trim();
			if (myFacet == null || query.Length == 0)
			{
				return;
			}
			// In automatic mode the first search is always by ID ('I'). Otherwise Exchange wins
			// over Description, which wins over ID: with Description checked the type is 'D'.
			char searchType = Defaults.SearchTypeAutomatic ? 'I' : rbByExchange.Checked ? 'E' : rbByDescription.Checked ? 'D' : 'I';
			SetSearch(myFacet.GetSymbolSearchFor(searchType, query, Defaults.HideSessionSymbols));
		}

		private void SetSearch(LiveSymbolSearch search)
		{
			// Releasing first also clears both lists, so results of the old search never stay on
			// screen.
			ReleaseSearch();
			mySearch = search;
			if (mySearch == null)
			{
				// A facet that returns no search object shows an error status and leaves the lists
				// empty.
				ffSearch.SetStatus(StatusCode.Error);
				return;
			}
			mySearch.StatusChangedEvent += new StatusChanged(OnSearchStatusChanged);
			// The search may be done already.
			OnSearchStatusChanged(mySearch);
		}

		private void OnSearchStatusChanged(StatusSource source)
		{
			// Status events may come from another thread; the call is re-posted to the UI thread
			// before any control is touched.
			if (InvokeRequired)
			{
				BeginInvoke(new StatusChanged(OnSearchStatusChanged), new object[] { source });
				return;
			}
			// Events still queued from a search that has since been replaced are dropped here.
			if (source != mySearch)
			{
				return;
			}
			ffSearch.SetStatus(mySearch.StatusCode);
			if (mySearch.StatusCode == StatusCode.Downloading)
			{
				// While downloading, only the feedback changes; the lists wait for a later event.
				return;
			}

			// Automatic search: by ID first, then by description when nothing matched.
			if (Defaults.SearchTypeAutomatic && !mySearch.ByDescription &&
				(mySearch.StatusCode != StatusCode.Ok || mySearch.Hits.Length == 0))
			{
				// This runs only while the current search is not ByDescription, which keeps the
				// fallback from repeating.
				SetSearch(myFacet.GetSymbolSearchFor('D', txtSearch.Text.Trim(), Defaults.HideSessionSymbols));
				return;
			}
			FillCategories();
		}

		/// <summary>
		/// Builds the category list from an Ok search and then picks a selection. The first
		/// category of an auto-select type wins; failing that, a single category is chosen on its
		/// own. For example, hits of a future and a stock with only stocks auto-selected select the
		/// stock.
		/// </summary>
		private void FillCategories()
		{
			lvCategories.BeginUpdate();
			lvCategories.Items.Clear();
			if (mySearch != null && mySearch.StatusCode == StatusCode.Ok)
			{
				foreach (SymbolCategory category in mySearch.Hits)
				{
					// Categories are compared by TypeCode, so a filter matches types that have
					// equal codes even when they are different objects.
					if (mySymbolTypeFilter != null && category.SymbolType.TypeCode != mySymbolTypeFilter.TypeCode)
					{
						continue;
					}
					ListViewItem item = new ListViewItem(new string[] {
						category.Symbol, category.Desc, category.Exchange, category.SymbolType.ShortName, category.Source });
					item.Tag = category;
					lvCategories.Items.Add(item);
				}
			}
			lvCategories.EndUpdate();

			ListViewItem select = null;
			foreach (ListViewItem item in lvCategories.Items)
			{
				if (IsAutoSelected(((SymbolCategory)item.Tag).SymbolType))
				{
					select = item;
					break;
				}
			}
			if (select == null && lvCategories.Items.Count == 1)
			{
				select = lvCategories.Items[0];
			}
			if (select != null)
			{
				// Setting Selected raises SelectedIndexChanged, which runs OnCategorySelected and
				// loads that category's symbols.
				select.Selected = true;
			}
			else
			{
				// With no selection the symbol list is released and cleared, so it never shows
				// symbols of an earlier category.
				SetList(null, null);
			}
		}

		private static bool IsAutoSelected(SymbolType type)
		{
			foreach (SymbolType autoType in Defaults.AutoSelSymbolTypes)
			{
				if (autoType.TypeCode == type.TypeCode)
				{
					return true;
				}
			}
			return false;
		}

		private void OnCategorySelected(object sender, EventArgs e)
		{
			// SelectedIndexChanged also fires when the selection is cleared; then nothing is
			// loaded.
			if (lvCategories.SelectedItems.Count == 0)
			{
				return;
			}
			SymbolCategory category = (SymbolCategory)lvCategories.SelectedItems[0].Tag;
			if (mySearch != null && mySearch.ForForex)
			{
				SetList(null, category.GetForexes());
			}
			else
			{
				// The flag passed is true when expired symbols are not to be shown.
				SetList(category.GetSymbols(!myShowExpiredSymbols), null);
			}
		}

		/// <summary>
		/// Exactly one of the two lists is expected to be non-null, or both null to clear. The
		/// previous list is always released first.
		/// </summary>
		private void SetList(LiveSymbolList symbols, LiveForexList forexes)
		{
			ReleaseList();
			mySymbolList = symbols;
			myForexList = forexes;
			// The symbol list takes precedence; the forex list is used only when there is no
			// symbol list.
			StatusSource list = (StatusSource)mySymbolList ?? myForexList;
			if (list != null)
			{
				list.StatusChangedEvent += new StatusChanged(OnListStatusChanged);
				// This is called once at once, in case the list is already complete before the
				// handler was added.
				OnListStatusChanged(list);
			}
			else
			{
				lvSymbols.Items.Clear();
			}
		}

		private void OnListStatusChanged(StatusSource source)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new StatusChanged(OnListStatusChanged), new object[] { source });
				return;
			}
			if (source != mySymbolList && source != myForexList)
			{
				return;
			}
			ffSearch.SetStatus(source.StatusCode);
			lvSymbols.BeginUpdate();
			lvSymbols.Items.Clear();
			// A status other than Ok leaves the symbol list empty while the feedback shows that
			// status.
			if (source.StatusCode == StatusCode.Ok)
			{
				if (mySymbolList != null)
				{
					foreach (SearchedSymbol symbol in mySymbolList.Hits)
					{
						ListViewItem item = new ListViewItem(new string[] { symbol.Symbol, symbol.Desc, symbol.Exchange, symbol.Forward });
						item.Tag = symbol;
						lvSymbols.Items.Add(item);
					}
				}
				else
				{
					foreach (SearchedForex forex in myForexList.Hits)
					{
						ListViewItem item = new ListViewItem(new string[] { forex.Symbol, forex.Contributor, forex.Currency, forex.Delivery });
						item.Tag = forex;
						lvSymbols.Items.Add(item);
					}
				}
			}
			lvSymbols.EndUpdate();
		}

		private void ReleaseSearch()
		{
			if (mySearch != null)
			{
				// A new delegate for the same method and target compares equal, so this removes
				// the handler added in SetSearch before the search is cancelled and released.
				mySearch.StatusChangedEvent -= new StatusChanged(OnSearchStatusChanged);
				mySearch.CancelSearch();
				mySearch.DecrementRefCount();
				mySearch = null;
			}
			lvCategories.Items.Clear();
			SetList(null, null);
		}

		private void ReleaseList()
		{
			if (mySymbolList != null)
			{
				mySymbolList.StatusChangedEvent -= new StatusChanged(OnListStatusChanged);
				mySymbolList.DecrementRefCount();
				mySymbolList = null;
			}
			if (myForexList != null)
			{
				myForexList.StatusChangedEvent -= new StatusChanged(OnListStatusChanged);
				myForexList.DecrementRefCount();
				myForexList = null;
			}
		}
		#endregion

		#region Additional searches
		/// <summary>
		/// A search that is not a Control gets no page and is not recorded, so GetResult never sees
		/// it.
		/// </summary>
		private void AddAdditionalSearch(AdditionalSearch search)
		{
			Control control = search as Control;
			if (control == null)
			{
				return;
			}
			search.SetMulti(myMultiChoice);
			TabPage page = new TabPage(search.Title);
			control.Dock = DockStyle.Fill;
			page.Controls.Add(control);
			tabPages.TabPages.Add(page);
			// The page is the key that GetResult and OnPageChanged use to find the search behind
			// the shown tab.
			myAdditionalSearches[page] = search;
		}

		private void OnPageChanged(object sender, EventArgs e)
		{
			AdditionalSearch search = myAdditionalSearches[tabPages.SelectedTab] as AdditionalSearch;
			Control entry = search != null ? search.SearchEntryControl : txtSearch;
			// Enter starts a search on the Search page but confirms the dialog on an additional
			// page.
			AcceptButton = search != null ? btnOK : btnSearch;
			if (entry != null)
			{
				entry.Focus();
			}
		}
		#endregion

		#region Preferences
		/// <summary>
		/// Exchange is never preset. OnSearchTypeClick stores only whether ID is checked, so
		/// choosing Exchange saves SearchByID as false, and the next dialog opens with Description
		/// checked. In automatic mode all three buttons are disabled.
		/// </summary>
		private void ApplyDefaults()
		{
			rbById.Checked = Defaults.SearchByID;
			rbByDescription.Checked = !Defaults.SearchByID;
			rbById.Enabled = rbByDescription.Enabled = rbByExchange.Enabled = !Defaults.SearchTypeAutomatic;
			chkReturnAsForwards.Checked = Defaults.ReturnAsForwards;
		}

		private void OnPreferencesClick(object sender, EventArgs e)
		{
			using (SymbolChoicePreferences dlg = new SymbolChoicePreferences(Defaults))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					// The new preferences replace the shared static object, so later dialogs start
					// with them too.
					Defaults = dlg.GetResult();
					ApplyDefaults();
				}
			}
		}

		private void OnSearchTypeClick(object sender, EventArgs e)
		{
			Defaults.SearchByID = rbById.Checked;
		}

		private void OnReturnAsForwardsClick(object sender, EventArgs e)
		{
			Defaults.ReturnAsForwards = chkReturnAsForwards.Checked;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Releasing the search also releases the symbol or forex list, so no live object
				// keeps a handler into the disposed form.
				ReleaseSearch();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls. txtSearch upper-cases what is typed, and lvSymbols allows several
		/// selections only when myMultiChoice was already set.
		/// </summary>
		private void InitializeComponent()
		{
			tabPages = new TabControl();
			pageSearch = new TabPage();
			txtSearch = new TextBox();
			btnSearch = new Button();
			rbById = new RadioButton();
			rbByDescription = new RadioButton();
			rbByExchange = new RadioButton();
			ffSearch = new FinderFeedback();
			lvCategories = new ListView();
			lvSymbols = new ListView();
			chkReturnAsForwards = new CheckBox();
			btnPreferences = new Button();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();

			txtSearch.CharacterCasing = CharacterCasing.Upper;
			txtSearch.Location = new Point(8, 10);
			txtSearch.Size = new Size(300, 21);
			txtSearch.TabIndex = 0;

			btnSearch.Location = new Point(316, 8);
			btnSearch.Size = new Size(80, 24);
			btnSearch.TabIndex = 1;
			btnSearch.Text = "Search";
			btnSearch.Click += new EventHandler(delegate(object sender, EventArgs e) { StartSearch(); });

			ffSearch.Location = new Point(404, 10);
			ffSearch.Size = new Size(80, 20);

			rbById.Location = new Point(8, 36);
			rbById.Size = new Size(60, 20);
			rbById.Text = "ID";
			rbById.Click += new EventHandler(OnSearchTypeClick);
			rbByDescription.Location = new Point(72, 36);
			rbByDescription.Size = new Size(100, 20);
			rbByDescription.Text = "Description";
			rbByDescription.Click += new EventHandler(OnSearchTypeClick);
			rbByExchange.Location = new Point(176, 36);
			rbByExchange.Size = new Size(90, 20);
			rbByExchange.Text = "Exchange";
			rbByExchange.Click += new EventHandler(OnSearchTypeClick);

			lvCategories.Location = new Point(8, 62);
			lvCategories.Size = new Size(496, 130);
			lvCategories.View = View.Details;
			lvCategories.FullRowSelect = true;
			lvCategories.HideSelection = false;
			lvCategories.MultiSelect = false;
			lvCategories.Columns.Add("Symbol", 80);
			lvCategories.Columns.Add("Description", 200);
			lvCategories.Columns.Add("Exchange", 80);
			lvCategories.Columns.Add("Type", 60);
			lvCategories.Columns.Add("Source", 70);
			lvCategories.SelectedIndexChanged += new EventHandler(OnCategorySelected);

			lvSymbols.Location = new Point(8, 198);
			lvSymbols.Size = new Size(496, 150);
			lvSymbols.View = View.Details;
			lvSymbols.FullRowSelect = true;
			lvSymbols.HideSelection = false;
			lvSymbols.MultiSelect = myMultiChoice;
			lvSymbols.Columns.Add("Symbol", 110);
			lvSymbols.Columns.Add("Description", 200);
			lvSymbols.Columns.Add("Exchange", 90);
			lvSymbols.Columns.Add("Forward", 90);
			lvSymbols.DoubleClick += new EventHandler(delegate(object sender, EventArgs e) { ExitOk(); });

			chkReturnAsForwards.Location = new Point(8, 354);
			chkReturnAsForwards.Size = new Size(200, 20);
			chkReturnAsForwards.Text = "Return as forwards";
			chkReturnAsForwards.Click += new EventHandler(OnReturnAsForwardsClick);

			pageSearch.Text = "Search";
			pageSearch.Controls.AddRange(new Control[] {
				txtSearch, btnSearch, ffSearch, rbById, rbByDescription, rbByExchange,
				lvCategories, lvSymbols, chkReturnAsForwards });

			tabPages.Location = new Point(4, 4);
			tabPages.Size = new Size(520, 404);
			tabPages.TabPages.Add(pageSearch);
			tabPages.SelectedIndexChanged += new EventHandler(OnPageChanged);

			btnPreferences.Location = new Point(8, 416);
			btnPreferences.Size = new Size(96, 24);
			btnPreferences.Text = "Preferences...";
			btnPreferences.Click += new EventHandler(OnPreferencesClick);

			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(356, 416);
			btnOK.Size = new Size(80, 24);
			btnOK.Text = "OK";

			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(442, 416);
			btnCancel.Size = new Size(80, 24);
			btnCancel.Text = "Cancel";

			AcceptButton = btnSearch;
			CancelButton = btnCancel;
			ClientSize = new Size(528, 448);
			Controls.AddRange(new Control[] { tabPages, btnPreferences, btnOK, btnCancel });
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Symbol Choice";
			ResumeLayout(false);
		}

		public Button btnOK;
		private Button btnCancel;
		private Button btnSearch;
		private Button btnPreferences;
		private TabControl tabPages;
		private TabPage pageSearch;
		private TextBox txtSearch;
		private RadioButton rbById;
		private RadioButton rbByDescription;
		private RadioButton rbByExchange;
		private FinderFeedback ffSearch;
		private ListView lvCategories;
		private ListView lvSymbols;
		private CheckBox chkReturnAsForwards;

		private SymbolSearchFacet myFacet;
		private bool myMultiChoice;
		private bool myShowExpiredSymbols;
		private SymbolType mySymbolTypeFilter;
		private LiveSymbolSearch mySearch;
		private LiveSymbolList mySymbolList;
		private LiveForexList myForexList;
		/// <summary>
		/// Maps each additional TabPage to its AdditionalSearch; the Search page has no entry.
		/// </summary>
		private Hashtable myAdditionalSearches = new Hashtable();
	}
}
