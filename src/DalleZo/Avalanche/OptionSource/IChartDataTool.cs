using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A chart tool that shows the value of the series at the mouse.
	/// </summary>
	public interface IChartDataTool : IChartTool, IPointDataChangedNotificator
	{
		PointData Data { get; }
	}
}
