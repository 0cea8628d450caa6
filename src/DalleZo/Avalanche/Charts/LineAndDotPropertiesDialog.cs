using System;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Edits the properties of a line and dot plot: its colour, line width, line style and dot size. "Set as default" asks the chart to take them as the
	/// defaults for new plots of this style.
	/// </summary>
	internal class LineAndDotPropertiesDialog : AutoLayoutDialog
	{
		private readonly UtilityLibrary.Old.EnhancedColorPicker myColorPicker = new UtilityLibrary.Old.EnhancedColorPicker();
		private readonly UtilityLibrary.LineWidthCombo myLineWidth = new UtilityLibrary.LineWidthCombo(new float[] { -1f, 0f, 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 4.5f, 5f });
		private readonly UtilityLibrary.DashStyleCombo myLineStyle = new UtilityLibrary.DashStyleCombo();
		private readonly NumericUpDown myDotSize = new NumericUpDown();

		public LineAndDotPropertiesDialog()
		{
			Caption = "Line and Dot Plot Properties";
			myDotSize.Minimum = 1;
			myDotSize.Maximum = 20;
			myDotSize.DecimalPlaces = 1;
			UseDefaultCheckbox("Set as default");
			SetControls(new string[] { "Color:", "Line width:", "Line style:", "Dot size:" }, new Control[] { myColorPicker, myLineWidth, myLineStyle, myDotSize });
		}

		/// <summary>
		/// True if the properties are to become the defaults for new plots.
		/// </summary>
		public bool SetDefaults
		{
			get { return DefaultChecked; }
		}

		internal void setProperties(LineAndDotPlotProperties properties)
		{
			myColorPicker.Color = properties.Color;
			myLineWidth.SelectedWidth = properties.LineWidth;
			myLineStyle.SelectedStyle = properties.LineStyle;
			myDotSize.Value = Math.Max(myDotSize.Minimum, Math.Min(myDotSize.Maximum, (decimal)properties.DotSize));
		}

		internal LineAndDotPlotProperties getProperties()
		{
			return new LineAndDotPlotProperties(myColorPicker.Color, myLineWidth.SelectedWidth, myLineStyle.SelectedStyle, (float)myDotSize.Value);
		}
	}
}
