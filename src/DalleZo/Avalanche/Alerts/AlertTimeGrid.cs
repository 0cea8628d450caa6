/*
 * Hosts an editable alert schedule grid under a column header with an "Enable All" check box, and
 * shows a vertical scroll bar only when the grid asks for one. The grid reports its scroll state
 * through a callback. The next layout pass adds or removes the bar and resizes the header and
 * grid, and moving the bar sets the grid's top row. Ticking or clearing the header box enables or
 * disables every alert, and SetEnabledCheckState brings the box back in line with the grid. A
 * right-click menu, rebuilt on each request, adds, deletes or inserts rows around the grid's
 * MenuEntry.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche.Header;

namespace DalleZo.Avalanche.Alerts
{
	public class AlertTimeGrid : System.Windows.Forms.UserControl
	{
		private HeaderControl myHeader;
		private TimeGrid myGrid;
		private VScrollBar myVScrollBar;
		private System.ComponentModel.Container components = null;
		private HeaderItem myEnabledHeaderItem;
		private bool myShowScroll = false;

		public AlertTimeGrid() : base()
		{
			// необходимо для правильной работы Select Next Active Control и IsInputKey
			SetStyle(System.Windows.Forms.ControlStyles.Selectable, true);

			InitializeComponent();

			DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(myHeader);
			DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(myGrid);

			// задать начальный заголовок
			myEnabledHeaderItem = new HeaderItem("Enable All", EHorAlign.Left, 10, true, AlertsFieldTags.FldEnabled);
			myEnabledHeaderItem.CheckBoxed = true;
			// The box starts from the grid's own summary state, which SetEnabledCheckState reads
			// again whenever the two must be resynced.
			myEnabledHeaderItem.CheckBoxCheckState = myGrid.GetAllEnabledCheckBoxState();
			myEnabledHeaderItem.CheckBoxCheckedChanged += new System.EventHandler(OnEnableAllCheckedChanged);

			myHeader.Items.Add(myEnabledHeaderItem);
			myHeader.Items.Add(new HeaderItem("Time", EHorAlign.Left, 12, true, AlertsFieldTags.FldTime));           
			myHeader.Items.Add(new HeaderItem("Day", EHorAlign.Left, 12, true, AlertsFieldTags.FldDay));           
			myHeader.Items.Add(new HeaderItem("Date", EHorAlign.Left, 12, true, AlertsFieldTags.FldDate));
			myHeader.Items.Add(new HeaderItem("Notes", EHorAlign.Left, 20, true, AlertsFieldTags.FldNote));
			myHeader.Items.Add(new HeaderItem("E-Mail Subject", EHorAlign.Left, 15, true, AlertsFieldTags.FldEMailSubject));
			
			myGrid.OnScrollParamsChanged = new AlertsGrid.OnScrollParamsChangedDelegate(OnScrollParamsChanged);


			// установка обработчиков изменений
			myHeader.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myHeader.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);

			// GridMenu supplies the grid's popup menu items through this delegate.
			myGrid.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GridMenu);

			// Handlers are attached after the columns are added, so this direct call sizes the
			// grid's columns the first time.
			OnColumnsChanged(0,0);
		}


		public HeaderControl Header
		{
			get{ return myHeader; }
		}

		public TimeGrid Grid
		{
			get{ return myGrid; }
		}

		public void OnClosing()
		{
			myGrid.OnClosing();
		}

		public void onActivate(bool focus)
		{
			myGrid.onActivate(focus);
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
			if(myEnabledHeaderItem!=null)
			{
				// The handler is detached while the state is copied from the grid. If the
				// assignment raises CheckBoxCheckedChanged, a mere resync then cannot enable or
				// disable every alert. The header is repainted afterwards to show the new box.
				myEnabledHeaderItem.CheckBoxCheckedChanged -= new System.EventHandler(OnEnableAllCheckedChanged);
				myEnabledHeaderItem.CheckBoxCheckState = myGrid.GetAllEnabledCheckBoxState();
				myEnabledHeaderItem.CheckBoxCheckedChanged += new System.EventHandler(OnEnableAllCheckedChanged);

				myHeader.Refresh();
			}
			
		}


		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout (e);

			
			// First pass sizes header and grid for whether the bar is in Controls right now; the
			// grid's own layout may then report a new scroll state, handled just below.
			bool verticalScrollBar = Controls.Contains(myVScrollBar);
			myHeader.Height = myHeader.RecommendedHeight;
			myHeader.Width = this.Width - (verticalScrollBar ? myVScrollBar.Width : 0);

			myGrid.Bounds = new Rectangle(0, myHeader.Height,
												this.Width - (verticalScrollBar ? myVScrollBar.Width : 0),
												this.Height - myHeader.Height);
			

			myGrid.PerformLayout();

			// setting scrollbar
			if (myShowScroll != verticalScrollBar)
			{
				verticalScrollBar = myShowScroll;
				if(myShowScroll)
				{
					// add in event queue
					Controls.Add(myVScrollBar);
				}
				else
				{
					// remove and invalidate AFTER this event is processed
					Controls.Remove(myVScrollBar);
				}
				
				// Second pass repeats the sizing with the system bar width, now that the bar has
				// been added or removed.
				myHeader.Width = this.Width - (verticalScrollBar ? SystemInformation.VerticalScrollBarWidth : 0);

				myGrid.Bounds = new Rectangle(0, myHeader.Height,
					this.Width - (verticalScrollBar ? SystemInformation.VerticalScrollBarWidth : 0),
					this.Height - myHeader.Height);

			}

			// The bar is placed along the full right edge even while it is not in Controls, so it
			// is already positioned when added.
			myVScrollBar.Bounds = new Rectangle(this.Width - SystemInformation.VerticalScrollBarWidth,
														0,
														SystemInformation.VerticalScrollBarWidth,
														this.Height);
			


			OnColumnsChanged(0,0);
		}
		

		/// <summary>
		/// Обработка изменений в заголовке
		/// </summary>
		/// <param name="parentColumn"></param>
		/// <param name="column"></param>
		protected void OnColumnsChanged(int parentColumn, int column)
		{

			// Column changes and moves only make the grid recompute its column widths, rather than
			// repaint everything.
			myGrid.RefreshColumnsWidths();	
		}

		/// <summary>
		/// Обработка перемещения колонки
		/// </summary>
		/// <param name="parentColumn"></param>
		/// <param name="fromIndex"></param>
		/// <param name="toIndex"></param>
		private void OnColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			myGrid.RefreshColumnsWidths();					
		}

		/// <summary>
		/// Обработка изменения параметров scrollbar-а
		/// </summary>
		/// <param name="ShowScroll"></param>
		/// <param name="ScrollMax"></param>
		/// <param name="ScrollPos"></param>
		/// <param name="ScrollChange"></param>
		protected void OnScrollParamsChanged(bool ShowScroll, int ScrollMax, int ScrollPos, int ScrollChange)
		{
			// Only the flag is stored; OnLayout adds or removes the bar. Maximum is set before
			// Value because a ScrollBar rejects a Value outside Minimum..Maximum, and unchanged
			// values are not rewritten.
			myShowScroll = ShowScroll;
			
			if(ShowScroll)
			{
				myVScrollBar.LargeChange = ScrollChange;
		
				if (myVScrollBar.Maximum != ScrollMax)
				{
					myVScrollBar.Maximum = ScrollMax;
				}
				if (myVScrollBar.Value != ScrollPos)
				{
					myVScrollBar.Value = ScrollPos;
				}
			}
		}

		#region menu-relative routine
		protected MenuItem[] GridMenu(bool emptyRow)
		{
			// Items and their handlers are created anew each time the grid asks for a menu.
			MenuItem newItem         = new MenuItem("Add New Row", new System.EventHandler(OnNewRow));
			MenuItem deleteItem      = new MenuItem("Delete Row", new System.EventHandler(OnDeleteRow));
			MenuItem insertAboveItem = new MenuItem("Insert Empty Row Above", new System.EventHandler(OnInsertEmptyRowAbove));
			MenuItem insertBelowItem = new MenuItem("Insert Empty Row Below", new System.EventHandler(OnInsertEmptyRowBelow));

			// With emptyRow true, only "Add New Row" is offered. Otherwise five items come back,
			// the "-" one being a separator.
			if (emptyRow)
				return new MenuItem[] {newItem};
			else
				return new MenuItem[] {newItem, deleteItem, new MenuItem("-"), insertAboveItem, insertBelowItem};
		}

		
		protected void OnNewRow(object sender, System.EventArgs e)
		{
			// Unlike the other row commands, this one does not need MenuEntry, so it also works
			// from the empty-row menu.
			myGrid.AddNewEntry();
		}

		protected void OnDeleteRow(object sender, System.EventArgs e)
		{
			// Each row command acts on the row the menu was opened on. Afterwards it refocuses the
			// grid and clears MenuEntry, so a repeated command finds null and does nothing.
			if (myGrid.MenuEntry==null)
				return;
			
			myGrid.RemoveMenuEntry();
			myGrid.Focus();
			myGrid.MenuEntry = null;
		}

		private void OnInsertEmptyRowAbove(object sender, System.EventArgs e)
		{
			if (myGrid.MenuEntry==null)
				return;
			
			myGrid.InsertEmptyAboveMenuEntry();
			myGrid.Focus();
			myGrid.MenuEntry = null;
		}

		private void OnInsertEmptyRowBelow(object sender, System.EventArgs e)
		{
			if (myGrid.MenuEntry==null)
				return;
			
			myGrid.InsertEmptyBelowMenuEntry();
			myGrid.Focus();
			myGrid.MenuEntry = null;
		}
		#endregion

		
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
			}
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.myHeader = new HeaderControl();
			this.myVScrollBar = new VScrollBar();
			this.myGrid = new TimeGrid( myHeader );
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
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.myGrid,this.myHeader});			
			this.Name = "AlertTimeGrid";
			this.Size = new System.Drawing.Size(376, 224);
			this.ResumeLayout(false);
		}
		#endregion
		private void OnEnableAllCheckedChanged(object sender, System.EventArgs e)
		{					
			// Any state other than Checked, an indeterminate one included, disables every alert;
			// the whole control is repainted afterwards.
			if(((HeaderItem)sender).CheckBoxCheckState==CheckState.Checked)
			{
				myGrid.EnableAllAlerts();
				Refresh();
			}
			else
			{
				myGrid.DisableAllAlerts();
				Refresh();
			}
		}

		private void OnScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{

			// NewValue lies in the range the grid reported as ScrollMax, so it is passed back
			// unchanged as the top row.
			myGrid.SetTopRow(e.NewValue);
		}

	}
}
