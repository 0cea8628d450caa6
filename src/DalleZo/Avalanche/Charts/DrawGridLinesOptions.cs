/*
 * Offers a fixed set of four grid-line choices, one for each combination of the horizontal and
 * vertical flags. Callers do not construct them; they get them by index or as a list, for example
 * to fill a selection list. Get and IndexOf convert in both directions, and equality depends only
 * on the two flags, so a choice can be matched back to its index.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
    public class DrawGridLinesOptions
    {
        /// <summary>
        /// Index order is fixed: 0 None, 1 Horizontal, 2 Vertical, 3 Both; Get and IndexOf depend
        /// on this order.
        /// </summary>
        private static DrawGridLinesOptions[] allDrawGridLinesOptions =
            new DrawGridLinesOptions[]
                {
                    new DrawGridLinesOptions(false, false, "None"),
                    new DrawGridLinesOptions(true, false, "Horizontal"),
                    new DrawGridLinesOptions(false, true, "Vertical"),
                    new DrawGridLinesOptions(true, true, "Both")
                };

        private bool myDrawHorizontalGridLines;
        private bool myDrawVerticalGridLines;
        private string myDescription;
        private DrawGridLinesOptions(
            bool drawHorizontalGridLines,
            bool drawVerticalGridLines,
            string description)
        {
            myDrawHorizontalGridLines = drawHorizontalGridLines;
            myDrawVerticalGridLines = drawVerticalGridLines;
            myDescription = description;
        }
        public bool IsDrawingHorizontal => myDrawHorizontalGridLines;

        public bool IsDrawingVertical => myDrawVerticalGridLines;

        public override string ToString()
        {
            return myDescription;
        }
        /// <summary>
        /// The description is ignored, so two objects with the same flags are equal even when they
        /// are different instances.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DrawGridLinesOptions))
            {
                return false;
            }
            DrawGridLinesOptions that = (DrawGridLinesOptions)obj;
            return myDrawHorizontalGridLines == that.myDrawHorizontalGridLines &&
                myDrawVerticalGridLines == that.myDrawVerticalGridLines;
        }
        /// <summary>
        /// Valid indices are 0 to 3; any other value fails the parameter check.
        /// </summary>
        public static DrawGridLinesOptions Get(int index)
        {
            Param.Check(index >= 0 && index < allDrawGridLinesOptions.Length);
            return allDrawGridLinesOptions[index];
        }
        /// <summary>
        /// Searches by flag equality, so IndexOf(Get(2)) gives 2; input that matches no entry fails
        /// the parameter check, and the method then returns -1.
        /// </summary>
        public static int IndexOf(DrawGridLinesOptions drawGridLineOptions)
        {
            for (int k = 0; k < allDrawGridLinesOptions.Length; ++k)
            {
                if (allDrawGridLinesOptions[k].Equals(drawGridLineOptions))
                {
                    return k;
                }
            }
            Param.Check(false);
            return -1;
        }
        /// <summary>
        /// Returns a copy, so a caller that changes the array cannot change the shared table.
        /// </summary>
        public static DrawGridLinesOptions[] GetAll()
        {
            DrawGridLinesOptions[] ret = new DrawGridLinesOptions[allDrawGridLinesOptions.Length];
            allDrawGridLinesOptions.CopyTo(ret, 0);
            return ret;
        }
    }
}
