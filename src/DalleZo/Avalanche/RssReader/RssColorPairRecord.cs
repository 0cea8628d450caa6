/*
 * Pairs a foreground and a background colour for one part of the RSS preview, saves them as "fg"
 * and "bg" child nodes through the EasyXml reader and writer, and turns them into CSS
 * declarations. The foreground record writes the CSS "color" property and the background record
 * writes "background". Assign and Clone move only the Color values between records, so each record
 * keeps its own label.
 */
using System.Windows.Forms;
using System.Drawing;

using Timer = System.Threading.Timer;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
    public class RssColorPairRecord : IEasyXmlTarget
    {
        #region Public Fields

        /// <summary>
        /// Shared instances that can be modified; clone them before changing anything.
        /// </summary>
        public static readonly RssColorPairRecord DefaultText = new RssColorPairRecord(Color.Black, Color.White);
        public static readonly RssColorPairRecord DefaultSelection = new RssColorPairRecord(Color.White, Color.Blue);
        public static readonly RssColorPairRecord DefaultLink = new RssColorPairRecord(Color.Blue, Color.White);
        public static readonly RssColorPairRecord DefaultTitle = new RssColorPairRecord(Color.Navy, Color.White);
        public static readonly RssColorPairRecord DefaultControl = new RssColorPairRecord(
            SystemColors.ControlText, SystemColors.Control);

        #endregion

        #region Private Fields

        /// <summary>
        /// The labels tie the foreground to the CSS "color" property and the background to
        /// "background".
        /// </summary>
        private RssColorRecord myFg = new RssColorRecord(CssStyleUtility.Label_ForeColor);
        private RssColorRecord myBg = new RssColorRecord(CssStyleUtility.Label_BackColor);

        #endregion

        #region Constructors

        public RssColorPairRecord()
        {
        }

        /// <summary>
        /// Used by the shared defaults; for example (Color.Black, Color.White) later yields
        /// "color:Black;background:White;".
        /// </summary>
        public RssColorPairRecord(Color fg, Color bg)
        {
            myFg.Color = fg;
            myBg.Color = bg;
        }

        public RssColorPairRecord(RssColorPairRecord other)
        {
            // other must not be null, because Assign reads its Fg and Bg.
            Assign(other);
        }

        public RssColorPairRecord(EasyXmlReader rd)
        {
            // RssColorRecord.Read changes only a record's colour, so the labels set by the field
            // initializers, which run before this body, stay in place.
            Read(rd);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Copies colours only, so each record keeps its own CSS label.
        /// </summary>
        public void Assign(RssColorPairRecord other)
        {
            myFg.Color = other.Fg;
            myBg.Color = other.Bg;
        }

        public void Write(EasyXmlWriter wr)
        {
            // These node names must match the ones Read looks for.
            wr.EasyWriteNode("fg", myFg);
            wr.EasyWriteNode("bg", myBg);
        }

        public void Read(EasyXmlReader rd)
        {
            rd.EasyReadNode("fg", myFg);
            rd.EasyReadNode("bg", myBg);
        }

        public RssColorPairRecord Clone()
        {
            // Returns a new pair with its own records, so changing the copy leaves a shared
            // default untouched.
            return new RssColorPairRecord(this);
        }

        #endregion

        #region Public Properties

        public Color Fg
        {
            get { return myFg.Color; }
            set { myFg.Color = value; }
        }

        public Color Bg
        {
            get { return myBg.Color; }
            set { myBg.Color = value; }
        }
        #endregion

        #region Css

        public string GetCssStyleString(string styleName)
        {
            var c = this.GetCssItemString();
            // For example, GetCssStyleString("body") on Black over White gives
            // "body{color:Black;background:White;}"; with both colours empty it gives "body{}".
            return CssStyleUtility.GetStyleString(styleName, c);
        }

        public string GetCssItemString()
        {
            return this.GetCssItemString(true, true);
        }

        public string GetCssItemString(bool foreColor, bool backColor)
        {
            // Declarations are concatenated without separators, e.g.
            // "color:Black;background:White;". Empty colours are left out.
            return (foreColor ? myFg.GetCssItemString() : "") + (backColor ? myBg.GetCssItemString() : "");
        }

        #endregion
    }
}
