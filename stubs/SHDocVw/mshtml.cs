// Stand-in for the Internet Explorer HTML document interop library (namespace mshtml): the
// document, element and style interfaces the news and RSS views read and write, and the point and
// rectangle structs of the host interfaces.
using System.Collections;

namespace mshtml
{
	public struct tagPOINT
	{
		public int x;
		public int y;
	}

	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	public interface IHTMLStyle
	{
		string border { get; set; }
		string background { get; set; }
	}

	public interface IHTMLElement
	{
		string innerHTML { get; set; }
		string innerText { get; set; }
		IHTMLStyle style { get; }
	}

	public interface HTMLStyleSheetRule
	{
		string selectorText { get; }
	}

	public interface HTMLStyleSheetRulesCollection
	{
		int length { get; }
		HTMLStyleSheetRule item(int index);
	}

	public interface HTMLStyleSheet
	{
		HTMLStyleSheetRulesCollection rules { get; }
	}

	/// <summary>
	/// The style sheets of a document; enumerates HTMLStyleSheet.
	/// </summary>
	public interface HTMLStyleSheetsCollection: IEnumerable
	{
	}

	public interface IHTMLDocument
	{
	}

	public interface IHTMLDocument2: IHTMLDocument
	{
		IHTMLElement body { get; }
		HTMLStyleSheetsCollection styleSheets { get; }
	}

	public interface IHTMLDocument3
	{
		IHTMLElement getElementById(string v);
	}

	public interface IHTMLDocument4
	{
	}

	public interface IHTMLDocument5
	{
	}

	public interface HTMLDocumentEvents
	{
	}
}
