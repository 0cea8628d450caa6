using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace LorleZo
{
	/// <summary>
	/// Toolbars are kept in an ordered list of lines, which are rows when docked top or bottom and
	/// columns when docked left or right. Each line's bounds are laid out from the one before it,
	/// and the rebar's thickness follows the last line.
	/// </summary>
	public class Rebar : Control, IToolbarContainer
	{
		private static Color RebarBackColor = SystemColors.Control;
		private static Color ToolbarBackColor = SystemColors.Control;
		private static Color BeforeLineColor = SystemColors.ControlLightLight;
		private static Color AfterLineColor = SystemColors.ControlDark;

		private const int BEFORE_LINE_SPACING = 1;
		private const int AFTER_LINE_SPACING = 1;

		private bool myUpdatingRebarSize;
		private IRebarContainer myRebarContainer;
		private ToolbarLineCollection myLines = new ToolbarLineCollection();

		/// <summary>
		/// This is the saved place of one toolbar: the index of its line, its offset along that
		/// line, and its length. GetAllLocationInfos produces it and Add or Insert reads it back.
		/// </summary>
		[Serializable]
		public class ToolbarLocationInfo
		{
			public int LineNo;
			public int Position;
			public int Length;

			public ToolbarLocationInfo()
			{
				LineNo = Position = Length = 0;
			}

			public ToolbarLocationInfo(int lineNo, int position, int length)
			{
				LineNo = lineNo;
				Position = position;
				Length = length;
			}
		}

		public Rebar()
		{
			// Set the background color of the frame surrounding each toolbar.
			BackColor = RebarBackColor;
		}		

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}

			// Clear runs on the finalizer path as well as on Dispose. It skips re-layout while
			// Disposing is set.
			Clear();

			base.Dispose(disposing);
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			// Painting is skipped during disposal, because the lines may already be cleared.
			if(Disposing)
			{
				return;
			}

			base.OnPaint(e);
			drawAll(e.Graphics);
		}

		private void drawAll(Graphics g)
		{			
			// The brush and pens are created on every paint and released at the end of drawAll.
			// The pen widths equal the line spacing constants, so a separator line fills its gap
			// exactly.
			Brush b = new SolidBrush(BackColor);
			Pen beforeLinePen = new Pen(BeforeLineColor, BEFORE_LINE_SPACING);
			Pen afterLinePen = new Pen(AfterLineColor, AFTER_LINE_SPACING);

			g.FillRectangle(b, ClientRectangle);

			Rectangle bounds;
			foreach (ToolbarLine line in myLines)
			{
				bounds = line.Bounds;
				if (IsVertical)
				{
					LineDrawHelper.drawVLineLeft(g, beforeLinePen,
						bounds.Left, bounds.Top, bounds.Bottom);
					LineDrawHelper.drawVLineRight(g, afterLinePen,
						bounds.Right, bounds.Top, bounds.Bottom);
				}
				else
				{
					LineDrawHelper.drawHLineAbove(g, beforeLinePen,
						bounds.Top, bounds.Left, bounds.Right);
					LineDrawHelper.drawHLineBelow(g, afterLinePen,
						bounds.Bottom, bounds.Left, bounds.Right);
				}
			}
			
			b.Dispose();
			beforeLinePen.Dispose();
			afterLinePen.Dispose();
		}

		
		//
		// Toolbar add/remove methods
		//
		public void Add(Toolbar toolbar)
		{
			toolbar.IsVertical = IsVertical;
			toolbar.ToolbarContainer = this;
			ToolbarLine curLine = myLines.Last;
            // A new line is started when there are no lines yet, or when the last line's trailing
            // free space cannot hold this toolbar.
            bool useNewLine = curLine == null || !curLine.CanFitInTrailingFreeLength(toolbar);
            Add(toolbar, useNewLine);
		}

		public void Add(Toolbar toolbar, bool useNewLine)
		{
			toolbar.IsVertical = IsVertical;
			toolbar.ToolbarContainer = this;

			// The Count check forces a new line on an empty rebar even when useNewLine is false,
			// so myLines.Last is never null below.
			if (useNewLine || myLines.Count == 0)
			{
				AddNewLine();
			}
			myLines.Last.Add(toolbar);

			// The lines are aligned before the toolbar is parented, so the toolbar already has its
			// bounds when it becomes a child control.
			AlignLines(true);
			UpdateRebarSize();

			toolbar.Parent = this;

			toolbar.DisplayStyleChanged += Toolbar_DisplayStyleChanged;

			toolbar.BackColor = ToolbarBackColor;
		}

		/// <summary>
		/// Simply calls Insert below with data from the locationInfo structure
		/// </summary>
		public void Add(Toolbar toolbar, ToolbarLocationInfo locationInfo)
		{
			Insert(locationInfo.LineNo, toolbar, locationInfo.Position, locationInfo.Length);
		}

		public void Insert(int lineNo, Toolbar toolbar, int position, int length)
		{
			toolbar.IsVertical = IsVertical;
			toolbar.ToolbarContainer = this;			
			// An out-of-range line number does not throw. CreateOrGetLine clamps it to the first
			// or last line and appends a line if needed.
			ToolbarLine line = CreateOrGetLine(lineNo);			
			
			toolbar.Length = length;
			line.AddAt(toolbar, position);

			AlignLines(true);
			UpdateRebarSize();

			toolbar.Parent = this;

			toolbar.DisplayStyleChanged += Toolbar_DisplayStyleChanged;

			toolbar.BackColor = ToolbarBackColor;
		}

		public bool Contains(Toolbar toolbar)
		{
			return LineFromToolbar(toolbar) != null;
		}

		public void Replace(Toolbar toReplace, Toolbar replaceWith)
		{
			// If toReplace is not in any line, line is null and the call below throws.
			ToolbarLine line = LineFromToolbar(toReplace);

			toReplace.DisplayStyleChanged -= Toolbar_DisplayStyleChanged;

			toReplace.Parent = null;
			toReplace.ToolbarContainer = null;

			replaceWith.IsVertical = IsVertical;
			replaceWith.ToolbarContainer = this;

			line.Replace(toReplace, replaceWith);

			AlignLines(true);
			UpdateRebarSize();

			replaceWith.Parent = this;

			replaceWith.DisplayStyleChanged += Toolbar_DisplayStyleChanged;
		}

		public void Remove(Toolbar toolbar)
		{
			ToolbarLine curLine = LineFromToolbar(toolbar);
			if (curLine != null)
			{
				toolbar.DisplayStyleChanged -= Toolbar_DisplayStyleChanged;
				toolbar.Parent = null;
				curLine.Remove(toolbar);

				// Reset toolbar and redraw as needed
				toolbar.ToolbarContainer = null;

				// Empty lines are dropped so they leave no gap and no separator lines are drawn
				// for them.
				if (curLine.Count == 0)
				{
					myLines.Remove(curLine);
				}
			}

			// Layout is skipped while disposing, because resizing a control that is being torn
			// down is wasted work.
			if (!Disposing)
			{
				AlignLines(true);
				UpdateRebarSize();
			}
		}

		public void Clear()
		{
			foreach (ToolbarLine line in myLines)
			{
				foreach (Toolbar toolbar in line)
				{
					toolbar.DisplayStyleChanged -= Toolbar_DisplayStyleChanged;
					toolbar.Parent = null;
				}
				line.Clear();
			}
			myLines.Clear();

			if (!Disposing)
			{
				AlignLines(true);
				UpdateRebarSize();
			}
		}
		
		public void DockToolbar(Toolbar toolbar)
		{
			toolbar.Dock = DockStyle.None;
			toolbar.Parent = this;
			toolbar.DisplayStyleChanged += Toolbar_DisplayStyleChanged;

			// The direction change is recorded before IsVertical is overwritten, so the drag can
			// be restarted further down.
			bool hasChangedDirection = (toolbar.IsVertical != IsVertical);
			toolbar.IsVertical = IsVertical;
			toolbar.Size = toolbar.OptimalSize;

			Point ptScreen = toolbar.DesiredDragScreenLocation;
			Point ptClient = PointToClient(ptScreen);

			// Position it in relation to the other toolbars
			int position;
			// The drop point is clamped to the client extent along the line axis. For example, a
			// client X of -30 becomes 0.
			if (IsVertical)
			{
				position = ptClient.Y;
				if (position < 0)
				{
					position = 0;
				}
				if (position > ClientSize.Height)
				{
					position = ClientSize.Height;
				}
			}
			else
			{
				position = ptClient.X;
				if (position < 0)
				{
					position = 0;
				}
				if (position > ClientSize.Width)
				{
					position = ClientSize.Width;
				}
			}

			// Create a new line to contain this toolbar in
			ToolbarLine newLine = new ToolbarLine(IsVertical);

			// Align this line in the parent's rectangle
			newLine.AlignInParentRectangle(ClientRectangle, true, BEFORE_LINE_SPACING);

			// Add the toolbar as well (positioning it next to the appropriate point)
			newLine.AddAt(toolbar, position);

            // Determine if we are to the left/top or right/bottom of this control
			bool isCloserToLeftOrTop;
			// The rebar's bounds are converted to screen coordinates through Parent, so this
			// method needs a parent.
			Point ptScreenMouse = Control.MousePosition;
			Rectangle rcScreen = Parent.RectangleToScreen(Bounds);
			bool isTop = (ptScreenMouse.Y < rcScreen.Top);
			bool isLeft = (ptScreenMouse.X < rcScreen.Left);
			
			// Depending upon if we are going to be vertical now,
			// add it at the front or back.
			isCloserToLeftOrTop = IsVertical ? isLeft : isTop;
			// A mouse above a horizontal rebar, or left of a vertical one, puts the new line
			// first. Otherwise it goes last.
			if (!isCloserToLeftOrTop)
			{
				// We are at the end of this rebar
				myLines.Add(newLine);
			}
			else
			{
				// We are at the front of this rebar
				myLines.Insert(0, newLine);
			}

			AlignLines(true);
			UpdateRebarSize();
            toolbar.ToolbarContainer = this;	
			// Toggling DragActive off and back on restarts the drag in the new orientation.
			if (hasChangedDirection)
			{
				toolbar.DragActive = false;
				toolbar.DragActive = true;
			}	
			toolbar.Invalidate();				
		}

		public IRebarContainer DockingManager
		{
			get
			{
				return myRebarContainer;
			}			
			set
			{				
				myRebarContainer = value;
			}
		}
		#region IToolbarContainer Members

		void IToolbarContainer.DragStarted(Toolbar source)
		{
		}

		void IToolbarContainer.DragMoved(Toolbar source)
		{
			// Any exception during a drag move is swallowed, so a failed move leaves the layout as
			// it was and the drag goes on.
			try
			{
				DragMoved_Internal(source);				
			}
			catch {}
		}
		private void DragMoved_Internal(Toolbar source)
		{
			/* We are responsible for 3 things here:
				* 1. Handling a move within this line.
				* 2. Handling a move to another line within this rebar.
				* 3. Handling a move to another rebar/floating form.
				*/

			// Find the current line
			ToolbarLine orgLine = LineFromToolbar(source);
			
			// Find the line at the current point
			Point clientPt = Control.MousePosition;
			// LineFromScreenPoint returns null when the point is outside the client area. That
			// null means the toolbar is leaving its current line.
			ToolbarLine newLine = LineFromScreenPoint(clientPt);

			// Determine which case we are handling
			bool isMovingWithinLine = (orgLine == newLine);
			bool isMovingToAnotherLine = (orgLine != newLine && newLine != null);
			bool isMovingToNewLine = (newLine == null);

			// Don't break out a toolbar if this is the only one on this line
			bool isOnlyOne = (orgLine.Count == 1);
			/* Determine if we should add a line if we should break out
			 * the toolbar.  Don't do this if:
			 * 1. we are in the original line
			 * 2. There is a pending line we are moving to 
			 * This check gets us into the code that follows. Later, we will check for
			 * the break and if the mouse is in the frame and break out the toolbar
			 * with a new line to the proper orientation
			 */

			Rectangle rcScreen = this.RectangleToScreen(ClientRectangle);
			if ( isMovingToNewLine && !isOnlyOne)
			{
				bool isOverTopOfFrame = (clientPt.Y < rcScreen.Top);
				bool isOverBottomOfFrame = (clientPt.Y > rcScreen.Bottom);
				bool isOverLeftSideOfFrame = (clientPt.X < rcScreen.Left);
				bool isOverRightSideOfFrame = (clientPt.X > rcScreen.Right);

				// The mouse is over the frame when it is still within the rebar's span along the
				// line axis but off its thickness. Off the top or left starts a new first line,
				// and off the bottom or right starts a new last line.
				bool mouseOverFrame = (IsVertical)
					? !isOverTopOfFrame && !isOverBottomOfFrame
					: !isOverLeftSideOfFrame && !isOverRightSideOfFrame;
				if (mouseOverFrame)
				{
					bool isAddToStart = (IsVertical)
						? isOverLeftSideOfFrame
						: isOverTopOfFrame;
					ToolbarLine line = (isAddToStart)
						? this.InsertNewLine(0)
						: AddNewLine();

					isMovingToNewLine = false;
					isMovingToAnotherLine = true;
					newLine = line;
				}
			}

			/* Finally we check here if we are floating and if so we need
			 * to check if we are over this window.  If we are, then set
			 * the three booleans to the proper setting so that we will
			 * move the toolbar within the line.
			 */			
			if(isMovingToNewLine)
			{
				// A 20-pixel margin around the rebar keeps small overshoots from floating the
				// toolbar. They count as moves within the line.
				int extra = 20;
				rcScreen.Inflate(extra, extra);

				if(rcScreen.Contains(clientPt))
				{
					isMovingToNewLine = false;
					isMovingWithinLine = true;
					newLine = orgLine;
				}
			}

			/* Like the above if, if we are not floating and this is the
			 * case, then we need to set the appropriate booleans.
			 */
			if(isMovingToNewLine && myRebarContainer == null)
			{
				isMovingToNewLine = false;
				isMovingWithinLine = true;
				newLine = orgLine;
			}

			// Handle moving within a line
			if (isMovingWithinLine)
			{
				Point curOffset = source.OffsetFromDesiredDragPoint;
				orgLine.MoveBy(source, curOffset.X, curOffset.Y);
			}
			else if (isMovingToAnotherLine)
			{
				// Move the toolbar from this line to the other line				
				orgLine.Remove(source);
				// The toolbar keeps its current along-line position when it changes line.
				newLine.AddAt(source, source.Position);
				if (orgLine.Count == 0)
				{
					myLines.Remove(orgLine);
				}

				AlignLines(true);
				UpdateRebarSize();
			}
			else
			{
				// Move the toolbar to a new rebar
				// Base on the amount of room we have on this line,
				// Call the appropriate startDragChild method with the passed
				// in parameters.	
				orgLine.Remove(source);
				source.Parent = null;
				source.DisplayStyleChanged -= Toolbar_DisplayStyleChanged;
				// orgLine is removed only once it holds no other toolbars.
				if (orgLine.Count == 0)
				{
					myLines.Remove(orgLine);
				}

				// The docking manager takes over the toolbar, for example by floating it or
				// docking it in another rebar.
				myRebarContainer.ToolbarGoesOut(this, source);

				AlignLines(true);
				UpdateRebarSize();
			}

			// Update repaints synchronously, so the rebar keeps up with the mouse while dragging.
			base.Update();
		}

		void IToolbarContainer.DragStopped(Toolbar source)
		{
		}

		#endregion

		//
		// Allow external access to our toolbars
		//
		public Toolbar[] GetAllToolbars()
		{
			ArrayList allToolbars = new ArrayList();
			for (int lineIndex = 0; lineIndex < myLines.Count; lineIndex++)
			{
				ToolbarLine line = myLines[lineIndex];
				foreach (Toolbar toolbar in line)
				{
					allToolbars.Add(toolbar);
				}
			}
			return (Toolbar[])allToolbars.ToArray(typeof(Toolbar));
		}

		public ToolbarLocationInfo[] GetAllLocationInfos()
		{
			ArrayList allInfos = new ArrayList();
			for (int lineIndex = 0; lineIndex < myLines.Count; lineIndex++)
			{
				ToolbarLine line = myLines[lineIndex];
				foreach (Toolbar toolbar in line)
				{
					// The line index recorded here is the one Insert resolves on restore. Saved
					// and restored rebars must have the same line order.
					allInfos.Add(new ToolbarLocationInfo(lineIndex, toolbar.Position, toolbar.Length));
				}
			}
			return (ToolbarLocationInfo[])allInfos.ToArray(typeof(ToolbarLocationInfo));
		}

		public ToolbarLocationInfo GetToolbarLocationInfo(Toolbar toolbar)
		{
			// Find what line its in so I can store that
			for (int ctr = 0; ctr < myLines.Count; ctr++)
			{
				ToolbarLine curLine = myLines[ctr];
				if (curLine.Contains(toolbar))
				{
					return new ToolbarLocationInfo(ctr, toolbar.Position, toolbar.Length);
				}
			}
			return null;
		}

		public void SetToolbarLocationInfo(Toolbar toolbar, ToolbarLocationInfo info)
		{
			// See if we already have the toolbar in our line list
			ToolbarLine oldLine = LineFromToolbar(toolbar);
			if (oldLine != null)
			{
				Remove(toolbar);
			}
			Insert(info.LineNo, toolbar, info.Position, info.Length);
		}

		public Toolbar FindToolbarWithText(string text)
		{
			Toolbar found = null;
			foreach (ToolbarLine line in myLines)
			{
				found = line.FindToolbarWithText(text);
				if (found != null)
				{
					break;
				}
			}
			return found;
		}

		internal ToolbarLine FindToolbarLineFromPoint(Point clientPt)
		{
			foreach (ToolbarLine line in myLines)
			{
				if (line.Bounds.Contains(clientPt))
				{
					return line;
				}
			}
			return null;
		}

		public Toolbar FindToolbarFromPoint(Point screenPt)
		{
			Point clientPt = PointToClient(screenPt);
			ToolbarLine line = FindToolbarLineFromPoint(clientPt);
			if (line == null)
			{
				return null;
			}
			// Only the coordinate along the line axis is used for the hit test within the line.
			int inLinePos = (IsVertical) ? clientPt.Y : clientPt.X;
			return line.HitTest(inLinePos);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			if(Disposing)
			{
				return;
			}
			
			base.OnSizeChanged (e);

			// Update lines
			if (Width > 0)
			{
				AlignLines(true);
				UpdateRebarSize();
			}
		}

		private ToolbarLine LineFromToolbar(Toolbar toolbar)
		{
			foreach (ToolbarLine line in myLines)
			{
				if (line.Contains(toolbar))
				{
					return line;
				}
			}
			return null;
		}

		private ToolbarLine AddNewLine()
		{			
			ToolbarLine line = new ToolbarLine(IsVertical);
			AlignLine(line, myLines.Last, true);
			myLines.Add(line);
			return line;
		}

		private ToolbarLine InsertNewLine(int lineIndex)
		{			
			ToolbarLine line = new ToolbarLine(IsVertical);
			// The new line is aligned after the current last line even though it is inserted at
			// lineIndex. The AlignLines call that follows fixes all positions.
			AlignLine(line, myLines.Last, true);
			myLines.Insert(lineIndex, line);
			return line;
		}

		private ToolbarLine CreateOrGetLine(int lineNo)
		{
			// Past the end, only one line is appended, so asking for line 5 when there are 2 lines
			// gives line index 2.
			if (myLines.Count == 0 || lineNo >= myLines.Count)
			{
				AddNewLine();
			}

			if (lineNo < 0)
			{
				return myLines.First;
			}
			else if (lineNo >= myLines.Count)
			{
				return myLines.Last;
			}
			else
			{
				return myLines[lineNo];
			}
		}

		private void AlignLines(bool setOptimalBreadths)
		{
			ToolbarLine prevLine = null;
			foreach (ToolbarLine line in myLines)
			{
				AlignLine(line, prevLine, setOptimalBreadths);
				prevLine = line;
			}
		}

		private void AlignLine(ToolbarLine line, ToolbarLine prevLine, bool setOptimalBreadth)
		{
			if (prevLine == null)
			{
				line.AlignInParentRectangle(ClientRectangle,
					setOptimalBreadth,
					BEFORE_LINE_SPACING);
				// Here the first line is anchored
			}
			else
			{
				line.AlignWithPreviousLine(prevLine,
					setOptimalBreadth,
					BEFORE_LINE_SPACING + AFTER_LINE_SPACING);
				// Here, the first line's formatting as a parent anchors ours.
			}
		}

		private void UpdateRebarSize()
		{
			// Setting Width or Height raises OnSizeChanged, which calls this method again. The
			// flag stops that recursion.
			if (myUpdatingRebarSize)
			{
				return;
			}
			myUpdatingRebarSize = true;

			ToolbarLine lastLine = myLines.Last;
			bool isEmpty = (lastLine == null);
			Rectangle lineRect = (isEmpty)
				? Rectangle.Empty
				: lastLine.Bounds;

			if (IsVertical)
			{
				if (isEmpty)
				{
					Width = 0;
				}
				else
				{
					// The thickness is the far edge of the last line plus its after-line. For
					// example, Right 27 gives a Width of 28.
					Width = lineRect.Right + AFTER_LINE_SPACING;
				}
			}
			else
			{
				if (isEmpty)
				{
					Height = 0;
				}
				else
				{
					Height = lineRect.Bottom + AFTER_LINE_SPACING;
				}
			}
			myUpdatingRebarSize = false;
		}

		private bool IsVertical
		{
			get 
			{
				// Only left and right docking counts as vertical. Top, bottom, fill and none all
				// lay out horizontally.
				switch(this.Dock)
				{
					case DockStyle.Left:
					case DockStyle.Right:
						return true;
					default:
						return false;
				}
			}
		}

		private ToolbarLine LineFromScreenPoint(Point screenPoint)
		{
			return LineFromClientPoint(PointToClient(screenPoint));
		}

		private ToolbarLine LineFromClientPoint(Point clientPoint)
		{
			if (!ClientRectangle.Contains(clientPoint))
			{
				return null;
			}

			/* Goal: find the band to insert the line before
			 */
			
			if (myLines.Count == 0)
			{
				return null;
			}

			if (IsVertical)
			{
				foreach (ToolbarLine line in myLines)
				{
					Rectangle bounds = line.Bounds;

					//Take into account the width of the line plus the spacing after it
					int verticalStart = bounds.Right + AFTER_LINE_SPACING;
					// A point inside a line or its trailing separator belongs to that line. A
					// point past all lines falls back to the last line.
					if (clientPoint.X < verticalStart)
					{
						return line;
					}
				}
				return myLines.Last;
			}
			else
			{
				foreach (ToolbarLine line in myLines)
				{
					Rectangle bounds = line.Bounds;

					//Take into account the height of the line plus the spacing after it
					int horizontalStart = bounds.Bottom + AFTER_LINE_SPACING;
					if (clientPoint.Y < horizontalStart)
					{
						return line;
					}
				}
				return myLines.Last;
			}
		}

		private void Toolbar_DisplayStyleChanged(object sender, EventArgs e)
		{
			AlignLines(true);
			UpdateRebarSize();
		}
	}
}
