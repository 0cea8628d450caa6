using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Gives the tool tip for the time cell of the row the iterator stands on; null or empty shows none.
	/// </summary>
	public delegate string TimeToolTipDelegateType(TimeSeriesIterator it);
}
