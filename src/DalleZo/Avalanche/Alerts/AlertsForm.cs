/*
 * Hosts five alert grids (price, condition, news, time and log) on tabs and keeps their header
 * layouts in step with AlertsTemplate.Instance.FormProperties. Header events write the current
 * column order, width ratios and sort settings back to those properties, and ApplyProperties
 * pushes the stored values onto the headers. A sort change also sets up the shared AlertsComparer,
 * re-sorts the matching list in AlertsManager and refreshes that grid. The static
 * ourActiveTabIndex is shared by every instance: closing, deactivation, tab keys and external adds
 * record it, and onActivate restores it before activating only the selected tab's grid. Each
 * constructor subscribes to AlertsManager's enablement event, and Dispose removes that
 * subscription.
 */
namespace DalleZo.Avalanche.Alerts
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.Serialization;

	using DalleZo.Utility.Undo;
	using DalleZo.Utility;

	using DalleZo.Avalanche.KitSupport;
	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.Header;

	/// <summary>
	/// GetObjectData writes nothing and the deserialization constructor ignores its
	/// SerializationInfo, so a deserialized form is rebuilt from scratch, just like a new one.
	/// </summary>
	[ Serializable ]
	public class AlertsForm : AvalancheFormBase, ISerializable, DomObjectContainer, DomObject
	{
		private System.Windows.Forms.TabControl AlertsTabs;

		private System.Windows.Forms.TabPage myPriceAlertsPage;
		private System.Windows.Forms.TabPage myConditionAlertsPage;
		private System.Windows.Forms.TabPage myNewsAlertsPage;
		private System.Windows.Forms.TabPage myTimeAlertsPage;
		private System.Windows.Forms.TabPage myAlertsLogPage;

		private AlertPriceGrid myPriceAlertsGrid;
		private AlertConditionGrid myConditionAlertsGrid;
		private AlertLogGrid myAlertsLogGrid;
		private AlertNewsGrid myNewsAlertsGrid;
		private AlertTimeGrid myTimeAlertsGrid;

		private System.Windows.Forms.ToolTip myToolTip;
		/// <summary>
		/// Selected tab index shared by all instances; -1 means none has been recorded yet, so
		/// onActivate keeps the designer's default selection.
		/// </summary>
		[NonSerialized]
		private static int ourActiveTabIndex = -1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds the symbol between AddPriceAlertExternal and the deferred
		/// ContinueAddPriceExternal, which reads it when it runs.
		/// </summary>
		[NonSerialized]
		private string myAddExtSymbol;

		/// <summary>
		/// Unlike the other two constructors, this one keeps the News tab even when no news plug-in
		/// is present and sets no template.
		/// </summary>
		public AlertsForm()
		{
			InitializeComponent();

			Caption = "Alerts";

			// These subscriptions need the controls that InitializeComponent creates, so they must
			// come after it.
			AlertsTabs.SelectedIndexChanged	+= new EventHandler(OnSelectedTabIndexChanged);

			AlertsManager.Instance.EntryEnablementChangedEvent += new EntryEnablementChanged(OnEntryEnablementChanged);

			ConnectHeadersEvents();
		}
	
		public AlertsForm(Kit kit, FormTemplate template)
		{
			// 
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Only the tab page is removed; the news grid still exists, so GetDomSubObjects,
			// ApplyProperties and the activation code keep working with it. With this tab gone,
			// Time moves to index 2 and Log to index 3, which changes what a stored tab index
			// refers to.
			if(!AlertsManager.Instance.NewsPlugInPresent)
			{
				AlertsTabs.TabPages.Remove(myNewsAlertsPage);
			}

			Caption = "Alerts";

			myTemplate = template;

			AlertsTabs.SelectedIndexChanged	+= new EventHandler(OnSelectedTabIndexChanged);

			AlertsManager.Instance.EntryEnablementChangedEvent += new EntryEnablementChanged(OnEntryEnablementChanged);
		
			ConnectHeadersEvents();
		}

		/// <summary>
		/// Deserialization constructor: it reads nothing from info and builds the same form as the
		/// kit constructor, except that no template is stored.
		/// </summary>
		public AlertsForm(SerializationInfo info, StreamingContext context)
		{
			InitializeComponent();

			if(!AlertsManager.Instance.NewsPlugInPresent)
			{
				AlertsTabs.TabPages.Remove(myNewsAlertsPage);
			}

			Caption = "Alerts";

			AlertsTabs.SelectedIndexChanged	+= new EventHandler(OnSelectedTabIndexChanged);

			AlertsManager.Instance.EntryEnablementChangedEvent += new EntryEnablementChanged(OnEntryEnablementChanged);
		
			ConnectHeadersEvents();
		}

		#region ISerializable Members

		/// <summary>
		/// Nothing is written, so the serialized form carries no state of its own.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{		}

		#endregion
		#region Dom Members

		/// <summary>
		/// Adds nine named entries: a header and a grid for price, condition, news and time, but
		/// only the header for the log. The news entries are added even when the news tab has been
		/// removed.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("PriceHeader", myPriceAlertsGrid.Header);
			collection.Add("PriceGrid", myPriceAlertsGrid.Grid);

			collection.Add("ConditionHeader", myConditionAlertsGrid.Header);
			collection.Add("ConditionGrid", myConditionAlertsGrid.Grid);

			collection.Add("NewsHeader", myNewsAlertsGrid.Header);
			collection.Add("NewsGrid", myNewsAlertsGrid.Grid);

			collection.Add("TimeHeader", myTimeAlertsGrid.Header);
			collection.Add("TimeGrid", myTimeAlertsGrid.Grid);

			collection.Add("LogHeader", myAlertsLogGrid.Header);
		}

		#endregion

		/// <summary>
		/// Column order is restored first. The sort handlers use SortByColumn as an index into
		/// Header.Items, so the stored sort column is set against the rearranged items.
		/// </summary>
		public void ApplyProperties()
		{
			ArrangeHeaderByTags(myPriceAlertsGrid.Header, AlertsTemplate.Instance.FormProperties.PriceGridColumns);
			ArrangeHeaderByTags(myConditionAlertsGrid.Header, AlertsTemplate.Instance.FormProperties.ConditionGridColumns);
			ArrangeHeaderByTags(myNewsAlertsGrid.Header, AlertsTemplate.Instance.FormProperties.NewsGridColumns);
			ArrangeHeaderByTags(myTimeAlertsGrid.Header, AlertsTemplate.Instance.FormProperties.TimeGridColumns);
			ArrangeHeaderByTags(myAlertsLogGrid.Header, AlertsTemplate.Instance.FormProperties.LogGridColumns);

			myPriceAlertsGrid.Header.SortByColumn = AlertsTemplate.Instance.FormProperties.PriceGridSortingColumn;
			myPriceAlertsGrid.Header.SortAscending = AlertsTemplate.Instance.FormProperties.PriceGridSortAscending;
			myConditionAlertsGrid.Header.SortByColumn = AlertsTemplate.Instance.FormProperties.ConditionGridSortingColumn;
			myConditionAlertsGrid.Header.SortAscending = AlertsTemplate.Instance.FormProperties.ConditionGridSortAscending;
			myNewsAlertsGrid.Header.SortByColumn = AlertsTemplate.Instance.FormProperties.NewsGridSortingColumn;
			myNewsAlertsGrid.Header.SortAscending = AlertsTemplate.Instance.FormProperties.NewsGridSortAscending;
			myTimeAlertsGrid.Header.SortByColumn = AlertsTemplate.Instance.FormProperties.TimeGridSortingColumn;
			myTimeAlertsGrid.Header.SortAscending = AlertsTemplate.Instance.FormProperties.TimeGridSortAscending;
			myAlertsLogGrid.Header.SortByColumn = AlertsTemplate.Instance.FormProperties.LogGridSortingColumn;
			myAlertsLogGrid.Header.SortAscending = AlertsTemplate.Instance.FormProperties.LogGridSortAscending;

			myPriceAlertsGrid.Header.ColumnWidthRatios = AlertsTemplate.Instance.FormProperties.PriceGridRatios;
			myConditionAlertsGrid.Header.ColumnWidthRatios = AlertsTemplate.Instance.FormProperties.ConditionGridRatios;
			myNewsAlertsGrid.Header.ColumnWidthRatios = AlertsTemplate.Instance.FormProperties.NewsGridRatios;
			myTimeAlertsGrid.Header.ColumnWidthRatios = AlertsTemplate.Instance.FormProperties.TimeGridRatios;
			myAlertsLogGrid.Header.ColumnWidthRatios = AlertsTemplate.Instance.FormProperties.LogGridRatios;

			// Only four headers get this flag. The log header is not set here and gets no popup
			// menu in ConnectHeadersEvents.
			myPriceAlertsGrid.Header.ChangeSortingEnabled = AlertsTemplate.Instance.FormProperties.ChangeSortingEnabled;
			myConditionAlertsGrid.Header.ChangeSortingEnabled = AlertsTemplate.Instance.FormProperties.ChangeSortingEnabled;
			myNewsAlertsGrid.Header.ChangeSortingEnabled = AlertsTemplate.Instance.FormProperties.ChangeSortingEnabled;
			myTimeAlertsGrid.Header.ChangeSortingEnabled = AlertsTemplate.Instance.FormProperties.ChangeSortingEnabled;
		}

		public ToolTip AlertsToolTip
		{
			get	{ return myToolTip; }
		}
		
		/// <summary>
		/// Reorders header items in place to match tags. For each slot i it searches from i onward
		/// for the item whose Tag equals tags[i] and moves it to slot i. For example, items tagged
		/// [B, C, A] with tags [A, B, C]: at i=0, A is found at j=2, removed and inserted at 0,
		/// giving [A, B, C]; at i=1, B is already in place. The last slot is never checked because
		/// it is fixed by the others, and if a tag is not found, that slot keeps its item.
		/// </summary>
		private void ArrangeHeaderByTags(HeaderControl header, AlertsFieldTags [] tags)
		{
			// The header must have exactly one item per stored tag, and each item's Tag must unbox
			// to AlertsFieldTags.
			Param.Check(header.Items.Count == tags.Length);

			for(int i = 0; i < tags.Length - 1; ++i)
			{
				for(int j = i; j < tags.Length; ++j)
				{
					if(tags[i] == (AlertsFieldTags)(header.Items[j].Tag))
					{
						if( i==j )
							break;
						HeaderItem tmp = header.Items[j];
						header.Items.RemoveAt(j);
						header.Items.AddAt(i, tmp);
						break;
					}
				}
			}
		}

		/// <summary>
		/// All five headers share the same column-moved and columns-changed handlers, and those
		/// handlers save every grid whichever header fired. Each header has its own sort handler.
		/// The popup menu is attached to four headers only.
		/// </summary>
		private void ConnectHeadersEvents()
		{	
			myPriceAlertsGrid.Header.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myPriceAlertsGrid.Header.ColumnsChanged	+= new ColumnsChangedType(OnColumnsChanged);
			myPriceAlertsGrid.Header.SortingChanged	+= new SortingChangedType(OnPriceGridSortingChanged);
			myConditionAlertsGrid.Header.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myConditionAlertsGrid.Header.ColumnsChanged	+= new ColumnsChangedType(OnColumnsChanged);
			myConditionAlertsGrid.Header.SortingChanged	+= new SortingChangedType(OnConditionGridSortingChanged);
			myNewsAlertsGrid.Header.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myNewsAlertsGrid.Header.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);
			myNewsAlertsGrid.Header.SortingChanged += new SortingChangedType(OnNewsGridSortingChanged);
			myTimeAlertsGrid.Header.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myTimeAlertsGrid.Header.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);
			myTimeAlertsGrid.Header.SortingChanged += new SortingChangedType(OnTimeGridSortingChanged);
			myAlertsLogGrid.Header.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myAlertsLogGrid.Header.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);
			myAlertsLogGrid.Header.SortingChanged += new SortingChangedType(OnLogGridSortingChanged);
			myPriceAlertsGrid.Header.PopupMenuItemsDelegate	= new DalleZo.Avalanche.Header.PopupMenuItemsDelegateType(OnHeaderPopupMenu);
			myConditionAlertsGrid.Header.PopupMenuItemsDelegate	= new DalleZo.Avalanche.Header.PopupMenuItemsDelegateType(OnHeaderPopupMenu);
			myNewsAlertsGrid.Header.PopupMenuItemsDelegate	= new DalleZo.Avalanche.Header.PopupMenuItemsDelegateType(OnHeaderPopupMenu);
			myTimeAlertsGrid.Header.PopupMenuItemsDelegate	= new DalleZo.Avalanche.Header.PopupMenuItemsDelegateType(OnHeaderPopupMenu);
		}
		/// <summary>
		/// The entry's runtime type decides which grid is refreshed and has its enabled checkbox
		/// state re-synced. An entry of any other type changes nothing.
		/// </summary>
		private void OnEntryEnablementChanged(AlertEntry ent, bool val)
		{
			if(ent is AlertPriceEntry)
			{
				myPriceAlertsGrid.Refresh();
				myPriceAlertsGrid.SetEnabledCheckState();
			}

			if(ent is AlertConditionEntry)
			{
				myConditionAlertsGrid.Refresh();
				myConditionAlertsGrid.SetEnabledCheckState();
			}

			if(ent is AlertNewsEntry)
			{
				myNewsAlertsGrid.Refresh();
				myNewsAlertsGrid.SetEnabledCheckState();
			}

			if(ent is  AlertTimeEntry)
			{
				myTimeAlertsGrid.Refresh();
				myTimeAlertsGrid.SetEnabledCheckState();
			}
		}

		/// <summary>
		/// The single item is checked while sorting is disabled, so it shows the negation of
		/// ChangeSortingEnabled.
		/// </summary>
		private MenuItem [] OnHeaderPopupMenu()
		{		 
			MenuItem disable = new MenuItem ("Disable Sort", new EventHandler(OnMenuItemDisableSorting));
			disable.Checked = !AlertsTemplate.Instance.FormProperties.ChangeSortingEnabled;
			return new MenuItem [] {disable};
		}
		/// <summary>
		/// Toggles the shared flag, then calls ApplyProperties. That reapplies the whole stored
		/// layout, including order, sort and ratios, not just the flag.
		/// </summary>
		private void OnMenuItemDisableSorting(Object source, EventArgs e)
		{
			AlertsTemplate.Instance.FormProperties.ChangeSortingEnabled = !AlertsTemplate.Instance.FormProperties.ChangeSortingEnabled;
			ApplyProperties();
		}

		/// <summary>
		/// The handler removed here is a new delegate instance, and removal still works because
		/// delegates compare equal by target and method. Without it, the AlertsManager singleton
		/// would keep calling into this form after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
			}
			if( disposing )
			{
				AlertsManager.Instance.EntryEnablementChangedEvent -= new EntryEnablementChanged(OnEntryEnablementChanged);
				// Tells the template that the form is gone.
				AlertsTemplate.Instance.NotifyFormDisposed();

				#region Component Designer generated code
				if (components != null) 
				{
					components.Dispose();
				}
				#endregion
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AlertsTabs = new System.Windows.Forms.TabControl();
			this.myPriceAlertsPage = new System.Windows.Forms.TabPage();
			this.myPriceAlertsGrid = new DalleZo.Avalanche.Alerts.AlertPriceGrid();
			this.myConditionAlertsPage = new System.Windows.Forms.TabPage();
			this.myConditionAlertsGrid = new DalleZo.Avalanche.Alerts.AlertConditionGrid();
			this.myNewsAlertsPage = new System.Windows.Forms.TabPage();
			this.myNewsAlertsGrid = new DalleZo.Avalanche.Alerts.AlertNewsGrid();
			this.myTimeAlertsPage = new System.Windows.Forms.TabPage();
			this.myTimeAlertsGrid = new DalleZo.Avalanche.Alerts.AlertTimeGrid();
			this.myAlertsLogPage = new System.Windows.Forms.TabPage();
			this.myAlertsLogGrid = new DalleZo.Avalanche.Alerts.AlertLogGrid();
			this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.AlertsTabs.SuspendLayout();
			this.myPriceAlertsPage.SuspendLayout();
			this.myConditionAlertsPage.SuspendLayout();
			this.myNewsAlertsPage.SuspendLayout();
			this.myTimeAlertsPage.SuspendLayout();
			this.myAlertsLogPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// AlertsTabs
			// 
			this.AlertsTabs.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.myPriceAlertsPage,
			this.myConditionAlertsPage,
			this.myNewsAlertsPage,
			this.myTimeAlertsPage,
			this.myAlertsLogPage});
			this.AlertsTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AlertsTabs.Name = "AlertsTabs";
			this.AlertsTabs.SelectedIndex = 0;
			this.AlertsTabs.Size = new System.Drawing.Size(600, 365);
			this.AlertsTabs.TabIndex = 0;
			// 
			// myPriceAlertsPage
			// 
			this.myPriceAlertsPage.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.myPriceAlertsGrid});
			this.myPriceAlertsPage.Location = new System.Drawing.Point(4, 22);
			this.myPriceAlertsPage.Name = "myPriceAlertsPage";
			this.myPriceAlertsPage.Size = new System.Drawing.Size(592, 339);
			this.myPriceAlertsPage.TabIndex = 0;
			this.myPriceAlertsPage.Text = "Price";
			// 
			// myPriceAlertsGrid
			// 
			this.myPriceAlertsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myPriceAlertsGrid.Name = "myPriceAlertsGrid";
			this.myPriceAlertsGrid.Size = new System.Drawing.Size(592, 339);
			this.myPriceAlertsGrid.TabIndex = 1;
			// 
			// myConditionAlertsPage
			// 
			this.myConditionAlertsPage.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.myConditionAlertsGrid});
			this.myConditionAlertsPage.Location = new System.Drawing.Point(4, 22);
			this.myConditionAlertsPage.Name = "myConditionAlertsPage";
			this.myConditionAlertsPage.Size = new System.Drawing.Size(592, 339);
			this.myConditionAlertsPage.TabIndex = 0;
			this.myConditionAlertsPage.Text = "Condition";
			// 
			// myConditionAlertsGrid
			// 
			this.myConditionAlertsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myConditionAlertsGrid.Name = "myConditionAlertsGrid";
			this.myConditionAlertsGrid.Size = new System.Drawing.Size(592, 339);
			this.myConditionAlertsGrid.TabIndex = 1;
			// 
			// myNewsAlertsPage
			// 
			this.myNewsAlertsPage.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.myNewsAlertsGrid});
			this.myNewsAlertsPage.Location = new System.Drawing.Point(4, 22);
			this.myNewsAlertsPage.Name = "myNewsAlertsPage";
			this.myNewsAlertsPage.Size = new System.Drawing.Size(592, 339);
			this.myNewsAlertsPage.TabIndex = 2;
			this.myNewsAlertsPage.Text = "News";
			// 
			// myNewsAlertsGrid
			// 
			this.myNewsAlertsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myNewsAlertsGrid.Name = "myNewsAlertsGrid";
			this.myNewsAlertsGrid.Size = new System.Drawing.Size(592, 339);
			this.myNewsAlertsGrid.TabIndex = 1;
			// 
			// myTimeAlertsPage
			// 
			this.myTimeAlertsPage.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.myTimeAlertsGrid});
			this.myTimeAlertsPage.Location = new System.Drawing.Point(4, 22);
			this.myTimeAlertsPage.Name = "myTimeAlertsPage";
			this.myTimeAlertsPage.Size = new System.Drawing.Size(592, 339);
			this.myTimeAlertsPage.TabIndex = 4;
			this.myTimeAlertsPage.Text = "Time";
			// 
			// myTimeAlertsGrid
			// 
			this.myTimeAlertsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myTimeAlertsGrid.Name = "myTimeAlertsGrid";
			this.myTimeAlertsGrid.Size = new System.Drawing.Size(592, 339);
			this.myTimeAlertsGrid.TabIndex = 5;
			// 
			// myAlertsLogPage
			// 
			this.myAlertsLogPage.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.myAlertsLogGrid});
			this.myAlertsLogPage.Location = new System.Drawing.Point(4, 22);
			this.myAlertsLogPage.Name = "myAlertsLogPage";
			this.myAlertsLogPage.Size = new System.Drawing.Size(592, 339);
			this.myAlertsLogPage.TabIndex = 6;
			this.myAlertsLogPage.Text = "Log";
			// 
			// myAlertsLogGrid
			// 
			this.myAlertsLogGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myAlertsLogGrid.Name = "myAlertsLogGrid";
			this.myAlertsLogGrid.Size = new System.Drawing.Size(592, 339);
			this.myAlertsLogGrid.TabIndex = 7;
			// 
			// AlertsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(740, 360);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.AlertsTabs});
			this.Name = "AlertsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Form1";
			this.KeyPreview = true;
			this.AlertsTabs.ResumeLayout(false);
			this.myPriceAlertsPage.ResumeLayout(false);
			this.myConditionAlertsPage.ResumeLayout(false);
			this.myNewsAlertsPage.ResumeLayout(false);
			this.myTimeAlertsPage.ResumeLayout(false);
			this.myAlertsLogPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The arguments are ignored. It takes a snapshot of the width ratios of all five headers,
		/// whichever one changed.
		/// </summary>
		private void OnColumnsChanged(int parentColumn, int fromColumn)
		{
			AlertsTemplate.Instance.FormProperties.PriceGridRatios = myPriceAlertsGrid.Header.ColumnWidthRatios;
			AlertsTemplate.Instance.FormProperties.ConditionGridRatios = myConditionAlertsGrid.Header.ColumnWidthRatios;
			AlertsTemplate.Instance.FormProperties.NewsGridRatios = myNewsAlertsGrid.Header.ColumnWidthRatios;
			AlertsTemplate.Instance.FormProperties.TimeGridRatios = myTimeAlertsGrid.Header.ColumnWidthRatios;
			AlertsTemplate.Instance.FormProperties.LogGridRatios = myAlertsLogGrid.Header.ColumnWidthRatios;
		}

		/// <summary>
		/// Saves the current leaf-column tag order of every header; ApplyProperties later restores
		/// this order through ArrangeHeaderByTags.
		/// </summary>
		private void OnColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			AlertsTemplate.Instance.FormProperties.PriceGridColumns = (AlertsFieldTags[])myPriceAlertsGrid.Header.LeafColumnsTags.ToArray(typeof(AlertsFieldTags));
			AlertsTemplate.Instance.FormProperties.ConditionGridColumns = (AlertsFieldTags[])myConditionAlertsGrid.Header.LeafColumnsTags.ToArray(typeof(AlertsFieldTags));
			AlertsTemplate.Instance.FormProperties.NewsGridColumns = (AlertsFieldTags[])myNewsAlertsGrid.Header.LeafColumnsTags.ToArray(typeof(AlertsFieldTags));
			AlertsTemplate.Instance.FormProperties.TimeGridColumns = (AlertsFieldTags[])myTimeAlertsGrid.Header.LeafColumnsTags.ToArray(typeof(AlertsFieldTags));
			AlertsTemplate.Instance.FormProperties.LogGridColumns = (AlertsFieldTags[])myAlertsLogGrid.Header.LeafColumnsTags.ToArray(typeof(AlertsFieldTags));
		}

		/// <summary>
		/// The event arguments are ignored and the values are read back from the header instead.
		/// Any open cell edit is cancelled before the rows are reordered.
		/// </summary>
		private void OnPriceGridSortingChanged(int column, bool ascending)
		{
			myPriceAlertsGrid.Grid.CancelEditing();
			
			AlertsTemplate.Instance.FormProperties.PriceGridSortingColumn = myPriceAlertsGrid.Header.SortByColumn;
			AlertsTemplate.Instance.FormProperties.PriceGridSortAscending = myPriceAlertsGrid.Header.SortAscending;

			AlertsComparer.Instance.PriceAlertSortingTag = (AlertsFieldTags)(myPriceAlertsGrid.Header.Items[myPriceAlertsGrid.Header.SortByColumn].Tag);
			// AlertsComparer is a single shared instance with one Ascending field for all lists,
			// so each handler sets it right before its own sort.
			AlertsComparer.Instance.Ascending = myPriceAlertsGrid.Header.SortAscending;
			// Sorts the manager's price list itself, then refreshes the grid so it shows the new
			// order.
			AlertsManager.Instance.PriceAlerts.Sort(AlertsComparer.Instance);

			myPriceAlertsGrid.Refresh();
		}

		private void OnConditionGridSortingChanged(int column, bool ascending)
		{
			myConditionAlertsGrid.Grid.CancelEditing();

			AlertsTemplate.Instance.FormProperties.ConditionGridSortingColumn = myConditionAlertsGrid.Header.SortByColumn;
			AlertsTemplate.Instance.FormProperties.ConditionGridSortAscending = myConditionAlertsGrid.Header.SortAscending;

			AlertsComparer.Instance.ConditionAlertSortingTag = (AlertsFieldTags)(myConditionAlertsGrid.Header.Items[myConditionAlertsGrid.Header.SortByColumn].Tag);
			AlertsComparer.Instance.Ascending = myConditionAlertsGrid.Header.SortAscending;
			AlertsManager.Instance.ConditionAlerts.Sort(AlertsComparer.Instance);

			myConditionAlertsGrid.Refresh();
		}

		private void OnNewsGridSortingChanged(int column, bool ascending)
		{
			myNewsAlertsGrid.Grid.CancelEditing();

			AlertsTemplate.Instance.FormProperties.NewsGridSortingColumn = myNewsAlertsGrid.Header.SortByColumn;
			AlertsTemplate.Instance.FormProperties.NewsGridSortAscending = myNewsAlertsGrid.Header.SortAscending;

			AlertsComparer.Instance.NewsAlertSortingTag = (AlertsFieldTags)(myNewsAlertsGrid.Header.Items[myNewsAlertsGrid.Header.SortByColumn].Tag);
			AlertsComparer.Instance.Ascending = myNewsAlertsGrid.Header.SortAscending;
			AlertsManager.Instance.NewsAlerts.Sort(AlertsComparer.Instance);
			
			myNewsAlertsGrid.Refresh();
		}

		private void OnTimeGridSortingChanged(int column, bool ascending)
		{
			myTimeAlertsGrid.Grid.CancelEditing();

			AlertsTemplate.Instance.FormProperties.TimeGridSortingColumn = myTimeAlertsGrid.Header.SortByColumn;
			AlertsTemplate.Instance.FormProperties.TimeGridSortAscending = myTimeAlertsGrid.Header.SortAscending;

			AlertsComparer.Instance.TimeAlertSortingTag = (AlertsFieldTags)(myTimeAlertsGrid.Header.Items[myTimeAlertsGrid.Header.SortByColumn].Tag);
			AlertsComparer.Instance.Ascending = myTimeAlertsGrid.Header.SortAscending;
			AlertsManager.Instance.TimeAlerts.Sort(AlertsComparer.Instance);

			myTimeAlertsGrid.Refresh();
		}

		/// <summary>
		/// Same steps as the other sort handlers but without cancelling an edit first.
		/// </summary>
		private void OnLogGridSortingChanged(int column, bool ascending)
		{
			AlertsTemplate.Instance.FormProperties.LogGridSortingColumn = myAlertsLogGrid.Header.SortByColumn;
			AlertsTemplate.Instance.FormProperties.LogGridSortAscending = myAlertsLogGrid.Header.SortAscending;
			AlertsComparer.Instance.AlertLogSortingTag = (AlertsFieldTags)(myAlertsLogGrid.Header.Items[myAlertsLogGrid.Header.SortByColumn].Tag);
			AlertsComparer.Instance.Ascending = myAlertsLogGrid.Header.SortAscending;
			AlertsManager.Instance.AlertsLog.Sort(AlertsComparer.Instance);

			myAlertsLogGrid.Refresh();
		}

		/// <summary>
		/// Bounds are reported only in the Normal state, so minimized or maximized bounds never
		/// replace the stored window position.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);

			if(WindowState == FormWindowState.Normal)
			{
				AlertsTemplate.Instance.OnBoundsChanged(Bounds);
			}
		}

		/// <summary>
		/// Moving the window is handled the same way as resizing it.
		/// </summary>
		protected override void OnMove(EventArgs e)
		{
			base.OnMove (e);

			if(WindowState == FormWindowState.Normal)
			{
				AlertsTemplate.Instance.OnBoundsChanged(Bounds);
			}
		}

		/// <summary>
		/// Records the selected tab so that the next activation, of this or any other instance,
		/// reopens it.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			ourActiveTabIndex = AlertsTabs.SelectedIndex;

			myPriceAlertsGrid.OnClosing();
			myConditionAlertsGrid.OnClosing();
			myNewsAlertsGrid.OnClosing();
			myTimeAlertsGrid.OnClosing();
			myAlertsLogGrid.OnClosing();

			base.OnClosing (e);
		}

		/// <summary>
		/// Deactivates every grid whose tab is not selected, then activates the selected one, so
		/// that only one grid ends up active.
		/// </summary>
		public override void onActivate(Form parent)
		{
			base.onActivate (parent);
	
			// assert only active tab grid is active
			if(ourActiveTabIndex >= 0)
			{
				// Setting SelectedIndex may raise SelectedIndexChanged and run
				// OnSelectedTabIndexChanged before the checks below.
				AlertsTabs.SelectedIndex = ourActiveTabIndex;
			}

			if(AlertsTabs.SelectedTab != myPriceAlertsPage)
				myPriceAlertsGrid.onActivate(false);
			if(AlertsTabs.SelectedTab != myConditionAlertsPage)
				myConditionAlertsGrid.onActivate(false);
			if(AlertsTabs.SelectedTab != myNewsAlertsPage)
				myNewsAlertsGrid.onActivate(false);
			if(AlertsTabs.SelectedTab != myTimeAlertsPage)
				myTimeAlertsGrid.onActivate(false);
			if(AlertsTabs.SelectedTab != myAlertsLogPage)
				myAlertsLogGrid.onActivate(false);

			if(AlertsTabs.SelectedTab == myPriceAlertsPage)
				myPriceAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myConditionAlertsPage)
				myConditionAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myNewsAlertsPage)
				myNewsAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myTimeAlertsPage)
				myTimeAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myAlertsLogPage)
				myAlertsLogGrid.onActivate(true);
		}

		/// <summary>
		/// Records the tab before deactivating all five grids, so onActivate can restore it.
		/// </summary>
		public override void onDeactivate(Form parent)
		{
			ourActiveTabIndex = AlertsTabs.SelectedIndex;
			
			myPriceAlertsGrid.onDeactivate();
			myConditionAlertsGrid.onDeactivate();
			myNewsAlertsGrid.onDeactivate();
			myTimeAlertsGrid.onDeactivate();
			myAlertsLogGrid.onDeactivate();
			base.onDeactivate (parent);
		}

		public void ResetGridsStates()
		{
			myPriceAlertsGrid.ResetGridState();
			myConditionAlertsGrid.ResetGridState();
			myNewsAlertsGrid.ResetGridState();
			myTimeAlertsGrid.ResetGridState();
			myAlertsLogGrid.ResetGridState();
		}

		/// <summary>
		/// PageUp (Prior) and PageDown (Next) are treated as input keys so that OnKeyDown receives
		/// them for tab switching.
		/// </summary>
		protected override bool IsInputKey(Keys k)
		{
			return base.IsInputKey (k) || k == Keys.Prior || k == Keys.Next;
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			
			// Ctrl+PageUp moves to the previous tab and wraps around: with five tabs, index 0 goes
			// to 4.
			if(e.KeyCode == Keys.Prior && e.Control)
			{
				int index = AlertsTabs.SelectedIndex - 1;
				if(index < 0)
				{
					index = AlertsTabs.TabPages.Count - 1;
				}
				// Recorded before selecting, so the index is saved even if the selection change
				// raises events.
				ourActiveTabIndex = index;
				AlertsTabs.SelectedIndex = index;
				e.Handled = true;
			}
			
			if(e.KeyCode == Keys.Next && e.Control)
			{
				// Ctrl+PageDown moves to the next tab and wraps with modulo: with five tabs, (4 +
				// 1) % 5 = 0.
				int index = (AlertsTabs.SelectedIndex + 1) % AlertsTabs.TabPages.Count;
				ourActiveTabIndex = index;
				AlertsTabs.SelectedIndex = index;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Deactivates all five grids, then activates only the grid on the newly selected tab.
		/// </summary>
		private void OnSelectedTabIndexChanged(object sender, EventArgs e)
		{
			myPriceAlertsGrid.onDeactivate();
			myConditionAlertsGrid.onDeactivate();
			myNewsAlertsGrid.onDeactivate();
			myTimeAlertsGrid.onDeactivate();
			myAlertsLogGrid.onDeactivate();

			if(AlertsTabs.SelectedTab == myPriceAlertsPage)
				myPriceAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myConditionAlertsPage)
				myConditionAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myNewsAlertsPage)
				myNewsAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myTimeAlertsPage)
				myTimeAlertsGrid.onActivate(true);
			if(AlertsTabs.SelectedTab == myAlertsLogPage)
				myAlertsLogGrid.onActivate(true);
		}

		/// <summary>
		/// Switches to the price tab and records that index. The grid's add is not called directly
		/// here; it is posted through MessageQueuePoster as ContinueAddPriceExternal.
		/// </summary>
		public void AddPriceAlertExternal(string symbol)
		{
			AlertsTabs.SelectedTab = myPriceAlertsPage;
			ourActiveTabIndex = AlertsTabs.SelectedIndex;

			// Only one symbol is held. If this is called again before the posted call runs, the
			// continuation uses the symbol stored last.
			myAddExtSymbol = symbol;
			MessageQueuePoster.Post(new VoidFunction(ContinueAddPriceExternal));
		}
		/// <summary>
		/// Posted continuation that passes the stored symbol to the price grid.
		/// </summary>
		private void ContinueAddPriceExternal()
		{
			myPriceAlertsGrid.AddAlertExternal(myAddExtSymbol);
		}
}
}
