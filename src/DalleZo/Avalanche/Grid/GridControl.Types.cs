/*
 * Holds the nested types that GridControl uses for events, row header styles, layout, resizing and
 * drag and drop. The position structs give each column or row a start and an extent, with an
 * exclusive far edge. SGridSizeInfo collects header and cell sizes. SHeaderGroupPortionInfo maps
 * part of a bitmap onto a run of columns. DndStartThrottler holds back a pending drag until the
 * pointer leaves a small rectangle around the press point.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche.Authentication;
using DalleZo.Utility.Controls;
using DalleZo.Utility;
using DalleZo.Windows.Forms;

#endregion

namespace DalleZo.Avalanche.Grid {
	/// <summary>
	/// Descendant of Control which implements table look ups
	/// </summary>
	public partial class GridControl : System.Windows.Forms.Control {

		#region Public Delegates

		public delegate void GenericGridEventHandler(GridControl source);

		public delegate void GenericGridPositionInfoEventHandler(
			GridControl source, GenericGridPositionInfoEventArgs e
		);

		#endregion

		#region Public Enums

		/// <summary>
		/// Only four distinct values exist, and every later name is an alias for one of them. Code
		/// comparing or switching on this enum cannot tell an alias from the value it equals.
		/// </summary>
		public enum ERowHeaderStyle {
			Hidden,
			Empty,
			RowNumber,
			Custom,
			// Names the option source grids use: their row header cells are drawn by the data
			// source, and the combined summary style stays Custom.
			Cell = Custom,
			RowNumbers = RowNumber,
			Sorting = Custom,
			ResetSorting = Custom,
			// The RSS item list shows no row header.
			HideSelected = Hidden,
			// Names the quotes board uses to hide and show its row headers.
			None = Hidden,
			NoRowHeaders = Hidden,
			ShowRowHeaders = RowNumber
		}

		#endregion

		#region Public Event Police

		public partial class GenericGridPositionInfoEventArgs : EventArgs {
			public GenericGridPositionInfoEventArgs(SPositionInfo posInfo, bool isHandled) {
				PosInfo = posInfo;
				IsHandled = isHandled;
			}
		}

		#endregion

		#region Private Structures

		/// <summary>
		/// A new instance has every field at zero, so active is false. isColumnResizing decides
		/// whether rowOrColIndex counts columns or rows.
		/// </summary>
		protected internal struct ResizeInfo {
			public bool active;
			public bool isColumnResizing;
			public Point prvPosition;
			public int rowOrColIndex;
		}

		internal struct SColumnDndInfo {
			internal bool isActive;
			internal int colIndex;
			internal SColumnPositionInfo pi;
			internal int columnStartDx;
			internal bool wasDragged;
		}

		/// <summary>
		/// Right is exclusive: Position 40 and Width 25 give Left 40 and Right 65, the first pixel
		/// after the column.
		/// </summary>
		internal struct SColumnPositionInfo {
			internal int Index;
			internal int Position;
			internal int Width;

			internal int Left {
				get { return Position; }
			}
			internal int Right {
				get { return Position + Width; }
			}
		}

		private struct SGridRangeInfo {
			public int FromRow, ToRow, FromColumn, ToColumn;
			public bool ColumnHeader, RowHeader;
		}

		internal struct SGridSizeInfo {
			public int ColumnHeaderGroupsHeight;
			public int[] ColumnHeaderGroupWidths;
			public int ColumnHeaderHeight;
			public int RowHeaderWidth;
			public int[] RowHeights;
			public int[] ColumnWidths;
		}

		/// <summary>
		/// ToIndex is inclusive: FromIndex 3 and Count 4 give ToIndex 6. The setter uses the
		/// current FromIndex, so set FromIndex first. Setting ToIndex to FromIndex minus one gives
		/// Count 0.
		/// </summary>
		private struct SIndexRange  {
			public int FromIndex;
			public int Count;

			public int ToIndex {
				get { return FromIndex + Count - 1; }
				set { Count = value - FromIndex + 1; }
			}
		}

		private struct SHeaderGroupPortionInfo {

			public int GroupIndex;
			public int FromColIndex;
			public int ColCount;

			public Bitmap SrcBitmap;
			public int SrcLeftOffset;
			public int SrcRightOffset;

			public int DstLeftOffset;

			/// <summary>
			/// Trims both offsets from the bitmap: a width of 100 with offsets 4 and 6 gives 92.
			/// SrcBitmap must be set. DstWidth equals it, so the portion is drawn unscaled.
			/// </summary>
			public int SrcWidth {
				get { return SrcBitmap.Width - SrcLeftOffset - SrcRightOffset; }
			}
			public int DstWidth {
				get { return SrcWidth; }
			}

			/// <summary>
			/// The range is half open: FromColIndex 2 and ColCount 3 match columns 2 to 4, and
			/// ColCount 0 matches none.
			/// </summary>
			public bool IsColumnInPortion(int colIndex) {
				return (FromColIndex <= colIndex) && (colIndex < FromColIndex + ColCount);
			}
		}

		internal struct SRowDndInfo {
			internal bool isActive;
			internal int rowIndex;
			internal SRowPositionInfo pi;
			internal bool isFullSelect;
			internal bool wasDragged;
		}

		internal struct SRowPositionInfo {
			internal int Index;
			internal int Position;
			internal int Height;

			internal int Top {
				get { return Position; }
			}
			/// <summary>
			/// Exclusive like Right: Position 10 and Height 18 give Bottom 28.
			/// </summary>
			internal int Bottom {
				get { return Position + Height; }
			}
		}

		#endregion

		#region Private Classes

		/// <summary>
		/// Supports delayed start of d and d operation
		/// </summary>
		private class DndStartThrottler {
			private bool myDndPossible = false;
			private Rectangle myDndBoundsRect = Rectangle.Empty;
			/// <summary>
			/// Stays -1 until SetDndPossible runs. ClearDndPossible leaves the index and rectangle
			/// as they are.
			/// </summary>
			private int myDndIndex = -1;

			public void SetDndPossible(Point startPt, int dndIndex) {
				myDndPossible = true;
				myDndIndex = dndIndex;
				SetDndBoundsRect(startPt);
			}

			public bool IsDndPossible {
				get { return myDndPossible; }
			}

			/// <summary>
			/// A point still inside the rectangle returns false, so small pointer jitter after a
			/// press does not start a drag.
			/// </summary>
			public bool IsDndStartLocation(Point curPt) {
				if (!myDndPossible) {
					return false;
				}
				return !myDndBoundsRect.Contains(curPt);
			}

			public int DndIndex {
				get { return myDndIndex; }
			}

			public void ClearDndPossible() {
				myDndPossible = false;
			}

			/// <summary>
			/// Centres a DragSize rectangle on the press point. With a 4 by 4 size at (100, 50), it
			/// starts at (98, 48). Contains excludes the right edge, so x 102 counts as outside.
			/// </summary>
			private void SetDndBoundsRect(Point startPt) {
				Size dragSize = SystemInformation.DragSize;
				int dragSizeHalfCX = dragSize.Width/2;
				int dragSizeHalfCY = dragSize.Height/2;
				Point leftTopPt = new Point(startPt.X - dragSizeHalfCX, startPt.Y - dragSizeHalfCY);

				myDndBoundsRect = new Rectangle(leftTopPt, dragSize);
			}
		}

		#endregion
	}
}
