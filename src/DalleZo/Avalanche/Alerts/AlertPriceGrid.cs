/*
 * Hosts an alert editing grid with a column header above it and a vertical scroll bar beside it,
 * and links the three. The grid reports its scroll range through OnScrollParamsChanged, the flag
 * it sets is applied on the next layout, and scroll bar moves go back to the grid as a top row.
 * The header's Enable All check box enables or disables every alert, and SetEnabledCheckState
 * copies the grid's combined state back to it. Context menu actions work on the grid's MenuEntry
 * and then clear it.
 */
namespace DalleZo.Avalanche.Alerts{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using DalleZo.Utility;
	using DalleZo.Avalanche;
  using DalleZo.Avalanche.Header;
  using static DalleZo.Avalanche.Alerts.AlertsGrid;

  public class AlertPriceGrid : System.Windows.Forms.UserControl{

    #region implementation
    
    /// <summary>
    /// The header check box that stands for every row's enabled flag; its handler is detached
    /// whenever code rather than the user sets its state.
    /// </summary>
    private HeaderItem myEnabledHeaderItem;
    private HeaderControl myHeader;
    private PriceGrid myGrid;
    private VScrollBar myVScrollBar;
    private Container components;
    
    public HeaderControl Header
    {
      get { return myHeader; }
    }
    
