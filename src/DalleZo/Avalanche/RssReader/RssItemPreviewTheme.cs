/*
 * Holds the text styles and link colours for the item preview, and turns one RSS item into a
 * complete HTML page styled with them. GetHtml assembles the head, the title heading, the date
 * block and the description. The head embeds a style sheet built from the current records, so
 * edits to those records show up in the next page generated. Like the other theme classes, it can
 * copy, clone and save its records as named XML nodes.
 */
using System;
using System.Net;
using ve = DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Summary description for RssItemPreviewTheme.
	/// </summary>
	public class RssItemPreviewTheme : ve.IEasyXmlTarget
	{
		private RssTextStyleRecord myItemTitle = new RssTextStyleRecord();
		private RssTextStyleRecord myItemDate = new RssTextStyleRecord();
		private RssTextStyleRecord myItemDescription = new RssTextStyleRecord();
		/// <summary>
		/// Unlike the other fields, this one is seeded from CssStyleUtility.Label_ForeColor. The
		/// parameterless constructor overwrites it in SetDefaults, but the reader constructor keeps
		/// it until Read runs.
		/// </summary>
		private RssColorRecord myLink = new RssColorRecord(CssStyleUtility.Label_ForeColor);
		private RssColorPairRecord myMouseOverLink = new RssColorPairRecord();

		#region Constructors
		public RssItemPreviewTheme()
		{
			SetDefaults();
		}
		public RssItemPreviewTheme(ve.EasyXmlReader rd)
		{
			Read(rd);
		}
		public RssItemPreviewTheme(RssItemPreviewTheme other)
		{
			Assign(other);
		}
		#endregion

		#region Assignment and Cloning
		public void Assign(RssItemPreviewTheme other)
		{
			myItemTitle.Assign(other.myItemTitle);
			myItemDate.Assign(other.myItemDate);
			myItemDescription.Assign(other.myItemDescription);
			myLink.Assign(other.myLink);
			myMouseOverLink.Assign(other.myMouseOverLink);
		}

		public RssItemPreviewTheme Clone()
		{
			return new RssItemPreviewTheme(this);
		}
		#endregion

		#region Read/Write to Xml
		public void Write(ve.EasyXmlWriter wr)
		{
			wr.EasyWriteNode("itemTitle", myItemTitle);
			wr.EasyWriteNode("itemDate", myItemDate);
			wr.EasyWriteNode("itemDescription", myItemDescription);
			wr.EasyWriteNode("link", myLink);
			wr.EasyWriteNode("mouseOverLink", myMouseOverLink);
		}
		public void Read(ve.EasyXmlReader rd)
		{
			rd.EasyReadNode("itemTitle", myItemTitle);
			rd.EasyReadNode("itemDate", myItemDate);
			rd.EasyReadNode("itemDescription", myItemDescription);
			rd.EasyReadNode("link", myLink);
			rd.EasyReadNode("mouseOverLink", myMouseOverLink);
		}
		#endregion

		#region Properties
		public RssTextStyleRecord ItemTitle { get { return myItemTitle; } }
		public RssTextStyleRecord ItemDate { get { return myItemDate; } }
		public RssTextStyleRecord ItemDescription { get { return myItemDescription; } }
		public RssColorRecord Link { get { return myLink; } }
		public RssColorPairRecord MouseOverLink { get { return myMouseOverLink; } }
		#endregion

		#region Html Formatting
		/// <summary>
		/// Title, link, date and encoding pass through htmlString, so null becomes empty and
		/// special characters are escaped. The description only passes through safeString and is
		/// inserted as markup. For example, title null, pageLink null and date "x&lt;y" give
		/// "&lt;h2 class=headline&gt;&lt;/h2&gt;&lt;div class=date&gt;x&amp;lt;y&lt;/div&gt;",
		/// followed by the raw description.
		/// </summary>
		public string GetHtml(string encoding, string title, string description, string pageLink, string imageLink, string date)
		{
			return "<html>\n"
				+ GetHtmlHeader(htmlString(title), encoding)
				+ "<body>\n"
				+ getTitleHtmlSegment(title, pageLink)
				+ getDateHtmlSegment(date)
				+ safeString(description)
				+ "\n</body>\n</html>\n";
		}

		/// <summary>
		/// A heading link is emitted only when pageLink is non-null and non-empty; otherwise the
		/// title appears as plain text.
		/// </summary>
		private string getTitleHtmlSegment(string title, string pageLink)
		{
			return (pageLink != null && pageLink.Length > 0) ? 
				"<h2 class=headline><a href=\"" + htmlString(pageLink) + "\">" + htmlString(title) + "</a></h2>" :
				"<h2 class=headline>" + htmlString(title) + "</h2>";
		}
		private string getDateHtmlSegment(string date)
		{
			return "<div class=date>" + htmlString(date)  + "</div>";
		}

		private string safeString(string s)
		{
			if (s == null)
				return "";
			return s;
		}

		private string htmlString(string s)
		{
			return WebUtility.HtmlEncode(safeString(s));
		}
		
		/// <summary>
		/// docTitle arrives already encoded from GetHtml, so it is inserted here without another
		/// htmlString call.
		/// </summary>
		private string GetHtmlHeader(string docTitle, string encoding)
		{
			return "<head>\n"
				+ GetCssString()
				+ "<title>" + docTitle + "</title>\n"
				+ GetEncodingString(encoding)
				+ "</head>\n";
		}

		/// <summary>
		/// A null or empty enc produces no meta tag at all.
		/// </summary>
		private string GetEncodingString(string enc)
		{
			return (enc != null && enc.Length > 0) ? "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + htmlString(enc) + "\"/>" : "";
		}
		/// <summary>
		/// The description style applies to the whole body, with padding and margin overrides. The
		/// link colour is repeated for a, a:visited and a:active, so all three share one colour.
		/// Only a:hover uses the mouse-over pair.
		/// </summary>
		private string GetCssString()
		{
			return  "<style type=\"text/css\">\n"
				+	myItemDescription.GetCssString("body", true, true, true, CssStyleUtility.Padding_0000, CssStyleUtility.Margin_0000)
				+	"\n"
				+	myItemTitle.GetCssString(".headline")
				+	"\n"
				+	myItemDate.GetCssString(".date", "padding-top:0px", "margin-bottom:10px")
				+	"\n"
				+	myLink.GetCssStyleString("a")
				+	"\n"
				+	myLink.GetCssStyleString("a:visited")
				+	"\n"
				+	myLink.GetCssStyleString("a:active")
				+	"\n"
				+	myMouseOverLink.GetCssStyleString("a:hover")
				+	"\n</style>";
		}
		#endregion

		/// <summary>
		/// Title and date share the DefaultTitle style. The link colour is taken from the
		/// foreground of DefaultLink, the same pair used for hover.
		/// </summary>
		private void SetDefaults()
		{
			myItemTitle.Assign(RssTextStyleRecord.DefaultTitle);
			myItemDate.Assign(RssTextStyleRecord.DefaultTitle);
			myItemDescription.Assign(RssTextStyleRecord.DefaultText);
			myLink.Color = RssColorPairRecord.DefaultLink.Fg;
			myMouseOverLink.Assign(RssColorPairRecord.DefaultLink);
		}
	}
}
