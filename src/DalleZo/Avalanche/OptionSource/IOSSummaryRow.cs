using System;
using System.Collections;
using System.Drawing;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UniversalGDI;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A row of the option source summary grid: an item, a position total or the grand total.
	/// </summary>
	public interface IOSSummaryRow : IDisposable
	{
		bool IsSelectable { get; }
		bool IsSelected { get; set; }
		bool IsExpandable { get; }
		bool IsExpanded { get; set; }
		GridControlRow GUIProxy { get; set; }
		ERowDrawStyle GetRowDrawStyle();
		System.Drawing.Size MeasureRow(SRowDrawInfo rdInfo);
		void DrawRow(SRowDrawInfo rdInfo);
		System.Drawing.Size MeasureCell(SCellDrawInfo cdInfo);
		void DrawCell(SCellDrawInfo cdInfo);
		int QuickRowHeight(UniGraphics g, float fontResizeRatio);
		float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width);
		string GetCellContentAsString(Object colExtId);
		void CreateSnapshot();
		void DropSnapshot();
	}
}
