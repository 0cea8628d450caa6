/*
 * OptionBoardProperties holds the option board's font, colours, display flags, field layout (four
 * DisplayFieldsCollections) and column widths. CreateDefault and Clone set every member. Both then
 * rebuild the widths from the field collections through SetDefaultUnderlyerWidths and
 * SetDefaultWidths, so the collections must be assigned first. Serialization writes flat keys: a
 * count followed by indexed entries per list. The deserializing constructor reads them back and
 * tolerates some missing keys. DisplayFieldsCollection is a typed list whose equality compares
 * field names in order.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.Serialization;

using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionBoard
{
	//************************************************************************
	/// <summary>
	/// Option Board color and font properties.
	/// </summary>
	[Serializable]
	public class OptionBoardProperties : ISerializable
	{
		// Actual font object that is wrapped by <c>TextFont</c>.
		[NonSerialized] private Font myTextFont = null;

		/// <summary>
		///  Default text font.
		/// </summary>
		public Font TextFont
		{
			// The setter disposes the previous font and stores a new Font built from the given
			// name, size and style. The property never holds the caller's instance, so the caller
			// keeps ownership of the font it passed in.
			set
			{
				Param.NotNull(value);
				if (myTextFont != null)
				{
					myTextFont.Dispose();
				}
				myTextFont = new Font(value.Name, value.Size, value.Style);
            }
			// Returns the internal instance, which is disposed the next time the setter runs.
			get { return myTextFont; }
		}

        /// <summary>
        /// Color used to display text.
        /// </summary>
        public Color TextColor = default(Color);

        /// <summary>
        /// Color used to display background.
        /// </summary>
        public Color BackgroundColor = default(Color);

        /// <summary>
        /// Color used to display text when the instrument's
        ///  open interest not high enough.
        /// </summary>
        public Color LessCurrentTextColor = Color.Orange;

        /// <summary>
        /// Color used to indicate matching rows.
        /// </summary>
        public Color MatchingRowColor = default(Color);

		/// <summary>
		/// Color used to display grid lines.
		/// </summary>
		public Color GridLinesColor = default(Color);

        /// <summary>
        /// Color used to display text when row is selected.
        /// </summary>
        public Color SelectionTextColor = default(Color);

        /// <summary>
        /// Color used to display background when row is selected.
        /// </summary>
        public Color SelectionBackgroundColor = default(Color);

		/// <summary>
		/// Color to display when Board is up since last tick
		/// </summary>
		public Color MovingUpColor = default(Color);
		/// <summary>
		/// Color to display when Board is down since last tick
		/// </summary>
		public Color MovingDownColor = default(Color);
		/// <summary>
		/// Color to display when Board receives a tick with no change in value
		/// </summary>
		public Color MovingZeroColor = default(Color);

	    // If set to true - short field names will be used in result.

	    public bool UseShortText = false;

	    // Indicates that scrollbar should be hiden.
	    public bool HideScrollbar = false;
        
	    // Defines the number of rows to display at a given time.
	    public int RowsToDisplay = 10;

	    // Defines if all rows should be displayed.
	    public bool ShowAllRows = false;
        
        // Specifies how to color the changed instrument.
	    public EColorChange ColorOnChange = EColorChange.WholeRow;

        // Specifies how to flash.
	    public EColorChange FlashOnChange = EColorChange.Last;

        // Specifies the text to display when High/Low.
	    public EHighLowChange NewHLOnChange = EHighLowChange.None;

		// underlyer fields
		public DisplayFieldsCollection UnderlyerFields;

		//underlyer width
		public double[] UnderlyerWidths;

        // Collection of currently specified fields to display.
	    public DisplayFieldsCollection Fields;

        // Collection of currently specified fields to display for calls.
	    public DisplayFieldsCollection CallsFields;

        // Collection of currently specified fields to display for puts.
	    public DisplayFieldsCollection PutsFields;

        //All KitFields width
        public double[] Widths;

		//*****************************************************************
		// Allow serializing class only inside Kit.
		internal OptionBoardProperties() {}

		//****************************************************************
		/// <summary>
		/// Creates default properties.
		/// </summary>
		/// <returns>New OptionBoard properties.</returns>
		public static OptionBoardProperties CreateDefault()
		{
            // The font is assigned through the property, so a copy of the temporary Tahoma font is
            // stored.
            OptionBoardProperties result = new OptionBoardProperties();

            // Default colors.
            result.TextFont = new Font("Tahoma", 8.25f);
			// System colours follow the current Windows colour scheme.
			result.TextColor = SystemColors.WindowText;
			result.BackgroundColor = SystemColors.Window;
			result.LessCurrentTextColor = Color.Orange;
			result.MatchingRowColor = Color.LemonChiffon;
			result.GridLinesColor = Color.DarkGray;

			result.SelectionTextColor = SystemColors.ControlLightLight;
			result.SelectionBackgroundColor = SystemColors.ControlDarkDark;
            
            // Default MovingUp/Down colors
			result.MovingUpColor = Color.Green;
			result.MovingDownColor = Color.Red;
			result.MovingZeroColor = Color.Black;

            // These repeat the field initialisers so all defaults are visible in one place.
            result.UseShortText = false;
            result.HideScrollbar = false;
            result.RowsToDisplay = 10;
            result.ShowAllRows = false;
	        result.ColorOnChange = EColorChange.WholeRow;
			result.FlashOnChange = EColorChange.Last;
			result.NewHLOnChange = EHighLowChange.None;

			// Default for underlyer fields
			result.UnderlyerFields = new DisplayFieldsCollection(new DisplayField[] {
												OBDataSource.DisplayFieldFromName("Symbol"),
												OBDataSource.DisplayFieldFromName("Last"),
												OBDataSource.DisplayFieldFromName("Change"),
												OBDataSource.DisplayFieldFromName("%Change"),
												OBDataSource.DisplayFieldFromName("Time")});


            // Row layout: DTE, Calls, Strike, Puts. Calls and Puts each expand into their own
            // sub-field lists when widths are built.
            result.Fields = new DisplayFieldsCollection(new DisplayField[] {
                OBDataSource.DisplayFieldFromName("DTE"),
                OBDataSource.DisplayFieldFromName("Calls"), 
                OBDataSource.DisplayFieldFromName("Strike"),
                OBDataSource.DisplayFieldFromName("Puts") });
            
			// PutsFields holds the same six fields in reverse order.
			result.CallsFields = new DisplayFieldsCollection(new DisplayField[] {
																OBDataSource.DisplayFieldFromName("Delta"),
																OBDataSource.DisplayFieldFromName("TheoreticalPrice"),
																OBDataSource.DisplayFieldFromName("OldSet"),
																OBDataSource.DisplayFieldFromName("ImpVol"),
																OBDataSource.DisplayFieldFromName("Change"),
																OBDataSource.DisplayFieldFromName("Last") });

			result.PutsFields = new DisplayFieldsCollection(new DisplayField[] {
																OBDataSource.DisplayFieldFromName("Last"),
                                                                OBDataSource.DisplayFieldFromName("Change"),
																OBDataSource.DisplayFieldFromName("ImpVol"),
																OBDataSource.DisplayFieldFromName("OldSet"),
																OBDataSource.DisplayFieldFromName("TheoreticalPrice"),
																OBDataSource.DisplayFieldFromName("Delta")});
            
			// Set widths
			result.SetDefaultUnderlyerWidths();
            // Defaults: 5 underlyer widths of 10. The main widths are DTE 10, Calls 60 plus six
            // 10s, Strike 10, and Puts 60 plus six 10s, which makes 16 entries.
            result.SetDefaultWidths();
            

			return result;
		}

		//*******************************************************************************
		/// <summary>
		/// Creates and new instance of the <c>OptionBoardProperties</c> as a copy of the current instance.
		/// </summary>
		/// <returns>A new copy of the current object.</returns>
		public OptionBoardProperties Clone()
		{
			OptionBoardProperties result = new OptionBoardProperties();

			// Goes through the setter, so the clone owns a separate Font object.
			result.TextFont = myTextFont;
		    result.TextColor = TextColor;
		    result.BackgroundColor = BackgroundColor;
            result.LessCurrentTextColor = LessCurrentTextColor;
        
			result.MatchingRowColor = MatchingRowColor;
            result.GridLinesColor = GridLinesColor;
            result.SelectionTextColor = SelectionTextColor;
            result.SelectionBackgroundColor = SelectionBackgroundColor;
            result.MovingUpColor = MovingUpColor;
            result.MovingDownColor = MovingDownColor;
            result.MovingZeroColor = MovingZeroColor;
            result.UseShortText = UseShortText;
            result.HideScrollbar = HideScrollbar;
            result.RowsToDisplay = RowsToDisplay;
		    result.ShowAllRows = ShowAllRows;
		    result.ColorOnChange = ColorOnChange;
			result.FlashOnChange = FlashOnChange;
			result.NewHLOnChange = NewHLOnChange;

			// New collections holding the same DisplayField references, so adding or removing in
			// the clone leaves this instance's lists unchanged.
			result.UnderlyerFields = new DisplayFieldsCollection(UnderlyerFields.ToArray());
            result.Fields = new DisplayFieldsCollection(Fields.ToArray());
            result.CallsFields = new DisplayFieldsCollection(CallsFields.ToArray());
            result.PutsFields = new DisplayFieldsCollection(PutsFields.ToArray());
			// Widths are reset to defaults instead of copied, so a clone can have different widths
			// from its source.
			result.SetDefaultUnderlyerWidths();
            result.SetDefaultWidths();
            

			return result;
		}

        //****************************************************************************
        /// <summary>
        /// Compares two property sets.
        /// </summary>
        public bool IsEqual(OptionBoardProperties other)
        {
            // Fonts match on name, size and style, not on reference. Widths are not compared at
            // all.
            if (other.TextFont.Name != myTextFont.Name)
            {
                return false;
            }
            if (other.TextFont.Size != myTextFont.Size)
            {
                return false;
            }
            if (other.TextFont.Style != myTextFont.Style)
            {
                return false;
            }
            if (other.TextColor != TextColor)
            {
                return false;
            }
            if (other.BackgroundColor != BackgroundColor)
            {
                return false;
            }
            if (other.LessCurrentTextColor != LessCurrentTextColor)
            {
                return false;
            }
            if (other.MatchingRowColor != MatchingRowColor)
            {
                return false;
            }
            if (other.GridLinesColor != GridLinesColor)
            {
                return false;
            }
            if (other.SelectionTextColor != SelectionTextColor)
            {
                return false;
            }
            if (other.SelectionBackgroundColor != SelectionBackgroundColor)
            {
                return false;
            }
            if (other.MovingUpColor != MovingUpColor)
            {
                return false;
            }
            if (other.MovingDownColor != MovingDownColor)
            {
                return false;
            }
            if (other.MovingZeroColor != MovingZeroColor)
            {
                return false;
            }
            if (other.UseShortText != UseShortText)
            {
                return false;
            }
            if (other.HideScrollbar != HideScrollbar)
            {
                return false;
            }
            if (other.RowsToDisplay != RowsToDisplay)
            {
                return false;
            }
            if (other.ShowAllRows != ShowAllRows)
            {
                return false;
            }
            if (other.ColorOnChange != ColorOnChange)
            {
                return false;
            }
            if (other.FlashOnChange != FlashOnChange)
            {
                return false;
            }
            if (other.NewHLOnChange != NewHLOnChange)
            {
                return false;
            }
            // Collection equality compares names position by position, so the same fields in a
            // different order are not equal.
            if (!other.UnderlyerFields.Equals(UnderlyerFields))
            {
                return false;
            }
            if (!other.Fields.Equals(Fields))
            {
                return false;
            }
            if (!other.CallsFields.Equals(CallsFields))
            {
                return false;
            }
            if (!other.PutsFields.Equals(PutsFields))
            {
                return false;
            }
            // All compared members matched.
            return true;
        }

        //**************************************************************************
		// Serializeble support

		//****************************************************************
		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming Context.</param>
		public OptionBoardProperties(SerializationInfo info, StreamingContext context)
		{
			// Key names are gathered first so optional keys can be tested with Contains. GetValue
			// throws SerializationException for an absent key.
			ArrayList names = new ArrayList();
		    SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				names.Add(enumerator.Name);
			}
            
			// The font parts are read here, but the Font itself is created at the end.
			string fontName = (string)info.GetValue("FontName", typeof(string));
			float fontSize = (float)info.GetValue("FontSize", typeof(float));
			int fontStyle = (int)info.GetValue("FontStyle", typeof(int));
			TextColor = (Color)info.GetValue("TextColor", typeof(Color));
			BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
    		// LessCurrentTextColor is optional and falls back to orange when absent.
    		if (names.Contains("LessCurrentTextColor"))
			{
				LessCurrentTextColor = (Color)info.GetValue("LessCurrentTextColor", typeof(Color));
			}
			else
			{
				LessCurrentTextColor = Color.Orange;
			}
    		MatchingRowColor = (Color)info.GetValue("MatchingRowColor", typeof(Color));
			GridLinesColor = (Color)info.GetValue("GridLinesColor", typeof(Color));
            SelectionTextColor = (Color)info.GetValue("SelectionTextColor", typeof(Color));
            SelectionBackgroundColor = (Color)info.GetValue("SelectionBackgroundColor", typeof(Color));
    		MovingUpColor = (Color)info.GetValue("MovingUpColor", typeof(Color));
			MovingDownColor = (Color)info.GetValue("MovingDownColor", typeof(Color));
			MovingZeroColor = (Color)info.GetValue("MovingZeroColor", typeof(Color));
			
            //I need this because of the bug for opening EOBConig with this attribute missed
            try
            {
                UseShortText = info.GetBoolean("UseShortText");
            }
			catch
			{
			    // A missing or unreadable UseShortText value becomes false.
			    UseShortText = false;
            }
			// These keys are required. If one is absent, GetBoolean, GetInt32 or GetValue throws
			// and deserialization fails.
			HideScrollbar = info.GetBoolean("HideScrollbar");
		    RowsToDisplay = info.GetInt32("RowsToDisplay");
		    ShowAllRows = info.GetBoolean("ShowAllRows");
		    ColorOnChange = (EColorChange)info.GetValue("ColorOnChange", typeof(EColorChange));
			FlashOnChange = (EColorChange)info.GetValue("FlashOnChange", typeof(EColorChange));
			// If the value is absent or cannot be read as EHighLowChange, it becomes None.
			if (names.Contains("NewHLOnChange"))
			{
				try
			{
					NewHLOnChange = (EHighLowChange)info.GetValue("NewHLOnChange", typeof(EHighLowChange));
			}
			catch
			{
					NewHLOnChange = EHighLowChange.None;
				}
			}
			else
			{
				NewHLOnChange = EHighLowChange.None;
			}
			// Each list is stored as a count followed by entries keyed prefix plus index, for
			// example UF0 to UF4 for five underlyer fields. Each element is rebuilt by
			// DisplayField's own constructor, which drops the RecordField.
			int underlyerFieldsCount = info.GetInt32("UnderlyerFieldsCount");
			UnderlyerFields = new DisplayFieldsCollection();
			for (int i = 0; i < underlyerFieldsCount; i++)
			{
				UnderlyerFields.Add((DisplayField) info.GetValue("UF" + i.ToString(), typeof(DisplayField)));
			}
			// The main fields use the GF prefix, calls fields CF, and puts fields PF.
			int fieldsCount = info.GetInt32("FieldsCount");

			Fields = new DisplayFieldsCollection();
			for (int i = 0; i < fieldsCount; i++)
			{
				Fields.Add((DisplayField) info.GetValue("GF" + i.ToString(), typeof(DisplayField)));
			}
			int callsFieldsCount = info.GetInt32("CallsFieldsCount");
			
			CallsFields = new DisplayFieldsCollection();
			for (int i = 0; i < callsFieldsCount; i++)
			{
				CallsFields.Add((DisplayField) info.GetValue("CF" + i.ToString(), typeof(DisplayField)));
			}
			int putsFieldsCount = info.GetInt32("PutsFieldsCount");

			PutsFields = new DisplayFieldsCollection();
			for (int i = 0; i < putsFieldsCount; i++)
			{
				PutsFields.Add((DisplayField) info.GetValue("PF" + i.ToString(), typeof(DisplayField)));
			}

			// Saved widths are restored as written, not recomputed as Clone does, so custom widths
			// survive a save and load.
			int underlyerWidthsCount = info.GetInt32("UnderlyerWidthsCount");
			UnderlyerWidths = new double[underlyerWidthsCount];
			for (int i = 0; i < underlyerWidthsCount; i++)
			{
				UnderlyerWidths[i] = info.GetDouble("UW" + i.ToString());
			}
			int widthsCount = info.GetInt32("WidthsCount");
			Widths = new double[widthsCount];
			for (int i = 0; i < widthsCount; i++)
			{
				Widths[i] = info.GetDouble("W" + i.ToString());
			}
			// The style integer is the one GetObjectData wrote from the FontStyle flags.
			myTextFont = new Font(fontName, fontSize, (FontStyle) fontStyle);
		}

		//****************************************************************
		/// <summary>
		/// Serializes the object.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Key names must match those read by the deserializing constructor. Optional keys
			// there are always written here.
			info.AddValue("FontName", TextFont.Name);
			info.AddValue("FontSize", TextFont.Size);
			info.AddValue("FontStyle", (int)TextFont.Style);
			info.AddValue("TextColor", TextColor);
			info.AddValue("BackgroundColor", BackgroundColor);
			info.AddValue("LessCurrentTextColor", LessCurrentTextColor);
			info.AddValue("MatchingRowColor", MatchingRowColor);
			info.AddValue("GridLinesColor", GridLinesColor);
			info.AddValue("SelectionTextColor", SelectionTextColor);
			info.AddValue("SelectionBackgroundColor", SelectionBackgroundColor);
			info.AddValue("MovingUpColor", MovingUpColor);
			info.AddValue("MovingDownColor", MovingDownColor);
			info.AddValue("MovingZeroColor", MovingZeroColor);
			info.AddValue("UseShortText", UseShortText);
			info.AddValue("HideScrollbar", HideScrollbar);
			info.AddValue("RowsToDisplay", RowsToDisplay);
			info.AddValue("ShowAllRows", ShowAllRows);
			info.AddValue("ColorOnChange", ColorOnChange);
			info.AddValue("FlashOnChange", FlashOnChange);
			info.AddValue("NewHLOnChange", NewHLOnChange);
			// The count is written before the indexed UF entries, so the reader knows how many to
			// fetch.
			info.AddValue("UnderlyerFieldsCount", UnderlyerFields.Count);
			for (int i = 0; i < UnderlyerFields.Count; i++)
			{
				info.AddValue("UF" + i.ToString(), UnderlyerFields[i]);
			}
			info.AddValue("FieldsCount", Fields.Count);
			for (int i = 0; i < Fields.Count; i++)
			{
				info.AddValue("GF" + i.ToString(), Fields[i]);
			}
			info.AddValue("CallsFieldsCount", CallsFields.Count);
			for (int i = 0; i < CallsFields.Count; i++)
			{
				info.AddValue("CF" + i.ToString(), CallsFields[i]);
			}
			info.AddValue("PutsFieldsCount", PutsFields.Count);
			for (int i = 0; i < PutsFields.Count; i++)
			{
				info.AddValue("PF" + i.ToString(), PutsFields[i]);
			}
			// Widths are written as stored, with UW and W prefixes.
			info.AddValue("UnderlyerWidthsCount", UnderlyerWidths.Length);
			for (int i = 0; i < UnderlyerWidths.Length; i++)
			{
				info.AddValue("UW" + i.ToString(), UnderlyerWidths[i]);
			}
			info.AddValue("WidthsCount", Widths.Length);
			for (int i = 0; i < Widths.Length; i++)
			{
				info.AddValue("W" + i.ToString(), Widths[i]);
			}
        }

		//***************************************************************
		/// <summary>
		/// Sets Default underlyer Widths
		/// </summary>
		public void SetDefaultUnderlyerWidths()
		{
			// The array length equals UnderlyerFields.Count, and every entry is 10.
			UnderlyerWidths = new double[UnderlyerFields.Count];
			for (int i = 0; i < UnderlyerFields.Count; i++)
			{
				UnderlyerWidths[i] = 10;		
			}
		}

        //***************************************************************
        /// <summary>
        /// Sets Default Widths
        /// </summary>
        public void SetDefaultWidths()
        {
            // Builds one width entry per column in Fields order, expanding the Calls and Puts
            // groups.
            System.Collections.ArrayList arrayList = new System.Collections.ArrayList();

            foreach(DisplayField field in Fields)
            {
                // A Calls group adds a group width of count times 10, then a 10 for each
                // sub-field. Six calls fields give 60 followed by six 10s.
                if(field.Name == "Calls")
                {
                    arrayList.Add(CallsFields.Count * 10.0);
                    for(int i = 0; i < CallsFields.Count; i++)
                    {
                        arrayList.Add(10.0);
                    }
                }
                else if(field.Name == "Puts")
                {
                    arrayList.Add(PutsFields.Count * 10.0);
                    for (int i = 0; i < PutsFields.Count; i++)
                    {
                        arrayList.Add(10.0);
                    }
                }
                else
                {
                    // Every other field gets a single entry of 10.
                    arrayList.Add(10.0);
                }
            }
            // Every entry was added as a double (10.0, and count * 10.0 is also double), which
            // matches the element type requested here.
            Widths = (double[])arrayList.ToArray(typeof(double));
        }
    }

	/// <summary>
	/// Typed list of DisplayField built on CollectionBase's inner List. Null elements are not
	/// rejected.
	/// </summary>
	public class DisplayFieldsCollection : System.Collections.CollectionBase
	{
		public DisplayFieldsCollection()
		{
		}

        /// <summary>
        /// Throws NullReferenceException for a null array. A null element is stored as is, for
        /// example when DisplayFieldFromName found no match.
        /// </summary>
        public DisplayFieldsCollection(DisplayField[] fields)
        {
            Clear();
            for (int i = 0; i < fields.Length; i++)
            {
                List.Add(fields[i]);
            }
        }

        public void Add(DisplayField item)
        {
            List.Add(item);
        }

        public void AddAt(int index, DisplayField item)
        {
            List.Insert(index, item);
        }

        public void Remove(DisplayField item)
        {
            List.Remove(item);
        }

        /// <summary>
        /// Removes only the first field with a matching name and returns at once. Because of that
        /// return, the foreach never continues over a list it has just modified.
        /// </summary>
        public void Remove(string fieldName)
        {
            foreach (DisplayField field in List)
            {
                if (field.Name == fieldName)
                {
                    List.Remove(field);
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the base Clear and clears through the inner List.
        /// </summary>
        new public void Clear()
        {
            List.Clear();
        }

        public int IndexOf(DisplayField item)
        {
            return List.IndexOf(item);
        }

        public bool Contains(DisplayField item)
        {
            return List.Contains(item);
        }

        /// <summary>
        /// Read-only, so elements change only through Add, AddAt, Remove and Clear.
        /// </summary>
        public DisplayField this[int index]
        {
            get
            {
                return (DisplayField)List[index];
            }
        }

        /// <summary>
        /// Copies the references into a new array, so changes to the array do not affect the
        /// collection.
        /// </summary>
        public DisplayField[] ToArray()
        {
            DisplayField[] result = new DisplayField[List.Count];
            List.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Equal when the counts match and the names match at each index. [Delta, Last] and [Last,
        /// Delta] are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            DisplayFieldsCollection cast = obj as DisplayFieldsCollection;
            if (cast == null)
            {
                return false;
            }
            if (List.Count != cast.Count)
            {
                return false;
            }
            for (int i = 0; i < List.Count; i++)
            {
                // A null element in either collection throws NullReferenceException here.
                if (cast[i].Name != ((DisplayField)List[i]).Name)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // The hash code comes from object identity, not from the names that Equals compares.
            return base.GetHashCode();
        }
	}
}
