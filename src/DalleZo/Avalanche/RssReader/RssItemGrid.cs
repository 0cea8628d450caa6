/*
 * Shows RSS items in a grid for one channel, for one category, or for all categories. The control
 * serves as its own data source for cells, row headers and context menus. Rows come from a cached,
 * filtered item array. Changing the parent object, any filter flag or the manager's contents
 * clears that cache and rebuilds the rows, then re-syncs the selected item and a one-shot timer
 * that marks it read if it stays selected. Column names and widths are saved and restored through
 * Write and Read. Themes come from a shared collection whose events replace the current theme, and
 * Dispose unsubscribes from both the manager and that collection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Windows.Forms.Utility;
using ThemeRecord = DalleZo.Avalanche.SpreadMatrix.ThemeRecord;

namespace DalleZo.Avalanche.RssReader
	{
	public class RssItemGrid: GridControl, IGridCellSource, IGridRowHeaderCellSource, IGridContextMenuSource, IEasyXmlTarget
		{
		 //-INITIALIZATION-----------------------------------------------------------
		public RssItemGrid(RssManager rssManager, RssControl rssControl)
			{
			myRssManager = rssManager;
			// Subscribed before any rows exist so that every later change in the manager rebuilds
			// the rows; Dispose removes this handler.
			myRssManager.Changed += new RssManager.ChangedDelegate(myRssManager_Changed);
			myRssControl = rssControl;
			initGrid();
			initThemes();
			// initThemes must run first because this reads the shared collection's default theme;
			// the Theme setter clones the value again and also applies the grid settings.
			this.Theme = myThemeCollection.DefaultTheme.Clone();
			// No parent is set yet, so this always picks the channel default columns.
			setGridColumns();
			// With no parent, rows are filled from every category's items.
			setGridRows();
			initAutoMarkAsReadTimer();
			}

		protected override void Dispose(bool disposing)
			{
			if (disposing)
				{
				deinitAutoMarkAsReadTimer();
				if (myRssManager != null)
					{
					myRssManager.Changed -= new RssManager.ChangedDelegate(myRssManager_Changed);
					// Cleared so that a second Dispose call skips the unsubscribe.
					myRssManager = null;
					}
				if (myThemeCollection != null)
					deinitThemes();
				}
			base.Dispose(disposing);
			}

		/// <summary>
		/// Replaces the column layout with the column nodes found under a "columns" node, keeping
		/// their order. If there is no "columns" node, the layout is left as it is. If the node has
		/// no column children, the grid ends up with no columns.
		/// </summary>
		public void Read(EasyXmlReader rd)
			{
			if (rd.BeginReadNode("columns"))
				{
				ArrayList al_cols = new ArrayList();
				ArrayList al_colWidths = new ArrayList();
				if (rd.BeginReadNode("column"))
					{
					do
						{
						string cn = rd.ReadAttribute("name");
						int cw = rd.ReadIntAttribute("width");
						// A widths entry of zero or less later falls back to 100 in
						// setGridColumns.
						RssItemColumn col = RssItemColumn.FindByName(cn);
						al_cols.Add(col);
						al_colWidths.Add(cw);
						}
					while (rd.NextNode("column"));
					// Closes the column node sequence; it is only reached when the first column
					// node was opened.
					rd.EndReadNode();
					}
				
				rd.EndReadNode();
				RssItemColumn[] cols = (RssItemColumn[])al_cols.ToArray(typeof(RssItemColumn));
				int[] widths = (int[])al_colWidths.ToArray(typeof(int));
				setGridColumns(cols, widths);
				}
			}

		/// <summary>
		/// Writes one column node per displayed column, in current display order. This lets Read
		/// restore both order and widths.
		/// </summary>
		public void Write(EasyXmlWriter wr)
			{
			wr.BeginWriteNode("columns");
			for (int i = 0; i < Columns.Count; i++)
				{
				GridColumnHeader grColHeader = Columns[i];
				// ExtId holds the column descriptor given to the header when it was created in
				// setGridColumns or actionInsertColumn.
				RssItemColumn rssCol = (RssItemColumn)grColHeader.ExtId;
				string cn = rssCol.Name;
				int cw = grColHeader.Width;
				wr.BeginWriteNode("column");
				wr.SetAttribute("name", cn);
				wr.SetAttribute("width", cw);
				wr.EndWriteNode();
				}
			
			wr.EndWriteNode();
			}
		 //-DATA SOURCEAND EVENT HANDLERS--------------------------------------------
		#region IGridCellSource Members

		Size IGridCellSource.MeasureCell(SCellDrawInfo cdInfo)
			{
			// Measures with the unread kit no matter what state the item is in, so row size does
			// not depend on read or flag state.
			CellKitPair cellKitPair = myCellKitFactory.GetUnread();
			cellKitPair.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			string val = getCellText(cdInfo);
			return cellKitPair.Measure(cdInfo.g, val);
			}

		void IGridCellSource.DrawCell(SCellDrawInfo cdInfo)
			{
			RssItem rssItem = getRssItem(cdInfo.rowIndex);
			CellKitPair cellKitPair;
			// Flagged takes precedence over read. A flagged item that is also read still draws
			// with the flagged kit.
			if (rssItem == null)
				cellKitPair = myCellKitFactory.GetUnread();
			else if (rssItem.IsFlagged)
				cellKitPair = myCellKitFactory.GetFlagged();
			else if (rssItem.IsRead)
				cellKitPair = myCellKitFactory.GetRead();
			else
				cellKitPair = myCellKitFactory.GetUnread();
				
			cellKitPair.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			cellKitPair.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
			bool selected = cdInfo.grid.IsRowSelected(cdInfo.rowIndex, false);
			cellKitPair.Draw(cdInfo.g, cdInfo.drawRect, getCellText(cdInfo), selected);
			}

		#endregion

		#region IGridRowHeaderCellSource Members

		Size IGridRowHeaderCellSource.RowHeaderCellSize
			{
			// Fixed header cell size that holds the read and flag icons drawn together by
			// DrawRowHeaderCell.
			get { return new Size(32, 16); }
			}

		void IGridRowHeaderCellSource.DrawRowHeaderCell(UniGraphics g, Rectangle drawRect, int rowIndex)
			{
			RssItem rssItem = getRssItem(rowIndex);
			// Rows with no item behind them get a blank header and no icons.
			if (rssItem == null)
				{
				RowHeaderCellKit.Draw(g, drawRect, "", false);
				return;
				}
			
			Image imgRead = rssItem.IsRead ? AvalancheResources.AvalancheImages.Rss.StoryOpened : AvalancheResources.AvalancheImages.Rss.StoryClosed;
			Image imgFlagged = rssItem.IsFlagged ? AvalancheResources.AvalancheImages.Rss.StoryFlagged : AvalancheResources.AvalancheImages.Rss.StoryNotFlagged;
			RssPaint.Draw2ImagesVerticalSplit(g.Graphics, imgRead, imgFlagged, drawRect);
			}

		#endregion

		/// <summary>
		/// Returns null for an invalid index, a missing row header, or a header whose ExtId is not
		/// an item.
		/// </summary>
		public RssItem getRssItem(int rowIndex)
			{
			if (!IsRowValid(rowIndex))
				return null;

			GridRowHeader grRowHeader = Rows[rowIndex];
			if (grRowHeader == null)
				return null;
			
			return grRowHeader.ExtId as RssItem;
			}

		public string getCellText(SCellDrawInfo cdInfo)
			{
			// extColId and extRowId are expected to carry the ExtId values of the column and row
			// headers, so the casts depend on that.
			RssItemColumn col = (RssItemColumn)cdInfo.extColId;
			RssItem item = (RssItem)cdInfo.extRowId;
			return RssItemColumn.ReadCellValue(item, col);
			}

		 //.LINK REQUEST EVENT...........................................................
		public event VoidFunctionString LinkRequest = null;
		protected void fireLinkRequest(string link)
			{
			if (LinkRequest != null)
				LinkRequest(link);
			}

		 //.GRID INIT/DEINIT.............................................................
		private void initGrid()
			{
			base.Size = new Size(200, 200);
			base.DataSource = this;
			// This value does not last, because applyThemeToGrid sets it to 0 when the constructor
			// assigns the theme.
			base.TrailingEmptyRowsCount = -1;
			base.ColumnHeaderVisible = true;
			base.RowHeaderStyle = ERowHeaderStyle.HideSelected;
			base.EnableColumnDnd = true;
			base.EnableRowDnd = false;
			base.EnableColumnResizing = true;
			base.EnableRowResizing = false;
			base.AutoFitColumns = true;
			}

		private void deinitGrid()
			{
			base.DataSource = null;
			}

		 //.GRID COLUMN MANAGEMENT.......................................................
		private void setGridColumns(RssItemColumn[] cols, int[] colWidths)
			{
			// Suspend and Resume must stay paired so the grid recomputes its structure once, after
			// all columns are added.
			base.SuspendGridStructure();
			base.DeleteAllColumns();
			int N = cols.Length;
			if (N > 0)
				{
				for (int i = 0; i < N; i++)
					{
					// A width is only taken when present and positive. For example, widths {80}
					// with three columns gives 80, 100, 100.
					int colWidth = 100;
					if (colWidths != null && i < colWidths.Length && colWidths[i] > 0)
						colWidth = colWidths[i];

					GridColumnHeader grColHeader = new GridColumnHeader(cols[i], cols[i].Name, cols[i].HorAlignment, colWidth);
					base.AppendColumn(grColHeader);
					}
				}

			NonScrollableColumnCount = 0;
			base.ResumeGridStructure();
			}

		private void setGridColumns()
			{
			RssItemColumn[] cols;
			if (ParentCategory != null)
				cols = RssItemColumn.DefaultCategoryColumns;
			else
				cols = RssItemColumn.DefaultChannelColumns;

			setGridColumns(cols, null);
			}

		 //.GRID ROW MANAGEMENT..........................................................
		private void setGridRows()
			{
			// Creates one row per current item and stores the item as the row's ExtId. getRssItem
			// and getSelectedRssItem read it back from there.
			base.SuspendGridStructure();
			RssItem[] items = CurrentRows;
			base.DeleteAllRows();
			foreach (RssItem item in CurrentRows)
				{
				GridRowHeader grRowHeader = new GridRowHeader(item);
				base.AppendRow(grRowHeader);
				}
			
			base.ResumeGridStructure();
			// After a rebuild the selected row index may point at a different item, so the
			// selection event and timer are re-synced.
			updateSelectedRssItem();
			base.InvalidateAll();
			}

		private void invalidateGridRows()
			{
			// Dropping the cache forces CurrentRows to recompute from the parent and the filters.
			myCurrentRows = null;
			setGridRows();
			}

		public bool ShowUnreadItemsOnly
			{
			get { return myShowUnreadItemsOnly; } 
			set
				{
				// Setting an equal value is ignored, so no rebuild happens.
				if (myShowUnreadItemsOnly == value)
					return;
				myShowUnreadItemsOnly = value;
				invalidateGridRows();
				}
			}
		private bool myShowUnreadItemsOnly = false;

		public bool ShowFlaggedItemsOnly
			{
			get { return myShowFlaggedItemsOnly; } 
			set
				{
				if (myShowFlaggedItemsOnly == value)
					return;
				myShowFlaggedItemsOnly = value;
				invalidateGridRows();
				}
			}
		private bool myShowFlaggedItemsOnly = false;

		public int ShowItemsNewerThanDays
			{
			get { return myShowItemsNewerThanDays; } 
			set
				{
				if (myShowItemsNewerThanDays == value)
					return;
				myShowItemsNewerThanDays = value;
				invalidateGridRows();
				}
			}
		/// <summary>
		/// A negative value turns the age filter off.
		/// </summary>
		private int myShowItemsNewerThanDays = -1;

		public RssItemListTheme RssSpecificTheme
			{
			get { return myCellKitFactory.Theme; }
			set
				{
				// Changes only the cell kits and repaints; the rows are not rebuilt.
				myCellKitFactory.Theme = value;
				base.InvalidateAll();
				}
			}
		
		#region GENERIC: FACTORY BY THEMES
		private RssItemListCellKitFactory myCellKitFactory = new RssItemListCellKitFactory();

		public ThemeKitCollection ThemeKitCollection
			{
			get { return myThemeKitCollection; }
			}

		private void initThemes()
			{
			// Paired with ReleaseInstance in deinitThemes.
			myThemeCollection = ThemeRecordCollection.GetInstance();
			myThemeCollection.ThemeUpdated += new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
			myThemeCollection.ThemeDeleted += new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
			myThemeCollection.ThemeApply += new ThemeRecordCollection.ApplyToEventHandler(themeApply);
			}

		private void deinitThemes()
			{
			myThemeCollection.ThemeUpdated -= new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
			myThemeCollection.ThemeDeleted -= new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
			myThemeCollection.ThemeApply -= new ThemeRecordCollection.ApplyToEventHandler(themeApply);
			ThemeRecordCollection.ReleaseInstance();
			myThemeCollection = null;
			myTheme.Dispose();
			myThemeKitCollection.Dispose();
			}

		private void themeUpdated(object sender, ThemeRecordCollection.UpdatedArgs args)
			{
			// Reacts only when the updated theme has the same name as the one in use.
			if (this.Theme.Name == args.ThemeName)
				this.Theme = myThemeCollection[args.ThemeName].Clone();
			}

		private void themeDeleted(object sender, ThemeRecordCollection.DeletedArgs args)
			{
			if (this.Theme.Name == args.ThemeName)
				this.Theme = myThemeCollection.DefaultTheme.Clone();
			}

		private void themeApply(object sender, ThemeRecordCollection.ApplyToArgs args)
			{
			bool yes;
			// A theme is applied to this control alone, to every control on a given form, or to
			// all controls when neither is named.
			if (args.Control != null)
				yes = this == args.Control;
			else if (args.Form != null)
				yes = this.ParentForm == args.Form;
			else
				yes = true;
			
			if (yes)
				this.Theme = args.Theme.Clone();
			}

		private ThemeKitCollection myThemeKitCollection;
		private ThemeRecord myTheme;
		private ThemeRecordCollection myThemeCollection;
		
		/// <summary>
		/// Stores a clone, builds a kit collection for it, reapplies the grid settings and
		/// autosizes the rows. The old theme and kit collection are disposed only after their
		/// replacements are installed.
		/// </summary>
		public ThemeRecord Theme
			{
			get { return myTheme; }
			set
				{
				ThemeRecord oldTheme = myTheme;
				ThemeKitCollection oldThemeKitCollection = myThemeKitCollection;
				myTheme = value.Clone();

				myThemeKitCollection = new ThemeKitCollection(myTheme, GetAltColorRestartIndex);
				
				this.SuspendGridStructure();
    			applyThemeToGrid();				
				base.AutoSizeAllRows();
    			this.ResumeGridStructure();

				if (oldTheme != null) oldTheme.Dispose();
				if (oldThemeKitCollection != null) oldThemeKitCollection.Dispose();
				}
			}
		
		private void applyThemeToGrid()
			{
			this.SuspendGridStructure();
			this.HeaderCellKit = myCellKitFactory.GetHeader();
			this.DefaultCellKit = myCellKitFactory.GetUnread();
			// The alternate kit is the same unread kit as the default.
			this.AltCellKit = myCellKitFactory.GetUnread();
			this.AltCount = -1;
			this.HGridLinesColor = Color.Silver;
			this.HGridLinesWidth = 1;
			this.VGridLinesColor = Color.Silver;
			this.VGridLinesWidth = 1;
			this.TrailingEmptyRowsCount = 0;
			this.RemoveExtraTrailingRows = true;
			this.ResumeGridStructure();
			}
		
		private int GetAltColorRestartIndex(int forIndex)
			{
			// Always 0, whatever the row index.
			return 0;
    		}		
		#endregion

		 //.GRID DATA MANAGEMENT.........................................................
		private RssItem[] myCurrentRows = null;
		/// <summary>
		/// Computed on first use and cached until invalidateGridRows clears it.
		/// </summary>
		private RssItem[] CurrentRows
			{
			get
				{
				if (myCurrentRows == null)
					myCurrentRows = calcCurrentRows();
				return myCurrentRows;
				}
			}

		private RssItem[] applyItemFilters(RssItem[] testItems)
			{
			// With no filter active, the parent's array is returned as is, without filtering.
			if (ShowItemsNewerThanDays < 0
				&& ShowUnreadItemsOnly == false
				&& ShowFlaggedItemsOnly == false)
				return testItems;
			
			ArrayList list = new ArrayList();
			// Filters combine with AND. For example, with unread-only set and a limit of 7 days, a
			// read item is dropped, an unread item aged 10 is dropped, and an unread item aged
			// exactly 7 is kept because the test is strictly greater.
			foreach (RssItem testItem in testItems)
				{
				if (ShowUnreadItemsOnly && testItem.IsRead)
					continue;
				if (ShowFlaggedItemsOnly && !testItem.IsFlagged)
					continue;
				if (ShowItemsNewerThanDays >= 0)
					{
					if (testItem.AgeInDays > ShowItemsNewerThanDays)
						continue;
					}
				list.Add(testItem);
				}
			
			return (RssItem[])list.ToArray(typeof(RssItem));
			}

		private RssItem[] calcCurrentRows()
			{
			RssItem[] itemsForParent;
			// A channel parent takes precedence; a null parent shows the items of RssCategory.All.
			if (ParentChannel != null)
				itemsForParent = ParentChannel.Items;
			else if (ParentCategory != null)
				itemsForParent = myRssManager.GetItemsForCategory(ParentCategory);
			else
				itemsForParent = myRssManager.GetItemsForCategory(RssCategory.All);

			return applyItemFilters(itemsForParent);
			}
		
		private IRssObject myParentRssObject = null;
		public IRssObject ParentRssObject
			{
			get { return myParentRssObject; }
			set
				{
				// Compared by reference; assigning the same object skips the rebuild.
				if (myParentRssObject == value)
					return;
				myParentRssObject = value;
				invalidateGridRows();
				}
			}
		
		/// <summary>
		/// ParentChannel and ParentCategory share one field, so setting either one replaces the
		/// other, and a getter returns null when the parent is of the other type.
		/// </summary>
		public RssChannel ParentChannel
			{
			get { return ParentRssObject as RssChannel; }
			set { ParentRssObject = value; }
			}

		public RssCategory ParentCategory
			{
			get { return ParentRssObject as RssCategory; }
			set { ParentRssObject = value; }
			}

		private void myRssManager_Changed(RssManager source, RssManager.ChangedEventArgs ea)
			{
			// Any change reported by the manager rebuilds all rows.
			invalidateGridRows();
			updateSelectedRssItem();
			}

		protected override void fireSelectionChangedEvent()
			{
			// The base event fires first, then the selected item and timer are updated.
			base.fireSelectionChangedEvent();
			updateSelectedRssItem();
			}

		private RssItem getSelectedRssItem()
			{
			// A SelectedRow of -1 or past the end gives null.
			if (this.SelectedRow >= 0 && SelectedRow < Rows.Count)
				{
				return this.Rows[SelectedRow].ExtId as RssItem;
				}
			
			return null;
			}

		private void updateSelectedRssItem()
			{
			RssItem newSelectedRssItem = getSelectedRssItem();
			// Compared by reference. The event fires and the timer is touched only when the item
			// really changes.
			if (newSelectedRssItem == mySelectedRssItem)
				return;

			mySelectedRssItem = newSelectedRssItem;
			if (SelectedRssItemChanged != null)
				SelectedRssItemChanged(this, null);
			updateAutoMarkAsReadTimer();
			}

		private RssItem mySelectedRssItem = null;
		public RssItem SelectedRssItem
			{
			get { return mySelectedRssItem; }
			}

		public RssItem[] SelectedRssItems
			{
			get
				{
				ArrayList items = new ArrayList();
				RssItem item;
				// The indices are sorted, so items come back in row order; rows without an item
				// are skipped.
				int[] indices = this.GetSelectedRows(false).SortedArray;
				foreach (int index in indices)
					{
					item = getRssItem(index);
					if (item != null)
						items.Add(item);
					}
				
				return (RssItem[])items.ToArray(typeof(RssItem));
				}
			}
		
		public event EventHandler SelectedRssItemChanged = null;

		//.CONTEXT MENU MANAGEMENT......................................................
		public ContextMenu GetContextMenu(SPositionInfo posInfo)
			{
			return new ContextMenu(GetMenuItems(posInfo));
			}

		private MenuItem[] getInsertColumnMenuItems()
			{
			ArrayList list = new ArrayList();
			foreach (RssItemColumn rsoCol in RssItemColumn.All)
				{
				MenuItem mi = new MenuItem(rsoCol.Name);
				mi.Click += new EventHandler(miInsertColumn_Click);
				// A column that is already shown is hidden in the submenu, because canInsertColumn
				// matches by name.
				mi.Visible = canInsertColumn(rsoCol.Name);
				list.Add(mi);
				}
			
			return (MenuItem[])list.ToArray(typeof(MenuItem));
			}

		private string getSelectedColumnName()
			{
			try
				{
				// Any failure here, such as an invalid SelectedColumn, falls into the catch, so
				// the caption becomes just "Delete Column ".
				RssItemColumn rsoCol = (RssItemColumn)Columns[SelectedColumn].ExtId;
				return rsoCol.Name;
				}
			catch
				{
				return "";
				}
			}
		
		public MenuItem[] GetMenuItems(SPositionInfo posInfo)
			{
			MenuItem miOpenLink = new MenuItem("Open Link");
			miOpenLink.Click += new EventHandler(miOpenLink_Click);
			miOpenLink.Enabled = canOpenLink();

			MenuItem miMarkAsRead = new MenuItem("Mark as Read");
			miMarkAsRead.Click += new EventHandler(miMarkAsRead_Click);
			// Each mark item is visible only if at least one selected item would change state.
			miMarkAsRead.Visible = canMarkAsRead();

			MenuItem miMarkAsNotRead = new MenuItem("Mark as Not Read");
			miMarkAsNotRead.Click += new EventHandler(miMarkAsNotRead_Click);
			miMarkAsNotRead.Visible = canMarkAsNotRead();
			
			MenuItem miMarkAsFlagged = new MenuItem("Flag");
			miMarkAsFlagged.Click += new EventHandler(miMarkAsFlagged_Click);
			miMarkAsFlagged.Visible = canMarkAsFlagged();

			MenuItem miMarkAsNotFlagged = new MenuItem("Clear Flag");
			miMarkAsNotFlagged.Click += new EventHandler(miMarkAsNotFlagged_Click);
			miMarkAsNotFlagged.Visible = canMarkAsNotFlagged();

			MenuItem miDisplaySettings = new MenuItem("Display Settings...");
			miDisplaySettings.Click += new EventHandler(miDisplaySettings_Click);

			MenuItem miInsertColumn = new MenuItem("Insert Column", getInsertColumnMenuItems());
			miInsertColumn.Enabled = miInsertColumn.MenuItems.Count > 0;
			MenuItem miDeleteColumn = new MenuItem("Delete Column " + getSelectedColumnName());
			miDeleteColumn.Click += new EventHandler(miDeleteColumn_Click);
			miDeleteColumn.Enabled = canDeleteColumn();

			MenuItem[] mis = new MenuItem[]{
				miMarkAsRead,
				miMarkAsNotRead,
				miMarkAsFlagged,
				miMarkAsNotFlagged,
				new MenuItem("-"),
				miInsertColumn,
				miDeleteColumn,
				new MenuItem("-"),
				miOpenLink,
				new MenuItem("-"),
				miDisplaySettings
				};
			
			return mis;
			}

		private void miOpenLink_Click(object sender, EventArgs e)
			{
			actionOpenLink();
			}
		
		private string getSelectedItemLink()
			{
			if (SelectedRssItem == null)
				return null;
			// A null, empty or whitespace-only link gives null, which disables Open Link.
			string link = SelectedRssItem.Link;
			if (link == null)
				return null;
			if (link.Trim().Length == 0)
				return null;
			return link;
			}

		private void actionOpenLink()
			{
			if (!canOpenLink())
				return;
			
			fireLinkRequest(getSelectedItemLink());
			}

		private bool canOpenLink()
			{
			return getSelectedItemLink() != null;
			}

		private void miMarkAsRead_Click(object sender, EventArgs e)
			{
			actionMarkAsRead();
			}
		
		private void actionMarkAsRead()
			{
			// Counts the items that changed so the grid repaints only when something changed; the
			// rows are not rebuilt here.
			int count = 0;
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (!rssItem.IsRead)
					{
					rssItem.IsRead = true;
					count++;
					}
				}
			
			if (count > 0)
				base.InvalidateAll();
			}

		private bool canMarkAsRead()
			{
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (!rssItem.IsRead)
					return true;
				}

			return false;
			}

		private void miMarkAsNotRead_Click(object sender, EventArgs e)
			{
			actionMarkAsNotRead();
			}
		
		private void actionMarkAsNotRead()
			{
			int count = 0;
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (rssItem.IsRead)
					{
					rssItem.IsRead = false;
					count++;
					}
				}
			
			if (count > 0)
				base.InvalidateAll();
			}

		private bool canMarkAsNotRead()
			{
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (rssItem.IsRead)
					return true;
				}

			return false;
			}

		private void miMarkAsFlagged_Click(object sender, EventArgs e)
			{
			actionMarkAsFlagged();
			}

		private void actionMarkAsFlagged()
			{
			int count = 0;
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (!rssItem.IsFlagged)
					{
					rssItem.IsFlagged = true;
					count++;
					}
				}
			
			if (count > 0)
				base.InvalidateAll();
			}

		private bool canMarkAsFlagged()
			{
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (!rssItem.IsFlagged)
					return true;
				}

			return false;
			}

		private void miMarkAsNotFlagged_Click(object sender, EventArgs e)
			{
			actionMarkAsNotFlagged();
			}

		private void actionMarkAsNotFlagged()
			{
			int count = 0;
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (rssItem.IsFlagged)
					{
					rssItem.IsFlagged = false;
					count++;
					}
				}
			
			if (count > 0)
				base.InvalidateAll();
			}

		private bool canMarkAsNotFlagged()
			{
			foreach (RssItem rssItem in SelectedRssItems)
				{
				if (rssItem.IsFlagged)
					return true;
				}

			return false;
			}
		
		private CommonTimer myAutoMarkAsReadTimer = null;
		private void initAutoMarkAsReadTimer()
			{
			if (myAutoMarkAsReadTimer == null)
				{
				myAutoMarkAsReadTimer = new CommonTimer();
				// One-shot timer: it fires once, 1500 ms after Restart.
				myAutoMarkAsReadTimer.Interval = 1500;
				myAutoMarkAsReadTimer.Circular = false;
				myAutoMarkAsReadTimer.Tick += new EventHandler(myAutoMarkAsReadTimer_Tick);

				}
			}
		
		private void deinitAutoMarkAsReadTimer()
			{
			if (myAutoMarkAsReadTimer != null)
				{
				myAutoMarkAsReadTimer.Dispose();
				myAutoMarkAsReadTimer = null;
				}
			}
		
		private void updateAutoMarkAsReadTimer()
			{
			// Makes sure the timer exists before it is stopped or restarted.
			initAutoMarkAsReadTimer();
			
			// Stops when nothing is selected or the item is already read. Otherwise it restarts,
			// so each new unread selection starts a fresh 1.5 s wait.
			if (SelectedRssItem == null || SelectedRssItem.IsRead)
				{
				myAutoMarkAsReadTimer.Stop();
				}
			else
				{
				myAutoMarkAsReadTimer.Restart();
				}			
			}

		private void myAutoMarkAsReadTimer_Tick(object sender, EventArgs e)
			{
			// Checked again at tick time because the selection or read state may have changed
			// while the timer ran.
			if (SelectedRssItem != null && !SelectedRssItem.IsRead)
				{
				SelectedRssItem.IsRead = true;
				base.InvalidateAll();
				}
			}

		private RssManager myRssManager = null;
		private RssControl myRssControl = null;
		
		private void miDisplaySettings_Click(object sender, EventArgs e)
			{
			if (myRssControl != null)
				myRssControl.actionDisplaySettings();
			}

		private bool canInsertColumn(string colName)
			{
			// Columns are matched by descriptor name against the columns now shown.
			for (int i = 0; i < Columns.Count; i++)
				{
				GridColumnHeader grColHeader = Columns[i];
				RssItemColumn itColAtIndex = (RssItemColumn)grColHeader.ExtId;
				if (colName == itColAtIndex.Name)
					return false;
				}
			return true;
			}

		private void actionInsertColumn(string colName)
			{
			// The new column goes at the selected column's position with width 100, or is appended
			// when no valid column is selected.
			int index = SelectedColumn;
			RssItemColumn col = RssItemColumn.FindByName(colName);
			GridColumnHeader grColHeader = new GridColumnHeader(col, col.Name, col.HorAlignment, 100);
			if (IsColumnValid(index))
				base.Columns.AddAt(index, grColHeader);
			else
				base.AppendColumn(grColHeader);
			base.InvalidateAll();
			}

		private bool canDeleteColumn()
			{
			// Enabled only when a valid column is selected; actionDeleteColumn removes that index.
			return Columns.Count > 0 && IsColumnValid(SelectedColumn);
			}
		
		private void actionDeleteColumn()
			{
			int index = SelectedColumn;
			base.Columns.RemoveAt(index);
			base.InvalidateAll();
			}
		
		private void miInsertColumn_Click(object sender, EventArgs e)
			{
			MenuItem mi = sender as MenuItem;
			// The menu item's text is the column name, which FindByName then uses to look up the
			// descriptor.
			string colName = mi.Text;
			actionInsertColumn(colName);
			}

		private void miDeleteColumn_Click(object sender, EventArgs e)
			{
			actionDeleteColumn();
			}
		}
	}
