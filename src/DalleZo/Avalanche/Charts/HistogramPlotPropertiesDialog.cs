using System;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Edits the properties of a histogram plot: its colour and bar width. "Set as default" asks the chart to take them as the
	/// defaults for new plots of this style.
	/// </summary>
	internal class HistogramPlotPropertiesDialog : AutoLayoutDialog
	{
		private readonly UtilityLibrary.Old.EnhancedColorPicker myColorPicker = new UtilityLibrary.Old.EnhancedColorPicker();
		private readonly NumericUpDown myHistogramWidth = new NumericUpDown();

		public HistogramPlotPropertiesDialog()
		{
			Caption = "Histogram Plot Properties";
			myHistogramWidth.Minimum = 1;
			myHistogramWidth.Maximum = 20;
			myHistogramWidth.DecimalPlaces = 1;
			UseDefaultCheckbox("Set as default");
			SetControls(new string[] { "Color:", "Bar width:" }, new Control[] { myColorPicker, myHistogramWidth });
		}

		/// <summary>
		/// True if the properties are to become the defaults for new plots.
		/// </summary>
		public bool SetDefaults
		{
			get { return DefaultChecked; }
		}

		internal void setProperties(HistogramPlotProperties properties)
		{
			myColorPicker.Color = properties.Color;
			myHistogramWidth.Value = Math.Max(myHistogramWidth.Minimum, Math.Min(myHistogramWidth.Maximum, (decimal)properties.HistogramWidth));
		}

		internal HistogramPlotProperties getProperties()
		{
			return new HistogramPlotProperties(myColorPicker.Color, (float)myHistogramWidth.Value);
		}
	}
}
