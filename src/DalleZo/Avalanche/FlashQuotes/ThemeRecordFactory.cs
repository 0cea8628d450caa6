/*
 * Builds the built-in theme named "Default". Rows are black on white and totals are blue on white,
 * while headers use system control colors. All four cell kinds use Tahoma 8.25, and only headers
 * get a gradient border. Selected cells use highlight colors, and the selected header gets its own
 * gradient border in the hot-track color.
 */
using System.Drawing;

using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Summary description for ThemeRecordFactory.
	/// </summary>
	public class ThemeRecordFactory
	{
		//----
		public static ThemeRecord CreateDefault()
		{
			ThemeRecord res = new ThemeRecord();
	
			res.GridLines = SGridLinesRecord.CreateDefault();

			res.Direction = SDirectionRecord.CreateDefault();

			res.ColorPairs.Normal.Alternate = new SColorPair(Color.Black, Color.White);
			res.ColorPairs.Normal.Default = new SColorPair(Color.Black, Color.White);
			res.ColorPairs.Normal.Total = new SColorPair(Color.Blue, Color.White);
			res.ColorPairs.Normal.Header = new SColorPair(SystemColors.ControlText, SystemColors.Control);

			// The chained assignment gives the selected Alternate, Default and Total kinds the
			// same highlight color pair.
			res.ColorPairs.Selected.Alternate =
				res.ColorPairs.Selected.Default =
				res.ColorPairs.Selected.Total =
				new SColorPair(SystemColors.HighlightText, SystemColors.Highlight);
			res.ColorPairs.Selected.Header =
				new SColorPair(SystemColors.ControlText, SystemColors.ControlLightLight);

			res.Fonts.Alternate = new Font("Tahoma", 8.25f);
			res.Fonts.Default = new Font("Tahoma", 8.25f);
			res.Fonts.Header = new Font("Tahoma", 8.25f);
			res.Fonts.Total = new Font("Tahoma", 8.25f);

			res.Borders.Normal.Alternate = new BorderKitNone();
			res.Borders.Normal.Default = new BorderKitNone();
			res.Borders.Normal.Total = new BorderKitNone();
			res.Borders.Normal.Header = new BorderKitGradient();
			// Selected borders start as a clone of the normal set; only their header is replaced
			// afterwards.
			res.Borders.Selected = res.Borders.Normal.Clone();

			// The selected header's gradient uses the hot-track color as its dark color and has
			// zero left and right widths.
			BorderKitGradient praetorian = new BorderKitGradient();
			praetorian.DarkColor = SystemColors.HotTrack;
			praetorian.LeftWidth = praetorian.RightWidth = 0;
			res.Borders.Selected.Header = praetorian;

			// ThemeRecordCollection looks for this name to decide whether to create the default
			// theme.
			res.Name = "Default";

			return res;
		}
	}
}
