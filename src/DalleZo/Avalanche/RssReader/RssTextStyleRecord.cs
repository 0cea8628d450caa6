/*
 * Pairs a colour pair with a font record as one text style, provides shared default styles, and
 * renders a style as a CSS rule. The constructors that take records store a Clone of each one
 * rather than the reference passed in. Assign, by contrast, copies into the records this style
 * already holds.
 */
using System;
using vp = DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Summary description for RssTextStyleRecord.
	/// </summary>
	public class RssTextStyleRecord : vp.IEasyXmlTarget
	{
		/// <summary>
		/// Each default is built from the matching RssColorPairRecord and RssFontRecord defaults.
		/// Callers copy from these with Assign, as the theme classes do.
		/// </summary>
		public static readonly RssTextStyleRecord DefaultText = new RssTextStyleRecord
			(
			RssColorPairRecord.DefaultText,
			RssFontRecord.DefaultText
			);
		public static readonly RssTextStyleRecord DefaultTitle = new RssTextStyleRecord
			(
			RssColorPairRecord.DefaultTitle,
			RssFontRecord.DefaultTitle
			);
		public static readonly RssTextStyleRecord DefaultControl = new RssTextStyleRecord
			(
			RssColorPairRecord.DefaultControl,
			RssFontRecord.DefaultControl
			);

		private RssColorPairRecord myColorPair;
		private RssFontRecord myFont;
		#region Constructors
		public RssTextStyleRecord()
		{
			myColorPair = new RssColorPairRecord();
			myFont = new RssFontRecord();
		}
		public RssTextStyleRecord(System.Drawing.Color fgColor, System.Drawing.Color bgColor, string fontFamilyName, float fontSize, bool isBold, bool isItalic)
		{
			myColorPair = new RssColorPairRecord(fgColor, bgColor);
			myFont = new RssFontRecord(fontFamilyName, fontSize, isBold, isItalic);
		}
		public RssTextStyleRecord(RssTextStyleRecord other)
		{
			myColorPair = other.ColorPair.Clone();
			myFont = other.Font.Clone();
		}
		public RssTextStyleRecord(RssColorPairRecord colorPair, RssFontRecord font)
		{
			myColorPair = colorPair.Clone();
			myFont = font.Clone();
		}
		public RssTextStyleRecord(vp.EasyXmlReader rd)
			: this()
		{
			Read(rd);
		}

		#endregion

		#region Methods

		#region Assignment and Cloning
		public void Assign(RssTextStyleRecord other)
		{
			myColorPair.Assign(other.myColorPair);
			myFont.Assign(other.myFont);
		}

		public RssTextStyleRecord Clone()
		{
			return new RssTextStyleRecord(this);
		}
		#endregion


		#region Read/Write to Xml
		public void Write(vp.EasyXmlWriter wr)
		{
			wr.EasyWriteNode("colors", myColorPair);
			wr.EasyWriteNode("font", myFont);
		}
		public void Read(vp.EasyXmlReader rd)
		{
			rd.EasyReadNode("colors", myColorPair);
			rd.EasyReadNode("font", myFont);
		}
		#endregion
		#endregion

		#region CSS String Generation
		/// <summary>
		/// Joins the extras into one string and delegates with font, foreground and background all
		/// turned on. For example, (".date", "padding-top:0px", "margin-bottom:10px") yields ".date
		/// {" + colour items + font items + "padding-top:0px margin-bottom:10px}".
		/// </summary>
		public string GetCssString(string styleName, params string[] extraStyles)
		{
			string extra = string.Join(" ", extraStyles);
			return GetCssString(styleName, true, true, true, extra);
		}
		/// <summary>
		/// The flags drop the font or either colour from the rule; the colour pair decides what to
		/// omit for foreColor and backColor. Extras are appended, separated by spaces, just before
		/// the closing brace.
		/// </summary>
		public string GetCssString(string styleName, bool font, bool foreColor, bool backColor, params string[] extraStyles)
		{
			return styleName + " {" + myColorPair.GetCssItemString(foreColor, backColor) + (font ? myFont.GetCssItemString() : "") + string.Join(" ", extraStyles) + "}";
		}
		#endregion

		#region Properties

		public RssColorPairRecord ColorPair { get { return myColorPair; } }

		public RssFontRecord Font { get { return myFont; } }

		#endregion

	}
}
