/*
 * Holds a tree of TreeNodeAdv nodes read in full from the model, and flattens its expanded part
 * into an ordered row list, where the index is the row number. Painting and hit testing both place
 * rows with GetRowBounds and place cells with GetControlBounds, so a click always lands on what
 * was drawn there. Anything that changes the row list (expansion, columns, a new model) goes
 * through FullUpdate, which rebuilds the rows and the scroll bar before repainting. Model events
 * rebuild every node and carry expansion and selection over by Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility.Tree.NodeControls;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// A tree with columns that shows an ITreeModel. Every row is drawn by the node controls: each
	/// control draws one value of the row's node in its column, and a check box control changes its
	/// value when clicked. Rows scroll vertically; nodes with children expand and collapse with the
	/// plus/minus glyph, a double click or the arrow keys.
	/// </summary>
	public class TreeViewAdv : Control
	{
		#region Constants

		/// <summary>
		/// INDENT is the pixel width of each nesting level and of the glyph cell; a 9-pixel glyph
		/// is centred in it, (16 - 9) / 2 = 3 pixels in.
		/// </summary>
		private const int INDENT = 16;
		private const int GLYPH_SIZE = 9;
		private const int CONTROL_SPACING = 3;
		private const int DEFAULT_ROW_HEIGHT = 18;
		private const int DEFAULT_HEADER_HEIGHT = 20;

		#endregion

		#region Fields

		private ITreeModel _model;
		private TreeNodeAdv _root;
		/// <summary>
		/// Rows in display order, holding every node whose ancestors are all expanded. Only
		/// FullUpdate rebuilds this list, so it is stale until FullUpdate runs.
		/// </summary>
		private readonly List<TreeNodeAdv> _rows = new List<TreeNodeAdv>();
		/// <summary>
		/// Nodes in the order they were selected; the last one is SelectedNode.
		/// </summary>
		private readonly List<TreeNodeAdv> _selection = new List<TreeNodeAdv>();
		private readonly TreeColumnCollection _columns;
		private readonly NodeControlCollection _nodeControls;
		private readonly VScrollBar _vScrollBar;
		private TreeSelectionMode _selectionMode = TreeSelectionMode.Single;
		private BorderStyle _borderStyle = BorderStyle.None;
		private bool _useColumns;
		private bool _fullRowSelect;
		private Color _lineColor = SystemColors.ControlDark;
		private Color _dragDropMarkColor = Color.Black;
		private readonly int _rowHeight = DEFAULT_ROW_HEIGHT;

		#endregion

		public TreeViewAdv()
		{
			// The control paints everything itself, double-buffered, and ResizeRedraw repaints the
			// whole control when its size changes.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;

			_columns = new TreeColumnCollection(this);
			_nodeControls = new NodeControlCollection(this);
			// An empty root gives an empty row list until a model is set.
			_root = new TreeNodeAdv(this, null, null);

			_vScrollBar = new VScrollBar();
			_vScrollBar.Dock = DockStyle.Right;
			_vScrollBar.Visible = false;
			// Rows are placed from the scroll bar's Value, so every scroll needs a repaint.
			_vScrollBar.ValueChanged += delegate { Invalidate(); };
			Controls.Add(_vScrollBar);
		}

		#region Properties

		/// <summary>
		/// The model shown; a new model is read from the start, and nodes it adds or removes later
		/// show at once.
		/// </summary>
		[Browsable(false)]
		public ITreeModel Model
		{
			get { return _model; }
			set
			{
				// Setting the same model again does nothing, so expansion and selection are kept.
				if (_model == value)
					return;
				if (_model != null)
				{
					// The old model is unhooked so that its later changes no longer reload this
					// tree.
					_model.NodesInserted -= Model_NodesChanged;
					_model.NodesRemoved -= Model_NodesChanged;
					_model.StructureChanged -= Model_StructureChanged;
				}
				_model = value;
				if (_model != null)
				{
					_model.NodesInserted += Model_NodesChanged;
					_model.NodesRemoved += Model_NodesChanged;
					_model.StructureChanged += Model_StructureChanged;
				}
				// The old nodes are all replaced, so the selection cannot refer to them. No
				// expansion is carried over, unlike Reload.
				_selection.Clear();
				_root = new TreeNodeAdv(this, null, null);
				ReadChildren(_root, new TreePath());
				FullUpdate();
			}
		}

		/// <summary>
		/// The invisible node above the top-level nodes.
		/// </summary>
		[Browsable(false)]
		public TreeNodeAdv Root
		{
			get { return _root; }
		}

		public Collection<TreeColumn> Columns
		{
			get { return _columns; }
		}

		public Collection<NodeControl> NodeControls
		{
			get { return _nodeControls; }
		}

		[DefaultValue(false)]
		public bool UseColumns
		{
			get { return _useColumns; }
			set
			{
				_useColumns = value;
				FullUpdate();
			}
		}

		[DefaultValue(false)]
		public bool FullRowSelect
		{
			get { return _fullRowSelect; }
			set
			{
				_fullRowSelect = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The colour of the lines joining the nodes and of the expansion glyphs.
		/// </summary>
		public Color LineColor
		{
			get { return _lineColor; }
			set
			{
				_lineColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The colour that marks where a dragged node would be dropped.
		/// </summary>
		public Color DragDropMarkColor
		{
			get { return _dragDropMarkColor; }
			set { _dragDropMarkColor = value; }
		}

		[DefaultValue(TreeSelectionMode.Single)]
		public TreeSelectionMode SelectionMode
		{
			get { return _selectionMode; }
			set { _selectionMode = value; }
		}

		[DefaultValue(BorderStyle.None)]
		public BorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set
			{
				_borderStyle = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The node selected last, or null.
		/// </summary>
		[Browsable(false)]
		public TreeNodeAdv SelectedNode
		{
			// Returns the most recently added node of the selection.
			get { return (_selection.Count > 0) ? _selection[_selection.Count - 1] : null; }
			set
			{
				// The setter always leaves at most one selected node; null, or a node of another
				// tree, clears the selection. EnsureVisible then expands the node's ancestors and
				// scrolls it into view.
				_selection.Clear();
				if (value != null && value.Tree == this)
				{
					_selection.Add(value);
					EnsureVisible(value);
				}
				Invalidate();
			}
		}

		private int HeaderHeight
		{
			// There is no header strip without columns, so rows start right under the border.
			get { return _useColumns ? DEFAULT_HEADER_HEIGHT : 0; }
		}

		private int BorderWidth
		{
			get { return (_borderStyle == BorderStyle.None) ? 0 : 1; }
		}

		private int FirstVisibleRow
		{
			// A hidden scroll bar means every row fits, so drawing starts at row 0.
			get { return _vScrollBar.Visible ? _vScrollBar.Value : 0; }
		}

		private int VisibleRowCount
		{
			// For example, a height of 200 with headers (20) and a border (1 + 1) gives 178 / 18 =
			// 9 rows. The result is at least 1, so a tiny control still gives a non-zero
			// LargeChange.
			get { return Math.Max(1, (ClientSize.Height - HeaderHeight - 2 * BorderWidth) / _rowHeight); }
		}

		#endregion

		#region Events

		public event EventHandler<TreeViewAdvEventArgs> Expanded;

		public event EventHandler<TreeViewAdvEventArgs> Collapsed;

		public event EventHandler<TreeColumnEventArgs> ColumnWidthChanged;

		#endregion

		#region Updates

		/// <summary>
		/// Lays the rows out again and repaints.
		/// </summary>
		public void FullUpdate()
		{
			// The rows are rebuilt before UpdateScrollBar, because it sizes the bar from
			// _rows.Count.
			_rows.Clear();
			AddRows(_root);
			UpdateScrollBar();
			Invalidate();
		}

		public void UpdateHeaders()
		{
			// Repaints only the header strip and the top border above it.
			Invalidate(new Rectangle(0, 0, ClientSize.Width, HeaderHeight + BorderWidth));
		}

		public void ChangeColumnWidth(TreeColumn column)
		{
			// A width change moves cells but not rows, so a repaint is enough and the row list is
			// kept.
			if (ColumnWidthChanged != null)
				ColumnWidthChanged(this, new TreeColumnEventArgs(column));
			Invalidate();
		}

		/// <summary>
		/// The path of model objects down to the node.
		/// </summary>
		public TreePath GetPath(TreeNodeAdv node)
		{
			// Walks up to the root, inserting each Tag at the front, so the path runs from the top
			// down; for C under B under A it is [A, B, C]. The root and null give an empty path.
			List<object> path = new List<object>();
			while (node != null && node != _root)
			{
				path.Insert(0, node.Tag);
				node = node.Parent;
			}
			return new TreePath(path.ToArray());
		}

		internal bool IsNodeSelected(TreeNodeAdv node)
		{
			return _selection.Contains(node);
		}

		internal void OnExpandedChanged(TreeNodeAdv node)
		{
			// The rows are rebuilt before the events fire, so handlers see the new layout.
			FullUpdate();
			if (node.IsExpanded && Expanded != null)
				Expanded(this, new TreeViewAdvEventArgs(node));
			if (!node.IsExpanded && Collapsed != null)
				Collapsed(this, new TreeViewAdvEventArgs(node));
		}

		/// <summary>
		/// Replaces the node's children with the model's children at path, and recurses into every
		/// non-leaf child, so the whole model is read up front, not only the expanded part. A null
		/// model or null children leave the node with no children.
		/// </summary>
		private void ReadChildren(TreeNodeAdv node, TreePath path)
		{
			node.ChildList.Clear();
			if (_model == null)
				return;
			IEnumerable children = _model.GetChildren(path);
			if (children == null)
				return;
			foreach (object child in children)
			{
				TreeNodeAdv childNode = new TreeNodeAdv(this, node, child);
				// The child's path is the parent's path plus the child; path [a] with child b
				// gives [a, b], which is passed to IsLeaf and to the recursion.
				object[] childPath = new object[path.FullPath.Length + 1];
				path.FullPath.CopyTo(childPath, 0);
				childPath[childPath.Length - 1] = child;
				TreePath childTreePath = new TreePath(childPath);
				childNode.IsLeaf = _model.IsLeaf(childTreePath);
				if (!childNode.IsLeaf)
					ReadChildren(childNode, childTreePath);
				node.ChildList.Add(childNode);
			}
		}

		/// <summary>
		/// The model changed under the tree: it is read again, keeping what was expanded and
		/// selected where the same model objects are still there.
		/// </summary>
		private void Model_NodesChanged(object sender, TreeModelEventArgs e)
		{
			Reload();
		}

		private void Model_StructureChanged(object sender, TreePathEventArgs e)
		{
			Reload();
		}

		private void Reload()
		{
			// Tags are collected before the rebuild discards the old nodes. Matching uses HashSet
			// equality, so a model object shown in two places matches both, and nodes with a null
			// Tag are never restored.
			HashSet<object> expanded = new HashSet<object>();
			CollectExpanded(_root, expanded);
			HashSet<object> selected = new HashSet<object>();
			foreach (TreeNodeAdv node in _selection)
				selected.Add(node.Tag);

			_root = new TreeNodeAdv(this, null, null);
			ReadChildren(_root, new TreePath());
			// SetExpandedSilently avoids a rebuild for each node; a single FullUpdate at the end
			// builds the rows once.
			RestoreExpanded(_root, expanded);

			_selection.Clear();
			// The surviving nodes are re-added in tree order, not selection order, so SelectedNode
			// afterwards is the last match in tree order.
			CollectSelected(_root, selected);
			FullUpdate();
		}

		private static void CollectExpanded(TreeNodeAdv node, HashSet<object> expanded)
		{
			foreach (TreeNodeAdv child in node.ChildList)
			{
				if (child.IsExpanded && child.Tag != null)
					expanded.Add(child.Tag);
				CollectExpanded(child, expanded);
			}
		}

		private static void RestoreExpanded(TreeNodeAdv node, HashSet<object> expanded)
		{
			foreach (TreeNodeAdv child in node.ChildList)
			{
				if (child.Tag != null && expanded.Contains(child.Tag))
					child.SetExpandedSilently(true);
				RestoreExpanded(child, expanded);
			}
		}

		private void CollectSelected(TreeNodeAdv node, HashSet<object> selected)
		{
			foreach (TreeNodeAdv child in node.ChildList)
			{
				if (child.Tag != null && selected.Contains(child.Tag))
					_selection.Add(child);
				CollectSelected(child, selected);
			}
		}

		/// <summary>
		/// Adds rows depth-first, parent before children, and skips the children of collapsed
		/// nodes; with A expanded over A1 and A2, and B collapsed, the rows are A, A1, A2, B.
		/// </summary>
		private void AddRows(TreeNodeAdv node)
		{
			foreach (TreeNodeAdv child in node.ChildList)
			{
				_rows.Add(child);
				if (child.IsExpanded)
					AddRows(child);
			}
		}

		/// <summary>
		/// Shows the bar only when rows overflow. Maximum is count - 1 and LargeChange is the
		/// visible count, so the largest value reachable by scrolling is count - visible: 30 rows
		/// with 9 visible give Maximum 29, and the top row is at most 21.
		/// </summary>
		private void UpdateScrollBar()
		{
			int visible = VisibleRowCount;
			bool needed = _rows.Count > visible;
			if (needed)
			{
				_vScrollBar.Minimum = 0;
				_vScrollBar.Maximum = _rows.Count - 1;
				_vScrollBar.LargeChange = visible;
				_vScrollBar.SmallChange = 1;
				// When rows shrink, Value is pulled back so that the last page stays full rather
				// than leaving blank space.
				if (_vScrollBar.Value > _rows.Count - visible)
					_vScrollBar.Value = Math.Max(0, _rows.Count - visible);
			}
			else if (_vScrollBar.Visible)
			{
				// Value is reset before the bar hides, so a later reappearance starts at the top.
				_vScrollBar.Value = 0;
			}
			_vScrollBar.Visible = needed;
		}

		private void EnsureVisible(TreeNodeAdv node)
		{
			// Each collapsed ancestor is expanded and the rows rebuilt, so that IndexOf below can
			// find the node.
			for (TreeNodeAdv parent = node.Parent; parent != null && parent != _root; parent = parent.Parent)
			{
				if (!parent.IsExpanded)
				{
					parent.SetExpandedSilently(true);
					FullUpdate();
				}
			}
			int row = _rows.IndexOf(node);
			if (row < 0 || !_vScrollBar.Visible)
				return;
			// Scrolls as little as needed: a row above the view goes to the top, and a row below
			// it goes to the bottom; with Value 10, 9 visible rows and row 25, Value becomes 17,
			// showing rows 17 to 25.
			if (row < _vScrollBar.Value)
				_vScrollBar.Value = row;
			else if (row >= _vScrollBar.Value + VisibleRowCount)
				_vScrollBar.Value = Math.Min(_vScrollBar.Maximum, row - VisibleRowCount + 1);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// A new height changes how many rows fit, and so whether the bar is needed.
			UpdateScrollBar();
		}

		#endregion

		#region Layout

		private int ContentWidth
		{
			// The width left for rows once the visible scroll bar and both border sides are taken
			// off.
			get { return ClientSize.Width - (_vScrollBar.Visible ? _vScrollBar.Width : 0) - 2 * BorderWidth; }
		}

		private Rectangle GetRowBounds(int row)
		{
			// Rows are placed relative to the first visible row: with a border of 1, headers of
			// 20, first row 2 and row 5, y = 1 + 20 + 3 * 18 = 75. Rows above the view get
			// negative y.
			int y = BorderWidth + HeaderHeight + (row - FirstVisibleRow) * _rowHeight;
			return new Rectangle(BorderWidth, y, ContentWidth, _rowHeight);
		}

		/// <summary>
		/// The left edge and width of a column; without columns the whole row is one column.
		/// </summary>
		private void GetColumnSpan(int columnIndex, out int left, out int width)
		{
			left = BorderWidth;
			width = ContentWidth;
			if (!_useColumns)
				return;
			// Without a match (the column is hidden or unknown), width stays 0 and the caller
			// skips its controls. Only visible columns add to left, as in DrawHeaders, so cells
			// line up with headers.
			width = 0;
			foreach (TreeColumn column in _columns)
			{
				if (!column.IsVisible)
					continue;
				if (column.Index == columnIndex)
				{
					width = column.Width;
					return;
				}
				left += column.Width;
			}
		}

		private Rectangle GetGlyphBounds(TreeNodeAdv node, Rectangle rowBounds)
		{
			// The glyph sits in the indent cell of the node's Level: for Level 2 it starts 2 * 16
			// + 3 = 35 pixels right of the row's left edge, and is centred vertically, (18 - 9) /
			// 2 = 4 pixels down.
			int x = rowBounds.X + node.Level * INDENT;
			return new Rectangle(x + (INDENT - GLYPH_SIZE) / 2, rowBounds.Y + (rowBounds.Height - GLYPH_SIZE) / 2,
				GLYPH_SIZE, GLYPH_SIZE);
		}

		/// <summary>
		/// Where each node control draws the node: in its column one after another, the first
		/// column after the indentation and glyph, the last control of a column taking the rest.
		/// </summary>
		private List<KeyValuePair<NodeControl, Rectangle>> GetControlBounds(TreeNodeAdv node, Rectangle rowBounds)
		{
			List<KeyValuePair<NodeControl, Rectangle>> result = new List<KeyValuePair<NodeControl, Rectangle>>();
			// Holds the next free x in each column, so the controls of one column sit side by side
			// in collection order.
			Dictionary<int, int> nextX = new Dictionary<int, int>();
			List<NodeControl> controls = new List<NodeControl>(_nodeControls);
			for (int i = 0; i < controls.Count; i++)
			{
				NodeControl control = controls[i];
				int columnIndex = _useColumns ? control.Column : 0;
				int left, width;
				GetColumnSpan(columnIndex, out left, out width);
				if (width <= 0)
					continue;
				int right = left + width;
				int x;
				if (!nextX.TryGetValue(columnIndex, out x))
				{
					// The first control of column 0 starts after the node's indent and the glyph
					// cell, (Level + 1) * INDENT; other columns start CONTROL_SPACING in from
					// their edge.
					x = left + ((columnIndex == 0) ? (node.Level + 1) * INDENT : CONTROL_SPACING);
				}

				// A control is last in its column when no later control shares the column; without
				// columns, every control shares column 0.
				bool lastInColumn = true;
				for (int j = i + 1; j < controls.Count; j++)
				{
					if ((_useColumns ? controls[j].Column : 0) == columnIndex)
					{
						lastInColumn = false;
						break;
					}
				}
				// The last control takes whatever is left of the column, and the others take their
				// measured width. For column 0 at left 1 with width 200 and Level 1, a 16-wide
				// control spans 33 to 49, and a last control starts at 52 with width 201 - 52 =
				// 149.
				int controlWidth = lastInColumn ? right - x : control.MeasureSize(node).Width;
				// Widths are clamped to the space left, and become 0 once x passes the column's
				// edge; DrawRow skips zero-width controls.
				controlWidth = Math.Max(0, Math.Min(controlWidth, right - x));
				result.Add(new KeyValuePair<NodeControl, Rectangle>(control,
					new Rectangle(x, rowBounds.Y, controlWidth, rowBounds.Height)));
				nextX[columnIndex] = x + controlWidth + CONTROL_SPACING;
			}
			return result;
		}

		private TreeNodeAdv GetNodeAt(Point point, out Rectangle rowBounds)
		{
			rowBounds = Rectangle.Empty;
			// Points in the header or border strip, or below the last row, return null with an
			// empty rowBounds. For y = 60 with a border of 1, headers of 20 and first row 0, the
			// row is (60 - 21) / 18 = 2.
			if (point.Y < BorderWidth + HeaderHeight)
				return null;
			int row = FirstVisibleRow + (point.Y - BorderWidth - HeaderHeight) / _rowHeight;
			if (row < 0 || row >= _rows.Count)
				return null;
			rowBounds = GetRowBounds(row);
			return _rows[row];
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			using (Brush back = new SolidBrush(BackColor))
				g.FillRectangle(back, ClientRectangle);

			if (_useColumns)
				DrawHeaders(g);

			// One extra row is drawn so that a partly visible row at the bottom still shows.
			int last = Math.Min(_rows.Count, FirstVisibleRow + VisibleRowCount + 1);
			// The clip keeps rows off the header and the scroll bar; the old clip is restored so
			// the border drawn afterwards is not cut off.
			Region oldClip = g.Clip;
			g.SetClip(new Rectangle(BorderWidth, BorderWidth + HeaderHeight, ContentWidth,
				ClientSize.Height - HeaderHeight - 2 * BorderWidth));
			for (int row = FirstVisibleRow; row < last; row++)
				DrawRow(g, _rows[row], GetRowBounds(row));
			g.Clip = oldClip;

			if (_borderStyle != BorderStyle.None)
			{
				Rectangle border = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
				g.DrawRectangle(SystemPens.ControlDark, border);
			}
		}

		private void DrawHeaders(Graphics g)
		{
			// Visible columns are laid out left to right with the same sums as GetColumnSpan, so
			// the headers sit over their cells.
			int x = BorderWidth;
			foreach (TreeColumn column in _columns)
			{
				if (!column.IsVisible)
					continue;
				Rectangle bounds = new Rectangle(x, BorderWidth, column.Width, HeaderHeight);
				ControlPaint.DrawButton(g, bounds, ButtonState.Normal);
				column.Draw(g, Rectangle.Inflate(bounds, -2, 0), Font);
				x += column.Width;
			}
		}

		private void DrawRow(Graphics g, TreeNodeAdv node, Rectangle rowBounds)
		{
			bool selected = node.IsSelected;
			List<KeyValuePair<NodeControl, Rectangle>> controls = GetControlBounds(node, rowBounds);
			if (selected)
			{
				Rectangle selection = rowBounds;
				// Without full-row select, the highlight starts at the first control, leaving the
				// indent and glyph unfilled; it turns grey (Control) while the tree has no focus.
				if (!_fullRowSelect && controls.Count > 0)
				{
					int left = controls[0].Value.Left;
					selection = new Rectangle(left, rowBounds.Y, rowBounds.Right - left, rowBounds.Height);
				}
				g.FillRectangle(Focused ? SystemBrushes.Highlight : SystemBrushes.Control, selection);
			}

			// The glyph is drawn only for non-leaf nodes that actually have children.
			if (!node.IsLeaf && node.ChildList.Count > 0)
				DrawGlyph(g, GetGlyphBounds(node, rowBounds), node.IsExpanded);

			DrawContext context = new DrawContext();
			context.Graphics = g;
			context.Font = Font;
			context.Enabled = Enabled;
			// Only the last-selected node gets the focus mark, and only while the tree has focus.
			context.DrawFocus = Focused && node == SelectedNode;
			context.DrawSelection = !selected ? DrawSelectionMode.None
				: (Focused ? DrawSelectionMode.Active : DrawSelectionMode.Inactive);
			foreach (KeyValuePair<NodeControl, Rectangle> pair in controls)
			{
				if (pair.Value.Width <= 0)
					continue;
				context.Bounds = pair.Value;
				pair.Key.Draw(node, context);
			}
		}

		private void DrawGlyph(Graphics g, Rectangle bounds, bool expanded)
		{
			using (Pen pen = new Pen(_lineColor))
			{
				g.FillRectangle(SystemBrushes.Window, bounds);
				g.DrawRectangle(pen, bounds);
				// A horizontal bar is always drawn, and the vertical one only when the node is
				// collapsed, so the glyph shows minus when expanded and plus when collapsed.
				int middleY = bounds.Top + bounds.Height / 2;
				int middleX = bounds.Left + bounds.Width / 2;
				g.DrawLine(SystemPens.WindowText, bounds.Left + 2, middleY, bounds.Right - 2, middleY);
				if (!expanded)
					g.DrawLine(SystemPens.WindowText, middleX, bounds.Top + 2, middleX, bounds.Bottom - 2);
			}
		}

		#endregion

		#region Input

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Focus is taken first, so that the new selection paints in active colours.
			Focus();
			Rectangle rowBounds;
			TreeNodeAdv node = GetNodeAt(e.Location, out rowBounds);
			if (node == null)
				return;

			if (e.Button == MouseButtons.Left && !node.IsLeaf && node.ChildList.Count > 0)
			{
				Rectangle glyph = GetGlyphBounds(node, rowBounds);
				// The 9-pixel glyph is hit-tested as 13 by 13 for an easier target. A glyph click
				// only toggles the node, and returns before the selection changes.
				glyph.Inflate(2, 2);
				if (glyph.Contains(e.Location))
				{
					node.IsExpanded = !node.IsExpanded;
					return;
				}
			}

			// Ctrl+click in Multi mode toggles the node in or out of the selection. A plain click
			// makes the node the only selection, and is skipped when it already is, which avoids
			// the scroll and repaint.
			if (_selectionMode == TreeSelectionMode.Multi && (ModifierKeys & Keys.Control) != 0)
			{
				if (_selection.Contains(node))
					_selection.Remove(node);
				else
					_selection.Add(node);
				Invalidate();
			}
			else if (SelectedNode != node || _selection.Count != 1)
			{
				SelectedNode = node;
			}

			// The press goes to the first control under the pointer, in coordinates relative to
			// that control's rectangle: a click at x 60 on a control starting at 52 arrives at x
			// 8.
			foreach (KeyValuePair<NodeControl, Rectangle> pair in GetControlBounds(node, rowBounds))
			{
				if (pair.Value.Contains(e.Location))
				{
					pair.Key.MouseDown(node, new MouseEventArgs(e.Button, e.Clicks,
						e.X - pair.Value.X, e.Y - pair.Value.Y, e.Delta));
					Invalidate();
					break;
				}
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			Rectangle rowBounds;
			TreeNodeAdv node = GetNodeAt(e.Location, out rowBounds);
			if (node != null && !node.IsLeaf && node.ChildList.Count > 0)
				node.IsExpanded = !node.IsExpanded;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!_vScrollBar.Visible)
				return;
			// Each wheel event moves 3 rows in the Delta's direction, whatever its size. The value
			// is clamped to 0 through count - visible, the range the scroll bar itself allows.
			int value = _vScrollBar.Value - Math.Sign(e.Delta) * 3;
			int max = Math.Max(0, _rows.Count - VisibleRowCount);
			_vScrollBar.Value = Math.Max(0, Math.Min(max, value));
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Arrow keys are claimed as input keys; otherwise WinForms would use them to move
			// focus between controls and OnKeyDown would not see them.
			switch (keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			TreeNodeAdv node = SelectedNode;
			// With nothing selected the row is -1, so Down selects row 0 and Up does nothing.
			int row = (node == null) ? -1 : _rows.IndexOf(node);
			switch (e.KeyCode)
			{
				case Keys.Up:
					if (row > 0)
						SelectedNode = _rows[row - 1];
					e.Handled = true;
					break;
				case Keys.Down:
					if (row + 1 < _rows.Count)
						SelectedNode = _rows[row + 1];
					e.Handled = true;
					break;
				case Keys.Left:
					// Left collapses an expanded node; otherwise it moves to the parent, unless
					// the node is already top-level.
					if (node != null && node.IsExpanded)
						node.IsExpanded = false;
					else if (node != null && node.Parent != null && node.Parent != _root)
						SelectedNode = node.Parent;
					e.Handled = true;
					break;
				case Keys.Right:
					if (node != null && node.CanExpand)
						node.IsExpanded = true;
					e.Handled = true;
					break;
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus changes switch the selection between active and inactive colours, so the tree
			// repaints.
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		#endregion

		#region Collections

		/// <summary>
		/// Keeps each column's TreeView link current and its Index equal to its position,
		/// renumbering after every change; columns after an inserted one shift up by one. Every
		/// change ends in FullUpdate.
		/// </summary>
		private class TreeColumnCollection : Collection<TreeColumn>
		{
			private readonly TreeViewAdv _tree;

			public TreeColumnCollection(TreeViewAdv tree)
			{
				_tree = tree;
			}

			protected override void InsertItem(int index, TreeColumn item)
			{
				base.InsertItem(index, item);
				item.TreeView = _tree;
				Renumber();
			}

			protected override void RemoveItem(int index)
			{
				// The removed column is detached before it leaves the list, while it can still be
				// reached by index.
				this[index].TreeView = null;
				base.RemoveItem(index);
				Renumber();
			}

			protected override void SetItem(int index, TreeColumn item)
			{
				this[index].TreeView = null;
				base.SetItem(index, item);
				item.TreeView = _tree;
				Renumber();
			}

			protected override void ClearItems()
			{
				foreach (TreeColumn column in this)
					column.TreeView = null;
				base.ClearItems();
				// Clearing leaves nothing to renumber, so FullUpdate is called directly.
				_tree.FullUpdate();
			}

			private void Renumber()
			{
				for (int i = 0; i < Count; i++)
					this[i].Index = i;
				_tree.FullUpdate();
			}
		}

		/// <summary>
		/// Sets or clears each node control's Parent as it enters or leaves. Controls do not change
		/// the row list, so a repaint is enough, with no FullUpdate.
		/// </summary>
		private class NodeControlCollection : Collection<NodeControl>
		{
			private readonly TreeViewAdv _tree;

			public NodeControlCollection(TreeViewAdv tree)
			{
				_tree = tree;
			}

			protected override void InsertItem(int index, NodeControl item)
			{
				base.InsertItem(index, item);
				item.Parent = _tree;
				_tree.Invalidate();
			}

			protected override void RemoveItem(int index)
			{
				this[index].Parent = null;
				base.RemoveItem(index);
				_tree.Invalidate();
			}

			protected override void SetItem(int index, NodeControl item)
			{
				this[index].Parent = null;
				base.SetItem(index, item);
				item.Parent = _tree;
				_tree.Invalidate();
			}

			protected override void ClearItems()
			{
				foreach (NodeControl control in this)
					control.Parent = null;
				base.ClearItems();
				_tree.Invalidate();
			}
		}

		#endregion
	}
}
