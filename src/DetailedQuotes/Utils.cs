using System;
using System.Drawing;
using DalleZo.Avalanche;

namespace DetailedQuotes
{
	/// <summary>
	/// Text measuring and time formatting shared by the detailed quotes header, grid and printout.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// The exact box the text takes when drawn with font, without the padding MeasureString
		/// adds; an empty text has the font's height and no width.
		/// </summary>
		public static Rectangle MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
		{
			if (string.IsNullOrEmpty(text))
				return new Rectangle(0, 0, 0, font.Height);
			using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
			{
				format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				format.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, text.Length) });
				RectangleF layout = new RectangleF(0, 0, float.MaxValue / 4, float.MaxValue / 4);
				Region[] regions = graphics.MeasureCharacterRanges(text, font, layout, format);
				RectangleF bounds = regions[0].GetBounds(graphics);
				regions[0].Dispose();
				return new Rectangle(0, 0, (int)Math.Ceiling(bounds.Right), Math.Max(font.Height, (int)Math.Ceiling(bounds.Bottom)));
			}
		}

		/// <summary>
		/// A time in the symbol's exchange time or the user's chosen zone, as the time settings ask.
		/// </summary>
		public static string FormatDateTime(DateTime time, SymbolPackage symbol)
		{
			if (!Value.IsDefined(time))
				return "";
			if (symbol != null && symbol.TimeZoneOffset != null)
				return TimeDisplay.Format(time, symbol.TimeZoneOffset, true);
			return TimeDisplay.Format(time, TimeSpan.Zero, true);
		}
	}
}
