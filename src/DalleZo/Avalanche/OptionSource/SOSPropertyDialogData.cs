/*
 * Holds the editable theme settings shown in a property dialog and moves them to and from a
 * ThemeRecord. Import flattens the record's nested color pairs, fonts, direction colors and grid
 * lines into plain fields. Export writes them back, filling in several record entries that have no
 * field of their own. CheckColors runs before or after editing to reject settings where a
 * background equals the text or direction color drawn on it. When it fails, the reason is left in
 * WarningText.
 */
using System;
using System.Drawing;

namespace DalleZo.Avalanche.OptionSource
{
  /// <summary>
  /// Being a struct, every copy carries its own warning text, so WarningText must be read from the
  /// same variable CheckColors was called on.
  /// </summary>
  public struct SOSPropertyDialogData
  {
    public string Name;								// theme file name (no extension)
    public Color  CellBgColor1;
    public Color  CellBgColor2;
    public int    CellBgColorAltCnt;
    public Color  TitleBgColor;
    public Color  SelectionBgColor;
    public Color	EditableCellBgColor;
    public bool		UseEditableCellBgColor;

    public Font   CellFont;
    public Color  CellTextColor;
    public Font   TitleFont;
    public Color  TitleTextColor;

    public string DirectionPaintCellName;
    public string DirectionFlashCellName;
    public string DirectionNewHLCellName;
    public Color  DirectionUpColor;
    public Color  DirectionDownColor;
    public Color  DirectionZeroColor;
    public Color	DirectionHighColor;
    public Color	DirectionLowColor;

    public bool   HGridLines;
    public bool   VGridLines;
    public Color  GridLinesColor;
    public int    GridLinesWidth;

	public GridProperties			SimulationGrid;
	public ChartProperties			SimulationChart;
    
	public bool               ZeroLine;
	public OSOptions					OSOptions;

    /// <summary>
    /// Stays null on a fresh struct until CheckColors or CheckColorPair assigns it.
    /// </summary>
    private string myWarningText;
	
	/// <summary>
	/// Only the Normal and Selected Default background, Normal Title and Default pairs, and the
	/// Default and Title fonts are read; the Alternate font and the Selected foregrounds are not.
	/// </summary>
	public void Import(ThemeRecord themeRecord)
    {
      Name                 = themeRecord.Name;
      CellBgColor1         = themeRecord.ColorPairs.Normal.Default.Bg;
      CellBgColor2         = themeRecord.ColorPairs.Normal.Alternate.Bg;
      CellBgColorAltCnt    = themeRecord.AltCount;
      TitleBgColor         = themeRecord.ColorPairs.Normal.Title.Bg;
      SelectionBgColor     = themeRecord.ColorPairs.Selected.Default.Bg;
			EditableCellBgColor	 = themeRecord.EditableCellBgColor;
			UseEditableCellBgColor = themeRecord.UseEditableCellBgColor;

      CellFont             = themeRecord.Fonts.Default.GdiPlusFont;
      CellTextColor        = themeRecord.ColorPairs.Normal.Default.Fg;
      TitleFont            = themeRecord.Fonts.Title.GdiPlusFont;
      TitleTextColor       = themeRecord.ColorPairs.Normal.Title.Fg;

      DirectionPaintCellName = themeRecord.Direction.PaintCellName;
      DirectionFlashCellName = themeRecord.Direction.FlashCellName;
      DirectionNewHLCellName = themeRecord.Direction.NewHLCellName;
      DirectionUpColor       = themeRecord.Direction.ChangeUp;
      DirectionDownColor     = themeRecord.Direction.ChangeDown;
      DirectionZeroColor     = themeRecord.Direction.ChangeZero;
			DirectionHighColor		 = themeRecord.Direction.ChangeHigh;
			DirectionLowColor			 = themeRecord.Direction.ChangeLow;


      // Grid visibility is encoded as width: a width of 0 means hidden, so each flag is true only
      // for a positive width.
      HGridLines       = themeRecord.GridLines.Horizontal.Width > 0;
      VGridLines       = themeRecord.GridLines.Vertical.Width > 0;
      GridLinesColor   = themeRecord.GridLines.Horizontal.Color ;
      // Color and width come from the horizontal lines only. Clamping to 1 keeps a usable width
      // when lines are hidden: horizontal 0 and vertical 2 gives HGridLines false, VGridLines true
      // and GridLinesWidth 1.
      GridLinesWidth   = Math.Max(themeRecord.GridLines.Horizontal.Width, 1);

			SimulationGrid  = themeRecord.SimulationGrid.Clone();
			SimulationChart = themeRecord.SimulationChart.Clone();

      OSOptions		= themeRecord.OSOptions;
			ZeroLine		= themeRecord.ZeroLine;
    }

