/*
 * Pairs two ints as From and To; nothing checks their order.
 */
using System;

namespace DalleZo.Utility
{
    [Serializable]
    public struct IntRange
    {
        public int From;
        public int To;
        public IntRange(int from, int to)
        {
            From = from;
            To = to;
        }
    }
}
