using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security;
using System.Xml.Serialization;
using System.Web.Services.Protocols;

using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.Grid
{
    /// <summary>
    /// Position info structure.
    /// </summary>
    public struct SPositionInfo
    {
        /// <summary>
        /// Fields below the grid coordinates carry no defaults; whoever builds this struct must set
        /// every flag and index, or the derived properties read false and zero.
        /// </summary>
        public GridControl grid;
        public int gridX;
        public int gridY;

        //these must be initialized manually:
        public bool isOverHeader;
        public bool isOverRowHeader;
        public bool isRowValid;
        public bool isColValid;

        public bool isRowTopEdge;
        public bool isRowBottomEdge;
        public bool isColLeftEdge;
        public bool isColRightEdge;

        public int rowIndex;
        public int colIndex;
        public object rowExtId;
        public object colExtId;
        public int rowHeight;
        public int colWidth;

        /// <summary>
        /// Grid-relative coordinates, packed for drawing and hit-test calls.
        /// </summary>
        public Point Point
        {
            get 
            {
                return new Point(gridX, gridY); 
            }
        }

        /// <summary>
        /// A cell is hit only when both the row and the column index are valid; header hits leave
        /// one of them false.
        /// </summary>
        public bool isOverCell 
        {
            get
            {
                return isRowValid && isColValid;
            }
        }

        public bool isOverGrid
        {
            get
            {
                return isOverHeader || isOverRowHeader || isOverCell;
            }
        }

        public CellPosition CellPosition
        {
            get
            {
                return new CellPosition(rowIndex, colIndex);
            }
        }

        /// <summary>
        /// Pointer on a row's top edge, and not its bottom edge, resizes the row above, so the
        /// index drops by one. At row 0 this gives -1.
        /// </summary>
        public int rowIndexToResize
        {
            get
            {
                if (!isRowBottomEdge && isRowTopEdge)
                    return rowIndex - 1;
                else
                    return rowIndex;
            }
        }

        /// <summary>
        /// Same rule for columns: a left edge resizes the column to the left, and column 0 yields
        /// -1.
        /// </summary>
        public int colIndexToResize
        {
            get
            {
                if (!isColRightEdge && isColLeftEdge)
                    return colIndex - 1;
                else
                    return colIndex;
            }
        }
    }

    /// <summary>
    /// Auxiliary class, performing calculation for len-percents.
    /// </summary>
    public class LengthPercentsCalculator
    {
        /// <summary>
        /// Compute the sum of elements_ array of ints, starting from the given index.
        /// </summary>
        /// <param name="intArray">Array of integers.</param>
        /// <param name="fromIndex">Sum calculation will be performed, begining from this index.</param>
        /// <returns>The sum.</returns>
        public static int Sum(int[] intArray, int fromIndex)
        {
            // Starts at fromIndex; a fromIndex at or past the end returns 0.
            int tmp = 0;
            for (int i = fromIndex; i < intArray.Length; i++)
            {
                tmp += intArray[i];
            }
            return tmp;
        }

        /// <summary>
        /// Compute the sum of elements_ in an array.
        /// </summary>
        /// <param name="intArray">Array of integers.</param>
        /// <returns>The sum.</returns>
        public static int Sum(int[] intArray)
        {
            return Sum(intArray, 0);
        }

        /// <summary>
        /// Compute the sum of elements_ array of doubles_, starting from the given index.
        /// </summary>
        /// <param name="dblArray">Array of doubles_.</param>
        /// <param name="fromIndex">Sum calculation will be performed, begining from this index.</param>
        /// <returns>The sum.</returns>
        public static double Sum(double[] dblArray, int fromIndex)
        {
            double tmp = 0;
            for (int i = fromIndex; i < dblArray.Length; i++)
            {
                tmp += dblArray[i];
            }
            return tmp;
        }

        /// <summary>
        /// Compute the sum of elements_ in an array.
        /// </summary>
        /// <param name="dblArray">Array of doubles_.</param>
        /// <returns>The sum.</returns>
        public static double Sum(double[] dblArray)
        {
            return Sum(dblArray, 0);
        }

        /// <summary>
        /// Check if a percent array is well formed, i.e. the sum of elements_ is equal to 100%.
        /// </summary>
        /// <param name="percents">Array of percents.</param>
        public static bool CheckPercents(double[] percents)
        {
            // Percents are fractions of 1, not 0 to 100; the tolerance absorbs floating-point
            // drift from repeated normalizing.
            return Math.Abs(Sum(percents) - 1) < 1e-10;
        }

        /// <summary>
        /// Compute the percents array corresponding to the lens_ array.
        /// </summary>
        /// <param name="lengths">Array of length_s.</param>
        /// <returns>Result percents array.</returns>
        public static double[] GetPercentsFromLengths(int[] lengths)
        {
            // A zero total, such as all zero widths or an empty array, divides by zero and yields
            // NaN for each element.
            int totalLength = Sum(lengths);
            double[] percents = new double[lengths.Length];
            for (int i = 0; i < lengths.Length; ++i)
            {
                percents[i] = lengths[i] / (double)totalLength;
            }
            return percents;
        }

        /// <summary>
        /// Compute the lens_ array corresponding to the given percents_ array of the given total length_ .
        /// </summary>
        /// <param name="percents">Array of percents</param>
        /// <param name="totalLength">Total length_</param>
        /// <returns>Result lens_ array.</returns>
        public static int[] GetLengthsFromPercents(double[] percents, int totalLength)
        {
            int tmpSum = 0;
            int[] lengths = new int[percents.Length];

            int i;
            for (i = 0; i < percents.Length; ++i)
            {
                // Each share is rounded on its own, so the rounded sum can be off by a few pixels
                // from totalLength.
                lengths[i] = (int)Math.Round(percents[i] * totalLength);
                tmpSum += lengths[i];
            }

            // Rounding error is pushed onto the last element so the lengths add up exactly.
            // Example: shares 1/3,1/3,1/3 of 100 round to 33,33,33; delta is -1, so the last
            // becomes 34. An empty percents array throws here.
            int delta = tmpSum - totalLength;

            lengths[lengths.Length - 1] -= delta; // to fit the total length_

            return lengths;
        }

        /// <summary>
        /// Compute a percent array for which all elements_ are greater then zero and their sum is equal to the given.
        /// </summary>
        ///<param name="percents">The percents array to normalize.</param>
        ///<param name="fromIndex">Normalizing will begin from this index.</param>
        ///<param name="sumOfPercents">Desired sum of percents.</param>
        public static void NormalizePercentsTo(ref double[] percents, int fromIndex, double sumOfPercents)
        {
            // Only elements from fromIndex onward are rescaled; earlier ones stay as they are.
            int divisor = percents.Length - fromIndex;

            if (divisor <= 0)
                return;

            double sum = Sum(percents, fromIndex);
            // With nothing to scale, the target sum is split evenly. Example: three zeros
            // normalized to 0.6 become 0.2 each.
            if (sum == 0)
            {
                double newPercent = sumOfPercents / divisor;
                for (int i = fromIndex; i < percents.Length; ++i)
                {
                    percents[i] = newPercent;
                }
            }
            else
            {
                // Proportional rescale keeps the ratios between elements. Example: 0.1 and 0.3
                // normalized to 0.8 become 0.2 and 0.6.
                double k = sumOfPercents / sum;
                for (int i = fromIndex; i < percents.Length; ++i)
                {
                    percents[i] *= k;
                }
            }
        }

        public static void NormalizePercentsTo(ref double[] percents, double sumOfPercents)
        {
            NormalizePercentsTo(ref percents, 0, sumOfPercents);
        }

        public static void NormalizePercents(ref double[] percents)
        {
            NormalizePercentsTo(ref percents, 1);
        }

        public static double[] NormalizePercents(double[] percents)
        {
            double[] normalizedPercents = new double[percents.Length];
            // Works on a copy so the caller's array stays unchanged.
            Array.Copy(percents, normalizedPercents, percents.Length);
            NormalizePercents(ref normalizedPercents);
            return normalizedPercents;
        }



        public static void ForcePercentFor(ref double[] percents, int index, double newPercent)
        {
            if (percents.Length < 2)
                return;

            // Zeroing the target first keeps its old value out of the sum, so the others share
            // exactly 1 - newPercent.
            percents[index] = 0;

            NormalizePercentsTo(ref percents, 1 - newPercent);

            percents[index] = newPercent;
        }

        public static void ForcePercentForResizing(ref double[] percents, int index, double newPercent)
        {
            if (percents.Length < 2)
                return;

            // Only columns to the right of index absorb the change; columns to the left keep their
            // shares.
            double percentsSum = Sum(percents, index + 1);

            double currPercent = percents[index];

            // Space left for the trailing columns after index takes newPercent. If it goes
            // negative, the new share is cut back so the trailing columns shrink to zero and the
            // total is kept.
            double rme = percentsSum - newPercent + currPercent; // the _rest_ I need to _m_ake _e_qual to ...
            if (rme < 0)
            {
                newPercent += rme;
                rme = 0;
            }

            percents[index] = newPercent;
            // With no columns after index the normalize call does nothing.
            NormalizePercentsTo(ref percents, index + 1, rme);
        }
    }
}