    /// <summary>
    /// The parameter is passed by ref so the caller's own variable receives every assignment, even
    /// if ThemeRecord is a value type.
    /// </summary>
    public void Export(ref ThemeRecord themeRecord)
    {
      themeRecord.Name = Name;
      themeRecord.ColorPairs.Normal.Default.Bg   = CellBgColor1;
      themeRecord.ColorPairs.Normal.Alternate.Bg = CellBgColor2;
      themeRecord.ColorPairs.Normal.Title.Bg     = TitleBgColor;

      // A single selection background serves all three selected roles.
      themeRecord.ColorPairs.Selected.Default.Bg = 
      themeRecord.ColorPairs.Selected.Alternate.Bg = 
      themeRecord.ColorPairs.Selected.Title.Bg = SelectionBgColor;

      // Selected text has no dialog setting and is always written as white.
      Color whiteColor = Color.White;
      themeRecord.ColorPairs.Selected.Default.Fg = 
      themeRecord.ColorPairs.Selected.Alternate.Fg = 
      themeRecord.ColorPairs.Selected.Title.Fg = whiteColor;

      themeRecord.AltCount = CellBgColorAltCnt;

			themeRecord.EditableCellBgColor = EditableCellBgColor;
			themeRecord.UseEditableCellBgColor = UseEditableCellBgColor;
      
      // Alternate rows reuse the cell font and text color, as the dialog has no separate setting
      // for them.
      themeRecord.Fonts.Default.SetFont(CellFont);
      themeRecord.Fonts.Alternate.SetFont(CellFont);
      themeRecord.ColorPairs.Normal.Default.Fg = 
      themeRecord.ColorPairs.Normal.Alternate.Fg = CellTextColor;
      themeRecord.Fonts.Title.SetFont(TitleFont);
      themeRecord.ColorPairs.Normal.Title.Fg = TitleTextColor;

      themeRecord.Direction.PaintCellName = DirectionPaintCellName;
      themeRecord.Direction.FlashCellName = DirectionFlashCellName;
      themeRecord.Direction.NewHLCellName = DirectionNewHLCellName;
      themeRecord.Direction.ChangeUp      = DirectionUpColor;
      themeRecord.Direction.ChangeDown    = DirectionDownColor;
      // The undefined-change color is not editable and is tied to the zero color.
      themeRecord.Direction.ChangeUndefined =
      themeRecord.Direction.ChangeZero    = DirectionZeroColor;
			themeRecord.Direction.ChangeHigh		= DirectionHighColor;
			themeRecord.Direction.ChangeLow			= DirectionLowColor;

      // Reverses Import's encoding: a hidden direction gets width 0, a shown one the shared width,
      // and both directions share one color.
      themeRecord.GridLines.Horizontal.Width = HGridLines ? GridLinesWidth : 0;
      themeRecord.GridLines.Vertical.Width   = VGridLines ? GridLinesWidth : 0;
      themeRecord.GridLines.Horizontal.Color = GridLinesColor;
      themeRecord.GridLines.Vertical.Color   = GridLinesColor;

			themeRecord.SimulationGrid		= SimulationGrid;
			themeRecord.SimulationChart		= SimulationChart;

      themeRecord.OSOptions	= OSOptions;
			themeRecord.ZeroLine	= ZeroLine;
    }
	
    /// <summary>
    /// Empty after a passing CheckColors; otherwise describes the first pair found equal.
    /// </summary>
    public string WarningText
    {
      get { return myWarningText; }
    }
    
    /// <summary>
    /// Returns false and records which two named colors clash when they are equal; leaves the text
    /// untouched when they differ.
    /// </summary>
    private bool CheckColorPair(Color c1, string c1Name, Color c2, string c2Name)
    {
      if (c1 == c2)
      {
        myWarningText = "Colors " + c1Name + " and " + c2Name + " are the same.";
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Checks stop at the first clash, so the warning names only that one: title, then default
    /// cells, then alternate cells, then direction colors. Alternate backgrounds are checked only
    /// when CellBgColorAltCnt is positive, since otherwise they are not used.
    /// </summary>
    public bool CheckColors()
    {
      myWarningText = "";
      
      // title
      if (!CheckColorPair(TitleBgColor, "title background", TitleTextColor, "title text"))
        return false;

      // default
      if (!CheckColorPair(CellBgColor1, "cell bg", CellTextColor, "cell fg"))
        return false;

      // alternate
      if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", CellTextColor, "cell fg"))
        return false;

      // direction
      if (DirectionPaintCellName != "(none)")
      {
        // Runs only when a paint cell name other than the literal "(none)" is set; the up, down
        // and zero colors must differ from the default background.
        if (!CheckColorPair(CellBgColor1, "cell bg", DirectionUpColor, "direction up"))
          return false;

        if (!CheckColorPair(CellBgColor1, "cell bg", DirectionDownColor, "direction down"))
          return false;

        if (!CheckColorPair(CellBgColor1, "cell bg", DirectionZeroColor, "direction zero"))
          return false;

        // With alternating rows enabled, the same three colors must also differ from the alternate
        // background.
        if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionUpColor, "direction up"))
          return false;

        if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionDownColor, "direction down"))
          return false;

        if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionZeroColor, "direction zero"))
          return false;
      }

      // direction (high low)
			if (DirectionNewHLCellName != "(none)")
			{
				// The high and low colors are checked against both backgrounds only when the
				// new-high/low cell name is not "(none)".
				if (!CheckColorPair(CellBgColor1, "cell bg", DirectionHighColor, "direction high"))
					return false;

				if (!CheckColorPair(CellBgColor1, "cell bg", DirectionLowColor, "direction low"))
					return false;

				if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionHighColor, "direction high"))
					return false;

				if ((CellBgColorAltCnt > 0) && !CheckColorPair(CellBgColor2, "alternate cell bg", DirectionLowColor, "direction low"))
					return false;
			}
      return true;
    }
  }
}
