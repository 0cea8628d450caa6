 /*
  * Lays out a row of toolbars along one axis, horizontal or vertical, inside the line's Bounds.
  * Public mutators change the list, then call AlignToolbars. Alignment gives every toolbar the
  * line's breadth and pushes overlapping toolbars forward. It then stretches each toolbar to meet
  * the next one, and when the content overflows it takes the excess from gaps first and then from
  * toolbar lengths, working from the far end. Add, AddAt and MoveBy snapshot every toolbar's
  * position and length after placement. The Bounds setter and Remove restore that snapshot before
  * re-aligning, which only succeeds when the toolbar count still matches.
  */
 using System;
 using System.Collections;
 using System.Drawing;

namespace LorleZo {

	/// <summary>
	/// Ensures toolbars functionality in one line : always stick together,
	/// forms continuous whole within parent toolbar, etc.
	/// </summary>
	internal class ToolbarLine : CollectionBase {
		
		/// <summary>
		/// Selects which axis of Bounds is the line's length (height when vertical, width
		/// otherwise); the other axis is its breadth.
		/// </summary>
		private bool myIsVertical;
		
		private Rectangle myBounds;
		
		/// <summary>
		/// Index-parallel snapshot of toolbar positions and lengths; null until the first save.
		/// </summary>
		private ToolbarPositions mySavedToolbarPositions;
		
		public ToolbarLine(bool isVertical) {
			myIsVertical = isVertical;
			myBounds = Rectangle.Empty;
		}

		
		#region Public Properties

		public Rectangle Bounds {
			get { return myBounds; }
			set {
				// Unchanged bounds skip the restore and realign entirely.
				if (myBounds == value) {
					return;
				}
				myBounds = value;
				// Restoring first makes alignment start from the saved arrangement rather than
				// from a previously compressed one, so toolbars squeezed by a smaller size regain
				// their places when the line grows.
				RestoreSavedToolbarPositions();
				AlignToolbars();
			}
		}
		
		public Point Location {
			get { return Bounds.Location; }
			set { Bounds = new Rectangle(value, Bounds.Size); }
		}

		public Size Size {
			get { return Bounds.Size; }
			set { Bounds = new Rectangle(Bounds.Location, value); }
		}

		public Toolbar this[int index] {
			get { return List[index] as Toolbar; }
		}
		
		public bool Contains(Toolbar toolbar) {
			return List.Contains(toolbar);
		}

		/// <summary>
		/// Sums minimal lengths along the line and takes the largest minimal breadth across it;
		/// e.g. a horizontal line with toolbars of minimal size 40x20 and 30x24 gives 70x24.
		/// </summary>
		public Size MinimalSize {
			get {
				Size minSize = new Size(0, 0);
				foreach (Toolbar tb in this) {
					Size tbMinSize = tb.MinimalSize;
					if (myIsVertical) {
						minSize.Width = Math.Max(minSize.Width, tbMinSize.Width);
						minSize.Height += tbMinSize.Height;
					}
					else {
						minSize.Width += tbMinSize.Width;
						minSize.Height = Math.Max(minSize.Height, tbMinSize.Height);
					}
				}
				return minSize;
			}
		}
		
		public Size OptimalSize {
			get {
				if (! myIsVertical) {
					return new Size(OptimalLength, OptimalBreadth);
				}
				return new Size(OptimalBreadth, OptimalLength);
			}
		}

		public void ApplyOptimalBreadth() {
			ApplyBreadth(OptimalBreadth);
		}
		
		#endregion
	
	
		#region Public Methods

		public void Add(Toolbar toolbar) {
			toolbar.IsVertical = myIsVertical;
			// Places the new toolbar at the trailing edge of the current content, before it joins
			// the list.
			toolbar.Position = OptimalLength;
			List.Add(toolbar);
			AlignToolbars();
			SaveToolbarPositions();
		}
		
		public void AddAt(Toolbar toolbar, int position) {
			toolbar.IsVertical = myIsVertical;
			toolbar.Position = position;
			// Length is captured before alignment, because AdjustToolbarLengths may stretch or cut
			// it.
			int length = toolbar.Length;
			List.Add(toolbar);
			// Sorting makes list order match position order, which overlap removal and the
			// shrinking routines rely on when they treat index i-1 as the previous neighbour.
			SortByNearPosition();
			AlignToolbars();
			if (toolbar.Position != position) {
				// either no space there, or the toolbar, due to length compression, was shifted - fix it:
				ForceToolbarPosition(toolbar, position, length);
			}
			SaveToolbarPositions();
		}
		
