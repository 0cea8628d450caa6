using System.Drawing;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Formats a field the grid has no built-in display for; it may change the cell's alignment.
	/// </summary>
	public delegate string UnknownTypeDelegateType(TimeSeriesIterator it, TimeSeriesField field, ref StringAlignment alignment);
}
