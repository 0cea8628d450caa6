using System;
using System.Drawing;
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.StripCalculator
{
/// <summary>
/// StripCalculator Property Dialog data
/// </summary>
public struct SStripCalcPropertyDialogData
{
	/// <summary>
	/// ThemeRecord name
	/// </summary>
	public string Name;
	/// <summary>
	/// Fundamental cell bg color
	/// </summary>
	public Color CellBgColor1;
	/// <summary>
	/// Alternate cell bg color
	/// </summary>
	public Color CellBgColor2;
	/// <summary>
	/// Alternate cell prewalk count
	/// </summary>
	public int CellBgColorAltCnt;
	/// <summary>
	/// Selection bg color
	/// </summary>
	public Color SelectionBgColor;
	/// <summary>
	/// Cell font
	/// </summary>
	public Font CellFont;
	/// <summary>
	/// Cell text color
	/// </summary>
	public Color CellTextColor;
	/// <summary>
	/// Direction color paint cell
	/// </summary>
	public string DirectionPaintCellName;
	/// <summary>
	/// Direction color flash cell
	/// </summary>
	public string DirectionFlashCellName;
	/// <summary>
	/// Direction up color
	/// </summary>
	public Color DirectionUpColor;
	/// <summary>
	/// Direction down color
	/// </summary>
	public Color DirectionDownColor;
	/// <summary>
	/// Direction zero color
	/// </summary>
	public Color DirectionZeroColor;

	/// <summary>
	/// Should grid have horizontal lines
	/// </summary>
	public bool							HGridLines;
	/// <summary>
	/// Should grid have vertical lines
	/// </summary>
	public bool							VGridLines;
	/// <summary>
	/// Color of the grid lines
	/// </summary>
	public Color						GridLinesColor;
	/// <summary>
	/// Width of the grid lines
	/// </summary>
	public int							GridLinesWidth;

	private string						myWarningText;

	/// <summary>
	/// Import data from ThemeRecord
	/// </summary>
	public void Import(ThemeRecord themeRecord)
	{
		Name							= themeRecord.Name;
		CellBgColor1					= themeRecord.ColorPairs.Normal.Default.Bg;
		CellBgColor2					= themeRecord.ColorPairs.Normal.Alternate.Bg;
		CellBgColorAltCnt				= themeRecord.AltCount;
		SelectionBgColor				= themeRecord.ColorPairs.Selected.Default.Bg;
		CellFont						= themeRecord.Fonts.Default.GdiPlusFont;
		CellTextColor					= themeRecord.ColorPairs.Normal.Default.Fg;
		DirectionPaintCellName			= themeRecord.Direction.PaintCellName;
		DirectionFlashCellName			= themeRecord.Direction.FlashCellName;
		DirectionUpColor				= themeRecord.Direction.ChangeUp;
		DirectionDownColor				= themeRecord.Direction.ChangeDown;
		DirectionZeroColor				= themeRecord.Direction.ChangeZero;
		// A width of zero means the lines are turned off. The stored width is raised to at least
		// 1, so turning them back on never gives zero-width lines.
		HGridLines						= themeRecord.GridLines.Horizontal.Width > 0;
		VGridLines						= themeRecord.GridLines.Vertical.Width > 0;
		// Only the horizontal colour is imported, and Export writes this one colour to both
		// directions.
		GridLinesColor					= themeRecord.GridLines.Horizontal.Color;
		GridLinesWidth					= Math.Max(themeRecord.GridLines.Horizontal.Width, 1);
	}

	/// <summary>
	/// Export data to ThemeRecord
	/// </summary>
	public void Export(ref ThemeRecord themeRecord)
	{
		themeRecord.Name										= Name;

		themeRecord.ColorPairs.Normal.Default.Bg				= CellBgColor1;
		themeRecord.ColorPairs.Normal.Alternate.Bg				= CellBgColor2;
		// Selection uses one background for default and alternate rows, and its foreground is
		// always written as white.
		themeRecord.ColorPairs.Selected.Default.Bg				= themeRecord.ColorPairs.Selected.Alternate.Bg =
																			SelectionBgColor;
		Color selectionFg = Color.White;
		themeRecord.ColorPairs.Selected.Default.Fg				= themeRecord.ColorPairs.Selected.Alternate.Fg = selectionFg;

		themeRecord.AltCount									= CellBgColorAltCnt;

		themeRecord.Fonts.Default.SetFont(CellFont);
		themeRecord.Fonts.Alternate.SetFont(CellFont);                    
		themeRecord.ColorPairs.Normal.Default.Fg				= themeRecord.ColorPairs.Normal.Alternate.Fg =
																			CellTextColor;

		themeRecord.Direction.PaintCellName						= DirectionPaintCellName;
		themeRecord.Direction.FlashCellName						= DirectionFlashCellName;
		themeRecord.Direction.ChangeUp							= DirectionUpColor;
		themeRecord.Direction.ChangeDown						= DirectionDownColor;
		// The undefined-change colour is not edited on its own and always follows the zero colour.
		themeRecord.Direction.ChangeUndefined					= themeRecord.Direction.ChangeZero = DirectionZeroColor;  

		// A turned-off direction gets width 0, and Import reads width > 0 as on, so the round trip
		// keeps the on/off state.
		themeRecord.GridLines.Horizontal.Width					= HGridLines ? GridLinesWidth : 0;
		themeRecord.GridLines.Vertical.Width					= VGridLines ? GridLinesWidth : 0;
		themeRecord.GridLines.Horizontal.Color					= GridLinesColor;
		themeRecord.GridLines.Vertical.Color					= GridLinesColor;
	}

	/// <summary>
	/// CheckColors() warning text
	/// </summary>
	public string WarningText								{ get { return myWarningText; } }
	/// <summary>
	/// Check color pair for similarity
	/// </summary>
	/// <param name="c1">1st color</param>
	/// <param name="c1Name">1st color name</param>
	/// <param name="c2">2nd color</param>
	/// <param name="c2Name">2nd color name</param>
	private bool CheckColorPair(Color c1, string c1Name, Color c2, string c2Name)
	{
		// Only exact equality counts as the same. Colours that are merely hard to tell apart pass.
		if (c1 == c2)
		{
			myWarningText = "Colors " + c1Name + " and " + c2Name + " are the same.";
			return false;
		}

		return true;
	}
	/// <summary>
	/// Check colors for similarity. Set WarningText if so.
	/// </summary>
	/// <returns>false is colors are same, true otherwise</returns>
	public bool CheckColors()
	{
		// The warning is reset first so that a passing check never leaves an earlier message
		// behind. Checks stop at the first clash, so only one warning is reported.
		myWarningText										= ""; // to be sure there's no warning
		if (!CheckColorPair(CellBgColor1, "cell bg", CellTextColor, "cell fg"))
			return false;

		// Alternate background pairs are checked only when alternation is in use, meaning AltCount
		// > 0.
		if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", CellTextColor, "cell fg"))
			return false;

		// "(none)" means direction painting is turned off, so the direction colours never appear
		// over a cell background and are not checked.
		if (DirectionPaintCellName != "(none)")
		{
			if (!CheckColorPair(CellBgColor1, "cell bg", DirectionUpColor, "direction up"))
				return false;

			if (!CheckColorPair(CellBgColor1, "cell bg", DirectionDownColor, "direction down"))
				return false;

			if (!CheckColorPair(CellBgColor1, "cell bg", DirectionZeroColor, "direction zero"))
				return false;

			if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionUpColor, "direction up"))
				return false;

			if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionDownColor, "direction down"))
				return false;

			if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionZeroColor, "direction zero"))
				return false;
		}

		return true;
	}
}

}
