using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Header
{
	/// <summary>
	/// Column header strip over a list or grid. Items are the top-level columns; an item with
	/// sub-items spans them on the row below, so the header has one row per level and the grid
	/// below lays its cells out by LeafColumns. The control's width is split among the columns by
	/// their width ratios. The user resizes columns by dragging a border, moves them among their
	/// siblings by dragging (MovingEnabled), sorts by clicking a sortable top-level column
	/// (ChangeSortingEnabled), ticks check boxes of CheckBoxed items and opens
	/// PopupMenuItemsDelegate's menu with the right button. With UseUndoBuffer these changes go
	/// through the undo buffer; sorting only when SortingThroughUndo is set too.
	/// </summary>
	public class HeaderControl : Control, DomObject
	{
		#region Constants

		private const int RESIZE_MARGIN = 3;
		private const int DRAG_THRESHOLD = 4;
		private const int TEXT_MARGIN = 3;
		private const int SORT_ARROW_SIZE = 7;

		#endregion

		#region Private Data

		/// <summary>
		/// Invisible item whose sub-items are the top-level columns, so HeaderItem's own width
		/// split lays out the whole tree.
		/// </summary>
		private HeaderItem myRoot;
		private int mySortByColumn = -1;
		private bool mySortAscending = true;
		private bool myMovingEnabled = true;
		private bool myChangeSortingEnabled = true;
		private bool mySortingThroughUndo = true;
		private bool myUseUndoBuffer = true;
		private bool myCenterText = false;
		private bool myInRecalc = false;
		private MouseDownCheckType myMouseDownCheck = null;
		private PopupMenuItemsDelegateType myPopupMenuItemsDelegate = null;

		// Border drag
		private ItemLayout myResizeItem = null;
		private int myResizeStartX;
		private double[] myResizeStartRatios;

		// Column drag
		private ItemLayout myPressedItem = null;
		private Point myPressPoint;
		private bool myDragging = false;
		private int myDropIndex = -1;

		#endregion

		#region Events

		/// <summary>
		/// A column was resized, hidden or shown; fromColumn is the first column whose position or
		/// width changed among parentColumn's children (-1: the top level).
		/// </summary>
		public event ColumnsChangedType ColumnsChanged;

		public event ColumnMovedType ColumnMoved;

		/// <summary>
		/// Raised when the user changes the sorting, not when the properties are set.
		/// </summary>
		public event SortingChangedType SortingChanged;

		#endregion

		public HeaderControl()
		{
			myRoot = new HeaderItem("", EHorAlign.Left, 1.0, new HeaderItem[0]);
			myRoot.SubItemsChanged += new HeaderItemCollectionChangedType(OnItemsChanged);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, false);
		}

		#region Properties

		/// <summary>
		/// The top-level columns.
		/// </summary>
		public HeaderItemCollection Items
		{
			get { return myRoot.SubItems; }
		}

		/// <summary>
		/// Index of the top-level column the data is sorted by, or -1.
		/// </summary>
		public int SortByColumn
		{
			get { return mySortByColumn; }
			set { mySortByColumn = value; Invalidate(); }
		}

		public bool SortAscending
		{
			get { return mySortAscending; }
			set { mySortAscending = value; Invalidate(); }
		}

		public bool MovingEnabled
		{
			get { return myMovingEnabled; }
			set { myMovingEnabled = value; }
		}

		/// <summary>
		/// Whether clicking a sortable column changes the sorting.
		/// </summary>
		public bool ChangeSortingEnabled
		{
			get { return myChangeSortingEnabled; }
			set { myChangeSortingEnabled = value; }
		}

		public bool SortingThroughUndo
		{
			get { return mySortingThroughUndo; }
			set { mySortingThroughUndo = value; }
		}

		public bool UseUndoBuffer
		{
			get { return myUseUndoBuffer; }
			set { myUseUndoBuffer = value; }
		}

		/// <summary>
		/// Centres every caption whatever the item's own alignment.
		/// </summary>
		public bool CenterText
		{
			get { return myCenterText; }
			set { myCenterText = value; Invalidate(); }
		}

		/// <summary>
		/// Asked before a mouse press is handled; false ignores the press.
		/// </summary>
		public MouseDownCheckType MouseDownCheck
		{
			get { return myMouseDownCheck; }
			set { myMouseDownCheck = value; }
		}

		/// <summary>
		/// Supplies the items of the right-button menu; null shows no menu.
		/// </summary>
		public PopupMenuItemsDelegateType PopupMenuItemsDelegate
		{
			get { return myPopupMenuItemsDelegate; }
			set { myPopupMenuItemsDelegate = value; }
		}

		/// <summary>
		/// Width ratios of the top-level columns (0 for a hidden one). An array of another length
		/// is ignored.
		/// </summary>
		public double[] ColumnWidthRatios
		{
			get { return Items.WidthRatios; }
			set
			{
				Items.WidthRatios = value;
				RecalcWidths();
				Invalidate();
			}
		}

		public int[] ColumnsWidths
		{
			get
			{
				int[] widths = new int[Items.Count];
				for (int i = 0; i < widths.Length; i++)
					widths[i] = Items[i].Width;
				return widths;
			}
		}

		public string[] ColumnNames
		{
			get
			{
				string[] names = new string[Items.Count];
				for (int i = 0; i < names.Length; i++)
					names[i] = Items[i].Text;
				return names;
			}
		}

		public bool[] ColumnVisibilities
		{
			get
			{
				bool[] visibilities = new bool[Items.Count];
				for (int i = 0; i < visibilities.Length; i++)
					visibilities[i] = Items[i].Visible;
				return visibilities;
			}
		}

		/// <summary>
		/// The columns that have no sub-items, hidden ones included, from left to right.
		/// </summary>
		public HeaderItem[] LeafColumns
		{
			get
			{
				ArrayList leaves = new ArrayList();
				CollectLeaves(Items, leaves);
				return (HeaderItem[])leaves.ToArray(typeof(HeaderItem));
			}
		}

		public int LeafColumnsCount
		{
			get { return LeafColumns.Length; }
		}

		public string[] LeafColumnsNames
		{
			get
			{
				HeaderItem[] leaves = LeafColumns;
				string[] names = new string[leaves.Length];
				for (int i = 0; i < leaves.Length; i++)
					names[i] = leaves[i].Text;
				return names;
			}
		}

		public ArrayList LeafColumnsTags
		{
			get
			{
				ArrayList tags = new ArrayList();
				foreach (HeaderItem leaf in LeafColumns)
					tags.Add(leaf.Tag);
				return tags;
			}
		}

		/// <summary>
		/// The first leaf under each top-level column, where a new column group starts.
		/// </summary>
		public HeaderItem[] FirstLeafColumns
		{
			get
			{
				ArrayList firsts = new ArrayList();
				foreach (HeaderItem item in Items)
				{
					ArrayList leaves = new ArrayList();
					CollectLeaves(item, leaves);
					if (leaves.Count > 0)
						firsts.Add(leaves[0]);
				}
				return (HeaderItem[])firsts.ToArray(typeof(HeaderItem));
			}
		}

		/// <summary>
		/// One caption row per header level.
		/// </summary>
		public int RecommendedHeight
		{
			get { return Depth(Items) * (Font.Height + 2 * TEXT_MARGIN); }
		}

		#endregion

		#region Column operations

		/// <summary>
		/// Splits the control's width among the columns again; needed after item widths, ratios or
		/// visibility were changed directly on the items.
		/// </summary>
		public void RecalcWidths()
		{
			if (myInRecalc)
				return;
			myInRecalc = true;
			try
			{
				// Refreshes each level's ratio sum, which leaves out hidden items.
				RefreshRatioSums(Items);
				myRoot.Width = ClientSize.Width;
			}
			finally
			{
				myInRecalc = false;
			}
		}

		public void ShowColumn(int index)
		{
			SetColumnVisible(index, true);
		}

		public void HideColumn(int index)
		{
			SetColumnVisible(index, false);
		}

		public bool IsColumnVisible(int index)
		{
			return Items[index].Visible;
		}

		/// <summary>
		/// Left edge of a column: fromColumn among the children of the top-level column
		/// parentColumn, or among the top-level columns when parentColumn is -1.
		/// </summary>
		public int ColumnLeft(int parentColumn, int fromColumn)
		{
			int left = 0;
			HeaderItemCollection siblings = Items;
			if (parentColumn >= 0)
			{
				for (int i = 0; i < parentColumn; i++)
					left += Items[i].Width;
				siblings = Items[parentColumn].SubItems;
			}
			for (int i = 0; i < fromColumn && i < siblings.Count; i++)
				left += siblings[i].Width;
			return left;
		}

		private void SetColumnVisible(int index, bool visible)
		{
			if (Items[index].Visible == visible)
				return;
			Items[index].Visible = visible;
			RecalcWidths();
			Invalidate();
			FireColumnsChanged(-1, index);
		}

		/// <summary>
		/// Moves a column among its siblings; the sort column follows a moved top-level column.
		/// </summary>
		internal void MoveColumn(int parentColumn, int fromIndex, int toIndex)
		{
			HeaderItemCollection siblings = parentColumn < 0 ? Items : Items[parentColumn].SubItems;
			HeaderItem item = siblings[fromIndex];
			siblings.RemoveAt(fromIndex);
			siblings.AddAt(toIndex, item);
			if (parentColumn < 0 && mySortByColumn >= 0)
				mySortByColumn = MovedIndex(mySortByColumn, fromIndex, toIndex);
			RecalcWidths();
			Invalidate();
			if (ColumnMoved != null)
				ColumnMoved(parentColumn, fromIndex, toIndex);
		}

		/// <summary>
		/// Where the column at index ends up when another one moves from fromIndex to toIndex.
		/// </summary>
		internal static int MovedIndex(int index, int fromIndex, int toIndex)
		{
			if (index == fromIndex)
				return toIndex;
			if (fromIndex < index && index <= toIndex)
				return index - 1;
			if (toIndex <= index && index < fromIndex)
				return index + 1;
			return index;
		}

		internal void ApplyWidthRatios(int parentColumn, int fromColumn, double[] ratios)
		{
			HeaderItemCollection siblings = parentColumn < 0 ? Items : Items[parentColumn].SubItems;
			siblings.WidthRatios = ratios;
			RecalcWidths();
			Invalidate();
			FireColumnsChanged(parentColumn, fromColumn);
		}

		internal void ApplySorting(int column, bool ascending)
		{
			mySortByColumn = column;
			mySortAscending = ascending;
			Invalidate();
			if (SortingChanged != null)
				SortingChanged(column, ascending);
		}

		private void FireColumnsChanged(int parentColumn, int fromColumn)
		{
			if (ColumnsChanged != null)
				ColumnsChanged(parentColumn, fromColumn);
		}

		private void Perform(UserAction action)
		{
			if (myUseUndoBuffer)
				UndoBuffer.Get.Execute(action);
			else
				action.PerformUserAction();
		}

		#endregion

		#region Tree helpers

		private static void CollectLeaves(HeaderItemCollection items, ArrayList leaves)
		{
			foreach (HeaderItem item in items)
				CollectLeaves(item, leaves);
		}

		private static void CollectLeaves(HeaderItem item, ArrayList leaves)
		{
			if (item.SubItems.Count == 0)
				leaves.Add(item);
			else
				CollectLeaves(item.SubItems, leaves);
		}

		/// <summary>
		/// Number of header rows the visible columns need; at least one.
		/// </summary>
		private static int Depth(HeaderItemCollection items)
		{
			int depth = 1;
			foreach (HeaderItem item in items)
			{
				if (item.Visible && item.SubItems.Count > 0)
					depth = System.Math.Max(depth, 1 + Depth(item.SubItems));
			}
			return depth;
		}

		private static void RefreshRatioSums(HeaderItemCollection items)
		{
			double[] ratios = new double[items.Count];
			for (int i = 0; i < ratios.Length; i++)
			{
				ratios[i] = items[i].InternalWidthRatio;
				RefreshRatioSums(items[i].SubItems);
			}
			items.WidthRatios = ratios;
		}

		private void OnItemsChanged()
		{
			RecalcWidths();
			Invalidate();
		}

		#endregion

		#region Layout

		/// <summary>
		/// Where one visible item is drawn: its bounds, its siblings and index there, and the
		/// top-level column it belongs under (-1 for a top-level item).
		/// </summary>
		private class ItemLayout
		{
			public HeaderItem Item;
			public Rectangle Bounds;
			public HeaderItemCollection Siblings;
			public int Index;
			public int ParentColumn;
			public int TopColumn;
		}

		private ArrayList GetLayout()
		{
			ArrayList result = new ArrayList();
			int depth = Depth(Items);
			int rowHeight = System.Math.Max(1, ClientSize.Height / depth);
			AddLayout(result, Items, 0, 0, rowHeight, -1, -1);
			return result;
		}

		private void AddLayout(ArrayList result, HeaderItemCollection items, int left, int level, int rowHeight, int parentColumn, int topColumn)
		{
			for (int i = 0; i < items.Count; i++)
			{
				HeaderItem item = items[i];
				if (!item.Visible)
					continue;
				ItemLayout l = new ItemLayout();
				l.Item = item;
				l.Siblings = items;
				l.Index = i;
				l.ParentColumn = parentColumn;
				l.TopColumn = topColumn < 0 ? i : topColumn;
				int top = level * rowHeight;
				int height = item.SubItems.Count > 0 ? rowHeight : ClientSize.Height - top;
				l.Bounds = new Rectangle(left, top, item.Width, height);
				result.Add(l);
				if (item.SubItems.Count > 0)
					AddLayout(result, item.SubItems, left, level + 1, rowHeight, l.TopColumn, l.TopColumn);
				left += item.Width;
			}
		}

		private ItemLayout HitItem(ArrayList layout, Point p)
		{
			foreach (ItemLayout l in layout)
			{
				if (l.Bounds.Contains(p))
					return l;
			}
			return null;
		}

		/// <summary>
		/// The item whose right border is under the point, if a visible sibling follows it.
		/// </summary>
		private ItemLayout HitBorder(ArrayList layout, Point p)
		{
			foreach (ItemLayout l in layout)
			{
				if (p.Y < l.Bounds.Top || p.Y >= l.Bounds.Bottom)
					continue;
				if (System.Math.Abs(p.X - l.Bounds.Right) <= RESIZE_MARGIN && NextVisibleSibling(l) >= 0)
					return l;
			}
			return null;
		}

		private static int NextVisibleSibling(ItemLayout l)
		{
			for (int i = l.Index + 1; i < l.Siblings.Count; i++)
			{
				if (l.Siblings[i].Visible)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Sibling index a dragged column would be dropped at for the x position.
		/// </summary>
		private int DropIndexAt(ItemLayout dragged, int x)
		{
			int left = ColumnLeft(dragged.ParentColumn, 0);
			HeaderItemCollection siblings = dragged.Siblings;
			for (int i = 0; i < siblings.Count; i++)
			{
				int width = siblings[i].Width;
				if (x < left + width / 2)
					return i > dragged.Index ? i - 1 : i;
				left += width;
			}
			return siblings.Count - 1;
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(SystemColors.Control);
			foreach (ItemLayout l in GetLayout())
				PaintItem(g, l);

			if (myDragging && myPressedItem != null && myDropIndex >= 0)
			{
				int x = ColumnLeft(myPressedItem.ParentColumn, myDropIndex > myPressedItem.Index ? myDropIndex + 1 : myDropIndex);
				using (Pen pen = new Pen(SystemColors.Highlight, 2))
					g.DrawLine(pen, x, myPressedItem.Bounds.Top, x, myPressedItem.Bounds.Bottom);
			}
		}

		private void PaintItem(Graphics g, ItemLayout l)
		{
			Rectangle r = l.Bounds;
			if (r.Width <= 0 || r.Height <= 0)
				return;
			bool pressed = myDragging && myPressedItem != null && l.Item == myPressedItem.Item;
			ControlPaint.DrawButton(g, r, pressed ? ButtonState.Pushed : ButtonState.Normal);
			if (l.Item.IsPlaceholder)
				return;

			Rectangle textRect = Rectangle.Inflate(r, -TEXT_MARGIN, 0);
			if (l.Item.CheckBoxed)
			{
				int size = (int)CheckBoxSizes.STANDARDCHECK_SIZE;
				Rectangle box = new Rectangle(textRect.Left, r.Top + (r.Height - size) / 2, size, size);
				ButtonState state = l.Item.CheckBoxCheckState == CheckState.Checked ? ButtonState.Checked : ButtonState.Normal;
				if (l.Item.CheckBoxCheckState == CheckState.Indeterminate)
					state = ButtonState.Checked | ButtonState.Inactive;
				ControlPaint.DrawCheckBox(g, box, state);
				l.Item.CheckBoxRectangle = box;
				textRect.X += size + TEXT_MARGIN;
				textRect.Width -= size + TEXT_MARGIN;
			}

			bool sorted = l.ParentColumn < 0 && l.Index == mySortByColumn;
			if (sorted)
				textRect.Width -= SORT_ARROW_SIZE + TEXT_MARGIN;
			if (textRect.Width > 0)
			{
				string caption = l.Item.Text;
				if (l.Item.ShortText != null && g.MeasureString(caption, Font).Width > textRect.Width)
					caption = l.Item.GetCaption(true);
				using (StringFormat format = new StringFormat())
				{
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.FormatFlags = StringFormatFlags.NoWrap;
					format.LineAlignment = StringAlignment.Center;
					format.Alignment = myCenterText ? StringAlignment.Center : ToStringAlignment(l.Item.Alignment);
					using (Brush b = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
						g.DrawString(caption, Font, b, textRect, format);
				}
			}
			if (sorted)
				PaintSortArrow(g, new Rectangle(r.Right - TEXT_MARGIN - SORT_ARROW_SIZE, r.Top + (r.Height - SORT_ARROW_SIZE) / 2, SORT_ARROW_SIZE, SORT_ARROW_SIZE));
		}

		private void PaintSortArrow(Graphics g, Rectangle r)
		{
			Point[] triangle = mySortAscending
				? new Point[] { new Point(r.Left, r.Bottom), new Point(r.Right, r.Bottom), new Point(r.Left + r.Width / 2, r.Top) }
				: new Point[] { new Point(r.Left, r.Top), new Point(r.Right, r.Top), new Point(r.Left + r.Width / 2, r.Bottom) };
			g.FillPolygon(Enabled ? SystemBrushes.ControlDark : SystemBrushes.ControlLight, triangle);
		}

		private static StringAlignment ToStringAlignment(EHorAlign alignment)
		{
			switch (alignment)
			{
				case EHorAlign.Right:
					return StringAlignment.Far;
				case EHorAlign.Center:
					return StringAlignment.Center;
				default:
					return StringAlignment.Near;
			}
		}

		#endregion

		#region Mouse

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			RecalcWidths();
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (myMouseDownCheck != null && !myMouseDownCheck())
				return;
			Point p = new Point(e.X, e.Y);
			if (e.Button == MouseButtons.Right)
			{
				MenuItem[] items = myPopupMenuItemsDelegate == null ? null : myPopupMenuItemsDelegate();
				if (items != null && items.Length > 0)
					new ContextMenu(items).Show(this, p);
				return;
			}
			if (e.Button != MouseButtons.Left)
				return;

			ArrayList layout = GetLayout();
			ItemLayout border = HitBorder(layout, p);
			if (border != null)
			{
				myResizeItem = border;
				myResizeStartX = e.X;
				myResizeStartRatios = InternalRatios(border.Siblings);
				Capture = true;
				return;
			}
			ItemLayout hit = HitItem(layout, p);
			if (hit == null)
				return;
			if (hit.Item.CheckBoxed && hit.Item.CheckBoxRectangle.Contains(p))
			{
				hit.Item.OnCheckBoxChangeState();
				Invalidate();
				return;
			}
			myPressedItem = hit;
			myPressPoint = p;
			myDragging = false;
			Capture = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (myResizeItem != null)
			{
				ResizeTo(e.X);
				return;
			}
			if (myPressedItem != null)
			{
				if (!myDragging && myMovingEnabled && !myPressedItem.Item.IsPlaceholder && System.Math.Abs(e.X - myPressPoint.X) > DRAG_THRESHOLD)
					myDragging = true;
				if (myDragging)
				{
					myDropIndex = DropIndexAt(myPressedItem, e.X);
					Invalidate();
				}
				return;
			}
			Cursor = HitBorder(GetLayout(), new Point(e.X, e.Y)) != null ? Cursors.VSplit : Cursors.Default;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			Capture = false;
			if (myResizeItem != null)
			{
				ItemLayout resized = myResizeItem;
				double[] before = myResizeStartRatios;
				double[] after = InternalRatios(resized.Siblings);
				myResizeItem = null;
				if (SameRatios(before, after))
					return;
				// The drag has already laid the new widths out; the action records them.
				resized.Siblings.WidthRatios = before;
				Perform(new ChangeColumnWidthsAction(this, resized.ParentColumn, resized.Index, before, after));
				return;
			}
			ItemLayout pressed = myPressedItem;
			bool dragged = myDragging;
			int dropIndex = myDropIndex;
			myPressedItem = null;
			myDragging = false;
			myDropIndex = -1;
			if (pressed == null)
				return;
			if (dragged)
			{
				Invalidate();
				if (dropIndex >= 0 && dropIndex != pressed.Index)
					Perform(new MoveColumnAction(this, pressed.ParentColumn, pressed.Index, dropIndex));
				return;
			}
			if (pressed.ParentColumn < 0 && pressed.Item.CanSort && myChangeSortingEnabled && pressed.Bounds.Contains(e.X, e.Y))
			{
				bool ascending = pressed.Index == mySortByColumn ? !mySortAscending : true;
				ChangeSortingAction action = new ChangeSortingAction(this, mySortByColumn, mySortAscending, pressed.Index, ascending);
				if (myUseUndoBuffer && mySortingThroughUndo)
					UndoBuffer.Get.Execute(action);
				else
					action.PerformUserAction();
			}
		}

		/// <summary>
		/// Moves the dragged border: the column and its next visible sibling trade width, neither
		/// going below its minimal width, and their ratios are set to match.
		/// </summary>
		private void ResizeTo(int x)
		{
			ItemLayout l = myResizeItem;
			int next = NextVisibleSibling(l);
			HeaderItem left = l.Siblings[l.Index];
			HeaderItem right = l.Siblings[next];
			int total = left.Width + right.Width;
			int leftWidth = left.Width + (x - myResizeStartX);
			leftWidth = System.Math.Max(left.MinimalWidth, System.Math.Min(total - right.MinimalWidth, leftWidth));
			if (total <= 0 || leftWidth == left.Width)
				return;
			myResizeStartX += leftWidth - left.Width;
			double[] ratios = InternalRatios(l.Siblings);
			double pair = ratios[l.Index] + ratios[next];
			ratios[l.Index] = pair * leftWidth / total;
			ratios[next] = pair - ratios[l.Index];
			l.Siblings.WidthRatios = ratios;
			RecalcWidths();
			Invalidate();
		}

		private static bool SameRatios(double[] a, double[] b)
		{
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		private static double[] InternalRatios(HeaderItemCollection items)
		{
			double[] ratios = new double[items.Count];
			for (int i = 0; i < ratios.Length; i++)
				ratios[i] = items[i].InternalWidthRatio;
			return ratios;
		}

		#endregion

		#region Undoable actions

		[Serializable]
		private class ChangeSortingAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private HeaderControl myHeader;
			private int myOldColumn;
			private bool myOldAscending;
			private int myNewColumn;
			private bool myNewAscending;

			public ChangeSortingAction(HeaderControl header, int oldColumn, bool oldAscending, int newColumn, bool newAscending)
			{
				myHeader = header;
				myOldColumn = oldColumn;
				myOldAscending = oldAscending;
				myNewColumn = newColumn;
				myNewAscending = newAscending;
			}

			public string GetActionName()
			{
				return "Change Sorting";
			}

			public UndoAction PerformUserAction()
			{
				myHeader.ApplySorting(myNewColumn, myNewAscending);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myHeader.ApplySorting(myOldColumn, myOldAscending);
				return this;
			}
		}

		[Serializable]
		private class ChangeColumnWidthsAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private HeaderControl myHeader;
			private int myParentColumn;
			private int myFromColumn;
			private double[] myOldRatios;
			private double[] myNewRatios;

			public ChangeColumnWidthsAction(HeaderControl header, int parentColumn, int fromColumn, double[] oldRatios, double[] newRatios)
			{
				myHeader = header;
				myParentColumn = parentColumn;
				myFromColumn = fromColumn;
				myOldRatios = oldRatios;
				myNewRatios = newRatios;
			}

			public string GetActionName()
			{
				return "Resize Column";
			}

			public UndoAction PerformUserAction()
			{
				myHeader.ApplyWidthRatios(myParentColumn, myFromColumn, myNewRatios);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myHeader.ApplyWidthRatios(myParentColumn, myFromColumn, myOldRatios);
				return this;
			}
		}

		[Serializable]
		private class MoveColumnAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private HeaderControl myHeader;
			private int myParentColumn;
			private int myFromIndex;
			private int myToIndex;

			public MoveColumnAction(HeaderControl header, int parentColumn, int fromIndex, int toIndex)
			{
				myHeader = header;
				myParentColumn = parentColumn;
				myFromIndex = fromIndex;
				myToIndex = toIndex;
			}

			public string GetActionName()
			{
				return "Move Column";
			}

			public UndoAction PerformUserAction()
			{
				myHeader.MoveColumn(myParentColumn, myFromIndex, myToIndex);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myHeader.MoveColumn(myParentColumn, myToIndex, myFromIndex);
				return this;
			}
		}

		#endregion
	}
}
