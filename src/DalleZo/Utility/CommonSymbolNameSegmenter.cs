using System;

namespace DalleZo.Utility
{
    /// <summary>
    /// Splits futures and option symbol names of the common form
    /// "ROOT MY[Y...][C|P STRIKE][-EXCHANGE][=SESSION]", e.g. "NG F3P3700" or "ZN U6-CBT": the
    /// root, one month code letter (F G H J K M N Q U V X Z for January to December), the year
    /// digits, then for an option C or P and the strike. The FS kit's names have no space
    /// ("CLH27", "CLM27C60"): there the root runs up to the first month code that a digit follows.
    /// </summary>
    public class CommonSymbolNameSegmenter
    {
        private const string MonthCodes = "FGHJKMNQUVXZ";

        private static readonly CharacterSet ourMonthCodes = new CharacterSet(MonthCodes);
        private static readonly CharacterSet ourCallPut = new CharacterSet("CP");

        private CommonSymbolNameSegmenter()
        {
        }

        /// <summary>
        /// Returns false, with null texts and -1 numbers, when the name has no root, month and
        /// year. root holds the exchange ("ZN-CBT"), bareRoot doesn't ("ZN"); callOrPut and
        /// strikeIntStr are null for a future; yearInt is the full year: a one-digit year is the
        /// first year ending in that digit from this year on, a two-digit year is in 2000-2099.
        /// </summary>
        public static bool ProcessSymbolName(string symbolName, out string root, out string bareRoot, out string callOrPut, out string strikeIntStr, out string monthString, out string yearString, out int monthInt, out int yearInt)
        {
            root = bareRoot = callOrPut = strikeIntStr = monthString = yearString = null;
            monthInt = yearInt = -1;
            if (symbolName == null)
                return false;

            string name = symbolName.Trim();
            Parser p = new Parser(name);
            string bare = p.GetUpToDelimiter(' ', false);
            for (int i = 1; bare == null && i + 1 < name.Length; i++)
            {
                if (MonthCodes.IndexOf(name[i]) >= 0 && Char.IsDigit(name[i + 1]))
                {
                    bare = name.Substring(0, i);
                    p.SetPos(i);
                }
            }
            if (bare == null || bare.Length == 0 || !p.IsNextCharFromSet(ourMonthCodes, false))
                return false;
            string month = p.GetLiteral(1, false);
            string year = p.GetNumToken(false);
            if (year == null || year.IndexOf('.') >= 0 || year.Length == 3 || year.Length > 4)
                return false;

            if (p.IsNextCharFromSet(ourCallPut, false))
            {
                int pos = p.GetPos();
                string cp = p.GetLiteral(1, false);
                string strike = p.GetNumToken(false);
                if (strike != null)
                {
                    callOrPut = cp;
                    strikeIntStr = strike;
                }
                else
                    p.SetPos(pos);
            }

            string exchange = null;
            if (p.SkipChar('-'))
                exchange = p.GetCSymToken(false);

            bareRoot = bare;
            root = (exchange != null) ? bare + "-" + exchange : bare;
            monthString = month;
            yearString = year;
            monthInt = MonthCodes.IndexOf(month[0]) + 1;
            yearInt = FullYear(year);
            return true;
        }

        private static int FullYear(string year)
        {
            int y = Int32.Parse(year);
            if (year.Length == 4)
                return y;
            if (year.Length == 2)
                return 2000 + y;
            int now = DateTime.Now.Year;
            int decade = now - now % 10;
            return (decade + y >= now) ? decade + y : decade + 10 + y;
        }
    }
}
