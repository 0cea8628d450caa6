namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Where external items go in the context menu of a chart.
	/// </summary>
	public enum EMenuItemsPosition
	{
		Top,
		Bottom
	}
}
