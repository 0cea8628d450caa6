/*
 * Converts an XML fixed page into one preformatted HTML block. ModifyXmlPage trims anything after
 * the closing FixedPage tag, loads the XML and finds FixedPage/Body. It then passes each Line
 * child to ParseLineNode and joins the results with newlines inside a pre element. ParseLineNode
 * walks a line's children, HTML-encoding text and turning the known link elements into anchors or
 * span markers.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;

namespace DalleZo.FixedPages
{
    /// <summary>
    /// Convert an xml fixed page into html
    /// </summary>
    internal class FpXmlParser
    {
        public static string ModifyXmlPage(string xml)
        {
            // Anything after the closing tag is cut off before LoadXml sees the text. If the tag
            // is at index 100, endPos is 112, and a 115-character string keeps its first 112
            // characters. When the tag is missing, IndexOf gives -1 and the whole text is used.
            string stopMe = "</FixedPage>";
            int posStopMe = xml.IndexOf(stopMe);
            int endPos = posStopMe + stopMe.Length;
            string xmlFixed = posStopMe >= 0 && xml.Length > endPos ? xml.Substring(0, endPos) : xml;

            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            // Malformed XML makes LoadXml throw, and nothing in this class catches it.
            doc.LoadXml(xmlFixed);

            // Get a pointer to the page body
            XmlNode fixedPageNode = doc["FixedPage"];

            // Without a FixedPage root or a Body child, the original, untrimmed text is returned
            // as is rather than converted to HTML.
            if (fixedPageNode == null)
                return xml;

            XmlNode bodyNode = fixedPageNode["Body"];

            if (bodyNode == null)
                return xml;

            StringBuilder output = new StringBuilder();
            output.Append("<pre>\n"); // Yes, this is an \n

            bool firstTime = true;
            // Only Line children count. The separator goes between lines, so three lines give two
            // newlines and nothing trails the last one.
            foreach (XmlNode lineNode in bodyNode.ChildNodes)
            {
                if (lineNode.Name == "Line")
                {
                    if (firstTime == true)
                        firstTime = false;
                    else
                        output.Append(System.Environment.NewLine);
                    output.Append(ParseLineNode(lineNode));
                }
            }

            output.Append("</pre>");
            return output.ToString();
        }

        private static string ParseLineNode(XmlNode lineNode)
        {
            StringBuilder sb = new StringBuilder();

            foreach (XmlNode node in lineNode.ChildNodes)
            {
                // Text and whitespace nodes are HTML-encoded. Child elements other than the five
                // names below are dropped along with their text.
                if ((node.Name == "#text") || (node.Name == "#whitespace"))
                {
                    sb.Append(WebUtility.HtmlEncode(node.InnerText));
                }
                else if (node.Name == "DLink")
                {
                    // DLink and FldLink become literal span text such as DLink(42,8) rather than
                    // anchors; the len attribute is optional.
                    string linkVal = WebUtility.HtmlEncode(node.InnerText);
                    
                    XmlAttribute lenAttr = node.Attributes["len"];
                    string str = lenAttr != null ? WebUtility.HtmlEncode(lenAttr.Value) : null;

                    string s;
                    if (str != null)
                    {
                        s = string.Format("<span>DLink({0},{1})</span>", linkVal, str);
                    }
                    else
                    {
                        s = string.Format("<span>DLink({0})</span>", linkVal);
                    }

                    sb.Append(s);
                }
                else if (node.Name == "FldLink")
                {
                    XmlAttribute slkSymAttr = node.Attributes["sym"];
                    string slkSym = slkSymAttr != null ? slkSymAttr.Value : null;
                    // Both sym and fld are required. A missing or empty value throws
                    // ApplicationException, which aborts the whole page.
                    if (slkSym == null || slkSym.Length == 0)
                        throw new ApplicationException("Missing symbol spec");

                    XmlAttribute slkFldAttr = node.Attributes["fld"];
                    string slkFld = slkFldAttr != null ? slkFldAttr.Value : null;
                    if (slkFld == null || slkFld.Length == 0)
                        throw new ApplicationException("Missing field spec");

                    XmlAttribute lenAttr = node.Attributes["len"];
                    string lenStr = lenAttr != null ? WebUtility.HtmlEncode(lenAttr.Value) : null;

                    slkSym = WebUtility.HtmlEncode(slkSym);
                    slkFld = WebUtility.HtmlEncode(slkFld);

                    string s;
                    if (lenStr != null)
                    {
                        s = string.Format("<span>FldLink({0},{1},{2})</span>", slkSym, slkFld, lenStr);
                    }
                    else
                    {
                        s = string.Format("<span>FldLink({0},{1})</span>", slkSym, slkFld);
                    }

                    sb.Append(s);
                }
                else if (node.Name == "PageLink")
                {
                    string no = node.InnerText;

                    XmlAttribute linkAttr = node.Attributes["link"];
                    string link = linkAttr != null ? linkAttr.Value : no;

                    string s = string.Format("<a href=\"page://{0}\">{1}</a>", WebUtility.HtmlEncode(link), WebUtility.HtmlEncode(no));

                    sb.Append(s);
                }
                else if (node.Name == "ExtLink")
                {
                    string url = node.InnerText;

                    XmlAttribute urlAttr = node.Attributes["link"];
                    string link = urlAttr != null ? urlAttr.Value : url;

                    string s = string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(link), WebUtility.HtmlEncode(url));

                    sb.Append(s);
                }
            }

            // Only trailing spaces are removed; trailing tabs and newlines stay.
            return sb.ToString().TrimEnd(' ');
        }
    }
}
