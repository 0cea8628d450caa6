using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A chart part that takes part in dragging chart objects with the mouse.
	/// </summary>
	public interface IChartDnDParent
	{
		void DragOverParent(object sender, Point pos);
		void DragPaintHook(object sender, Graphics g, Rectangle clipRect);
		void EndDrag(object sender, Point pos);
		void StartDrag(object sender, Point pos);
	}
}
