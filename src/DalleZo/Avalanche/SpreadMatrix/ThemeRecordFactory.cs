/*
 * Builds the built-in Default theme that ThemeRecordCollection adds when no saved theme has that
 * name. Cells are black on white, the title is blue, and headers use system colours. Selected
 * cells use the system highlight colours, every role uses Tahoma 8.25 regular, and only the
 * headers have a border, a gradient.
 */
using System.Drawing;
using FGlobal = DalleZo.Avalanche;
using DRK = DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.RssReader;

namespace DalleZo.Avalanche.SpreadMatrix
{
	public class ThemeRecordFactory
	{
		public static ThemeRecord CreateDefault()
		{
			ThemeRecord ret = new ThemeRecord();
			{
				ret.GridLines = SGridLinesRecord.CreateDefault();
				ret.Direction = SDirectionRecord.CreateDefault();

				ret.ColorPairs.Normal.Alternate = new SColorPair(Color.Black, Color.White);
				ret.ColorPairs.Normal.Default = new SColorPair(Color.Black, Color.White);
				ret.ColorPairs.Normal.Title = new SColorPair(Color.Blue, Color.White);
				ret.ColorPairs.Normal.Header = new SColorPair(SystemColors.ControlText, SystemColors.Control);
			
				// The chained assignment gives selected default, alternate and title cells the
				// same highlight pair.
				ret.ColorPairs.Selected.Alternate = 
				ret.ColorPairs.Selected.Default =
				ret.ColorPairs.Selected.Title = new SColorPair(SystemColors.HighlightText, SystemColors.Highlight);
				ret.ColorPairs.Selected.Header = new SColorPair(SystemColors.ControlText, SystemColors.ControlLightLight);

				ret.Fonts.Alternate.SetFont("Tahoma", 8.25f, FontStyle.Regular);
				ret.Fonts.Default.SetFont("Tahoma", 8.25f, FontStyle.Regular);
				ret.Fonts.Header.SetFont("Tahoma", 8.25f, FontStyle.Regular);
				ret.Fonts.Title.SetFont("Tahoma", 8.25f, FontStyle.Regular);

				ret.Borders.Normal.Alternate = new DRK.BorderKitNone();
				ret.Borders.Normal.Default = new DRK.BorderKitNone();
				ret.Borders.Normal.Title = new DRK.BorderKitNone();
				ret.Borders.Normal.Header = new DRK.BorderKitGradient();

				// Selected borders start as a clone of the normal set; only the header is then
				// replaced, by a gradient kit with HotTrack as its dark colour and zero left and
				// right widths.
				ret.Borders.Selected = ret.Borders.Normal.Clone();
				DRK.BorderKitGradient brkit = new DRK.BorderKitGradient();
				brkit.DarkColor = SystemColors.HotTrack;
				brkit.LeftWidth = brkit.RightWidth = 0;
				ret.Borders.Selected.Header = brkit;

				ret.Name = "Default";
			}
			return ret;
		}
	}
}
