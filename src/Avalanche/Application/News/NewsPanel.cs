/*
 * Shows a list of news headlines inside a Windows Forms panel and swaps it for a status message
 * until there are stories to show. NewsPanel takes search, sort and view requests from outside and
 * passes them to a private NewsList grid. NewsList asks NewsFacet for a NewsCollection that
 * matches the current NewsFilter, subscribes to its events and keeps one row per story, in
 * ascending or descending time order. NewsDataSource sizes and paints the grid's cells from
 * NewsListItem rows, which cache the formatted text of each NewsStory. Most user actions are not
 * applied directly; they are sent as named change objects through
 * AvalancheFormFactory.Instance.Change or the undo buffer. The list turns connection, server-info
 * and collection state into an EStatus, and switches between message and grid only when that
 * status changes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;

using AvalancheResources;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.KitSupport;

using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.UniversalGDI;

using DalleZo.Utility.Undo;

namespace Avalanche.Application.News
{
    /// <summary>
    /// Owns the NewsList grid and a reusable label, both kept at the panel's full size; only one of
    /// them is visible at a time, with myMessageDisplayed recording which.
    /// </summary>
    public class NewsPanel : Panel, DalleZo.Utility.Undo.DomObject
    {
		 private NewsPanel.NewsList myList;
		 private NewsToolbarEx myToolbar;
		 /// <summary>
		 /// True while myLabel sits in Controls and the list is hidden; HideMessage checks it, so
		 /// calling HideMessage when no message is shown does nothing.
		 /// </summary>
		 private bool myMessageDisplayed;
		 /// <summary>
		 /// Panel-level menu with a reduced set of the list's Search commands; DisplayMessage and
		 /// HideMessage set or clear it depending on the connection.
		 /// </summary>
		 private ContextMenu contextMenu = new ContextMenu();
		 private MenuItem menuItemCustomSearch = new MenuItem();
		 private MenuItem menuSearchByUsingFilter = new MenuItem();
		 private MenuItem menuItemSearchByFixedStoryNumber = new MenuItem();
		 private MenuItem menuItemSeparator = new MenuItem();
		 private MenuItem menuItemSearchDefaultFilter = new MenuItem();
		 /// <summary>
		 /// One label reused for every message; DisplayMessage adds it to Controls and HideMessage
		 /// removes it.
		 /// </summary>
		 private DalleZoLabel myLabel = new DalleZoLabel();

        /// <summary>
        /// All four arguments must be non-null. myToolbar is assigned before the NewsList is built
        /// because the NewsList constructor calls back into FillToolbarWithServerInfo when server
        /// info has already arrived. InitPanel runs last because it adds the finished list to
        /// Controls and sizes it.
        /// </summary>
        public NewsPanel(NewsFacet newsFacet, AvalancheForm form, NewsPropertiesExt properties, NewsToolbarEx toolbar)
		{
		     Param.Check(newsFacet != null);
		     Param.Check(form != null);
		     Param.Check(properties != null);
		     Param.Check(toolbar != null);

		     myToolbar = toolbar;
		     myList = new NewsPanel.NewsList(newsFacet, form, properties, this, new NewsPanel.NewsDataSource());
		     ApplyProperties(properties);
		     InitPanel();
        }

    	/// <summary>
    	/// The filter must be non-null. NewsList.SetNewsCollection already calls
    	/// ShowMessageOrNewsList, so the second call here returns at once unless the status changed
    	/// in between.
    	/// </summary>
    	public void SetNewsCollection(NewsFilter filter)
    	{
    	    Param.Check(filter != null);
    	    
    	    myList.SetNewsCollection(filter);
    	    myList.ShowMessageOrNewsList();
    	}

    	/// <summary>
    	/// Inverse of the grid's HideScrollbars; the list's setter also keeps its "Scroll Bar" menu
    	/// check in step.
    	/// </summary>
    	public bool ShowScrollbars
    	{
    	    get
    	    {
    	        return myList.ShowScrollbars;
    	    }
    	    set
    	    {
    	        myList.ShowScrollbars = value;
    	    }
    	}

        /// <summary>
        /// Setting a different value reverses the existing rows in place and flips the sort arrow;
        /// no new collection is requested.
        /// </summary>
        public bool IsAscending
    	{
    	    get
    	    {
    	        return myList.IsAscending;
    	    }
    	    set
    	    {
    	        myList.IsAscending = value;
    	    }
    	}

        /// <summary>
        /// Recolors the panel first, then lets the list recolor, resize its rows and rebuild its
        /// columns if the set of column titles differs.
        /// </summary>
        public void SetViewProperties(NewsPropertiesExt properties)
    	{
    	    Param.Check(properties != null);

    	    ApplyProperties(properties);
    	    myList.SetViewProperties(properties);
    	}

    	/// <summary>
    	/// Columns are copied by position, so the grid needs at least columns.Length columns.
    	/// </summary>
    	public void ChangeColumnParameters(NewsListColumn[] columns)
    	{
    	    Param.Check(columns != null);

    	    myList.ChangeColumnParameters(columns);
    	}

    	/// <summary>
    	/// Attaches the handlers to the list's Window menu items. With += each call adds another
    	/// subscription, so a second call would make every click run the handler twice.
    	/// </summary>
    	public void SubscribeToWindowEvents(EventHandler OnClose, EventHandler OnMinimize, EventHandler OnMaximize)
    	{
    	    Param.Check(OnClose != null);
    	    Param.Check(OnMinimize != null);
    	    Param.Check(OnMaximize != null);

    	    myList.menuItemWindowClose.Click += OnClose;
    	    myList.menuItemWindowMinimize.Click += OnMinimize;
    	    myList.menuItemWindowMaximize.Click += OnMaximize;
    	}

    	/// <summary>
    	/// The keyword goes into the MRU history even when the list ignores it, which happens when
    	/// disconnected, when no collection exists yet, or when the keyword fails to parse.
    	/// </summary>
    	public void OnNewKeyword(Control sender, string keyword)
    	{
    	    Param.Check(keyword != null);
    	    
    	    myList.OnNewKeyword(sender, keyword);
            NewsTemplate.Instance.KeywordHistory.SetMRUItem(keyword);
    	}

    	public void OnNewServiceAndStoryNumber(string service, uint number)
    	{
    	    Param.Check(service != null);
    	    
    	    myList.OnNewServiceAndStoryNumber(service, number);
    	}

    	public void OnNewCategory(string category)
    	{
    	    Param.Check(category != null);

    	    myList.OnNewCategory(category);
    	}

    	public void OnCustomSearch()
    	{
    	    myList.OnCustomSearch();
    	}

    	/// <summary>
    	/// Passes nulls because the list handler ignores its sender and arguments.
    	/// </summary>
    	public void OnAllNews()
    	{
    	    myList.OnAllNews(null, null);
    	}

    	/// <summary>
    	/// The toolbar can be shared. Only the panel it is bound to writes to it, or any panel when
    	/// it is bound to none. Keyword and service must be non-null; category is not checked.
    	/// </summary>
    	public void UpdateToolbar(string keyword, string service, uint storyNumber, string category)
    	{
            // Another panel owns the toolbar, so nothing is written.
            if (myToolbar.NewsPanel != null && myToolbar.NewsPanel != this)
            {
                return;
            }
    	    
		    Param.Check(keyword != null);
		    Param.Check(service != null);

		    myToolbar.Keyword = keyword;
		    myToolbar.Service = service;
		    myToolbar.StoryNumber = storyNumber;
		    myToolbar.Category = category;
    	}

    	/// <summary>
    	/// Only asks the toolbar to refresh its keyword; the list itself is not touched.
    	/// </summary>
    	public void UpdateList()
        {
            myToolbar.UpdateKeyword();
        }

    	/// <summary>
    	/// Unlike UpdateToolbar, no ownership check is made before the toolbar's server info is
    	/// replaced.
    	/// </summary>
    	public void FillToolbarWithServerInfo(NewsServerInfo newsServerInfo)
    	{
    	    myToolbar.NewsServerInfo = newsServerInfo;
    	}

        public GridControl NewsListCtrl
    	{
    	    get
    	    {
    	        return myList;
    	    }
    	}

    	/// <summary>
    	/// The text must hold at least one non-space character. The label gets a 10-pixel border
    	/// and fills the panel, and the grid is hidden. UseMnemonic is off so that an '&amp;' in
    	/// the text shows as typed. The panel menu is offered only while connected.
    	/// </summary>
    	public void DisplayMessage(string text, NewsPropertiesExt properties)
    	{
		    Param.Check(text != null);
		    Param.Check(text.Trim().Length != 0);
            Param.Check(properties != null);

		    ApplyProperties(properties);
                
		    myLabel.BorderWidth = 10;
		    myLabel.UseMnemonic = false;
		    myLabel.Text = text;
		    myLabel.SetBounds(0, 0, this.Width, this.Height);
		    this.Controls.Add(myLabel);
		    myList.Visible = false;
            myMessageDisplayed = true;
            // The panel menu is set or cleared on each call, so a message shown after a disconnect
            // has no context menu.
            ContextMenu = myList.IsConnected ? contextMenu : null;
    	}

    	/// <summary>
    	/// Does nothing unless a message is shown. Focus goes back to the grid only if its form
    	/// already contains focus, so showing the list does not pull focus away from another
    	/// window.
    	/// </summary>
    	public void HideMessage()
    	{
    	    if (myMessageDisplayed)
    	    {
        	    myList.Visible = true;
        	    if (myList.GetParentForm().ContainsFocus)
        	    {
        	        myList.Select();
        	    }
                this.Controls.Remove(myLabel);
                myMessageDisplayed = false;
                ContextMenu = myList.IsConnected ? contextMenu : null;
            }
    	}

    	/// <summary>
    	/// Anchored on all sides so the panel stretches with its host. Each resize refits both
    	/// children, and each popup of the panel menu rebuilds its filter submenu.
    	/// </summary>
    	private void InitPanel()
    	{
    	    this.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    	    this.SizeChanged += OnPanelSizeChanged;
    	    this.ContextMenu = contextMenu;
    	    contextMenu.Popup += OnMenuActivated;

    	    menuItemCustomSearch.Text = "&Custom Search";
    	    menuItemCustomSearch.Click += OnCustomSearch;
    	    menuSearchByUsingFilter.Text = "Choose &Filter";
    	    menuItemSearchByFixedStoryNumber.Text = "Search By Fixed Story &Number";
    	    menuItemSearchByFixedStoryNumber.Click += OnSearchByFixedStoryNumber;
    	    // A Text of "-" turns a WinForms MenuItem into a separator.
    	    menuItemSeparator.Text = "-";
    	    menuItemSearchDefaultFilter.Text = "C&lear Search";
    	    menuItemSearchDefaultFilter.Click += OnAllNews;

    	    // The order here sets the order shown in the menu.
    	    contextMenu.MenuItems.AddRange(new MenuItem[] {
    	        menuItemCustomSearch,
    	        menuSearchByUsingFilter,
    	        menuItemSearchByFixedStoryNumber,
    	        menuItemSeparator,
    	        menuItemSearchDefaultFilter});

    	    KeyPress += OnKeyPress;

    	    // The list is added only after the menus are set up, and is sized to the panel's
    	    // current bounds.
    	    this.Controls.Add(myList);
    	    myList.SetBounds(0, 0, this.Width, this.Height);
    	}

    	/// <summary>
    	/// Adapts the menu's EventHandler signature to the public method.
    	/// </summary>
    	private void OnCustomSearch(object sender, EventArgs e)
    	{
    	    OnCustomSearch();
    	}

    	private void OnSearchByFixedStoryNumber(object sender, EventArgs e)
    	{
    	    myList.OnSearchByFixedStoryNumber(sender, e);
    	}

    	private void OnAllNews(object sender, EventArgs e)
    	{
    	    myList.OnAllNews(sender, e);
    	}

    	/// <summary>
    	/// Refills "Choose Filter" every time the menu opens, so filters saved since the last popup
    	/// show up.
    	/// </summary>
    	private void OnMenuActivated(object sender, EventArgs e)
    	{
    	    myList.AddFilterItemsTo(menuSearchByUsingFilter);
    	}

    	/// <summary>
    	/// Key presses on the panel reach the grid's OnKeyPress override, so typing a digit or
    	/// letter starts a search just as it does on the grid.
    	/// </summary>
    	private void OnKeyPress(object sender, KeyPressEventArgs e)
    	{
    	    myList.OnKeyPress(sender, e);
    	}

    	/// <summary>
    	/// Only the table background, foreground and font are applied to the panel.
    	/// </summary>
    	private void ApplyProperties(NewsPropertiesExt properties)
    	{
    	    this.BackColor = properties.TableProperties.Background;
    	    this.ForeColor = properties.TableProperties.Foreground;
    	    this.Font = properties.TableProperties.Font;
    	}

    	/// <summary>
    	/// Both children are refitted even while the label is not in Controls, so it already has
    	/// the right size when DisplayMessage adds it.
    	/// </summary>
    	private void OnPanelSizeChanged(object sender, EventArgs e)
    	{
    	    myList.SetBounds(0, 0, this.Width, this.Height);
    	    myLabel.SetBounds(0, 0, this.Width, this.Height);
    	}

        /// <summary>
        /// Gives the grid sizes and cell painting, reading NewsListItem rows through myList.
        /// SetNewsList must run before the grid asks for anything, because every member here uses
        /// myList. It offers no per-cell context menu and no in-place editor.
        /// </summary>
        private class NewsDataSource : IGridDataSource, IGridMixedSource, IGridRowSource, IGridCellSource, IGridContextMenuSource, IGridInPlaceEditSource, IGridFontSizeFitter
		{
			private NewsList myList;

			public void SetNewsList(NewsList list)
			{
				myList = list;
			}

			/// <summary>
			/// Loaded once from an embedded resource found through NewsPanel's namespace; drawn in
			/// the blank-titled column while a row's preview is open.
			/// </summary>
			private static Icon ourPreviewCloseIcon = new Icon(typeof(NewsPanel), "cross.ico");

			#region IGridDataSource implementation

			/// <summary>
			/// A null row id is the filler row, which is both measured and drawn. Rows backed by an
			/// item are only measured here; their content comes from DrawCell and the list's
			/// drawRowExtension.
			/// </summary>
			public ERowDrawStyle GetRowDrawStyle(object extRowId)
			{
				if (extRowId == null)
					return ERowDrawStyle.mdsMeasureAndDraw;
				return ERowDrawStyle.mdsMeasureOnly;
			}

			/// <summary>
			/// The width is the whole grid rectangle. The height comes from the item, so it
			/// includes the preview area when the preview is open. The row at rdInfo.rowIndex must
			/// be a NewsListItem, or the cast throws.
			/// </summary>
			public Size MeasureRow(SRowDrawInfo rdInfo)
			{
				NewsList.NewsListItem item = (NewsList.NewsListItem)myList.Rows[rdInfo.rowIndex];
				Size itemSize = new Size(myList.GetGridRectangle().Width, item.RowHeight(rdInfo.g.Graphics));
				return itemSize;
			}

			public void DrawRow(SRowDrawInfo rdInfo)
			{
			}
			
			#endregion

			#region IGridCellSource implementation

			/// <summary>
			/// Column width by item row height. DrawCell uses this size both for the background
			/// fill and as the width allowed when truncating text.
			/// </summary>
			public Size MeasureCell(SCellDrawInfo cdInfo)
			{
				NewsList.NewsListItem item = (NewsList.NewsListItem)myList.Rows[cdInfo.rowIndex];
				Size cellSize = new Size(myList.Columns[cdInfo.colIndex].Width, item.RowHeight(cdInfo.g.Graphics));
				return cellSize;
			}

			/// <summary>
			/// Shown in the blank-titled column while a row's preview is closed.
			/// </summary>
			private static Image ourPreviewOpenIcon
			{
				get
				{
					return AvalancheImages.News;
				}
			}
			
			/// <summary>
			/// Painting the oldest row asks the collection for more stories, so scrolling to the
			/// old end keeps loading history. That row is row 0 when ascending and the last row
			/// when descending. Colors are chosen in this order: selection, then hot news, then
			/// standalone news, each only if its highlight flag is set, then the table defaults.
			/// </summary>
			public void DrawCell(SCellDrawInfo cdInfo)
			{
			    bool extend;
			    if (myList.IsAscending)
			    {
			        extend = (cdInfo.rowIndex == 0);
			    }
			    else
			    {
			        extend = (cdInfo.rowIndex == myList.Rows.Count - 1);
			    }
				// Runs for every cell of that row, so one repaint can call Extend once per column.
				if (extend)
				{
					myList.ExtendNewsCollection();
				}

				NewsList.NewsListItem item = myList.Rows[cdInfo.rowIndex] as NewsList.NewsListItem;
				if (item != null)
				{
					string sText = item.CreateCellText(myList.Columns[cdInfo.colIndex].Text);
					Point pt = cdInfo.grid.GetCellPositionInfo(cdInfo.rowIndex, cdInfo.colIndex).Point;
					Size size = MeasureCell(cdInfo);
					NewsTableProperties2 tbl = item.TableProperties;
                    Color cellBackColor;
                    Color cellForeColor;
    			    
                    // Selected rows are dark blue while the grid has focus and dark gray when it
                    // does not, always with white text.
                    if (myList.IsRowSelected(cdInfo.rowIndex, false))
                    {
                        cellBackColor = myList.Focused ? Color.DarkBlue : Color.DarkGray;
                        cellForeColor = Color.White;
                    }
    			    else if (item.IsHotNews && tbl.HighlightHotNews)
                    {
                        cellBackColor = tbl.HotNewsBackground;
                        cellForeColor = tbl.HotNewsForeground;
                    }
    			    else if (item.IsStandaloneNews && tbl.HighlightStandaloneNews)
                    {
                        cellBackColor = tbl.StandaloneNewsBackground;
                        cellForeColor = tbl.StandaloneNewsForeground;
                    }
                    else
                    {
                        cellBackColor = tbl.Background;
                        cellForeColor = tbl.Foreground;
                    }

                    // The table font is used for every column, not only numbers.
                    Font numberFont = tbl.Font;

                    using (SolidBrush backBrush = new SolidBrush(cellBackColor))
                    using (SolidBrush foreBrush = new SolidBrush(cellForeColor))
                    {
						cdInfo.g.Graphics.FillRectangle(backBrush, pt.X, pt.Y, size.Width, size.Height);
                        if (myList.Columns[cdInfo.colIndex].Text == String.Empty)
                        {
                            // The icon is centered against the font height, 2 pixels in from the
                            // cell's left edge. For example, a 16-pixel font with a 12-pixel image
                            // gives a vertical offset of (16 - 12) / 2 = 2.
                            if (!item.IsPreviewOpen)
                            {
                                cdInfo.g.Graphics.DrawImage(ourPreviewOpenIcon,
                                    pt.X + 2,
                                    pt.Y + (numberFont.Height - ourPreviewOpenIcon.Height) / 2);
                            }
                            else
                            {
                                cdInfo.g.Graphics.DrawIcon(ourPreviewCloseIcon,
                                    pt.X + 2,
                                    pt.Y + (numberFont.Height - ourPreviewCloseIcon.Height) / 2);
                            }
                        }
                        else
                        {
                            // The text is cut to the cell width from MeasureCell.
                            cdInfo.g.Graphics.DrawString(TruncateText(sText, size.Width, cdInfo.g.Graphics, numberFont),
                                numberFont, foreBrush, pt.X, pt.Y);
                        }
                    }
				}
			}

			/// <summary>
			/// Fonts are never shrunk to fit a cell.
			/// </summary>
			public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
			{
                return 1f;
			}
			#endregion

			#region IGridMixedSource implementation
			
			/// <summary>
			/// fontResizeRatio is ignored. Item rows report the same height as MeasureRow does,
			/// including an open preview.
			/// </summary>
			public int QuickRowHeight(UniGraphics g, float fontResizeRatio, object extRowId)
			{
				if (extRowId == null)
				{
					// this is the filler row
					return myList.GetStandardItemHeight();
				}
				// For a non-null id, extRowId is the NewsListItem itself, because each item sets
				// ExtId to itself.
				return ((NewsList.NewsListItem)extRowId).RowHeight(g.Graphics);
			}

			#endregion

			#region IGridContextMenuSource implementation
			public ContextMenu GetContextMenu(SPositionInfo posInfo)
			{
				return null;
			}
			#endregion

			#region IGridInPlaceEditSource implementation

			public IInPlaceEditor GetInPlaceEditor(SPositionInfo posInfo, string keyPressed)
			{
				return null;
			}
			
			public void InPlaceEditFinished(SPositionInfo posInfo, IInPlaceEditor ipe, bool isCanceled)
			{
			}

			#endregion

			/// <summary>
			/// Null or empty text comes back unchanged. Too-wide text loses one character per step
			/// from the end, with "..." appended, until it fits. For example, "Oil prices" tries
			/// "Oil price...", then "Oil pric..." and so on. If even "..." alone is too wide, an
			/// empty string is returned. Each step re-measures the string, so long text costs many
			/// measurements.
			/// </summary>
			private string TruncateText(string text, int width, Graphics g, Font font)
			{
				// optimization - check the full string first
				if (!String.IsNullOrEmpty(text) && g.MeasureString(text + "   ", font).Width > width)
				{
					for (int i = 0; i < text.Length; ++i)
					{
						string truncated = text.Substring(0, text.Length - i - 1) + "...";
						if (g.MeasureString(truncated, font).Width <= width)
						{
							return truncated;
						}
					}
					return String.Empty;
				}
				else return text;
			}
		}

		/// <summary>
		/// Grid with one row per story. For row r and N rows, the collection index is r when
		/// ascending and N-1-r when descending; collection index 0 is the oldest story. The list
		/// also holds a lock on one story in the collection, and keeps scroll position and
		/// selection steady while the collection changes in bursts.
		/// </summary>
		private class NewsList : GridControl
		{
    		/// <summary>
    		/// The getter returns null when there are no rows or the selected row is not an item.
    		/// The setter turns the story's collection index into a row index, so that for example
    		/// with 10 rows descending, collection index 2 selects row 7.
    		/// </summary>
    		private NewsStoryID SelectedStoryID
    		{
    		    get
    		    {
    		        if (Rows.Count > 0)
    		        {
        		        NewsListItem item = Rows[SelectedRow] as NewsListItem;
                        if (item != null)
                        {
                            return item.Story.ID;
                        }
                    }
                    return null;
    		    }
    		    set
    		    {
    		        if (Rows.Count > 0 && value != null)
    		        {
        		        int index = myNewsCollection.IndexOf(value);
        		        int row = IsAscending ? index : Rows.Count - index - 1;
                        setSelectedRow(row);
                    }
    		    }
    		}
            /// <summary>
            /// Extra pixel height of a row whose preview is open; RowHeight adds 2 more.
            /// drawRowExtension draws the body in a 62-pixel box inside this area.
            /// </summary>
            const int mySoryPreviewHeight = 70;

            private ContextMenu myNewsContextMenu;
            private MenuItem menuItem16;
            private MenuItem menuItem17;
            private MenuItem menuItem18;
            private MenuItem menuItem19;
            private MenuItem menuSearch;
            private MenuItem menuItemCustomSearch;
            private MenuItem menuSearchByUsingFilter;
            private MenuItem menuItemSearchByFixedStoryNumber;
            private MenuItem menuView;
            private MenuItem menuItemViewScrollbar;
            private MenuItem menuViewTimeSequencing;
            private MenuItem menuItemTimeAscending;
            private MenuItem menuItemTimeDescending;
            private MenuItem menuItemViewProperties;
            private MenuItem menuWindow;
            private MenuItem menuTools;
            /// <summary>
            /// Internal so that NewsPanel.SubscribeToWindowEvents can attach Click handlers.
            /// </summary>
            internal MenuItem menuItemWindowMinimize;
            internal MenuItem menuItemWindowMaximize;
            private MenuItem menuItem15;
            internal MenuItem menuItemWindowClose;
            private MenuItem menuItem28;
            private MenuItem menuItem29;
            private MenuItem menuItem30;
            private MenuItem menuItem31;
            private MenuItem menuItem32;
            private MenuItem menuItemSearchDefaultFilter;
            private System.Drawing.Printing.PrintDocument myPrintDocument;
            private NewsFacet myNewsFacet;
            private AvalancheForm myForm;

            private NewsServerInfo myNewsServerInfo;
            /// <summary>
            /// Reference-counted. Whenever it is replaced or the list is disposed, it is
            /// unsubscribed, unlocked and then DecrementRefCount is called.
            /// </summary>
            private NewsCollection myNewsCollection;
            private ArrayList myNewsStories = new ArrayList();
            private System.ComponentModel.Container components;

            private NewsPropertiesExt myNewsProperties;
            private NewsPanel myPanel;

            private bool myIsAscending;

            /// <summary>
            /// The filter last asked for; applied as soon as server info is available.
            /// </summary>
            private NewsFilter myFilter;
            /// <summary>
            /// Kept so that OnPreviewNewsBodyUpdated can detach the same handler it attached when
            /// the preview opened.
            /// </summary>
            private NewsStoryUpdatedDelegate myPreviewNewsStoryUpdated;

            /// <summary>
            /// Row height without a preview: the font height rounded up plus 2, so a 15.3-pixel
            /// font gives 18.
            /// </summary>
            private int myStandardItemHeight;
            /// <summary>
            /// Last X seen by OnMouseMove. It starts at -1, so the first move at any X of 0 or more
            /// counts as a move to the right.
            /// </summary>
            private int myPreviousMouseX = -1;
            
            /// <summary>
            /// The data source is wired first so that it can reach this list. InitList needs myForm
            /// and myNewsProperties for the menus and columns. Server info already present is
            /// pushed to the toolbar at once; info that arrives later comes in through
            /// OnNewsInfoReceived. No collection is requested here.
            /// </summary>
            public NewsList(NewsFacet newsFacet, AvalancheForm form, NewsPropertiesExt properties, NewsPanel panel,
                NewsDataSource dataSource)
            {
                myNewsFacet = newsFacet;
                myForm = form;
                myNewsProperties = properties;
                myPanel = panel;
                dataSource.SetNewsList(this);
                DataSource = dataSource;

                Parent = myPanel;
                InitList();

                myNewsServerInfo = myNewsFacet.GetNewsServerInfo();
                if (IsNewsInfoReceived)
                {
                    myPanel.FillToolbarWithServerInfo(myNewsServerInfo);
                }
                myNewsServerInfo.newsInfoReceivedEvent += OnNewsInfoReceived;
                DefaultCellKit.Font = Font;

                // Same formula as in SetViewProperties; the two must agree, or rows made before
                // and after a properties change get different heights.
                myStandardItemHeight = (int)Math.Ceiling(Font.GetHeight()) + 2;
                EnableRowDnd = false;    // no drag-n-drop

            }

		    /// <summary>
		    /// Server info counts as received once its Fields is non-null.
		    /// </summary>
		    private bool IsNewsInfoReceived
		    {
		        get
		        {
		            return myNewsServerInfo.Fields != null;
		        }
		    }

		    /// <summary>
		    /// False until a collection exists and its StatusCode is zero.
		    /// </summary>
		    private bool IsInitialUpdateReceived
		    {
		        get
		        {
                    if (myNewsCollection == null)
                    {
                        return false;
                    }
		            return myNewsCollection.StatusCode == 0;
		        }
		    }

            public bool IsConnected
            {
                get
                {
                    return myNewsFacet.NewsConnectionStatus == EConnectionStatus.CS_Connected;
                }
            }

            /// <summary>
            /// The setter does nothing when the value is unchanged. Otherwise it moves the radio
            /// checks, mirrors the rows and flips the TIME arrow.
            /// </summary>
            public bool IsAscending
            {
                get
                {
                    return myIsAscending;
                }
                set
                {
                    if (myIsAscending != value)
                    {
                        myIsAscending = value;
                        menuItemTimeAscending.Checked = value;
                        menuItemTimeDescending.Checked = !value;
                        reverseRows();
                        setSortHint();
                    }
                }
            }

            public enum EStatus // keep in sync with GetCurrentStatus()
            {
                Unknown,
                NotConnected, 
                Connecting, 
                WaitingForNewsInfo,
                WaitingForNewsCollection, 
                EmptyNewsCollection, 
                Ready
            };

            /// <summary>
            /// Exposes the protected ParentForm so that NewsPanel.HideMessage can check focus.
            /// </summary>
            public Form GetParentForm()
            {
                return ParentForm;
            }

            /// <summary>
            /// A collection that has received its first update wins over everything else, so
            /// stories stay on screen after a disconnect. Otherwise the connection state is
            /// checked, then server info. For example, connected with server info but a collection
            /// whose status is not zero gives WaitingForNewsCollection. Unknown is never returned.
            /// </summary>
            public EStatus GetCurrentStatus()
            {
                if (IsInitialUpdateReceived)
                {
                    if (myNewsCollection.Count <= 0)
                    {
                        return EStatus.EmptyNewsCollection;
                    }
                    return EStatus.Ready;
                }
                if (!IsConnected)
                {
                    if (myNewsFacet.NewsConnectionStatus != EConnectionStatus.CS_Connecting)
                    {
                        return EStatus.NotConnected;
                    }
                    return EStatus.Connecting;
                }
                if (!IsNewsInfoReceived)
                {
                    return EStatus.WaitingForNewsInfo;
                }
                return EStatus.WaitingForNewsCollection;
            }
		    
            /// <summary>
            /// Starts as Unknown, the enum's default, and GetCurrentStatus never returns Unknown,
            /// so the first ShowMessageOrNewsList call always acts.
            /// </summary>
            EStatus myPreviousStatus;

            /// <summary>
            /// Acts only when the status differs from the last one handled, so repeated events do
            /// not rebuild the label. Connecting and WaitingForNewsInfo show the same text. Only
            /// Ready hides the message.
            /// </summary>
            public void ShowMessageOrNewsList()
            {
                EStatus status = GetCurrentStatus();
                if (myPreviousStatus == status)
                {
                    return;
                }
                myPreviousStatus = status;

		        switch (status)
		        {
		            case EStatus.NotConnected:
		                myPanel.DisplayMessage("Not connected.", myNewsProperties);
		                break;
		            case EStatus.Connecting:
		                myPanel.DisplayMessage("Connecting...", myNewsProperties);
		                break;
		            case EStatus.WaitingForNewsInfo:
		                myPanel.DisplayMessage("Connecting...", myNewsProperties);
		                break;
		            case EStatus.WaitingForNewsCollection:
		                myPanel.DisplayMessage("Request has been sent. Please wait...", myNewsProperties);
		                break;
		            case EStatus.EmptyNewsCollection:
		                myPanel.DisplayMessage("News collection is empty. ", myNewsProperties);
		                break;
		            case EStatus.Ready:
		                myPanel.HideMessage();
		                break;
		            default:
		                myPanel.DisplayMessage("Unknown status???", myNewsProperties);
		                break;
		        }
		    }

			/// <summary>
			/// Without server info only the filter is stored; OnNewsInfoReceived builds the
			/// collection from it later.
			/// </summary>
			public void SetNewsCollection(NewsFilter filter)
			{
			    myFilter = filter;
			    if (IsNewsInfoReceived)
			    {
			        SetNewsCollectionInternal();
			    }
			    ShowMessageOrNewsList();
			}

		    /// <summary>
		    /// The vertical scrollbar is hooked here as well, so scrolling re-evaluates the story
		    /// lock only while a collection exists. UnsubscribeFromNewsCollectionEvents must remove
		    /// the same set, or handlers pile up each time the collection is replaced.
		    /// </summary>
		    private void SubscribeToNewsCollectionEvents(NewsCollection collection)
		    {
		        collection.NewsCollectionEvent += OnNewsCollectionEvent;
		        collection.ExtensionStarted += OnNewsCollectionExtensionStarted;
		        collection.ExtensionFinished += OnNewsCollectionExtensionFinished;
		        collection.LockedStoryDiscardedEvent += this.OnNewsCollectionLockedStoryDiscarded;
		        
		        collection.StatusChangedEvent += OnNewsCollectionStatusChangedEvent;
		        this.VScrollBar.ValueChanged += VScrollBar_ValueChanged;		        
		    }

		    private void UnsubscribeFromNewsCollectionEvents(NewsCollection collection)
		    {
                collection.NewsCollectionEvent -= OnNewsCollectionEvent;
                collection.ExtensionStarted -= OnNewsCollectionExtensionStarted;
                collection.ExtensionFinished -= OnNewsCollectionExtensionFinished;
                collection.LockedStoryDiscardedEvent -= this.OnNewsCollectionLockedStoryDiscarded;

                collection.StatusChangedEvent -= OnNewsCollectionStatusChangedEvent;
		        this.VScrollBar.ValueChanged -= this.VScrollBar_ValueChanged;

		    }

		    /// <summary>
		    /// Releases the old collection in a fixed order. Unsubscribing first stops late events
		    /// from editing rows. UnlockStory must run while myNewsCollection is still set, because
		    /// LockStory calls into it. Then the reference is dropped and the rows are cleared. The
		    /// new collection is subscribed before rows are filled, and the toolbar is refreshed
		    /// from the new filter.
		    /// </summary>
		    public void SetNewsCollectionInternal()
		    {
		        if (myNewsCollection != null)
		        {
		            UnsubscribeFromNewsCollectionEvents(myNewsCollection);
		            this.UnlockStory();
    			    myNewsCollection.DecrementRefCount();
		            myNewsCollection = null;
    		        if (Rows.Count > 0)
    		        {
    		            DeleteAllRows();
   		            }
		        }
			    
                myNewsCollection = myNewsFacet.GetNewsCollectionFor(myFilter);
		        SubscribeToNewsCollectionEvents(myNewsCollection);

				// Rows are filled only when the collection already holds stories; otherwise they
				// arrive through INSERT events.
				if (myNewsCollection.Count > 0)
				{
					FillNewsList();
				}

     		    UpdateToolbar();
			}

        	/// <summary>
        	/// Does nothing until a collection exists.
        	/// </summary>
        	public void ExtendNewsCollection()
            {
                if (myNewsCollection != null)
                {
        			myNewsCollection.Extend();
                }
            }

            /// <summary>
            /// Pinned to the right edge, left of the vertical scrollbar when one is shown. It sits
            /// at the top when ascending and at the bottom when descending, which is the oldest end
            /// where extension loads stories. Example: width 400, text 70 wide, no scrollbar gives
            /// x = 400 - 70 - 1 = 329.
            /// </summary>
            private Rectangle GetDownloadingIndicationRect(Graphics g)
            {
    			SizeF textSize = g.MeasureString("Downloading", Font);
			
    			int x = (Width - (int)textSize.Width - 1);
    			
    			if (VScrollBar.Visible)
    			{
    			    x -= VScrollBar.Width;
    			}
    			
    			int y = IsAscending ? 1 : (Height - (int)textSize.Height - 1);

    			int w = (int)textSize.Width;
    			int h = (int)textSize.Height;

    			return new Rectangle(x, y, w, h);
            }

            /// <summary>
            /// Needs a Graphics only to measure the text. It is called when extension starts and
            /// when it finishes, so the badge is drawn and then erased.
            /// </summary>
            private void InvalidateDownloadingIndicatorRect()
            {
                Rectangle rect;
                using (Graphics g = CreateGraphics())
                {
                    rect = GetDownloadingIndicationRect(g);
                }
                Invalidate(rect);
            }

			/// <summary>
			/// Drawn after base painting so the badge sits on top of the rows. The text box is
			/// shifted by (2,1), then Inflate(1,1) moves it back 1 each way and widens it by 2. For
			/// example (329,1,70,15) becomes (331,2,70,15) and then (330,1,72,17).
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				if (myNewsCollection != null && myNewsCollection.IsExtending)
				{
					Graphics g = e.Graphics;

					var rect = GetDownloadingIndicationRect(g);
                    g.FillRectangle(Brushes.Yellow, rect);
                    g.DrawRectangle(Pens.Gold, rect);

					rect.Location = rect.Location + new Size(2, 1);
                    rect.Inflate(1, 1);
					g.DrawString("Downloading", Font, Brushes.Blue, rect);
				}
			}

			#region Appearance properties manipulation methods
    		/// <summary>
    		/// The columns count as changed when the count differs or any new title is missing from
    		/// the old set. For example, [Date,Time,Headline] to [Date,Headline,Time] is unchanged,
    		/// so the grid keeps its old column order; [Date,Source,Headline] triggers a rebuild.
    		/// Each row then drops its cached date and time text and gets a new height, all inside
    		/// one suspended structure change.
    		/// </summary>
    		public void SetViewProperties(NewsPropertiesExt properties)
    		{
    		    bool columnsChanged = false;

    			if (myNewsProperties.TableProperties.Columns.Length != properties.TableProperties.Columns.Length)
    			{
    			    columnsChanged = true;
    			}
    			else
    			{
        			for (int i = 0; i < myNewsProperties.TableProperties.Columns.Length; ++i)
        			{
        			    if (myNewsProperties.TableProperties.getNewsListColumnFor(
        			                    properties.TableProperties.Columns[i].Text) == null)
        			    {
        			        columnsChanged = true;
        			        break;
        			    }
        			}
        		}
        			
    		    myNewsProperties = properties;
                // The colors and font go both to the grid and to DefaultCellKit, so cells drawn by
                // the base grid match.
                DefaultCellKit.BackColor = BackColor = myNewsProperties.TableProperties.Background;
                DefaultCellKit.ForeColor = ForeColor = myNewsProperties.TableProperties.Foreground;
                DefaultCellKit.Font = Font = myNewsProperties.TableProperties.Font;

    			myStandardItemHeight = (int)Math.Ceiling(Font.GetHeight()) + 2;

    			NewsStoryID id = SelectedStoryID;
    			
    			SuspendGridStructure();
    			if (columnsChanged)
    			{
        			createColumns();
    			}

                using (Graphics g = CreateGraphics())
                {
        			foreach (NewsListItem item in Rows)
        			{
        			    item.OnPropertiesChanged(myNewsProperties);
        			    item.OnStandardHeightChanged(this.myStandardItemHeight);
						item.Height = item.RowHeight(g);
        			}
        		}
        		ResumeGridStructure();
    		}
			#endregion 
			
			/// <summary>
			/// Ignored while disconnected or before a collection exists. The new filter starts from
			/// the default and keeps the current service, category and count. A time range is kept
			/// only when both its ends are set. The keyword is parsed into a search string, and the
			/// filter is applied through the form factory as an "Apply Filter" change.
			/// </summary>
			public void OnNewKeyword(Control sender, string keyword)
			{
				if (!IsConnected || myNewsCollection == null)
				{
					return;
				}

                NewsFilter filter = myNewsFacet.CreateDefaultFilter();

                // Let's preserve some filters
				if (myNewsCollection.Filter[StandardNewsAttributes.SERVICE].Length > 0)
			    {
			        filter[StandardNewsAttributes.SERVICE] = myNewsCollection.Filter[StandardNewsAttributes.SERVICE];
			    }
				if (myNewsCollection.Filter[StandardNewsAttributes.CATEGORY].Length > 0)
			    {
			        filter[StandardNewsAttributes.CATEGORY] = myNewsCollection.Filter[StandardNewsAttributes.CATEGORY];
			    }
				if (myNewsCollection.Filter[StandardNewsAttributes.COUNT].Length > 0)
			    {
			        filter[StandardNewsAttributes.COUNT] = myNewsCollection.Filter[StandardNewsAttributes.COUNT];
			    }
				if (myNewsCollection.Filter[StandardNewsAttributes.BEGIN_TIME].Length > 0
				        && myNewsCollection.Filter[StandardNewsAttributes.END_TIME].Length > 0)
			    {
                    filter[StandardNewsAttributes.BEGIN_TIME] = myNewsCollection.Filter[StandardNewsAttributes.BEGIN_TIME];
                    filter[StandardNewsAttributes.END_TIME] = myNewsCollection.Filter[StandardNewsAttributes.END_TIME];
			    }


		        try
		        {
    			    UniversalSearchString searchString = new UniversalSearchString(keyword);
                    filter[StandardNewsAttributes.SEARCH_STRING] = new object[] {searchString};
                    AvalancheFormFactory.Instance.Change(myForm, new OnNewsCollectionChanged(filter), "Apply Filter");
                }
                catch (ExpressionException ex)
                {
                    if (sender != null)
                    {
                        InputValidator.ShowHint(keyword, ex.InputPosition.Column, ex.Message, true, sender);
                    }
                }
			}
			
			/// <summary>
			/// Blank service, story number 0 or no connection mean nothing is done. The new filter
			/// is the default with only the service and number set, so other criteria from the
			/// current filter are not kept.
			/// </summary>
			public void OnNewServiceAndStoryNumber(string service, uint storyNumber)
			{
				if (service.Trim().Length == 0 || storyNumber == 0 || !IsConnected)
				{
					return;
				}

                NewsFilter filter = myNewsFacet.CreateDefaultFilter();
                filter[StandardNewsAttributes.SERVICE_NUM] = new object[] {new ServiceAndNumberID(service, storyNumber)};
			    AvalancheFormFactory.Instance.Change(myForm, new OnNewsCollectionChanged(filter), "Apply Filter");
			}
			
			/// <summary>
			/// Blank category or no connection means nothing is done; as with service searches, the
			/// new filter is the default plus this one criterion.
			/// </summary>
			public void OnNewCategory(string category)
			{
				if (category.Trim().Length == 0 || !IsConnected)
				{
					return;
				}

                NewsFilter filter = myNewsFacet.CreateDefaultFilter();
                filter[StandardNewsAttributes.CATEGORY] = new object[] { category };
    			AvalancheFormFactory.Instance.Change(myForm, new OnNewsCollectionChanged(filter), "Apply Filter");
			}

            /// <summary>
            /// The dialog opens with the current filter; on OK the filter it builds is applied.
            /// Without a collection nothing opens.
            /// </summary>
            public void OnCustomSearch()
            {
                if (myNewsCollection == null)
                {
                    return;
                }

                SearchOptionsDialog dlg = new SearchOptionsDialog(
                    myNewsServerInfo, myNewsCollection.Filter, myNewsFacet, myForm, myNewsProperties);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    NewsFilter filter = dlg.GenerateFilter();
                    DoCustomSearch(filter);
                }
                dlg.Dispose();
            }

    		public int GetStandardItemHeight()
    		{
    		    return myStandardItemHeight;
    		}

    		public bool ShowScrollbars
    		{
    		    get
    		    {
    		        return !HideScrollbars;
    		    }
    		    set
    		    {
    		        HideScrollbars = !value;
    		        menuItemViewScrollbar.Checked = value;
    		    }
    		}

    		/// <summary>
    		/// Titles and widths are copied by position and the grid is told its structure changed.
    		/// The passed array itself then becomes the properties' column set.
    		/// </summary>
    		public void ChangeColumnParameters(NewsListColumn[] columns)
    		{
    		    for (int i = 0; i < columns.Length; i++)
    		    {
    		        Columns[i].Text = columns[i].Text;
    		        Columns[i].Width = columns[i].Width;
    		    }
    			OnGridStructChanged();
    			myNewsProperties.TableProperties.Columns = columns;
    		}
    		
			/// <summary>
			/// Both the disposing and finalizer paths detach from server info and the collection
			/// and release the collection reference. The collection is unlocked before its
			/// reference is dropped, for the same reason as in SetNewsCollectionInternal.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
                if (disposing)
                {
                    System.GC.SuppressFinalize(this);
                }
                
    			if (disposing && components != null)
    			{
    				components.Dispose();
    			}
    			if (myNewsServerInfo != null)
    			{
    				myNewsServerInfo.newsInfoReceivedEvent -= OnNewsInfoReceived;
    				myNewsServerInfo = null;
    			}
    			if (myNewsCollection != null)
    			{
		            UnsubscribeFromNewsCollectionEvents(myNewsCollection);
                    this.UnlockStory();
    			    myNewsCollection.DecrementRefCount();
    				myNewsCollection = null;
    			}
    			base.Dispose(disposing);
    		}

            /// <summary>
            /// Before the base decides about scrollbars, one column's width is changed so that the
            /// total width equals the client width minus the vertical scrollbar, if one will show.
            /// Example: total 620, client 600, scrollbar 17 shrinks the column by 37; a total
            /// narrower than the client widens it instead. The column is found by the exact title
            /// "Headline".
            /// </summary>
            protected override void setScrollBarsVisibility()
            {
                Size totalSize = calcTotalSize();
                bool willHaveVScrollBar = !HideScrollbars && totalSize.Height > ClientSize.Height;

                // sorry for this hack that has something to do with our customized news headline column
                if (Columns.Count > 0)
                {
                    int headlineCol = -1;
                    for (int i = 0; i < Columns.Count; ++i)
                    {
                        if (Columns[i].Text == "Headline")
                        {
                            headlineCol = i;
                            break;
                        }
                    }
                    if (headlineCol >= 0)
                    {
                        // While a column at or right of Headline is being resized, the last column
                        // absorbs the difference; otherwise Headline does.
                        if (myResizeInfo.isColumnResizing && myResizeInfo.rowOrColIndex >= headlineCol)
                        {
                            // take the headline column width from the last column
                            GridColumnHeader col = Columns[Columns.Count - 1];

                            col.Width -= totalSize.Width - ClientSize.Width + (willHaveVScrollBar ? VScrollBar.Width : 0);
                        }
                        else
                        {
                            // take the headline column width from the headline column itself
                            GridColumnHeader col = Columns[headlineCol];

                            col.Width -= totalSize.Width - ClientSize.Width + (willHaveVScrollBar ? VScrollBar.Width : 0);
                        }
                    }
                }
                base.setScrollBarsVisibility();
            }

            /// <summary>
            /// The cursor shape is updated on every move. A rightward move is not passed to the
            /// base grid when the last column is under 30 pixels wide or the pointer is within 30
            /// pixels of the right edge.
            /// </summary>
            protected override void OnMouseMove(MouseEventArgs e)
            {
                bool pass = true;
                SetCursorShape(e.X, e.Y);
                
                if (Columns.Count > 0 && e.X > myPreviousMouseX)
                {
                    if (Columns[Columns.Count - 1].Width < 30 || e.X > Width - 30)
                    {
                        pass = false;
                    }
                }
                
                myPreviousMouseX = e.X;
                if (pass)
                {
                    base.OnMouseMove(e);    
                }
            }

            /// <summary>
            /// The blank-titled preview column shows a hand cursor. CheckPreviewColumn uses that
            /// cursor to tell that a click landed in the preview column.
            /// </summary>
            protected override void SetDefaultCursorShape(int colIndex)
            {
                if (colIndex < 0 || colIndex >= Columns.Count)
                {
                    return;
                }
                if (Columns[colIndex].Text == "")
                {
                    Cursor = Cursors.Hand;
                }
                else
                {
                    base.SetDefaultCursorShape(colIndex);
                }
            }

            /// <summary>
            /// Widths are copied into a clone only for grid columns whose titles match a configured
            /// column, then sent as a "Resize Columns" change. The live properties are not edited
            /// here.
            /// </summary>
            protected override void OnColumnResizingFinished()
            {
    			NewsPropertiesExt prop = myNewsProperties.Clone();
    			
    			foreach (GridColumnHeader column in Columns)
    			{
    				foreach (NewsListColumn col in myNewsProperties.TableProperties.Columns)
    				{
    					if (col.Text == column.Text)
    					{
    						prop.TableProperties.getNewsListColumnFor(col.Text).Width = column.Width;
    					}
    				}
    			}
    			AvalancheFormFactory.Instance.Change(myForm, new OnColumnsChanged(prop.TableProperties.Columns), "Resize Columns");
            }

            /// <summary>
            /// After a drag reorder, titles and widths are copied by position into a clone, so the
            /// grid and properties must have the same number of columns.
            /// </summary>
            protected override void OnColumnDndFinished()
            {
        	    NewsPropertiesExt p = myNewsProperties.Clone();
    			for (int i = 0; i < Columns.Count; ++i)
    			{
    				p.TableProperties.Columns[i].Text = Columns[i].Text;
    				p.TableProperties.Columns[i].Width = Columns[i].Width;
    			}
    			AvalancheFormFactory.Instance.Change(myForm, new OnColumnsChanged(p.TableProperties.Columns), "Change Columns");
            }

    		/// <summary>
    		/// Any cell selection becomes a single whole-row selection; the overrides below send
    		/// extend-selection requests here as well.
    		/// </summary>
    		protected override void setSelectedCell(int rowIndex, int colIndex)
    		{
    			setSelectedRow(rowIndex);
    		}

            /// <summary>
            /// Paints the preview text under an open row, with the same text-color rules as
            /// DrawCell. "Loading story..." shows until a non-empty body arrives. The box starts 2
            /// pixels below the top of the preview area: for r.Y 100 and height 90, y = 100 + 90 -
            /// 70 + 2 = 122. The font uses the story window's family at size 8.
            /// </summary>
            protected override void drawRowExtension(UniGraphics g, int index, Rectangle r)
            {
                NewsListItem item = Rows[index] as NewsListItem;
                if (!item.IsPreviewOpen)
                {
                    return;
                }
                Color foreColor;
			    if (IsRowSelected(index, false))
			    {
			        foreColor = Color.White;
			    }
			    else if (item.IsHotNews && myNewsProperties.TableProperties.HighlightHotNews)
			    {
			        foreColor = myNewsProperties.TableProperties.HotNewsForeground;
			    }
			    else if (item.IsStandaloneNews && myNewsProperties.TableProperties.HighlightStandaloneNews)
			    {
			        foreColor = myNewsProperties.TableProperties.StandaloneNewsForeground;
			    }
			    else
			    {
			        foreColor = myNewsProperties.TableProperties.Foreground;
			    }

                String str = "Loading story...";

                NewsBody body = item.Story.Body;
                if (body != null && body.Text.Length > 0)
                {
                    str = body.Text.Trim();
                }
                using (Font storyFont = new Font(myNewsProperties.NewsStoryWindowProperties.StoryFont.FontFamily.Name, 8))
                using (Brush brush = new SolidBrush(foreColor))
                {
                    g.Graphics.DrawString(str, storyFont, brush,
                        new Rectangle(0, r.Y + r.Height - mySoryPreviewHeight + 2, 1000, 62));
                }
            }

    		protected override void addSelectedCell(int rowIndex, int colIndex)
    		{
    			setSelectedCell(rowIndex, colIndex);
    		}

    		protected override void resizeSelectionToCell(CellPosition cellPosition)
    		{
    			setSelectedCell(cellPosition.RowIndex, cellPosition.ColumnIndex);
    		}

    		/// <summary>
    		/// Moves the single selection numRows up instead of growing it.
    		/// </summary>
    		protected override void resizeSelectionUp(int numRows)
    		{
    			setSelectedCell(SelectedRow - numRows, 0);
    		}

    		protected override void resizeSelectionDown(int numRows)
    		{
    			setSelectedCell(SelectedRow + numRows, 0);
    		}

    		/// <summary>
    		/// The context menu holds Search, a separator, the scrollbar toggle, Sort and a
    		/// separator, then items supplied for the form, another separator and Display Settings.
    		/// Each popup refreshes the filter submenu. Descending starts checked to match
    		/// myIsAscending's default of false.
    		/// </summary>
    		private void initializeComponent()
    		{
    			myNewsContextMenu = new ContextMenu();
    			menuSearch = new MenuItem();
    			menuItemCustomSearch = new MenuItem();
    			menuSearchByUsingFilter = new MenuItem();
    			menuItem16 = new MenuItem();
    			menuItem17 = new MenuItem();
    			menuItem18 = new MenuItem();
    			menuItem19 = new MenuItem();
    			menuItemSearchDefaultFilter = new MenuItem();
    			menuItemSearchByFixedStoryNumber = new MenuItem();
    			menuView = new MenuItem();
    			menuItemViewScrollbar = new MenuItem();
    			menuViewTimeSequencing = new MenuItem();
    			menuItemTimeAscending = new MenuItem();
    			menuItemTimeDescending = new MenuItem();
    			menuItem28 = new MenuItem();
    			menuItem29 = new MenuItem();
    			menuItem30 = new MenuItem();
    			menuItem31 = new MenuItem();
    			menuItem32 = new MenuItem();
    			menuItemViewProperties = new MenuItem();
    			menuWindow = new MenuItem();
    			menuTools = new MenuItem();
    			menuItemWindowMinimize = new MenuItem();
    			menuItemWindowMaximize = new MenuItem();
    			menuItem15 = new MenuItem();
    			menuItemWindowClose = new MenuItem();

    			myPrintDocument = new System.Drawing.Printing.PrintDocument();
    			this.myNewsContextMenu.MenuItems.AddRange(new MenuItem[] {
    				menuSearch,
    				menuItem28,
    				menuItemViewScrollbar,
    				menuViewTimeSequencing,
    			menuItem30});
                myNewsContextMenu.MenuItems.AddRange(AvalancheFormMenuItems.MenuItemFetcher(myForm));
                myNewsContextMenu.MenuItems.Add(new MenuItem("-"));
                myNewsContextMenu.MenuItems.Add(menuItemViewProperties);
                this.myNewsContextMenu.Popup += OnMenuActivated;

    			this.menuSearch.MenuItems.AddRange(new MenuItem[] {
    				menuItemCustomSearch,
    				menuSearchByUsingFilter,
    				menuItemSearchByFixedStoryNumber,
    				menuItem31,
    				menuItemSearchDefaultFilter});
    			this.menuSearch.Text = "&Search";
    			this.menuItemCustomSearch.Text = "&Custom Search";
    			this.menuItemCustomSearch.Click += OnCustomSearch;
    			this.menuSearchByUsingFilter.Text = "&By Using Filter";
    			this.menuItemSearchByFixedStoryNumber.Text = "By Fixed Story &Number";
    			menuItemSearchByFixedStoryNumber.Click += OnSearchByFixedStoryNumber;
    			this.menuItem31.Text = "-";
    			this.menuItemSearchDefaultFilter.Text = "C&lear Search";
    			menuItemSearchDefaultFilter.Click += OnAllNews;

    			this.menuItem28.Text = "-";
    			// Reads the grid's scrollbar state as it is at this point.
    			this.menuItemViewScrollbar.Checked = ShowScrollbars;
    			this.menuItemViewScrollbar.Text = "&Scroll Bar";
    			this.menuItemViewScrollbar.Click += OnViewScrollbar;
    			this.menuViewTimeSequencing.MenuItems.AddRange(new MenuItem[] {
    				menuItemTimeAscending,
    				menuItemTimeDescending});
    			this.menuViewTimeSequencing.Text = "S&ort";
    			this.menuItemTimeAscending.RadioCheck = true;
    			this.menuItemTimeAscending.Text = "Ascending By Time";
    			this.menuItemTimeAscending.Click += OnSortAscending;

    			this.menuItemTimeDescending.Checked = true;
    			this.menuItemTimeDescending.RadioCheck = true;
    			this.menuItemTimeDescending.Text = "Descending By Time";
    			this.menuItemTimeDescending.Click += OnSortDescending;
    			this.menuItem29.Text = "-";
    			this.menuItemViewProperties.Text = "&Display Settings...";
    			this.menuItemViewProperties.Click += OnViewProperties;

    			this.menuWindow.MenuItems.AddRange(new MenuItem[] {
    				menuItemWindowMinimize,
    				menuItemWindowMaximize,
    				menuItem15,
    				menuItemWindowClose});

    			this.menuWindow.Text = "&Window";

    			this.menuItemWindowMinimize.Text = "M&inimize";

    			this.menuItemWindowMaximize.Text = "M&aximize";

    			this.menuItem15.Text = "-";

    			this.menuItemWindowClose.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
    			this.menuItemWindowClose.Text = "&Close";

    			this.menuItem30.Text = "-";

                ContextMenu = myNewsContextMenu;

    			this.BackColor = myNewsProperties.TableProperties.Background;
    			this.ForeColor = myNewsProperties.TableProperties.Foreground;
    			this.Font = myNewsProperties.TableProperties.Font;

                Resize += OnResize;
    		}

    		private void DoCustomSearch(NewsFilter filter)
    		{
                AvalancheFormFactory.Instance.Change(myForm, new OnNewsCollectionChanged(filter), "Apply Filter");
    		}

            /// <summary>
            /// Stores the info, fills the toolbar, rebuilds the collection for the stored filter
            /// and refreshes the message.
            /// </summary>
            private void OnNewsInfoReceived(NewsServerInfo source, EventArgs args)
    		{
    			myNewsServerInfo = source;
    			myPanel.FillToolbarWithServerInfo(myNewsServerInfo);
    			this.SetNewsCollectionInternal();
    			ShowMessageOrNewsList();
    		}

            /// <summary>
            /// Undoes the subscription and the IncrementRefCount made when the preview was opened,
            /// then repaints so drawRowExtension can show the body.
            /// </summary>
            private void OnPreviewNewsBodyUpdated(NewsStory source, EventArgs args)
            {
                source.newsStoryUpdatedEvent -= this.myPreviewNewsStoryUpdated;
                source.DecrementRefCount();
    			Invalidate();
            }


    		/// <summary>
    		/// Menus are built before the columns. Zero-width grid lines keep row heights exactly
    		/// as RowHeight reports.
    		/// </summary>
    		private void InitList()
    		{
    			this.Dock = DockStyle.Fill;
    			// Our grid should not extend with trailing empty rows
    			TrailingEmptyRowsCount = 0;
    			HGridLinesWidth = 0;
    			VGridLinesWidth = 0;

    			initializeComponent();
    			createColumns();
    		}

    		private void OnNewsCollectionExtensionStarted(IExtendable source)
			{
                this.InvalidateDownloadingIndicatorRect();
			}
			/// <summary>
			/// New stories may have arrived at the oldest end, so the lock is chosen again.
			/// </summary>
			private void OnNewsCollectionExtensionFinished(IExtendable source)
			{
                this.InvalidateDownloadingIndicatorRect();
                this.SetStoryLock();
			}

			/// <summary>
			/// Rebuilds every row in display order and then selects the newest story. Example: 3
			/// stories descending gives rows holding collection indices 2, 1 and 0, and
			/// NewestStoryIndex = convertIndex(2) = 0 selects the top row.
			/// </summary>
			private void FillNewsList()
			{
				if (myNewsCollection.Count == 0)
				{
					DeleteAllRows();
					return;
				}

				SuspendGridStructure();
				DeleteAllRows();
				
				for (int j = 0; j < myNewsCollection.Count; ++j)
				{
					int index = IsAscending ? j : myNewsCollection.Count - j - 1;

					NewsStory story = myNewsCollection.GetStoryAt(index);
					NewsListItem item = new NewsListItem(story, myNewsProperties, myStandardItemHeight);
					Rows.Add(item);
				}
				ResumeGridStructure();
				
				this.SelectedRow = this.NewestStoryIndex;
			}

    		/// <summary>
    		/// No row selected (-1) means nothing happens. Otherwise the tokens of the current
    		/// search string go to the story window along with the story.
    		/// </summary>
    		private void ShowStoryForCurrentHeadline()
    		{
    		    int row = SelectedRow;
    		    if (row != -1)
    		    {
    		        String[] keywords = null;
                    if (myNewsCollection.Filter[StandardNewsAttributes.SEARCH_STRING].Length > 0)
                    {
                        keywords = ((UniversalSearchString)myNewsCollection.Filter[StandardNewsAttributes.SEARCH_STRING].GetValue(0)).getTokens();
                    }
                    ((NewsListItem)Rows[row]).DisplayStory(myForm, keywords);
                }
    		}

            /// <summary>
            /// Lets NewsPanel reach the protected OnKeyPress override.
            /// </summary>
            internal void OnKeyPress(object sender, KeyPressEventArgs e)
            {
                OnKeyPress(e);
            }

            private void OnCustomSearch(object sender, EventArgs e)
            {
                OnCustomSearch();
	    	}
	    	
	    	/// <summary>
	    	/// Does nothing while disconnected; the dialog takes care of the search itself.
	    	/// </summary>
	    	internal void OnSearchByFixedStoryNumber(object sender, EventArgs e)
	    	{
	    	    if (!IsConnected)
	    	    {
	    	        return;
	    	    }
	    	    SearchByStoryNumberDialog dlg = new SearchByStoryNumberDialog(myForm, myNewsServerInfo, myNewsFacet);
				dlg.ShowDialog(this);
			}

    		/// <summary>
    		/// The grid is not changed here; the change object carries the flipped value.
    		/// </summary>
    		private void OnViewScrollbar(object sender, EventArgs e)
    		{
                AvalancheFormFactory.Instance.Change(myForm, new OnShowScrollbarsChanged(!ShowScrollbars), "Change Scrollbar Visibility");
    		}

    		private void OnResize(object sender, EventArgs e)
    		{
    		}

    		/// <summary>
    		/// Header clicks also come here. A request for the order already shown is dropped, so
    		/// no empty change is recorded.
    		/// </summary>
    		private void OnSortAscending(object sender, EventArgs e)
    		{
    		    if (myIsAscending)
    		    {
    		        return;
    		    }
    			AvalancheFormFactory.Instance.Change(myForm, new OnSortChanged(true), "Sort Ascending");
    		}

    		private void OnSortDescending(object sender, EventArgs e)
    		{
    		    if (!myIsAscending)
    		    {
    		        return;
    		    }
    			AvalancheFormFactory.Instance.Change(myForm, new OnSortChanged(false), "Sort Descending");
    		}

    		/// <summary>
    		/// Swaps rows from both ends toward the middle and mirrors the selection: with 5 rows,
    		/// selected row 1 becomes 3. Rows are assumed to be in time order already; nothing is
    		/// sorted.
    		/// </summary>
    		private void reverseRows()
    		{
    			if (Rows.Count < 2)
    			{
    				return;
    			}
    			gridStructChangeStart();
    			for (int i = 0, j = Rows.Count - 1; i < j; ++i, --j)
    			{
    				SwapRows(i, j);
    			}
				this.SelectedRow = Rows.Count - 1 - this.SelectedRow;
    			gridStructChangeEnd();
    		}

    		/// <summary>
    		/// Orders items by their story's TIME value; both arguments must be NewsListItem.
    		/// </summary>
    		class DateTimeComparer : IComparer
    		{
    			#region IComparer implementation

    			public int Compare(object x, object y)
    			{
    				NewsListItem xs = x as NewsListItem;
    				NewsListItem ys = y as NewsListItem;

    				DateTime xValue = (DateTime)xs.Story[StandardNewsFields.TIME];
    				DateTime yValue = (DateTime)ys.Story[StandardNewsFields.TIME];

    				return xValue.CompareTo(yValue);
    			}
    			#endregion
    		}
    		
    		/// <summary>
    		/// Saves the selected story's id and restores it after sorting, so the same story stays
    		/// selected.
    		/// </summary>
    		private void sortNewsList()
    		{
    			NewsStoryID id = SelectedStoryID;
    			gridStructChangeStart();
    			DateTimeComparer comparer = new DateTimeComparer();
    			SortRows(0, Rows.Count, comparer, myIsAscending);
    			gridStructChangeEnd();
    			SelectedStoryID = id;
    		}

    		private void OnViewProperties(object sender, EventArgs e)
    		{
    			using (ViewProperties dlg = new ViewProperties(myNewsProperties.Clone()))
    			{
    				if (dlg.ShowDialog(this) == DialogResult.OK)
    				{
    					NewsPropertiesExt nprop = dlg.getNewsProperties();
    					nprop.LinkGuid = myNewsProperties.LinkGuid;
    					UndoBuffer.Get.Execute(new ChangeNewsPropertiesAction(myForm as NewsWindow, ((NewsWindow)myForm).ActiveTab, nprop, dlg.UseAsDefaults));
    				}
    			}
    		}

    		/// <summary>
    		/// A non-positive width available is returned as is. A column found by title gets its
    		/// configured width capped at what is available, so 200 with 150 available gives 150; a
    		/// title that is not found gives 0.
    		/// </summary>
    		private int getColumnWidth(GridColumnHeader gridColumn, int widthAvailable)
    		{
    			if (widthAvailable <= 0)
    			{
    				return widthAvailable;
    			}
    			foreach (NewsListColumn col in myNewsProperties.TableProperties.Columns)
    			{
    				if (col.Text == gridColumn.Text)
    				{
    					return Math.Min(col.Width, widthAvailable);
    				}
    			}

    			return 0;
    		}

    		/// <summary>
    		/// Rebuilds the grid's columns from properties. Only a column titled TIME, in any case,
    		/// gets a sort arrow: down when ascending and up when descending. OnMouseDown treats
    		/// only columns with an arrow as sortable.
    		/// </summary>
    		private void createColumns()
    		{
    			SuspendGridStructure();
    			DeleteAllColumns();
    			foreach (NewsListColumn col in myNewsProperties.TableProperties.Columns)
    			{
    				GridColumnHeader gcol = new GridColumnHeader(col.Text, col.Text, EHorAlign.hDefault, col.Width);
    				if (col.Text.ToUpper() == "TIME")
    				{
    					gcol.SortArrow = IsAscending ? ESortDirectionArrow.sdDown : ESortDirectionArrow.sdUp;
    				}
    				AppendColumn(gcol);
    			}
    			ResumeGridStructure();
    		}

    		/// <summary>
    		/// Flips the arrow of the first TIME column and repaints only the header.
    		/// </summary>
    		private void setSortHint()
    		{
    		    foreach (GridColumnHeader col in Columns)
    		    {
    		        if (col.Text.ToUpper() == "TIME")
    		        {
    		            col.SortArrow = IsAscending ? ESortDirectionArrow.sdDown : ESortDirectionArrow.sdUp;
    					InvalidateHeaderRow();
    		            break;
    		        }
    		    }
    		}

    		/// <summary>
    		/// A menu item that carries its filter, so one OnUseFilter handler can serve every
    		/// entry.
    		/// </summary>
    		private class FilterMenuItem : MenuItem
    		{
    			public FilterMenuItem(NewsFilterInfo filterInfo, EventHandler onClick) : base(filterInfo.Name, onClick)
    			{
    				myFilter = filterInfo.Filter;
    			}

    			public NewsFilter Filter
    			{
    				get
    				{
    					return myFilter;
    				}
    			}

    			private NewsFilter myFilter;
    		}

    		private void OnUseFilter(object sender, EventArgs e)
    		{
    		    AvalancheFormFactory.Instance.Change(myForm, new OnNewsCollectionChanged(((FilterMenuItem)sender).Filter), "Apply Filter");
    		}

    		internal void OnAllNews(object sender, EventArgs e)
    		{
    			AvalancheFormFactory.Instance.Change(myForm, new OnNewsCollectionChanged(myNewsFacet.CreateDefaultFilter()), "Apply Filter");
    		}

    		/// <summary>
    		/// Rebuilds the submenu: "Default" first, then the template's saved filters in order,
    		/// so two saved filters give three items. The form's Template must be a NewsTemplate,
    		/// or the cast throws.
    		/// </summary>
    		internal void AddFilterItemsTo(MenuItem menuItem)
    		{
    			menuItem.MenuItems.Clear();
    			NewsFilterInfo[] userFilters = ((NewsTemplate)myForm.Template).NewsFilterList.Filters;
    			FilterMenuItem[] menuItems = new FilterMenuItem[userFilters.Length + 1];
    			menuItems[0] = new FilterMenuItem(new NewsFilterInfo("Default", myNewsFacet.CreateDefaultFilter()), OnUseFilter);
    			int i = 1;
    			foreach (NewsFilterInfo info in userFilters)
    			{
    				menuItems[i++] = new FilterMenuItem(info, OnUseFilter);
    			}
    			menuItem.MenuItems.AddRange(menuItems);
    		}

    		private void OnMenuActivated(object sender, EventArgs e)
    		{
                AddFilterItemsTo(this.menuSearchByUsingFilter);
    		}
    		
    		private void UpdateToolbar()
    		{
    		    string text = "";
    			if (myNewsCollection.Filter[StandardNewsAttributes.SEARCH_STRING].Length > 0)
    			{
    				string t = ((UniversalSearchString)myNewsCollection.Filter[
    				        StandardNewsAttributes.SEARCH_STRING].GetValue(0)).FilterText;
    				text = t.Replace("{", " ").Replace("}", " ").Trim();
    			}
    		    string service = "";
    			uint storyNumber = 0;
    			if (myNewsCollection.Filter[StandardNewsAttributes.SERVICE_NUM].Length > 0)
    			{
    				service = ((ServiceAndNumberID)myNewsCollection.Filter[
    				        StandardNewsAttributes.SERVICE_NUM].GetValue(0)).Service;
    				storyNumber = ((ServiceAndNumberID)myNewsCollection.Filter[
    				        StandardNewsAttributes.SERVICE_NUM].GetValue(0)).Number;
    			}
    			string category = "";
    			if (myNewsCollection.Filter[StandardNewsAttributes.CATEGORY].Length == 1)
    			{
    				category = myNewsCollection.Filter[StandardNewsAttributes.CATEGORY][0] as string;
    				if (category.IndexOf(">@") > 0)
    				{
    					category = category.Substring(0, category.IndexOf(">@") + 1);
    				}
    				else if (category.IndexOf("/") == -1)
    				{
    					category = "";
    				}
    			}
    			myPanel.UpdateToolbar(text, service, storyNumber, category);
    		}
    		
    		#region Mouse and keyboard handlers

    		/// <summary>
    		/// Return and Apps are marked handled without going to the base grid, and Return opens
    		/// the story through OnKeyPress instead. Keys not listed are neither handled nor passed
    		/// to the base grid.
    		/// </summary>
    		protected override void OnKeyDown(KeyEventArgs e)
    		{
    			// HACK - do not block these messages - we need them being propagated up to
    			// the parent window
    			switch(e.KeyCode)
    			{
    				case Keys.Escape:
    				case Keys.Prior:
    				case Keys.Next:
    				case Keys.End:
    				case Keys.Home:
    				case Keys.Up:
    				case Keys.Down:
    				case Keys.Control | Keys.End:
    				case Keys.Control | Keys.Home:
    				case Keys.Control | Keys.Up:
    				case Keys.Control | Keys.Down:
    					base.OnKeyDown (e);
    					break;
    				case Keys.Return:
    				case Keys.Apps:
    					e.Handled = true;
    					break;
    				default:
    					e.Handled = false;
    					break;
    			}
    		}

    		/// <summary>
    		/// A digit opens the story-number dialog starting with that digit. A letter opens the
    		/// search dialog seeded with the current filter and that letter, but only once a
    		/// collection exists. Enter opens the selected story.
    		/// </summary>
    		protected override void OnKeyPress(KeyPressEventArgs e)
    		{
    			if (Char.IsDigit(e.KeyChar))
    			{
    			    using (SearchByStoryNumberDialog dlg = new SearchByStoryNumberDialog(myForm, this.myNewsServerInfo, this.myNewsFacet, e.KeyChar))
    			    {
                        dlg.ShowDialog(this);
    			    }
    			}
    			else if (Char.IsLetter(e.KeyChar) && myNewsCollection != null)
    			{
                    using (SearchOptionsDialog dlg = new SearchOptionsDialog(
                        myNewsServerInfo, myNewsCollection.Filter, myNewsFacet, myForm, myNewsProperties, e.KeyChar))
                    {
                        if (dlg.ShowDialog(this) == DialogResult.OK)
                        {
                            NewsFilter filter = dlg.GenerateFilter();
                            DoCustomSearch(filter);
                        }
                    }
    			}
    			else if (e.KeyChar == '\r')
    			{
    				ShowStoryForCurrentHeadline();
    			}
    			
    		}

    		/// <summary>
    		/// A left click inside a sortable header, away from its edges, flips the sort. A double
    		/// click on a cell opens the story. Any other left click goes to the base grid first,
    		/// so the row is selected before a click below the header is checked for a preview
    		/// toggle. Right clicks do nothing here.
    		/// </summary>
    		protected override void OnMouseDown(MouseEventArgs e)
    		{
    			SPositionInfo pos = GetPositionInfo(e.X, e.Y);
    			switch (e.Button)
    			{
    				case MouseButtons.Left:
    					if (pos.isOverHeader && pos.isColValid && !pos.isColLeftEdge && !pos.isColRightEdge &&
								Columns[pos.colIndex].SortArrow != ESortDirectionArrow.sdNone)
    					{
    					    if (IsAscending)
    					    {
        						this.OnSortDescending(null, null);
    					    }
    					    else
    					    {
        						this.OnSortAscending(null, null);
    					    }
    					}
    					else if (e.Clicks > 1 && pos.isOverCell)
    					{
							ShowStoryForCurrentHeadline();
						}
						else
						{
							base.OnMouseDown(e);
							if (e.Y > HeaderHeight)
							{
								CheckPreviewColumn();
							}
						}
    					break;
    				case MouseButtons.Right:
    					break;
    				default:
    					base.OnMouseDown(e);
    					break;
    			}
    		}
    		
    		/// <summary>
    		/// Does nothing when the state is unchanged. Opening a preview whose body has not
    		/// loaded subscribes to the story, takes a reference and requests the body;
    		/// OnPreviewNewsBodyUpdated releases both. The structure change makes the grid pick up
    		/// the new row height.
    		/// </summary>
    		private void SetPreview(int rowIndex, bool isPreviewOpen)
    		{
    		    NewsListItem item = Rows[rowIndex] as NewsListItem;
    		    if (isPreviewOpen == item.IsPreviewOpen)
    		    {
    		        return;
    		    }
				item.IsPreviewOpen = isPreviewOpen;
    			if (item.Story != null && item.IsPreviewOpen)
    			{
    				NewsBody body = item.Story.Body;
    				if (body == null)
    				{
    					myPreviewNewsStoryUpdated = OnPreviewNewsBodyUpdated;
    					item.Story.newsStoryUpdatedEvent += myPreviewNewsStoryUpdated;
    					item.Story.IncrementRefCount();
    					myNewsFacet.GetNewsBodyFor(item.Story);
    				}
    			}
                this.OnGridStructChanged();
    		}
    		
    		/// <summary>
    		/// Relies on the hand cursor set by SetDefaultCursorShape to know the click was in the
    		/// preview column. It toggles the preview of the first selected row, and loads the body
    		/// the same way SetPreview does.
    		/// </summary>
    		private void CheckPreviewColumn()
    		{

                if (Cursor == Cursors.Hand)
				{
                    for (int i = 0; i < Rows.Count; ++i)
                    {
					    if (IsRowSelected(i, false))
					    {
						    NewsListItem item = Rows[i] as NewsListItem;
						    item.IsPreviewOpen = !item.IsPreviewOpen;
    						if (item.Story != null && item.IsPreviewOpen)
    						{
    							NewsBody body = item.Story.Body;
    							if (body == null)
    							{
    								myPreviewNewsStoryUpdated = OnPreviewNewsBodyUpdated;
    								item.Story.newsStoryUpdatedEvent += myPreviewNewsStoryUpdated;
    								item.Story.IncrementRefCount();
    								myNewsFacet.GetNewsBodyFor(item.Story);
    							}
    						}
                            this.OnGridStructChanged();
                            break;
					    }
					}
				}
    		}
    		
    		#endregion

    		#region News collection related stuff
    		
    		/// <summary>
    		/// Last row when ascending and row 0 when descending; -1 when there are no rows.
    		/// </summary>
    		private int NewestStoryIndex
    		{
    		    get
    		    {
    		        return convertIndex(Rows.Count - 1);
    		    }
    		}

    		private int OldestStoryIndex
    		{
    		    get
    		    {
    		        return convertIndex(0);
    		    }
    		}

    		/// <summary>
    		/// Ascending puts the newest story at the bottom, so the last visible row is the newest
    		/// one shown.
    		/// </summary>
    		private int NewestVisibleStoryIndex
    		{
    		    get
    		    {
    		        if (Rows.Count == 0)
    		        {
    		            return -1;
    		        }
    		        return IsAscending ? LastVisibleRowIndex() : FirstVisibleRowIndex();
    		    }
    		}

    		private int OldestVisibleStoryIndex
    		{
    		    get
    		    {
    		        if (Rows.Count == 0)
    		        {
    		            return -1;
    		        }
    		        return IsAscending ? FirstVisibleRowIndex() : LastVisibleRowIndex();
    		    }
    		}

    		/// <summary>
    		/// True for an empty collection, so stories that arrive into an empty list are followed
    		/// and the newest is selected.
    		/// </summary>
    		private bool IsNewestStorySelected
    		{
    		    get
    		    {
    		        if (myNewsCollection.Count == 0)
    		        {
    		            return true;
    		        }
    		        return (IsAscending && this.SelectedRow == Rows.Count - 1)
    		        || (!IsAscending && this.SelectedRow == 0);
    		    }
    		}

    		private bool IsNewestStoryVisible
    		{
    		    get
    		    {
    		        return NewestStoryIndex == NewestVisibleStoryIndex;
    		    }
    		}

    		private bool IsOldestStoryVisible
    		{
    		    get
    		    {
    		        return OldestStoryIndex == OldestVisibleStoryIndex;
    		    }
    		}
    		/// <summary>
    		/// Snapshot taken when a burst starts. Positions are stored as collection indices,
    		/// which do not depend on sort order, and inserts and removals during the burst shift
    		/// them. Example: descending, 10 rows, first visible row 2 gives TopmostCollectionIndex
    		/// = 10 - 1 - 2 = 7.
    		/// </summary>
    		private struct SBurstChangeInfo
    		{
    		    public bool IsBurstActive;
    		    public int Count;
    		    public int TopmostCollectionIndex;
    		    public int SelectedCollectionIndex;
    		    public bool IsNewestVisible;
    		    public bool IsNewestSelected;
    		    public bool IsSelectedVisible;

    		    public void Init(NewsList list)
    		    {
    		        IsBurstActive = true;
    		        Count = list.Rows.Count;
    		        if (list.IsAscending)
    		        {
                        TopmostCollectionIndex = list.FirstVisibleRowIndex();
                        SelectedCollectionIndex = list.SelectedRow;
                    }
                    else
                    {
        		        TopmostCollectionIndex = Count - 1 - list.FirstVisibleRowIndex();
        		        SelectedCollectionIndex = Count - 1 - list.SelectedRow;
                    }
    		        IsNewestVisible = list.IsNewestStoryVisible;
    		        IsSelectedVisible = list.IsRowVisible(list.SelectedRow);
    		        IsNewestSelected = list.IsNewestStorySelected;
    		    }
    		}

            /// <summary>
            /// A mutable struct field, so Init and the burst handlers change it in place.
            /// </summary>
            SBurstChangeInfo myBurstInfo = new SBurstChangeInfo();

    		/// <summary>
    		/// The snapshot is taken before the grid is suspended, while visibility is still
    		/// accurate.
    		/// </summary>
    		private void OnBeginBurstChange()
    		{
    		    myBurstInfo.Init(this);
    		    this.SuspendGridStructure();
    		}
    		/// <summary>
    		/// Restores the view once the burst ends, unless the collection's status is not OK, in
    		/// which case the message is not refreshed either. If the newest story was visible and
    		/// selected, the selection follows the newest story and the lock is set again. If the
    		/// newest story was visible, it is scrolled into view and the old selection is kept
    		/// without scrolling to it. Otherwise the old top row and selection are restored.
    		/// </summary>
    		private void OnEndBurstChange()
    		{
    		    myBurstInfo.IsBurstActive = false;

    		    this.ResumeGridStructure();
    		    if (myNewsCollection.StatusCode != DalleZo.Avalanche.StatusCode.OK)
    		    {
    		        return;
    		    }
    		    if (Rows.Count != 0)
    		    {
        		    if (myBurstInfo.IsNewestVisible)
        		    {
        		        if (myBurstInfo.IsNewestSelected)
        		        {
        		            this.SelectedRow = this.NewestStoryIndex;
        		            myPanel.HideMessage();
        		            SetStoryLock();
        		        }
        		        else if (myBurstInfo.IsSelectedVisible)
        		        {
        		            EnsureRowVisible(this.NewestStoryIndex);
        		            
        		            // When the kept selection is no longer fully visible, the selection
        		            // moves to the row nearest the old stories still on screen.
        		            int selRow = this.convertIndex(myBurstInfo.SelectedCollectionIndex);
        		            if (!IsRowFullyVisible(selRow))
        		            {
        		                if (IsAscending)
        		                {
        		                    selRow = FirstVisibleRowIndex();
        		                }
        		                else
        		                {
        		                    selRow = LastFullyVisibleRowIndex();
        		                }
        		            }
        		            
        		            SelectedRow = selRow;
        		        }
        		        else
        		        {
        		            EnsureRowVisible(this.NewestStoryIndex);
        		            int selRow = this.convertIndex(myBurstInfo.SelectedCollectionIndex);
        		            // Turning EnableEnsureRowVisible off lets the old selection come back
        		            // without scrolling away from the newest story.
        		            EnableEnsureRowVisible = false;
        		            this.SelectedRow = selRow;
        		            EnableEnsureRowVisible = true;
        		        }
        		    }
        		    else
        		    {
        		        if (myBurstInfo.IsSelectedVisible)
        		        {
        				    int topmostRow = this.convertIndex(myBurstInfo.TopmostCollectionIndex);
        				    int selRow = this.convertIndex(myBurstInfo.SelectedCollectionIndex);
            				// The scrollbar value is set to a row index, which puts the same story
            				// back at the top.
            				VScrollBar.Value = topmostRow;
            				this.SelectedRow = selRow;
        		        }
        		        else
        		        {
        				    int topmostRow = this.convertIndex(myBurstInfo.TopmostCollectionIndex);
        				    int selRow = this.convertIndex(myBurstInfo.SelectedCollectionIndex);
            				VScrollBar.Value = topmostRow;
            				EnableEnsureRowVisible = false;
            				this.SelectedRow = selRow;
            				EnableEnsureRowVisible = true;
        		        }

						if (this.IsOldestStoryVisible)
						{
							this.OnGridStructChanged();
						}
        		    }			
    		    }
    		    ShowMessageOrNewsList();
    		}

    		/// <summary>
    		/// The collection must already hold the story, since its index is looked up and Count
    		/// includes it: descending with Count 11 and index 3 gives row 7. Snapshot indices at
    		/// or after the insert move up by one, so selected index 5 with an insert at 3 becomes
    		/// 6. The top index is moved only when the view was not following the newest story.
    		/// </summary>
    		private void OnStoryAdded(NewsStoryID id)
    		{
    			int index = myNewsCollection.IndexOf(id);
    			int newRow = IsAscending ? index : myNewsCollection.Count - index - 1;
    			NewsStory newStory = myNewsCollection[id];


    			NewsListItem item = new NewsListItem(newStory, myNewsProperties, myStandardItemHeight);
    			Rows.AddAt(newRow, item);
    			++myBurstInfo.Count;
    			
     			if (!myBurstInfo.IsNewestVisible && index <= myBurstInfo.TopmostCollectionIndex)
    			{
    				++myBurstInfo.TopmostCollectionIndex;
    			}
     			if (index <= myBurstInfo.SelectedCollectionIndex)
    			{
    				++myBurstInfo.SelectedCollectionIndex;
    			}
    		}
    		
    		/// <summary>
    		/// Runs while the story is still in the collection, so IndexOf and Count still count
    		/// it. Only indices strictly after it move down. Selected 5 with 3 removed becomes 4;
    		/// if 5 itself is removed the index stays and points at the next newer story.
    		/// </summary>
    		private void BeforeStoryRemoved(NewsStoryID id)
    		{
    			int index = myNewsCollection.IndexOf(id);
    			int newRow = IsAscending ? index : myNewsCollection.Count - index - 1;
    			Rows.RemoveAt(newRow);
    			--myBurstInfo.Count;
    			if (!myBurstInfo.IsNewestVisible && index < myBurstInfo.TopmostCollectionIndex)
    			{
    				--myBurstInfo.TopmostCollectionIndex;
    			}
    			if (index < myBurstInfo.SelectedCollectionIndex)
    			{
    				--myBurstInfo.SelectedCollectionIndex;
    			}
    		}

    		private void OnAllStoriesRemoved()
    		{
    			Rows.Clear();
    			myBurstInfo.Count = 0;
    		}

    		/// <summary>
    		/// The same mapping turns row indices into collection indices and back: with 10 rows
    		/// descending, 2 and 7 map to each other. Anything outside the rows gives -1.
    		/// </summary>
    		private int convertIndex(int srcIndex)
    		{
    		    if (srcIndex < 0 || srcIndex >= Rows.Count)
    		    {
    		        return -1;
    		    }
    			return IsAscending ? srcIndex : Rows.Count - 1 - srcIndex;
    		}
    		
    		private int calcCollectionIndex(int rowIndex)
    		{
    			return convertIndex(rowIndex);
    		}
    		
    		private int calcRowIndex(int collectionIndex)
    		{
    			return convertIndex(collectionIndex);
    		}
    		
    		/// <summary>
    		/// Event types not listed are ignored. Inserts and removes change rows at once; within
    		/// a burst the grid stays suspended until END_BURST_CHANGE.
    		/// </summary>
    		private void OnNewsCollectionEvent(NewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id)
    		{
    			switch (eventType)
    			{
    				case ENewsCollectionEventType.INSERT:
    					OnStoryAdded(id);
    					break;
    				case ENewsCollectionEventType.REMOVE:
						BeforeStoryRemoved(id);
    					break;
    				case ENewsCollectionEventType.CLEAR:
    					OnAllStoriesRemoved();
    					break;
    				case ENewsCollectionEventType.BEGIN_BURST_CHANGE:
    					this.OnBeginBurstChange();
    					break;
    				case ENewsCollectionEventType.END_BURST_CHANGE:
    					this.OnEndBurstChange();
    					break;
    			}
    		}

            #region story lock
            
            /// <summary>
            /// Locks the oldest story among the visible rows and the selection. Ascending takes the
            /// smaller of first visible and selected row; descending takes the larger of last
            /// visible and selected row. Example: descending, 20 rows, last visible 12, selected 15
            /// gives row 15, which is collection index 4. An index past the collection is clamped,
            /// and a negative one locks nothing.
            /// </summary>
            private void SetStoryLock()
            {
                if (myNewsCollection.Count == 0)
                {
                    UnlockStory();
                    return;
                }
                
                int newestVisibleRow = IsAscending ? FirstVisibleRowIndex() : LastVisibleRowIndex();
                int selectedRow = this.SelectedRow;
                
                int visibleRow = IsAscending ? Math.Min(newestVisibleRow, selectedRow) : Math.Max(newestVisibleRow, selectedRow);
                
                int collectionIndex = IsAscending ? visibleRow : this.Rows.Count - visibleRow - 1;
 
                if (collectionIndex >= myNewsCollection.Count)
                {
                    collectionIndex = myNewsCollection.Count - 1;
                }
                
                if (0 <= collectionIndex && collectionIndex < myNewsCollection.Count)
                {
                    NewsStory story = myNewsCollection.GetStoryAt(collectionIndex);
                    NewsStoryID id = story.ID;
                    LockStory(id);
                }
            }

            /// <summary>
            /// Passing null asks the collection to drop the current lock; myNewsCollection must be
            /// non-null.
            /// </summary>
            private void UnlockStory()
            {
                LockStory(null);
            }

            NewsStoryID myLockedStoryId = null;

            /// <summary>
            /// The previous lock and the new id are passed together. If the collection refuses, the
            /// stored id is cleared, so the old lock is no longer passed next time.
            /// </summary>
            private bool LockStory(NewsStoryID id)
            {
                if (myNewsCollection.LockOldestStory(myLockedStoryId, id))
                {
                    myLockedStoryId = id;
                    return true;
                }
                else
                {
                    myLockedStoryId = null;
                    return false;
                }
            }

            /// <summary>
            /// Clears the stored id when the collection reports discarding that story, so a story
            /// that is gone is not passed as the previous lock.
            /// </summary>
            private void OnNewsCollectionLockedStoryDiscarded(NewsCollection source, NewsStoryID id)
            {
                if (myLockedStoryId != null && myLockedStoryId.Equals(id))
                {
                    myLockedStoryId = null;
                }
            }

            private void VScrollBar_ValueChanged(object sender, EventArgs e)
            {
                SetStoryLock();
            }
            
            #endregion
            
            /// <summary>
            /// A status change on the collection only re-runs the message check; rows are changed
            /// by collection events.
            /// </summary>
            private void OnNewsCollectionStatusChangedEvent(StatusSource source)
    		{
    		    ShowMessageOrNewsList();
    		}

    		#endregion

    		/// <summary>
    		/// One grid row per story. ExtId points to the item itself, so data-source callbacks
    		/// get it back from extRowId. Cell text is made the first time it is needed and cached;
    		/// only the date and time caches depend on properties, so they are the only ones
    		/// OnPropertiesChanged clears.
    		/// </summary>
    		internal class NewsListItem : GridRowHeader
    		{
    		    private NewsStory myStory;
    		    private NewsPropertiesExt myNewsProperties;
    		    private bool myIsHotNews;
    		    private bool myIsStandaloneNews;
    		    private bool myIsPreviewOpen;
    		    private int myStandardItemHeight;
    		    private string myDate;
    		    private string myLocalTime;
    		    private string myUTCTime;
    		    private string myService;
    		    private string mySource;
    		    private string myHeadline;
    		    private string myStoryID;
    		    private string mySymbols;

    		    public NewsListItem(NewsStory story, NewsPropertiesExt properties, int standardItemHeight)
    		    {
    		        Param.Check(story != null);
    		        Param.Check(properties != null);

    		        myStory = story;
    		        myNewsProperties = properties;
    		        myStandardItemHeight = standardItemHeight;

    		        string headline = (string)myStory[StandardNewsFields.HEADLINE];
    		        // A headline that starts with "*" marks a standalone story. The hot flag is
    		        // set only for a non-empty headline whose HOT field is true.
    		        myIsStandaloneNews = headline.Length > 0 && headline.StartsWith("*");
    		        int length = Math.Min(headline.Length, 10);
    		        if (length > 0 && story[StandardNewsFields.HOT] != null && (bool)story[StandardNewsFields.HOT])
    		        {
    		            myIsHotNews = true;
    		        }
    		        ExtId = this;
    		    }

    		    /// <summary>
    		    /// An open preview adds 72 pixels, so a standard height of 18 gives 90.
    		    /// </summary>
    		    public int RowHeight(Graphics g)
    		    {
    		        if (!IsPreviewOpen)
    		        {
    		            return myStandardItemHeight;
    		        }
    		        return myStandardItemHeight + mySoryPreviewHeight + 2;
    		    }

    		    /// <summary>
    		    /// Maps a column title to cell text; the blank title, used for the preview icon,
    		    /// and unknown titles give "". Local time moves the story time by the difference
    		    /// between UTC now and local now: at UTC+2 that difference is -2 hours, so 2 hours
    		    /// are added. Story number "0" is shown blank.
    		    /// </summary>
    		    public string CreateCellText(string column)
    		    {
    		        Param.check(column != null);

    		        switch (column)
    		        {
    		            case "":
    		                return "";
    		            case "Date":
    		                if (myDate == null)
    		                {
    		                    DateTime time = (DateTime)myStory[StandardNewsFields.TIME];
    		                    if (myNewsProperties.TableProperties.IsLocalTime)
    		                    {
    		                        time = time.Subtract(DateTime.UtcNow.Subtract(DateTime.Now));
    		                    }
    		                    myDate = time.ToString(myNewsProperties.TableProperties.DateFormat);
    		                }
    		                return myDate;
    		            case "Time":
    		                if (myNewsProperties.TableProperties.IsLocalTime)
    		                {
    		                    if (myLocalTime == null)
    		                    {
    		                        DateTime time = (DateTime)myStory[StandardNewsFields.TIME];
    		                        time = time.Subtract(DateTime.UtcNow.Subtract(DateTime.Now));
    		                        myLocalTime = time.ToString(myNewsProperties.TableProperties.TimeFormat);
    		                    }
    		                    return myLocalTime;
    		                }
    		                if (myUTCTime == null)
    		                {
    		                    DateTime time = (DateTime)myStory[StandardNewsFields.TIME];
    		                    myUTCTime = time.ToString(myNewsProperties.TableProperties.TimeFormat);
    		                }
    		                return myUTCTime;
    		            case "Service":
    		                if (myService == null)
    		                {
    		                    myService = myStory[StandardNewsFields.SERVICE].ToString();
    		                }
    		                return myService;
    		            case "Story ID":
    		                if (myStoryID == null)
    		                {
    		                    myStoryID = myStory[StandardNewsFields.STORY_NUM].ToString();
    		                }
    		                return myStoryID == "0" ? "" : myStoryID;
    		            case "Source":
    		                if (mySource == null)
    		                {
    		                    mySource = myStory[StandardNewsFields.SOURCE].ToString();
    		                }
    		                return mySource;
    		            case "Headline":
    		                if (myHeadline == null)
    		                {
    		                    myHeadline = myStory[StandardNewsFields.HEADLINE].ToString().Trim();
    		                }
    		                return myHeadline;
    		            case "Symbols":
    		                if (mySymbols == null)
    		                {
    		                    object symbols = myStory[StandardNewsFields.SYMBOL];
    		                    mySymbols = symbols != null ? symbols.ToString() : "";
    		                }
    		                return mySymbols;
    		            default:
    		                return "";
    		        }
    		    }

    		    public NewsStory Story
    		    {
    		        get
    		        {
    		            return myStory;
    		        }
    		    }

    		    public NewsTableProperties2 TableProperties
    		    {
    		        get
    		        {
    		            return myNewsProperties.TableProperties;
    		        }
    		    }

    		    /// <summary>
    		    /// Dates and times depend on the format and local-time settings, so only those
    		    /// caches are cleared.
    		    /// </summary>
    		    public void OnPropertiesChanged(NewsPropertiesExt properties)
    		    {
    		        myDate = null;
    		        myLocalTime = null;
    		        myUTCTime = null;
    		        myNewsProperties = properties;
    		    }

    		    public void OnStandardHeightChanged(int standardItemHeight)
    		    {
    		        myStandardItemHeight = standardItemHeight;
    		    }

    		    public bool IsHotNews
    		    {
    		        get
    		        {
    		            return myIsHotNews;
    		        }
    		    }

    		    public bool IsStandaloneNews
    		    {
    		        get
    		        {
    		            return myIsStandaloneNews;
    		        }
    		    }

    		    public bool IsPreviewOpen
    		    {
    		        get
    		        {
    		            return myIsPreviewOpen;
    		        }
    		        set
    		        {
    		            myIsPreviewOpen = value;
    		        }
    		    }

    		    /// <summary>
    		    /// Opens the story's body window with the given search keywords, which may be null.
    		    /// </summary>
    		    public void DisplayStory(AvalancheForm form, string[] keywords)
    		    {
    		        NewsBodyWindow.DisplayNewsBodyFor(form, myStory, myNewsProperties, keywords);
    		    }
    		}
        }
    }
}