		public void Remove(Toolbar toolbar) {
			List.Remove(toolbar);
			RestoreSavedToolbarPositions();
			AlignToolbars();
		}
		
		public void Replace(Toolbar toReplace, Toolbar replaceWith) {
			int toReplaceIndex = List.IndexOf(toReplace);
			// An absent toolbar makes this behave exactly like Add, including its snapshot.
			if (toReplaceIndex < 0) {
				// not in line. Add it!
				Add(replaceWith);
				return;
			}
			List.Remove(toReplace);
			// The replacement takes the same index and geometry, so the list stays sorted and the
			// index-based snapshot still applies to it.
			List.Insert(toReplaceIndex, replaceWith);
			replaceWith.IsVertical = myIsVertical;
			replaceWith.Position = toReplace.Position;
			replaceWith.Length = toReplace.Length;
			replaceWith.Breadth = toReplace.Breadth;
			AlignToolbars();
		}
		
		public Toolbar HitTest(int position) {
			foreach (Toolbar tb in this) {
				// Both ends are inclusive, so a point on the border shared by two adjacent
				// toolbars matches the earlier one in list order.
				if (tb.Position <= position && position <= tb.Position + tb.Length) {
					return tb;
				}
			}
			return null;
		}
		
		public void BestFit() {
			// Packs toolbars end to end from 0 at their optimal lengths, e.g. 50 and 80 give
			// positions 0 and 50; alignment then compresses them if the 130 exceeds the line.
			int nextPosition = 0;
			foreach (Toolbar tb in this) {
				tb.Position = nextPosition;
				tb.Length = tb.OptimalLength;
				nextPosition += tb.Length;
			}
			AlignToolbars();
		}
		
		/// <summary>
		/// setOptimalBreadth is referring to the line width
		/// </summary>
		/// <param name="parentRectangle"></param>
		/// <param name="setOptimalBreadth"></param>
		public void AlignInParentRectangle(Rectangle parentRectangle, bool setOptimalBreadth, int spacing) {
			// Spacing offsets only the breadth axis; along its length the line spans the whole
			// parent. E.g. a horizontal line in parent (0,0,800,600) with spacing 2 and optimal
			// breadth 26 gets (0,2,800,26).
			int x = parentRectangle.X;
			int y = parentRectangle.Y;
			int width, height;
			if (myIsVertical) {
				x += spacing;
				width = setOptimalBreadth ? OptimalBreadth : this.Size.Width;
				height = parentRectangle.Height;
			}
			else {
				y += spacing;
				width = parentRectangle.Width;
				height = setOptimalBreadth ? OptimalBreadth : this.Size.Height;
			}
			
			Bounds = new Rectangle(x, y, width, height);
		}
		
		/// <summary>
		/// setOptimalBreadth is referring to the line width
		/// </summary>
		/// <param name="prevLine"></param>
		/// <param name="setOptimalBreadth"></param>
		public void AlignWithPreviousLine(ToolbarLine prevLine, bool setOptimalBreadth, int spacing) {
			// Stacks this line after prevLine, below it or to its right, separated by spacing and
			// sharing its extent along the length axis.
			Rectangle prevBounds = prevLine.Bounds;
			
			int x, y, width, height;
			if (myIsVertical) {
				x = prevBounds.Right + spacing;
				y = prevBounds.Y;
				width = setOptimalBreadth ? OptimalBreadth : this.Size.Width;
				height = prevBounds.Height;
			}
			else {
				x = prevBounds.X;
				y = prevBounds.Bottom + spacing;
				width = prevBounds.Width;
				height = setOptimalBreadth ? OptimalBreadth : this.Size.Height;
			}
			
			Bounds = new Rectangle(x, y, width, height);
		}

		public bool CanFitInTrailingFreeLength(Toolbar toolbar) {
			return toolbar.Length <= TrailingFreeLength;
		}
		
