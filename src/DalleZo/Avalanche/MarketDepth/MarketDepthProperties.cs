/*
 * Holds the display settings for a market depth view as public fields: fonts, colors, flags,
 * column field lists with matching visibility and width arrays, level colors and histogram
 * options. CreateDefault builds a fully populated instance. Clone starts from those defaults and
 * overwrites each setting from the source, copying arrays into new ones. IsEqual compares two
 * instances setting by setting. The deserialization constructor and GetObjectData read and write
 * the same named keys, with the font stored as name, size and style because the Font field itself
 * is excluded from serialization. Width arrays are derived from field arrays, so the field arrays
 * must be assigned before SetDefaultLevel1QuoteWidths or SetDefaultLevel2Widths runs.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.MarketDepth
{
	/// <summary>
	/// Contains the market depth properties.
	/// </summary>
	[Serializable]
	public class MarketDepthProperties: ISerializable
	{
		#region Data Members

		/// <summary>
		/// The font is kept out of the serialized fields. GetObjectData writes its name, size and
		/// style, and the deserialization constructor rebuilds it from those three values. The only
		/// assignments are in the TextFont setter and that constructor.
		/// </summary>
		[NonSerialized]
		private Font	myTextFont;
		public  Color	TextColor;
		public  Color	BackgroundColor;
		public  Color	L1QTextColor;
		public  Color	L1QBackgroundColor;
		public  Color	GridLinesColor;
		public  bool	ShowGridlines;
		public  bool	HideScrollbar;
		public  Color	L1QMovingUpColor;
		public  Color	L1QMovingZeroColor;
		public  Color	L1QMovingDownColor;
		public  EColorChange	L1QColorOnChange;
		public  EColorChange	L1QFlashOnChange;
		public  EHighLowChange	L1QNewHLOnChange;
		public  bool	ShowLevel1Quote;
		public  bool	ShowMeter;
		public  bool	ShowTicker;
		public  bool	DomeView;
		public  bool	HighlightRow;

		/// <summary>
		/// Level 1 quote columns. L1QVisibilities and L1QWidths are parallel arrays indexed the
		/// same way, with one entry per field, as CreateDefault and SetDefaultLevel1QuoteWidths
		/// build them.
		/// </summary>
		public DisplayFieldsCollection L1QFields;
		public bool[]				   L1QVisibilities;
		public double[]				   L1QWidths;
		/// <summary>
		/// The default has eleven entries, six light tints followed by five whites. IsEqual
		/// compares it element by element after matching lengths.
		/// </summary>
		public Color[]				   LevelColors;

		/// <summary>
		/// Level 2 column fields for two sets, L2S and L2D. In the defaults, each set has
		/// visibility and width arrays of the same length as its field array.
		/// SetDefaultLevel2Widths sizes the width arrays from these field arrays.
		/// </summary>
		public MDTFields[]				L2SFields;
		public bool[]					L2SVisibilities;
		public double[]					L2SWidths;
		public MDTFields[]				L2DFields;
		public bool[]					L2DVisibilities;
		public double[]					L2DWidths;

		public bool						ShowPriceMarkers;
		public bool						ShowSizeMarkers;

		public Color					BidHistogramColor;
		public Color					AskHistogramColor;
		public bool						HistogramGradient;
		public Color					HistogramColor;
		public bool						ShowBidHistogram;
		public bool						ShowAskHistogram;

		#endregion

		#region ** Construction **

		/// <summary>
		/// Outside the assembly, instances come from CreateDefault, Clone or the deserialization
		/// constructor. An instance made here has a null font and null arrays, so the array-based
		/// methods would throw until those are filled.
		/// </summary>
		internal MarketDepthProperties()
		{}

		/// <summary>
		/// Returns an instance of MarketDepthProperties that represents 
		/// the default market depth properties.
		/// </summary>
		public static MarketDepthProperties CreateDefault()
		{
			MarketDepthProperties props = new MarketDepthProperties();
			// Assigned through the TextFont setter, which stores its own copy of this font.
			props.TextFont					= new Font("Tahoma", 8.25F);
			props.TextColor					= SystemColors.WindowText;
			props.BackgroundColor			= SystemColors.Window;
			props.L1QTextColor				= SystemColors.WindowText;
			props.L1QBackgroundColor		= SystemColors.Window;
			props.GridLinesColor			= Color.DarkGray;
			props.ShowGridlines				= true;
			props.HideScrollbar				= false;
			props.L1QMovingUpColor			= Color.Green;
			props.L1QMovingDownColor		= Color.Red;
			props.L1QMovingZeroColor		= Color.Black;
			props.ShowLevel1Quote			= true;
			props.ShowMeter					= true;
			props.ShowTicker				= false;
			props.DomeView					= false;
			props.HighlightRow				= true;
			props.L1QColorOnChange			= EColorChange.WholeRow;
			props.L1QFlashOnChange			= EColorChange.Last;
			props.L1QNewHLOnChange			= EHighLowChange.None;

			// cb is a second reference to the same instance, so fields set through it land on
			// props.
			MarketDepthProperties cb = props;

			cb.L1QFields = new DisplayFieldsCollection(
				MDDataSource.DisplayFieldFromName("Symbol"),
				MDDataSource.DisplayFieldFromName("Change"),
				MDDataSource.DisplayFieldFromName("%Change"),
				MDDataSource.DisplayFieldFromName("Bid"),
				MDDataSource.DisplayFieldFromName("BidSize"),
				MDDataSource.DisplayFieldFromName("Ask"),
				MDDataSource.DisplayFieldFromName("AskSize"),
				MDDataSource.DisplayFieldFromName("High"),
				MDDataSource.DisplayFieldFromName("Low"),
				MDDataSource.DisplayFieldFromName("Last"),
				MDDataSource.DisplayFieldFromName("VolumeAccum")
			);

			// One visibility flag per level 1 field, all true, so the array length matches
			// L1QFields.Count (11 here).
			props.L1QVisibilities		= new bool[props.L1QFields.Count];

			for(int i = 0; i < props.L1QVisibilities.Length; i++)
			{
				props.L1QVisibilities[i] = true;
			}

			// Must come after the L1QFields assignment because the widths are sized from its
			// Count. Here it yields eleven widths of 10.0.
			props.SetDefaultLevel1QuoteWidths();

			// Each tint below sets one or two channels to this value and the rest to 255. The
			// sixth entry sets all three channels to it.
			int brightness = 208;

			cb = props;

			cb.LevelColors = new Color[] { 
				Color.FromArgb(255, 255, brightness), 
				Color.FromArgb(brightness, 255, brightness), 
				Color.FromArgb(255, brightness, 255), 
				Color.FromArgb(brightness, 255, 255), 
				Color.FromArgb(255, brightness, brightness), 
				Color.FromArgb(brightness, brightness, brightness), 
				Color.White, Color.White, Color.White, Color.White, Color.White };

			cb = props;

			cb.L2SFields = new MDTFields[] {MDTFields.EMDFMM, MDTFields.EMDFPrice, MDTFields.EMDFSize, MDTFields.EMDFTime};

			props.L2SVisibilities = new bool[] {true, true, true, true};

			cb = props;

			cb.L2DFields = new MDTFields[] {MDTFields.EMDFMM, MDTFields.EMDFPrice, MDTFields.EMDFSize, MDTFields.EMDFTime};

			props.L2DVisibilities = new bool[] {true, true, true, true};

			// Runs after both L2SFields and L2DFields exist. For these four columns it gives
			// widths 10, 10, 20, 10 in each set.
			props.SetDefaultLevel2Widths();

			props.ShowPriceMarkers			= false;
			props.ShowSizeMarkers			= false;
			
			props.BidHistogramColor			= Color.FromArgb(224, 255, 224);
			props.AskHistogramColor			= Color.FromArgb(255, 224, 255);
			props.HistogramGradient			= true;
			props.HistogramColor			= Color.White;
			props.ShowBidHistogram			= true;
			props.ShowAskHistogram			= true;
			
			return props;
		}

		public MarketDepthProperties Clone()
		{
			// Starts from the defaults so every field has a value, then overwrites each one from
			// this instance.
			MarketDepthProperties props		= CreateDefault();

			// The setter disposes the default font made by CreateDefault and builds a new Font
			// from this instance's name, size and style, so the two instances never share a Font
			// object.
			props.TextFont					= myTextFont;
			props.TextColor					= TextColor;
			props.BackgroundColor			= BackgroundColor;
			props.L1QTextColor				= L1QTextColor;
			props.L1QBackgroundColor		= L1QBackgroundColor;
			props.GridLinesColor			= GridLinesColor;
			props.ShowGridlines				= ShowGridlines;
			props.HideScrollbar				= HideScrollbar;
			props.L1QMovingUpColor			= L1QMovingUpColor;
			props.L1QMovingDownColor		= L1QMovingDownColor;
			props.L1QMovingZeroColor		= L1QMovingZeroColor;
			props.ShowLevel1Quote			= ShowLevel1Quote;
			props.ShowMeter					= ShowMeter;
			props.ShowTicker				= ShowTicker;
			props.DomeView					= DomeView;
			props.HighlightRow				= HighlightRow;
			props.L1QColorOnChange			= L1QColorOnChange;
			props.L1QFlashOnChange			= L1QFlashOnChange;
			props.L1QNewHLOnChange			= L1QNewHLOnChange;
			// A new DisplayFieldsCollection is built from ToArray of the current entries rather
			// than sharing this instance's collection object.
			props.L1QFields					= new DisplayFieldsCollection(L1QFields.ToArray());
			
			props.L1QVisibilities			= new bool[L1QVisibilities.Length];
			// Array.Copy into a freshly allocated array keeps the clone's flags independent of
			// this instance's array. The same pattern is used for the other arrays below.
			Array.Copy(L1QVisibilities, props.L1QVisibilities, L1QVisibilities.Length);

			// Widths are regenerated from the copied field list rather than copied. The clone
			// therefore holds 10.0 for every level 1 column whatever widths this instance has.
			props.SetDefaultLevel1QuoteWidths();
			
			props.LevelColors				= new Color[LevelColors.Length];
			Array.Copy(LevelColors, props.LevelColors, LevelColors.Length);
			
			props.L2SFields					= new MDTFields[L2SFields.Length];
			Array.Copy(L2SFields, props.L2SFields, L2SFields.Length);
			props.L2SVisibilities			= new bool[L2SVisibilities.Length];
			Array.Copy(L2SVisibilities, props.L2SVisibilities, L2SVisibilities.Length);
			
			props.L2DFields					= new MDTFields[L2DFields.Length];
			Array.Copy(L2DFields, props.L2DFields, L2DFields.Length);
			props.L2DVisibilities			= new bool[L2DVisibilities.Length];
			Array.Copy(L2DVisibilities, props.L2DVisibilities, L2DVisibilities.Length);

			// Level 2 widths are regenerated the same way: 20 for Size columns and 10 otherwise,
			// taken from the copied field arrays.
			props.SetDefaultLevel2Widths();
			
			props.ShowPriceMarkers			= ShowPriceMarkers;
			props.ShowSizeMarkers			= ShowSizeMarkers;
			props.BidHistogramColor			= BidHistogramColor;
			props.AskHistogramColor			= AskHistogramColor;
			props.HistogramGradient			= HistogramGradient;
			props.HistogramColor			= HistogramColor;
			props.ShowBidHistogram			= ShowBidHistogram;
			props.ShowAskHistogram			= ShowAskHistogram;

			return props;
		}

		/// <summary>
		/// Compares by value rather than by reference: the font by name, size and style, colors and
		/// flags with !=, and arrays by length and elements. other must be non-null with a non-null
		/// font, collection and arrays, since each is dereferenced without a check.
		/// </summary>
		public bool IsEqual(MarketDepthProperties other)
		{
			if (other.TextFont.Name				!= this.myTextFont.Name)					return false;
			if (other.TextFont.Size				!= this.myTextFont.Size)					return false;
			if (other.TextFont.Style			!= this.myTextFont.Style)					return false;
			if (other.TextColor					!= this.TextColor)							return false;
			if (other.BackgroundColor			!= this.BackgroundColor)					return false;
			if (other.L1QTextColor				!= this.L1QTextColor)						return false;
			if (other.L1QBackgroundColor		!= this.L1QBackgroundColor)					return false;
			if (other.GridLinesColor			!= this.GridLinesColor)						return false;
			if (other.ShowGridlines				!= this.ShowGridlines)						return false;
			if (other.HideScrollbar				!= this.HideScrollbar)						return false;
			if (other.L1QMovingUpColor			!= this.L1QMovingUpColor)					return false;
			if (other.L1QMovingDownColor		!= this.L1QMovingDownColor)					return false;
			if (other.L1QMovingZeroColor		!= this.L1QMovingZeroColor)					return false;
			if (other.ShowLevel1Quote			!= this.ShowLevel1Quote)					return false;
			if (other.ShowMeter					!= this.ShowMeter)							return false;
			if (other.ShowTicker				!= this.ShowTicker)							return false;
			if (other.DomeView					!= this.DomeView)							return false;
			if (other.HighlightRow				!= this.HighlightRow)						return false;
			if (other.L1QColorOnChange			!= this.L1QColorOnChange)					return false;	
			if (other.L1QFlashOnChange			!= this.L1QFlashOnChange)					return false;
			if (other.L1QNewHLOnChange			!= this.L1QNewHLOnChange)					return false;
			// Equality of the level 1 field list rests on DisplayFieldsCollection's own Equals.
			if (!other.L1QFields.Equals(L1QFields))											return false;
			
			// The loop runs over this instance's length and indexes other's array directly.
			// other's L1QVisibilities must be at least as long, and any extra entries in it are
			// ignored.
			for(int i = 0; i < L1QVisibilities.Length; i++)
				if (other.L1QVisibilities[i]	!= this.L1QVisibilities[i])					return false;
			
				// Lengths are checked first so the element loop below can index both arrays up to
				// LevelColors.Length.
				if (other.LevelColors.Length											!= LevelColors.Length) return false;
			for(int i = 0; i < LevelColors.Length; i++)
				if (other.LevelColors[i]		!= this.LevelColors[i])						return false;
			// Widths are part of equality, so two instances that differ only in one column width
			// compare unequal.
			if (!SameArray(other.L1QWidths, L1QWidths))										return false;
			if (!SameArray(other.L2SFields, L2SFields))										return false;
			if (!SameArray(other.L2SVisibilities, L2SVisibilities))							return false;
			if (!SameArray(other.L2SWidths, L2SWidths))										return false;
			if (!SameArray(other.L2DFields, L2DFields))										return false;
			if (!SameArray(other.L2DVisibilities, L2DVisibilities))							return false;
			if (!SameArray(other.L2DWidths, L2DWidths))										return false;
			
			if (other.ShowPriceMarkers			!= this.ShowPriceMarkers)					return false;
			if (other.ShowSizeMarkers			!= this.ShowSizeMarkers)					return false;
			if (other.BidHistogramColor			!= this.BidHistogramColor)					return false;
			if (other.AskHistogramColor			!= this.AskHistogramColor)					return false;
			if (other.HistogramGradient			!= this.HistogramGradient)					return false;
			if (other.HistogramColor			!= this.HistogramColor)						return false;
			if (other.ShowBidHistogram			!= this.ShowBidHistogram)					return false;
			if (other.ShowAskHistogram			!= this.ShowAskHistogram)					return false;

			return true;
		}

		/// <summary>
		/// Compares arrays of any element type. GetValue boxes each element and object.Equals
		/// compares the boxed values, so 10.0 matches 10.0 and equal enum or Color values match.
		/// Different lengths return false at once, an empty pair returns true, and a null array
		/// throws on Length.
		/// </summary>
		private static bool SameArray(Array a, Array b)
		{
			if (a.Length != b.Length) return false;
			for(int i = 0; i < a.Length; i++)
				if (!object.Equals(a.GetValue(i), b.GetValue(i))) return false;
			return true;
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Reads each key by the same name GetObjectData wrote. Apart from L1QVisibilities, a
		/// missing key makes GetValue or the typed getters throw SerializationException, and
		/// deserialization fails.
		/// </summary>
		public MarketDepthProperties(SerializationInfo info, StreamingContext context)
		{
			ArrayList arryList = new ArrayList();
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while(enumerator.MoveNext())
			{
				arryList.Add(enumerator.Name);
			}

			// The font parts are read first, but the Font is built only at the end, directly into
			// myTextFont without going through the setter.
			string fontName					= (string) info.GetValue("FontName", typeof(string));			
			float fontSize					= (float) info.GetValue("FontSize", typeof(float));			
			int fontStyle					= (int) info.GetValue("FontStyle", typeof(int));				
			this.TextColor					= (Color) info.GetValue("TextColor", typeof(Color));
			this.BackgroundColor			= (Color) info.GetValue("BackgroundColor", typeof(Color));
			this.L1QTextColor				= (Color) info.GetValue("L1QTextColor", typeof(Color));
			this.L1QBackgroundColor			= (Color) info.GetValue("L1QBackgroundColor", typeof(Color));
			this.GridLinesColor				= (Color) info.GetValue("GridLinesColor", typeof(Color));
			this.ShowGridlines				= info.GetBoolean("ShowGridlines");
			this.HideScrollbar				= info.GetBoolean("HideScrollbar");			
			this.L1QMovingUpColor			= (Color) info.GetValue("L1QMovingUpColor", typeof(Color));
			this.L1QMovingDownColor			= (Color) info.GetValue("L1QMovingDownColor", typeof(Color));
			this.L1QMovingZeroColor			= (Color) info.GetValue("L1QMovingZeroColor", typeof(Color));
			this.ShowLevel1Quote			= info.GetBoolean("ShowLevel1Quote");
			this.ShowMeter					= info.GetBoolean("ShowMeter");
			this.ShowTicker					= info.GetBoolean("ShowTicker");
			this.DomeView					= info.GetBoolean("DomeView");
			this.HighlightRow				= info.GetBoolean("HighlightRow");
			this.L1QColorOnChange			= (EColorChange)info.GetValue("L1QColorOnChange", typeof(EColorChange));
			this.L1QFlashOnChange			= (EColorChange)info.GetValue("L1QFlashOnChange", typeof(EColorChange));
			this.L1QNewHLOnChange			= (EHighLowChange)info.GetValue("L1QNewHLOnChange", typeof(EHighLowChange));
			
			// Level 1 fields are stored as a count plus one entry per field keyed QF0, QF1 and so
			// on. For example, a count of 11 reads QF0 through QF10 in order, restoring the list
			// order.
			int nCount						= info.GetInt32("L1QFieldsCount");
			L1QFields						= new DisplayFieldsCollection();
			for(int i = 0; i < nCount; i++)
			{
				L1QFields.Add((DisplayField)info.GetValue("QF" + i.ToString(), typeof(DisplayField)));
			}
			// Data without an L1QVisibilities entry falls back to all-true flags, one per field
			// just read, so the array still matches L1QFields.Count.
			try
			{
				L1QVisibilities				= (bool[])info.GetValue("L1QVisibilities", typeof(bool[]));
			}
			catch(Exception)
			{
				//
				// Initialize the L1QVisibilities (ALL TRUE)
				L1QVisibilities				= new bool[L1QFields.Count];			
				for(int i = 0; i < L1QVisibilities.Length; i++)
				{
					L1QVisibilities[i]		= true;
				}
			}
			// Widths are restored as stored, whereas Clone regenerates them from the field arrays.
			L1QWidths						= (double[])info.GetValue("L1QWidths", typeof(double[]));
			LevelColors						= (Color[])info.GetValue("LevelColors", typeof(Color[]));
			L2SFields						= (MDTFields[])info.GetValue("L2SFields", typeof(MDTFields[]));
			L2SVisibilities					= (bool[])info.GetValue("L2SVisibilities", typeof(bool[]));
			L2SWidths						= (double[])info.GetValue("L2SWidths", typeof(double[]));
			L2DFields						= (MDTFields[])info.GetValue("L2DFields", typeof(MDTFields[]));
			L2DVisibilities					= (bool[])info.GetValue("L2DVisibilities", typeof(bool[]));
			L2DWidths						= (double[])info.GetValue("L2DWidths", typeof(double[]));
			this.ShowPriceMarkers			= info.GetBoolean("ShowPriceMarkers");
			this.ShowSizeMarkers			= info.GetBoolean("ShowSizeMarkers");
			this.BidHistogramColor			= (Color)info.GetValue("BidHistogramColor", typeof(Color));
			this.AskHistogramColor			= (Color)info.GetValue("AskHistogramColor", typeof(Color));
			// The key is GradientHistogram while the field is HistogramGradient. Both methods use
			// this key, so renaming it on one side only would break reading.
			this.HistogramGradient			= info.GetBoolean("GradientHistogram");
			this.HistogramColor				= (Color)info.GetValue("HistogramColor", typeof(Color));
			this.ShowBidHistogram			= info.GetBoolean("ShowBidHistogram");
			this.ShowAskHistogram			= info.GetBoolean("ShowAskHistogram");
			// Built last from the values read at the top. FontStyle was stored as an int and is
			// cast back to the flag enum, so combined styles such as bold and italic survive.
			myTextFont						= new System.Drawing.Font(fontName, fontSize, (FontStyle)fontStyle);
		}

		/// <summary>
		/// Writes every setting under a fixed key, and these keys must match the deserialization
		/// constructor. The font goes in as three primitive values because myTextFont is excluded
		/// from serialization.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// IMPORTANT: Do not change the order in which these are stored.

			info.AddValue("FontName", TextFont.Name);
			info.AddValue("FontSize", TextFont.Size);
			info.AddValue("FontStyle", (int)TextFont.Style);
			info.AddValue("TextColor", this.TextColor);
			info.AddValue("BackgroundColor", this.BackgroundColor);
			info.AddValue("L1QTextColor", this.L1QTextColor);
			info.AddValue("L1QBackgroundColor", this.L1QBackgroundColor);
			info.AddValue("GridLinesColor", this.GridLinesColor);
			info.AddValue("ShowGridlines", this.ShowGridlines);
			info.AddValue("HideScrollbar", this.HideScrollbar);
			info.AddValue("L1QMovingUpColor", this.L1QMovingUpColor);
			info.AddValue("L1QMovingDownColor", this.L1QMovingDownColor);
			info.AddValue("L1QMovingZeroColor", this.L1QMovingZeroColor);
			info.AddValue("ShowLevel1Quote", this.ShowLevel1Quote);
			info.AddValue("ShowMeter", this.ShowMeter);
			info.AddValue("ShowTicker", this.ShowTicker);
			info.AddValue("DomeView", this.DomeView);
			info.AddValue("HighlightRow", this.HighlightRow);
			info.AddValue("L1QColorOnChange", this.L1QColorOnChange);
			info.AddValue("L1QFlashOnChange", this.L1QFlashOnChange);
			info.AddValue("L1QNewHLOnChange", this.L1QNewHLOnChange);
			// The count goes first so the reader knows how many QF entries to fetch. Field i is
			// written under "QF" followed by i.
			info.AddValue("L1QFieldsCount", L1QFields.Count);
			for(int i = 0; i < L1QFields.Count; i++)
			{
				info.AddValue("QF" + i.ToString(), L1QFields[i]);
			}
			info.AddValue("L1QVisibilities", this.L1QVisibilities);
			info.AddValue("L1QWidths", this.L1QWidths);
			info.AddValue("LevelColors", this.LevelColors);
			info.AddValue("L2SFields", this.L2SFields);
			info.AddValue("L2SVisibilities", this.L2SVisibilities);
			info.AddValue("L2SWidths", this.L2SWidths);
			info.AddValue("L2DFields", this.L2DFields);
			info.AddValue("L2DVisibilities", this.L2DVisibilities);
			info.AddValue("L2DWidths", this.L2DWidths);
			info.AddValue("ShowPriceMarkers", this.ShowPriceMarkers);
			info.AddValue("ShowSizeMarkers", this.ShowSizeMarkers);
			info.AddValue("BidHistogramColor", this.BidHistogramColor);
			info.AddValue("AskHistogramColor", this.AskHistogramColor);
			info.AddValue("GradientHistogram", this.HistogramGradient);
			info.AddValue("HistogramColor", this.HistogramColor);
			info.AddValue("ShowBidHistogram", this.ShowBidHistogram);
			info.AddValue("ShowAskHistogram", this.ShowAskHistogram);
		}
		#endregion
		#region Set Volatiles
		/// <summary>
		/// Replaces L1QWidths with a new array holding one 10.0 per level 1 field, discarding any
		/// widths set before. L1QFields must already be set, or Count throws.
		/// </summary>
		public void SetDefaultLevel1QuoteWidths()
		{
			L1QWidths = new double[L1QFields.Count];
			for(int i = 0; i < L1QFields.Count; i++)
			{
				L1QWidths[i]				= 10.0;
			}
		}

		/// <summary>
		/// Builds both level 2 width arrays from their field arrays, giving Size columns 20 and all
		/// others 10. For example, [MM, Price, Size, Time] gives [10, 10, 20, 10]. Both field
		/// arrays must be non-null, and any earlier widths are replaced.
		/// </summary>
		public void SetDefaultLevel2Widths()
		{
			L2SWidths						= new double[L2SFields.Length];
			for(int i = 0; i < L2SFields.Length; i++)
			{
				if(L2SFields[i] == MDTFields.EMDFSize)
				{
					L2SWidths[i]			= 20;
				}
				else
				{
					L2SWidths[i]			= 10;
				}
			}
			L2DWidths						= new double[L2DFields.Length];
			for(int i = 0; i < L2DFields.Length; i++)
			{
				if(L2DFields[i] == MDTFields.EMDFSize)
				{
					L2DWidths[i]			= 20;
				}
				else
				{
					L2DWidths[i]			= 10;
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns the stored font instance itself. The setter never keeps the caller's instance.
		/// </summary>
		public Font TextFont
		{
			get
			{
				return myTextFont;
			}
			set
			{
				Param.NotNull(value);

				// Disposes the font this instance owns before replacing it. The null check covers
				// instances whose font was never set, as in CreateDefault's first assignment.
				if (myTextFont != null)
				{
					myTextFont.Dispose();
				}
				
				// Builds a new Font from the value's name, size and style. The caller therefore
				// keeps ownership of the font passed in and can dispose it without affecting this
				// instance.
				myTextFont					= new System.Drawing.Font(value.Name, value.Size, value.Style);
			}
		}
	}
}
