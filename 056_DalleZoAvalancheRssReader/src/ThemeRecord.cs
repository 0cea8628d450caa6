using System;
using System.Drawing;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using FontRecord = DalleZo.Avalanche.OptionSource.FontRecord;
using BorderKitRecord2 = DalleZo.Avalanche.OptionSource.BorderKitRecord2;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// A named look of the RSS item grid: colours, fonts and borders for each cell type in normal
	/// and selected state, grid lines, direction colours and row banding. It owns its font and
	/// border records, which are the grid plug-ins' common four-cell-type records.
	/// </summary>
	public class ThemeRecord : IDisposable
	{
		public SGridLinesRecord GridLines;
		public SDirectionRecord Direction;
		public SColorPairRecord2 ColorPairs;
		/// <summary>
		/// Rows per band of alternating colours; 0 or less turns banding off.
		/// </summary>
		private int myAltCount = -1;
		private FontRecord myFonts = new FontRecord();
		private BorderKitRecord2 myBorders = new BorderKitRecord2();
		private string myName = "";

		public ThemeRecord()
		{
			GridLines = SGridLinesRecord.CreateDefault();
			Direction = SDirectionRecord.CreateDefault();
		}

		/// <summary>
		/// Fonts and borders are cloned through their setters, so the copy owns its own.
		/// </summary>
		public ThemeRecord(ThemeRecord other)
		{
			GridLines = other.GridLines;
			Direction = other.Direction;
			ColorPairs = other.ColorPairs;
			AltCount = other.AltCount;
			Fonts = other.Fonts;
			Borders = other.Borders;
			Name = other.Name;
		}

		public ThemeRecord Clone()
		{
			return new ThemeRecord(this);
		}

		public void Dispose()
		{
			myFonts.Dispose();
			myBorders.Dispose();
		}

		public int AltCount
		{
			get { return myAltCount; }
			set { myAltCount = value; }
		}

		public FontRecord Fonts
		{
			get { return myFonts; }
			set
			{
				Param.NotNull(value);
				FontRecord clone = value.Clone();
				myFonts.Dispose();
				myFonts = clone;
			}
		}

		public BorderKitRecord2 Borders
		{
			get { return myBorders; }
			set
			{
				Param.NotNull(value);
				BorderKitRecord2 clone = value.Clone();
				myBorders.Dispose();
				myBorders = clone;
			}
		}

		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}

		/// <summary>
		/// Builds the drawing kit of one cell type in one selection state from the theme's font,
		/// colours and border.
		/// </summary>
		public CellKit CreateCellKit(ECellType cellType, bool isSelected)
		{
			CellKit kit = new CellKit();
			kit.UniFont = getFont(cellType);
			SColorPair colors = ColorPairs.Get(isSelected).Get(cellType);
			kit.ForeColor = colors.Fg;
			kit.BackColor = colors.Bg;
			kit.Border = getBorder(isSelected ? myBorders.Selected : myBorders.Normal, cellType);
			kit.Spacing = new Size(2, 0);
			return kit;
		}

		/// <summary>
		/// The pair copies both kits, which are disposed here.
		/// </summary>
		public CellKitPair CreateCellKitPair(ECellType cellType)
		{
			CellKit normal = CreateCellKit(cellType, false);
			CellKit selected = CreateCellKit(cellType, true);
			CellKitPair pair = new CellKitPair(normal, selected);
			normal.Dispose();
			selected.Dispose();
			return pair;
		}

		private UniFont getFont(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate: return myFonts.Alternate;
				case ECellType.Title: return myFonts.Title;
				case ECellType.Header: return myFonts.Header;
				default: return myFonts.Default;
			}
		}

		private static IBorderKit getBorder(DalleZo.Avalanche.OptionSource.BorderKitRecord borders, ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate: return borders.Alternate;
				case ECellType.Title: return borders.Title;
				case ECellType.Header: return borders.Header;
				default: return borders.Default;
			}
		}
	}
}
