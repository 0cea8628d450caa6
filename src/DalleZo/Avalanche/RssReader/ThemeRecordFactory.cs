/*
 * Builds the built-in theme named Default. Grid lines and direction colors come from their own
 * CreateDefault methods, and row colors are set per row type for normal and selected state. Every
 * row type gets the same 8.25 point Tahoma font, and only the header gets a gradient border.
 */
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Avalanche.DrawingResourceKit;
using ThemeRecord = DalleZo.Avalanche.SpreadMatrix.ThemeRecord;

namespace DalleZo.Avalanche.RssReader {
	public class ThemeRecordFactory {

		public static ThemeRecord CreateDefault() {
			ThemeRecord theme = new ThemeRecord();

			theme.GridLines = SGridLinesRecord.CreateDefault();
			theme.Direction = SDirectionRecord.CreateDefault();

			theme.ColorPairs.Normal.Alternate = new SColorPair(Color.Black, Color.Gray);
			theme.ColorPairs.Normal.Default = new SColorPair(Color.Black, Color.White);
			theme.ColorPairs.Normal.Title = new SColorPair(Color.Blue, Color.White);
			theme.ColorPairs.Normal.Header = new SColorPair(SystemColors.ControlText, SystemColors.Control);

			// One highlight color pair is assigned to selected alternate, default and title rows;
			// only the selected header differs.
			theme.ColorPairs.Selected.Alternate =
				theme.ColorPairs.Selected.Default =
				theme.ColorPairs.Selected.Title = new SColorPair(SystemColors.HighlightText, SystemColors.Highlight);
			theme.ColorPairs.Selected.Header = new SColorPair(SystemColors.ControlText, SystemColors.ControlLightLight);

			theme.Fonts.Alternate.SetFont("Tahoma", 8.25F, FontStyle.Regular);
			theme.Fonts.Default.SetFont("Tahoma", 8.25F, FontStyle.Regular);
			theme.Fonts.Header.SetFont("Tahoma", 8.25F, FontStyle.Regular);
			theme.Fonts.Title.SetFont("Tahoma", 8.25F, FontStyle.Regular);

			theme.Borders.Normal.Alternate = new BorderKitNone();
			theme.Borders.Normal.Default = new BorderKitNone();
			theme.Borders.Normal.Title = new BorderKitNone();
			theme.Borders.Normal.Header = new BorderKitGradient();

			// Selected borders start as a clone of the normal set. The header then gets its own
			// gradient, with a HotTrack dark color and zero left and right widths.
			theme.Borders.Selected = theme.Borders.Normal.Clone();
			BorderKitGradient headerBorder = new BorderKitGradient();
			headerBorder.DarkColor = SystemColors.HotTrack;
			headerBorder.LeftWidth = headerBorder.RightWidth = 0;
			theme.Borders.Selected.Header = headerBorder;

			theme.Name = "Default";
			return theme;
		}
	}
}
