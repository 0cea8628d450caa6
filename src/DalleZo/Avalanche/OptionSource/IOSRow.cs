/*
 * Declares a grid row over one record. Its flags tell empty, option, total and underlying rows
 * apart. Measuring and drawing come in pairs, one for the whole row and one for a single cell,
 * each taking the matching draw info. A cell's content can be read by column id as text, as a link
 * or as an Rtd link, and edits go through GetEditInfo and SetEditText. CreateSnapshot and
 * DropSnapshot are called as a pair.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A row of an option source position grid: one record shown through its columns.
	/// </summary>
	public interface IOSRow : IDisposable
	{
		IOSRecord InnerOSRecord { get; }
		string Symbol { get; }
		bool IsActive { get; set; }
		bool IsEmptyRow { get; }
		bool IsOptionRow { get; }
		bool IsTotalRow { get; }
		bool IsUnderlyingRow { get; }
		GridControlRow GUIProxy { get; set; }
		object ReadFieldValue(RecordField fld);
		ERowDrawStyle GetRowDrawStyle();
		Size MeasureRow(SRowDrawInfo rdInfo);
		void DrawRow(SRowDrawInfo rdInfo);
		Size MeasureCell(SCellDrawInfo cdInfo);
		void DrawCell(SCellDrawInfo cdInfo);
		int QuickRowHeight(UniGraphics g, float fontResizeRatio);
		float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width);
		string GetCellContentAsString(object colExtId);
		string GetCellContentAsLink(object colExtId);
		string GetCellContentAsRtdLink(object colExtId);
		string GetCellToolTip(SOSColumn extColId);
		SOSRowEditInfo GetEditInfo(SOSColumn extColId);
		bool SetEditText(object extColId, string editCtx);
		void CreateSnapshot();
		void DropSnapshot();
	}
}
