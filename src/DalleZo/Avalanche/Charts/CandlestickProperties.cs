/*
 * Bundles the colours, traditional plot style, alternate-colour flag, line width and bar count
 * used to draw candlesticks into one immutable, serializable value, and defines equality over all
 * of them.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	struct CandlestickProperties
	{
		public readonly Color UpColor;
		public readonly Color DnColor;
		public readonly Color Color;
		public readonly Color AlternateColor;
		public readonly PlotStyleTraditional PlotStyleTraditional;
		public readonly bool IsAlternateColored;
		public readonly float LineWidth;
		public readonly int NumberOfBars;

		public CandlestickProperties(Color upColor, Color dnColor, Color color, Color alternateColor, PlotStyleTraditional plotStyleTraditional, bool isAlternateColored, float lineWidth, int numBars)
		{
			UpColor = upColor;
			DnColor = dnColor;
			Color = color;
			AlternateColor = alternateColor;
			PlotStyleTraditional = plotStyleTraditional;
			IsAlternateColored = isAlternateColored;
			LineWidth = lineWidth;
			NumberOfBars = numBars;
		}

		/// <summary>
		/// Returns false for null or any other type, then compares all eight fields in declaration
		/// order. Colours use Color.Equals, so a named colour and an ARGB colour with the same
		/// channels are not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is CandlestickProperties)) return false;
			CandlestickProperties other = (CandlestickProperties)obj;

			if (!UpColor.Equals(other.UpColor)) return false;
			if (!DnColor.Equals(other.DnColor)) return false;
			if (!Color.Equals(other.Color)) return false;
			if (!AlternateColor.Equals(other.AlternateColor)) return false;
			if (PlotStyleTraditional != other.PlotStyleTraditional) return false;
			if (IsAlternateColored != other.IsAlternateColored) return false;
			if (LineWidth != other.LineWidth) return false;
			if (NumberOfBars != other.NumberOfBars) return false;

			return true;
		}
	}
}
