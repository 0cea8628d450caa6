using System;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Edits the properties of a line plot: its colour, line width and line style. "Set as default" asks the chart to take them as the
	/// defaults for new plots of this style.
	/// </summary>
	internal class LinePlotPropertiesDialog : AutoLayoutDialog
	{
		private readonly UtilityLibrary.Old.EnhancedColorPicker myColorPicker = new UtilityLibrary.Old.EnhancedColorPicker();
		private readonly UtilityLibrary.LineWidthCombo myLineWidth = new UtilityLibrary.LineWidthCombo(new float[] { -1f, 0f, 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 4.5f, 5f });
		private readonly UtilityLibrary.DashStyleCombo myLineStyle = new UtilityLibrary.DashStyleCombo();

		public LinePlotPropertiesDialog()
		{
			Caption = "Line Plot Properties";
			UseDefaultCheckbox("Set as default");
			SetControls(new string[] { "Color:", "Line width:", "Line style:" }, new Control[] { myColorPicker, myLineWidth, myLineStyle });
		}

		/// <summary>
		/// True if the properties are to become the defaults for new plots.
		/// </summary>
		public bool SetDefaults
		{
			get { return DefaultChecked; }
		}

		internal void setProperties(LinePlotProperties properties)
		{
			myColorPicker.Color = properties.Color;
			myLineWidth.SelectedWidth = properties.LineWidth;
			myLineStyle.SelectedStyle = properties.LineStyle;
		}

		internal LinePlotProperties getProperties()
		{
			return new LinePlotProperties(myColorPicker.Color, myLineWidth.SelectedWidth, myLineStyle.SelectedStyle);
		}
	}
}
