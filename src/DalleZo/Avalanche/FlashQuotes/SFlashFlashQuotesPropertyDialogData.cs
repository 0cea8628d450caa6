using System;
using System.Drawing;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Flattens a ThemeRecord into fields for the property dialog and writes them back. An Import
	/// then Export is not an exact round trip: Export gives all selected pairs one background,
	/// white text, one font for default and alternate, ChangeUndefined the zero colour, and one
	/// colour to both grid directions.
	/// </summary>
	public struct SFlashFlashQuotesPropertyDialogData
	{
		public void Import(ThemeRecord themeRecord)
		{
			Name = themeRecord.Name;
			CellBgColor1 = themeRecord.ColorPairs.Normal.Default.Bg;
			CellBgColor2 = themeRecord.ColorPairs.Normal.Alternate.Bg;
			CellBgColorAltCnt = themeRecord.AltCount;
			TotalBgColor = themeRecord.ColorPairs.Normal.Total.Bg;

			/* If selected color pair entries have different Bg colors, 
			 * then this formula have no sence, because all 9 Bg colors
			 * appear as single selection Bg color for single table.
			 * Formula should be changed. So get this selection Bg color 
			 * from more "important" color pair. 
			 * "Important" is a color pair with several conditions. */
			SelectionBgColor = themeRecord.ColorPairs.Selected.Default.Bg;

			CellFont = themeRecord.Fonts.Default; ;

			CellTextColor = themeRecord.ColorPairs.Normal.Default.Fg;
			LessCurrentBidAskTextColor = themeRecord.LessCurrentBidAskColor;

			TotalFont = themeRecord.Fonts.Total;
			TotalTextColor = themeRecord.ColorPairs.Normal.Total.Fg;

			DirectionPaintCellName = themeRecord.Direction.PaintCellName;
			DirectionFlashCellName = themeRecord.Direction.FlashCellName;
			DirectionNewHLCellName = themeRecord.Direction.NewHLCellName;
			DirectionUpColor = themeRecord.Direction.ChangeUp;
			DirectionDownColor = themeRecord.Direction.ChangeDown;
			DirectionZeroColor = themeRecord.Direction.ChangeZero;
			DirectionHighColor = themeRecord.Direction.ChangeHigh;
			DirectionLowColor = themeRecord.Direction.ChangeLow;

			// A width above zero means the lines are shown. The width itself is kept separately
			// below.
			HGridLines = (themeRecord.GridLines.Horizontal.Width > 0);
			VGridLines = (themeRecord.GridLines.Vertical.Width > 0);
			GridLinesColor = themeRecord.GridLines.Horizontal.Color;

			/* If horizontal and vertical grid lines colors are different,
			 * then this formula have no sence, because both grid lines 
			 * appear tith the same color for single table.
			 * Formula shoud be changed. Now this color
			 * is taken from horizontal grid lines. */
			GridLinesWidth = Math.Max(themeRecord.GridLines.Horizontal.Width, 1);
		}
		
		public void Export(ref ThemeRecord themeRecord)
		{
			/* At the moment only part of avalanche settings 
			 * are configurable through this dialog. 
			 * Other parameters of theme will have default values. */
			themeRecord.Name = Name;
			themeRecord.ColorPairs.Normal.Default.Bg = CellBgColor1;
			themeRecord.ColorPairs.Normal.Alternate.Bg = CellBgColor2;
			themeRecord.ColorPairs.Normal.Total.Bg     = TotalBgColor;

			themeRecord.ColorPairs.Selected.Default.Bg = 
				themeRecord.ColorPairs.Selected.Alternate.Bg = 
				themeRecord.ColorPairs.Selected.Total.Bg = SelectionBgColor;

			/* At the following line both avalanche and .Net
			 * determine that in selected table cell 
			 * cell text color will be white. */
			Color selectionTextColor = Color.White;
			
			themeRecord.ColorPairs.Selected.Default.Fg = 
				themeRecord.ColorPairs.Selected.Alternate.Fg = 
				themeRecord.ColorPairs.Selected.Total.Fg = selectionTextColor;

			themeRecord.AltCount = CellBgColorAltCnt;
			themeRecord.Fonts.Default = themeRecord.Fonts.Alternate = CellFont;
			themeRecord.ColorPairs.Normal.Default.Fg = 
				themeRecord.ColorPairs.Normal.Alternate.Fg = CellTextColor;
			themeRecord.LessCurrentBidAskColor = LessCurrentBidAskTextColor;

			themeRecord.Fonts.Total = TotalFont;
			themeRecord.ColorPairs.Normal.Total.Fg = TotalTextColor;

			themeRecord.Direction.PaintCellName = DirectionPaintCellName;
			themeRecord.Direction.FlashCellName = DirectionFlashCellName;
			themeRecord.Direction.NewHLCellName = DirectionNewHLCellName;
			themeRecord.Direction.ChangeUp = DirectionUpColor;
			themeRecord.Direction.ChangeDown = DirectionDownColor;
			themeRecord.Direction.ChangeUndefined = themeRecord.Direction.ChangeZero = DirectionZeroColor;
			themeRecord.Direction.ChangeHigh = DirectionHighColor;
			themeRecord.Direction.ChangeLow = DirectionLowColor;

			themeRecord.GridLines.Horizontal.Width = HGridLines ? GridLinesWidth : 0;
			themeRecord.GridLines.Vertical.Width   = VGridLines ? GridLinesWidth : 0;
			themeRecord.GridLines.Horizontal.Color = GridLinesColor;
			themeRecord.GridLines.Vertical.Color   = GridLinesColor;
		}

		public string Name;

		public Color CellBgColor1;
		public Color CellBgColor2;
		public int CellBgColorAltCnt;
		public Color TotalBgColor;
		public Color SelectionBgColor;

		public Font CellFont;

		public Color CellTextColor;
		public Color LessCurrentBidAskTextColor;

		public Font TotalFont;
		public Color TotalTextColor;

		public string DirectionPaintCellName;
		public string DirectionFlashCellName;
		public string DirectionNewHLCellName;

		public Color DirectionUpColor;
		public Color DirectionDownColor;
		public Color DirectionZeroColor;
		public Color DirectionHighColor;
		public Color DirectionLowColor;

		public bool HGridLines;
		public bool VGridLines;
		public Color GridLinesColor;
		public int GridLinesWidth;

		/// <summary>
		/// This is a struct, so CheckColors called on a copy sets WarningText on that copy only.
		/// </summary>
		private string myWarningText;
		public string WarningText { get { return myWarningText; } }

		private bool CheckColorPair(Color c1, string c1Name, Color c2, string c2Name)
		{
			// Color equality compares name and state as well as ARGB, so Color.Red and
			// Color.FromArgb(255, 0, 0) do not count as the same here.
			if (c1 == c2)
			{
				myWarningText = "Colors " + c1Name + " and " + c2Name + " are the same.";
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Checks stop at the first clash, and WarningText holds only that message. It is empty
		/// when every pair passes, so the order below decides which clash is reported.
		/// </summary>
		public bool CheckColors()
		{
			myWarningText = "";

			if (!CheckColorPair(TotalBgColor, "title background", TotalTextColor, "title text"))
				return false;


			if (!CheckColorPair(CellBgColor1, "cell bg", CellTextColor, "cell fg"))
				return false;

			// The alternate background is checked only when alternating rows are in use.
			if (CellBgColorAltCnt > 0 && !CheckColorPair(CellBgColor2, "alternate cell bg", CellTextColor, "cell fg"))
				return false;

			// "(none)" means direction painting is off, so its colours cannot clash and are
			// skipped.
			if (DirectionPaintCellName != "(none)")
			{
				if (!CheckColorPair(CellBgColor1, "cell bg", DirectionUpColor, "direction up"))
					return false;

				if (!CheckColorPair(CellBgColor1, "cell bg", DirectionDownColor, "direction down"))
					return false;
			
				if (!CheckColorPair(CellBgColor1, "cell bg", DirectionZeroColor, "direction zero"))
					return false;

				if (CellBgColorAltCnt > 0 && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionUpColor, "direction up"))
					return false;

				if (CellBgColorAltCnt > 0 && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionDownColor, "direction down"))
					return false;

				if (CellBgColorAltCnt > 0 && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionZeroColor, "direction zero"))
					return false;
			}
			if (DirectionNewHLCellName != "(none)")
			{
				if (!CheckColorPair(CellBgColor1, "cell bg", DirectionHighColor, "direction high"))
					return false;

				if (!CheckColorPair(CellBgColor1, "cell bg", DirectionLowColor, "direction low"))
					return false;

				if (CellBgColorAltCnt > 0 && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionHighColor, "direction high"))
					return false;

				if (CellBgColorAltCnt > 0 && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionLowColor, "direction low"))
					return false;
			}
			return true;
		}
	}
}
