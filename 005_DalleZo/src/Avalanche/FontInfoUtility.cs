using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DalleZo.Unmanaged.Utility
{
	/// <summary>
	/// Reads the facts about installed font families that the font pickers show: styles,
	/// character set and whether all characters have the same width.
	/// </summary>
	public class FontInfoUtility
	{
		private const byte SYMBOL_CHARSET = 2;
		private const byte OEM_CHARSET = 255;
		private const byte MAC_CHARSET = 77;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private class LOGFONT
		{
			public int lfHeight;
			public int lfWidth;
			public int lfEscapement;
			public int lfOrientation;
			public int lfWeight;
			public byte lfItalic;
			public byte lfUnderline;
			public byte lfStrikeOut;
			public byte lfCharSet;
			public byte lfOutPrecision;
			public byte lfClipPrecision;
			public byte lfQuality;
			public byte lfPitchAndFamily;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string lfFaceName;
		}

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
					LOGFONT logFont = new LOGFONT();
					font.ToLogFont(logFont);
					flags.IsSymbol = logFont.lfCharSet == SYMBOL_CHARSET;
					flags.IsValidCharSet = logFont.lfCharSet != SYMBOL_CHARSET
						&& logFont.lfCharSet != OEM_CHARSET && logFont.lfCharSet != MAC_CHARSET;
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
