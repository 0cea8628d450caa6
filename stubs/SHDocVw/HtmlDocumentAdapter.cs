// Part of the stand-in for the Internet Explorer browser interop: the WinForms HtmlDocument seen
// through the mshtml document interfaces.
using System;
using System.Collections;
using System.Windows.Forms;
using SHDocVw;

namespace AxSHDocVw
{
	/// <summary>
	/// A loaded page as mshtml document. Style sheets are not reachable through the WinForms
	/// document, so styleSheets is empty.
	/// </summary>
	internal class HtmlDocumentAdapter: mshtml.IHTMLDocument2, mshtml.IHTMLDocument3, ICustomDoc
	{
		private readonly HtmlDocument myDocument;
		private IDocHostUIHandler myUIHandler;

		public HtmlDocumentAdapter(HtmlDocument document)
		{
			myDocument = document;
		}

		public HtmlDocument Document
		{
			get { return myDocument; }
		}

		public IDocHostUIHandler UIHandler
		{
			get { return myUIHandler; }
		}

		public mshtml.IHTMLElement body
		{
			get { return myDocument.Body == null ? null : new HtmlElementAdapter(myDocument.Body); }
		}

		public mshtml.HTMLStyleSheetsCollection styleSheets
		{
			get { return new NoStyleSheets(); }
		}

		public mshtml.IHTMLElement getElementById(string v)
		{
			HtmlElement element = myDocument.GetElementById(v);
			return element == null ? null : new HtmlElementAdapter(element);
		}

		public void SetUIHandler(IDocHostUIHandler pUIHandler)
		{
			myUIHandler = pUIHandler;
		}

		private class NoStyleSheets: mshtml.HTMLStyleSheetsCollection
		{
			public IEnumerator GetEnumerator()
			{
				return new object[0].GetEnumerator();
			}
		}
	}

	/// <summary>
	/// An element of the page as mshtml element; its style edits the inline style attribute.
	/// </summary>
	internal class HtmlElementAdapter: mshtml.IHTMLElement, mshtml.IHTMLStyle
	{
		private readonly HtmlElement myElement;

		public HtmlElementAdapter(HtmlElement element)
		{
			myElement = element;
		}

		public string innerHTML
		{
			get { return myElement.InnerHtml; }
			set { myElement.InnerHtml = value; }
		}

		public string innerText
		{
			get { return myElement.InnerText; }
			set { myElement.InnerText = value; }
		}

		public mshtml.IHTMLStyle style
		{
			get { return this; }
		}

		public string border
		{
			get { return GetStyle("border"); }
			set { SetStyle("border", value); }
		}

		public string background
		{
			get { return GetStyle("background"); }
			set { SetStyle("background", value); }
		}

		private string GetStyle(string name)
		{
			foreach (string part in (myElement.Style ?? "").Split(';'))
			{
				int colon = part.IndexOf(':');
				if (colon > 0 && String.Equals(part.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
					return part.Substring(colon + 1).Trim();
			}
			return null;
		}

		private void SetStyle(string name, string value)
		{
			string style = "";
			foreach (string part in (myElement.Style ?? "").Split(';'))
			{
				int colon = part.IndexOf(':');
				if (colon > 0 && !String.Equals(part.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
					style += part.Trim() + "; ";
			}
			myElement.Style = style + name + ": " + value;
		}
	}
}
