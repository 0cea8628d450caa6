/*
 * Holds a foreground and background color pair. It saves the pair as BgColor and FgColor
 * attributes on an XML node, reads it back, and renders it as CSS declarations. A known color is
 * stored by name and any other as "rgb:r,g,b", while CSS uses the name or "rgb(r,g,b)".
 * Color.Empty marks an unset color: it is written as an empty attribute, read back from an empty
 * or missing one, and left out of the CSS.
 */
using System;
using System.Xml;
using System.Drawing;

namespace DalleZo.FixedPages
{
	public class FpColorPairRecord
	{
		private Color myBg, myFg;

		public FpColorPairRecord()
		{
			// The default pair is black text on a white background.
			myBg = Color.White;
			myFg = Color.Black;
		}

		public FpColorPairRecord(Color fg, Color bg)
		{
			myBg = bg;
			myFg = fg;
		}

		// copy constructor
		public FpColorPairRecord(FpColorPairRecord other)
		{
			myBg = other.Bg;
			myFg = other.Fg;
		}

		public FpColorPairRecord
				Clone()
		{
			// Color is a value type, so the clone shares no state with this record.
			return new FpColorPairRecord(this);
		}

		public Color
				Bg
		{
			set { myBg = value; }
			get { return myBg; }
		}

		public Color
				Fg
		{
			set { myFg = value; }
			get { return myFg; }
		}

		public void
				Save(XmlDocument doc, XmlNode node)
		{
			// Only adds attributes to node itself and creates no child elements; doc is needed
			// just to create them.
			SetBgColorAttributeToNode(doc, node, myBg);
			SetFgColorAttributeToNode(doc, node, myFg);
		}

		public void
				Load(XmlNode node)
		{
			// A missing node leaves both colors Empty, so IsEmpty becomes true and the CSS output
			// is empty.
			if (node == null)
			{
				myBg = Color.Empty;
				myFg = Color.Empty;
				return;
			}
			
			Color bgAttr, fgAttr;
			
			bgAttr = GetBgColorAttributeFromNode(node);
			fgAttr = GetFgColorAttributeFromNode(node);
			myBg = bgAttr;
			myFg = fgAttr;
		}

		public bool
				IsEmpty
		{
			// True when either color is unset, not only when both are.
			get { return myBg.IsEmpty || myFg.IsEmpty; }
		}

		public void
				Clear()
		{
			myBg = Color.Empty;
			myFg = Color.Empty;
		}

		public string
				GetCssString()
		{
			return GetCssString(true, true);
		}

		public string
				GetCssString(bool foreColor, bool backColor)
		{
			// Each part is emitted only if it is requested and its color is set; e.g. fg Black and
			// bg Empty with both flags true gives "color:Black;".
			return
				(backColor?		myBg.IsEmpty?"":
								"background:" + ColorNameOrRgbString(myBg) + ";":
								"") +
				(foreColor?		myFg.IsEmpty?"":
								"color:" + ColorNameOrRgbString(myFg) + ";":
								"");
		}


		private static string
				ColorNameOrRgbString
						(Color			c)
		{
			// A color built with FromArgb is not a known color, so it is written as rgb(...) even
			// if it matches a named color's value.
			if (c.IsKnownColor)
			{
				return
					c.Name;
			}
			else
			{
				return
					"rgb(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
			}
		}

		private static Color
				ParseColorDefString
						(string			colorDef)
		{
			if (colorDef == null || colorDef.Length == 0)
			{
				return Color.Empty;
			}
			else if (colorDef.StartsWith("rgb:"))
			{
				// Expects "rgb:" followed by three comma-separated decimal bytes, e.g.
				// "rgb:255,128,0" gives R=255, G=128, B=0 at full alpha; fewer parts or values
				// over 255 make the parse throw.
				string[] rgb = colorDef.Substring(4).Split(new char[] {','});
				byte r, g, b;
				r = byte.Parse(rgb[0]);
				g = byte.Parse(rgb[1]);
				b = byte.Parse(rgb[2]);
				return Color.FromArgb(r, g, b);
			}
			else
			{
				Color c;
				c = Color.FromName(colorDef);
				return c;
			}
		}

		private static string
				ComposeColorDefString
						(Color		c)
		{
			if (c == Color.Empty)
			{
				return "";
			}
			else if (c.IsKnownColor)
			{
				return c.Name;
			}
			else
			{
				// Alpha is not written, so a translucent color reloads fully opaque through
				// FromArgb(r, g, b).
				return "rgb:" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString();
			}
		}

		private static Color
				GetColorAttributeFromNode
						(XmlNode		xmlNode,
						 string			attrName)
		{
			XmlAttribute attr;

			attr = xmlNode.Attributes[attrName];
			if (attr == null)
			{
				return Color.Empty;
			}
			else
			{
				return ParseColorDefString(attr.Value);
			}
		}

		private static void
				SetColorAttributeToNode
						(XmlDocument	xmlDoc,
						 XmlNode		xmlNode,
						 string			attrName,
						 Color			c)
		{
			XmlAttribute attr;

			attr = xmlDoc.CreateAttribute(attrName);
			attr.Value = ComposeColorDefString(c);
			xmlNode.Attributes.Append(attr);
		}

		private static Color
				GetBgColorAttributeFromNode
						(XmlNode		xmlNode)
		{
			return GetColorAttributeFromNode(xmlNode, "BgColor");
		}

		private static void
				SetBgColorAttributeToNode
						(XmlDocument	xmlDoc,
						 XmlNode		xmlNode,
						 Color			c)
		{
			SetColorAttributeToNode(xmlDoc, xmlNode, "BgColor", c);
		}

		private static Color
				GetFgColorAttributeFromNode
						(XmlNode		xmlNode)
		{
			return GetColorAttributeFromNode(xmlNode, "FgColor");
		}

		private static void
				SetFgColorAttributeToNode
						(XmlDocument	xmlDoc,
						 XmlNode		xmlNode,
						 Color			c)
		{
			SetColorAttributeToNode(xmlDoc, xmlNode, "FgColor", c);
		}
	}
}
