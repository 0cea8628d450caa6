using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Gives the tool tip for a field the grid has no built-in display for; null or empty shows none.
	/// </summary>
	public delegate string UnknownTypeToolTipDelegateType(TimeSeriesIterator it, TimeSeriesField field);
}
