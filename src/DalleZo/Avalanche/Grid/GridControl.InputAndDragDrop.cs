namespace DalleZo.Avalanche.Grid
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Security.Permissions;

	using DalleZo.Avalanche;
	using DalleZo.Avalanche.Grid.Utilities;
	using DalleZo.Avalanche.KeyboardMapper;
	using DalleZo.Avalanche.DataExchange;
	
	public partial class GridControl : System.Windows.Forms.Control
	{
		#region mouse handling

		/// <summary>
		/// Catch click.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (RowHeaderClickEvent != null)
			{
				SPositionInfo info = GetPositionInfo(e.X, e.Y);
				if (info.isOverRowHeader)
				{
					GenericGridPositionInfoEventArgs aargs = new GenericGridPositionInfoEventArgs(info, false);
					OnRowHeaderClickEvent(aargs);
					if (aargs.IsHandled)
						return;
				}
			}
			base.OnMouseClick(e);
		}

		/// <summary>
		/// Catch double click.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			
		}
		
		/// <summary>
		/// Mouse down handler.
		/// </summary>
		private void OnLeftMouseDown(MouseEventArgs e, out bool isHandled)
		{
			isHandled = false;

			SPositionInfo info = GetPositionInfo(e.X, e.Y);
			if (!info.isOverGrid)
				return;

			// Resizing exists only for one row/column on the selection start position
			if (isColResizingPos(info))
			{
				// A double click on a border auto-sizes the column instead of starting a drag
				// resize.
				if ( e.Clicks > 1)
				{
					AutoSizeColumn(info.colIndexToResize);
					Invalidate();	// Need to repaint header and selection, whose size has been changed
					isHandled = true;
					return;
				}
				StartColumnResizing(info.colIndexToResize, new Point(e.X, e.Y));
				isHandled = true;
				return;
			}
			else if (isRowResizingPos(info))
			{
				if ( e.Clicks > 1)
				{
					AutoSizeRow(info.rowIndexToResize);
					Invalidate();	// Need to repaint header and selection, whose size has been changed
					isHandled = true;
					return;
				}
				StartRowResizing(info.rowIndexToResize, new Point(e.X, e.Y));
				isHandled = true;
				return;
			}
			else if (info.isOverHeader)
			{
				if (e.Clicks == 1)
				{
					if (isShiftKeyPressed())
						resizeSelectionToColumn(info.colIndex);
					else if (isControlKeyPressed())
						addSelectedColumn(info.colIndex);
					else
					{
						// Clicking a column already in the selection keeps the selection as it is,
						// so several columns can be dragged together.
						if (info.isColValid && !IsColumnSelected(info.colIndex, true))
							setSelectedColumn(info.colIndex);
						StartColumnDnd(info.colIndex);
					}
					isHandled = true;
				}
				else
					isHandled = false;		

				return;
			}
			else if (info.isOverRowHeader)
			{
				if (e.Clicks == 1)
				{
					if (isShiftKeyPressed())
						resizeSelectionToRow(info.rowIndex);
					else if (isControlKeyPressed())
						addSelectedRow(info.rowIndex);
					else
					{
						// As for columns, a click on an already selected row keeps a multi-row
						// selection for the drag.
						if (!IsRowSelected(info.rowIndex, true))
							setSelectedRow(info.rowIndex);
						StartRowDnd(info.rowIndex, true);
					}
					isHandled = true;
				}
				return;
			}
			else if (info.isOverCell)
			{
				if (e.Clicks > 1)
				{
					//try to open the linked window of a column
					if (SendSymbolLinkDelegate != null)
					{
						// When the linked-window delegate handles the double click, isHandled
						// stays false, so base.OnMouseDown still runs.
						if (SendSymbolLinkDelegate.Invoke(null, true, false, false))
							return;
					}

					//no linked window for this column,
					//so try to open an editor
					if (InPlaceEdit(info.rowIndex, info.colIndex, ""))
					{
						isHandled = true;
						return;
					}
				}
				else
				{
					// While an editor in any grid is open, a single click is left to the base
					// handler so the editor keeps its state.
					if (IsGlobalInPlaceEditorActive)
					{
						isHandled = false;
						return;
					}

					if (isShiftKeyPressed())
						resizeSelectionToCell(new CellPosition(info.rowIndex, info.colIndex));
					else if (isControlKeyPressed())
						addSelectedCell(info.rowIndex, info.colIndex);
					else
					{
						if (StartCellDnd(info))
						{
							isHandled = true;
								return;
						}
						else
							if ((info.colIndex == 0) && (RowHeaderVisible || EnableSymbolDnD))
						{
							if (!isSelectedCell(info.rowIndex, info.colIndex))
								setSelectedCell(info.rowIndex, info.colIndex);
							
							//the mouse was clicked into the symbol column: start row dnd
							StartRowDnd(info.rowIndex, false);

							//try to open the linked window of a symbol
							if (SendSymbolLinkDelegate != null)
							{
								if (SendSymbolLinkDelegate.Invoke(null, false, (Control.ModifierKeys & Keys.Alt) == Keys.Alt, false))
								{
									// The click is reported as not handled after the symbol link
									// is sent, so the base handler still gets it.
									isHandled = false;
									return;
								}
							}
						}
						else
						{
							setSelectedCell(info.rowIndex, info.colIndex);
							StartSelectionExtension(info);
						}					
					}
					isHandled = true;
				}
			}
		}

		/// <summary>
		/// Mouse right button down handler.
		/// </summary>
		void OnRightMouseDown(MouseEventArgs e, out bool isHandled)
		{
			isHandled = false;
		    
			Point curCursorPos = PointToClient(Cursor.Position);
			
			// A right button down is treated only when the cursor is still where the down message
			// reported it; any difference ends the handler with nothing selected.
			bool differs = curCursorPos.X != e.X
				|| curCursorPos.Y != e.Y;
			if (differs) 
				// The mouse cursor has moved since the actual mouse down was taking place
				// and this means that we are having a middle button click!
				return;
		    
			// Get data for associated with mous position - is it inside of a cell, a header or none
			SPositionInfo info = GetPositionInfo(curCursorPos.X, curCursorPos.Y);
		    
			// Manage right mb selection if it is about to change - adjust current selection if it is required
			if (info.isOverCell
				&& !mySelection.IsCellSelected(info.CellPosition))
			{
				setSelectedCell(info.rowIndex, info.colIndex);
			}
			else if (info.isOverHeader 
				&& !mySelection.IsColumnSelected(info.colIndex, true))
			{
				setSelectedColumn(info.colIndex);
			}
			else if (info.isOverRowHeader 
				&& !mySelection.IsRowSelected(info.rowIndex, true))
			{
				setSelectedRow(info.rowIndex);
			}
		}
		
		/// <summary>
		/// Common mouse down handler.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Close editor if something else gets focused (just in case Deactivate message doesn't work)
			closeInPlaceEditorIfNeeded(this, true);

			// While this grid's editor is open, mouse down only goes to the base class; no
			// selection, resize or drag starts, and focus is not moved.
			if (IsInPlaceEditorActive)
			{
				base.OnMouseDown (e);
				return;
			}

			bool isHandled = false;
			if (!myCornerButton.Bounds.Contains(e.X, e.Y))
				switch(e.Button)  
				{
					case MouseButtons.Left:
						OnLeftMouseDown(e, out isHandled);
						break;
					case MouseButtons.Right:
						OnRightMouseDown(e, out isHandled);
						break;
				}
			if (!isHandled)
				base.OnMouseDown (e);
			// Focus goes back to an open editor if there is one, so clicking the grid does not
			// take input away from it.
			if (GlobalActiveInPlaceEditor == null)
				Focus();
			else
				GlobalActiveInPlaceEditor?.Focus();
			CheckMouseMoveOverRowHeader(e.X, e.Y);
		}

		/// <summary>
		/// Left button mouse up.
		/// </summary>
		/// <param name="e"></param>
		void OnLeftMouseUp(MouseEventArgs e)
		{
			// Deactivate resizing first!
			StopResizing();
			StopColumnDnd(e.X, e.Y);
			StopRowDnd(e.X, e.Y);
			StopSelectionExtension(new Point(e.X, e.Y));
			return;
		}

		/// <summary>
		/// Right butons mouse up.
		/// </summary>
		/// <param name="e"></param>
		void OnRightMouseUp(MouseEventArgs e)
		{
			showContextMenu(GetPositionInfo(e.X, e.Y));
		}

		/// <summary>
		/// Common mouse up handler.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			bool isHandled = false;

			if (!myCornerButton.Bounds.Contains(e.X, e.Y))
			{
				switch(e.Button)  
				{
					case MouseButtons.Left:
						OnLeftMouseUp(e);
						break;
					case MouseButtons.Right:
						OnRightMouseUp(e);
						break;
				}
			}
			// isHandled is never set in this method, so the base handler always runs.
			if (!isHandled)
				base.OnMouseUp(e);
			CheckMouseMoveOverRowHeader(e.X, e.Y);
		}

		private void CheckMouseMoveOverRowHeader(int x, int y)
		{
			// Test row header fonts on mouse over
			bool myNewWasMouseOverHeader = myIsMouseIn && GetPositionInfo(x, y).isOverHeader;
			// The header row is repainted when the mouse enters it, moves over it, or has just
			// left it, so the hover look is drawn or cleared.
			bool update = myNewWasMouseOverHeader || myWasMouseOverHeader;
			myWasMouseOverHeader = myNewWasMouseOverHeader;
			if (update)
				InvalidateHeaderRow();
		}

		/// <summary>
		/// Mouse move handler.
		/// </summary>
		/// <param name="e">Event args with mouse info.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			bool hasBeenHandled = false;

			SetCursorShape(e.X, e.Y);

			if (IsInPlaceEditorActive)
			{
				base.OnMouseMove (e);
				return;
			}

			// Only one drag mode runs per move, in this order: resize, column drag, row drag,
			// selection extension, then plain left-button selection.
			if (MoveResizing(new Point(e.X, e.Y)))
				hasBeenHandled = true;
			else if (MoveColumnDnd(new Point(e.X, e.Y)))
				hasBeenHandled = true;
			else if (MoveRowDnd(new Point(e.X, e.Y)))
				hasBeenHandled = true;
			else if (MoveSelectionExtension(new Point(e.X, e.Y)))
				hasBeenHandled = true;
			else if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				SPositionInfo info = GetPositionInfo(e.X, e.Y);
				if (info.isOverCell)
					resizeSelectionToCell(info.CellPosition);
				hasBeenHandled = true;
			}	

			// Hover tracking only runs when no drag used the move.
			if (!hasBeenHandled)
				CheckMouseMoveOverRowHeader(e.X, e.Y);

			if (hasBeenHandled)
				Invalidate();
			else
				base.OnMouseMove (e);
		}

		/// <summary>
		/// Mouse wheel handler.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// One wheel notch scrolls by the system setting, whatever the Delta size, and Delta of
			// 0 scrolls down.
			int scrollSteps = SystemInformation.MouseWheelScrollLines;
		
			base.OnMouseWheel (e);

			// Get wheel movement
			if (e.Delta > 0)
				scrollUp(scrollSteps);
			else
				scrollDown(scrollSteps);
		}

		#endregion

		#region keyboard mapper

		/// <summary>
		/// Determines if the the key specified is an ordinary input key or a special key
		/// that requires processing with OnKeyDown
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// Tab returns false so it keeps moving focus between controls; every other key, the
			// listed ones included, goes to OnKeyDown.
			switch(keyData)
			{
				case Keys.Tab:
					return false;
				case Keys.Up:
				case Keys.Down:
				case Keys.Home:
				case Keys.End:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.ShiftKey:
				case Keys.ControlKey:
				case Keys.Left:
				case Keys.Right:
				case Keys.LShiftKey:
				case Keys.RShiftKey:
				case Keys.Shift:
				case Keys.Control:
					return true;
				default:
					return true;
			}
		}

		/// <summary>
		/// Determines if the key message is to be used as a regular input character or if it is
		/// special character (for purposes such as selecting a button on a dialog box).
		/// </summary>
		protected override bool IsInputChar(char charCode)
		{
			return base.IsInputChar (charCode);
		}

		/// <summary>
		/// Init keyboard mapper if it is not initialized already.
		/// </summary>
		private void checkKbdMapperInitialized()
		{
			// The mapper is built on first key use if InitKeyboardMapper was not called, under a
			// default context name.
			if (myKbdMapper == null)
				InitKeyboardMapper("Grid control default");
		}
		
		/// <summary>
		/// Create keyboard mapper and add all actions.
		/// </summary>
		/// <param name="context">Context name.</param>
		public void InitKeyboardMapper(string context)
		{
			myKbdMapper = new LocalKeyboardMapper(context);
			myKbdMapper.DefineKeyDownAction("Move Up", new KeyboardShortcutHandler(moveSelectedCellUp), Keys.Up);
			myKbdMapper.DefineKeyDownAction("Move Down", new KeyboardShortcutHandler(moveSelectedCellDown), Keys.Down);
			myKbdMapper.DefineKeyDownAction("Move Left", new KeyboardShortcutHandler(moveSelectedCellLeft), Keys.Left);
			myKbdMapper.DefineKeyDownAction("Move Right", new KeyboardShortcutHandler(moveSelectedCellRight), Keys.Right);
			myKbdMapper.DefineKeyDownAction("Move Page Up", new KeyboardShortcutHandler(moveSelectedCellPageUp), Keys.PageUp);
			myKbdMapper.DefineKeyDownAction("Move Page Down", new KeyboardShortcutHandler(moveSelectedCellPageDown), Keys.PageDown);
			// Actions defined without keys have no default shortcut and run only when the mapper
			// gets a key for them.
			myKbdMapper.DefineAction("Move Page Left", new KeyboardShortcutHandler(moveSelectedCellPageLeft));
			myKbdMapper.DefineAction("Move Page Right", new KeyboardShortcutHandler(moveSelectedCellPageRight));
			
			myKbdMapper.DefineKeyDownAction("Move To Top", new KeyboardShortcutHandler(moveSelectedCellToTop), Keys.Control | Keys.Home);
			myKbdMapper.DefineKeyDownAction("Move To Bottom", new KeyboardShortcutHandler(moveSelectedCellToBottom), Keys.Control | Keys.End);
			myKbdMapper.DefineKeyDownAction("Move To Left End", new KeyboardShortcutHandler(moveSelectedCellToLeftEnd), Keys.Home);
			myKbdMapper.DefineKeyDownAction("Move To Right End", new KeyboardShortcutHandler(moveSelectedCellToRightEnd), Keys.End);
			myKbdMapper.DefineAction("Move To TopLeft", new KeyboardShortcutHandler(moveSelectedCellToTopLeft));

			myKbdMapper.DefineKeyDownAction("Scroll Up", new KeyboardShortcutHandler(scrollUp), Keys.Control | Keys.Up);
			myKbdMapper.DefineKeyDownAction("Scroll Down", new KeyboardShortcutHandler(scrollDown), Keys.Control | Keys.Down);
			myKbdMapper.DefineKeyDownAction("Scroll Left", new KeyboardShortcutHandler(scrollLeft), Keys.Control | Keys.Left);
			myKbdMapper.DefineKeyDownAction("Scroll Right", new KeyboardShortcutHandler(scrollRight), Keys.Control | Keys.Right);
			
			myKbdMapper.DefineKeyDownAction("Resize Selection Up", new KeyboardShortcutHandler(resizeSelectionUp), Keys.Shift | Keys.Up);
			myKbdMapper.DefineKeyDownAction("Resize Selection Down", new KeyboardShortcutHandler(resizeSelectionDown), Keys.Shift | Keys.Down);
			myKbdMapper.DefineKeyDownAction("Resize Selection Left", new KeyboardShortcutHandler(resizeSelectionLeft), Keys.Shift | Keys.Left);
			myKbdMapper.DefineKeyDownAction("Resize Selection Right", new KeyboardShortcutHandler(resizeSelectionRight), Keys.Shift | Keys.Right);
			myKbdMapper.DefineKeyDownAction("Resize Selection Page Up", new KeyboardShortcutHandler(resizeSelectionPageUp), Keys.Shift | Keys.PageUp);
			myKbdMapper.DefineKeyDownAction("Resize Selection Page Down", new KeyboardShortcutHandler(resizeSelectionPageDown), Keys.Shift | Keys.PageDown);
			myKbdMapper.DefineAction("Resize Selection Page Left", new KeyboardShortcutHandler(resizeSelectionPageLeft));
			myKbdMapper.DefineAction("Resize Selection Page Right", new KeyboardShortcutHandler(resizeSelectionPageRight));

			myKbdMapper.DefineKeyDownAction("Resize Selection To Top", new KeyboardShortcutHandler(resizeSelectionToTop), Keys.Shift | Keys.Control | Keys.Home);
			myKbdMapper.DefineKeyDownAction("Resize Selection To Bottom", new KeyboardShortcutHandler(resizeSelectionToBottom), Keys.Shift | Keys.Control | Keys.End);
			myKbdMapper.DefineKeyDownAction("Resize Selection To Left End", new KeyboardShortcutHandler(resizeSelectionToLeftEnd), Keys.Shift | Keys.Home);
			myKbdMapper.DefineKeyDownAction("Resize Selection To Right End", new KeyboardShortcutHandler(resizeSelectionToRightEnd), Keys.Shift | Keys.End);
			myKbdMapper.DefineAction("Resize Selection To TopLeft", new KeyboardShortcutHandler(resizeSelectionToTopLeft));
			
			myKbdMapper.DefineKeyDownAction("In Place Edit Selected Cell", new KeyboardShortcutHandler(InPlaceEditSelectedCell), Keys.Enter);
			myKbdMapper.DefineKeyDownAction("Context Menu", new KeyboardShortcutHandler(showContextMenu), Keys.Apps);
		}

		/// <summary>
		/// Key down handler.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			checkKbdMapperInitialized();

			if (myKbdMapper.ProcessKeyDown(e.KeyData))
				e.Handled = true;
			else
				base.OnKeyDown (e);
		}

		/// <summary>
		/// Key press handler.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			checkKbdMapperInitialized();

			if (myKbdMapper.ProcessKeyPress(e.KeyChar))
				e.Handled = true;
			else if (!Char.IsControl(e.KeyChar)) {
				if(InPlaceEditSelectedCell(e.KeyChar.ToString()))
					e.Handled = true;
			}
			if (!e.Handled)
				base.OnKeyPress(e);
		}

		/// <summary>
		/// Key up handler.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			checkKbdMapperInitialized();

			if (myKbdMapper.ProcessKeyUp(e.KeyData))
				e.Handled = true;
			else
				base.OnKeyUp (e);
		}

		#endregion

		#region resizing

		/// <summary>
		/// Enable or disable row resizing.
		/// </summary>
		public bool EnableRowResizing
		{
			set
			{
				myEnableRowResizing = value;
			}
			get
			{
				return myEnableRowResizing;
			}
		}

		/// <summary>
		/// Enable or disable column resizing.
		/// </summary>
		public bool EnableColumnResizing
		{
			set
			{
				myEnableColResizing = value;
			}
			get
			{
				return myEnableColResizing;
			}
		}

		/// <summary>
		/// Start column resizing.
		/// </summary>
		/// <param name="aColIndex">Column index.</param>
		/// <param name="aCursorPosition">Position of the resizing start.</param>
		internal void StartColumnResizing(int aColIndex, Point aCursorPosition)
		{
			if (!myEnableColResizing)
				return;

			myResizeInfo.active = true;
			myResizeInfo.isColumnResizing = true;
			myResizeInfo.prvPosition = aCursorPosition;
			myResizeInfo.rowOrColIndex = aColIndex;
		}

		/// <summary>
		/// Start row resizing.
		/// </summary>
		/// <param name="aRowIndex">Row index.</param>
		/// <param name="aCursorPosition">Position of the resizing start.</param>
		internal void StartRowResizing(int aRowIndex, Point aCursorPosition)
		{
			if (!myEnableRowResizing)
				return;

			myResizeInfo.active = true;
			myResizeInfo.isColumnResizing = false;
			myResizeInfo.prvPosition = aCursorPosition;
			myResizeInfo.rowOrColIndex = aRowIndex;
		}

		/// <summary>
		/// Move column resizing - change size of a column to match mouse movements.
		/// </summary>
		/// <param name="curPos">Cursor position.</param>
		internal void MoveColumnResizing(Point curPos)
		{
			int diff = curPos.X - myResizeInfo.prvPosition.X;

			if (!ResizeColumnBy(myResizeInfo.rowOrColIndex, ref diff))
			{
				// Mouse must be moved back
				int ampliMove = (curPos.X - myResizeInfo.prvPosition.X);
				// When ResizeColumnBy refuses part of the move it leaves in diff the amount
				// actually applied; backMove is the rejected part with its sign reversed. Example:
				// mouse moved +10 but only +4 fit, so backMove = 4 - 10 = -6 and the cursor is
				// pulled 6 pixels back to stay on the column border.
				int backMove = diff - ampliMove;

				// Move system mouse cursor back the number of pixels not taken into account when resizing
				Point p = Cursor.Position;
				Cursor.Position = new Point(p.X + backMove, Cursor.Position.Y);
			}
			// Only the applied amount is added, so prvPosition keeps matching the real border
			// position even when the cursor was moved back.
			myResizeInfo.prvPosition.X += diff;
			InvalidateAll();
		}

		/// <summary>
		/// Move row resizing - change size of a row to match mouse movements.
		/// </summary>
		/// <param name="curPos">Cursor position.</param>
		internal void MoveRowResizing(Point curPos)
		{
			int diff = curPos.Y - myResizeInfo.prvPosition.Y;

			if (!ResizeRowBy(myResizeInfo.rowOrColIndex, ref diff))
			{
				// Mouse must be moved back
				int ampliMove = (curPos.Y - myResizeInfo.prvPosition.Y);
				// Same rule as for columns: diff holds what ResizeRowBy applied, and backMove
				// moves the cursor by the part it rejected. Example: mouse moved -8, only -3
				// applied, so backMove = -3 - (-8) = 5.
				int backMove = diff - ampliMove;

				// Move system mouse cursor back the number of pixels not taken into account when resizing
				Point p = Cursor.Position;
				Cursor.Position = new Point(p.X, Cursor.Position.Y + backMove);
			}
			// Adds only the applied amount so the next move is measured from the real row border.
			myResizeInfo.prvPosition.Y += diff;
			InvalidateAll();
		}

		/// <summary>
		/// Move resizing - change size of a row or column to match mouse movements.
		/// </summary>
		/// <param name="curPos">Cursor position.</param>
		internal bool MoveResizing(Point curPos)
		{
			if (!myResizeInfo.active)
				return false;

			if (myResizeInfo.isColumnResizing)
				MoveColumnResizing(curPos);
			else
				MoveRowResizing(curPos);
			AdjustScroller();
			return true;
		}

		/// <summary>
		/// Stop resizing handling.
		/// </summary>
		internal void StopResizing()
		{
			if (!myResizeInfo.active)
				return;
			myResizeInfo.active = false;
			if (myResizeInfo.isColumnResizing)
				OnColumnResizingFinished();
			else
				OnRowResizingFinished();
		}
		#endregion

		#region drag and drop

		public bool EnableColumnDnd
		{
			get
			{
				return myEnableColumnDnd;
			}
			set
			{
				myEnableColumnDnd = value;
			}
		}

		public bool EnableRowDnd
		{
			get
			{
				return myEnableRowDnd;
			}
			set
			{
				myEnableRowDnd = value;
			}
		}

		private bool isColumnDragged(int aColIndex)
		{
			return myColumnDndInfo.isActive
				&& IsColumnSelected(aColIndex, true);
		}

		private bool isColumnDndPosition(int aColIndex)
		{
			return myEnableColumnDnd && aColIndex >= firstScrollableColumnIndex();
		}

		private bool isRowDndPosition(int aRowIndex)
		{
			return myEnableRowDnd && aRowIndex >= 0;
		}

		public string[] DNDSymbols
		{
			set
			{
				myDNDSymbols = value;
			}
		}

		private void DrawInsertionMarker(int yc)
		{
			// Returning when the position is unchanged avoids a forced repaint on every drag-over
			// message.
			if (myInsertionMarkerPosition == yc) 
				return;
			// The old marker strip (one pixel above to one below) is invalidated first so it is
			// erased, then the new strip is drawn; Update paints at once instead of waiting for
			// the message queue.
			Invalidate(new Rectangle(0, myInsertionMarkerPosition - 1, Width, 3));
			myInsertionMarkerPosition = yc;
			Invalidate(new Rectangle(0, myInsertionMarkerPosition - 1, Width, 3));
			Update();
		}

		private void ClearInsertionMarker()
		{
			Invalidate(new Rectangle(0, myInsertionMarkerPosition - 1, Width, 3));
			// -1 means no marker; the next DrawInsertionMarker call then invalidates a strip near
			// the top before drawing the new one.
			myInsertionMarkerPosition = -1;
			Update();
		}

		/// <summary>
		/// Calculates the y coordinate of the insertion marker for the given position.
		/// </summary>
		/// <param name="y">y coordinate in client space</param>
		/// <returns>y coordinate of the marker, or -1 if dropping there would not move anything</returns>
		private int CalcInsertionPos(int y)
		{
			SPositionInfo info = GetPositionInfo(1, y);
			// GetPositionInfo gives -1 above the rows and -2 below them; these are clamped to the
			// first and last row so getRowRect gets a valid index. With no rows, -2 becomes -1
			// here.
			if (info.rowIndex == -1) // == In the header
				info.rowIndex = 0;
			else if (info.rowIndex == -2) // Rows.Count should be passed
				info.rowIndex = Rows.Count - 1;
			Rectangle r = getRowRect(info.rowIndex);
			// Move to the next row if we are close to its upper part:
			if (y - r.Top <= r.Bottom - y)
			{
				// Dropping between two selected rows would leave the block where it is, so -1 is
				// returned and the drag-over handler reports no effect.
				if (mySelection.IsRowSelected(info.rowIndex, false) && mySelection.IsRowSelected(info.rowIndex - 1, false))
					// The row in this place is selected, and the previous row is selected as well - don't move anything
					return -1;
				return r.Top;
			}
			else
			{
				if (mySelection.IsRowSelected(info.rowIndex, false) && mySelection.IsRowSelected(info.rowIndex + 1, false))
					// The row in this place is selected, and the next row is selected as well - don't move anything
					return -1;
				return r.Bottom;
			}
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			// Handle system drag and drop.
			mySystemDnDActive = true;
			base.OnDragEnter(drgevent);
			if (mySystemDnDHandler == null)
				return;
			if (! mySystemDnDHandler.OnSystemDragEnter(drgevent))
				return;

			// Fix the insertion marker position
			Point p = new Point(drgevent.X, drgevent.Y);
			int position = CalcInsertionPos(PointToClient(p).Y);
			DrawInsertionMarker(position);

			myDNDPainter = new DNDFeedbackPainter(this, true, myDNDSymbols);
			myDNDPainter.Enter(p);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver (drgevent);

			// OnDragEnter returns early when mySystemDnDHandler is null, and drag-over does the
			// same.
			if (mySystemDnDHandler == null)
				return;
			if (!mySystemDnDHandler.OnSystemDragOver(drgevent))
				return;

			// Fix the insertion marker position
			Point p = new Point(drgevent.X, drgevent.Y);
			int position = CalcInsertionPos(PointToClient(p).Y);
			DrawInsertionMarker(position);

			// -1 marks a drop that would move nothing, so it is refused and the feedback painter
			// is hidden.
			if (position == -1)
			{
				drgevent.Effect = DragDropEffects.None;
				if (myDNDPainter != null)
					myDNDPainter.Leave();
			}
			else
			{
				// Bit 4 of KeyState is Shift and bit 8 is Ctrl. Move is offered only when this
				// control started the drag or Shift is held, Ctrl is not held, and the source
				// allows Move; every other case is Copy.
				if (myAmIDragSource == true || (drgevent.KeyState & 4) != 0)
					if ((drgevent.KeyState & 8) == 0 && (drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
					{
						drgevent.Effect = DragDropEffects.Move;
					}
					else
					{
						drgevent.Effect = DragDropEffects.Copy;
					}
				else
				{
					drgevent.Effect = DragDropEffects.Copy;
				}
				if (myDNDPainter != null)
					myDNDPainter.Move(p);
			}
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);
			ClearInsertionMarker();
			if (myDNDPainter != null)
			{
				myDNDPainter.Leave();
				myDNDPainter.Dispose();
				myDNDPainter = null;
			}
			mySystemDnDActive = false;
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);

			ClearInsertionMarker();
			if (myDNDPainter != null)
			{
				myDNDPainter.Leave();
				myDNDPainter.Dispose();
				myDNDPainter = null;
			}

			if (mySystemDnDHandler != null)
			{
				// Calculate insertion position
				Point p = new Point(drgevent.X, drgevent.Y);
				int pos = PointToClient(p).Y;
				SPositionInfo info = GetPositionInfo(1, pos);
				int position = info.rowIndex;
				// Unlike CalcInsertionPos, below the rows maps to Rows.Count, which means
				// appending after the last row.
				if (position == -1)		// Over the top - 0 position
					position = 0;
				else if (position == -2)		// Over the bottom - Rows.Count positioin
					position = Rows.Count;
				else
				{
					Rectangle r = getRowRect(info.rowIndex);
					// Move to the next row if we are close to its upper part:
					if (pos - r.Top > r.Bottom - pos)
						position++;
				}

				mySystemDnDHandler.OnSystemDragDrop(drgevent, position);
				mySystemDnDActive = false;
			}
		}

		protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
		{
			base.OnQueryContinueDrag(qcdevent);

			// Bit 2 is the right button and bit 16 the middle button; pressing either during a
			// drag cancels it.
			if ((qcdevent.KeyState & 2 + 16) != 0)
				qcdevent.Action = DragAction.Cancel;
		}

		public DragDropEffects DoSystemDragDrop(Object data, DragDropEffects allowedEffects)
		{
			// The flag stays true for the whole drag, because DoDragDrop returns only when the
			// drag ends; OnDragOver reads it to tell drags started here from drags that come from
			// outside.
			myAmIDragSource = true;
			DragDropEffects result = DoDragDrop(data, allowedEffects);
			myAmIDragSource = false;
			return result;
		}

		private void ReturnMouseToClientX(int xMin, int xMax)
		{
			// An empty range leaves the cursor where it is.
			if (xMin > xMax)
				return;
			int minX, maxX;
			Point ptmp = PointToScreen(new Point(xMin, 0));
			minX = ptmp.X;
			ptmp = PointToScreen(new Point(xMax, 0));
			maxX = ptmp.X;
			if (Cursor.Position.X < minX)
			{
				Cursor.Position = new Point(minX, Cursor.Position.Y);
			}
			else if (Cursor.Position.X > maxX)
			{
				Cursor.Position = new Point(maxX, Cursor.Position.Y);
			}
		}

		private void ReturnMouseToClientY(int yMin, int yMax)
		{
			if (yMin > yMax)
				return;
			int minY, maxY;
			Point ptmp = PointToScreen(new Point(0, yMin));
			minY = ptmp.Y;
			ptmp = PointToScreen(new Point(0, yMax));
			maxY = ptmp.Y;
			if (Cursor.Position.Y < minY)
			{
				Cursor.Position = new Point(Cursor.Position.X, minY);
			}
			else if (Cursor.Position.Y > maxY)
			{
				Cursor.Position = new Point(Cursor.Position.X, maxY);
			}
		}

		private void ReturnMouseToClientRect(Rectangle r)
		{
			// Right and Bottom are exclusive, so one is subtracted to keep the cursor on the last
			// pixel inside the rectangle.
			ReturnMouseToClientX(r.Left, r.Right - 1);
			ReturnMouseToClientY(r.Top, r.Bottom - 1);
		}

		private void StartColumnDnd(int aColIndex)
		{
			if (!isColumnDndPosition(aColIndex))
				return;
			if (IsInPlaceEditorActive) 
				return;
			// The drag does not start here; the throttler only records the position and column,
			// and a column drag starts later from it.
			myColumnDndStartThrottler.SetDndPossible(MyMousePosition, aColIndex);
		}
		#endregion
	}
}
