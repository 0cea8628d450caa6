using System.Drawing;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Gives the background colour of the row the iterator stands on.
	/// </summary>
	public delegate Color RowBackgroundColorDelegateType(TimeSeriesIterator it);
}
