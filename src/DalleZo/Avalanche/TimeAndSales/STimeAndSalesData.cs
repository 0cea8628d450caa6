/*
 * Holds the Time and Sales grid's display settings (font, highlight colors, grid lines) and its
 * default export and copy options as one serializable value. CreateDefault builds a starting
 * value, Clone copies one, and IsEqual compares two field by field. The font is marked
 * NonSerialized, so GetObjectData writes it as name, size and integer style, and the deserializing
 * constructor rebuilds it from those three parts. CheckColors compares each highlight color with
 * the text color and reports the first clash through WarningText.
 */
using System;
using System.Runtime.Serialization;
using System.Drawing;

using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeAndSales
{
    [Serializable]
    public struct STimeAndSalesData : ISerializable
    {
        /// <summary>
        /// GetObjectData writes this font as separate name, size and style entries, and the
        /// serialization constructor rebuilds it from them.
        /// </summary>
        [NonSerialized]
        Font myTextFont;

        public Font TextFont
        {
            get
            {
                return myTextFont;
            }
            // Stores a new Font built from the given font's name, size and style, so this value
            // owns its own instance and the caller keeps ownership of the object passed in. A
            // plain struct assignment copies only the reference, so both copies then point at one
            // Font, and this setter disposes that shared object when either copy is given a new
            // font.
            set
            {
                Param.NotNull(value);

                Font aOldFont = myTextFont;
                myTextFont = new Font(value.Name, value.Size, value.Style);
                // The first assignment on a freshly constructed value finds no previous font, so
                // nothing is disposed.
                if (aOldFont != null)
                {
                    aOldFont.Dispose();
                }
            }
        }

        /// <summary>
        /// Every color below is compared with CellTextColor by CheckColors, except GridLinesColor.
        /// </summary>
        public Color CellTextColor;
        public Color CellBackground;
        public Color BidColor;
        public Color AskColor;
        public Color TradeBidColor;
        public Color TradeAskColor;
        public Color CancelledColor;
        public Color FilteredColor;
        public Color HighColor;
        public Color LowColor;
        public Color InsertedColor;

        public bool HGridLines;
        public bool VGridLines;
        public Color GridLinesColor;

        /// <summary>
        /// These export and copy defaults are plain values: nothing in this struct checks their
        /// range.
        /// </summary>
        public int DefExportImageFilter;
        public int DefExportDataFilter;
        public bool DefExportDataYYYY;
        public bool DefExportDataDecimal;
        public bool DefExportDataLRF;
        public int DefExportToDataRows;
        public int DefExportLastDataRows;
        public RangeOption DefExportDataOption;

        public bool DefCopyDataYYYY;
        public bool DefCopyDataDecimal;
        public bool DefCopyDataLRF;
        public int DefCopyToDataRows;
        public int DefCopyLastDataRows;
        public RangeOption DefCopyDataOption;

        /// <summary>
        /// Returns a fully filled value. A struct built with new alone has a null font and empty
        /// colors, and IsEqual and GetObjectData would fail on the null font.
        /// </summary>
        public static STimeAndSalesData CreateDefault()
        {
            STimeAndSalesData aResult = new STimeAndSalesData();
            // Going through the setter makes the stored font a fresh copy built from this font's
            // name, size and style.
            aResult.TextFont = new Font("Tahoma", 8.25f);
            aResult.CellTextColor = SystemColors.WindowText;
            aResult.CellBackground = SystemColors.Window;
            aResult.BidColor = Color.FromArgb(255, 255, 248);
            aResult.AskColor = Color.FromArgb(240, 248, 255);
            aResult.TradeBidColor = Color.LemonChiffon;
            aResult.TradeAskColor = Color.LightSteelBlue;
            aResult.CancelledColor = Color.Crimson;
            aResult.FilteredColor = Color.Yellow;
            aResult.HighColor = Color.Lime;
            aResult.LowColor = Color.Red;
            aResult.InsertedColor = Color.Thistle;
            aResult.HGridLines = true;
            aResult.VGridLines = true;
            aResult.GridLinesColor = Color.DarkGray;
            aResult.DefExportImageFilter = 2;
            aResult.DefExportDataFilter = 3;
            aResult.DefExportDataYYYY = true;
            aResult.DefExportDataLRF = true;
            aResult.DefExportDataDecimal = true;
            aResult.DefExportToDataRows = 100;
            aResult.DefExportLastDataRows = 100;
            aResult.DefExportDataOption = RangeOption.LastRecords;
            aResult.DefCopyDataYYYY = true;
            aResult.DefCopyDataLRF = true;
            aResult.DefCopyDataDecimal = true;
            aResult.DefCopyToDataRows = 100;
            aResult.DefCopyLastDataRows = 100;
            aResult.DefCopyDataOption = RangeOption.LastRecords;

            return aResult;
        }

        /// <summary>
        /// Builds the copy through the TextFont setter, so the clone gets its own Font rather than
        /// sharing this one; replacing the clone's font later leaves the source's font alone. The
        /// source must already have a font. WarningText is not copied, so the clone's WarningText
        /// is null until CheckColors runs on it.
        /// </summary>
        public STimeAndSalesData Clone()
        {
            STimeAndSalesData aResult = new STimeAndSalesData();
            aResult.TextFont = myTextFont;
            aResult.CellTextColor = CellTextColor;
            aResult.CellBackground = CellBackground;
            aResult.BidColor = BidColor;
            aResult.AskColor = AskColor;
            aResult.TradeBidColor = TradeBidColor;
            aResult.TradeAskColor = TradeAskColor;
            aResult.CancelledColor = CancelledColor;
            aResult.FilteredColor = FilteredColor;
            aResult.HighColor = HighColor;
            aResult.LowColor = LowColor;
            aResult.InsertedColor = InsertedColor;
            aResult.HGridLines = HGridLines;
            aResult.VGridLines = VGridLines;
            aResult.GridLinesColor = GridLinesColor;
            aResult.DefExportImageFilter = DefExportImageFilter;
            aResult.DefExportDataFilter = DefExportDataFilter;
            aResult.DefExportDataYYYY = DefExportDataYYYY;
            aResult.DefExportDataLRF = DefExportDataLRF;
            aResult.DefExportDataDecimal = DefExportDataDecimal;
            aResult.DefExportToDataRows = DefExportToDataRows;
            aResult.DefExportLastDataRows = DefExportLastDataRows;
            aResult.DefExportDataOption = DefExportDataOption;
            aResult.DefCopyDataYYYY = DefCopyDataYYYY;
            aResult.DefCopyDataLRF = DefCopyDataLRF;
            aResult.DefCopyDataDecimal = DefCopyDataDecimal;
            aResult.DefCopyToDataRows = DefCopyToDataRows;
            aResult.DefCopyLastDataRows = DefCopyLastDataRows;
            aResult.DefCopyDataOption = DefCopyDataOption;

            return aResult;
        }

        /// <summary>
        /// Compares the font by name, size and style rather than by reference, so a value and its
        /// clone compare equal even though they hold different Font objects. Both values need a
        /// non-null font. WarningText is not part of the comparison.
        /// </summary>
        public bool IsEqual(STimeAndSalesData other)
        {
            // Font unit is not compared. Only these three font properties count toward equality.
            if (other.TextFont.Name != myTextFont.Name) return false;
            if (other.TextFont.Size != myTextFont.Size) return false;
            if (other.TextFont.Style != myTextFont.Style) return false;
            if (other.CellTextColor != CellTextColor) return false;
            if (other.CellBackground != CellBackground) return false;
            if (other.BidColor != BidColor) return false;
            if (other.AskColor != AskColor) return false;
            if (other.TradeBidColor != TradeBidColor) return false;
            if (other.TradeAskColor != TradeAskColor) return false;
            if (other.CancelledColor != CancelledColor) return false;
            if (other.FilteredColor != FilteredColor) return false;
            if (other.HighColor != HighColor) return false;
            if (other.LowColor != LowColor) return false;
            if (other.InsertedColor != InsertedColor) return false;
            if (other.HGridLines != HGridLines) return false;
            if (other.VGridLines != VGridLines) return false;
            if (other.GridLinesColor != GridLinesColor) return false;
            if (other.DefExportImageFilter != DefExportImageFilter) return false;
            if (other.DefExportDataFilter != DefExportDataFilter) return false;
            if (other.DefExportDataYYYY != DefExportDataYYYY) return false;
            if (other.DefExportDataLRF != DefExportDataLRF) return false;
            if (other.DefExportDataDecimal != DefExportDataDecimal) return false;
            if (other.DefExportToDataRows != DefExportToDataRows) return false;
            if (other.DefExportLastDataRows != DefExportLastDataRows) return false;
            if (other.DefExportDataOption != DefExportDataOption) return false;
            if (other.DefCopyDataYYYY != DefCopyDataYYYY) return false;
            if (other.DefCopyDataLRF != DefCopyDataLRF) return false;
            if (other.DefCopyDataDecimal != DefCopyDataDecimal) return false;
            if (other.DefCopyToDataRows != DefCopyToDataRows) return false;
            if (other.DefCopyLastDataRows != DefCopyLastDataRows) return false;
            if (other.DefCopyDataOption != DefCopyDataOption) return false;

            return true;
        }

        /// <summary>
        /// Reads each entry by the key GetObjectData wrote. The keys drop the "Def" prefix of the
        /// field names, so a change to a key has to be made in both methods. A key missing from the
        /// stream makes GetValue throw a SerializationException, so data written without one of
        /// these entries cannot be read.
        /// </summary>
        public STimeAndSalesData(SerializationInfo info, StreamingContext context)
        {
            string aFontName = (string)info.GetValue("FontName", typeof(string));
            float aFontSize = (float)info.GetValue("FontSize", typeof(float));
            // The style travels as an int and is cast back to FontStyle below, so combined flags
            // such as Bold plus Italic survive the round trip.
            int aFontStyle = (int)info.GetValue("FontStyle", typeof(int));
            CellTextColor = (Color)info.GetValue("CellTextColor", typeof(Color));
            CellBackground = (Color)info.GetValue("CellBackground", typeof(Color));
            BidColor = (Color)info.GetValue("BidColor", typeof(Color));
            AskColor = (Color)info.GetValue("AskColor", typeof(Color));
            TradeBidColor = (Color)info.GetValue("TradeBidColor", typeof(Color));
            TradeAskColor = (Color)info.GetValue("TradeAskColor", typeof(Color));
            CancelledColor = (Color)info.GetValue("CancelledColor", typeof(Color));
            FilteredColor = (Color)info.GetValue("FilteredColor", typeof(Color));
            HighColor = (Color)info.GetValue("HighColor", typeof(Color));
            LowColor = (Color)info.GetValue("LowColor", typeof(Color));
            InsertedColor = (Color)info.GetValue("InsertedColor", typeof(Color));
            HGridLines = (bool)info.GetValue("HGridLines", typeof(bool));
            VGridLines = (bool)info.GetValue("VGridLines", typeof(bool));
            GridLinesColor = (Color)info.GetValue("GridLinesColor", typeof(Color));
            DefExportDataDecimal = (bool)info.GetValue("ExportDataDecimal", typeof(bool));
            DefExportDataFilter = (int)info.GetValue("ExportDataFilter", typeof(int));
            DefExportDataYYYY = (bool)info.GetValue("ExportDataYYYY", typeof(bool));
            DefExportDataLRF = (bool)info.GetValue("ExportDataLRF", typeof(bool));
            DefExportToDataRows = (int)info.GetValue("ExportToDataRows", typeof(int));
            DefExportLastDataRows = (int)info.GetValue("ExportLastDataRows", typeof(int));
            DefExportImageFilter = (int)info.GetValue("ExportImageFilter", typeof(int));
            DefExportDataOption = (RangeOption)info.GetValue("ExportDataOption", typeof(RangeOption));
            DefCopyDataDecimal = (bool)info.GetValue("CopyDataDecimal", typeof(bool));
            DefCopyDataYYYY = (bool)info.GetValue("CopyDataYYYY", typeof(bool));
            DefCopyDataLRF = (bool)info.GetValue("CopyDataLRF", typeof(bool));
            DefCopyToDataRows = (int)info.GetValue("CopyToDataRows", typeof(int));
            DefCopyLastDataRows = (int)info.GetValue("CopyLastDataRows", typeof(int));
            DefCopyDataOption = (RangeOption)info.GetValue("CopyDataOption", typeof(RangeOption));

            // The font field is assigned directly rather than through the setter, because a struct
            // constructor must assign every field before it can use this and its properties. For
            // the same reason the warning text is set to an empty string here.
            myTextFont = new Font(aFontName, aFontSize, (FontStyle)aFontStyle);
            myWarningText = "";
        }

        /// <summary>
        /// Requires a font to be set, because TextFont is dereferenced right away. Entry order does
        /// not matter, because the constructor reads each entry by key.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FontName", TextFont.Name);
            info.AddValue("FontSize", TextFont.Size);
            info.AddValue("FontStyle", (int)TextFont.Style);
            info.AddValue("CellTextColor", CellTextColor);
            info.AddValue("CellBackground", CellBackground);
            info.AddValue("BidColor", BidColor);
            info.AddValue("AskColor", AskColor);
            info.AddValue("TradeBidColor", TradeBidColor);
            info.AddValue("TradeAskColor", TradeAskColor);
            info.AddValue("CancelledColor", CancelledColor);
            info.AddValue("FilteredColor", FilteredColor);
            info.AddValue("HighColor", HighColor);
            info.AddValue("LowColor", LowColor);
            info.AddValue("InsertedColor", InsertedColor);
            info.AddValue("HGridLines", HGridLines);
            info.AddValue("VGridLines", VGridLines);
            info.AddValue("GridLinesColor", GridLinesColor);
            info.AddValue("ExportDataDecimal", DefExportDataDecimal);
            info.AddValue("ExportDataFilter", DefExportDataFilter);
            info.AddValue("ExportDataYYYY", DefExportDataYYYY);
            info.AddValue("ExportDataLRF", DefExportDataLRF);
            info.AddValue("ExportToDataRows", DefExportToDataRows);
            info.AddValue("ExportLastDataRows", DefExportLastDataRows);
            info.AddValue("ExportImageFilter", DefExportImageFilter);
            info.AddValue("ExportDataOption", DefExportDataOption);
            info.AddValue("CopyDataDecimal", DefCopyDataDecimal);
            info.AddValue("CopyDataYYYY", DefCopyDataYYYY);
            info.AddValue("CopyDataLRF", DefCopyDataLRF);
            info.AddValue("CopyToDataRows", DefCopyToDataRows);
            info.AddValue("CopyLastDataRows", DefCopyLastDataRows);
            info.AddValue("CopyDataOption", DefCopyDataOption);
        }

        /// <summary>
        /// Filled only by CheckColors and never serialized. It is an empty string after
        /// deserialization and null on a value made by new, CreateDefault or Clone.
        /// </summary>
        [NonSerialized]
        string myWarningText;

        public string WarningText
        {
            get
            {
                return myWarningText;
            }
        }

        /// <summary>
        /// Uses Color equality, which in System.Drawing compares the known-color and name state as
        /// well as ARGB. So SystemColors.WindowText and a Color.FromArgb with the same components
        /// count as different here, and no warning is raised for them.
        /// </summary>
        bool CheckColorAgainstTextColor(Color c1, string c1Name)
        {
            if (c1 == CellTextColor)
            {
                // This message replaces whatever text was there before. CheckColors clears it
                // first, so a message seen after a false result always belongs to the latest
                // check.
                myWarningText = "Color " + c1Name + " is the same as text color.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the previous warning, then checks the colors in a fixed order and stops at the
        /// first one that equals the text color. For example, if both BidColor and LowColor equal
        /// CellTextColor, only the Bid highlight message is reported, and LowColor's clash shows
        /// only after BidColor is changed. Returns true when no listed color matches;
        /// GridLinesColor is never checked.
        /// </summary>
        public bool CheckColors()
        {
            myWarningText = "";

            if (!CheckColorAgainstTextColor(CellBackground, "cell background")) return false;
            if (!CheckColorAgainstTextColor(BidColor, "Bid highlight")) return false;
            if (!CheckColorAgainstTextColor(AskColor, "Ask highlight")) return false;
            if (!CheckColorAgainstTextColor(TradeBidColor, "Trade below Bid highlight")) return false;
            if (!CheckColorAgainstTextColor(TradeAskColor, "Trade above Ask highlight")) return false;
            if (!CheckColorAgainstTextColor(CancelledColor, "Cancelled")) return false;
            if (!CheckColorAgainstTextColor(FilteredColor, "Filtered")) return false;
            if (!CheckColorAgainstTextColor(HighColor, "High")) return false;
            if (!CheckColorAgainstTextColor(LowColor, "Low")) return false;
            if (!CheckColorAgainstTextColor(InsertedColor, "Inserted")) return false;

            return true;
        }

        /// <summary>
        /// A struct made with new gets FromTo, the zero value, for both option fields, while
        /// CreateDefault sets LastRecords for each.
        /// </summary>
        public enum RangeOption { FromTo, RecordsTo, LastRecords };
    }
}
