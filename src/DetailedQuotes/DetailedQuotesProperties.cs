/*
 * Holds the display settings for a detailed-quotes view and saves and restores them through .NET
 * ISerializable. These settings are five fonts, fifteen colors, ten on/off flags, three
 * change-highlighting modes, an orientation and two integer sizes. Each font is kept as a name,
 * size and style, and the font properties build a Font from those parts or split a Font into them.
 * CreateDefault supplies the starting values, and Clone and IsEqual copy and compare settings
 * field by field. GetObjectData writes every field under a string key. The deserialization
 * constructor reads those keys back and falls back to CreateDefault for nine keys that older saved
 * data may lack.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;
using System.Collections;
using DalleZo.Utility;

namespace DetailedQuotes
{
	/// <summary>
	/// Summary description for DetailedQuotesProperties.
	/// </summary>
	[Serializable()]
	public class DetailedQuotesProperties : ISerializable
	{
		// XML fields
		public const string XML_DATA_DICTIONARY = "dataDictionary";
		/// <summary>
		/// These strings are the keys each value is stored under in the SerializationInfo, and the
		/// deserialization constructor reads by the same keys. Changing a key's text means data
		/// saved earlier under the old text can no longer be found. For the unconditionally read
		/// keys, a missing key makes restoration throw.
		/// </summary>
		public const string XML_GENERAL_TEXT_FONT_NAME = "GeneralTextFontName";
		public const string XML_GENERAL_TEXT_FONT_SIZE = "GeneralTextFontSize";
		public const string XML_GENERAL_TEXT_FONT_STYLE = "GeneralTextFontStyle";
		public const string XML_SYMBOL_TEXT_FONT_NAME = "SymbolTextFontName";
		public const string XML_SYMBOL_TEXT_FONT_SIZE = "SymbolTextFontSize";
		public const string XML_SYMBOL_TEXT_FONT_STYLE = "SymbolTextFontStyle";
		public const string XML_LAST_TEXT_FONT_NAME = "LastTextFontName";
		public const string XML_LAST_TEXT_FONT_SIZE = "LastTextFontSize";
		public const string XML_LAST_TEXT_FONT_STYLE = "LastTextFontStyle";
		public const string XML_TRADE_TIME_TEXT_FONT_NAME = "TradeTimeTextFontName";
		public const string XML_TRADE_TIME_TEXT_FONT_SIZE = "TradeTimeTextFontSize";
		public const string XML_TRADE_TIME_TEXT_FONT_STYLE = "TradeTimeTextFontStyle";
		public const string XML_CHANGED_TEXT_FONT_NAME = "ChangedTextFontName";
		public const string XML_CHANGED_TEXT_FONT_SIZE = "ChangedTextFontSize";
		public const string XML_CHANGED_TEXT_FONT_STYLE = "ChangedTextFontStyle";
		public const string XML_GENERAL_TEXT_COLOR = "GeneralTextColor";
		public const string XML_CELL_BACKGROUND_COLOR = "CellBackgroundColor";
		public const string XML_SELECTION_BORDER_COLOR = "SelectionBorderColor";
		public const string XML_SELECTION_BACKGROUND_COLOR = "SelectionBackgroundColor";
		public const string XML_SELECTION_TEXT_COLOR = "SelectionTextColor";
		public const string XML_SYMBOL_COLOR = "SymbolColor";
		public const string XML_LAST_COLOR = "LastColor";
		public const string XML_TRADE_TIME_COLOR = "TradeTimeColor";
		public const string XML_GRID_LINES_COLOR = "GridLinesColor";
		public const string XML_UP_COLOR = "UpColor";
		public const string XML_ZERO_COLOR = "ZeroColor";
		public const string XML_DOWN_COLOR = "DownColor";
		public const string XML_GENERAL_BACKGROUND_COLOR = "GeneralBackgroundColor";
		public const string XML_CHART_COLOR1 = "ChartColor1";
		public const string XML_CHART_COLOR2 = "ChartColor2";
		public const string XML_SHOW_SCROLLBARS = "ShowScrollBars";
		public const string XML_SHOW_HEADER = "ShowHeader";
		public const string XML_SHOW_CHART = "ShowChart";
		public const string XML_SHOW_GRID = "ShowGrid";
		public const string XML_SHOW_GRIDLINES = "ShowGridlines";
		public const string XML_USE_GRADIENT_COLOR = "UseGradientColor";
		public const string XML_COLOR_ON_CHANGE = "ColorOnChange";
		public const string XML_FLASH_ON_CHANGE = "FlashOnChange";
		public const string XML_NEW_HL_ON_CHANGE = "NewHLOnChange";
		public const string XML_ORIENTATION = "Orientation";
		public const string XML_SHOW_LABELS = "ShowLabels";
		public const string XML_SHOW_SHORT_FIELD_NAMES = "ShowShortFieldNames";
		public const string XML_CELL_PADDING = "CellPadding";
		public const string XML_RIGHT_ALIGN_VALUES = "RightAlignValues";
		public const string XML_BAR_COUNT = "BarCount";
		public const string XML_AUTO_BAR_COUNT = "AutoBarCount";

		// normal properties
		public Color GeneralTextColor;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private String myGeneralTextFontName;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private float myGeneralTextFontSize;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private FontStyle myGeneralTextFontStyle;
		/// <summary>
		/// Each font property is backed by three private fields rather than a Font object, so the
		/// fields can be written with AddValue and compared directly in IsEqual.
		/// </summary>
		public Font GeneralTextFont
		{
			// Every read builds a new Font from the stored parts. The caller owns that object and
			// should dispose it, as IsEqual and CreateDefault do with the fonts they create.
			get { return new Font( myGeneralTextFontName, myGeneralTextFontSize, myGeneralTextFontStyle); }
			// The setter copies only the name, size and style, so it keeps no reference to the
			// passed Font. The caller may dispose that Font right after assigning it.
			set { Param.NotNull( value); this.myGeneralTextFontName = value.Name; this.myGeneralTextFontSize = value.Size; this.myGeneralTextFontStyle = value.Style; }
		}
		public Color GeneralBackgroundColor;
		public Color ChartColor1;
		public Color ChartColor2;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private String mySymbolTextFontName;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private float mySymbolTextFontSize;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private FontStyle mySymbolTextFontStyle;
		/// <summary>
		/// Works like GeneralTextFont: a new Font on each read, and only name, size and style kept
		/// on write.
		/// </summary>
		public Font SymbolTextFont
		{
			get { return new Font( mySymbolTextFontName, mySymbolTextFontSize, mySymbolTextFontStyle); }
			set { Param.NotNull( value); this.mySymbolTextFontName = value.Name; this.mySymbolTextFontSize = value.Size; this.mySymbolTextFontStyle = value.Style; }
		}
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private String myLastTextFontName;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private float myLastTextFontSize;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private FontStyle myLastTextFontStyle;
		/// <summary>
		/// Works like GeneralTextFont: a new Font on each read, and only name, size and style kept
		/// on write.
		/// </summary>
		public Font LastTextFont
		{
			get { return new Font( myLastTextFontName, myLastTextFontSize, myLastTextFontStyle); }
			set { Param.NotNull( value); this.myLastTextFontName = value.Name; this.myLastTextFontSize = value.Size; this.myLastTextFontStyle = value.Style; }
		}
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private String myTradeTimeTextFontName;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private float myTradeTimeTextFontSize;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private FontStyle myTradeTimeTextFontStyle;
		/// <summary>
		/// Works like GeneralTextFont: a new Font on each read, and only name, size and style kept
		/// on write.
		/// </summary>
		public Font TradeTimeTextFont
		{
			get { return new Font( myTradeTimeTextFontName, myTradeTimeTextFontSize, myTradeTimeTextFontStyle); }
			set { Param.NotNull( value); this.myTradeTimeTextFontName = value.Name; this.myTradeTimeTextFontSize = value.Size; this.myTradeTimeTextFontStyle = value.Style; }
		}
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private String myChangedTextFontName;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private float myChangedTextFontSize;
		/// <summary>
		/// Fonts cannot be serialized via ISerializable. Therefore we save it's properties.
		/// </summary>
		private FontStyle myChangedTextFontStyle;
		/// <summary>
		/// Works like GeneralTextFont: a new Font on each read, and only name, size and style kept
		/// on write.
		/// </summary>
		public Font ChangedTextFont
		{
			get { return new Font( myChangedTextFontName, myChangedTextFontSize, myChangedTextFontStyle); }
			set { Param.NotNull( value); this.myChangedTextFontName = value.Name; this.myChangedTextFontSize = value.Size; this.myChangedTextFontStyle = value.Style; }
		}
		/// <summary>
		/// The colors are public System.Drawing.Color fields. Color is a value type, so assigning
		/// one copies it, and Clone needs no further work for these fields.
		/// </summary>
		public Color CellBackgroundColor;
		public Color SelectionBorderColor;
		public Color SelectionBackgroundColor;
		public Color SelectionTextColor;
		public Color GridlinesColor;
		public Color UpColor;
		public Color ZeroColor;
		public Color DownColor;
		public Color SymbolColor;
		public Color LastColor;
		public Color TradeTimeColor;

		/// <summary>
		/// These flags are plain public fields with no validation. Each one is saved, cloned and
		/// compared like the other settings.
		/// </summary>
		public bool ShowScrollBars;
		public bool ShowHeader;
		public bool ShowChart;
		public bool ShowGrid;
		public bool UseGradientColor;
		public bool ShowGridlines;
		public bool ShowLabels;
		public bool ShowShortFieldNames;
		
		public bool RightAlignValues;

		public bool AutoBarCount;

		/// <summary>
		/// ColorOnChange and FlashOnChange share the EColorChange type, and NewHLOnChange uses
		/// EHighLowChange. All three are stored in the SerializationInfo as their enum values.
		/// </summary>
		public EColorChange ColorOnChange;
		public EColorChange FlashOnChange;
		public EHighLowChange NewHLOnChange;

		/// <summary>
		/// Neither CellPadding nor BarCount is range-checked here, so a negative or zero value is
		/// stored and restored as is. CreateDefault sets them to 3 and 100.
		/// </summary>
		public int CellPadding;
		public int BarCount;

		/// <summary>
		/// This is the Windows Forms Orientation enum. CreateDefault sets it to Vertical.
		/// </summary>
		public Orientation Orientation;

		#region ISerializable for properties saving
		/// <summary>
		/// Needed for ISerializable interface
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData( SerializationInfo info, StreamingContext context)
		{
			// Font settings go out as their three parts, since the Font objects themselves are
			// never stored. A reader rebuilds each font only when one of the font properties is
			// read.
			info.AddValue( XML_GENERAL_TEXT_FONT_NAME, this.myGeneralTextFontName);
			info.AddValue( XML_GENERAL_TEXT_FONT_SIZE, this.myGeneralTextFontSize);
			info.AddValue( XML_GENERAL_TEXT_FONT_STYLE, this.myGeneralTextFontStyle);
			info.AddValue( XML_SYMBOL_TEXT_FONT_NAME, this.mySymbolTextFontName);
			info.AddValue( XML_SYMBOL_TEXT_FONT_SIZE, this.mySymbolTextFontSize);
			info.AddValue( XML_SYMBOL_TEXT_FONT_STYLE, this.mySymbolTextFontStyle);
			info.AddValue( XML_LAST_TEXT_FONT_NAME, this.myLastTextFontName);
			info.AddValue( XML_LAST_TEXT_FONT_SIZE, this.myLastTextFontSize);
			info.AddValue( XML_LAST_TEXT_FONT_STYLE, this.myLastTextFontStyle);
			info.AddValue( XML_TRADE_TIME_TEXT_FONT_NAME, this.myTradeTimeTextFontName);
			info.AddValue( XML_TRADE_TIME_TEXT_FONT_SIZE, this.myTradeTimeTextFontSize);
			info.AddValue( XML_TRADE_TIME_TEXT_FONT_STYLE, this.myTradeTimeTextFontStyle);
			info.AddValue( XML_CHANGED_TEXT_FONT_NAME, this.myChangedTextFontName);
			info.AddValue( XML_CHANGED_TEXT_FONT_SIZE, this.myChangedTextFontSize);
			info.AddValue( XML_CHANGED_TEXT_FONT_STYLE, this.myChangedTextFontStyle);
			// Each Color is added as a whole value, and the constructor below reads it back with a
			// cast to Color.
			info.AddValue( XML_GENERAL_TEXT_COLOR, this.GeneralTextColor);
			info.AddValue( XML_CELL_BACKGROUND_COLOR, this.CellBackgroundColor);
			info.AddValue( XML_SELECTION_BORDER_COLOR, this.SelectionBorderColor);
			info.AddValue( XML_SELECTION_BACKGROUND_COLOR, this.SelectionBackgroundColor);
			info.AddValue( XML_SELECTION_TEXT_COLOR, this.SelectionTextColor);
			info.AddValue( XML_SYMBOL_COLOR, this.SymbolColor);
			info.AddValue( XML_LAST_COLOR, this.LastColor);
			info.AddValue( XML_TRADE_TIME_COLOR, this.TradeTimeColor);
			info.AddValue( XML_GRID_LINES_COLOR, this.GridlinesColor);
			info.AddValue( XML_UP_COLOR, this.UpColor);
			info.AddValue( XML_ZERO_COLOR, this.ZeroColor);
			info.AddValue( XML_DOWN_COLOR, this.DownColor);
			// The order of these AddValue calls does not matter to the reader, which looks values
			// up by key, not by position.
			info.AddValue( XML_SHOW_SCROLLBARS, this.ShowScrollBars);
			info.AddValue( XML_SHOW_HEADER, this.ShowHeader);
			info.AddValue( XML_COLOR_ON_CHANGE, this.ColorOnChange);
			info.AddValue( XML_FLASH_ON_CHANGE, this.FlashOnChange);
			info.AddValue( XML_NEW_HL_ON_CHANGE, this.NewHLOnChange);
			info.AddValue( XML_ORIENTATION, this.Orientation);
			info.AddValue( XML_GENERAL_BACKGROUND_COLOR, this.GeneralBackgroundColor);
			info.AddValue( XML_CHART_COLOR1, this.ChartColor1);
			info.AddValue( XML_CHART_COLOR2, this.ChartColor2);
			info.AddValue( XML_USE_GRADIENT_COLOR, this.UseGradientColor);
			info.AddValue( XML_SHOW_GRIDLINES, this.ShowGridlines);
			// CellPadding and BarCount are written as int. The constructor reads them with
			// typeof(int), so their field types must stay matched on both sides.
			info.AddValue( XML_CELL_PADDING, this.CellPadding);
			info.AddValue( XML_SHOW_LABELS, this.ShowLabels);
			info.AddValue( XML_SHOW_SHORT_FIELD_NAMES, this.ShowShortFieldNames);
			info.AddValue( XML_RIGHT_ALIGN_VALUES, this.RightAlignValues);
			info.AddValue( XML_SHOW_CHART, this.ShowChart);
			info.AddValue( XML_SHOW_GRID, this.ShowGrid);
			info.AddValue( XML_BAR_COUNT, this.BarCount);
			info.AddValue( XML_AUTO_BAR_COUNT, this.AutoBarCount);
		}
		#endregion ISerializable for properties saving

		/// <summary>
		/// The parameterless constructor leaves every field at its type default, so all five font
		/// names are null and all colors are empty. Use CreateDefault to get settings ready to draw
		/// with.
		/// </summary>
		public DetailedQuotesProperties() { }

		/// <summary>
		/// Builds a settings object filled with starting values. The deserialization constructor
		/// also calls it to fill in keys absent from older saved data.
		/// </summary>
		public static DetailedQuotesProperties CreateDefault()
		{
			DetailedQuotesProperties properties = new DetailedQuotesProperties();
			// The sizes are in points, since Font(string, float) uses the point unit. For example,
			// the general text gets 8.25 and the last-price text gets 22.
			Font generalTextFont = new Font( "Tahoma", 8.25f);
			Font symbolTextFont = new Font( "Tahoma", 10);
			Font lastTextFont = new Font( "Tahoma", 22);
			Font tradeTimeTextFont = new Font( "Tahoma", 9);
			Font changedTextFont = new Font( "Tahoma", 8);
			properties.GeneralTextFont = generalTextFont;
			properties.SymbolTextFont = symbolTextFont;
			properties.LastTextFont = lastTextFont;
			properties.TradeTimeTextFont = tradeTimeTextFont;
			properties.ChangedTextFont = changedTextFont;
			// The temporary fonts can be disposed at once, because the setters above kept only
			// their name, size and style.
			generalTextFont.Dispose();
			symbolTextFont.Dispose();
			lastTextFont.Dispose();
			tradeTimeTextFont.Dispose();
			changedTextFont.Dispose();
			// Several defaults come from SystemColors. A Color keeps which system color it names,
			// and the equality check in IsEqual compares that state too.
			properties.GeneralTextColor = SystemColors.WindowText;
			properties.CellBackgroundColor = SystemColors.Window;
			properties.SelectionBorderColor = SystemColors.HotTrack;
			properties.SelectionBackgroundColor = SystemColors.ControlDarkDark;
			properties.SelectionTextColor = SystemColors.ControlLightLight;
			properties.SymbolColor = Color.Blue;
			properties.LastColor = SystemColors.WindowText;
			properties.TradeTimeColor = SystemColors.WindowText;
			properties.GridlinesColor = Color.DarkGray;
			properties.UpColor = Color.Green;
			properties.ZeroColor = Color.Black;
			properties.DownColor = Color.Red;
			properties.ShowScrollBars = true;
			properties.ShowHeader = true;
			properties.ShowGridlines = true;
			properties.ColorOnChange = EColorChange.Symbol;
			properties.FlashOnChange = EColorChange.None;
			properties.NewHLOnChange = EHighLowChange.None;
			properties.Orientation = Orientation.Vertical;
			properties.GeneralBackgroundColor = System.Drawing.SystemColors.Window;
			properties.ChartColor1 = Color.RoyalBlue;
			properties.ChartColor2 = Color.White;
			properties.UseGradientColor = true;
			properties.ShowLabels = true;
			properties.ShowShortFieldNames = false;
			properties.CellPadding = 3;
			properties.RightAlignValues = true;
			properties.ShowGrid = true;
			properties.ShowChart = true;
			// With AutoBarCount false, this fixed count of 100 is what the settings supply. The
			// same 100 fills in BarCount when saved data has no BarCount key.
			properties.BarCount = 100;
			properties.AutoBarCount = false;
			return properties;
		}

		/// <summary>
		/// Returns a new, independent object with the same values as this one. Fonts pass through
		/// the properties, so each one is rebuilt from name, size and style, and the copy shares no
		/// Font with the original.
		/// </summary>
		public DetailedQuotesProperties Clone()
		{
			// The object initializer runs the font setters on the new object. Each setter reads
			// the Font produced by this object's getter and stores only its parts.
			return new DetailedQuotesProperties
			{
				GeneralTextFont = this.GeneralTextFont,
				SymbolTextFont = this.SymbolTextFont,
				LastTextFont = this.LastTextFont,
				TradeTimeTextFont = this.TradeTimeTextFont,
				ChangedTextFont = this.ChangedTextFont,
				GeneralTextColor = this.GeneralTextColor,
				CellBackgroundColor = this.CellBackgroundColor,
				SelectionBorderColor = this.SelectionBorderColor,
				SelectionBackgroundColor = this.SelectionBackgroundColor,
				SelectionTextColor = this.SelectionTextColor,
				SymbolColor = this.SymbolColor,
				LastColor = this.LastColor,
				TradeTimeColor = this.TradeTimeColor,
				GridlinesColor = this.GridlinesColor,
				UpColor = this.UpColor,
				ZeroColor = this.ZeroColor,
				DownColor = this.DownColor,
				ShowScrollBars = this.ShowScrollBars,
				ShowHeader = this.ShowHeader,
				ShowGridlines = this.ShowGridlines,
				ColorOnChange = this.ColorOnChange,
				FlashOnChange = this.FlashOnChange,
				NewHLOnChange = this.NewHLOnChange,
				Orientation = this.Orientation,
				GeneralBackgroundColor = this.GeneralBackgroundColor,
				ChartColor1 = this.ChartColor1,
				ChartColor2 = this.ChartColor2,
				UseGradientColor = this.UseGradientColor,
				ShowShortFieldNames = this.ShowShortFieldNames,
				ShowLabels = this.ShowLabels,
				CellPadding = this.CellPadding,
				RightAlignValues = this.RightAlignValues,
				ShowChart = this.ShowChart,
				ShowGrid = this.ShowGrid,
				BarCount = this.BarCount,
				AutoBarCount = this.AutoBarCount
			};
		}
		
		/// <summary>
		/// Returns true only when every font part, color, flag, enum and integer matches the other
		/// object. otherProperties must not be null, because the first font read dereferences it.
		/// </summary>
		public bool IsEqual( DetailedQuotesProperties otherProperties)
		{
			// The other object's font parts are private fields of this class, so this method could
			// read them directly. Instead it goes through the getters, which build Font objects
			// that are disposed before returning.
			Font symbolTextFont = otherProperties.SymbolTextFont;
			Font lastTextFont = otherProperties.LastTextFont;
			Font tradeTimeTextFont = otherProperties.TradeTimeTextFont;
			Font changedTextFont = otherProperties.ChangedTextFont;
			Font generalTextFont = otherProperties.GeneralTextFont;
			// Font sizes are compared with exact float equality. They come from Font.Size on both
			// sides, so values set from the same font match. Color equality is strict: Color.Red
			// and Color.FromArgb(255, 0, 0) count as different, even though their ARGB values are
			// the same.
			bool result = generalTextFont.Name == this.myGeneralTextFontName
				&& generalTextFont.Size == this.myGeneralTextFontSize
				&& generalTextFont.Style == this.myGeneralTextFontStyle
				&& symbolTextFont.Name == this.mySymbolTextFontName
				&& symbolTextFont.Size == this.mySymbolTextFontSize
				&& symbolTextFont.Style == this.mySymbolTextFontStyle
				&& lastTextFont.Name == this.myLastTextFontName
				&& lastTextFont.Size == this.myLastTextFontSize
				&& lastTextFont.Style == this.myLastTextFontStyle
				&& tradeTimeTextFont.Name == this.myTradeTimeTextFontName
				&& tradeTimeTextFont.Size == this.myTradeTimeTextFontSize
				&& tradeTimeTextFont.Style == this.myTradeTimeTextFontStyle
				&& changedTextFont.Name == this.myChangedTextFontName
				&& changedTextFont.Size == this.myChangedTextFontSize
				&& changedTextFont.Style == this.myChangedTextFontStyle
				&& otherProperties.GeneralTextColor == this.GeneralTextColor
				&& otherProperties.CellBackgroundColor == this.CellBackgroundColor
				&& otherProperties.SelectionBorderColor == this.SelectionBorderColor
				&& otherProperties.SelectionBackgroundColor == this.SelectionBackgroundColor
				&& otherProperties.SelectionTextColor == this.SelectionTextColor
				&& otherProperties.SymbolColor == this.SymbolColor
				&& otherProperties.LastColor == this.LastColor
				&& otherProperties.TradeTimeColor == this.TradeTimeColor
				&& otherProperties.GridlinesColor == this.GridlinesColor
				&& otherProperties.UpColor == this.UpColor
				&& otherProperties.ZeroColor == this.ZeroColor
				&& otherProperties.DownColor == this.DownColor
				&& otherProperties.ShowScrollBars == this.ShowScrollBars
				&& otherProperties.ShowHeader == this.ShowHeader
				&& otherProperties.ColorOnChange == this.ColorOnChange
				&& otherProperties.FlashOnChange == this.FlashOnChange
				&& otherProperties.NewHLOnChange == this.NewHLOnChange
				&& otherProperties.Orientation == this.Orientation
				&& otherProperties.GeneralBackgroundColor == this.GeneralBackgroundColor
				&& otherProperties.ChartColor1 == this.ChartColor1
				&& otherProperties.ChartColor2 == this.ChartColor2
				&& otherProperties.UseGradientColor == this.UseGradientColor
				&& otherProperties.ShowGridlines == this.ShowGridlines
				&& otherProperties.ShowShortFieldNames == this.ShowShortFieldNames
				&& otherProperties.ShowLabels == this.ShowLabels
				&& otherProperties.CellPadding == this.CellPadding
				&& otherProperties.RightAlignValues == this.RightAlignValues
				&& otherProperties.ShowGrid == ShowGrid
				&& otherProperties.ShowChart == ShowChart
				&& otherProperties.BarCount == BarCount
				&& otherProperties.AutoBarCount == AutoBarCount;
			// All five Font objects built above are released here. They are disposed only after
			// result has been computed, because the comparison reads them.
			symbolTextFont.Dispose();
			lastTextFont.Dispose();
			tradeTimeTextFont.Dispose();
			generalTextFont.Dispose();
			changedTextFont.Dispose();
			return result;
		}

		#region Deserialization constructor for properties restoration
		/// <summary>
		/// Called by the formatter to rebuild the settings from stored data. The first fifteen
		/// fonts and most other values are read unconditionally and must be present. The nine
		/// settings below are optional and fall back to defaults.
		/// </summary>
		public DetailedQuotesProperties( SerializationInfo info, StreamingContext context)
		{
			// The stored key names are gathered first, because SerializationInfo.GetValue throws
			// when a key is missing. The list lets each optional key be checked before it is read.
			ArrayList propertyNames = new ArrayList();
			SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();
			while ( infoEnumerator.MoveNext()) propertyNames.Add( infoEnumerator.Name);
			// A full default object is built only to supply fallback values for missing optional
			// keys. Building it also creates and disposes five temporary fonts.
			DetailedQuotesProperties defaults = DetailedQuotesProperties.CreateDefault();
			// Font parts are restored directly into the private fields, bypassing the property
			// setters. No Font is created until a property is read.
			this.myChangedTextFontName = (String) info.GetValue( XML_CHANGED_TEXT_FONT_NAME, typeof( String));
			this.myChangedTextFontSize = (float) info.GetValue( XML_CHANGED_TEXT_FONT_SIZE, typeof( float));
			this.myChangedTextFontStyle = (FontStyle) info.GetValue( XML_CHANGED_TEXT_FONT_STYLE, typeof( FontStyle));
			this.myTradeTimeTextFontName = (String) info.GetValue( XML_TRADE_TIME_TEXT_FONT_NAME, typeof( String));
			this.myTradeTimeTextFontSize = (float) info.GetValue( XML_TRADE_TIME_TEXT_FONT_SIZE, typeof( float));
			this.myTradeTimeTextFontStyle = (FontStyle) info.GetValue( XML_TRADE_TIME_TEXT_FONT_STYLE, typeof( FontStyle));
			this.myGeneralTextFontName = (String) info.GetValue( XML_GENERAL_TEXT_FONT_NAME, typeof( String));
			this.myGeneralTextFontSize = (float) info.GetValue( XML_GENERAL_TEXT_FONT_SIZE, typeof( float));
			this.myGeneralTextFontStyle = (FontStyle) info.GetValue( XML_GENERAL_TEXT_FONT_STYLE, typeof( FontStyle));
			this.myLastTextFontName = (String) info.GetValue( XML_LAST_TEXT_FONT_NAME, typeof( String));
			this.myLastTextFontSize = (float) info.GetValue( XML_LAST_TEXT_FONT_SIZE, typeof( float));
			this.myLastTextFontStyle = (FontStyle) info.GetValue( XML_LAST_TEXT_FONT_STYLE, typeof( FontStyle));
			this.mySymbolTextFontName = (String) info.GetValue( XML_SYMBOL_TEXT_FONT_NAME, typeof( String));
			this.mySymbolTextFontSize = (float) info.GetValue( XML_SYMBOL_TEXT_FONT_SIZE, typeof( float));
			this.mySymbolTextFontStyle = (FontStyle) info.GetValue( XML_SYMBOL_TEXT_FONT_STYLE, typeof( FontStyle));
			this.ColorOnChange = (EColorChange) info.GetValue( XML_COLOR_ON_CHANGE, typeof( EColorChange));
			this.DownColor = (Color) info.GetValue( XML_DOWN_COLOR, typeof( Color));
			this.FlashOnChange = (EColorChange) info.GetValue( XML_FLASH_ON_CHANGE, typeof( EColorChange));
			this.CellBackgroundColor = (Color) info.GetValue( XML_CELL_BACKGROUND_COLOR, typeof( Color));
			this.GeneralTextColor = (Color) info.GetValue( XML_GENERAL_TEXT_COLOR, typeof( Color));
			this.GridlinesColor = (Color) info.GetValue( XML_GRID_LINES_COLOR, typeof( Color));
			this.LastColor = (Color) info.GetValue( XML_LAST_COLOR, typeof( Color));
			this.NewHLOnChange = (EHighLowChange) info.GetValue( XML_NEW_HL_ON_CHANGE, typeof( EHighLowChange));
			this.Orientation = (Orientation) info.GetValue( XML_ORIENTATION, typeof( Orientation));
			this.SelectionBackgroundColor = (Color) info.GetValue( XML_SELECTION_BACKGROUND_COLOR, typeof( Color));
			this.SelectionBorderColor = (Color) info.GetValue( XML_SELECTION_BORDER_COLOR, typeof( Color));
			this.SelectionTextColor = (Color) info.GetValue( XML_SELECTION_TEXT_COLOR, typeof( Color));
			this.ShowHeader = (bool) info.GetValue( XML_SHOW_HEADER, typeof( bool));
			this.ShowScrollBars = (bool) info.GetValue( XML_SHOW_SCROLLBARS, typeof( bool));
			this.SymbolColor = (Color) info.GetValue( XML_SYMBOL_COLOR, typeof( Color));
			this.TradeTimeColor = (Color) info.GetValue( XML_TRADE_TIME_COLOR, typeof( Color));
			this.UpColor = (Color) info.GetValue( XML_UP_COLOR, typeof( Color));
			this.ZeroColor = (Color) info.GetValue( XML_ZERO_COLOR, typeof( Color));
			this.GeneralBackgroundColor = (Color) info.GetValue( XML_GENERAL_BACKGROUND_COLOR, typeof( Color));
			this.ChartColor1 = (Color) info.GetValue( XML_CHART_COLOR1, typeof( Color));
			this.ChartColor2 = (Color) info.GetValue( XML_CHART_COLOR2, typeof( Color));
			this.UseGradientColor = (bool) info.GetValue( XML_USE_GRADIENT_COLOR, typeof( bool));
			// Each optional setting follows the same pattern: read the value if its key was
			// stored, else copy it from defaults. For example, data without ShowGridlines or
			// ShowLabels gets true for both from CreateDefault.
			if ( propertyNames.Contains( XML_SHOW_GRIDLINES))
				this.ShowGridlines = (bool) info.GetValue( XML_SHOW_GRIDLINES, typeof( bool));
			else
				this.ShowGridlines = defaults.ShowGridlines;
			if ( propertyNames.Contains( XML_SHOW_LABELS))
				this.ShowLabels = (bool) info.GetValue( XML_SHOW_LABELS, typeof( bool));
			else
				this.ShowLabels = defaults.ShowLabels;
			if ( propertyNames.Contains( XML_SHOW_SHORT_FIELD_NAMES))
				this.ShowShortFieldNames = (bool) info.GetValue( XML_SHOW_SHORT_FIELD_NAMES, typeof( bool));
			else
				this.ShowShortFieldNames = defaults.ShowShortFieldNames;
			// When the CellPadding key is missing, the padding becomes 3 from the defaults.
			if ( propertyNames.Contains( XML_CELL_PADDING))
				this.CellPadding = (int) info.GetValue( XML_CELL_PADDING, typeof( int));
			else
				this.CellPadding = defaults.CellPadding;
			if ( propertyNames.Contains( XML_RIGHT_ALIGN_VALUES))
				this.RightAlignValues = (bool) info.GetValue( XML_RIGHT_ALIGN_VALUES, typeof( bool));
			else
				this.RightAlignValues = defaults.RightAlignValues;
			if ( propertyNames.Contains( XML_SHOW_GRID))
				this.ShowGrid = (bool) info.GetValue( XML_SHOW_GRID, typeof( bool));
			else
				this.ShowGrid = defaults.ShowGrid;
			if ( propertyNames.Contains( XML_SHOW_CHART))
				this.ShowChart = (bool) info.GetValue( XML_SHOW_CHART, typeof( bool));
			else
				this.ShowChart = defaults.ShowChart;
			// For example, data saved without BarCount and AutoBarCount restores BarCount as 100
			// and AutoBarCount as false. A newly added setting needs the same check here, or older
			// saved data would fail to load.
			if ( propertyNames.Contains( XML_BAR_COUNT))
				this.BarCount = (int) info.GetValue( XML_BAR_COUNT, typeof( int));
			else
				this.BarCount = defaults.BarCount;
			if ( propertyNames.Contains( XML_AUTO_BAR_COUNT))
				this.AutoBarCount = (bool) info.GetValue( XML_AUTO_BAR_COUNT, typeof( bool));
			else
				this.AutoBarCount = defaults.AutoBarCount;
		}
		#endregion Deserialization constructor for properties restoration
	};
}
