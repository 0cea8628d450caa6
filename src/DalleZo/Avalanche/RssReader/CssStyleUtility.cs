/*
 * Builds CSS text: the read-only fields hold property names and complete declarations,
 * GetItemString joins a name and a value into one declaration, and GetStyleString wraps
 * declarations in a rule under a selector.
 */
namespace DalleZo.Avalanche.RssReader
{
    /// <summary>
    /// Helpers for building css style strings.
    /// </summary>
    internal class CssStyleUtility
    {
        #region Public Fields

        public static readonly string Label_ForeColor = "color";
        public static readonly string Label_BackColor = "background";
        public static readonly string Label_FontFamily = "font-family";
        public static readonly string Label_FontSize = "font-size";
        public static readonly string Label_FontWeight = "font-weight";
        public static readonly string Label_FontStyle = "font-style";
        public static readonly string Label_Padding = "padding";
        public static readonly string Label_Margin = "margin";
        public static readonly string Label_TextDecoration = "text-decoration";

        public static readonly string Padding_0000 = "padding: 0px 0px 0px 0px;";
        public static readonly string Padding_0001 = "padding: 0px 0px 0px 1px;";
        public static readonly string Padding_0002 = "padding: 0px 0px 0px 2px;";
        public static readonly string Margin_0000 = "margin: 0px 0px 0px 0px;";
        public static readonly string TextDecoration_None = "text-decoration: none;";
        public static readonly string TextDecoration_Underline = "text-decoration: underline;";

        #endregion

        #region Public Methods

        /// <summary>
        /// Joins the items with single spaces inside braces placed right after the selector; for
        /// example (".a", "color: red;", "margin: 0px;") gives ".a{color: red; margin: 0px;}", and
        /// no items give ".a{}".
        /// </summary>
        public static string GetStyleString(string styleName, params string[] styleItems)
        {
            return styleName + "{" + string.Join(" ", styleItems) + "}";
        }

        /// <summary>
        /// For example ("color", "red") gives "color: red;".
        /// </summary>
        public static string GetItemString(string label, string value)
        {
            return label + ": " + value + ";";
        }

        #endregion
    }
}
