/*
 * Describes grid column headers and their collection, and keeps two width models in step: pixel
 * widths and fractional shares of the total. Each header setter except WidthPercent, and each
 * collection change, calls OnGridStructChanged on the owning grid when one is set. The collection
 * also keeps a text-to-index map, which Add extends and the other structural changes rebuild.
 * LengthPercentsCalculator converts between pixel widths and shares, for example when a column is
 * resized while the total width stays the same. GridColumnHeaderGroup describes a run of adjacent
 * columns and answers containment and overlap questions about column ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security;
using System.Xml.Serialization;
using System.Web.Services.Protocols;

using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.Grid
{
    // -----------------------------------------------------
    // GridControl.GridColumnHeaders
    // -----------------------------------------------------

    /// <summary>
    /// One column header item.
    /// </summary>
    public class GridColumnHeader
    {
        #region Members_

        object myExtId;
        string myText;
        DrawingResourceKit.EHorAlign myHAlign;
        int myWidth;
        ESortDirectionArrow mySortArrow;
        /// <summary>
        /// When this is non-null, a setter that changes the header calls OnGridStructChanged on it.
        /// When it is null, changes to the header are silent.
        /// </summary>
        internal GridControl myGrid;
        /// <summary>
        /// This is the column's fraction of the total width (for example 0.25). The Width setter
        /// does not update it, so it goes stale until the collection recomputes it.
        /// </summary>
        double myPercent;

        #endregion Members_

        public GridColumnHeader()
        {
            // The setters call notifyGrid, but myGrid is still null during construction, so no
            // notification fires.
            ExtId = null;
            Text = "";
            HAlign = EHorAlign.Left;
            Width = 100;
        }

        public GridColumnHeader(object aExtId, string aText, DrawingResourceKit.EHorAlign aHAlign, int aWidth)
        {
            ExtId = aExtId;
            Text = aText;
            HAlign = aHAlign;
            Width = aWidth;
        }

        //	PROPERTIES

        internal void clear()
        {
            // Width is left as it is. Because each setter notifies and notifyGrid is called again
            // at the end, the grid can receive four notifications.
            ExtId = null;
            Text = "";
            HAlign = EHorAlign.Left;
            notifyGrid();
        }

        public object ExtId
        {
            get
            {
                return myExtId;
            }
            set
            {
                myExtId = value;
                notifyGrid();
            }
        }

        public string Text
        {
            get
            {
                return myText;
            }
            set
            {
                myText = value;
                notifyGrid();
            }
        }

        public DrawingResourceKit.EHorAlign HAlign
        {
            get
            {
                return myHAlign;
            }
            set
            {
                myHAlign = value;
                notifyGrid();
            }
        }

        public int Width
        {
            get
            {
                return myWidth;
            }
            set
            {
                myWidth = value;
                notifyGrid();
            }
        }

        public ESortDirectionArrow SortArrow
        {
            get
            {
                return mySortArrow;
            }
            set
            {
                // Unlike the other setters, this one notifies only on a real change, so assigning
                // the same arrow again does not trigger a grid update.
                if (value != mySortArrow)
                {
                    mySortArrow = value;
                    notifyGrid();
                }
            }
        }

        //	INTERNAL FUNCS

        public void ModifyCellKit(ref DrawingResourceKit.CellKitPair aKit)
        {
            // NotSet means the header has no preference, so the kit keeps whatever alignment it
            // already carries.
            if (myHAlign != EHorAlign.NotSet)
                aKit.HorizontalAlignment = myHAlign;
        }

        private void notifyGrid()
        {
            if (myGrid != null)
                myGrid.OnGridStructChanged();
        }

        public double WidthPercent
        {
            get
            {
                return myPercent;
            }
            set
            {
                // This does not notify the grid or touch Width. The share only affects layout once
                // ApplyPercents turns it into pixels.
                myPercent = value;
            }
        }
    }

    /// <summary>
    /// Collection of GridControl's column headers.
    /// </summary>
    public class GridColumnHeaderCollection : CollectionBase
    {
        #region Members_

        GridControl myGrid;
        /// <summary>
        /// Maps header text to column index; if texts are duplicated, the first occurrence
        /// keeps the map entry.
        /// </summary>
        Hashtable myTextToIndexMap = new Hashtable();

        // a data memebr to support grid view updating
        bool myUpdateWidthPercents;

        #endregion Members_

        //	PUBLIC FUNCS

        internal GridColumnHeaderCollection(GridControl grid)
        {
            myGrid = grid;
        }

        public void Add(GridColumnHeader item)
        {
            List.Add(item);
            // A new item always sits at index Count - 1. The map entry is added only if the text
            // is not already present, so the first column with a given text keeps the mapping
            // without a full rebuild.
            if (!myTextToIndexMap.Contains(item.Text))
                myTextToIndexMap.Add(item.Text, List.Count - 1);

            // With percent tracking on, the shares are recomputed from the pixel widths, so the
            // new column takes its share and the others shrink.
            if (myUpdateWidthPercents)
                CalculatePercents();

            notifyGrid();
        }

        public void AddAt(int index, GridColumnHeader item)
        {
            List.Insert(index, item);
            // Inserting shifts every later index, so the whole map is rebuilt. Remove and RemoveAt
            // do the same.
            recalcTextToIndexMap();

            if (myUpdateWidthPercents)
                CalculatePercents();

            notifyGrid();
        }

        public void Remove(GridColumnHeader item)
        {
            List.Remove(item);
            recalcTextToIndexMap();

            if (myUpdateWidthPercents)
                CalculatePercents();

            notifyGrid();
        }

        public void RemoveAt(int index)
        {
            List.RemoveAt(index);
            recalcTextToIndexMap();

            if (myUpdateWidthPercents)
                CalculatePercents();

            notifyGrid();
        }

        public new void Clear()
        {
            base.Clear();
            // No percent recalculation is needed, because no columns remain.
            myTextToIndexMap.Clear();
            notifyGrid();
        }

        public GridColumnHeader this[int index]
        {
            get
            {
                return (GridColumnHeader)List[index];
            }
        }

        public void ChangeItemText(GridColumnHeader item, string newText)
        {
            // The lookup uses the item's current text, not its identity. If an earlier column has
            // the same text, that column's index is found, and nothing happens only if the text is
            // missing from the map.
            int index = IndexFromText(item.Text);
            if (index >= 0)
            {
                // The header's Text setter notifies the grid itself.
                item.Text = newText;
                // The new text may already stand on another column, so the map is rebuilt.
                recalcTextToIndexMap();
            }
        }

        public int IndexFromText(string text)
        {
            object oIndex = myTextToIndexMap[text];
            // Hashtable returns null for a key it does not hold, which becomes -1 here.
            if (oIndex == null)
                return -1;
            else
                return (int)oIndex;
        }

        //	PRIVATE/INTERNAL FUNCS

        private void notifyGrid()
        {
            if (myGrid != null)
                myGrid.OnGridStructChanged();
        }

        public int[] Widths
        {
            get
            {
                // This returns a new array each time, so changing it does not resize any column.
                int[] widths = new int[Count];
                for (int i = 0; i < Count; ++i)
                {
                    widths[i] = this[i].Width;
                }
                return widths;
            }
            set
            {
                // Extra values are ignored, and columns past the end of the given array keep their
                // widths. Each header's Width setter also notifies the grid.
                int minCount = Math.Min(value.Length, Count);
                for (int i = 0; i < minCount; ++i)
                {
                    this[i].Width = value[i];
                }

                // This runs whether or not UpdateWidthPercents is on.
                CalculatePercents();

                notifyGrid();
            }
        }

        public double[] WidthPercents
        {
            get
            {
                double[] widths = new double[Count];
                for (int i = 0; i < Count; ++i)
                {
                    widths[i] = this[i].WidthPercent;
                }
                return widths;
            }
            set
            {
                // Only the stored shares change; no width or notification follows.
                int minCount = Math.Min(value.Length, Count);
                for (int i = 0; i < minCount; ++i)
                {
                    this[i].WidthPercent = value[i];
                }
            }
        }

        public void CalculatePercents()
        {
            // For example, widths [100, 100, 200] give shares [0.25, 0.25, 0.5].
            WidthPercents = LengthPercentsCalculator.GetPercentsFromLengths(Widths);
        }

        public void ApplyPercents(int totalLength)
        {
            // Lengths are rounded, and the last one absorbs the rounding difference so they add up
            // to totalLength exactly. For example, [0.5, 1/6, 1/3] of 400 gives [200, 66.67→67,
            // 133.33→133], which sums to 400.
            int[] widths = LengthPercentsCalculator.GetLengthsFromPercents(WidthPercents, totalLength);
            int minCount = Math.Min(widths.Length, Count);
            for (int i = 0; i < minCount; ++i)
            {
                this[i].Width = widths[i];
            }

            notifyGrid();
        }

        public void NormalizePercents()
        {
            // This scales a copy so the shares sum to 1. If every share is 0, each column gets an
            // equal share instead.
            WidthPercents = LengthPercentsCalculator.NormalizePercents(WidthPercents);
        }

        internal bool UpdateWidthPercents
        {
            get
            {
                return myUpdateWidthPercents;
            }
            set
            {
                myUpdateWidthPercents = value;
                // Turning tracking on brings the shares up to date at once, from the current
                // widths.
                if (myUpdateWidthPercents)
                    CalculatePercents();
            }
        }

        internal void ForceColumnResizedWidth(int colIndex, int newWidth)
        {
            // Worked example: widths [100, 100, 200], column 0 dragged to 200. Total 400,
            // newPercent 0.5, shares [0.25, 0.25, 0.5]. The columns after index 0 must sum to 0.75
            // - 0.5 + 0.25 = 0.5, so they are scaled by 2/3 to [0.1667, 0.3333]. Applying to 400
            // gives [200, 67, 133]. Columns before the resized one keep their shares, and the
            // total stays the same.
            double totalLength = LengthPercentsCalculator.Sum(Widths);
            double newPercent = newWidth / totalLength;

            double[] percents = WidthPercents;
            LengthPercentsCalculator.ForcePercentForResizing(ref percents, colIndex, newPercent);
            WidthPercents = percents;

            ApplyPercents((int)totalLength);
        }

        private void recalcTextToIndexMap()
        {
            // A linear rebuild that keeps the first occurrence of each text, matching the rule Add
            // follows.
            myTextToIndexMap.Clear();

            int pos = 0;
            foreach (GridColumnHeader item in List)
            {
                if (!myTextToIndexMap.Contains(item.Text))
                    myTextToIndexMap.Add(item.Text, pos);

                ++pos;
            }
        }
    }

    // -----------------------------------------------------
    // GridControl.GridColumnHeaderGroups
    // -----------------------------------------------------

    /// <summary>
    /// Group of adjacent column headers sharing one caption.
    /// </summary>
    public class GridColumnHeaderGroup
    {
        public string Caption;
        public int FromColumnIndex;
        public int ColumnCount;
        public EHorAlign HorAlign;

        public GridColumnHeaderGroup(string caption, int fromColumnIndex, int columnCount, EHorAlign horAlign)
        {
            Caption = caption;
            FromColumnIndex = fromColumnIndex;
            ColumnCount = columnCount;
            HorAlign = horAlign;
        }

        public int ToColumnIndex
        {
            get
            {
                // This is an inclusive index. With ColumnCount 0 it is FromColumnIndex - 1, so
                // Contains is false for every column.
                return FromColumnIndex + ColumnCount - 1;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return ColumnCount <= 0;
            }
        }

        public bool Contains(int colIndex)
        {
            return FromColumnIndex <= colIndex && colIndex <= ToColumnIndex;
        }

        public bool ContainsRange(int fromColIndex, int colCount)
        {
            // Because the group is contiguous, having both ends of the range inside means the
            // whole range is inside.
            if (colCount <= 0)
                return false;

            int toColIndex = fromColIndex + colCount - 1;

            return Contains(fromColIndex) && Contains(toColIndex);
        }

        public bool IntersectsWithRange(int fromColIndex, int colCount)
        {
            if (colCount <= 0)
                return false;

            if (IsEmpty)
                return false;

            // fromColIndex < FromColumnIndex
            if (fromColIndex < FromColumnIndex)
            {
                int toColIndex = fromColIndex + colCount - 1;

                return toColIndex >= FromColumnIndex;
            }

            //fromColIndex <= ToColumnIndex
            return fromColIndex <= ToColumnIndex;
        }
    }
}
