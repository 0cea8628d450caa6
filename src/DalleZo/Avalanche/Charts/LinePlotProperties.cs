/*
 * Holds the pen settings for one plotted line (colour, width and dash style) as an immutable,
 * serializable value that compares equal field by field.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.Charts {
	[Serializable]
	internal struct LinePlotProperties {
		public readonly Color Color;
		public readonly float LineWidth;
		public readonly DashStyle LineStyle;

		public LinePlotProperties(Color color,float lineWidth,DashStyle lineStyle) {
			Color=color;
			LineWidth=lineWidth;
			LineStyle=lineStyle;
		}

		public override bool Equals(object obj) {
			if(!(obj is LinePlotProperties)) return false;
			LinePlotProperties other=(LinePlotProperties)obj;
			if(!Color.Equals(other.Color)) return false;
			// Widths are compared exactly, so 1.5 and 1.5000001 count as different.
			if(LineWidth!=other.LineWidth) return false;
			if(!LineStyle.Equals(other.LineStyle)) return false;
			return true;
		}
	}
}
