/*
 * Pairs a color with a CSS property label, saves the color as XML attributes (either a known color
 * name or r, g and b values), reads it back, and emits it as a CSS declaration or rule. An empty
 * color writes no attributes, reads back as empty and yields no CSS.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Timer = System.Threading.Timer;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
    /// <summary>
    /// Serializable Color class.
    /// </summary>
    public class RssColorRecord : IEasyXmlTarget
    {
        #region Private Fields

        private Color myColor;
        private string myColorLabel;       // Label of tag of xml format

        #endregion

        #region Constructors

        public RssColorRecord(string cssColorLabel)
        {
            myColorLabel = cssColorLabel;
            myColor = Color.Empty;
        }

        public RssColorRecord(string cssColorLabel, Color c)
        {
            myColorLabel = cssColorLabel;
            Color = c;
        }

        /// <summary>
        /// The label is not read from XML, so a record built here stays without one and its
        /// GetCssItemString returns an empty string.
        /// </summary>
        public RssColorRecord(EasyXmlReader rd)
        {
            Read(rd);
        }

        public RssColorRecord(RssColorRecord other)
        {
            myColorLabel = other.myColorLabel;
            Assign(other);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Copies only the color; the label set at construction never changes.
        /// </summary>
        public void Assign(RssColorRecord other)
        {
            myColor = other.myColor;
        }

        public RssColorRecord Clone()
        {
            return new RssColorRecord(this);
        }

        #endregion

        #region IEasyXmlTarget Members

        public void Write(EasyXmlWriter wr)
        {
            if (Color.Empty == myColor)
                return;
            // Known colors are saved by name, so Color.FromName("Red") writes name="Red", while
            // Color.FromArgb(255, 0, 0) is not a known color and writes r, g and b; alpha is never
            // saved.
            if (myColor.IsKnownColor)
            {
                var s = myColor.Name;
                wr.SetAttribute("name", s);
            }
            else
            {
                int v1 = myColor.R;
                int v2 = myColor.G;
                int v3 = myColor.B;
                wr.SetAttribute("r", v1);
                wr.SetAttribute("g", v2);
                wr.SetAttribute("b", v3);
            }
        }

        public void Read(EasyXmlReader rd)
        {
            // A name takes precedence over r, g and b; with neither present the color becomes
            // empty.
            if (rd.ContainsAttribute("name"))
            {
                var s = rd.ReadAttribute("name");
                myColor = Color.FromName(s);
            }
            else if (rd.ContainsAttribute("r"))
            {
                var v1 = rd.ReadIntAttribute("r");
                var v2 = rd.ReadIntAttribute("g");
                var v3 = rd.ReadIntAttribute("b");
                myColor = Color.FromArgb(v1, v2, v3);
            }
            else
            {
                myColor = Color.Empty;
            }
        }

        #endregion

        #region Public Properties

        public Color Color
        {
            get
            {
                return myColor;
            }
            set
            {
                myColor = value;
            }
        }

        #endregion

        #region Css

        public string GetCssStyleString(string styleName)
        {
            var c = this.GetCssItemString();
            return CssStyleUtility.GetStyleString(styleName, c);
        }

        public string GetCssItemString()
        {
            return RssColorRecord.GetCssItemString(myColorLabel, myColor);
        }

        private static string GetCssItemString(string label, Color c)
        {
            // Example: label "color" with Color.FromArgb(10, 20, 30) gives "color:rgb(10,20,30);",
            // and a known color gives its name, as in "color:Red;"; a missing label or an empty
            // color gives an empty string.
            if (label == null || label.Length == 0 || c.IsEmpty)
                return "";
            return label + ":" + ColorNameOrRgbString(c) + ";";
        }
        
        private static string ColorNameOrRgbString(Color c)
        {
            if (c.IsKnownColor)
                return c.Name;
            return "rgb(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
        }
        #endregion
    }
}
