/*
 * Pairs two doubles as From and To; nothing checks their order.
 */
using System;

namespace DalleZo.Utility
{
    [Serializable]
    public struct DoubleRange
    {
        public double From;
        public double To;
        public DoubleRange(double from, double to)
        {
            From = from;
            To = to;
        }
    }
}
