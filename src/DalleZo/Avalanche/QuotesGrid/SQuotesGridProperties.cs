/*
 * A serializable value type that holds the display settings of a quotes grid: one font, a set of
 * colors, and flags and change modes. CreateDefault builds a usable starting set, Clone copies
 * every setting, IsEqual compares them one by one, and GetObjectData with the matching constructor
 * write and read them by name. The font is not serialized as an object; it travels as its name,
 * size and style and is rebuilt on load. Streams without the NewHLOnChange or ShowExpandedNames
 * entries still load, with None and false taking their place.
 */
using System;
using System.Runtime.Serialization;
using System.Drawing;

using DalleZo.Utility;
using System.Collections;

namespace DalleZo.Avalanche.QuotesGrid
{
    [Serializable()]
    public struct SQuotesGridProperties : ISerializable
    {
        /// <summary>
        /// Stays null in a struct made with new and no setter call, so CreateDefault or the
        /// TextFont setter must run before IsEqual or GetObjectData, which read its members.
        /// GetObjectData writes its parts in place of the object.
        /// </summary>
        [NonSerialized]
        private Font myTextFont;
        public Font TextFont
        {
            get { return myTextFont; }
            set
            {
                Param.NotNull(value);
                // Copies of this struct share the same Font reference, so the font replaced here
                // is left to the collector rather than disposed under the other copies.
                // The struct keeps its own Font built from the given one's name, size and style,
                // so disposing the caller's font doesn't affect this one. Only those three values
                // carry over; any other font setting is not kept.
                myTextFont = new Font(value.Name, value.Size, value.Style);
            }
        }
        /// <summary>
        /// Every public field from here down is also copied by Clone, compared by IsEqual, written
        /// by GetObjectData and read by the deserialization constructor, so a new setting has to be
        /// added to all four.
        /// </summary>
        public Color TextColor;
        public Color BackgroundColor;
        public Color GridLinesColor;
        public Color SelectionBorderColor;
        public Color SelectionAnchorBorderColor;
        public Color SelectionTextColor;
        public Color SelectionBackgroundColor;
        public Color CandlestickOutlineColor;
        public Color CandlestickPositiveColor;
        public Color CandlestickNegativeColor;
        public Color MovingUpColor;
        public Color MovingZeroColor;
        public Color MovingDownColor;
        public bool ShowCandlesticks;
        public bool ShowScrollbars;
        /// <summary>
        /// ColorOnChange and FlashOnChange share the EColorChange type, but each keeps its own
        /// serialized entry.
        /// </summary>
        public EColorChange ColorOnChange;
        public EColorChange FlashOnChange;
        public EHighLowChange NewHLOnChange;
        public bool ShowExpandedNames;

        /// <summary>
        /// Several defaults come from SystemColors, so they take the system colors current at the
        /// time of the call. The font goes through the TextFont setter, which stores a separate
        /// Font built from this one.
        /// </summary>
        public static SQuotesGridProperties CreateDefault()
        {
            var lRetval = new SQuotesGridProperties();
            lRetval.TextFont = new Font("Tahoma", 8.25f);
            lRetval.TextColor = SystemColors.WindowText;
            lRetval.BackgroundColor = SystemColors.Window;
            lRetval.GridLinesColor = Color.DarkGray;
            lRetval.SelectionBorderColor = SystemColors.HotTrack;
            lRetval.SelectionAnchorBorderColor = Color.Green;
            lRetval.SelectionTextColor = SystemColors.ControlLightLight;
            lRetval.SelectionBackgroundColor = SystemColors.ControlDarkDark;
            lRetval.CandlestickOutlineColor = SystemColors.WindowText;
            lRetval.CandlestickPositiveColor = Color.Green;
            lRetval.CandlestickNegativeColor = Color.Red;
            lRetval.MovingUpColor = Color.Green;
            lRetval.MovingDownColor = Color.Red;
            lRetval.MovingZeroColor = Color.Black;
            lRetval.ShowCandlesticks = true;
            lRetval.ShowScrollbars = true;
            lRetval.ColorOnChange = EColorChange.Symbol;
            lRetval.FlashOnChange = EColorChange.None;
            lRetval.NewHLOnChange = EHighLowChange.None;
            lRetval.ShowExpandedNames = false;
            return lRetval;
        }

