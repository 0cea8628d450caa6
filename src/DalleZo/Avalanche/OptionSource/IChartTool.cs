/*
 * Declares what a chart tool supports: an active flag, a cursor per mouse position, mouse and key
 * handlers, paint hooks for the plot area and both axes, and saving its state to a string and
 * restoring it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A tool on an option source chart: selection, lines, text and the data-info tool.
	/// </summary>
	public interface IChartTool
	{
		bool Active { get; set; }
		Cursor GetCursor(object target, MouseEventArgs e);
		void OnMouseUp(MouseEventArgs e);
		/// <summary>
		/// Each paint hook receives the chart measures, so a tool can turn values into pixel
		/// positions with ValueToX, ValueToY or ValueToPoint.
		/// </summary>
		void PlotAreaPaintHook(Graphics g, IChartMeasures measures);
		void RestoreFromString(string str);
		string SaveToString();
		void XAxisPaintHook(Graphics g, IChartMeasures measures);
		void YAxisPaintHook(Graphics g, IChartMeasures measures);
		void OnKeyDown(KeyEventArgs e);
		void OnKeyPress(KeyPressEventArgs e);
		void OnMouseDown(MouseEventArgs e);
		void OnMouseMove(MouseEventArgs e);
		void OnDoubleClick(EventArgs e);
	}
}
