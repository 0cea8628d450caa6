/*
 * Builds the built-in theme that ThemeRecordCollection adds when no "Default" theme was loaded
 * from disk. It fills grid lines and direction from their own defaults, then sets color pairs, the
 * editable-cell background, fonts and borders for the normal and selected states. Most
 * selected-state values use system highlight colors, so they follow the desktop color scheme.
 */
namespace DalleZo.Avalanche.OptionSource
{
    public class ThemeRecordFactory
    {
        public static ThemeRecord CreateDefault()
        {
            ThemeRecord themeRecord = new ThemeRecord();
            // Grid lines and direction come from their own CreateDefault methods rather than being
            // set field by field.
            themeRecord.GridLines = SGridLinesRecord.CreateDefault();
            themeRecord.Direction = SDirectionRecord.CreateDefault();

            //normal
            themeRecord.ColorPairs.Normal.Alternate = new SColorPair(System.Drawing.Color.Black, System.Drawing.Color.Gray);
            themeRecord.ColorPairs.Normal.Default = new SColorPair(System.Drawing.Color.Black, System.Drawing.Color.White);
            themeRecord.ColorPairs.Normal.Title = new SColorPair(System.Drawing.Color.Blue, System.Drawing.Color.White);
            themeRecord.ColorPairs.Normal.Header = new SColorPair(System.Drawing.SystemColors.ControlText, System.Drawing.SystemColors.Control);

            //select
            themeRecord.ColorPairs.Selected.Alternate = themeRecord.ColorPairs.Selected.Default = themeRecord.ColorPairs.Selected.Title = new SColorPair(System.Drawing.SystemColors.HighlightText, System.Drawing.SystemColors.Highlight);
            themeRecord.ColorPairs.Selected.Header = new SColorPair(System.Drawing.SystemColors.ControlText, System.Drawing.SystemColors.ControlLightLight);

            //editable cell bg color
            themeRecord.EditableCellBgColor = System.Drawing.Color.FromArgb(245, 245, 245);
            themeRecord.UseEditableCellBgColor = true;

            //font            
            themeRecord.Fonts.Alternate.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);
            themeRecord.Fonts.Default.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);
            themeRecord.Fonts.Header.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);
            themeRecord.Fonts.Title.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);

            //normal border
            themeRecord.Borders.Normal.Alternate = new DalleZo.Avalanche.DrawingResourceKit.BorderKitNone();
            themeRecord.Borders.Normal.Default = new DalleZo.Avalanche.DrawingResourceKit.BorderKitNone();
            themeRecord.Borders.Normal.Title = new DalleZo.Avalanche.DrawingResourceKit.BorderKitNone();
            themeRecord.Borders.Normal.Header = new DalleZo.Avalanche.DrawingResourceKit.BorderKitGradient();

            //select border 
            themeRecord.Borders.Selected = themeRecord.Borders.Normal.Clone();
            DalleZo.Avalanche.DrawingResourceKit.BorderKitGradient selectHeader = new DalleZo.Avalanche.DrawingResourceKit.BorderKitGradient();
            // The selected header gradient uses HotTrack as its dark color, and its left and right
            // widths are zero.
            selectHeader.DarkColor = System.Drawing.SystemColors.HotTrack;
            selectHeader.LeftWidth = selectHeader.RightWidth = 0;
            themeRecord.Borders.Selected.Header = selectHeader;

            // This name matches the key ThemeRecordCollection checks for and falls back to.
            themeRecord.Name = "Default";
            return themeRecord;
        }
    }
}
