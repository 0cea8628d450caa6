/*
 * Shows a scrollable list of alerts plus one trailing row for entering a new alert, and edits one
 * row at a time through a GridRowEditor laid over that row. Rows are painted by the virtual
 * PaintRow and PaintNewRow, and values move between an AlertEntry and the editor through
 * CopyEntryToEditRow and CopyEditRowToEntry, which are empty in this class. myEditRow is never
 * assigned here, and ConnectEditRowDelegates routes its key callbacks to the commit, escape, tab
 * and delete handlers. Every change to the collection runs through the nested DoUndoRedoAction
 * classes on UndoBuffer.Get; these call AlertsManager, keep AlertUpdatedEvent subscriptions in
 * step and redraw the grid. Mouse, keyboard and header clicks all settle an open edit through the
 * same switch on myEditRow.State, and an invalid edit blocks the action until the user retries or
 * cancels.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Header;

namespace DalleZo.Avalanche.Alerts
{
/// <summary>
/// Grid control that displays and edits a collection of alerts.
/// </summary>
public class AlertsGrid : UserControl
{
	private System.ComponentModel.Container components = null;

	/// <summary>
	/// Receives scroll settings from OnLayout: whether a scroll bar is needed, the row count
	/// including the new-entry row, the top row index, and how many rows one page covers.
	/// </summary>
	public delegate void OnScrollParamsChangedDelegate(bool ShowScroll, int ScrollMax, int ScrollPos, int ScrollChange);
	public OnScrollParamsChangedDelegate OnScrollParamsChanged;

	//--------------------------------------------------------
	protected GridRowEditor myEditRow;
	/// <summary>
	/// myEditRow is dereferenced without null checks, so it must be set before layout, mouse or
	/// editing calls. This flag is true while the editor is shown over myCurrentRow, and a failed
	/// commit leaves it true; SetCurrentRow and AddNewEntry read that to refuse moving away.
	/// </summary>
	private bool myInEditing = false;
	//==========================================================
	// properties
	protected int myRowHeight=10;
	/// <summary>
	/// Index of the first visible row. Every row-to-pixel conversion multiplies or divides by
	/// myRowHeight, and SetTopRow and OnLayout keep this value between 0 and Count + 1 minus the
	/// number of visible rows.
	/// </summary>
	private int myTopRow=0;
	/// <summary>
	/// Selected row, from 0 to myAlerts.Count inclusive; the value Count means the trailing
	/// new-entry row, which is backed by myNewEntry.
	/// </summary>
	private int myCurrentRow = 0;
	//
	private AlertEntry myMouseDownEntry=null;
	/// <summary>
	/// Entry whose enable check box is under the mouse, tracked by OnMouseMove.
	/// </summary>
	protected AlertEntry myHoverEntry=null;
	/// <summary>
	/// Entry whose enable check box got the left press; OnMouseUp toggles it only if the release is
	/// still over that entry.
	/// </summary>
	protected AlertEntry myActiveEntry=null;

	/// <summary>
	/// Unsaved entry behind the row after the last alert. A commit adds it to the collection and
	/// then replaces it with a fresh one, and escape also replaces it, so abandoned values are not
	/// reused.
	/// </summary>
	private AlertEntry myNewEntry = null;

	/// <summary>
	/// Button held since OnMouseDown, or None; keyboard navigation and F2 are ignored while a
	/// button is set.
	/// </summary>
	private MouseButtons myMouseButton = MouseButtons.None;

	/// <summary>
	/// Supplies the common context menu items; it is called with true for the new-entry row and
	/// false for an existing alert.
	/// </summary>
	private PopupMenuItemsDelegateType myPopupMenuItemsDelegate = null;

	//==========================================================
	protected AlertsCollection myAlerts;
	/// <summary>
	/// Set from the focus argument of onActivate and cleared by onDeactivate, which does nothing
	/// while it is false.
	/// </summary>
	protected bool myActive = false;
	/// <summary>
	/// True only while EnableAllAlerts or DisableAllAlerts loops, and readable through
	/// InAllEnablementChanging.
	/// </summary>
	protected bool myInAllEnablementChanging = false;

	/// <summary>
	/// Inserted into each undo action name, as in "Add " + type + " Alert".
	/// </summary>
	protected string myAlertsType = "<none>";
	protected internal HeaderControl myHeader;

	//==========================================================

	public AlertsGrid(AlertsCollection alerts, string alertsType, HeaderControl header)
	{
		// These three styles repaint the whole grid on resize and draw through an off-screen
		// buffer, so rows do not flicker during scrolling or editing.
		SetStyle(ControlStyles.ResizeRedraw, true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		SetStyle(ControlStyles.DoubleBuffer, true);

		// Selectable lets the grid itself take focus; keyboard navigation and the focused
		// highlight in PaintNewRow depend on that.
		SetStyle(ControlStyles.Selectable, true);

		// This call is required by the Windows.Forms Designer.
		InitializeComponent();

		myHeader = header;
		// Header clicks pass through OnHeaderMouseDownCheck first, so an open edit is committed or
		// validated before the header acts, and an invalid edit cancels the header click.
		myHeader.MouseDownCheck = new MouseDownCheckType( this.OnHeaderMouseDownCheck );

		myAlerts = alerts;
		myAlertsType = alertsType;

		// Prepares the entry behind the trailing row before the first paint or click needs it.
		myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);

		// Each existing entry redraws its own row when it updates; entries added later are
		// subscribed by the undo actions.
		foreach (AlertEntry ent in myAlerts)
			ent.AlertUpdatedEvent += new AlertUpdated(OnAlertUpdated);	
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			GC.SuppressFinalize(this);
		}

		if( disposing )
		{
			// Detaches the handler only from entries still in myAlerts at disposal.
			foreach (AlertEntry ent in myAlerts)
				ent.AlertUpdatedEvent -= new AlertUpdated(OnAlertUpdated);

			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	public void RefreshColumnsWidths()
	{
		// Matches the editor cells to the header's leaf columns after a width change, then
		// repaints so the painted rows line up too.
		myEditRow.SetColumnsAndWidths(myHeader.LeafColumns);
		Refresh();
	}

	//==========================================================
	// properties
	/// <summary>
	/// String that represents alert type.
	/// </summary>
	public string AlertsType
	{
		get	{ return myAlertsType; }
	}

	public AlertsCollection AlertsCollection
	{
		get	{ return myAlerts; }
	}

	// events
	public PopupMenuItemsDelegateType PopupMenuItemsDelegate { 
		get { return myPopupMenuItemsDelegate; }
		set { myPopupMenuItemsDelegate = value; }
	}

	//==========================================================
	// functions

	public void SetTopRow(int row)
	{
		// Clamps so the new-entry row can be the last visible row but no further. For example,
		// Height 100 and row height 10 give 10 rows, so with 25 alerts the top is at most 25 + 1 -
		// 10 = 16, showing rows 16 to 25, where 25 is the new-entry row. Fewer alerts than rows
		// make the bound negative, and the next check turns it into 0.
		if (row > myAlerts.Count + 1 - Height/myRowHeight) 
			row = myAlerts.Count + 1 - Height/myRowHeight;
		if (row < 0) row = 0;

		if (row == myTopRow)
			return;
		myTopRow = row;
		// PerformLayout reruns OnLayout, which reports the new position through
		// OnScrollParamsChanged.
		this.PerformLayout();
		Invalidate();
		// The editor is a child control, so it is moved by hand to stay over its row.
		if (myInEditing) myEditRow.Top = (myCurrentRow - myTopRow)*myRowHeight;
	}

	public void SetCurrentRow(int row)
	{
		// Allowed range is 0 to Count, where Count selects the new-entry row.
		if (row > myAlerts.Count) row = myAlerts.Count;
		if (row < 0) row = 0;

		if (row == myCurrentRow)
			return;
		// Moving away commits the open edit; if validation fails, myInEditing stays true and the
		// selection does not move.
		if (myInEditing) CommitChanges();

		if (!myInEditing)
		{
			myCurrentRow = row;
			EnsureEditRowVisible();
			Invalidate();
		}
	}

	/// <summary>
	/// Entry under the last mouse press that was not on an enable box; OnMouseUp acts only if the
	/// release lands on the same entry, and the menu actions below use it as their target.
	/// </summary>
	public AlertEntry MenuEntry
	{
		get	{ return myMouseDownEntry; }
		set	{ myMouseDownEntry = value; }
	}

	public void RemoveMenuEntry()
	{
		if (myMouseDownEntry == null) return;

		// Runs through the undo buffer so it can be undone; the parent is laid out again because
		// the row count changed.
		UndoBuffer.Get.Execute(new RemoveAlertAction(this, myMouseDownEntry));
		Parent.PerformLayout();
	}

	public void InsertEmptyAboveMenuEntry()
	{
		if (myMouseDownEntry == null) return;

		// Inserts a placeholder at the menu entry's index, pushing that entry down one row.
		UndoBuffer.Get.Execute(new InsertEmptyRowAboveAction(this, myMouseDownEntry));
		Parent.PerformLayout();
	}

	public void InsertEmptyBelowMenuEntry()
	{
		if (myMouseDownEntry == null) return;

		// Inserts a placeholder just after the menu entry; for the last alert that is the end of
		// the collection.
		UndoBuffer.Get.Execute(new InsertEmptyRowBelowAction(this, myMouseDownEntry));
		Parent.PerformLayout();
	}

	public void AddNewEntry()
	{
		// Commits any open edit first; if that fails validation, myInEditing stays true and the
		// new-entry editor is not opened.
		CommitChanges();

		if (!myInEditing)
		{
			// Index Count is the trailing row. EnsureEditRowVisible runs before myInEditing is
			// set, so it only scrolls, and the editor Top is set explicitly below.
			myCurrentRow = myAlerts.Count;
			EnsureEditRowVisible();
			// A fresh entry keeps values from an earlier new-row edit out of this one.
			myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
			CopyEntryToEditRow(myNewEntry, myEditRow);
			myEditRow.State = EditState.New;
			myEditRow.Visible = true;
			myEditRow.ActiveControl = myEditRow.DefaultSelectableControl;
			myEditRow.DefaultSelectableControl.Focus();
			myEditRow.Top = (myCurrentRow - myTopRow)*myRowHeight;
			myInEditing = true;
		}
	}


	/// <summary>
	/// Removes the current alert through the undo buffer; on the new-entry row there is nothing to
	/// remove.
	/// </summary>
	private void DeleteEntry()
	{
		if (myCurrentRow < myAlerts.Count) 
		{
			UndoBuffer.Get.Execute(new RemoveAlertAction(this, myAlerts[myCurrentRow]));
			Parent.PerformLayout();
		}
	}

	private void ClearOrDeleteEntry()
	{
		if (myCurrentRow < myAlerts.Count)
		{
			// Delete on a placeholder removes the row entirely; on a real alert it puts a
			// placeholder in its place at the same index, so the row stays.
			if (myAlerts[myCurrentRow].IsPlaceholder)
				UndoBuffer.Get.Execute(new RemoveAlertAction(this, myAlerts[myCurrentRow]));
			else
				UndoBuffer.Get.Execute(new ClearAlertAction(this, myAlerts[myCurrentRow]));
			Parent.PerformLayout();
		}
	}

	private void InsertEntry()
	{
		// On an alert row the placeholder goes above it, and on the new-entry row it goes after
		// the last alert; with an empty collection nothing is inserted.
		if (myCurrentRow < myAlerts.Count) 
		{
			UndoBuffer.Get.Execute(new InsertEmptyRowAboveAction(this, myAlerts[myCurrentRow]));
		}
		else if (myCurrentRow > 0)
		{
			UndoBuffer.Get.Execute(new InsertEmptyRowBelowAction(this, myAlerts[myCurrentRow-1]));
		}
		Parent.PerformLayout();
	}

	public void EditEntry()
	{
		// Scrolls first, so the editor Top below is computed from the possibly changed myTopRow.
		EnsureEditRowVisible();
		// An existing alert opens as Selected. The new-entry row gets a fresh myNewEntry and the
		// New state, which CommitChanges saves only when the row changed or the commit is forced.
		if (myCurrentRow < myAlerts.Count) 
		{
			CopyEntryToEditRow(myAlerts[myCurrentRow], myEditRow);
			myEditRow.State = EditState.Selected;
		}
		else
		{
			myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
			CopyEntryToEditRow(myNewEntry, myEditRow);
			myEditRow.State = EditState.New;
		}

		myEditRow.Top = (myCurrentRow - myTopRow)*myRowHeight;
		myEditRow.Visible = true;
		myEditRow.ActiveControl = myEditRow.DefaultSelectableControl;
		myEditRow.DefaultSelectableControl.Focus();

		myInEditing = true;
	}

	public CheckState GetAllEnabledCheckBoxState()
	{
		// Stops once both states are seen. All enabled gives Checked, all disabled gives
		// Unchecked, a mix gives Indeterminate, and an empty collection gives Unchecked.
		bool hasunchecked = false, haschecked = false;
		foreach (AlertEntry ent in myAlerts) 
		{
			if (ent.Enabled) 
				haschecked = true;
			else 
				hasunchecked = true;
			if (haschecked && hasunchecked) 
				break;
		}

		if (haschecked && hasunchecked) 
			return CheckState.Indeterminate;
		else if (haschecked) 
			return CheckState.Checked;
		return CheckState.Unchecked;
	}

	public void EnableAllAlerts()
	{
		// Assigns only entries whose state differs, and InAllEnablementChanging reads true for the
		// whole loop.
		myInAllEnablementChanging = true;
		foreach (AlertEntry ent in myAlerts) 
		{
			if (!ent.Enabled) 
				ent.Enabled = true;
		}
		myInAllEnablementChanging = false;
	}

	public bool InAllEnablementChanging
	{
		get { return myInAllEnablementChanging; }
	}

	/// <summary>
	/// Mirror of EnableAllAlerts that clears Enabled on entries that have it set.
	/// </summary>
	public void DisableAllAlerts()
	{
		myInAllEnablementChanging = true;
		foreach (AlertEntry ent in myAlerts) 
		{
			if (ent.Enabled) 
				ent.Enabled = false;
		}
		myInAllEnablementChanging = false;
	}

	public void CancelEditing()
	{
		// Discards the open edit without validation and does nothing when no edit is open; the
		// undo actions call it before changing the collection.
		if (!myInEditing) return;
		OnEditEscape();
	}

	//==========================================================
	protected class GridState
	{

		/// <summary>
		/// Position kept across deactivation; -1 rows mean nothing was saved, and onActivate skips
		/// them.
		/// </summary>
		public bool InEditing = false;
		/// <summary>
		/// Editor control that had focus, restored when editing resumes.
		/// </summary>
		public Control ActiveEditControl = null;
		public int ActiveRow = -1, TopRow = -1;
	}

	//==========================================================
	protected void OnClosing(GridState state)
	{
		// Commits before saving the rows, so an edit that validates is kept; the editing state
		// itself is not saved here.
		CommitChanges();
		state.TopRow = myTopRow;
		state.ActiveRow = myCurrentRow;
	}

	//==========================================================
	protected void onActivate(GridState state, bool focus)
	{
		// Restores scroll and selection through the clamping setters before focus decides whether
		// to resume an edit.
		myActive = focus;

		if (state.TopRow >= 0) SetTopRow(state.TopRow);
		if (state.ActiveRow >= 0) SetCurrentRow(state.ActiveRow);

		if (focus)
		{
			// Editing resumes only if it was saved as active and the editor is still shown. The
			// saved control is reused only if it can still be selected, and any exception while
			// refocusing is caught and ignored.
			if (state.InEditing && myEditRow.Visible) 
			{
				try
				{
					if ((state.ActiveEditControl != null) && state.ActiveEditControl.CanSelect)
						myEditRow.ActiveControl = state.ActiveEditControl;
					ActiveControl = myEditRow;
					Focus();
				}
				catch (Exception)
				{
				}
			}
			else if (!state.InEditing || !myEditRow.Visible)
			{
				// An empty grid that gets focus opens the new-entry editor at once.
				if (myAlerts.Count == 0) 
					AddNewEntry();
			}
		}
	}

	//==========================================================
	protected void onDeactivate(GridState state)
	{
		// Saves nothing unless onActivate marked the grid active, so a repeated deactivation keeps
		// the first saved state.
		if (!myActive) return;
		myActive = false;

		state.TopRow = myTopRow;
		state.ActiveRow = myCurrentRow;
		state.InEditing = myInEditing;
		// The editor's last active control is saved for onActivate to restore.
		if (myInEditing) 
			state.ActiveEditControl = myEditRow.LastActiveControl;
	}

	//==========================================================
	//--------------------------------------------------------
	// helpers
	#region Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
            this.Name = "AlertsGrid";
            this.Size = new System.Drawing.Size(360, 112);

	}
	#endregion

	protected override void OnLayout(LayoutEventArgs e)
	{
		base.OnLayout(e);

		// Layout can run before the constructor assigns myAlerts, so nothing is computed until it
		// is set.
		if (myAlerts == null) return;
		// The editor always spans the full grid width.
		if (myEditRow != null) myEditRow.Width = Width;

		if (Height < 0) return;

		int rows = Height / myRowHeight;
		
		// Pulls myTopRow back when it exceeds the same bound SetTopRow uses, and moves an open
		// editor with it.
		if (myTopRow > myAlerts.Count - rows + 1)
		{
			myTopRow = myAlerts.Count - rows + 1;
			if (myTopRow < 0) myTopRow = 0;

			if (myInEditing) myEditRow.Top = (myCurrentRow - myTopRow)*myRowHeight;
		}
		// Shows the scroll bar when the alerts plus the new-entry row exceed the view, or when the
		// view is already scrolled. The maximum is Count + 1, and the page is min(Count - top + 2,
		// rows + 1). For example, 25 alerts, 10 rows and top 16 give min(11, 11) = 11; 3 alerts,
		// 10 rows and top 0 give min(5, 11) = 5.
		if (OnScrollParamsChanged != null)
		{
			if (myAlerts != null)
				OnScrollParamsChanged(
					(myAlerts.Count+1 > rows) || (myTopRow != 0), 
					myAlerts.Count+1, 
					myTopRow, 
					(myAlerts.Count - myTopRow + 2 < rows+1)?
					(myAlerts.Count - myTopRow + 2):
					(rows+1));
		}
	}

	//--------------------------------------------------------
	protected virtual void PaintRow(System.Drawing.Graphics g, int top, AlertEntry e, bool current)
	{
	}

	protected virtual void PaintNewRow(System.Drawing.Graphics g, int top, bool current)
	{
		Brush brushNormal;
		// The current row uses the highlight brush only while the grid has focus and the control
		// colour otherwise; other rows use the window colour.
		if (current) 
			if (Focused) brushNormal = SystemBrushes.Highlight;
			else brushNormal = SystemBrushes.Control;
		else brushNormal = SystemBrushes.Window;
		g.FillRectangle(brushNormal, 0, top, Width, myRowHeight);

		// draw columns
		//
		HeaderItem[] columns = myHeader.LeafColumns;
		int xpos = 0;
		// Draws a separator at the right edge of each column except the last, adding up column
		// widths in xpos, then a line along the bottom of the row.
		for (int i=0; i<columns.Length-1; i++) 
		{
			g.DrawLine(SystemPens.Control, xpos+columns[i].Width - 1, top,
				xpos+columns[i].Width - 1, top + myRowHeight - 1);
			xpos = xpos + columns[i].Width;
		}
		g.DrawLine(SystemPens.Control, 0, top + myRowHeight - 1, Width, top + myRowHeight - 1);

	}


	//--------------------------------------------------------
	private void InvalidateRow(int row)
	{
		// Skips rows above the view or starting below the bottom edge; an entry not in the
		// collection gives -1 and is skipped too.
		if ((row<myTopRow) || ((row-myTopRow)*myRowHeight > Height)) return;
		Invalidate(new Rectangle(0, (row - myTopRow)*myRowHeight, Width, myRowHeight));
	}
	private void RefreshRow(int row)
	{
		InvalidateRow(row);
		// Update paints the invalidated row immediately instead of waiting for the next paint
		// message.
		Update();
	}
	private void InvalidateRow(AlertEntry ent)
	{
		InvalidateRow(myAlerts.IndexOf(ent));
	}
	private void RefreshRow(AlertEntry ent)
	{
		InvalidateRow(ent);
		Update();
	}

	internal void UpdateHeaderCheckBoxes()
	{
		// Asks the owning grid to recompute its header enable check box; any other parent type is
		// left alone.
		if (Parent is AlertPriceGrid)
			((AlertPriceGrid)Parent).SetEnabledCheckState();
		else if (Parent is AlertNewsGrid)
			((AlertNewsGrid)Parent).SetEnabledCheckState();
		else if (Parent is AlertTimeGrid)
			((AlertTimeGrid)Parent).SetEnabledCheckState();
	}

	internal void ClearSortingMarks()
	{
		// Every undo action sets this to -1 after it changes the collection.
		myHeader.SortByColumn = -1;
	}

	//==========================================================
	//--------------------------------------------------------
	/// <summary>
	/// Returns empty rect if "enabled" column dosent exists.
	/// </summary>
	/// <param name="rowtop"></param>
	/// <returns></returns>
	private Rectangle CalcEnableRect(int rowtop)
	{
		// Walks the top-level header items, adding widths, to find the enable column, then centres
		// a 13-pixel box in it. For example, an item at x 80 with width 40, row top 20 and row
		// height 17 gives x 80 + (40 - 14) / 2 = 93 and y 20 + (17 - 13) / 2 = 22.
		int xpos = 0;
		for (int i=0; i<myHeader.Items.Count; i++)
		{
			if ((AlertsFieldTags)myHeader.Items[i].Tag == AlertsFieldTags.FldEnabled)
				return new Rectangle(xpos+(myHeader.Items[i].Width-13-1)/2, 
					rowtop+(myRowHeight-13)/2, 13, 13);
			xpos += myHeader.Items[i].Width;
		}
		return Rectangle.Empty;
	}
	//--------------------------------------------------------
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);

		Graphics g = e.Graphics;
		// Clears the clip area first, so the space below the last row stays window-coloured.
		g.FillRectangle(SystemBrushes.Window, e.ClipRectangle);

		if (myAlerts == null) return;

		int i;
		// Paints one row more than fit whole, so a partly visible bottom row is drawn; placeholder
		// alerts are drawn like the empty new-entry row.
		for (i=myTopRow; (i-myTopRow) < Height/myRowHeight + 1 && i < myAlerts.Count; ++i) 
		{
			if (!myAlerts[i].IsPlaceholder)
				PaintRow(g, (i-myTopRow)*myRowHeight, myAlerts[i], i == myCurrentRow);
			else
				PaintNewRow(g, (i-myTopRow)*myRowHeight, i == myCurrentRow);
		}
		
		// If the alerts ran out before the view filled, the trailing new-entry row is drawn at
		// index Count.
		if ((i >= myAlerts.Count) && ((i-myTopRow) < Height/myRowHeight + 1))
			PaintNewRow(g, (i-myTopRow)*myRowHeight, i == myCurrentRow);
	}

	//==========================================================
	private bool OnHeaderMouseDownCheck() 
	{
		// Returning true lets the header handle the click; false cancels it.
		if (!myInEditing) return true;

		bool cancelHeaderMouseDown = false;

		// A valid changed row replaces the alert through a ChangeAlertAction built on a fresh
		// entry, and a valid new row is added before myNewEntry is replaced. An invalid row shows
		// the error dialog, where Retry refocuses the editor and any other answer discards the
		// edit; either way the header click is cancelled.
		if (myEditRow.State == EditState.Changed)
		{
			if (myEditRow.FieldValidate(false))
			{
				AlertEntry ent;

				ent = AlertsManager.Instance.CreateAlertEntry(myAlerts);
				CopyEditRowToEntry(myEditRow, ent);
				UndoBuffer.Get.Execute(new ChangeAlertAction(
					this, myAlerts[myCurrentRow], ent));
				UpdateHeaderCheckBoxes();

				myEditRow.State = EditState.Selected;
			}
			else
			{
				using (AlertErrorDialog dlg = new AlertErrorDialog())
				{
					dlg.WarningText.Text += myEditRow.ErrorDescription;
					if (dlg.ShowDialog(this) == DialogResult.Retry)
					{
						myEditRow.Focus();
					}
					else
					{
						OnEditEscape();
					}
				}
				cancelHeaderMouseDown = true;
			}
		}
		else if (myEditRow.State == EditState.NewChanged)
		{
			if (myEditRow.FieldValidate(false))
			{
				CopyEditRowToEntry(myEditRow, myNewEntry);

				UndoBuffer.Get.Execute(new AddAlertAction(this, myNewEntry));
				UpdateHeaderCheckBoxes();

				myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
				myEditRow.State = EditState.Selected;
				Parent.PerformLayout();
			}
			else
			{
				using (AlertErrorDialog dlg = new AlertErrorDialog())
				{
					dlg.WarningText.Text += myEditRow.ErrorDescription;
					if (dlg.ShowDialog(this) == DialogResult.Retry)
					{
						myEditRow.Focus();
					}
					else
					{
						OnEditEscape();
					}
				}
				cancelHeaderMouseDown = true;

			}
		} 
		else if (myEditRow.State == EditState.Invalid)
		{
			// A row already marked invalid is not validated again; the dialog shows its stored
			// error.
			using (AlertErrorDialog dlg = new AlertErrorDialog())
			{
				dlg.WarningText.Text += myEditRow.ErrorDescription;
				if (dlg.ShowDialog(this) == DialogResult.Retry)
				{
					myEditRow.Focus();
				}
				else
				{
					OnEditEscape();
				}
			}
			cancelHeaderMouseDown = true;
		}
		else if (myEditRow.State == EditState.NewInvalid)
		{
			using (AlertErrorDialog dlg = new AlertErrorDialog())
			{
				dlg.WarningText.Text += myEditRow.ErrorDescription;
				if (dlg.ShowDialog(this) == DialogResult.Retry)
				{
					myEditRow.Focus();
				}
				else
				{
					OnEditEscape();
				}
			}
			cancelHeaderMouseDown = true;
		}

		// Reached when nothing was invalid; the New and Selected states close the editor without
		// saving.
		if (!cancelHeaderMouseDown)
		{
			myEditRow.Visible = false;
			myInEditing = false;
			return true;
		}

		return false;
	}
	//--------------------------------------------------------
	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);

		// A click first settles the open edit; a failed validation returns early, so the click
		// selects nothing.
		if (myEditRow.State == EditState.Changed)
		{
			if (myEditRow.FieldValidate(false)) 
			{
				AlertEntry ent;

				ent = AlertsManager.Instance.CreateAlertEntry(myAlerts);
				CopyEditRowToEntry(myEditRow, ent);

				// On the new-entry row there is no alert to replace, so the edit is discarded
				// instead.
				if (myCurrentRow >= 0 && myCurrentRow < myAlerts.Count)
				{
					UndoBuffer.Get.Execute(new ChangeAlertAction(
						this, myAlerts[myCurrentRow], ent));
				}
				else
				{
					OnEditEscape();
				}

				UpdateHeaderCheckBoxes();

				myEditRow.State = EditState.Selected;
			} 
			else 
			{
				using (AlertErrorDialog dlg = new AlertErrorDialog())
				{
					dlg.WarningText.Text += myEditRow.ErrorDescription;
					if (dlg.ShowDialog(this) == DialogResult.Retry) 
					{
						myEditRow.Focus();
					} 
					else 
					{
						OnEditEscape();
					}
				}
				return;
			}
		} 
		else if (myEditRow.State == EditState.NewChanged) 
		{
			if (myEditRow.FieldValidate(false)) 
			{
				CopyEditRowToEntry(myEditRow, myNewEntry);

				UndoBuffer.Get.Execute(new AddAlertAction(this, myNewEntry));
				UpdateHeaderCheckBoxes();

				myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
				myEditRow.State = EditState.Selected;
				Parent.PerformLayout();
			} 
			else 
			{
				using (AlertErrorDialog dlg = new AlertErrorDialog())
				{
					dlg.WarningText.Text += myEditRow.ErrorDescription;
					if (dlg.ShowDialog(this) == DialogResult.Retry) 
					{
						myEditRow.Focus();
					} 
					else 
					{
						OnEditEscape();
					}
				}
				return;
			}
		} 
		else if (myEditRow.State == EditState.Invalid)
		{
			using (AlertErrorDialog dlg = new AlertErrorDialog())
			{
				dlg.WarningText.Text += myEditRow.ErrorDescription;
				if (dlg.ShowDialog(this) == DialogResult.Retry) 
				{
					myEditRow.Focus();
				} 
				else 
				{
					OnEditEscape();
				}
			}
			return;
		}
		else if (myEditRow.State == EditState.NewInvalid)
		{
			using (AlertErrorDialog dlg = new AlertErrorDialog())
			{
				dlg.WarningText.Text += myEditRow.ErrorDescription;
				if (dlg.ShowDialog(this) == DialogResult.Retry) 
				{
					myEditRow.Focus();
				} 
				else 
				{
					OnEditEscape();
				}
			}
			return;
		}

		// The editor closes and the grid takes focus before the click itself is handled.
		myEditRow.Visible = false;
		myInEditing = false;

		Focus();

		myMouseDownEntry = null;

		// A left press on an enable box only marks the entry, and OnMouseUp does the toggle. Any
		// other press records the entry and button for OnMouseUp to compare.
		if ((e.Button == MouseButtons.Left) && ChkEnabledHitTest(e.X, e.Y))
		{
			myActiveEntry = CalcEntryFromY(e.Y);
			if (myActiveEntry != null)
				RefreshRow(myActiveEntry);
		}
		else
		{
			if (myActiveEntry != null)
				RefreshRow(myActiveEntry);
			myMouseDownEntry = CalcEntryFromY(e.Y);
			myActiveEntry = null;
			myMouseButton = e.Button;
		}
	}
	//--------------------------------------------------------
	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);

		// Past the new-entry row, row is -1 and ent is null.
		int row = CalcRowFromY(e.Y);
		AlertEntry ent = CalcEntryFromY(e.Y);

		// Toggles only if the release is over the row whose box was pressed, though not
		// necessarily over the box itself.
		if (e.Button == MouseButtons.Left && myActiveEntry != null)
		{
			if (myActiveEntry == ent) 
			{
				UndoBuffer.Get.Execute(new ToggleAlertAction(this, myActiveEntry));
			}
			myActiveEntry = null;
			RefreshRow(row);
		} 
		else if (ent != myMouseDownEntry || (myMouseButton != e.Button) || row < 0)
		{
			// The release did not match the press in entry or button, so the gesture is dropped
			// without changing the selection.
			myMouseDownEntry = null;
			myMouseButton = MouseButtons.None;
			return;
		} 
		else
		{
			myMouseButton = MouseButtons.None;

			// A right click on the new-entry row shows only the common items, requested with true.
			if ((ent == null || ent == myNewEntry) && (e.Button == MouseButtons.Right) 
				&& myPopupMenuItemsDelegate != null)
			{
				if (myPopupMenuItemsDelegate != null)
				{
					ContextMenu menu = new ContextMenu(myPopupMenuItemsDelegate(true));
					if (menu != null) menu.Show(this, new Point(e.X, e.Y));
				}
				return;
			}

			if (e.Button == MouseButtons.Right) 
			{
				if (myPopupMenuItemsDelegate != null)
				{
					// A right click on an alert first selects its row. The menu then holds the
					// grid-specific items, a separator only if there are any, and the common
					// items.
					SetCurrentRow(myAlerts.IndexOf(myMouseDownEntry));

					ArrayList menu_item_list = new ArrayList();
					menu_item_list.AddRange(GetSpecificMenuItems(myMouseDownEntry));
					if (menu_item_list.Count != 0) 
					{
						menu_item_list.Add(new MenuItem("-"));
					}
					menu_item_list.AddRange(myPopupMenuItemsDelegate(false));
					ContextMenu menu = new ContextMenu((MenuItem[]) menu_item_list.ToArray(
					typeof(MenuItem)));
					if (menu != null) 
					{
						menu.Show(this, new Point(e.X, e.Y));
						return;
					}
				}
				myMouseDownEntry = null;
				return;
			}

			// A left click on the row already selected opens the editor; a click on another row
			// only selects it, so editing takes a second click.
			if (row == myCurrentRow) 
			{
				if (row == myAlerts.Count) 
				{
					// An AlertTimeEntry behind the new-entry row is created again before editing.
					if (myNewEntry is AlertTimeEntry) 
					{
						myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
						ent = myNewEntry;
					}
					CopyEntryToEditRow(ent, myEditRow);
					myEditRow.State = EditState.New;
				} 
				else 
				{
					CopyEntryToEditRow(ent, myEditRow);
					myEditRow.State = EditState.Selected;
				}
				myEditRow.Visible = true;
				// CalcRowTop handles myNewEntry as well as entries in the collection.
				myEditRow.Top = CalcRowTop(ent);
				if (myEditRow.State == EditState.New) 
				{
					myEditRow.ActiveControl = myEditRow.DefaultSelectableControl;
					myEditRow.DefaultSelectableControl.Focus();
				} 
				else 
				{
					// For an existing alert, focus goes to the editor cell under the click, in
					// editor coordinates, or to the default control if that cell cannot take
					// focus.
					Control ctrl = myEditRow.GetChildAtPoint(new Point(e.X, e.Y-myEditRow.Top));
					if ((ctrl != null) && ctrl.CanSelect)
					{
						myEditRow.ActiveControl = ctrl;
						ctrl.Focus();
					}
					else
					{
						myEditRow.ActiveControl = myEditRow.DefaultSelectableControl;
						myEditRow.DefaultSelectableControl.Focus();
					}
				}
				// If the editor would reach past the bottom edge, the grid scrolls one row and the
				// editor moves up with it.
				if (Height - myEditRow.Top < myRowHeight) 
				{		
					++myTopRow; myEditRow.Top -= myRowHeight;
				}
				myInEditing = true;
			} 
			else 
			{
				myCurrentRow = row;
			}
		}

		Refresh();
	}

	//--------------------------------------------------------
	private bool ChkEnabledHitTest(int x, int y)
	{
		// No hit while the editor has no height; the loop never reaches the new-entry row.
		if ((myAlerts == null) || (myEditRow.Height == 0)) return false;

		Point pt = new Point(x, y);

		int i;
		// Starts at the row under y, whose top is at or above y, so that row's box is tested. The
		// next row's top exceeds y, so at most one row is ever tested.
		for (i=myTopRow+y/myRowHeight; (i-myTopRow) < Height/myRowHeight + 1 && i < myAlerts.Count; ++i) 
		{
			if ((i-myTopRow)*myRowHeight > y)
				return false;
			else if (CalcEnableRect((i-myTopRow)*myRowHeight).Contains(pt))
				return true;
		}

		return false;
	}

	//--------------------------------------------------------
	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove (e);

		// Tracks the hovered enable box and repaints only when the hovered entry changes.
		if (ChkEnabledHitTest(e.X, e.Y))
		{
			AlertEntry ent = CalcEntryFromY(e.Y);
			if ((ent != null) && (myHoverEntry != ent)) 
			{
				myHoverEntry = ent;
				Refresh();
			}
		} 
		else 
		{
			if (myHoverEntry != null) 
			{
				myHoverEntry = null;
				Refresh();
			}

			AlertEntry currEntry = CalcEntryFromY(e.Y);

			string toolTipString = "";
			// Price and condition alerts whose status is not StatusOk get their status description
			// as tooltip; any other row clears it.
			if ((currEntry is AlertPriceEntry) 
				&& (((AlertPriceEntry)currEntry).StatusCode != StatusCode.StatusOk))
			{
				toolTipString = ((AlertPriceEntry)currEntry).StatusDescription.ToString();
			}
			else
				if ((currEntry is AlertConditionEntry) 
				&& (((AlertConditionEntry)currEntry).StatusCode != StatusCode.StatusOk))
			{
				toolTipString = ((AlertConditionEntry)currEntry).StatusDescription.ToString();
			}

			// The tooltip belongs to the fourth ancestor, which is cast to AlertsForm; it is set
			// only when the text changes.
			if ((Parent != null) && (Parent.Parent != null) 
				&& (Parent.Parent.Parent != null) && (Parent.Parent.Parent.Parent != null))
			{
				ToolTip toolTipWindow = ((AlertsForm)Parent.Parent.Parent.Parent).AlertsToolTip;

				if (toolTipWindow.GetToolTip(this) != toolTipString) 
				{
					toolTipWindow.SetToolTip(this, toolTipString);
				}
			}

		}
			
	}
	//--------------------------------------------------------
	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave (e);
		// Leaving the control drops any pending enable-box press, so a release outside never
		// toggles.
		myActiveEntry = null;
		myHoverEntry = null;
		Refresh();
	}
	//--------------------------------------------------------
	private AlertEntry CalcEntryFromY(int Y)
	{
		// Maps y to an entry. For example, y 35, row height 10 and top 2 give index 5, which is
		// myNewEntry with 5 alerts and null beyond that.
		int i = Y/myRowHeight + myTopRow;

		if (i < 0 || i > myAlerts.Count) return null;
		if (i == myAlerts.Count) return myNewEntry;
		else return myAlerts[i];
	}
	//--------------------------------------------------------
	private int CalcRowFromY(int Y)
	{
		// Same index as CalcEntryFromY, but -1 instead of null past the new-entry row.
		int i = Y/myRowHeight + myTopRow;

		if (i < 0 || i > myAlerts.Count) return -1;
		return i;
	}
	//--------------------------------------------------------
	private int CalcRowTop(AlertEntry ent)
	{
		int r;
		// myNewEntry sits at index Count; any other entry must be in the collection, which
		// Param.Check asserts.
		if (ent == myNewEntry) r = myAlerts.Count;
		else r = myAlerts.IndexOf(ent);
		Param.Check(r >= 0);
		return (r - myTopRow)*myRowHeight;
	}
	//--------------------------------------------------------
	protected virtual void CopyEntryToEditRow(AlertEntry ent, GridRowEditor row)
	{
	}
	/// <summary>
	/// Both copy hooks are empty here, so without overrides the editor shows nothing and a commit
	/// copies nothing into the entry.
	/// </summary>
	protected virtual void CopyEditRowToEntry(GridRowEditor row, AlertEntry ent)
	{
	}

	//--------------------------------------------------------
	public void OnAlertUpdated(AlertEntry entry)
	{
		// Called through AlertUpdatedEvent; only that entry's row is repainted.
		InvalidateRow(entry);
	}

	//--------------------------------------------------------
	private void OnEditEnter()
	{
		// Enter forces acceptance, so an untouched new row is saved too. If the editor closes, the
		// selection moves down one row: after adding at index 5 the count becomes 6, and the
		// selection lands on the new-entry row at 6.
		CommitChanges(true);
		if (!myInEditing) SetCurrentRow(myCurrentRow+1);
	}

	//--------------------------------------------------------
	private void CommitChanges() { CommitChanges(false); }
	//--------------------------------------------------------
	private void CommitChanges(bool forcedAccept)
	{
		// Valid Changed and New rows are saved; invalid ones are marked and keep the editor open.
		// Rows already marked invalid are validated again but always stay open. Selected, and New
		// when neither changed nor forced, close without saving.
		if (!myInEditing) return;

		switch (myEditRow.State)
		{
			case EditState.Changed:
			{
				if (myEditRow.FieldValidate(forcedAccept))
				{
					// The edit goes into a new entry that takes the old one's index, so undo can
					// put the original object back.
					AlertEntry entry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
					CopyEditRowToEntry(myEditRow, entry);

					UndoBuffer.Get.Execute(new ChangeAlertAction(
						this, myAlerts[myCurrentRow], entry));
					UpdateHeaderCheckBoxes();

					myEditRow.State = EditState.Selected;
				} 
				else 
				{
					myEditRow.State = EditState.Invalid;
					return;
				}
			} break;

			case EditState.Invalid:
			{
				// The result is ignored; this state always keeps the editor open.
				myEditRow.FieldValidate(forcedAccept);
				return;
			}

			case EditState.New:
			case EditState.NewChanged:
			{
				// An untouched New row is saved only when Enter forces it; otherwise the editor
				// closes and the new-entry row stays empty.
				if (forcedAccept || (myEditRow.State == EditState.NewChanged)) 
				{
					if (myEditRow.FieldValidate(forcedAccept))
					{
						CopyEditRowToEntry(myEditRow, myNewEntry);

						UndoBuffer.Get.Execute(new AddAlertAction(this, myNewEntry));
						UpdateHeaderCheckBoxes();

						// The saved object now lives in the collection, so a fresh one backs the
						// trailing row; the parent is laid out because the row count grew.
						myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
						myEditRow.State = EditState.Selected;
						Parent.PerformLayout();
					} 
					else 
					{
						myEditRow.State = EditState.NewInvalid;
						return;
					}
				}
			} break;

			case EditState.NewInvalid:
			{
				myEditRow.FieldValidate(forcedAccept);
				return;
			}
		} //switch

		// Reached only after a save or with nothing to save.
		myEditRow.Visible = false;
		myInEditing = false;

		Focus();
		Invalidate();
	}


	//--------------------------------------------------------
	private void OnEditEscape()
	{
		// Abandoning a new row replaces myNewEntry, so its partial values are not shown again.
		if (myEditRow.State == EditState.New || myEditRow.State == EditState.NewChanged || myEditRow.State == EditState.NewInvalid)
		{
			myNewEntry = AlertsManager.Instance.CreateAlertEntry(myAlerts);
		}
		// Selected makes later mouse and header checks treat the editor as settled.
		myEditRow.State = EditState.Selected;
		myEditRow.Visible = false;
		myInEditing = false;
		Invalidate();
		Focus();
	}
	//--------------------------------------------------------
	private void OnEditTab(bool shifted)
	{
		// Skips disabled and unselectable controls in column order; when none is left it goes back
		// to the default control.
		HeaderItem[] columns = myHeader.LeafColumns;
		Control nextctrl = myEditRow.GetNextControl(columns, myEditRow.ActiveControl, shifted);
		while ((nextctrl != null) && (!nextctrl.Enabled || !nextctrl.CanSelect))
			nextctrl = myEditRow.GetNextControl(columns, nextctrl, shifted);

		if (nextctrl != null)
		{
			myEditRow.ActiveControl = nextctrl;
			nextctrl.Focus();
		} 
		else 
		{
			myEditRow.ActiveControl = myEditRow.DefaultSelectableControl;
			myEditRow.DefaultSelectableControl.Focus();
		}

	}

	//--------------------------------------------------------
	private void EnsureEditRowVisible()
	{
		// Scrolls only as far as needed. For example, with 10 visible rows, top 0 and current row
		// 12, 12 > 0 + 10 - 1, so the top becomes 12 - 10 + 1 = 3 and row 12 is the last visible
		// row.
		if (myCurrentRow < myTopRow) SetTopRow(myCurrentRow);
		else if (myCurrentRow > myTopRow + Height/myRowHeight - 1) 
			SetTopRow(myCurrentRow - Height/myRowHeight + 1);

		if (myInEditing) myEditRow.Top = (myCurrentRow - myTopRow)*myRowHeight;
	}
	//--------------------------------------------------------
	private bool OnEditLeft()
	{
		// Left and Right in the editor move between cells like Shift+Tab and Tab, after making
		// sure the row is on screen.
		EnsureEditRowVisible();
		OnEditTab(true);
		return true;
	}
	//--------------------------------------------------------
	private bool OnEditRight()
	{
		EnsureEditRowVisible();
		OnEditTab(false);
		return true;
	}
	//--------------------------------------------------------
	private bool OnEditDelete()
	{
		if (myCurrentRow < myAlerts.Count) 
		{
			// Reads the entry before OnEditEscape closes the editor, then removes it through the
			// undo buffer; on the new-entry row nothing is removed.
			AlertEntry ent = myAlerts[myCurrentRow];
			OnEditEscape();
			UndoBuffer.Get.Execute(new RemoveAlertAction(this, ent));

			UpdateHeaderCheckBoxes();
			Parent.PerformLayout();
			Focus();
		}
		return true;
	}
	//--------------------------------------------------------
	protected override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);
		// One wheel notch is 120 units, with positive meaning up, so Delta -240 scrolls down 2
		// rows; smaller deltas round to 0 and do not scroll.
		int delta = -e.Delta/120;

		SetTopRow(myTopRow + delta);

		// A synthetic move updates hover and tooltip for the row now under the cursor.
		OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 
			PointToClient(Control.MousePosition).X, 
			PointToClient(Control.MousePosition).Y, 0));
		
	}
	//--------------------------------------------------------
	protected override bool IsInputKey(Keys k)
	{
		// These keys would otherwise move focus; declaring them input keys delivers them to
		// OnKeyDown.
		return base.IsInputKey(k) || k == Keys.Up || k == Keys.Down || k == Keys.PageUp
			|| k == Keys.PageDown || k == Keys.Home || k == Keys.End || k == Keys.Insert
			|| k == Keys.Delete || k == Keys.Left || k == Keys.Right;
	}
	//--------------------------------------------------------
	protected override void OnLostFocus(EventArgs e)
	{
		base.OnLostFocus (e);
		// Focus changes the current row colour, so the grid repaints.
		Invalidate();
	}
	//--------------------------------------------------------
	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus (e);
		Refresh();
	}
	//--------------------------------------------------------
	protected override void OnKeyPress(KeyPressEventArgs e)
	{
		base.OnKeyPress(e);

		// Typing a letter or digit opens the editor on the current row and passes it the character
		// in upper case.
		if (!myInEditing && char.IsLetterOrDigit(e.KeyChar))
		{
			EditEntry();
			myEditRow.PassAlphaNumeric(e.KeyChar.ToString().ToUpper());
			e.Handled = true;
		}
	}
	//--------------------------------------------------------
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);

		// Keys are ignored between a mouse press and its release.
		if (myMouseButton != MouseButtons.None) return;

		// Left and Right are consumed with no action outside the editor.
		if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) e.Handled = true;
		if (e.KeyCode == Keys.Home) 
		{ 
			SetCurrentRow(0); 
			e.Handled = true;
		}
		if (e.KeyCode == Keys.Down) 
		{ 
			// SetCurrentRow clamps, so Down on the new-entry row and Up on row 0 change nothing.
			SetCurrentRow(myCurrentRow+1); 
			e.Handled = true;
		}
		if (e.KeyCode == Keys.Up) 
		{ 
			SetCurrentRow(myCurrentRow-1); 
			e.Handled = true;
		}
		if (e.KeyCode == Keys.PageDown && !e.Control) 
		{ 
			// Pages by the number of whole visible rows; Ctrl+PageUp and Ctrl+PageDown are not
			// handled here.
			SetCurrentRow(myCurrentRow + Height/myRowHeight); 
			e.Handled = true;
		}
		if (e.KeyCode == Keys.PageUp && !e.Control) 
		{ 
			SetCurrentRow(myCurrentRow - Height/myRowHeight); 
			e.Handled = true;
		}
		if (e.KeyCode == Keys.End) 
		{ 
			SetCurrentRow(myAlerts.Count); 
			e.Handled = true;
		}
		if (e.KeyCode == Keys.Insert) 
		{ 
			InsertEntry(); 
			e.Handled = true;
		}

		if (e.KeyCode == Keys.Delete)
		{ 
			ClearOrDeleteEntry(); 
			e.Handled = true;
		}

		if (e.KeyCode == Keys.Enter)
		{ 
			EditEntry(); 
			e.Handled = true; 
		}

		// Refreshes hover and tooltip, since the rows under the cursor may have scrolled.
		OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 
			PointToClient(Control.MousePosition).X, 
			PointToClient(Control.MousePosition).Y, 0));
	}
	//--------------------------------------------------------
	protected override bool ProcessCmdKey(ref Message msg,Keys keyData)
	{
		// F2 is always consumed here, and it starts editing only when no mouse button is pending.
		if (keyData == Keys.F2) 
		{
			if (myMouseButton == MouseButtons.None) 
			{
				EditEntry();
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 
					PointToClient(Control.MousePosition).X, 
					PointToClient(Control.MousePosition).Y, 0));
			}
			return true;
		}
		else return base.ProcessCmdKey(ref msg,keyData);
	} 

	//--------------------------------------------------------
	protected virtual MenuItem[] GetSpecificMenuItems(AlertEntry ent)
	{
		// No grid-specific items by default, so the right-click menu shows only the common items
		// and no separator.
		return new MenuItem[]{};
	}

	//--------------------------------------------------------
	protected void ConnectEditRowDelegates()
	{
		// Must be called after myEditRow is set; the editor's Enter, Escape, Tab, Left, Right and
		// Delete keys then drive the handlers in this class.
		Param.NotNull(myEditRow);
		myEditRow.EnterPressed = new VoidFunction(OnEditEnter);
		myEditRow.EscapePressed = new VoidFunction(OnEditEscape);
		myEditRow.TabPressed = new VoidFunctionBool(OnEditTab);
		myEditRow.LeftPressed = new BoolFunction(OnEditLeft);
		myEditRow.RightPressed = new BoolFunction(OnEditRight);
		myEditRow.DeletePressed = new BoolFunction(OnEditDelete);
	}


	#region Undo Classes

	/// <summary>
	/// Adds myEntry through AlertsManager and subscribes it for row updates.
	/// </summary>
	[Serializable]
	private class AddAlertAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly()] private AlertsGrid myGrid;
		private AlertEntry myEntry;

		public AddAlertAction(AlertsGrid grid, AlertEntry ent) 
		{ myEntry = ent; myGrid = grid; }

		public override String GetActionName() { return "Add " + myGrid.AlertsType + " Alert"; }
		
		protected override bool Do()
		{
			AlertsManager.Instance.AddAlertEntry(myEntry);

			myEntry.AlertUpdatedEvent += new AlertUpdated(myGrid.OnAlertUpdated);

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			myGrid.Invalidate();
			return true;
		}
		protected override void Undo()
		{
			myGrid.CancelEditing();

			// Undo takes the entry at the last index of the collection instead of looking up
			// myEntry.
			AlertEntry oldEnt = myGrid.AlertsCollection[myGrid.AlertsCollection.Count-1];
			oldEnt.AlertUpdatedEvent -= new AlertUpdated(myGrid.OnAlertUpdated);
			AlertsManager.Instance.RemoveAlertEntry(oldEnt);

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			myGrid.Invalidate();
		}
		/// <summary>
		/// Redo closes any open edit, then repeats Do.
		/// </summary>
		protected override void Redo() { myGrid.CancelEditing(); Do(); }
	}

	//==========================================================
	[Serializable]
	private class RemoveAlertAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly()] private AlertsGrid myGrid;
		private AlertEntry myEntry;
		private int myPos;

		public RemoveAlertAction(AlertsGrid grid, AlertEntry ent) 
		{
			myEntry = ent; myGrid = grid;
			// The position is fixed at construction: Do removes whatever entry sits at that index,
			// and Undo puts myEntry back there.
			myPos = myGrid.AlertsCollection.IndexOf(myEntry);
			Param.Check(myPos >= 0);
		}

		public override String GetActionName() { return "Remove " + myGrid.AlertsType + " Alert"; }
		protected override bool Do()
		{
			if (myPos >= 0) 
			{
				AlertEntry newEnt = myGrid.AlertsCollection[myPos];
				// The handler is detached before removal, so the removed entry no longer repaints
				// a row.
				newEnt.AlertUpdatedEvent -= new AlertUpdated(myGrid.OnAlertUpdated);

				AlertsManager.Instance.RemoveAlertEntry(newEnt);

				myGrid.ClearSortingMarks();
				myGrid.UpdateHeaderCheckBoxes();
				myGrid.Invalidate();
				return true;
			}
			return false;
		}
		protected override void Undo()
		{
			myGrid.CancelEditing();

			AlertsManager.Instance.AddAlertEntry(myEntry, myPos);

			myEntry.AlertUpdatedEvent += new AlertUpdated(myGrid.OnAlertUpdated);

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			myGrid.Invalidate();
		}
		protected override void Redo() 
		{ myGrid.CancelEditing(); Do(); }
	}

	//--------------------------------------------------------
	[Serializable]
	private class ClearAlertAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly()] private AlertsGrid myGrid;
		private AlertEntry myEntry;
		private int myPos;

		public ClearAlertAction(AlertsGrid grid, AlertEntry ent) 
		{
			myEntry = ent; myGrid = grid;
			// Keeps the row but swaps the alert for a placeholder at the same index; Undo swaps
			// the original back.
			myPos = myGrid.AlertsCollection.IndexOf(myEntry);
			Param.Check(myPos >= 0);
		}

		public override String GetActionName() { return "Clear " + myGrid.AlertsType + " Alert"; }
		protected override bool Do()
		{
			if (myPos >= 0) 
			{
				AlertEntry newEnt = myGrid.AlertsCollection[myPos];
				newEnt.AlertUpdatedEvent -= new AlertUpdated(myGrid.OnAlertUpdated);
				AlertsManager.Instance.RemoveAlertEntry(newEnt);

				// The placeholder is subscribed too, so Undo can detach it like any other entry.
				newEnt = AlertsManager.Instance.CreateAlertEntry(myGrid.AlertsCollection);
				newEnt.IsPlaceholder = true;
				AlertsManager.Instance.AddAlertEntry(newEnt, myPos);

				newEnt.AlertUpdatedEvent += new AlertUpdated(myGrid.OnAlertUpdated);

				myGrid.ClearSortingMarks();
				myGrid.UpdateHeaderCheckBoxes();
				myGrid.Invalidate();
				return true;
			}
			return false;
		}
		protected override void Undo()
		{
			myGrid.CancelEditing();

			AlertEntry newEnt = myGrid.AlertsCollection[myPos];
			newEnt.AlertUpdatedEvent -= new AlertUpdated(myGrid.OnAlertUpdated);
			AlertsManager.Instance.RemoveAlertEntry(newEnt);
			AlertsManager.Instance.AddAlertEntry(myEntry, myPos);

			myEntry.AlertUpdatedEvent += new AlertUpdated(myGrid.OnAlertUpdated);

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			myGrid.Invalidate();
		}
		protected override void Redo() 
		{ myGrid.CancelEditing(); Do(); }
	}

	//--------------------------------------------------------
	[Serializable]
	private class ChangeAlertAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly()] private AlertsGrid myGrid;
		private AlertEntry myOldEntry, myNewEntry;
		private int myPos;

		public ChangeAlertAction(AlertsGrid grid, AlertEntry oldEnt, AlertEntry newEnt) 
		{
			myOldEntry = oldEnt; myNewEntry = newEnt; myGrid = grid;
			// Both entries are kept: Do puts myNewEntry at myPos, and Undo puts myOldEntry back
			// there.
			myPos = myGrid.AlertsCollection.IndexOf(myOldEntry);
			Param.Check(myPos >= 0);
		}

		public override String GetActionName() { return "Change " + myGrid.AlertsType + " Alert"; }
		

		protected override bool Do()
		{
			AlertEntry oldEnt = myGrid.AlertsCollection[myPos];
			// In Do, the handler is detached from the replaced entry only when it is an
			// AlertPriceEntry; Undo detaches unconditionally.
			if (oldEnt is AlertPriceEntry)
				oldEnt.AlertUpdatedEvent -= new AlertUpdated(myGrid.OnAlertUpdated);

			AlertsManager.Instance.RemoveAlertEntry(oldEnt);
			AlertsManager.Instance.AddAlertEntry(myNewEntry, myPos);

			myNewEntry.AlertUpdatedEvent += new AlertUpdated(myGrid.OnAlertUpdated);

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			myGrid.Invalidate();
			return true;
		}
		protected override void Undo()
		{
			myGrid.CancelEditing();

			AlertEntry oldEnt = myGrid.AlertsCollection[myPos];
			oldEnt.AlertUpdatedEvent -= new AlertUpdated(myGrid.OnAlertUpdated);

			AlertsManager.Instance.RemoveAlertEntry(oldEnt);
			AlertsManager.Instance.AddAlertEntry(myOldEntry, myPos);

			myOldEntry.AlertUpdatedEvent += new AlertUpdated(myGrid.OnAlertUpdated);

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			myGrid.Invalidate();
		}
		protected override void Redo() { myGrid.CancelEditing(); Do(); }
	}

	//--------------------------------------------------------
	[Serializable]
	private class ToggleAlertAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly()] private AlertsGrid myGrid;
		private int myPos;

		public ToggleAlertAction(AlertsGrid grid, AlertEntry ent)
		{
			myGrid = grid;
			// Stores only the index; Do and Undo both flip Enabled on the entry at that index, so
			// they perform the same operation.
			myPos = grid.AlertsCollection.IndexOf(ent);
			Param.Check(myPos >= 0);
		}

		public override String GetActionName()  { return "Toggle " + myGrid.AlertsType + " Alert"; }

		protected override bool Do()
		{
			AlertEntry newEnt = myGrid.AlertsCollection[myPos];
			newEnt.Enabled = !newEnt.Enabled;

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			// Refresh paints immediately, so the check box change shows at once.
			myGrid.Refresh();
			return true;
		}
		protected override void Undo()
		{
			myGrid.CancelEditing();

			AlertEntry newEnt = myGrid.AlertsCollection[myPos];
			newEnt.Enabled = !newEnt.Enabled;

			myGrid.ClearSortingMarks();
			myGrid.UpdateHeaderCheckBoxes();
			myGrid.Refresh();
		}
		protected override void Redo() { myGrid.CancelEditing(); Do(); }
	}

	//--------------------------------------------------------
	[Serializable]
	private class InsertEmptyRowAboveAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly()] private AlertsGrid myGrid;
		private int myPos;

		public InsertEmptyRowAboveAction(AlertsGrid grid, AlertEntry ent)
		{
			myGrid = grid;
			// Do inserts a placeholder at the entry's index, pushing the entry down one row, and
			// Undo removes whatever sits at that index; the placeholder is not subscribed to
			// AlertUpdatedEvent.
			myPos = myGrid.AlertsCollection.IndexOf(ent);
			Param.Check(myPos >= 0);
		}

		public override String GetActionName() { return "Insert Empty Alert Row"; }
		protected override bool Do()
		{
			if (myPos >= 0)
			{
				AlertEntry newEnt = AlertsManager.Instance.CreateAlertEntry(myGrid.AlertsCollection);
				newEnt.IsPlaceholder = true;
				AlertsManager.Instance.AddAlertEntry(newEnt, myPos);

				myGrid.ClearSortingMarks();
				myGrid.Invalidate();
				return true;
			}
			return false;
		}
		protected override void Undo()
		{
			myGrid.CancelEditing();
			AlertsManager.Instance.RemoveAlertEntry(myGrid.AlertsCollection[myPos]);

			myGrid.ClearSortingMarks();
			myGrid.Invalidate();
		}
		protected override void Redo() { myGrid.CancelEditing(); Do(); }
	}

	//--------------------------------------------------------
	[Serializable]
	private class InsertEmptyRowBelowAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly()] private AlertsGrid myGrid;
		private int myPos;

		public InsertEmptyRowBelowAction(AlertsGrid grid, AlertEntry ent)
		{
			myGrid = grid;
			// One past the entry's index; for the last alert this equals Count, an insert at the
			// end, which the check allows.
			myPos = myGrid.AlertsCollection.IndexOf(ent)+1;
			Param.Check(myPos >= 0 && myPos <= myGrid.AlertsCollection.Count);
		}

		public override String GetActionName() { return "Insert Empty Alert Row"; }
		protected override bool Do()
		{
			if (myPos >= 0 && myPos <= myGrid.AlertsCollection.Count)
			{
				AlertEntry newEnt = AlertsManager.Instance.CreateAlertEntry(myGrid.AlertsCollection);
				newEnt.IsPlaceholder = true;
				AlertsManager.Instance.AddAlertEntry(newEnt, myPos);

				myGrid.ClearSortingMarks();
				myGrid.Invalidate();
				return true;
			}
			return false;
		}
		protected override void Undo()
		{
			myGrid.CancelEditing();
			AlertsManager.Instance.RemoveAlertEntry(myGrid.AlertsCollection[myPos]);

			myGrid.ClearSortingMarks();
			myGrid.Invalidate();
		}
		protected override void Redo() { myGrid.CancelEditing(); Do(); }
	}

	#endregion Undo Classes
}

}
