using System.Collections.Generic;
using System.Collections;

namespace LorleZo
{
    // IComparer for toolbars so you can call ArrayList.Sort
    // and get the toolbars ordered by their near or far position
    class ToolbarPositionComparer  : IComparer
    {
        private bool myUseNearPosition;

        public ToolbarPositionComparer(bool useNearPosition)
        {
            myUseNearPosition = useNearPosition;
        }

        /// <summary>
        /// Both arguments must be Toolbar; anything else makes tx or ty null and throws.
        /// </summary>
        public int Compare(object x, object y)
        {
            // Normally compare positions
            Toolbar tx = x as Toolbar;
            Toolbar ty = y as Toolbar;
            if (myUseNearPosition)
                return tx.Position - ty.Position;
            else
            {
                // Far mode orders by end position; for example position 10 with length 50 sorts as
                // 60.
                return (tx.Position + tx.Length) - (ty.Position + ty.Length);
            }
        }
    }

}
