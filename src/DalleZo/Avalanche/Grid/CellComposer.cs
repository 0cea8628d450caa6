/*
 * Lays out a grid's cells as rectangles by pairing a row LengthComposer, which owns vertical
 * positions and lengths, with a column LengthComposer, which owns horizontal ones. GroupCells is
 * the only shown way to build instances. It passes row heights and column widths to
 * LengthComposer.GroupLengths along with the group rectangle's extent, then creates one
 * CellComposer for every row-group and column-group pair. Each rectangle getter takes x and width
 * from the column side and y and height from the row side. Offsets set through the properties
 * therefore move every rectangle this composer returns.
 */
using System;
using System.Drawing;

namespace DalleZo.Avalanche.Grid
	{
	public class CellComposer
		{
		LengthComposer myRows;
		LengthComposer myColumns;
		/// <summary>
		/// Height of the group band at the top of the column header area; only GroupCells sets it,
		/// so it stays zero unless a group height was passed there.
		/// </summary>
		private int myColumnHeaderGroupHeight;

		/// <summary>
		/// Private, so instances come only from GroupCells. Each composer keeps clones rather than
		/// the array entries, because GroupCells hands the same row composer to every column group
		/// and the same column composer to every row group.
		/// </summary>
		private CellComposer(LengthComposer rowComposer, LengthComposer columnComposer)
			{
			myRows = rowComposer.Clone();
			myColumns = columnComposer.Clone();
			}

		#region Properties
		/// <summary>
		/// Width maps to the column composer and Height to the row composer, matching x and y in
		/// every rectangle built below.
		/// </summary>
		public Size PositionOffset
			{
			get { return new Size(myColumns.PositionOffset, myRows.PositionOffset); }
			set
				{
				myColumns.PositionOffset = value.Width;
				myRows.PositionOffset = value.Height;
				}
			}

		public Point IndexOffset
			{
			get { return new Point(myColumns.IndexOffset, myRows.IndexOffset); }
			set
				{
				myColumns.IndexOffset = value.X;
				myRows.IndexOffset = value.Y;
				}
			}

		/// <summary>
		/// The row header takes horizontal space, so its width lives in the column composer's
		/// header length; ColumnHeaderHeight is the mirror case, stored in the row composer.
		/// </summary>
		public int RowHeaderWidth
			{
			get { return myColumns.HeaderLength; }
			set { myColumns.HeaderLength = value; }
			}

		public int ColumnHeaderHeight
			{
			get { return myRows.HeaderLength; }
			set { myRows.HeaderLength = value; }
			}

		/// <summary>
		/// Read-only here; the row composer's header length already includes this band, because
		/// GroupCells adds it to the column header height.
		/// </summary>
		public int ColumnHeaderGroupHeight
			{
			get { return myColumnHeaderGroupHeight; }
			}

		/// <summary>
		/// Horizontal grid lines separate rows, so their width belongs to the row composer;
		/// vertical lines belong to the column composer.
		/// </summary>
		public int HGridLinesWidth
			{
			get { return myRows.GridLinesWidth; }
			set { myRows.GridLinesWidth = value; }
			}
		public int VGridLinesWidth
			{
			get { return myColumns.GridLinesWidth; }
			set { myColumns.GridLinesWidth = value; }
			}

		public int RowCount
			{
			get { return myRows.Count; }
			}

		public int ColumnCount
			{
			get { return myColumns.Count; }
			}

		public int CellCount
			{
			get { return RowCount * ColumnCount; }
			}

		public int FromRowIndex
			{
			get { return myRows.IndexOffset; }
			}

		/// <summary>
		/// Inclusive last index: IndexOffset 10 with Count 5 gives rows 10 to 14; with Count 0 the
		/// result is one below FromRowIndex, an empty range.
		/// </summary>
		public int ToRowIndex
			{
			get { return (myRows.IndexOffset + myRows.Count) - 1; }
			}

		public int FromColumnIndex
			{
			get { return myColumns.IndexOffset; }
			}

		public int ToColumnIndex
			{
			get { return (myColumns.IndexOffset + myColumns.Count) - 1; }
			}
		#endregion //Properties

		#region Geometrical method
		#region Getters
		public int RowPosition(int rowIndex)
			{
			return myRows.Position(rowIndex);
			}
		public int ColumnPosition(int colIndex)
			{
			return myColumns.Position(colIndex);
			}
		public int RowHeight(int rowIndex)
			{
			return myRows.Length(rowIndex);
			}
		public int ColumnWidth(int colIndex)
			{
			return myColumns.Length(colIndex);
			}

		/// <summary> Returns the rectangle containing the column headers.</summary>
		public Rectangle ColumnHeaderRectangle()
			{
			return new Rectangle(myColumns.PositionOffset, myRows.PositionOffset, myColumns.TotalLength, myRows.HeaderLength);
			}

		/// <summary> Returns the rectangle containing the column header groups.
		/// Returns <see cref="Rectangle.Empty"/> if no column header group is to be displayed (ColumnHeaderGroupHeight = 0)</summary>
		public Rectangle ColumnHeaderGroupsRectangle()
			{
			// A zero band yields Rectangle.Empty rather than a zero-height rectangle at the header
			// origin.
			if (ColumnHeaderGroupHeight == 0)
				return Rectangle.Empty;
			return new Rectangle(myColumns.PositionOffset, myRows.PositionOffset, myColumns.TotalLength, ColumnHeaderGroupHeight);
			}

		public Rectangle RowRectangle(int rowIndex)
			{
			return new Rectangle(myColumns.PositionOffset, RowPosition(rowIndex), myColumns.TotalLength, RowHeight(rowIndex));
			}
		public Rectangle ColumnRectangle(int colIndex)
			{
			return new Rectangle(ColumnPosition(colIndex), myRows.PositionOffset, ColumnWidth(colIndex), myRows.TotalLength);
			}

		public Rectangle CellRectangle(int rowIndex, int colIndex)
			{
			return new Rectangle(ColumnPosition(colIndex), RowPosition(rowIndex), ColumnWidth(colIndex), RowHeight(rowIndex));
			}

		/// <summary>
		/// When isStandAlone is false, the column header shares its band with the group band above
		/// it, so the cell is moved down and shortened by ColumnHeaderGroupHeight. With a 20-pixel
		/// header and an 8-pixel group band the header length is 28, and the cell starts 8 below
		/// the offset with height 20. When isStandAlone is true the cell fills the whole 28.
		/// </summary>
		public Rectangle ColumnHeaderCellRectangle(int colIndex,bool isStandAlone)
			{
			int x = ColumnPosition(colIndex);
			int y = myRows.PositionOffset;
			int w = ColumnWidth(colIndex);
			int h = myRows.HeaderLength;
			if (!isStandAlone)
				{
				y += ColumnHeaderGroupHeight;
				h -= ColumnHeaderGroupHeight;
				}
			return new Rectangle(x, y, w, h);
			}

		public Rectangle RowHeaderCellRectangle(int rowIndex)
			{
			return new Rectangle(myColumns.PositionOffset, RowPosition(rowIndex), myColumns.HeaderLength, RowHeight(rowIndex));
			}

		public int[] RowPositions()
			{
			return myRows.GetPositions();
			}

		public int[] ColumnPositions()
			{
			return myColumns.GetPositions();
			}
		#endregion //Getters
		#endregion //Geometrical method

		#region public Group method
		/// <summary>
		/// Row grouping uses the column header height plus the group band height as its header
		/// length, and column grouping uses the row header width; each repeat flag travels with its
		/// header.
		/// </summary>
		public static CellComposer[] GroupCells(Rectangle groupRect, int columnHeaderHeight, int columnHeaderGroupHeight, bool repeatColumnHeader, int rowHeaderWidth, bool repeatRowHeader, int hGridLinesWidth, int vGridLinesWidth, int[] rowHeights, int[] columnWidths)
			{
			int totalColumnHeaderH = columnHeaderHeight + columnHeaderGroupHeight;
			LengthComposer[] rowComposers = LengthComposer.GroupLengths(groupRect.Y, totalColumnHeaderH, repeatColumnHeader, hGridLinesWidth, rowHeights, groupRect.Height);
			LengthComposer[] columnComposers = LengthComposer.GroupLengths(groupRect.X, rowHeaderWidth, repeatRowHeader, vGridLinesWidth, columnWidths, groupRect.Width);

			CellComposer[] composers = new CellComposer[rowComposers.Length * columnComposers.Length];
			for (int i = 0; i < rowComposers.Length; i++)
				for (int j = 0; j < columnComposers.Length; j++)
					{
					// Row-major order: with 2 row groups and 3 column groups there are 6
					// composers, and row group 1 with column group 2 lands at 2 + 1 * 3 = 5.
					int index = j + i * columnComposers.Length;
					composers[index] = new CellComposer(rowComposers[i], columnComposers[j]);
					composers[index].myColumnHeaderGroupHeight = columnHeaderGroupHeight;
					}
			return composers;
			}
		#endregion //public Group method


		}

	public class RectRegion
		{
		public RectRegion()
			{
			}

		public RectRegion(Rectangle r)
			{
			}
		public RectRegion(RectRegion other)
			{

			}
		/// <summary>
		/// Squared distance between two rectangles, built from their horizontal and vertical gaps;
		/// zero when they overlap or touch.
		/// </summary>
		private int dst2(Rectangle r1, Rectangle r2)
			{
			int dx = dstX(r1, r2);
			int dy = dstY(r1, r2);

			return dx * dx + dy * dy;
			}
		private int dstX(Rectangle r1, Rectangle r2)
			{
			// Swapping so r1 is leftmost makes the gap r2.Left - r1.Right. For example, r1 at 0
			// with width 10 and r2 at 15 give 5. Overlapping spans give a negative value, which is
			// clamped to 0.
			if (r1.Left > r2.Left)
				return dstX(r2, r1);

			int res = r2.Left - r1.Right;
			if (res < 0)
				res = 0;
			return res;
			}

		private int dstY(Rectangle r1, Rectangle r2)
			{
			// Same ordering and clamping as dstX, applied to Top and Bottom.
			if (r1.Top > r2.Top)
				return dstY(r2, r1);

			int res = r2.Top - r1.Bottom;
			if (res < 0)
				res = 0;
			return res;
			}
		}

	}
