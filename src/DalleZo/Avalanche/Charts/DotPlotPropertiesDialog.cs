using System;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Edits the properties of a dot plot: its colour and dot size. "Set as default" asks the chart to take them as the
	/// defaults for new plots of this style.
	/// </summary>
	internal class DotPlotPropertiesDialog : AutoLayoutDialog
	{
		private readonly UtilityLibrary.Old.EnhancedColorPicker myColorPicker = new UtilityLibrary.Old.EnhancedColorPicker();
		private readonly NumericUpDown myDotSize = new NumericUpDown();

		public DotPlotPropertiesDialog()
		{
			Caption = "Dot Plot Properties";
			myDotSize.Minimum = 1;
			myDotSize.Maximum = 20;
			myDotSize.DecimalPlaces = 1;
			UseDefaultCheckbox("Set as default");
			SetControls(new string[] { "Color:", "Dot size:" }, new Control[] { myColorPicker, myDotSize });
		}

		/// <summary>
		/// True if the properties are to become the defaults for new plots.
		/// </summary>
		public bool SetDefaults
		{
			get { return DefaultChecked; }
		}

		internal void setProperties(DotPlotProperties properties)
		{
			myColorPicker.Color = properties.Color;
			myDotSize.Value = Math.Max(myDotSize.Minimum, Math.Min(myDotSize.Maximum, (decimal)properties.DotSize));
		}

		internal DotPlotProperties getProperties()
		{
			return new DotPlotProperties(myColorPicker.Color, (float)myDotSize.Value);
		}
	}
}
