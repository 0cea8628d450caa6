using System;
using System.Drawing;
using DalleZo.Avalanche;

namespace DalleZo.Unmanaged.Utility
{
	/// <summary>
	/// Reads the facts about installed font families that the font pickers show: styles,
	/// character set and whether all characters have the same width.
	/// </summary>
	public class FontInfoUtility
	{
		/// <summary>
		/// An unknown family gives all flags false.
		/// </summary>
		public static FontFamilyFlags GetFontFamilyFlags(string familyName)
		{
			FontFamilyFlags flags = new FontFamilyFlags();
			FontFamily family;
			try
			{
				family = new FontFamily(familyName);
			}
			catch (ArgumentException)
			{
				return flags;
			}
			using (family)
			{
				flags.HasRegularStyle = family.IsStyleAvailable(FontStyle.Regular);
				flags.HasBoldStyle = family.IsStyleAvailable(FontStyle.Bold);
				flags.HasItalicStyle = family.IsStyleAvailable(FontStyle.Italic);
				flags.HasBoldItalicStyle = family.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic);

				using (Font font = CreateSampleFont(family))
				{
					if (font == null)
						return flags;
					// ToLogFont fills a boxed object, so the struct is boxed, filled and unboxed.
					object logFont = new FontPickerControl.LOGFONT();
					font.ToLogFont(logFont);
					FontPickerControl.NativeCharset charSet = ((FontPickerControl.LOGFONT)logFont).lfCharSet;
					flags.IsSymbol = charSet == FontPickerControl.NativeCharset.SYMBOL_CHARSET;
					flags.IsValidCharSet = charSet != FontPickerControl.NativeCharset.SYMBOL_CHARSET
						&& charSet != FontPickerControl.NativeCharset.OEM_CHARSET && charSet != FontPickerControl.NativeCharset.MAC_CHARSET;
					flags.IsMonospaced = IsMonospaced(font);
				}
			}
			return flags;
		}

		public static bool IsFontFamilyMonospaced(string familyName)
		{
			return GetFontFamilyFlags(familyName).IsMonospaced;
		}

		private static Font CreateSampleFont(FontFamily family)
		{
			foreach (FontStyle style in new FontStyle[] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Bold | FontStyle.Italic })
			{
				if (family.IsStyleAvailable(style))
					return new Font(family, 10, style);
			}
			return null;
		}

		/// <summary>
		/// A narrow and a wide letter take the same room only in a fixed-pitch font.
		/// </summary>
		private static bool IsMonospaced(Font font)
		{
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				StringFormat format = StringFormat.GenericTypographic;
				float narrow = g.MeasureString("iiiiiiiiii", font, int.MaxValue, format).Width;
				float wide = g.MeasureString("WWWWWWWWWW", font, int.MaxValue, format).Width;
				return Math.Abs(narrow - wide) < 0.5f;
			}
		}
	}
}
