/*
 * Derives a symbol's root by trying rules in order: the NASD exchange, a futures suffix, the fund
 * types, then the first delimiter. The first rule that applies decides.
 */
using System;

namespace DalleZo.Avalanche.ESignalKitSuite
{
    //-----------------------------------------------
    internal class eSSymbolNameParser
    {
        //------------------------------------------------------------------------------
        public static string ExtractRoot(string symbol, string instrumentType, string exchangeCode)
        {
            // On NASD the root is at most the first four characters: "ABCDE" gives "ABCD", and
            // "AB" stays "AB".
            if (exchangeCode == "NASD")
            {
                return symbol.Substring(0, Math.Min(4, symbol.Length));
            }

            int idx;

            if (instrumentType == eSInstrumentType.Future.Code)
            {
                idx = symbol.Length;
                // Strips a letter followed by four digits when at least one character precedes
                // them, so "ABZ1234" gives "AB". A future that does not end this way falls through
                // to the later rules.
                if (idx > 5
                    && char.IsDigit(symbol[idx - 1])
                    && char.IsDigit(symbol[idx - 2])
                    && char.IsDigit(symbol[idx - 3])
                    && char.IsDigit(symbol[idx - 4])
                    && char.IsLetter(symbol[idx - 5]))
                {
                    return symbol.Substring(0, idx - 5);
                }
            }

            if (instrumentType == eSInstrumentType.MutualFund.Code || instrumentType == eSInstrumentType.MoneyFund.Code)
            {
                // Fund roots are the first two characters.
                return symbol.Substring(0, 2);
            }

            return ExtractUpToDelimiter(symbol, ' ', '-', '/', '.');
        }
        //------------------------------------------------------------------------------
        private static string ExtractUpToDelimiter(string symbol, params char[] delimiterList)
        {
            int idx = symbol.Length;
            foreach (char item in delimiterList)
            {
                // Keeps the smallest position found across all delimiters, so "AB.C-D" gives "AB".
                // With no delimiter present, the whole symbol is returned.
                int pos = symbol.IndexOf(item);
                if (pos >= 0 && pos < idx)
                    idx = pos;
            }
            return symbol.Substring(0, idx);
        }
        //------------------------------------------------------------------------------
    }
    //-----------------------------------------------
}
