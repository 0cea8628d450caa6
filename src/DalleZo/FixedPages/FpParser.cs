/*
 * Entry point that turns a fixed page's raw text into HTML for display. It first decodes encoded
 * pages, then picks a converter by how the text begins, and it also holds the pre-tag helpers the
 * converters share.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.FixedPages
{
    /// <summary>
    /// FpParser is a helper class for the fixed pages stuff. It is here to parse
    /// the body text of a fixed page, which is a bit more complicated than just
    /// writing it to the screen.
    /// Depending on the kind of page (xml, html body, html or plain text) the
    /// text is handed to the matching parser, which handles the way in which
    /// we display textual (non-html) fixed pages, adds links for embedded page
    /// numbers and so on.
    /// </summary>
    public class FpParser
    {
        public static string ConvertToHtmlBody(string originalText)
        {
            string text = DecodeText(originalText);

            Parser parser = new Parser(text);

            // The tests run in this order, and each converter receives the whole decoded text and
            // builds its own Parser. Anything that starts with none of the three tags falls
            // through to plain text.
            if (parser.IsNextLiteral("<FixedPage>", true, true))
            {
                // Exceptions from the XML converter, such as malformed XML or a FldLink without
                // sym or fld, are not caught here.
                return FpXmlParser.ModifyXmlPage(text);
            }
            else if (parser.IsNextLiteral("<body>", true, true))
            {
                return FpHtmlParser.ModifyHtmlBody(text);
            }
            else if (parser.IsNextLiteral("<html", true, true))
            {
                return FpHtmlParser.ModifyHtml(text);
            }
            else
            {
                // Just treat as plain text.
                return FpPlainTextParser.ModifyPlainText(text);
            }
        }

        /// <summary>
        /// Based on the content of originalText, decode it if it's encoded or
        /// just return it is it's plain and simple.
        /// </summary>
        private static string DecodeText(string originalText)
        {
            string decodedString;
            if (FixedPagesXmlEncoder.IsEncoded(originalText) == true)
            {
                try
                {
                    decodedString = FixedPagesXmlEncoder.Decode(originalText);
                }
                catch (Exception e)
                {
                    // A decode failure does not throw. The message becomes the page text, which
                    // matches none of the tags and is therefore shown through the plain text path.
                    decodedString = "Error in encoded fixed page:\n" + e.Message;
                }
            }
            else
            {
                return originalText;
            }

            return decodedString;
        }

        #region Plain text - enclose in an html <pre> tag, we leave html untouched
        /// <summary>
        /// Returns true only when the parser can step over a leading &lt;pre&gt;.
        /// </summary>
        internal static bool StartsWithPreTag(string s)
        {
            Parser parser = new Parser(s);

            return parser.SkipLiteral("<pre>", true, true);
        }


        /// <summary>
        /// Text that already starts with &lt;pre&gt; is returned unchanged; anything else is
        /// wrapped, so "abc" becomes "&lt;pre&gt;abc&lt;/pre&gt;".
        /// </summary>
        internal static string AddPreTagIfNeeded(string s)
        {
            if (StartsWithPreTag(s) == true )
                return s;
            else
                return "<pre>" + s + "</pre>";
        }
        #endregion
    }
}
