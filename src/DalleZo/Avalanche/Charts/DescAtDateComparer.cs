/*
 * Sorts ExpDateHolder objects latest first. It swaps the operands of the date comparison, and on
 * equal dates a relative date sorts before an absolute one, the reverse of AscAtDateComparer.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.Charts
{
    internal class DescAtDateComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            DateTime now = DateTime.Now;

            // The operands are reversed here, so a later y gives a negative result and x sorts
            // after it.
            int result = DateTime.Compare(((ExpDateHolder)y).GetDateTime(now), ((ExpDateHolder)x).GetDateTime(now));

            if (result == 0)
            {
                if (((ExpDateHolder)x).AtDate is AbsoluteAtDate && ((ExpDateHolder)y).AtDate is RelativeAtDate)
                {
                    result = 1;
                }
                else if (((ExpDateHolder)x).AtDate is RelativeAtDate && ((ExpDateHolder)y).AtDate is AbsoluteAtDate)
                {
                    result = -1;
                }
            }
            
            return result;
        }
    }
}