        /// <summary>
        /// Colors, flags and enums are values and copy directly. The font goes through the setter,
        /// so the clone holds its own Font object rather than this struct's reference.
        /// </summary>
        public SQuotesGridProperties Clone()
        {
            var lRetval = new SQuotesGridProperties();
            lRetval.TextFont = myTextFont;
            lRetval.TextColor = TextColor;
            lRetval.BackgroundColor = BackgroundColor;
            lRetval.GridLinesColor = GridLinesColor;
            lRetval.SelectionBorderColor = SelectionBorderColor;
            lRetval.SelectionAnchorBorderColor = SelectionAnchorBorderColor;
            lRetval.SelectionTextColor = SelectionTextColor;
            lRetval.SelectionBackgroundColor = SelectionBackgroundColor;
            lRetval.CandlestickOutlineColor = CandlestickOutlineColor;
            lRetval.CandlestickPositiveColor = CandlestickPositiveColor;
            lRetval.CandlestickNegativeColor = CandlestickNegativeColor;
            lRetval.MovingUpColor = MovingUpColor;
            lRetval.MovingDownColor = MovingDownColor;
            lRetval.MovingZeroColor = MovingZeroColor;
            lRetval.ShowCandlesticks = this.ShowCandlesticks;
            lRetval.ShowScrollbars = this.ShowScrollbars;
            lRetval.ColorOnChange = ColorOnChange;
            lRetval.FlashOnChange = FlashOnChange;
            lRetval.NewHLOnChange = NewHLOnChange;
            lRetval.ShowExpandedNames = ShowExpandedNames;
            return lRetval;
        }

        /// <summary>
        /// The font is compared by name, size and style rather than by reference, so a clone, which
        /// holds a different Font object, still compares equal. The first differing setting returns
        /// false at once.
        /// </summary>
        public bool IsEqual(SQuotesGridProperties other)
        {

            if (other.TextFont.Name != myTextFont.Name)
                return false;
            if (other.TextFont.Size != myTextFont.Size)
                return false;
            if (other.TextFont.Style != myTextFont.Style)
                return false;
            if (other.TextColor != TextColor)
                return false;
            if (other.BackgroundColor != BackgroundColor)
                return false;
            if (other.GridLinesColor != GridLinesColor)
                return false;
            if (other.SelectionBorderColor != SelectionBorderColor)
                return false;
            if (other.SelectionAnchorBorderColor != SelectionAnchorBorderColor)
                return false;
            if (other.SelectionTextColor != SelectionTextColor)
                return false;
            if (other.SelectionBackgroundColor != SelectionBackgroundColor)
                return false;
            if (other.CandlestickOutlineColor != CandlestickOutlineColor)
                return false;
            if (other.CandlestickPositiveColor != CandlestickPositiveColor)
                return false;
            if (other.CandlestickNegativeColor != CandlestickNegativeColor)
                return false;
            if (other.MovingUpColor != MovingUpColor)
                return false;
            if (other.MovingDownColor != MovingDownColor)
                return false;
            if (other.MovingZeroColor != MovingZeroColor)
                return false;
            if (other.ShowCandlesticks != ShowCandlesticks)
                return false;
            if (other.ShowScrollbars != ShowScrollbars)
                return false;
            if (other.ColorOnChange != ColorOnChange)
                return false;
            if (other.FlashOnChange != FlashOnChange)
                return false;
            if (other.NewHLOnChange != NewHLOnChange)
                return false;
            if (other.ShowExpandedNames != ShowExpandedNames)
                return false;
            return true;
        }