		public void MoveBy(Toolbar toolbar, int dx, int dy) {
			// Only the drag component along the line's axis matters, and the result is clamped so
			// the toolbar cannot move before the line's start.
			int d = myIsVertical ? dy : dx;
			int newPosition = toolbar.Position + d;
			if (newPosition < 0) newPosition = 0;
			// to prevent shrinkage of toolbar:
			int length = toolbar.Length;
			ForceToolbarPosition(toolbar, newPosition, length);
			// Saving here lets later resizes restore the dragged position.
			SaveToolbarPositions();
		}
		
		public void FreezeAlignment() {
			foreach (Toolbar tb in this) {
				tb.FreezeAlignment();
			}
		}
		
		public void UnfreezeAlignment() {
			foreach (Toolbar tb in this) {
				tb.UnfreezeAlignment();
			}
		}
		
		public Toolbar FindToolbarWithText(string text) {
			// Returns the first match in list order, or null when none matches.
			foreach (Toolbar tb in this) {
				if (tb.Text == text) {
					return tb;
				}
			}
			return null;
		}
		
		#endregion
	
	
		#region Private and internal stuff
		
		internal ToolbarPositions GetToolbarPositions() {
			ToolbarPositions posInfo = new ToolbarPositions();
			posInfo.Get(this);
			return posInfo;
		}

		internal bool SetToolbarPositions(ToolbarPositions positionInfo) {
			return positionInfo.Set(this);
		}

		
		private void AlignToolbars() {
			// Only the breadth offset and the sizes are passed on; positions along the length are
			// line-relative, running from 0 to Length.
			int lineLength          = myIsVertical ? Bounds.Top    : Bounds.Left;
			int lineLengthSize      = myIsVertical ? Bounds.Height : Bounds.Width;
			int lineBreadthPosition = myIsVertical ? Bounds.Left   : Bounds.Top;
			int lineBreadthSize     = myIsVertical ? Bounds.Width  : Bounds.Height;
		
			AlignToolbarsInto(lineLengthSize, lineBreadthPosition, lineBreadthSize);
		}
		
		private Rectangle ToolbarsBoundingRectangle {
			get {
				// Starting all edges at 0 keeps the origin inside the result, so Right and Bottom
				// measure extent from the origin.
				int left = 0, right = 0, top = 0, bottom = 0;
				foreach (Toolbar tb in this) {
					left   = Math.Min(left,   tb.Left);
					right  = Math.Max(right,  tb.Right);
					top    = Math.Min(top,    tb.Top);
					bottom = Math.Max(bottom, tb.Bottom);
				}
				return new Rectangle(left, top, right - left, bottom - top);
			}
		}
		
		private Size ToolbarsBoundingSize {
			get {
				Rectangle boundingRect = ToolbarsBoundingRectangle;
				int width  = myIsVertical ? boundingRect.Width  : boundingRect.Right;
				int height = myIsVertical ? boundingRect.Bottom : boundingRect.Height;
				return new Size(width, height);
			}
		}
		
		private int OptimalBreadth {
			get {
				return myIsVertical ? MinimalSize.Width : MinimalSize.Height;
			}
		}

		private int OptimalLength {
			get {
				return myIsVertical ? ToolbarsBoundingSize.Height : ToolbarsBoundingSize.Width;
			}
		}
		
		private int MinimalLength {
			get {
				return myIsVertical ? MinimalSize.Height : MinimalSize.Width;
			}
		}
		
		private int Length {
			get {
				return myIsVertical ? Size.Height : Size.Width;
			}
		}
		
		/// <summary>
		/// Negative when the toolbars' content extends past the line's length.
		/// </summary>
		private int TrailingFreeLength {
			get {
				return Length - OptimalLength;
			}
		}

		private bool AlignToolbarsInto(int lineLength, int lineBreadthPosition) {
			return AlignToolbarsInto(lineLength, lineBreadthPosition, OptimalBreadth);
		}
		
