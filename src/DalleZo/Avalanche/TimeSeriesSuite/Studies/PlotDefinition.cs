/*
 * Describes one plot of a study: an expression, a plot type, a color and a name, with
 * LineLikePlotDefinition adding a pen width and dash style. Color is kept out of XML and carried
 * as an ARGB integer through ColorAsARGB instead. The copy constructors duplicate every field of
 * the instance they are given.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Serialization;
using DalleZo.Avalanche.Charts;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	// plot defn
	[Serializable]
	public class PlotDefinition
	{
		public PlotDefinition()
		{}

		public PlotDefinition(string name, string expression, PlotType t, Color color)
		{
			// Only this constructor upper-cases the name; the copy constructor and direct
			// assignment during loading keep whatever casing they receive.
			Name = name.ToUpper();
			PlotType = t;
			Expression = expression;
			Color = color;
		}

		public PlotDefinition(PlotDefinition other)
		{
			Name = other.Name;
			PlotType = other.PlotType;
			Expression = other.Expression;
			Color = other.Color;
		}

		public PlotType PlotType;
		public string Expression;
		[XmlIgnore]
		public Color Color;
		public string Name;
		[XmlElement]
		public int ColorAsARGB
		{
			get
			{
				return Color.ToArgb();
			}
			set
			{
				Color = Color.FromArgb(value);
			}
		}
	}

	[Serializable]
	public class LineLikePlotDefinition : PlotDefinition, LineConfigurablePlot, LineWidthConfigurablePlot
	{
		private float myPenWidth;
		private DashStyle myPenDashStyle;

		public LineLikePlotDefinition(string name, string expression, PlotType t, Color color, float penWidth, DashStyle penDashStyle) 
			: base(name, expression, t, color)
		{
			myPenWidth = penWidth;
			myPenDashStyle = penDashStyle;
		}

		public LineLikePlotDefinition(string name, string expression, PlotType t, Color color) 
			: base(name, expression, t, color)
		{
			// This overload defaults to a one-unit solid pen; the parameterless constructor
			// instead leaves the width at 0 with the enum's default dash style.
			myPenWidth = 1;
			myPenDashStyle = DashStyle.Solid;
		}

		public LineLikePlotDefinition()
		{}

		public LineLikePlotDefinition(LineLikePlotDefinition other)
			: base(other)
		{
			myPenWidth = other.myPenWidth;
			myPenDashStyle = other.myPenDashStyle;
		}

		public float PenWidth
		{
			get { return myPenWidth; }
			set
			{
				if (myPenWidth != value)
				{
					myPenWidth = value;
				}
			}
		}

		public DashStyle PenDashStyle
		{
			get { return myPenDashStyle; }
			set
			{
				if (myPenDashStyle != value)
				{
					myPenDashStyle = value;
				}
			}
		}

		public bool SupportsAutomaticWidth()
		{
			Param.Check(false);
			return false;
		}
	}
}
