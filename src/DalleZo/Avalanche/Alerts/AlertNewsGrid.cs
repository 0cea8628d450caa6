/*
 * Hosts a NewsGrid of news alerts beneath a HeaderControl, with a vertical scroll bar that only
 * becomes a child control while the grid says scrolling is needed. The constructor adds an "Enable
 * All" check box column and six data columns to the header. It then connects the header's column
 * events, the grid's scroll callback and the grid's popup menu to handlers here. The scroll
 * callback just stores the wanted visibility; the actual add or remove, and the resizing of header
 * and grid around the bar, happen in OnLayout. The row commands in the popup menu target the
 * grid's MenuEntry and reset it afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.Header;

namespace DalleZo.Avalanche.Alerts
{
	/// <summary>
	/// Grid of news alerts with a column header and a vertical scroll bar.
	/// </summary>
	public class AlertNewsGrid : System.Windows.Forms.UserControl
	{
		///<summary>
		/// the header control
		///</summary>
		private HeaderControl  myHeader;
    /// <summary>
    /// Created in InitializeComponent with myHeader as its argument, and told to refresh its column
    /// widths whenever header columns move, change or the control lays out.
    /// </summary>
    private NewsGrid myGrid;
		private System.Windows.Forms.VScrollBar myVScrollBar;

		/// Required designer variable.
		private System.ComponentModel.Container components = null;

    /// <summary>
    /// Kept so SetEnabledCheckState can bring its check box back in line with the grid's alerts.
    /// </summary>
    private HeaderItem myEnabledHeaderItem;

		/// <summary>
		/// Set from the grid's scroll callback; OnLayout compares it with whether the bar is a
		/// child control.
		/// </summary>
		bool	myShowScroll;

    public NewsGrid Grid
    {
      get { return myGrid; }
    }

    public AlertNewsGrid()
    {
      SetStyle(ControlStyles.Selectable, true);

      // This call is required by the Windows.Forms Designer.
      InitializeComponent();

      //
      // set the header and grid font to the one configured  my Menu setup
      //
      MenuFont.ImbueInto(myHeader);
      MenuFont.ImbueInto(myGrid);
      
      myEnabledHeaderItem = 
        new HeaderItem("Enable All", EHorAlign.Left, 10, true, AlertsFieldTags.FldEnabled);
      myEnabledHeaderItem.CheckBoxed = true;
      // Written before the handler is attached, so building the header does not run the enable-all
      // or disable-all path.
      myEnabledHeaderItem.CheckBoxCheckState = myGrid.GetAllEnabledCheckBoxState();
      myEnabledHeaderItem.CheckBoxCheckedChanged += new EventHandler(OnEnableAllCheckedChanged);
      myHeader.Items.Add(myEnabledHeaderItem);
      myHeader.Items.Add(new HeaderItem("Keywords", EHorAlign.Left, 20, true, AlertsFieldTags.FldKeywords));
      myHeader.Items.Add(new HeaderItem("Service", EHorAlign.Left, 12, true, AlertsFieldTags.FldService));
      myHeader.Items.Add(new HeaderItem("StoryID", EHorAlign.Left, 10, true, AlertsFieldTags.FldStoryID));
      myHeader.Items.Add(new HeaderItem("AutoPrint", EHorAlign.Left, 10, true, AlertsFieldTags.FldAutoPrint));
      myHeader.Items.Add(new HeaderItem("Notes", EHorAlign.Left, 15, true, AlertsFieldTags.FldNote));
      myHeader.Items.Add(new HeaderItem("E-Mail Subject", EHorAlign.Left, 15, true, AlertsFieldTags.FldEMailSubject));

      myGrid.OnScrollParamsChanged = new AlertsGrid.OnScrollParamsChangedDelegate(OnScrollParamsChanged);

      myHeader.ColumnMoved += new ColumnMovedType( OnColumnMoved );
      myHeader.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);

      myGrid.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType( GridMenu );
      // Refreshes the grid's column widths once the header items exist.
      OnColumnsChanged(0, 0);
    }

    public HeaderControl Header
    {
      get { return myHeader; }
    }

    public void OnClosing()
    {
      myGrid.OnClosing();
    }

    public void onActivate( bool focus )
    {
      myGrid.onActivate( focus );
    }

    public void onDeactivate()
    {
      myGrid.onDeactivate();
    }

    public void ResetGridState()
    {
      myGrid.ResetGridState();
    }

    public void SetEnabledCheckState()
    {
      if ( myEnabledHeaderItem != null )
      {
        // Unsubscribing around the assignment keeps this resync from reaching
        // OnEnableAllCheckedChanged, which would switch every alert on or off.
        myEnabledHeaderItem.CheckBoxCheckedChanged -= new EventHandler(OnEnableAllCheckedChanged);
        myEnabledHeaderItem.CheckBoxCheckState = myGrid.GetAllEnabledCheckBoxState();
        myEnabledHeaderItem.CheckBoxCheckedChanged += new EventHandler(OnEnableAllCheckedChanged);
        myHeader.Refresh();
      }
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
      base.OnLayout (e);

      // Whether the bar is currently a child is what counts as visible for the first sizing pass.
      bool visible = Controls.Contains(myVScrollBar);

      myHeader.Height = myHeader.RecommendedHeight;
      // Use the width of the scroll bar only if it is visible
      myHeader.Width = Width - (visible ? myVScrollBar.Width : 0);
      
      // The grid fills the width left of the bar and the height below the header, e.g. 376 wide
      // with a 16-pixel bar gives 360. Its PerformLayout may report new scroll parameters that
      // change myShowScroll.
      myGrid.Bounds = new Rectangle(0, myHeader.Height, Width - (visible ? myVScrollBar.Width : 0), Height - myHeader.Height);
      myGrid.PerformLayout();

      // A mismatch means the grid's wish changed since the bar was last shown or hidden; the bar
      // is added or removed and both widths recomputed from the system scroll bar width.
      if (myShowScroll != visible)
      {
        visible = myShowScroll;
        
        if (myShowScroll)
          Controls.Add(myVScrollBar); 
        else
          Controls.Remove(myVScrollBar); 

        myHeader.Width     = Width - (visible ? SystemInformation.VerticalScrollBarWidth : 0);
        myGrid.Bounds = new Rectangle(0, myHeader.Height, Width - (visible ? SystemInformation.VerticalScrollBarWidth : 0), Height - myHeader.Height);
      }

      // The bar's bounds are kept at the right edge at full height whether or not it is a child.
      myVScrollBar.Bounds = new Rectangle(Width - SystemInformation.VerticalScrollBarWidth, 0, SystemInformation.VerticalScrollBarWidth, Height);

      OnColumnsChanged(0,0);
    }

    protected void OnColumnsChanged( int parentColumn, int column )
    {
      myGrid.RefreshColumnsWidths();
    }

    private void OnColumnMoved( int parentColumn, int fromIndex, int toIndex )
    {
      myGrid.RefreshColumnsWidths();
    }

    /// <summary>
    /// Does not trigger a layout; the stored flag takes effect at the next OnLayout. Range and
    /// position are only touched when ShowScroll is true.
    /// </summary>
    protected void OnScrollParamsChanged( bool ShowScroll, int ScrollMax, 
      int ScrollPos, int ScrollChange )
    {
      myShowScroll = ShowScroll;

      if (ShowScroll)
      {
        myVScrollBar.LargeChange = ScrollChange;
      
        // Widening the range first lets the following Value assignment accept a position beyond
        // the old Maximum, which ScrollBar would otherwise reject.
        if (myVScrollBar.Maximum!=ScrollMax)
          myVScrollBar.Maximum = ScrollMax;

        if (myVScrollBar.Value!=ScrollPos)
          myVScrollBar.Value = ScrollPos;
      }
    }

    /// <summary>
    /// With emptyRow true the menu holds just "Add New Row"; otherwise it also offers delete, a
    /// separator and the two insert commands.
    /// </summary>
    protected MenuItem[] GridMenu(bool emptyRow)
    {
      MenuItem i1 = new MenuItem("Add New Row", new EventHandler(OnNewRow ) );
      MenuItem i2 = new MenuItem("Delete Row", new EventHandler(OnDeleteRow));
      MenuItem i3 = new MenuItem("Insert Empty Row Above", new EventHandler(OnInsertEmptyRowAbove)); 
      MenuItem i4 = new MenuItem("Insert Empty Row Below", new EventHandler(OnInsertEmptyRowBelow));

      if (emptyRow)
        return new MenuItem[] { i1 };
      else
        return new MenuItem[] { i1, i2, new System.Windows.Forms.MenuItem("-"), i3, i4 };
    }

    protected void OnNewRow(object sender, System.EventArgs e)
    {
      // Create an empty new row
      myGrid.AddNewEntry();
    }

    protected void OnDeleteRow(object sender, System.EventArgs e)
    {
      // No row is recorded as the menu's target, so there is nothing to delete.
      if (myGrid.MenuEntry == null) return;

      myGrid.RemoveMenuEntry();
      myGrid.Focus();
      // Reset so the next command does not act on this row again.
      myGrid.MenuEntry = null;
    }
    
    private void OnInsertEmptyRowAbove(object sender, System.EventArgs e)
    {
      if (myGrid.MenuEntry == null) return;

      myGrid.InsertEmptyAboveMenuEntry();
      myGrid.Focus();
      myGrid.MenuEntry = null;
    }

    private void OnInsertEmptyRowBelow(object sender, System.EventArgs e)
    {
      if (myGrid.MenuEntry == null) return;

      myGrid.InsertEmptyBelowMenuEntry();
      myGrid.Focus();
      myGrid.MenuEntry = null;
    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
    protected override void Dispose( bool disposing )
		{
			if( disposing )
				GC.SuppressFinalize(this);
			if( disposing && components != null )
			{
				components.Dispose();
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
      this.myHeader = new DalleZo.Avalanche.Header.HeaderControl();
      this.myVScrollBar = new System.Windows.Forms.VScrollBar();
      this.myGrid = new DalleZo.Avalanche.Alerts.NewsGrid(this.myHeader);
      this.SuspendLayout();
      // 
      // myHeader
      // 
      this.myHeader.ColumnWidthRatios = new double[0];
      this.myHeader.MovingEnabled = true;
      this.myHeader.SortingThroughUndo = false;
      this.myHeader.Name = "myHeader";
      this.myHeader.PopupMenuItemsDelegate = null;
      this.myHeader.Size = new System.Drawing.Size(360, 24);
      this.myHeader.SortAscending = false;
      this.myHeader.SortByColumn = -1;
      this.myHeader.TabIndex = 0;
      // 
      // myVScrollBar
      // 
      this.myVScrollBar.Location = new System.Drawing.Point(360, 0);
      this.myVScrollBar.Name = "myVScrollBar";
      this.myVScrollBar.Size = new System.Drawing.Size(16, 224);
      this.myVScrollBar.TabIndex = 2;
      this.myVScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScroll);
      // 
      // myGrid
      // 
      this.myGrid.Location = new System.Drawing.Point(0, 24);
      this.myGrid.MenuEntry = null;
      this.myGrid.Name = "myGrid";
      this.myGrid.PopupMenuItemsDelegate = null;
      this.myGrid.Size = new System.Drawing.Size(488, 200);
      this.myGrid.TabIndex = 0;
      // 
      // AlertNewsGrid
      // 
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.myGrid,
            this.myHeader});
      this.Name = "AlertNewsGrid";
      this.Size = new System.Drawing.Size(376, 224);
      this.ResumeLayout(false);

		}
		#endregion

    private void OnEnableAllCheckedChanged(System.Object sender, 
      System.EventArgs e)
    {
      // Any state other than Checked, including Indeterminate, disables all alerts; each branch
      // repaints the whole control.
      if (((HeaderItem)sender).CheckBoxCheckState == CheckState.Checked)
      {
        myGrid.EnableAllAlerts();
        this.Refresh();
      }
      else
      {
        myGrid.DisableAllAlerts();
        this.Refresh();
      }
    }

    private void OnScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
    {
      // Scrolling moves the grid so the row at the bar's new value is on top.
      myGrid.SetTopRow(e.NewValue);
    }
	}
}
