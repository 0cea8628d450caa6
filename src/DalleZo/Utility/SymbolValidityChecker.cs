/*
 * Checks and quotes symbol names. SymbolNameEncoder wraps a name in single quotes, which lets it
 * contain the characters in Special (space, arithmetic operators, brackets, dot, parentheses,
 * comma and pipe), and strips them again. The checker classes answer two questions: whether a
 * string is a complete symbol, and whether it could still be the start of one. Generic and
 * GenericWithAnalytics scan characters and treat quoted spans as opaque. Encoding strips quotes
 * before delegating, and AnyOf and AllOf combine other checkers. CreateFrom uses the factory's
 * checker or falls back to Generic.
 */
using System;
using System.Text;
using System.Globalization;

namespace DalleZo.Utility {
    public class SymbolValidityCheckerUtility {

        /// <summary>
        /// A null factory yields the Generic checker.
        /// </summary>
        [SC.ParametersChecked]
        public static SymbolValidityChecker CreateFrom(SymbolValidityCheckerFactory svcf) {
            if (svcf == null)
                return new SymbolValidityChecker_Generic();
            else
                return svcf.GetSymbolValidityChecker();
        }
    }

    /// <summary>
    /// Rejects every string, both as a complete symbol and as a beginning.
    /// </summary>
    public class SymbolValidityChecker_None: SymbolValidityChecker {

        [SC.ParametersChecked]
        public bool IsValidSymbol(string s) {
            return false;
        }

        [SC.ParametersChecked]
        public bool IsValidSymbolBeginning(string s) {
            return false;
        }
    }

    public class SymbolNameEncoder
    {
        /// <summary>
        /// Outside quotes, any of these characters ends a symbol in CutSymbolName and makes it
        /// invalid in the checkers; inside a name they make ShouldEncode true.
        /// </summary>
        public static readonly string Special       = " +-*/[].(),|";
        /// <summary>
        /// A name containing a single quote makes CanEncode false, so the encoder never wraps it.
        /// </summary>
        public static readonly char[] NotAllowed    = "\'".ToCharArray();
        static readonly char[] SpecialCA            = Special.ToCharArray();

        public static bool IsEncoded(string encodedSymbolName)
        {
            Param.NotNull(encodedSymbolName);
            // Needs at least two characters, so a lone "'" is not treated as encoded; "'A B'" is.
            return encodedSymbolName.Length > 1 &&
                encodedSymbolName.StartsWith("'") && encodedSymbolName.EndsWith("'");
        }

        public static bool IsEncodedBeginning(string encodedSymbolNamePart)
        {
            Param.NotNull(encodedSymbolNamePart);
            // Only a leading quote is needed, so a partly typed "'EUR/" counts.
            return encodedSymbolNamePart.Length >= 1 &&
                encodedSymbolNamePart.StartsWith("'");
        }

        public static bool ShouldEncode(string originalSymbolName)
        {
            Param.NotNull(originalSymbolName);
            return (originalSymbolName.IndexOfAny(SpecialCA) >= 0);
        }

        public static bool CanEncode(string originalSymbolName)
        {
            Param.NotNull(originalSymbolName);
            return (originalSymbolName.IndexOfAny(NotAllowed) < 0);
        }

        public static string Decode(string encodedSymbolName)
        {
            Param.NotNull(encodedSymbolName);
            // Strips exactly one pair of outer quotes, e.g. "'A B'" becomes "A B"; unquoted input
            // is returned unchanged.
            return IsEncoded(encodedSymbolName) ? encodedSymbolName.Substring(1, encodedSymbolName.Length - 2) : encodedSymbolName;
        }

