using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Edits a two-point line of an option source chart: colour, dash style, whether its end values
	/// are shown and which ends are extended. "Change default" makes the settings those of new
	/// lines.
	/// </summary>
	public class TwoPointLinePropertiesDialog : Form
	{
		public UtilityLibrary.Old.EnhancedColorPicker cpColor = new UtilityLibrary.Old.EnhancedColorPicker();
		public UtilityLibrary.DashStyleCombo dspDashStyle = new UtilityLibrary.DashStyleCombo();
		public CheckBox cbDisplayValues = new CheckBox();
		public CheckBox cbExtendLeft = new CheckBox();
		public CheckBox cbExtendRight = new CheckBox();
		public CheckBox cbChangeDefault = new CheckBox();

		public TwoPointLinePropertiesDialog()
		{
			int y = 12;
			LineToolPropertiesDialog.AddRow(this, "Color:", cpColor, ref y);
			LineToolPropertiesDialog.AddRow(this, "Style:", dspDashStyle, ref y);
			cbDisplayValues.Text = "Display values";
			LineToolPropertiesDialog.AddRow(this, null, cbDisplayValues, ref y);
			cbExtendLeft.Text = "Extend left";
			LineToolPropertiesDialog.AddRow(this, null, cbExtendLeft, ref y);
			cbExtendRight.Text = "Extend right";
			LineToolPropertiesDialog.AddRow(this, null, cbExtendRight, ref y);
			cbChangeDefault.Text = "Change default";
			LineToolPropertiesDialog.AddRow(this, null, cbChangeDefault, ref y);
			LineToolPropertiesDialog.AddButtons(this, y);
		}
	}
}
