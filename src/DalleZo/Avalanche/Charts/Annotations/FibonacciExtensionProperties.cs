/*
 * Holds the look of a Fibonacci extension annotation: per-level visibility, percents, widths and
 * colors, control line styles and display flags. The == operator compares them field by field,
 * using ArraysEqual for the four arrays and ToArgb for the control line colors, so colors with
 * equal ARGB values match even if only one is named.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using WinColors = System.Drawing.Color;

namespace DalleZo.Avalanche.Charts.Annotations
{
	// This class is used to store the Fibonacci extension properties
	[Serializable]
	class FibonacciExtensionProperties
	{
		/// <summary>
		/// Both operands and their array fields must be non-null, since each is dereferenced.
		/// </summary>
		public static bool operator ==(FibonacciExtensionProperties prop1, FibonacciExtensionProperties prop2)
		{
			return
				ArraysEqual(prop1.DisplayLines, prop2.DisplayLines) &&
				ArraysEqual(prop1.Percents, prop2.Percents) &&
				ArraysEqual(prop1.LineColors, prop2.LineColors) &&
				ArraysEqual(prop1.LineWidths, prop2.LineWidths) &&
				prop1.ControlLine1Color.ToArgb() == prop2.ControlLine1Color.ToArgb() &&
				prop1.ControlLine2Color.ToArgb() == prop2.ControlLine2Color.ToArgb() &&
				prop1.ControlLine1Width == prop2.ControlLine1Width &&
				prop1.ControlLine2Width == prop2.ControlLine2Width &&
				prop1.DisplayPercents == prop2.DisplayPercents &&
				prop1.DisplayPrices == prop2.DisplayPrices &&
				prop1.ExtendForever == prop2.ExtendForever;
		}

		public static bool operator !=(FibonacciExtensionProperties prop1, FibonacciExtensionProperties prop2)
		{
			return !(prop1 == prop2);
		}

		private static bool ArraysEqual(Array a1, Array a2)
		{
			// Arrays of unequal length fail at once. Otherwise elements are boxed and compared
			// with Equals, so LineColors entries use Color.Equals, which also weighs the color
			// name.
			if (a1.Length != a2.Length)
				return false;
			for (int i=0; i<a1.Length; i++)
				if (!a1.GetValue(i).Equals(a2.GetValue(i)))
					return false;
			return true;
		}

		/// <summary>
		/// The four level arrays are compared index by index against each other's arrays.
		/// </summary>
		public bool[] DisplayLines;
		public double[] Percents;
		public int[] LineWidths;
		public Color[] LineColors;

		public Color ControlLine1Color;
		public Color ControlLine2Color;

		public int ControlLine1Width;
		public int ControlLine2Width;

		public bool DisplayPercents;
		public bool DisplayPrices;
		public bool ExtendForever;
	}
}
