/*
 * One cell of print output: its text, plus either a print color or a level, and flags for breaking
 * before or after the cell.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.MarketDepth
{
	public struct PrintCell
	{
		
		public PrintCell(string text, EPrintColor color)
		{
			Text = text;
			// A level of -1 marks a cell colored by EPrintColor rather than by level.
			Level = -1;
			Color = color;
			BreakBefore = false;
			BreakAfter = false;
		}

		public PrintCell(string text, int level)
		{
			Text = text;
			Level = level;
			// Cells built with a level always use the Normal color.
			Color = EPrintColor.Normal;
			BreakBefore = false;
			BreakAfter = false;
		}
		public PrintCell(string text, int level, bool breakBefore, bool breakAfter)
		{
			Text = text;
			Level = level;
			Color = EPrintColor.Normal;
			BreakBefore = breakBefore;
			BreakAfter = breakAfter;
		}
		
		public string Text;
		public EPrintColor Color;
		public int Level;
		public bool BreakAfter;
		public bool BreakBefore;
	}
}
