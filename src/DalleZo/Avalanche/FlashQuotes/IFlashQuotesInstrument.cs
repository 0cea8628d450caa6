/*
 * Declares what a grid row instrument must provide: measuring and drawing its cells, a comparable
 * value per column, and plain-text cell content. It also covers serialization, both through a
 * formatter and as a quick string, font fitting to a width, quick row height, and snapshot
 * creation and dropping. It extends IDisposable and carries a GridControlRow that holds its
 * on-screen row.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.IO;

using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.UniversalGDI;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Summary description for IFlashQuotesInstrument.
	/// </summary>
	public interface IFlashQuotesInstrument : IDisposable
	{
		GridControlRow GUIProxy { get; set; }
		Size MeasureCell(SCellDrawInfo cdInfo);
		Size MeasureCellWithExternalData(SCellDrawInfo cdInfo, string extData);

		void DrawCell(SCellDrawInfo cdInfo);
		IComparable GetComparableValue(SFColumn col);

		void Serialize(IFormatter formatter, Stream stream);

		/// <summary>
		/// Returns a font scale ratio for drawing the cell within the given width.
		/// </summary>
		float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width);
		int QuickRowHeight(UniGraphics g, float fontResizeRatio);
		string QuickSerialize();
		string GetCellContentAsString(object extColId);

		void CreateSnapshot();
		void DropSnapshot();
	}
}
