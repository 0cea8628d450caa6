using System;
using System.Collections;
using System.Drawing;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Holds the series of an option source chart.
	/// </summary>
	public interface IChartSeriesContainer
	{
		event DalleZo.Utility.VoidFunction OnDataChangedEvent;
	}
}
