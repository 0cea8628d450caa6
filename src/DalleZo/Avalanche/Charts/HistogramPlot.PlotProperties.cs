/*
 * Immutable, serializable value pairs for drawing a series: a colour plus either a bar width for
 * histograms or a dot size for dot plots. Each compares equal to another value only when both
 * fields match.
 */
using System;
using System.Drawing;

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// Historam plot properties
    /// </summary>
    [Serializable]
    internal struct HistogramPlotProperties
    {
        public readonly Color Color;
        public readonly float HistogramWidth;

        public HistogramPlotProperties(Color color, float histogramWidth)
        {
            Color = color;
            HistogramWidth = histogramWidth;
        }

        /* Inherit doc from object */
        public override bool Equals(object obj)
        {
            // Any other boxed type, including null and the other struct in this file, compares
            // unequal. Otherwise the colour is checked first, then the widths are compared exactly
            // as floats, so 1.5F and 1.50001F differ.
            if (!(obj is HistogramPlotProperties))
            {
                return false;
            }
            HistogramPlotProperties props = (HistogramPlotProperties)obj;
            if (!Color.Equals(props.Color))
            {
                return false;
            }
            if (HistogramWidth != props.HistogramWidth)
            {
                return false;
            }
            return true;
        }
    }

    [Serializable]
    internal struct DotPlotProperties
    {
        public readonly Color Color;
        public readonly float DotSize;

        public DotPlotProperties(Color color, float dotSize)
        {
            Color = color;
            DotSize = dotSize;
        }

        /* Inherit doc from object */
        public override bool Equals(object obj)
        {
            // Same rule as the histogram version: the type must match, then the colour, then an
            // exact comparison of the dot sizes.
            if (!(obj is DotPlotProperties))
            {
                return false;
            }
            DotPlotProperties props = (DotPlotProperties)obj;
            if (!Color.Equals(props.Color))
            {
                return false;
            }
            if (DotSize != props.DotSize)
            {
                return false;
            }
            return true;
        }
    }
}
