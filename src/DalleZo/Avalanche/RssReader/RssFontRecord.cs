/*
 * Describes a font by family name, size, and bold and italic flags, so it can be saved to XML,
 * turned back into a GDI+ Font and written as CSS declarations for the preview page. Values come
 * in through the constructors, through Assign from another record or a Font, or through Read.
 * CreateFont, GetCssItemString and Write all read the same four fields. The record does no
 * checking of its own, so a null family name or a zero size passes through unchanged.
 */
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;

using Timer = System.Threading.Timer;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
    public class RssFontRecord : IEasyXmlTarget
    {
        #region Public Fields

        /// <summary>
        /// Shared instances that can be modified; use Clone before changing any of them.
        /// </summary>
        public static readonly RssFontRecord DefaultText = new RssFontRecord(FontFamily.GenericMonospace.Name, 10.0f, false, false);
        public static readonly RssFontRecord DefaultTitle = new RssFontRecord(FontFamily.GenericSerif.Name, 12.0f, true, false);
        public static readonly RssFontRecord DefaultControl = new RssFontRecord("Tahoma", 8.0f, false, false);

        #endregion

        #region Private Fields

        private string myFamilyName;
        private float myFontSize;
        private bool myIsBold;
        private bool myIsItalic;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets defaults
        /// </summary>
        public RssFontRecord()
        {
            // Gives the same values as DefaultText, but in a fresh record that can be changed
            // freely.
            SetDefaults();
        }

        public RssFontRecord(string fontFamily, float fontSize, bool isBold, bool isItalic)
        {
            myFamilyName = fontFamily;
            myFontSize = fontSize;
            myIsBold = isBold;
            myIsItalic = isItalic;
        }

        public RssFontRecord(Font font)
        {
            // font must not be null, because Assign reads its properties.
            Assign(font);
        }

        public RssFontRecord(RssFontRecord other)
        {
            Assign(other);
        }

        public RssFontRecord(EasyXmlReader rd)
        {
            Read(rd);
        }

        #endregion

        #region Operations
        
        /// <summary>
        /// Copies every field, so the target ends up equal to other; a null argument throws a
        /// NullReferenceException.
        /// </summary>
        public void Assign(RssFontRecord other)
        {
            myFamilyName = other.FamilyName;
            myFontSize = other.FontSize;
            myIsBold = other.IsBold;
            myIsItalic = other.IsItalic;
        }

        public void Assign(Font font)
        {
            myFamilyName = font.FontFamily.Name;
            // Font.Size is measured in the font's own Unit, while CreateFont and the CSS output
            // treat the number as points; for a font built in points the value passes through
            // unchanged.
            myFontSize = font.Size;
            myIsBold = font.Bold;
            myIsItalic = font.Italic;
        }
        
        #endregion

        #region Public Properties

        public string FamilyName
        {
            get 
            { 
                return myFamilyName;
            }
            set 
            {
                myFamilyName = value;
            }
        }

        public float FontSize
        {
            get 
            { 
                return myFontSize;
            }
            set 
            { 
                myFontSize = value;
            }
        }

        public bool IsBold
        {
            get 
            { 
                return myIsBold;
            }
            set 
            { 
                myIsBold = value;
            }
        }

        public bool IsItalic
        {
            get 
            { 
                return myIsItalic;
            }
            set 
            { 
                myIsItalic = value;
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                // Bold and italic combine as flags, e.g. both true gives Bold | Italic.
                return (myIsBold ? FontStyle.Bold : FontStyle.Regular) | (myIsItalic ? FontStyle.Italic : 0);
            }
        }
        #endregion

        #region Public Methods

        #region CreateFont [method]

        /// <summary>
        /// For example, DefaultControl gives a regular 8-point Tahoma Font; the returned Font is
        /// new, so the caller owns it and should dispose it.
        /// </summary>
        public Font CreateFont()
        {
            // The family name goes to GDI+ unchecked; a null or unknown name is handled by the
            // Font constructor, not here.
            return new Font(myFamilyName, myFontSize, FontStyle);
        }

        #endregion

        #endregion

        #region IEasyXmlTarget Members

        public void Write(EasyXmlWriter wr)
        {
            EasyXmlUtil.WriteString(wr, "name", myFamilyName);
            // The float is written and read back through EasyXmlUtil, which decides how it is
            // formatted and parsed.
            EasyXmlUtil.WriteFloat(wr, "size", myFontSize);
            EasyXmlUtil.WriteBool(wr, "isBold", myIsBold);
            EasyXmlUtil.WriteBool(wr, "isItalic", myIsItalic);
        }

        public void Read(EasyXmlReader rd)
        {
            // Reads back the four keys Write stores and replaces every field.
            myFamilyName = EasyXmlUtil.ReadString(rd, "name");
            myFontSize = EasyXmlUtil.ReadFloat(rd, "size");
            myIsBold = EasyXmlUtil.ReadBool(rd, "isBold");
            myIsItalic = EasyXmlUtil.ReadBool(rd, "isItalic");
        }
        #endregion

        #region Public Methods

        public RssFontRecord Clone()
        {
            // Returns an independent copy, which is the way to change one of the shared defaults
            // without affecting its other users.
            return new RssFontRecord(this);
        }

        public string GetCssStyleString(string styleName)
        {
            var c = GetCssItemString();
            // For example, GetCssStyleString("p") on DefaultControl gives "p{font-family:
            // Tahoma;font-size: 8pt;font-weight: normal;font-style: normal;}".
            return CssStyleUtility.GetStyleString(styleName, c);
        }

        public string GetCssItemString()
        {
            return GetCssItemString(true, true, true, true);
        }

        public string GetCssItemString(bool familyName, bool fontSize, bool fontWeight, bool fontStyle)
        {
            // Each flag adds one "label: value;" declaration in a fixed order. The size is
            // formatted with the invariant culture, so 10.5 stays "10.5pt" and never becomes
            // "10,5pt". The family name is neither quoted nor escaped, so a null name gives
            // "font-family: ;".
            var retVal =
                (familyName ? CssStyleUtility.GetItemString(CssStyleUtility.Label_FontFamily, myFamilyName) : "") +
                (fontSize ? CssStyleUtility.GetItemString(CssStyleUtility.Label_FontSize, myFontSize.ToString(CultureInfo.InvariantCulture) + "pt") : "") +
                (fontWeight ? CssStyleUtility.GetItemString(CssStyleUtility.Label_FontWeight, myIsBold ? "bold" : "normal") : "") +
                (fontStyle ? CssStyleUtility.GetItemString(CssStyleUtility.Label_FontStyle, myIsItalic ? "italic" : "normal") : "");
            return retVal;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets defaults
        /// </summary>
        private void SetDefaults()
        {
            // GenericMonospace.Name is looked up on the running system, so the default family can
            // differ from one machine to another.
            myFamilyName = FontFamily.GenericMonospace.Name;
            myFontSize = 10.0f;
            myIsBold = false;
            myIsItalic = false;
        }

        #endregion
    }
}