		/// <summary>
		/// Order matters: breadth first, then overlap removal by minimal lengths, then lengths
		/// filled to the next start, then the overflow check. E.g. with line length 100, minimal
		/// lengths 40 and 50, and the second toolbar at 70, the required length is 120. The second
		/// toolbar gets 50, and 20 is taken from the first (70 to 50), which moves the second to
		/// 50.
		/// </summary>
		private bool AlignToolbarsInto(int lineLength, int lineBreadthPosition, int lineBreadth) {
			BringToolbarsInLine(lineBreadthPosition, lineBreadth);
			EliminateOverlapping();
			AdjustToolbarLengths();
			int minimalLength = MinimalLength;
			Toolbar lastTb = (Count == 0) ? null : this[Count - 1];
			int requiredLength = (lastTb == null) ? minimalLength : Math.Max(minimalLength, lastTb.Position + lastTb.MinimalLength);
			if (requiredLength > lineLength) {
				// cannot fit...
				if (lastTb != null && lastTb.Length < lastTb.MinimalLength) {
					lastTb.Length = lastTb.MinimalLength;
				}
				int decreaseBy = requiredLength - lineLength;
				return DecreaseTotalLengthBy(ref decreaseBy);
			}
			return true;
		}
		
		private int SumLengthInRange(int fromIndex, int toIndex) {
			int len = 0;
			// Both indices are inclusive.
			for (int i = fromIndex; i <= toIndex; i++) {
				len += this[i].Length;
			}
			return len;
		}
		
		private void BringToolbarsInLine(int lineBreadthPosition) {
			BringToolbarsInLine(lineBreadthPosition, OptimalBreadth);
		}
		
		private void BringToolbarsInLine(int lineBreadthPosition, int lineBreadth) {
			for (int i = 0; i < Count; ++i) {
				Toolbar tb = this[i];
				tb.BreadthPosition = lineBreadthPosition;
				tb.Breadth = lineBreadth;
			}
		}

		private void ApplyBreadth(int lineBreadth) {
			foreach (Toolbar tb in this) {
				tb.Breadth = lineBreadth;
			}
		}
		
		private void MovePositionsInRange(int fromIndex, int toIndex, int positionOffset) {
			for (int i = fromIndex; i <= toIndex; ++i) {
				this[i].Position += positionOffset;
			}
		}
		
		private void EliminateOverlapping() {
			int nextPosition = 0;
			for (int i = 0; i < Count; ++i) {
				Toolbar tb = this[i];
				// Needs the list sorted by position; each toolbar starts no earlier than the
				// previous start plus its minimal length, e.g. positions 0 and 10 with minimal 30
				// move the second to 30.
				if (tb.Position < nextPosition) {
					tb.Position = nextPosition;
				}
				nextPosition = tb.Position + tb.MinimalLength;
			}
		}
		
		private void AdjustToolbarLengths() {
			for (int i = 0; i < Count; ++i) {
				Toolbar tb = this[i];
				Toolbar nextTb = (i + 1 == Count) ? null : this[i + 1];
				
				int start = tb.Position;
				// Overlap removal guarantees avail is at least the minimal length for every
				// toolbar except the last.
				int end   = (nextTb == null) ? Length : nextTb.Position;
				int avail = end - start;
				
				tb.Length = avail;
			}
		}
		
		private void ExtendToolbarsInGaps() {
			for (int i = 0; i < Count; ++i) {
				Toolbar tb = this[i];
				// Grows each toolbar toward its optimal length by no more than the gap before the
				// next toolbar or the line's end.
				int diff = tb.OptimalLength - tb.Length;
				if (diff >= 0) {
					Toolbar nextTb = (i + 1 == Count) ? null : this[i + 1];
					int tbEnd = tb.Position + tb.Length;
					int gapEnd = (nextTb == null) ? Length : nextTb.Position;
					int gap = gapEnd - tbEnd;
					if (gap > 0) {
						tb.Length += Math.Min(diff, gap);
					}
				}
			}
		}
		
		private bool DecreaseTotalLengthBy(ref int decreaseBy) {
			return DecreaseTotalLengthBy(ref decreaseBy, Count);
		}

		private bool DecreaseTotalLengthBy(ref int decreaseBy, int nearItemsCount) {
			if (DecreaseGapsTotalLengthBy(ref decreaseBy, nearItemsCount))
				return true;
			return DecreaseToolbarsTotalLengthBy(ref decreaseBy, nearItemsCount);
		}
		
