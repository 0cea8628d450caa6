/*
 * Cuts an HTML page, or an HTML body fragment, down to the text between the body tags, using the
 * shared Parser to step over the opening markup.
 */
using DalleZo.Utility;

namespace DalleZo.FixedPages
{
    internal class FpHtmlParser
    {
        public static string ModifyHtml(string html)
        {
            Parser parser = new Parser(html);

            parser.SkipLiteral("<html", true, true);

            parser.SkipUpToLiteral("<body>", true, true);

            return parser.GetUpToLiteral("</body>", true, true);
        }

        /// <summary>
        /// Just extract the body tag of an html page - here we could insert a hook to
        /// process links.
        /// </summary>
        public static string ModifyHtmlBody(string htmlBody)
        {
            Parser parser = new Parser(htmlBody);

            // Unlike ModifyHtml, this expects the body tag at the very start of the text.
            parser.SkipLiteral("<body>", true, true);

            return parser.GetUpToLiteral("</body>", true, true);
        }
    }
}
