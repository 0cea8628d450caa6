namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Lets a tab's grid hand its tab-options menu item to the owning form, which fills in the
	/// entries; true when the item was filled.
	/// </summary>
	public delegate bool AddTabOptionsMenuItems(System.Windows.Forms.MenuItem item);
}