        /// <summary>
        /// Every field gets a value on every path, including the fallback branches for the optional
        /// entries.
        /// </summary>
        public SQuotesGridProperties(SerializationInfo info, StreamingContext context)
        {
            // GetValue throws when a name is absent, so the names actually present are gathered
            // first and the optional entries below are checked against this list.
            ArrayList fieldList = new ArrayList();
            SerializationInfoEnumerator en = info.GetEnumerator();
            while (en.MoveNext())
                fieldList.Add(en.Name);
            // The font parts are held in locals and combined into myTextFont further down,
            // directly rather than through the setter, since a new Font is built from them anyway.
            string fontName = (string)info.GetValue("FontName", typeof(string));
            float fontSize = (float)info.GetValue("FontSize", typeof(float));
            // Style is stored as an int and cast back to the FontStyle flags, so combined styles
            // survive: Bold (1) with Italic (2) is stored as 3.
            int fontStyle = (int)info.GetValue("FontStyle", typeof(int));
            TextColor = (Color)info.GetValue("TextColor", typeof(Color));
            BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
            GridLinesColor = (Color)info.GetValue("GridLinesColor", typeof(Color));
            SelectionBorderColor = (Color)info.GetValue("SelectionBorderColor", typeof(Color));
            SelectionAnchorBorderColor = (Color)info.GetValue("SelectionAnchorBorderColor", typeof(Color));
            SelectionTextColor = (Color)info.GetValue("SelectionTextColor", typeof(Color));
            SelectionBackgroundColor = (Color)info.GetValue("SelectionBackgroundColor", typeof(Color));
            CandlestickOutlineColor = (Color)info.GetValue("CandlestickOutlineColor", typeof(Color));
            CandlestickPositiveColor = (Color)info.GetValue("CandlestickPositiveColor", typeof(Color));
            CandlestickNegativeColor = (Color)info.GetValue("CandlestickNegativeColor", typeof(Color));
            MovingUpColor = (Color)info.GetValue("MovingUpColor", typeof(Color));
            MovingDownColor = (Color)info.GetValue("MovingDownColor", typeof(Color));
            MovingZeroColor = (Color)info.GetValue("MovingZeroColor", typeof(Color));
            ShowCandlesticks = info.GetBoolean("ShowCandlesticks");
            ShowScrollbars = info.GetBoolean("ShowScrollbars");
            ColorOnChange = (EColorChange)info.GetValue("ColorOnChange", typeof(EColorChange));
            FlashOnChange = (EColorChange)info.GetValue("FlashOnChange", typeof(EColorChange));
            // NewHLOnChange falls back to None both when the entry is absent and when reading it
            // throws, since the catch takes any exception.
            if (fieldList.Contains("NewHLOnChange"))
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
                NewHLOnChange = EHighLowChange.None;

            myTextFont = new Font(fontName, fontSize, (FontStyle)fontStyle);

            // Absent means false, the same as CreateDefault. Unlike NewHLOnChange, a present but
            // unreadable value is not caught here, so its exception reaches the caller.
            if (fieldList.Contains("ShowExpandedNames"))
            {
                ShowExpandedNames = info.GetBoolean("ShowExpandedNames");
            }
            else
                ShowExpandedNames = false;
        }
        /// <summary>
        /// The names written here must match those the deserialization constructor reads. The font
        /// is split into name, size and an int style because myTextFont itself is marked
        /// NonSerialized.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FontName", TextFont.Name);
            info.AddValue("FontSize", TextFont.Size);
            info.AddValue("FontStyle", (int)TextFont.Style);
            info.AddValue("TextColor", TextColor);
            info.AddValue("BackgroundColor", BackgroundColor);
            info.AddValue("GridLinesColor", GridLinesColor);
            info.AddValue("SelectionBorderColor", SelectionBorderColor);
            info.AddValue("SelectionAnchorBorderColor", SelectionAnchorBorderColor);
            info.AddValue("SelectionTextColor", SelectionTextColor);
            info.AddValue("SelectionBackgroundColor", SelectionBackgroundColor);
            info.AddValue("CandlestickOutlineColor", CandlestickOutlineColor);
            info.AddValue("CandlestickPositiveColor", CandlestickPositiveColor);
            info.AddValue("CandlestickNegativeColor", CandlestickNegativeColor);
            info.AddValue("MovingUpColor", MovingUpColor);
            info.AddValue("MovingDownColor", MovingDownColor);
            info.AddValue("MovingZeroColor", MovingZeroColor);
            info.AddValue("ShowCandlesticks", ShowCandlesticks);
            info.AddValue("ShowScrollbars", ShowScrollbars);
            // The enums are added as enum values and read back with GetValue and their enum type,
            // not as plain integers.
            info.AddValue("ColorOnChange", ColorOnChange);
            info.AddValue("FlashOnChange", FlashOnChange);
            info.AddValue("NewHLOnChange", NewHLOnChange);
            info.AddValue("ShowExpandedNames", ShowExpandedNames);
        }
    }
}
