using System;
using System.Drawing;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Supplies the width in device coordinates of the bar at a given time. The time scale hands
	/// it the average bar width, so a supplier can widen or narrow single bars around it.
	/// </summary>
	public interface BarWidthSupplier
	{
		int GetBarWidth(DateTime t, int averageBarWidth, Graphics g, RenderingContext context);
	}
}
