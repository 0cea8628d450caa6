/*
 * Holds an editable, flat copy of a spread matrix theme for a property dialog. Import copies
 * values out of a ThemeRecord, Export writes them back into one passed by ref, and CheckColors
 * checks that text and direction colors differ from the cell backgrounds. Export also sets fields
 * the struct does not hold, such as a white selected foreground. After CheckColors returns false,
 * WarningText holds the reason.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SpreadMatrix
{
  /// <summary>
  /// This is a mutable struct, so calling CheckColors on a copy leaves the original's WarningText
  /// unchanged.
  /// </summary>
  public struct SSpreadMatrixPropertyDialogData
  {
    public string Name;

    public Color CellBgColor1;
    public Color CellBgColor2;
    /// <summary>
    /// A value greater than zero turns on the alternate-background checks in CheckColors.
    /// </summary>
    public int CellBgColorAltCnt;
    public Color SelectionBgColor;
    public Font CellFont;
    public Color CellTextColor;
    
    public bool DirectionPaint;
    public bool DirectionFlash;
    public Color DirectionUpColor;
    public Color DirectionDownColor;
    public Color DirectionZeroColor;

    public bool HGridLines;
    public bool VGridLines;
    public Color GridLinesColor;
    public int GridLinesWidth;

    string myWarningText;

    public void Import(ThemeRecord themeRecord)
    {
      Name = themeRecord.Name;

      CellBgColor1    = themeRecord.ColorPairs.Normal.Default.Bg;
      CellBgColor2    = themeRecord.ColorPairs.Normal.Alternate.Bg;
      CellBgColorAltCnt = themeRecord.AltCount;
      SelectionBgColor = themeRecord.ColorPairs.Selected.Default.Bg;
      CellFont        = themeRecord.Fonts.Default.GdiPlusFont;
      CellTextColor   = themeRecord.ColorPairs.Normal.Default.Fg;
      
      DirectionPaint     = themeRecord.Direction.Paint;
      DirectionFlash     = themeRecord.Direction.Flash;
      DirectionUpColor   = themeRecord.Direction.ChangeUp;
      DirectionDownColor = themeRecord.Direction.ChangeDown;
      DirectionZeroColor = themeRecord.Direction.ChangeZero;

      // Each flag is true only for a positive width; for example, a width of 0 gives false.
      HGridLines = themeRecord.GridLines.Horizontal.Width > 0;
      VGridLines = themeRecord.GridLines.Vertical.Width > 0;
      // Only the horizontal color and width are read. A horizontal width of 0 becomes 1 here while
      // HGridLines stays false.
      GridLinesColor = themeRecord.GridLines.Horizontal.Color;
      GridLinesWidth = Math.Max(themeRecord.GridLines.Horizontal.Width, 1);
    }
    
    /// <summary>
    /// Only the assigned members of themeRecord are overwritten; its other members keep their
    /// values.
    /// </summary>
    public void Export(ref ThemeRecord themeRecord)
    {
      themeRecord.Name = Name;
      
      themeRecord.ColorPairs.Normal.Default.Bg = CellBgColor1;
      themeRecord.ColorPairs.Normal.Alternate.Bg = CellBgColor2;
      themeRecord.ColorPairs.Selected.Default.Bg = themeRecord.ColorPairs.Selected.Alternate.Bg = SelectionBgColor;
      Color c = Color.White;
      // The selected foreground is set to white for both the default and the alternate pair,
      // whatever the dialog holds.
      themeRecord.ColorPairs.Selected.Default.Fg = themeRecord.ColorPairs.Selected.Alternate.Fg = c;
      themeRecord.AltCount = CellBgColorAltCnt;
      // The single dialog font is written to both the default and the alternate font slots.
      themeRecord.Fonts.Default.SetFont(CellFont);
      themeRecord.Fonts.Alternate.SetFont(CellFont);
      themeRecord.ColorPairs.Normal.Default.Fg = themeRecord.ColorPairs.Normal.Alternate.Fg = CellTextColor;

      themeRecord.Direction.Paint = DirectionPaint;
      themeRecord.Direction.Flash = DirectionFlash;
      themeRecord.Direction.ChangeUp = DirectionUpColor;
      themeRecord.Direction.ChangeDown = DirectionDownColor;
      /* foreground is zero and undefined */
      themeRecord.Direction.ChangeUndefined = themeRecord.Direction.ChangeZero = DirectionZeroColor;

      // Both directions share one width and one color, so after Import and Export the vertical
      // lines take the horizontal settings.
      themeRecord.GridLines.Horizontal.Width = HGridLines ? GridLinesWidth : 0;
      themeRecord.GridLines.Vertical.Width   = VGridLines ? GridLinesWidth : 0;
      themeRecord.GridLines.Horizontal.Color = GridLinesColor;
      themeRecord.GridLines.Vertical.Color   = GridLinesColor;
    }

    public string WarningText { get { return myWarningText; } }

    /// <summary>
    /// Color equality compares name and state as well as ARGB, so Color.Red and Color.FromArgb(255,
    /// 0, 0) count as different.
    /// </summary>
    bool CheckColorPair(Color c1, string c1Name, Color c2, string c2Name)
    {
      if (c1 == c2)
      {
        myWarningText = "Colors " + c1Name + " and " + c2Name + " are the same."; return false;
      }
      return true;
    }

    public bool CheckColors()
    {
      // WarningText is cleared so that a passing check leaves it empty. Checking stops at the
      // first clash, so only one warning is kept.
      myWarningText = "";
      if (!CheckColorPair(CellBgColor1,    "cell bg",  CellTextColor,       "cell fg"        )) return false;

      if (CellBgColorAltCnt > 0)
      {
        if (!CheckColorPair(CellBgColor2, "alternate cell bg", CellTextColor, "cell fg")) return false;
      }
      // Direction colors are compared only with the backgrounds, and only when direction painting
      // is on.
      if (DirectionPaint)
      {
        if (!CheckColorPair(CellBgColor1,    "cell bg", DirectionUpColor,   "direction up"  )) return false;
        if (!CheckColorPair(CellBgColor1,    "cell bg", DirectionDownColor, "direction down")) return false;
        if (!CheckColorPair(CellBgColor1,    "cell bg", DirectionZeroColor, "direction zero")) return false;

        if (CellBgColorAltCnt > 0)
        {
          if (!CheckColorPair(CellBgColor2, "alternate cell bg", DirectionUpColor,   "direction up"  )) return false;
          if (!CheckColorPair(CellBgColor2, "alternate cell bg", DirectionDownColor, "direction down")) return false;
          if (!CheckColorPair(CellBgColor2, "alternate cell bg", DirectionZeroColor, "direction zero")) return false;
        }
      }
      return true;
    }

  }
}
