/*
 * Holds an immutable, serializable value with a line-and-dot plot's color, line width, dash style
 * and dot size, and compares two such values field by field.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.Utility;
using System.Drawing.Drawing2D;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	internal struct LineAndDotPlotProperties
	{
		public readonly Color Color;
		public readonly float LineWidth;
		public readonly DashStyle LineStyle;
		public readonly float DotSize;

		public LineAndDotPlotProperties(Color color, float lineWidth, DashStyle lineStyle, float dotSize)
		{
			Color = color;
			LineWidth = lineWidth;
			LineStyle = lineStyle;
			DotSize = dotSize;
		}

		/// <summary>
		/// Returns false for null or any other type. The float fields use !=, so a NaN width or dot
		/// size never equals anything, and 0 equals -0.
		/// </summary>
		public override bool Equals (object obj)
		{
			if (!(obj is LineAndDotPlotProperties))
			{
				return false;
			}

			LineAndDotPlotProperties props = (LineAndDotPlotProperties)obj;
			
			if (!Color.Equals(props.Color))
			{
				return false;
			}

			if (LineWidth != props.LineWidth)
			{
				return false;
			}

			if (!LineStyle.Equals(props.LineStyle))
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
