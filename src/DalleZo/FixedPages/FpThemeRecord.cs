/*
 * Keeps a display theme of ten FpStyleRecord styles plus a name and two flags, and stores it as
 * XML with a "Theme" root, either in a file or in a string. Save and Load are the only places that
 * map fields to XML, and the file, string and ISerializable paths all go through them. Loading
 * fills the existing style objects in place and falls back to defaults when the node is missing or
 * reading throws. GetHtml turns the styles into a CSS block inside an empty HTML page.
 * FpThemeOptionsRecord stores a single default theme name in an "Options" document.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Drawing;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// Serialization does not store fields one by one: GetObjectData and the matching constructor
	/// pass the whole theme as one XML string.
	/// </summary>
	[Serializable]
	public class FpThemeRecord : ISerializable
	{
		private FpStyleRecord myPlainText;
		private FpStyleRecord myNormalText;
		private FpStyleRecord myLink;
		private FpStyleRecord myMouseOverLink;
		private FpStyleRecord myPageTitle;
		private FpStyleRecord myHeading1;
		private FpStyleRecord myHeading2;
		private FpStyleRecord myTableHeader;
		private FpStyleRecord myTableOddRow;
		private FpStyleRecord myTableEvenRow;
		private string myName;
		private bool myShowScrollbars;
		private bool myFlashOnUpdate;

		/// <summary>
		/// Both flags stay false here, because bool fields start false; only SetDefaults or Load
		/// turns them on.
		/// </summary>
		public FpThemeRecord()
		{
			myName = "";

			myPlainText = new FpStyleRecord();
			myNormalText = new FpStyleRecord();
			myLink = new FpStyleRecord();
			myMouseOverLink = new FpStyleRecord();
			myPageTitle = new FpStyleRecord();
			myHeading1 = new FpStyleRecord();
			myHeading2 = new FpStyleRecord();
			myTableHeader = new FpStyleRecord();
			myTableOddRow = new FpStyleRecord();
			myTableEvenRow = new FpStyleRecord();
		}

		/// <summary>
		/// Each of the ten styles gets its own record built from the same colors and font. The name
		/// is empty and both flags stay false.
		/// </summary>
		public FpThemeRecord(Color fgColor, Color bgColor, Font font)
		{
			myName = "";

			ApplyToAll(fgColor, bgColor, font);
		}

		/// <summary>
		/// Each style is taken through FpStyleRecord.Clone instead of sharing the other theme's
		/// reference.
		/// </summary>
		public FpThemeRecord(FpThemeRecord other)
		{
			myName = other.myName;

			myPlainText = other.myPlainText.Clone();
			myNormalText = other.myNormalText.Clone();
			myLink = other.myLink.Clone();
			myMouseOverLink = other.myMouseOverLink.Clone();
			myPageTitle = other.myPageTitle.Clone();
			myHeading1 = other.myHeading1.Clone();
			myHeading2 = other.myHeading2.Clone();
			myTableHeader = other.myTableHeader.Clone();
			myTableOddRow = other.myTableOddRow.Clone();
			myTableEvenRow = other.myTableEvenRow.Clone();

			myShowScrollbars = other.myShowScrollbars;
			myFlashOnUpdate = other.myFlashOnUpdate;
		}

		/// <summary>
		/// The style objects must exist before LoadFromString, because Load fills them in place and
		/// does not create them. myName is not set here, so if the string has no "Theme" root, Load
		/// only calls SetDefaults and the name stays null.
		/// </summary>
		public FpThemeRecord(SerializationInfo info, StreamingContext context)
		{
			myPlainText = new FpStyleRecord();
			myNormalText = new FpStyleRecord();
			myLink = new FpStyleRecord();
			myMouseOverLink = new FpStyleRecord();
			myPageTitle = new FpStyleRecord();
			myHeading1 = new FpStyleRecord();
			myHeading2 = new FpStyleRecord();
			myTableHeader = new FpStyleRecord();
			myTableOddRow = new FpStyleRecord();
			myTableEvenRow = new FpStyleRecord();

			string XmlString = info.GetString("FpThemeRecordData");
			LoadFromString(XmlString);
		}

		/// <summary>
		/// The key must match the one read in the deserializing constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			string XmlString = SaveToString();
			info.AddValue("FpThemeRecordData", XmlString);
		}

		public string Name
		{
			get {return myName;}
			set {myName = value;}
		}

		/// <summary>
		/// Treats null and "" alike. For example, a theme deserialized from XML without a "Theme"
		/// root has a null name, so this returns false.
		/// </summary>
		public bool IsNamed
		{
			get
			{
				return (myName != null) && (myName.Length > 0);
			}
		}

		/// <summary>
		/// Copies through the copy constructor, so the name, flags and cloned styles are carried
		/// over.
		/// </summary>
		public FpThemeRecord Clone()
		{
			return new FpThemeRecord(this);
		}

		/// <summary>
		/// These getters return the live records, so changes made through them edit this theme
		/// directly. Only ApplyToAll swaps the objects.
		/// </summary>
		public FpStyleRecord PlainText {get {return myPlainText;}}
		public FpStyleRecord NormalText {get {return myNormalText;}}
		public FpStyleRecord Link {get {return myLink;}}
		public FpStyleRecord MouseOverLink {get {return myMouseOverLink;}}
		public FpStyleRecord PageTitle  {get {return myPageTitle;}}
		public FpStyleRecord Heading1  {get {return myHeading1;}}
		public FpStyleRecord Heading2  {get {return myHeading2;}}
		public FpStyleRecord TableHeader {get {return myTableHeader;}}
		public FpStyleRecord TableOddRows {get {return myTableOddRow;}}
		public FpStyleRecord TableEvenRows {get {return myTableEvenRow;}}

		public bool ShowScrollbars
		{
			get {return myShowScrollbars;}
			set {myShowScrollbars = value;}
		}

		public bool FlashOnUpdate
		{
			get {return myFlashOnUpdate;}
			set {myFlashOnUpdate = value;}
		}

		/// <summary>
		/// Resets the existing style objects rather than replacing them, so references taken
		/// earlier from the style properties stay attached. The name is not changed.
		/// </summary>
		public void SetDefaults()
		{
			myPlainText.SetDefaults();
			myNormalText.SetDefaults();
			myLink.SetDefaults();
			myMouseOverLink.SetDefaults();
			myPageTitle.SetDefaults();
			myHeading1.SetDefaults();
			myHeading2.SetDefaults();
			myTableHeader.SetDefaults();
			myTableOddRow.SetDefaults();
			myTableEvenRow.SetDefaults();

			myShowScrollbars = true;
			myFlashOnUpdate = true;
		}

		/// <summary>
		/// Unlike SetDefaults, this replaces the style objects. Records fetched earlier through
		/// PlainText and the other properties are then detached from the theme. The name and flags
		/// are left alone.
		/// </summary>
		public void ApplyToAll(Color fgColor, Color bgColor, Font font)
		{
			myPlainText = new FpStyleRecord(fgColor, bgColor, font);
			myNormalText = new FpStyleRecord(fgColor, bgColor, font);
			myLink = new FpStyleRecord(fgColor, bgColor, font);
			myMouseOverLink = new FpStyleRecord(fgColor, bgColor, font);
			myPageTitle = new FpStyleRecord(fgColor, bgColor, font);
			myHeading1 = new FpStyleRecord(fgColor, bgColor, font);
			myHeading2 = new FpStyleRecord(fgColor, bgColor, font);
			myTableHeader = new FpStyleRecord(fgColor, bgColor, font);
			myTableOddRow = new FpStyleRecord(fgColor, bgColor, font);
			myTableEvenRow = new FpStyleRecord(fgColor, bgColor, font);
		}

		/// <summary>
		/// The name goes in as an attribute of node. Each style and flag becomes a child element,
		/// and the element names must match the ones Load looks up.
		/// </summary>
		public void Save(XmlDocument doc, XmlNode node)
		{
			SaveFpAttribute(doc, node, "Name", myName);

			SaveFpStyleRecord(doc, node, "PlainText", myPlainText);
			SaveFpStyleRecord(doc, node, "NormalText", myNormalText);
			SaveFpStyleRecord(doc, node, "Link", myLink);
			SaveFpStyleRecord(doc, node, "MouseOverLink", myMouseOverLink);
			SaveFpStyleRecord(doc, node, "PageTitle", myPageTitle);
			SaveFpStyleRecord(doc, node, "Heading1", myHeading1);
			SaveFpStyleRecord(doc, node, "Heading2", myHeading2);
			SaveFpStyleRecord(doc, node, "TableHeader", myTableHeader);
			SaveFpStyleRecord(doc, node, "TableOddRow", myTableOddRow);
			SaveFpStyleRecord(doc, node, "TableEvenRow", myTableEvenRow);

			SaveFpFlag(doc, node, "ShowScrollbars", myShowScrollbars);
			SaveFpFlag(doc, node, "FlashOnUpdate", myFlashOnUpdate);
		}

		/// <summary>
		/// If any step throws, the catch resets every style and both flags, including parts that
		/// were already read. The name keeps whatever value was read.
		/// </summary>
		public void Load(XmlNode node)
		{
			if (node == null)
			{
				SetDefaults();
				return;
			}

			try
			{
				myName = LoadFpAttribute(node, "Name", "");

				LoadFpStyleRecord(node, "PlainText", myPlainText);
				LoadFpStyleRecord(node, "NormalText", myNormalText);
				LoadFpStyleRecord(node, "Link", myLink);
				LoadFpStyleRecord(node, "MouseOverLink", myMouseOverLink);
				LoadFpStyleRecord(node, "PageTitle", myPageTitle);
				LoadFpStyleRecord(node, "Heading1", myHeading1);
				LoadFpStyleRecord(node, "Heading2", myHeading2);
				LoadFpStyleRecord(node, "TableHeader", myTableHeader);
				LoadFpStyleRecord(node, "TableOddRow", myTableOddRow);
				LoadFpStyleRecord(node, "TableEvenRow", myTableEvenRow);

				myShowScrollbars = LoadFpFlag(node, "ShowScrollbars", true);
				myFlashOnUpdate = LoadFpFlag(node, "FlashOnUpdate", true);
			}
			catch
			{
				SetDefaults();
			}
		}

		/// <summary>
		/// Each call writes a fresh document, and doc.Save replaces any existing file at filePath.
		/// </summary>
		public void SaveToFile(string filePath)
		{
			XmlDocument doc = new XmlDocument();
			XmlNode root = doc.CreateElement("Theme");
			Save(doc, root);
			doc.AppendChild(root);
			doc.Save(filePath);
		}

		/// <summary>
		/// With XmlResolver set to null, external resources are not resolved. If the root element
		/// is not named "Theme", doc["Theme"] is null and Load applies the defaults.
		/// </summary>
		public void LoadFromFile(string filePath)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(filePath);
			Load(doc["Theme"]);
		}

		/// <summary>
		/// Produces the same layout as SaveToFile; GetObjectData uses this string.
		/// </summary>
		public string SaveToString()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode root = doc.CreateElement("Theme");
			Save(doc, root);
			doc.AppendChild(root);
			return doc.OuterXml;
		}

		public void LoadFromString(string s)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(s);
			Load(doc["Theme"]);
		}

		/// <summary>
		/// The page has a head with the theme's style block and the title, and an empty body.
		/// docTitle is concatenated as it is.
		/// </summary>
		public string GetHtml(string docTitle)
		{
			string s = "<html>\n";
			s += GetHtmlHeader(docTitle);
			s += "<body>\n</body>\n</html>\n";
			return s;
		}

		private string GetHtmlHeader(string docTitle)
		{
			string s = "<head>\n";
			s += GetCssString();
			s += "<title>" + docTitle + "</title>\n";
			s += "</head>\n";
			return s;
		}

		/// <summary>
		/// Maps each style to CSS selectors. NormalText styles body, PlainText styles pre, and Link
		/// styles a, a:visited and a:active. MouseOverLink styles a:hover, the heading records
		/// style .head1 and .head2 and their links, and the table rows style .priRow and .secRow.
		/// </summary>
		private string GetCssString()
		{
			string fp_NoHeaderFontStyle = "line-height: ";
			string fp_HeaderFont = "text-decoration: none;";

			// Sets .head2Small's line height to Heading2's font size. A size of 10.5 gives
			// "line-height: 10.5pt"; the invariant culture keeps the decimal point whatever the
			// user's locale is.
			fp_NoHeaderFontStyle += myHeading2.Font.FontSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt";

			string s = "<style type=\"text/css\">\n";
			s += myNormalText.GetCssString("body", true, true, true, FpStyleExtra.Padding_0000, FpStyleExtra.Margin_0000) + "\n"; ;
			s += myPlainText.GetCssString("pre") + "\n";
			s += myPageTitle.GetCssString(".pageTitle") + "\n";
			s += myLink.GetCssString("a", false, true, false) + "\n";
			s += myLink.GetCssString("a:visited", false, true, false) + "\n";
			s += myLink.GetCssString("a:active", false, true, false) + "\n";
			s += myMouseOverLink.GetCssString("a:hover", false, true, true) + "\n";
			s += myHeading1.GetCssString(".head1", true, true, true, FpStyleExtra.Padding_0001, FpStyleExtra.Margin_0000, fp_HeaderFont) + "\n";
			s += myHeading1.GetCssString(".head1 a", false, true, false) + "\n"; ;
			s += myHeading1.GetCssString(".head1 a:visited", false, true, false) + "\n"; ;
			s += myHeading2.GetCssString(".head2", true, true, true, FpStyleExtra.Padding_0002, FpStyleExtra.Margin_0000, fp_HeaderFont) + "\n"; ;
			s += myHeading2.GetCssString(".head2 a", false, true, false) + "\n"; ;
			s += myHeading2.GetCssString(".head2 a:visited", false, true, false) + "\n"; ;
			s += myHeading2.GetCssString(".head2Small", true, true, true, FpStyleExtra.Padding_0002, FpStyleExtra.Margin_0000, fp_NoHeaderFontStyle) + "\n";
			// .theader is assembled here from the header's font and color pair, with bold forced
			// on.
			s += ".theader {" + myTableHeader.Font.GetCssString(true, true, false, true) + "font-weight:bold;" + myTableHeader.ColorPair.GetCssString() + "}\n";
			s += myTableOddRow.GetCssString(".priRow") + "\n";
			s += myTableEvenRow.GetCssString(".secRow") + "\n";
			s += "</style>";

			return s;
		}

		/// <summary>
		/// Creates the child element with an empty prefix and namespace; the style writes its own
		/// content into it.
		/// </summary>
		private void SaveFpStyleRecord(XmlDocument doc, XmlNode node, string styleName, FpStyleRecord style)
		{
			XmlNode styleNode = doc.CreateElement("", styleName, "");
			style.Save(doc, styleNode);
			node.AppendChild(styleNode);
		}

		/// <summary>
		/// node[styleName] is null when the element is missing. Any exception resets only this one
		/// style to its defaults.
		/// </summary>
		private void LoadFpStyleRecord(XmlNode node, string styleName, FpStyleRecord style)
		{
			try
			{
				XmlNode styleNode = node[styleName];
				style.Load(styleNode);
			}
			catch
			{
				style.SetDefaults();
			}
		}

		private void SaveFpFlag(XmlDocument doc, XmlNode node, string flagName, bool flagValue)
		{
			XmlNode flagNode = doc.CreateElement("", flagName, "");
			flagNode.InnerText = (flagValue) ? "1" : "0";
			node.AppendChild(flagNode);
		}

		/// <summary>
		/// A missing element or any text other than "1" gives false. defaultFlagValue is returned
		/// only when reading throws.
		/// </summary>
		private bool LoadFpFlag(XmlNode node, string flagName, bool defaultFlagValue)
		{
			try
			{
				XmlNode flagNode = node[flagName];
				return ((flagNode != null) && (flagNode.InnerText == "1"));
			}
			catch
			{
				return defaultFlagValue;
			}
		}

		/// <summary>
		/// A null value is written as "", so a null name reads back as "".
		/// </summary>
		private void SaveFpAttribute(XmlDocument doc, XmlNode node, string attrName, string attrValue)
		{
			XmlAttribute attrNode = doc.CreateAttribute(attrName);
			attrNode.Value = (attrValue != null) ? attrValue : "";
			node.Attributes.Append(attrNode);
		}

		/// <summary>
		/// Returns defaultAttrValue only when the attribute is absent; an attribute that is present
		/// but empty returns "".
		/// </summary>
		private string LoadFpAttribute(XmlNode node, string attrName, string defaultAttrValue)
		{
			XmlAttribute attrNode = node.Attributes[attrName];
			if (attrNode != null)
			{
				return attrNode.Value;
			}

			return defaultAttrValue;
		}
	}

	/// <summary>
	/// Holds the name of the default theme and stores it as the text of a "DefaultTheme" element
	/// under an "Options" root.
	/// </summary>
	public class FpThemeOptionsRecord
	{
		private string myDefaultThemeName = "";

		public FpThemeOptionsRecord()
		{
		}

		public void Save(XmlDocument doc, XmlNode node)
		{
			XmlNode defNode = doc.CreateElement("DefaultTheme");
			defNode.InnerText = myDefaultThemeName;
			node.AppendChild(defNode);
		}

		/// <summary>
		/// A missing DefaultTheme element gives "".
		/// </summary>
		public void Load(XmlNode node)
		{
			XmlNode defNode = node["DefaultTheme"];
			myDefaultThemeName = (defNode != null) ? defNode.InnerText : "";
		}

		public void SaveToFile(string filePath)
		{
			XmlDocument doc = new XmlDocument();
			XmlNode root = doc.CreateElement("Options");
			Save(doc, root);
			doc.AppendChild(root);
			doc.Save(filePath);
		}

		/// <summary>
		/// External resources are not resolved because XmlResolver is null. The root must be named
		/// "Options".
		/// </summary>
		public void LoadFromFile(string filePath)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(filePath);
			Load(doc["Options"]);
		}

		public string DefaultThemeName
		{
			get {return myDefaultThemeName;}
			set {myDefaultThemeName = value;}
		}
	}
}
