/*
 * Hosts a log grid under a column header, and shows a vertical scroll bar beside them only when
 * the grid asks for one. The grid reports its scroll state through a callback, which stores
 * whether a bar is wanted and copies the range, page size and position into the bar. The next
 * layout pass then adds or removes the bar and resizes the header and grid to fit. Moving the bar
 * sets the grid's top row, and any column change or move in the header repaints the grid.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche.Header;

namespace DalleZo.Avalanche.Alerts
{
	public class AlertLogGrid : System.Windows.Forms.UserControl
	{
		private HeaderControl myHeader;
		private LogGrid myGrid;
		private VScrollBar myVScrollBar;
		private System.ComponentModel.Container components = null;
		private bool myShowScroll = false;

		public AlertLogGrid() : base()
		{
			// необходимо для правильной работы Select Next Active Control и IsInputKey
			SetStyle(System.Windows.Forms.ControlStyles.Selectable, true);

			InitializeComponent();

			DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(myHeader);
			DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(myGrid);

			// задать начальный заголовок
			myHeader.Items.Add( new HeaderItem("Local Time", EHorAlign.Left, 10, true, AlertsFieldTags.FldLogTime ));
			myHeader.Items.Add( new HeaderItem("Notification Message", EHorAlign.Left, 40, true, AlertsFieldTags.FldLogMessage ));
			
			myGrid.OnScrollParamsChanged = new LogGrid.OnScrollParamsChangedDelegate(OnScrollParamsChanged);


			// установка обработчиков изменений
			myHeader.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myHeader.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);

			// The handlers are attached only after the two columns are added, so this direct call
			// does the first repaint.
			OnColumnsChanged(0,0);
		}


		public HeaderControl Header
		{
			get{ return myHeader; }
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

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
			}
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout (e);

			
			// First pass sizes header and grid for whether the bar is in Controls right now: on a
			// 432-pixel control with a 17-pixel bar present, both get 415.
			bool verticalScrollBar = Controls.Contains(myVScrollBar);
			myHeader.Height = myHeader.RecommendedHeight;
			myHeader.Width = this.Width - (verticalScrollBar ? myVScrollBar.Width : 0);

			myGrid.Bounds = new Rectangle(0, myHeader.Height,
				this.Width - (verticalScrollBar ? myVScrollBar.Width : 0),
				this.Height - myHeader.Height);
			

			// myShowScroll is read only after the grid has laid itself out, so any scroll state
			// reported meanwhile is used in this same pass.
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
			myVScrollBar.Bounds = new Rectangle(
				this.Width - SystemInformation.VerticalScrollBarWidth,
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
			myGrid.Refresh();
		}	

		/// <summary>
		/// Обработка перемещения колонки
		/// </summary>
		/// <param name="parentColumn"></param>
		/// <param name="fromIndex"></param>
		/// <param name="toIndex"></param>
		private void OnColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			myGrid.Refresh();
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
			// Only the flag is stored here; adding or removing the bar waits for OnLayout. When no
			// bar is wanted, its range and position are left as they were.
			myShowScroll = ShowScroll;
			
			if(ShowScroll)
			{
				myVScrollBar.LargeChange = ScrollChange;
		
				// Maximum is set before Value because a ScrollBar rejects a Value outside
				// Minimum..Maximum; unchanged values are not rewritten.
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


		#region Component Designer generated code
		/// <summary>
		/// The scroll bar is created and wired here but not put in Controls; OnLayout adds it only
		/// when the grid asks for one.
		/// </summary>
		private void InitializeComponent()
		{
			this.myHeader = new DalleZo.Avalanche.Header.HeaderControl();
			this.myGrid = new DalleZo.Avalanche.Alerts.LogGrid(myHeader);
			this.myVScrollBar = new System.Windows.Forms.VScrollBar();
			this.SuspendLayout();
			// 
			// myHeader
			// 
			this.myHeader.ColumnWidthRatios = new double[0];
			this.myHeader.MovingEnabled = true;
			this.myHeader.SortingThroughUndo = false;
			this.myHeader.Name = "myHeader";
			this.myHeader.PopupMenuItemsDelegate = null;
			this.myHeader.Size = new System.Drawing.Size(432, 24);
			this.myHeader.SortAscending = false;
			this.myHeader.SortByColumn = -1;
			this.myHeader.TabIndex = 1;
			// 
			// myGrid
			// 
			this.myGrid.BackColor = System.Drawing.SystemColors.Window;
			this.myGrid.Location = new System.Drawing.Point(0, 24);
			this.myGrid.Name = "myGrid";
			this.myGrid.Size = new System.Drawing.Size(456, 192);
			this.myGrid.TabIndex = 2;
			// 
			// myVScrollBar
			// 
			this.myVScrollBar.Location = new System.Drawing.Point(360, 0);
			this.myVScrollBar.Name = "myVScrollBar";
			this.myVScrollBar.Size = new System.Drawing.Size(16, 224);
			this.myVScrollBar.TabIndex = 2;
			this.myVScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScroll);
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.myHeader,this.myGrid});
			this.Name = "AlertLogGrid";
			this.Size = new System.Drawing.Size(432, 216);
			this.ResumeLayout(false);
		}
		#endregion

		private void OnScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			// NewValue lies in the range the grid reported as ScrollMax, so it is passed back
			// unchanged as the top row.
			myGrid.SetTopRow(e.NewValue);
		}
	}
}
