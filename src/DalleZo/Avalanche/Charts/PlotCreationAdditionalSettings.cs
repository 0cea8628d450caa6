/*
 * Bundles line width, traditional plot style, up and down colors and a bar count into one
 * immutable value used when plots are created. GetDefault supplies a preset with a green up color,
 * a red down color and three bars.
 */
using System.Drawing;

namespace DalleZo.Avalanche.Charts
{
    public struct PlotCreationAdditionalSettings
    {
        public readonly float    PlotLineWidth;
        public readonly PlotStyleTraditional PlotStyleTraditional;
        public readonly Color MarketConditionsPlotStyleUpColor;
        public readonly Color MarketConditionsPlotStyleDnColor;
        // Correspond to number of Up/Down plots, used when draw
        // data from a none trace generation setting
        public readonly int NumberOfBars;

        /// <summary>
        /// All fields are readonly, so a different setting needs a new value built with this
        /// constructor.
        /// </summary>
        public PlotCreationAdditionalSettings(
            float                 lineWidth, 
            PlotStyleTraditional plotStyleTraditional,
            Color                upColor, 
            Color                dnColor,
            int                  numberOfBars)
        {
            PlotLineWidth       = lineWidth;
            PlotStyleTraditional = plotStyleTraditional;
            MarketConditionsPlotStyleUpColor = upColor;
            MarketConditionsPlotStyleDnColor = dnColor;
            NumberOfBars        = numberOfBars;
        }
        public static PlotCreationAdditionalSettings GetDefault()
        {
            // The up color is opaque with red 0, green 192 and blue 0; the width starts at -1 and
            // the bar count at 3.
            return new PlotCreationAdditionalSettings(
                -1,
                PlotStyleTraditional.Traditional,
                Color.FromArgb(0, 192, 0),
                Color.Red,
                3);
        }
    }
}
