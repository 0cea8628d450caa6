namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Raised by the tabular display when the cursor row moves onto or off the last bar.
	/// </summary>
	public delegate void LastBarChanged(bool isOnLastBar);
}