        public static string DecodePart(string encodedSymbolNamePart)
        {
            Param.NotNull(encodedSymbolNamePart);
            // Also handles an unterminated quote: "'EUR/" becomes "EUR/" and "'" becomes "".
            if (encodedSymbolNamePart.Length > 0 && encodedSymbolNamePart.StartsWith("'"))
            {
                return (encodedSymbolNamePart.Length > 1 && encodedSymbolNamePart.EndsWith("'")) ?
                    encodedSymbolNamePart.Substring(1, encodedSymbolNamePart.Length - 2) :
                    encodedSymbolNamePart.Substring(1);
            } 
            else 
                return encodedSymbolNamePart;
        }

        public static string Encode(string originalSymbolName)
        {
            Param.NotNull(originalSymbolName);
            // Quotes even names without special characters, e.g. "ABC" becomes "'ABC'", unless the
            // name is already quoted or contains a quote.
            return Encode_Internal(originalSymbolName, true);
        }

        public static string Normalize(string originalSymbolName)
        {
            Param.NotNull(originalSymbolName);
            // Uppercases with the invariant culture, strips any quotes, then quotes again only if
            // special characters remain: "'abc'" becomes "ABC" and "eur/usd" becomes "'EUR/USD'".
            string upper = originalSymbolName.ToUpper(CultureInfo.InvariantCulture);
            string decoded = Decode(upper);
            return Encode_Internal(decoded, false);
        }

        static string Encode_Internal(string symbolName, bool encodeAlways)
        {
            Param.NotNull(symbolName);
            // All three conditions must hold; otherwise the input is returned as it is.
            bool needEncode = !IsEncoded(symbolName) && 
                CanEncode(symbolName) && 
                (encodeAlways || ShouldEncode(symbolName));

            if (!needEncode)
                return symbolName;
            return "'" + symbolName + "'";
        }

        public static string CutSymbolName(string startsWithSymbolName)
        {
            Param.NotNull(startsWithSymbolName);

            // Copies characters until the first special character outside quotes. Quotes toggle
            // the state and are kept, e.g. "'EUR/USD'+X" gives "'EUR/USD'" and "AB CD" gives "AB".
            StringBuilder sb = new StringBuilder();
            bool inSingleQuotes = false;
            foreach (char ch in startsWithSymbolName.ToCharArray())
            {
                if (ch == '\'')
                {
                    inSingleQuotes = !inSingleQuotes;
                    sb.Append(ch);
                }
                else
                if (inSingleQuotes)
                    sb.Append(ch);
                else
                {
                    if (Special.IndexOf(ch) >= 0)
                        break;
                    else
                        sb.Append(ch);
                }
            }

            // The loop only breaks outside quotes, so still being inside quotes here means the
            // input ran out with a quote left open.
            if (inSingleQuotes)
                // The start name is not valid symbol
                return null;

            return sb.ToString();
        }

        public static bool IsSymbolName(string s)
        {
            Param.NotNull(s);
            // Uses only the Generic rules, with no factory involved.
            SymbolValidityChecker svc = new SymbolValidityChecker_Generic();
            return svc.IsValidSymbol(s);
        }
    }

    /// <summary>
    /// Wraps another checker so that a quoted name is judged by its unquoted content.
    /// </summary>
    public class SymbolValidityChecker_Encoding: SymbolValidityChecker {
        SymbolValidityChecker myInner;

        public SymbolValidityChecker_Encoding(SymbolValidityChecker inner) {
            myInner = inner;
        }

        public bool IsValidSymbol(string s) {
            Param.NotNull(s);
            return SymbolNameEncoder.IsEncoded(s) ?
                myInner.IsValidSymbol(SymbolNameEncoder.Decode(s)) :
                myInner.IsValidSymbol(s);
        }

        public bool IsValidSymbolBeginning(string s) {
            Param.NotNull(s);
            // A fully quoted string must be a complete valid symbol. A string with only an opening
            // quote has that quote removed and is checked as a beginning. Anything else goes to
            // the inner checker unchanged.
            return SymbolNameEncoder.IsEncoded(s) ?
                myInner.IsValidSymbol(SymbolNameEncoder.Decode(s)) :
                (SymbolNameEncoder.IsEncodedBeginning(s) ?
                   myInner.IsValidSymbolBeginning(SymbolNameEncoder.DecodePart(s)) :
                   myInner.IsValidSymbolBeginning(s));
        }
    }

