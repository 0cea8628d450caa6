/*
 * Combines a color pair and a font into one style. The style can be written as a CSS rule, saved
 * under an XML node as Colors and Font child elements, or round-tripped through an XML string with
 * a Style root. Loading hands each child element to the matching record's own Load, and resets to
 * defaults if the node is missing or either load throws.
 */
using System;
using System.Xml;
using System.Drawing;

namespace DalleZo.FixedPages
{
	public class FpStyleRecord
	{
		// Data members
		private FpColorPairRecord myFpColorPairRecord;
		private FpFontRecord myFpFontRecord;

		// 4 constructors
		public
				FpStyleRecord()
		{
			myFpColorPairRecord = new FpColorPairRecord();
			myFpFontRecord = new FpFontRecord();
		}

		public
				FpStyleRecord
						(Color		fgColor,
						 Color		bgColor,
						 string		fontFamilyName,
						 float		fontSize,
						 bool		isBold,
						 bool		isItalic)
		{
			myFpColorPairRecord = new FpColorPairRecord(fgColor, bgColor);
			myFpFontRecord = new FpFontRecord(fontFamilyName, fontSize, isBold, isItalic);
		}

		public
				FpStyleRecord
						(Color		fgColor,
						 Color		bgColor,
						 Font		font)
		{
			Set(fgColor, bgColor, font);
		}

		// copy constructor
		public
				FpStyleRecord
						(FpStyleRecord	other)
		{
			// Clones both parts so the copy can be changed without affecting the original.
			myFpColorPairRecord = other.myFpColorPairRecord.Clone();
			myFpFontRecord = other.myFpFontRecord.Clone();
		}

		public FpStyleRecord
				Clone()
		{
			return new FpStyleRecord(this);
		}

		// getters and setters for individual fields
		public FpColorPairRecord
				ColorPair
		{
			// Returns the live record, so changes made through it change this style. SetDefaults,
			// Set, and Load on a null node or failure replace it with a new object, after which an
			// earlier reference is detached.
			get { return myFpColorPairRecord; }
		}

		public FpFontRecord
				Font
		{
			get { return myFpFontRecord; }
			// Stores the given object itself, so the caller and this style then share it.
			set { myFpFontRecord = value; }
		}

		// composing CSS thing including given style name
		public string
				GetCssString
						(string			styleName)
		{
			return
				GetCssString(styleName, true, true, true);
		}

		public string
				GetCssString
						(string			styleName,
						 bool			font,
						 bool			foreColor,
						 bool			backColor,
						 params string[]	extraStyles)
		{
			// E.g. name ".x" with default colors and all flags gives ".x
			// {background:White;color:Black;font-family:...;}", with any extras joined by spaces
			// placed before the brace. With no extras the params array is empty and adds nothing.
			return
				styleName + " {" +
					myFpColorPairRecord.GetCssString(foreColor, backColor) + 
					( font? myFpFontRecord.GetCssString(): "" ) +
					string.Join(" ", extraStyles) + 
					"}";
		}

		// interface to store it into given XmlNode
		public void
				Save
						(XmlDocument	doc,
						 XmlNode		node)
		{
			XmlNode	colorPairRecordNode;
			XmlNode	fontRecordNode;
			
			colorPairRecordNode = doc.CreateElement("", "Colors", "");
			myFpColorPairRecord.Save(doc, colorPairRecordNode);
			node.AppendChild(colorPairRecordNode);

			fontRecordNode = doc.CreateElement("", "Font", "");
			myFpFontRecord.Save(doc, fontRecordNode);
			node.AppendChild(fontRecordNode);
		}
		
		// interface to load it from given XmlNode
		public void
				Load
						(XmlNode				node)
		{
			if (node == null)
			{
				SetDefaults();
				return;
			}

			try
			{
				XmlNode				colorPairRecordNode;
				XmlNode				fontRecordNode;
			
				// A missing child element gives null here, which the color record turns into Empty
				// colors and the font record into its default font.
				colorPairRecordNode = node["Colors"];
				myFpColorPairRecord.Load(colorPairRecordNode);
				fontRecordNode = node["Font"];
				myFpFontRecord.Load(fontRecordNode);
			}
			catch (Exception)
			{
				SetDefaults();
			}	// catch
		}

		public string
				SaveToString()
		{
			XmlDocument doc;
			XmlNode node;
			string s;

			doc = new XmlDocument();
			node = doc.CreateElement("Style");
			Save(doc, node);
			doc.AppendChild(node);
			s = doc.OuterXml;
			return s;
		}

		public void
				LoadFromString
						(string		s)
		{
			XmlDocument doc;

			doc = new XmlDocument();
			// Malformed XML throws here, before Load's catch can apply.
			doc.LoadXml(s);
			Load(doc["Style"]);
		}

		public void
				SetDefaults()
		{
			myFpColorPairRecord = new FpColorPairRecord();
			myFpFontRecord = new FpFontRecord();
		}

		public void
				Set
						(Color		fgColor,
						 Color		bgColor,
						 Font		font)
		{
			myFpColorPairRecord = new FpColorPairRecord(fgColor, bgColor);
			myFpFontRecord = new FpFontRecord(font);
		}
	}
}
