/*
 * Describes grid row headers and their collection. A header can carry its own CellKit, which, when
 * present, overrides both the normal and selected drawing kits of its row. Header setters and
 * collection changes call OnGridStructChanged on the owning grid when one is set. The collection
 * serves its indexer from a cached array copy of the list, and every change made through its own
 * methods drops that cache through notifyGrid.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security;
using System.Xml.Serialization;
using System.Web.Services.Protocols;

using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.Grid
{
    /// <summary>
    /// One row header item.
    /// </summary>
    public class GridRowHeader
    {
        #region Members_

        object myExtId;
        /// <summary>
        /// Null means the row adds no overrides, so ModifyCellKit leaves the kit pair untouched.
        /// </summary>
        CellKit myCellKit;
        internal GridControl myGrid;
        /// <summary>
        /// The default is -1 unless a height is given; no other value is assigned here.
        /// </summary>
        int myHeight = -1;

        #endregion Members_

        public GridRowHeader()
        {
        }

        public GridRowHeader(object aExtId)
        {
            myExtId = aExtId;
        }

        public GridRowHeader(object aExtId, Font aFont, Brush aFontBrush, Brush aBackBrush, int aHeight)
        {
            myExtId = aExtId;

            // Only this constructor creates a CellKit. The other constructors leave it null.
            myCellKit = new CellKit();
            myCellKit.Font = aFont;
            myCellKit.ForeBrush = aFontBrush;
            Height = aHeight;
        }

        //	PROPERTIES

        internal void clear()
        {
            // The ExtId setter notifies the grid, but clearing the kit in place afterwards does
            // not notify a second time.
            ExtId = null;
            if (myCellKit != null)
                myCellKit.Clear();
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

        public CellKit CellKit
        {
            get
            {
                return myCellKit;
            }
            set
            {
                myCellKit = value;
                notifyGrid();
            }
        }

        public int Height
        {
            get 
            { 
                return myHeight; 
            }
            set 
            { 
                myHeight = value; 
                notifyGrid(); 
            }
        }

        //	INTERNAL FUNCS

        public void ModifyCellKit(ref CellKitPair aKit)
        {
            if (myCellKit != null)
            {
                // The same overrides go onto both the normal and selected kits, so the row's font
                // and brush also show when the row is selected.
                aKit.Normal.OverrideBy(myCellKit);
                aKit.Selected.OverrideBy(myCellKit);
            }
        }

        private void notifyGrid()
        {
            if (myGrid != null)
                myGrid.OnGridStructChanged();
        }
    }

    /// <summary>
    /// Collection of GridControl's row headers.
    /// </summary>
    public class GridRowHeaderCollection : CollectionBase
    {
        #region Members_

        GridControl myGrid;
        /// <summary>
        /// A snapshot of List for fast indexing. It is valid only until the next change made
        /// through this class.
        /// </summary>
        GridRowHeader[] myArray;

        #endregion Members_

        //	PUBLIC FUNCS

        internal GridRowHeaderCollection(GridControl grid)
        {
            myGrid = grid;
        }

        public void Add(GridRowHeader item)
        {
            List.Add(item);
            notifyGrid();
        }

        public void AddAt(int index, GridRowHeader item)
        {
            List.Insert(index, item);
            notifyGrid();
        }

        public void Remove(GridRowHeader item)
        {
            List.Remove(item);
            notifyGrid();
        }

        public void RemoveAt(int index)
        {
            List.RemoveAt(index);
            notifyGrid();
        }

        public new void Clear()
        {
            base.Clear();
            notifyGrid();
        }

        public GridRowHeader this[int index]
        {
            get
            {
                // The snapshot is rebuilt lazily on the first read after any change.
                if (myArray == null)
                {
                    myArray = new GridRowHeader[List.Count];
                    List.CopyTo(myArray, 0);
                }
                return myArray[index];
            }
        }

        private void notifyGrid()
        {
            // Dropping the cache here means every mutating method invalidates it before the grid
            // is told about the change.
            myArray = null;
            if (myGrid != null)
                myGrid.OnGridStructChanged();
        }
    }
}
