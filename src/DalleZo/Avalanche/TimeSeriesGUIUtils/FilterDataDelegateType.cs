using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Returns true when the row the iterator stands on is to be hidden, so the grid steps past it.
	/// </summary>
	public delegate bool FilterDataDelegateType(TimeSeriesIterator it);
}
