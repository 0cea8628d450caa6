/*
 * Checks symbol text with regular expressions. A symbol has an optional % or @ prefix, a letter,
 * then letters, digits, ";", "!" or "_", and an optional bracketed suffix. An empty string fails
 * both checks.
 */
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;

using ETSF = DalleZo.Avalanche.Charts.Expressions.ExtendedFunction;

namespace DalleZo.Avalanche.Charts.Expressions {
    public class TestSymbolWithAnalyticsValidityChecker : SymbolValidityChecker {
        /// <summary>
        /// The empty alternative before % and @ makes the prefix optional, and the pattern
        /// must match the whole string.
        /// </summary>
        private const string regex = @"^(|%|@)[a-zA-Z]+[a-zA-Z0-9;!_]*(\[[^\]]*\])?$";
        /// <summary>
        /// The closing "]" is optional here, so "ab[x" is a valid beginning but not a valid symbol.
        /// </summary>
        private const string regexIncomplete = @"^(|%|@)[a-zA-Z]+[a-zA-Z0-9;!_]*(\[[^\]]*\]?)?$";

        public bool IsValidSymbol(string s) {
            return System.Text.RegularExpressions.Regex.IsMatch(s, regex);
        }


        public bool IsValidSymbolBeginning(string s) {
            // A bare prefix fails the pattern because it has no letter, so it is accepted here
            // instead.
            if (s == "%" || s == "@") return true;
            return System.Text.RegularExpressions.Regex.IsMatch(s, regexIncomplete);
        }
    }
}
