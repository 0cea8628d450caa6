/*
 * Turns plain text into preformatted HTML, adding links for page references such as " p123".
 */
using System;
using System.Text.RegularExpressions;

namespace DalleZo.FixedPages
{
    /// <summary>
    /// Convert a plain text fixed page into html
    /// </summary>
    internal class FpPlainTextParser
    {
        /// <summary>
        /// Convert a plain text fixed page into html
        /// </summary>
        public static string ModifyPlainText(string plainText)
        {
            // A match needs a space before a lowercase p, so a reference at the very start of the
            // text or right after a line break stays plain.
            string s = Regex.Replace(plainText, " p[0-9]+", MakePageLink);

            return FpParser.AddPreTagIfNeeded(s);
        }

        /// <summary>
        /// Wrap a link around a match.
        /// </summary>
        private static string MakePageLink(Match m)
        {
            string stripped = m.ToString().Substring(1);
            return " <a href=\"page://" + stripped + "\">" + stripped + "</a>";
        }
    }
}
