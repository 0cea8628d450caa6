using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Grid
{
    /// <summary>
    /// Cell position structure
    /// </summary>
    [Serializable]
    public struct CellPosition : IComparable
    {
        #region Members_
        /// <summary>
        /// Get or Sets Row Index part.
        /// </summary>
        public int RowIndex;
        /// <summary>
        /// Get or Sets that column Index part.
        /// </summary>
        public int ColumnIndex;
        #endregion Members_
        /// <summary>
        /// Construct a Cell Position from the row index and the column index.
        /// </summary>
        public CellPosition(int rowIndex, int colIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = colIndex;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public CellPosition(CellPosition other)
        {
            RowIndex = other.RowIndex;
            ColumnIndex = other.ColumnIndex;
        }

        /// <summary>
        /// Compare the two cells to check whether they are equal or not.
        /// </summary>
        /// <param name="other">Compare with other cell position.</param>
        /// <returns>Whether the position is equal to other's position or not.</returns>
        public bool IsEqual(CellPosition other)
        {
            return RowIndex == other.RowIndex && ColumnIndex == other.ColumnIndex;
        }

        //IComparable implementation
        public int CompareTo(Object other)
        {
            // Throws if other is not a CellPosition.
            CellPosition p = (CellPosition)other;
            // Subtraction ordering assumes indices are small non-negative values that cannot
            // overflow.
            if (RowIndex != p.RowIndex)
                return RowIndex - p.RowIndex;
            else
                return ColumnIndex - p.ColumnIndex;
        }
    }

}
