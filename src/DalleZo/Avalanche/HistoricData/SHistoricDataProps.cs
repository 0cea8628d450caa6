/*
 * Holds a grid's display settings (font, cell and grid-line colours, grid-line visibility) plus
 * the default choices for exporting and copying data rows, as one value type. CreateDefault builds
 * the starting set, Clone gives a copy its own Font, and IsEqual compares every setting except the
 * warning text. The ISerializable constructor and GetObjectData persist the settings under
 * matching string keys. CheckColors validates colours and leaves any message in WarningText for
 * the caller to read afterwards.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Serialization;

using DalleZo.Utility;
using LorleZo;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.HistoricData
{
	/// <summary>
	/// Implementing ISerializable means the runtime calls GetObjectData to write and the
	/// (SerializationInfo, StreamingContext) constructor to read, so every key added in one must be
	/// read with the same name and type in the other.
	/// </summary>
	[Serializable()]
	public struct SHistoricDataProps : ISerializable
	{
        /// <summary>
        /// Assigning the struct copies only this reference, so plain copies share one Font object;
        /// Clone is the way to get a copy with its own Font.
        /// </summary>
        [NonSerialized]
        private Font myTextFont;
        public Font TextFont
        {
            get { return myTextFont; }
            // The old font is disposed and a new one is built from the name, size and style, so
            // the struct never stores the caller's Font object; other Font details of the passed
            // value are not carried over.
            set
            {
                Param.NotNull(value);
                if (myTextFont != null)
                    myTextFont.Dispose();
                myTextFont = new Font(value.Name, value.Size, value.Style);
            }
        }
		public Color CellTextColor;
		public Color CellBackground;

		public bool HGridLines;
		public bool VGridLines;
		public Color GridLinesColor;

		public int DefExportImageFilter;
        public int DefExportDataFilter;
        public bool DefExportDataYYYY;
        public bool DefExportDataDecimal;
        public bool DefExportDataLRF;
        public int DefExportToDataRows;
        public int DefExportLastDataRows;
		/// <summary>
		/// DateTimeRange is an alias of FromTo, so both names have the value 0 and compare,
		/// serialize and switch identically; the other members follow as 1, 2 and 3.
		/// </summary>
		public enum RangeOption : int {FromTo, RecordsTo, LastRecords, AllRecords, DateTimeRange = FromTo};
        public RangeOption DefExportDataOption;

        public bool DefCopyDataYYYY;
        public bool DefCopyDataDecimal;
        public bool DefCopyDataLRF;
        public int DefCopyToDataRows;
        public int DefCopyLastDataRows;
        public RangeOption DefCopyDataOption;

        /// <summary>
        /// Only CheckColors and the deserialization constructor set this, so a value from
        /// CreateDefault or Clone has a null WarningText until CheckColors runs.
        /// </summary>
        [NonSerialized]
		private string myWarningText;

        /// <summary>
        /// The Tahoma font created here goes through the TextFont setter, which stores its own new
        /// Font built from it; row counts start at 100 and both range options at LastRecords.
        /// </summary>
        public static SHistoricDataProps CreateDefault()
        {
            return new SHistoricDataProps
            {
				TextFont              = new Font("Tahoma", 8.25F),
                CellTextColor         = SystemColors.WindowText,
                CellBackground        = SystemColors.Window,


                HGridLines            = true,
				VGridLines            = true,
				GridLinesColor        = Color.DarkGray,

				DefExportImageFilter  = 2,
				DefExportDataFilter   = 3,
				DefExportDataYYYY	  = true,
				DefExportDataLRF	  = true,
				DefExportDataDecimal  = true,
				DefExportToDataRows   = 100,
				DefExportLastDataRows = 100,
				DefExportDataOption   = RangeOption.LastRecords,

				DefCopyDataYYYY		  = true,
				DefCopyDataLRF		  = true,
				DefCopyDataDecimal    = true,
				DefCopyToDataRows     = 100,
				DefCopyLastDataRows   = 100,
				DefCopyDataOption     = RangeOption.LastRecords
    		};        
        }

		/// <summary>
		/// Because the initializer runs on a fresh struct whose font field is null, the TextFont
		/// setter disposes nothing and creates a new Font with this font's name, size and style.
		/// </summary>
		public SHistoricDataProps Clone()
		{
			return new SHistoricDataProps
			{
                TextFont              = myTextFont,
				CellTextColor         = CellTextColor,
				CellBackground        = CellBackground,
				HGridLines            = HGridLines,
				VGridLines            = VGridLines,
				GridLinesColor        = GridLinesColor,
				DefExportImageFilter  = DefExportImageFilter,
				DefExportDataFilter   = DefExportDataFilter,
				DefExportDataYYYY	  = DefExportDataYYYY,
				DefExportDataLRF	  = DefExportDataLRF,
				DefExportDataDecimal  = DefExportDataDecimal,
				DefExportToDataRows   = DefExportToDataRows,
				DefExportLastDataRows = DefExportLastDataRows,
				DefExportDataOption   = DefExportDataOption,

			    DefCopyDataYYYY		  = DefCopyDataYYYY,
			    DefCopyDataLRF		  = DefCopyDataLRF,
			    DefCopyDataDecimal    = DefCopyDataDecimal,
			    DefCopyToDataRows     = DefCopyToDataRows,
			    DefCopyLastDataRows   = DefCopyLastDataRows,
			    DefCopyDataOption     = DefCopyDataOption
    		};        
		}

        /// <summary>
        /// Fonts are compared by name, size and style, not by reference, so a Clone compares equal;
        /// both values need a font set, since the font members are read without a null check.
        /// </summary>
        public bool IsEqual(SHistoricDataProps other)
        {
            if (other.TextFont.Name != myTextFont.Name)
                return false;
            if (other.TextFont.Size != myTextFont.Size)
                return false;
            if (other.TextFont.Style != myTextFont.Style)
                return false;
            if (other.CellTextColor != CellTextColor)
                return false;
            if (other.CellBackground != CellBackground)
                return false;
            if (other.HGridLines != HGridLines)
                return false;
            if (other.VGridLines != VGridLines)
                return false;
            if (other.GridLinesColor != GridLinesColor)
                return false;
            if (other.DefExportImageFilter != DefExportImageFilter)
                return false;
            if (other.DefExportDataFilter != DefExportDataFilter)
                return false;
            if (other.DefExportDataYYYY != DefExportDataYYYY)
                return false;
            if (other.DefExportDataLRF != DefExportDataLRF)
                return false;
            if (other.DefExportDataDecimal != DefExportDataDecimal)
                return false;
            if (other.DefExportToDataRows != DefExportToDataRows)
                return false;
            if (other.DefExportLastDataRows != DefExportLastDataRows)
                return false;
            if (other.DefExportDataOption != DefExportDataOption)
                return false;

            if (other.DefCopyDataYYYY != DefCopyDataYYYY)
                return false;
            if (other.DefCopyDataLRF != DefCopyDataLRF)
                return false;
            if (other.DefCopyDataDecimal != DefCopyDataDecimal)
                return false;
            if (other.DefCopyToDataRows != DefCopyToDataRows)
                return false;
            if (other.DefCopyLastDataRows != DefCopyLastDataRows)
                return false;
            if (other.DefCopyDataOption != DefCopyDataOption)
                return false;

            return true;
        }

        /// <summary>
        /// GetValue looks each entry up by key, so the read order need not match GetObjectData, but
        /// a missing key makes deserialization fail.
        /// </summary>
        public SHistoricDataProps(SerializationInfo info, StreamingContext context)
        {
            string strFontName = (string)info.GetValue("FontName", typeof(string));
            float fFontSize = (float)info.GetValue("FontSize", typeof(float));
            int nFontStyle = (int)info.GetValue("FontStyle", typeof(int));

			CellTextColor          = (Color)info.GetValue("CellTextColor", typeof(Color));
			CellBackground         = (Color)info.GetValue("CellBackground", typeof(Color));
			
			HGridLines             = (bool)info.GetValue("HGridLines", typeof(bool));
			VGridLines             = (bool)info.GetValue("VGridLines", typeof(bool));
			
			GridLinesColor         = (Color)info.GetValue("GridLinesColor", typeof(Color));

			DefExportDataDecimal   = (bool)info.GetValue("ExportDataDecimal", typeof(bool));
			DefExportDataFilter    = (int)info.GetValue("ExportDataFilter", typeof(int));
			DefExportDataYYYY      = (bool)info.GetValue("ExportDataYYYY", typeof(bool));
			DefExportDataLRF       = (bool)info.GetValue("ExportDataLRF", typeof(bool));
			DefExportToDataRows    = (int)info.GetValue("ExportToDataRows", typeof(int));
			DefExportLastDataRows  = (int)info.GetValue("ExportLastDataRows", typeof(int));
			DefExportImageFilter   = (int)info.GetValue("ExportImageFilter", typeof(int));
			DefExportDataOption    = (RangeOption)info.GetValue("ExportDataOption", typeof(RangeOption));

			DefCopyDataDecimal     = (bool)info.GetValue("CopyDataDecimal", typeof(bool));
			DefCopyDataYYYY        = (bool)info.GetValue("CopyDataYYYY", typeof(bool));
			DefCopyDataLRF         = (bool)info.GetValue("CopyDataLRF", typeof(bool));
			DefCopyToDataRows      = (int)info.GetValue("CopyToDataRows", typeof(int));
			DefCopyLastDataRows    = (int)info.GetValue("CopyLastDataRows", typeof(int));
			DefCopyDataOption      = (RangeOption)info.GetValue("CopyDataOption", typeof(RangeOption));

            // A struct constructor must assign every field before returning, which is why the font
            // and warning text are set here even though they are not read as their own entries.
            myTextFont = new Font(strFontName, fFontSize, (FontStyle)nFontStyle);
            myWarningText = "";
        }
        /// <summary>
        /// The font is written as three plain values, with the style cast to int, and the
        /// constructor rebuilds a Font from them; the range options are written as RangeOption
        /// values.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FontName", TextFont.Name);
            info.AddValue("FontSize", TextFont.Size);
            info.AddValue("FontStyle", (int)TextFont.Style);

			info.AddValue("CellTextColor", CellTextColor);
			info.AddValue("CellBackground", CellBackground);
			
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

		public string WarningText
		{
			get { return myWarningText; }
		}

		/// <summary>
		/// System.Drawing's Color equality compares the ARGB value and also whether and which named
		/// or system colour it is, so Color.Black and Color.FromArgb(255, 0, 0, 0) count as
		/// different here.
		/// </summary>
		private bool CheckColorAgainstTextColor(Color c1, string c1Name)
		{
			if (c1 == CellTextColor)
			{
				myWarningText = "Color " + c1Name + " is the same as text color.";
				return false;
			}
			return true;
		}

		/// <summary>
		/// With the defaults, CellBackground is SystemColors.Window and CellTextColor is
		/// SystemColors.WindowText, two different system colours, so the check passes and this
		/// returns true.
		/// </summary>
		public bool CheckColors()
		{
			// Clearing first means a message from an earlier failed check is not shown after a
			// later call that passes.
			myWarningText = "";

			// Only the cell background is compared with the text colour; on a match the method
			// returns false with WarningText naming "cell background".
			if (!CheckColorAgainstTextColor(CellBackground, "cell background")) return false;

			return true;
		}
	}
}
