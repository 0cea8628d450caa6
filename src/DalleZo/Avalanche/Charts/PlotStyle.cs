/*
 * Describes a chart plot style as a creator delegate, a name and an image, and round-trips
 * built-in styles through XML as short tokens. Equality and hashing use only the name. Saving maps
 * a style to its token by comparing it with each plot type's static Style. Reading maps the token
 * back to that static instance.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class PlotStyle
	{
		public readonly PlotCreator CreatePlot;
		public readonly String Name;
		public readonly System.Drawing.Image Image;

		public PlotStyle(PlotCreator f, String name, System.Drawing.Image image)
		{
			Param.NotNull(f, name);

			this.Name = name;
			this.CreatePlot = f;
			this.Image = image;
		}

		#region Equality

		public static bool operator ==(PlotStyle a, PlotStyle b)
		{
			// Casting to Object forces reference comparison, so this operator does not call
			// itself; two nulls are equal, one null is not.
			if ((Object) a == null || (Object) b == null)
				return ((Object) a == null) == ((Object) b == null);

			// Styles with the same name are equal even when their creators or images differ.
			return a.Name == b.Name;
		}

		public static bool operator !=(PlotStyle a, PlotStyle b)
		{
			return !(a == b);
		}

		public override bool Equals(Object other)
		{
			PlotStyle a = other as PlotStyle;
			return (Object) a != null && (this == a);
		}

		public override int GetHashCode()
		{
			// Hashing the name alone keeps equal styles in the same hash bucket.
			return Name.GetHashCode();
		}

		#endregion

		#region Save/Load

		internal static void SavePlotStyle(XmlWriter writer, String elementName, PlotStyle s)
		{
			String name = null;

			// These checks use the overloaded ==, so any style whose name matches a built-in
			// style's name gets that style's token.
			if (s == LinePlot.Style)
				name = "Line";
			else if (s == AreaPlot.Style)
				name = "Area";
			else if (s == DotPlot.Style)
				name = "Dot";
			else if (s == HistogramPlot.Style)
				name = "Histogram";
			else if (s == BarPlot.Style)
				name = "Bar";
			else if (s == CandlestickPlot.Style)
				name = "Candlestick";
			else if (s == LevelPlot.Style)
				name = "Level";
			else if (s == BandPlot.Style)
				name = "Band";
            else if (s == LineAndDotPlot.Style)
                name = "LineAndDot";

			// A null style is saved as "Line".
			if (s == null)
				name = "Line";

			XmlUtils.WriteAttributeOnlyElement(writer, elementName, name);
		}

		internal static PlotStyle ReadPlotStyle(XmlReader reader, String elementName)
		{
			String s = XmlUtils.ReadAttributeOnlyElement(reader, elementName);

			switch (s)
			{
				case "Line":
					return LinePlot.Style;
				case "Area":
					return AreaPlot.Style;
				case "Dot":
					return DotPlot.Style;
				case "Histogram":
					return HistogramPlot.Style;
				case "Bar":
					return BarPlot.Style;
				case "Candlestick":
					return CandlestickPlot.Style;
				case "Level":
					return LevelPlot.Style;
				case "Band":
					return BandPlot.Style;
                case "LineAndDot":
                    return LineAndDotPlot.Style;
				// An unrecognised token falls back to the line style.
				default:
					return LinePlot.Style;
			}
		}

		#endregion
	}
}
