/*
 * Describes a font by family name, size in points and bold and italic flags. It converts to and
 * from a System.Drawing Font, XML attributes on a node, and CSS font declarations. Load falls back
 * to a 10-point regular generic monospace font when the node is missing or any read step throws,
 * so a failed read never leaves a partly loaded record.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Globalization;

namespace DalleZo.FixedPages
{
	[Serializable]public class FpFontRecord
	{
		// Data members
		private string myFamilyName;	// just name
		private float myFontSize;		// em size
		private bool myIsBold, myIsItalic;

		public
				FpFontRecord()
		{
			SetDefaults();
		}

		public
				FpFontRecord
						(Font			font)
		{
			Set(font);
		}

		public
				FpFontRecord
						(string			fontFamily,
						 float			fontSize)
		{
			myFamilyName = fontFamily;
			myFontSize = fontSize;
			myIsBold = false;
			myIsItalic = false;
		}

		public
				FpFontRecord
						(string			fontFamily,
						 float			fontSize,
						 bool			isBold,
						 bool			isItalic)
		{
			myFamilyName = fontFamily;
			myFontSize = fontSize;
			myIsBold = isBold;
			myIsItalic = isItalic;
		}

		// copy constructor
		public
				FpFontRecord
						(FpFontRecord	other)
		{
			myFamilyName = other.myFamilyName;
			myFontSize = other.myFontSize;
			myIsBold = other.myIsBold;
			myIsItalic = other.myIsItalic;
		}

		public FpFontRecord
				Clone()
		{
			return new FpFontRecord(this);
		}

		// Setting all fields
		public void
				Set
						(Font			font)
		{
			// Takes the family name, not the Font's full name, and font.Size in the font's own
			// unit, which CreateFont then treats as points.
			myFamilyName = font.FontFamily.Name;
			myFontSize = font.Size;
			myIsBold = font.Bold;
			myIsItalic = font.Italic;
		}

		// getters and setters for individual fields
		public string
				FamilyName
		{
			get { return myFamilyName; }
			set { myFamilyName = value; }
		}

		public float
				FontSize
		{
			get { return myFontSize; }
			set { myFontSize = value; }
		}

		public bool
				IsBold
		{
			get { return myIsBold; }
			set { myIsBold = value; }
		}

		public bool
				IsItalic
		{
			get { return myIsItalic; }
			set { myIsItalic = value; }
		}

		// creating a font object from the fields
		public Font
				CreateFont()
		{
			// Uses the Font constructor's default unit of points; the FontStyle property supplies
			// the bold and italic bits.
			return new Font(myFamilyName, myFontSize, FontStyle);
		}

		// creating a FontStyle from my IsBold and IsItalic fields
		public FontStyle
				FontStyle
		{
			get
			{
				// With both flags false the result is 0, which is FontStyle.Regular; both true
				// gives Bold | Italic.
				return 
					(FontStyle)
						((myIsBold?FontStyle.Bold:0) |
						 (myIsItalic?FontStyle.Italic:0));
			}
		}

		// storage to given XML node
		public void
				Save
						(XmlDocument	doc,
						 XmlNode		node)
		{
			SetAttribute(doc, node, "Name", myFamilyName);
			// Size and the flags are written with the current culture ("True"/"False" for the
			// flags), and Load parses them back under the same culture.
			SetAttribute(doc, node, "Size", myFontSize.ToString());
			SetAttribute(doc, node, "Bold", myIsBold.ToString());
			SetAttribute(doc, node, "Italic", myIsItalic.ToString());
		}

		// reads from given XML node - defaults to default font if error
		public void
				Load
						(XmlNode		node)
		{
			if (node == null)
			{
				SetDefaults();
				return;
			}
			try
			{
				string namePa, sizePa, boldPa, italicPa;
				namePa = GetAttribute(node, "Name");
				sizePa = GetAttribute(node, "Size");
				boldPa = GetAttribute(node, "Bold");
				italicPa = GetAttribute(node, "Italic");
				myFamilyName = namePa;
				// A missing Size, Bold or Italic attribute gives null here, and the parse then
				// throws into the catch, which replaces every field with the defaults.
				myFontSize = float.Parse(sizePa);
				myIsBold = bool.Parse(boldPa);
				myIsItalic = bool.Parse(italicPa);
			}
			catch
			{
				SetDefaults();
			}
		}

		// composing font-related CSS section - see IE developer reference
		public string
				GetCssString()
		{
			// Size uses the invariant culture, so CSS always gets a dot as decimal separator; e.g.
			// family F at 10.5 bold gives
			// "font-family:F;font-size:10.5pt;font-weight:bold;font-style:normal;".
			return
				"font-family:" +	myFamilyName +
					";font-size:" +	myFontSize.ToString(CultureInfo.InvariantCulture) +
					"pt;font-weight:" +	(myIsBold?"bold":"normal") +
					";font-style:" +	(myIsItalic?"italic":"normal") + ";";
		}

		// composing font-related CSS section - see IE developer reference
		public string
				GetCssString
						(bool			familyName,
						 bool			fontSize,
						 bool			fontWeight,
						 bool			fontStyle)
		{
			// Gives the same declarations as the parameterless overload, each included only when
			// its flag is true; all flags false gives an empty string.
			return
				(familyName? "font-family:" + myFamilyName + ";": "") +
				(fontSize? "font-size:" + myFontSize.ToString(CultureInfo.InvariantCulture) + "pt;": "") +
				(fontWeight? "font-weight:" + (myIsBold?"bold":"normal") + ";": "") +
				(fontStyle? "font-style:" + (myIsItalic?"italic":"normal") + ";": "");
		}

		// helper functions
		private static void
				SetAttribute
						(XmlDocument	doc,
						 XmlNode		node,
						 string			name,
						 string			value)
		{
			XmlAttribute attr;
			attr = doc.CreateAttribute(name);
			attr.Value = value;
			node.Attributes.Append(attr);
		}

		private static string
				GetAttribute
						(XmlNode		node,
						 string			name)
		{
			XmlAttribute attr;
			attr = node.Attributes[name];
			if (attr == null)
			{
				return null;
			}
			return attr.Value;
		}

		private void
				SetDefaults()
		{
			// These are the values Load uses for a null node or any read failure.
			myFamilyName = FontFamily.GenericMonospace.Name;
			myFontSize = 10.0F;
			myIsBold = false;
			myIsItalic = false;
		}
	}
}
