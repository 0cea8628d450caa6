using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Supplies what a data window shows for a point of a chart.
	/// </summary>
	public interface IDataWindowDataProvider
	{
		DataWindowData GetDataWindowData(double forXValue);
	}
}