    public class SymbolValidityChecker_Generic: SymbolValidityChecker {
        // bool single quotes used not to make space within strings enclosed in 
        // single quotes as singe quotes is used for leveraged FX '(EUR/USD)'

        public bool IsValidSymbol(string s) {
            Param.NotNull(s);

            bool isValidSymbol, isValidSymbolBeginning;
            TestValidity(s, out isValidSymbol, out isValidSymbolBeginning);
            return isValidSymbol;
        }

        public bool IsValidSymbolBeginning(string s) {
            Param.NotNull(s);

            bool isValidSymbol, isValidSymbolBeginning;
            TestValidity(s, out isValidSymbol, out isValidSymbolBeginning);
            return isValidSymbolBeginning;
        }

        /// <summary>
        /// Digits and most punctuation cannot start a symbol; a quote can, to open a quoted name.
        /// </summary>
        private static bool IsValidFirstChar(char ch) {
            return 
                Char.IsLetter(ch) || 
                ("@%$~").IndexOf(ch) >= 0 ||
                ch == '\'';
        }

        /// <summary>
        /// An empty string is not a symbol but may still begin one, and strings over 64 characters
        /// are neither. Otherwise a special character outside quotes rejects both, and the string
        /// is a complete symbol only if its quotes are balanced. E.g. "'EUR/USD'" is valid, "'EUR/"
        /// is only a valid beginning, and "A+B" is neither.
        /// </summary>
        static void TestValidity(string s, 
            out bool isValidSymbol, out bool isValidSymbolBeginning) {

            if (s == null) {
                isValidSymbol = false;
                isValidSymbolBeginning = false;
            } else 
            if (s.Length == 0) {
                isValidSymbol = false;
                isValidSymbolBeginning = true;
            } else 
            if (s.Length > 64) {
                isValidSymbol = false;
                isValidSymbolBeginning = false;
            } else
            if (!IsValidFirstChar(s[0])) {
                isValidSymbol = false;
                isValidSymbolBeginning = false;
            } else {
                bool inSingleQuotes = false;

                foreach(char ch in s.ToCharArray()) {
                    if (ch == '\'')
                        inSingleQuotes = !inSingleQuotes;
                    else
                    if (!inSingleQuotes && SymbolNameEncoder.Special.IndexOf(ch) >= 0) {
                        isValidSymbol          = false;
                        isValidSymbolBeginning = false;
                        return;
                    }
                }

                isValidSymbol          = !inSingleQuotes;
                isValidSymbolBeginning = true;
            }
        }
    }

    /// <summary>
    /// Follows the Generic rules, but with no 64-character limit, no '~' as a first character, and
    /// one bracketed suffix allowed outside quotes.
    /// </summary>
    public class SymbolValidityChecker_GenericWithAnalytics: SymbolValidityChecker {

        public bool IsValidSymbol(string s) {
            Param.NotNull(s);

            bool isValidSymbol, isValidSymbolBeginning;
            TestValidity(s, out isValidSymbol, out isValidSymbolBeginning);
            return isValidSymbol;
        }

        public bool IsValidSymbolBeginning(string s) {
            Param.NotNull(s);

            bool isValidSymbol, isValidSymbolBeginning;
            TestValidity(s, out isValidSymbol, out isValidSymbolBeginning);
            return isValidSymbolBeginning;
        }

        private static bool IsValidFirstChar(char ch) {
            return 
                Char.IsLetter(ch) || 
                ("@%$").IndexOf(ch) >= 0 ||
                ch == '\'';
        }