    public PriceGrid Grid
    {
      get { return myGrid; }
    }
    
    
    public AlertPriceGrid()
    {
      SetStyle(ControlStyles.Selectable, true);
      InitializeComponent();
      
      DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(myHeader);
      DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(myGrid);
      
      // Each header item's tag is an AlertsFieldTags value; GridRowEditor.GetNextControl matches
      // controls to columns by that tag, so tab order follows the header's column order.
      myEnabledHeaderItem = new HeaderItem("Enable All", EHorAlign.Left, 10, true, AlertsFieldTags.FldEnabled);
      myEnabledHeaderItem.CheckBoxed = true;
      // The state is read from the grid before the handler is attached, so this first assignment
      // cannot enable or disable any alert.
      myEnabledHeaderItem.CheckBoxCheckState = myGrid.GetAllEnabledCheckBoxState();    
      myEnabledHeaderItem.CheckBoxCheckedChanged += new EventHandler(OnEnableAllCheckedChanged);
      myHeader.Items.Add(myEnabledHeaderItem);
      
      myHeader.Items.Add(new HeaderItem("Symbol or Expression", EHorAlign.Left, 15, true, AlertsFieldTags.FldSymbol));
      myHeader.Items.Add(new HeaderItem("Field", EHorAlign.Left, 10, true, AlertsFieldTags.FldField));
      myHeader.Items.Add(new HeaderItem("Current Value", EHorAlign.Left, 12, false, AlertsFieldTags.FldCurrentValue));
      myHeader.Items.Add(new HeaderItem("Above", EHorAlign.Left, 10, false, AlertsFieldTags.FldAbove));
      myHeader.Items.Add(new HeaderItem("Below", EHorAlign.Left, 10, false, AlertsFieldTags.FldBelow));     
      myHeader.Items.Add(new HeaderItem("Notes", EHorAlign.Left, 12, true, AlertsFieldTags.FldNote));
      myHeader.Items.Add(new HeaderItem("E-Mail Subject", EHorAlign.Left, 12, true, AlertsFieldTags.FldEMailSubject));
      
      myGrid.OnScrollParamsChanged = new OnScrollParamsChangedDelegate(OnScrollParamsChanged);
      myHeader.ColumnMoved += new ColumnMovedType(OnColumnMoved);
      myHeader.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);
      myGrid.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GridMenu);
      // The columns exist only from this point, so the grid is asked for column widths once here
      // and again on every layout.
      OnColumnsChanged(0, 0);
    }
    
    public void OnClosing() {
      myGrid.OnClosing();
    }
    
    public void onActivate(bool focus) {
      myGrid.onActivate(focus);
    }
    
    public void onDeactivate() {
      myGrid.onDeactivate();
    }
    
    public void ResetGridState() {
      myGrid.ResetGridState();
    }
    
    public void AddAlertExternal(String symbol) {
      myGrid.Refresh();
      myGrid.AddNewEntryExternal(symbol);
    }
    
    public void SetEnabledCheckState() {
      // This is skipped while the grid reports that an enable-all or disable-all change is in
      // progress. The handler is detached around the assignment, because otherwise setting the
      // state would run OnEnableAllCheckedChanged and switch every alert.
      if (myEnabledHeaderItem != null && !myGrid.InAllEnablementChanging) {
        myEnabledHeaderItem.CheckBoxCheckedChanged -= new EventHandler(OnEnableAllCheckedChanged);
        myEnabledHeaderItem.CheckBoxCheckState = myGrid.GetAllEnabledCheckBoxState();
        myEnabledHeaderItem.CheckBoxCheckedChanged += new EventHandler(OnEnableAllCheckedChanged);
        myHeader.Refresh();
      }
    }
    
    /// <summary>
    /// The header and grid are first sized by whether the scroll bar is a child now; for example, a
    /// width of 376 with a 16 pixel bar gives them 360. If the grid has since asked for a different
    /// visibility, the bar is added or removed and the widths are worked out again from the system
    /// scroll bar width.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs e){
      base.OnLayout(e);
      bool scrollPresent = this.Controls.Contains(myVScrollBar);
      myHeader.Height = myHeader.RecommendedHeight;
      myHeader.Width = Width - (scrollPresent ? myVScrollBar.Width : 0) ;
      myGrid.Bounds = new Rectangle(0, myHeader.Height, Width - (scrollPresent ? myVScrollBar.Width : 0) , Height - myHeader.Height);
      myGrid.PerformLayout();
      // The scroll bar is added or removed only here, so a change reported by
      // OnScrollParamsChanged shows on the next layout pass.
      if (myShowScroll != scrollPresent) {
        scrollPresent = myShowScroll;
        if (myShowScroll)
          this.Controls.Add(myVScrollBar);
        else
          this.Controls.Remove(myVScrollBar);
        myHeader.Width = Width - (scrollPresent ? SystemInformation.VerticalScrollBarWidth : 0) ;
        myGrid.Bounds = new Rectangle(0, myHeader.Height, Width - (scrollPresent ? SystemInformation.VerticalScrollBarWidth : 0) , Height - myHeader.Height);
      }
      // The bar's bounds are set even while it is not a child, so it is already in place when it
      // is added.
      myVScrollBar.Bounds = new Rectangle(this.Width - SystemInformation.VerticalScrollBarWidth, 0, SystemInformation.VerticalScrollBarWidth, this.Height);
      OnColumnsChanged(0, 0);
    }
    
    protected void OnColumnsChanged(int parentColumn, int column) {
      myGrid.RefreshColumnsWidths();
    }
    
    private void OnColumnMoved(int parentColumn, int fromIndex, int toIndex) {
      myGrid.RefreshColumnsWidths();
    }
    
    private bool myShowScroll = false;

    /// <summary>
    /// When ShowScroll is false, only the flag changes and the bar keeps its old range. Maximum is
    /// set before Value because a Value outside Minimum..Maximum throws, so the order matters when
    /// the range shrinks.
    /// </summary>
    protected void OnScrollParamsChanged(bool ShowScroll, int ScrollMax, int ScrollPos, int ScrollChange) {
      myShowScroll = ShowScroll;
      if (ShowScroll){
        myVScrollBar.LargeChange = ScrollChange;
        if (myVScrollBar.Maximum != ScrollMax){
          myVScrollBar.Maximum = ScrollMax;
        }
        if (myVScrollBar.Value != ScrollPos){
          myVScrollBar.Value = ScrollPos;
        }
      }
    }
    
    #region context menus
    /// <summary>
    /// A right click on the empty row offers only Add New Row; any other row also gets delete and
    /// insert actions. New MenuItem objects are built on each call.
    /// </summary>
    protected MenuItem[] GridMenu(Boolean emptyRow) {
      MenuItem newRowMenuEntry = new MenuItem("Add New Row", new EventHandler(OnNewRow));
      MenuItem deleteRowMenuEntry = new MenuItem("Delete Row", new EventHandler(OnDeleteRow));
      MenuItem insertEmptyRowAbove = new MenuItem("Insert Empty Row Above", new EventHandler(OnInsertEmptyRowAbove));
      MenuItem insertEmptyRowBelow = new MenuItem("Insert Empty Row Below", new EventHandler(OnInsertEmptyRowBelow));
      if (emptyRow) {
        return new MenuItem[] {
            newRowMenuEntry
          };
          
      }else{
        return new MenuItem[] {
            newRowMenuEntry,
            deleteRowMenuEntry,
            new MenuItem("-"), 
            insertEmptyRowAbove, 
            insertEmptyRowBelow
          };
          
      }
    }
    
    protected void OnNewRow(object sender, EventArgs e) {
      myGrid.AddNewEntry();
    }
    
    /// <summary>
    /// The row comes from the grid's MenuEntry, and nothing is done if it is null. It is cleared
    /// afterwards so a later menu action cannot act on a stale row.
    /// </summary>
    protected void OnDeleteRow(object sender, EventArgs e) {
      if (myGrid.MenuEntry == null) {
				return;
      }
      myGrid.RemoveMenuEntry();
      myGrid.Focus();
      myGrid.MenuEntry = null;
    }
    
    private void OnInsertEmptyRowAbove(object sender, EventArgs e) {
      if (myGrid.MenuEntry == null) {
				return;
      }
      myGrid.InsertEmptyAboveMenuEntry();
      myGrid.Focus();
      myGrid.MenuEntry = null;
    }
    
    private void OnInsertEmptyRowBelow(object sender, EventArgs e) {
      if (myGrid.MenuEntry == null) {
				return;
      }
      myGrid.InsertEmptyBelowMenuEntry();
      myGrid.Focus();
      myGrid.MenuEntry = null;
    }
    #endregion

    #region Component Designer generated code
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
        GC.SuppressFinalize(this);
      if( disposing )
        if (components != null) 
          components.Dispose();
      base.Dispose( disposing );
    }
    
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.myHeader = new HeaderControl();
      this.myGrid = new PriceGrid(myHeader);
      this.myVScrollBar = new System.Windows.Forms.VScrollBar();
      this.SuspendLayout();
      this.myHeader.ColumnWidthRatios = new double[0];
      this.myHeader.MovingEnabled = true;
      this.myHeader.Name = "myHeader";
      this.myHeader.PopupMenuItemsDelegate = null;
      this.myHeader.Size = new System.Drawing.Size(360, 24);
      this.myHeader.SortAscending = false;
      this.myHeader.SortByColumn = -1;
      this.myHeader.SortingThroughUndo = false;
      this.myHeader.TabIndex = 0;
      this.myGrid.BackColor = SystemColors.Window;
      this.myGrid.Name = "myGrid";
      this.myGrid.Size = new System.Drawing.Size(376, 224);
      this.myGrid.TabIndex = 1;
      this.myVScrollBar.Location = new System.Drawing.Point(360, 0);
      this.myVScrollBar.Name = "myVScrollBar";
      this.myVScrollBar.Size = new System.Drawing.Size(16, 224);
      this.myVScrollBar.TabIndex = 2;
      this.myVScrollBar.Scroll += new ScrollEventHandler(OnScroll);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.myHeader,
				this.myGrid});
      this.Name = "AlertPriceGrid";
      this.Size = new System.Drawing.Size(376, 224);
      this.ResumeLayout(false);
    }
    
    /// <summary>
    /// Only Checked enables all alerts. Unchecked and Indeterminate both disable all alerts, and
    /// the whole control is then redrawn.
    /// </summary>
    private void OnEnableAllCheckedChanged(object sender, EventArgs e) {
      if (((HeaderItem)sender).CheckBoxCheckState == CheckState.Checked) {
        myGrid.EnableAllAlerts(); 
        this.Refresh();       
      } else {
        myGrid.DisableAllAlerts();
        this.Refresh();
      }
    }
    
    /// <summary>
    /// The scroll bar's new value is used directly as the grid's top row index.
    /// </summary>
    private void OnScroll(object sender, ScrollEventArgs e) {
      myGrid.SetTopRow(e.NewValue);
    }
    
    #endregion
    
    #endregion
  }
}
