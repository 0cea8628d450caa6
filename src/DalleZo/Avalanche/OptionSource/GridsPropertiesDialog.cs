using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Edits the display properties of an option source grid: colours, grid lines, row alternation
	/// and font. Apply hands the edited properties to the grid at once; "Change default" makes them
	/// the properties of new grids.
	/// </summary>
	public class GridsPropertiesDialog : Form
	{
		public Button btnApply;
		public CheckBox cbChangeDefault;
		private PropertyGrid myGrid;
		private object myProperties = GridProperties.CreateDefault();

		public GridsPropertiesDialog()
		{
			Text = "Grid Display Settings";
			ChartsPropertiesDialog.InitializeLayout(this, out myGrid, out btnApply, out cbChangeDefault);
		}

		public void SetProperties(GridProperties properties)
		{
			myProperties = properties.Clone();
			myGrid.SelectedObject = new ChartsPropertiesDialog.StructView(myProperties);
		}

		/// <summary>
		/// A copy of the edited properties; the caller disposes it.
		/// </summary>
		public GridProperties GetProperties()
		{
			return ((GridProperties)myProperties).Clone();
		}
	}
}