        /// <summary>
        /// E.g. "IBM[MA]" is valid, "IBM[MA" is only a valid beginning, and "IBM[MA]X", "A]" and
        /// "A[[" are neither. Special characters other than the brackets are still rejected inside
        /// the brackets.
        /// </summary>
        static void TestValidity(string s, 
            out bool isValidSymbol, out bool isValidSymbolBeginning) {

            if (s == null) {
                isValidSymbol = false;
                isValidSymbolBeginning = false;
            } else 
            if (s.Length == 0) {
                isValidSymbol = false;
                isValidSymbolBeginning = true;
            } else 
            if (!IsValidFirstChar(s[0])) {
                isValidSymbol = false;
                isValidSymbolBeginning = false;
            } else {
                bool inSingleQuotes   = false;
                bool inAnalytics      = false;
                bool analyticsClosing = false;

                foreach(char ch in s.ToCharArray()) {
                    // Set once ']' is seen, so any later character, even a quote, rejects the
                    // string: the bracketed part must come last.
                    if (analyticsClosing) {
                        isValidSymbol          = false;
                        isValidSymbolBeginning = false;
                        return;
                    } else
                    if (ch == '\'')
                        inSingleQuotes = !inSingleQuotes;
                    else
                    if (!inSingleQuotes) {
                        if (ch == '[') {
                            if (inAnalytics) {
                                isValidSymbol = false;
                                isValidSymbolBeginning = false;
                                return;
                            }
                            inAnalytics = true;
                        } else
                        if (ch == ']') {
                            if (!inAnalytics) {
                                isValidSymbol = false;
                                isValidSymbolBeginning = false;
                                return;
                            }
                            inAnalytics      = false;
                            analyticsClosing = true;
                        } else
                        if (SymbolNameEncoder.Special.IndexOf(ch) >= 0) {
                            isValidSymbol          = false;
                            isValidSymbolBeginning = false;
                            return;
                        }
                    }
                }

                isValidSymbol          = !inSingleQuotes && !inAnalytics;
                isValidSymbolBeginning = true;
            }
        }
    }

    /// <summary>
    /// Accepts as soon as one underlying checker accepts; an empty array rejects everything.
    /// </summary>
    public class SymbolValidityChecker_AnyOf: SymbolValidityChecker {
        SymbolValidityChecker[] myUnderlyingCheckers;

        public SymbolValidityChecker_AnyOf(SymbolValidityChecker[] underlyingCheckers) {
            myUnderlyingCheckers = underlyingCheckers;
        }

        public bool IsValidSymbol(string s) {
            Param.NotNull(s);

            foreach (SymbolValidityChecker svc in myUnderlyingCheckers)
                if (svc.IsValidSymbol(s))
                    return true;

            return false;
        }

        public bool IsValidSymbolBeginning(string s) {
            Param.NotNull(s);

            foreach (SymbolValidityChecker svc in myUnderlyingCheckers)
                if (svc.IsValidSymbolBeginning(s))
                    return true;

            return false;
        }
    }

    public class SymbolValidityChecker_AllOf: SymbolValidityChecker {
        SymbolValidityChecker[] myUnderlyingCheckers;

        /// <summary>
        /// With params, callers list the checkers directly; an empty list accepts everything.
        /// </summary>
        public SymbolValidityChecker_AllOf(
            params SymbolValidityChecker[] underlyingCheckers) {

            myUnderlyingCheckers = underlyingCheckers;
        }

        public bool IsValidSymbol(string s) {
            Param.NotNull(s);

            foreach (SymbolValidityChecker svc in myUnderlyingCheckers)
                if (!svc.IsValidSymbol(s))
                    return false;

            return true;
        }

        public bool IsValidSymbolBeginning(string s) {
            Param.NotNull(s);

            foreach (SymbolValidityChecker svc in myUnderlyingCheckers)
                if (!svc.IsValidSymbolBeginning(s))
                    return false;

            return true;
        }
    }
}