		private bool DecreaseGapsTotalLengthBy(ref int decreaseBy, int nearItemsCount) {
			// Walks backward from index nearItemsCount-1, closing the gap before toolbar i by
			// shifting it and its followers up to that index; toolbars past nearItemsCount are
			// untouched. Returns true only when the request is exactly absorbed.
			for (int i = nearItemsCount - 1; i >= 0; --i) {
				if (decreaseBy <= 0) break;
				Toolbar tb = this[i];
				Toolbar prevTb = (i == 0) ? null : this[i - 1];
				
				int gapStart = tb.Position;
				int gapEnd = (prevTb == null) ? 0 : prevTb.Position + prevTb.Length;
				int gap = gapStart - gapEnd;
				if (gap > 0) {
					int decBy = Math.Min(decreaseBy, gap);
					MovePositionsInRange(i, nearItemsCount - 1, -decBy);
					decreaseBy -= decBy;
				}
			}
			return (decreaseBy == 0);
		}

		private bool DecreaseToolbarsTotalLengthBy(ref int decreaseBy, int nearItemsCount) {
			for (int i = nearItemsCount - 1; i >= 0; --i) {
				if (decreaseBy <= 0) break;
				
				Toolbar tb = this[i];
				// Shrinks toolbars toward their minimal length from the far end, pulling their
				// followers back by the same amount.
				int possibleDecrease = tb.Length - tb.MinimalLength;
				if (possibleDecrease > 0) {
					int decBy = Math.Min(possibleDecrease, decreaseBy);
					tb.Length -= decBy;
					
					MovePositionsInRange(i + 1, nearItemsCount - 1, - decBy);
					decreaseBy -= decBy;
				}
				else {
					// A toolbar below its minimum is raised to it, and the amount it grew is added
					// to what still has to be removed.
					tb.Length = tb.MinimalLength;
					decreaseBy -= possibleDecrease;
				}
			}
			return (decreaseBy <= 0);
		}
		
		private bool ForceToolbarPosition(Toolbar toolbar, int forcedPosition, int desiredLength) {
			int index = List.IndexOf(toolbar);
			// Moving toward the start first closes gaps up to and including this toolbar, then
			// shrinks the toolbars before it (index excludes it) to make room.
			int diff = forcedPosition - toolbar.Position;
			if (diff < 0) {
				int decreaseBy = -diff;
				if (! DecreaseGapsTotalLengthBy(ref decreaseBy, index + 1)) {
					DecreaseTotalLengthBy(ref decreaseBy, index);
				}
				toolbar.Position = forcedPosition;
				AlignToolbars();
				return (toolbar.Position == forcedPosition);
			}
			if (diff > 0) {
				// Moving away from the start keeps the desired length; alignment then pushes
				// following toolbars forward through overlap removal.
				toolbar.Position = forcedPosition;
				toolbar.Length = desiredLength;
				AlignToolbars();
				// True only if alignment left the toolbar at the requested spot.
				return (toolbar.Position == forcedPosition);
			}
			return true;
		}
		
		private void SortByNearPosition() {
			// Sorts the underlying list directly.
			InnerList.Sort(new ToolbarPositionComparer(true));
		}
		
		private void SortByFarPosition() {
			InnerList.Sort(new ToolbarPositionComparer(false));
		}

		private void SaveToolbarPositions() {
			mySavedToolbarPositions = GetToolbarPositions();
		}
		
		private bool RestoreSavedToolbarPositions() {
			// Also fails inside Set when the toolbar count differs from the snapshot's.
			if (mySavedToolbarPositions == null) return false;
			return SetToolbarPositions(mySavedToolbarPositions);
		}

		#endregion
	
		#region Structures

		/// <summary>
		/// Entries are tied to list index, not toolbar identity, so they apply to whatever toolbar
		/// now holds that index.
		/// </summary>
		internal class ToolbarPositions {
			private int[] positions;
			private int[] lengths;

			internal ToolbarPositions() {
			}

			internal void Get(ToolbarLine line) {
				positions = new int[line.Count];
				lengths = new int[line.Count];
				for (int i = 0; i < line.Count; ++i) {
					Toolbar tb = line[i];
					positions[i] = tb.Position;
					lengths[i] = tb.Length;
				}
			}
			
			internal bool Set(ToolbarLine line) {
				if (lengths == null || lengths.Length != line.Count) {
					// nothing previously saved, or different counts
					return false;
				}
				for (int i = 0; i < line.Count; ++i) {
					Toolbar tb = line[i];
					tb.Position = positions[i];
					tb.Length = lengths[i];
				}
				return true;
			}
		}

		#endregion
		
	}
}
