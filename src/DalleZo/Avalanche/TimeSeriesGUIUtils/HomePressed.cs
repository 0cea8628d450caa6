namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Raised by the tabular display when Home is pressed in it.
	/// </summary>
	public delegate void HomePressed();
}
