/*
 * Parses a typed chain string into a root symbol, an optional exchange, an optional "=1" or "=2"
 * session suffix and an optional from-to number range. The constructor runs parseInput once and
 * stores whether it succeeded. After that, the properties and GetForwardSymbols only read the
 * fields it set. GetForwardSymbols turns the range into one symbol string per number. A range
 * bound of 0 means no range was given.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// This class parses the input for quantitative information.
	/// It's an automaton that has an internal cursor pointing to
	/// the input string, from which it extracts what information
	/// is of interest.
	/// </summary>
	class QChainInputParser : Parser
	{
		string myRoot;

		string myExchange;
		string mySession;

		// integers of 0 are used to mark undefined positions
		int myFrom, myTo;

        bool myIsSpreadCurve;
		bool myIsOK;

		public QChainInputParser(string str)
			:base(str)
		{
            // Parsing happens only here, so a failed parse leaves IsParsingOK false for the life
            // of the object.
            myIsOK = parseInput();
        }

        public bool IsParsingOK
        {
            get { return myIsOK; }
        }

        public bool IsSpreadCurve
        {
            get { return myIsSpreadCurve; }
        }

		public bool IsCountDefined
		{
			get
            {
                // A range is reported only when both bounds are non-zero. An input such as "ES
                // 0-5" therefore counts as having no range.
                return myIsOK && myFrom != 0 && myTo != 0;
            }
		}
		public int DefinedCount
        {
            get
            {
                // Example: from 3 and to 7 give 5. A reversed range such as 7-3 is clamped to 0
                // rather than going negative. The result does not check IsCountDefined.
                return Math.Max((myTo - myFrom) + 1, 0);
            }
        }

		public int DefinedFrom
        {
            get
            {
                return myFrom;
            }
        }
        public int DefinedTo
        {
            get
            {
                return myTo;
            }
        }

        public string DefinedRoot
        {
            get
            {
                // Example: root "ES", exchange "CME" and session "=1" give "ES-CME=1". Without
                // exchange and session the result is just "ES".
                return myRoot + (myExchange != null ? "-" + myExchange : "")
                              + (mySession != null ? mySession : "");
            }
        }

		private string[] GetForwardSymbols(int nFrom, int nTo)
		{
			// A reversed or empty range gives size 0, so the method returns an empty array.
			int size = Math.Max(nTo - nFrom + 1, 0);
			string[] str = new string[size];
			for(int i = 0;i < size;++i)
			{
				// Example: root "ES", nFrom 3, exchange "CME" and i 0 give "ES 3!-CME".
				string newStr = myRoot + " " + (i + nFrom).ToString() + "!";
				if (myExchange != null) newStr += "-" + myExchange;
				if (mySession != null) newStr += mySession;
				str[i] = newStr;
			}
			return str;
		}
        public string[] GetForwardSymbols(int count)
        {
            // Numbering starts at 1 here, whatever range was parsed from the input.
            return GetForwardSymbols(1, count);
        }
        public string[] GetForwardSymbols()
        {
            return GetForwardSymbols(myFrom, myTo);
        }

		// the following few methods parse the input backwards
		private bool skipBackDigits(bool skipBlanks)
		{
			if (!IsPrevDigit(skipBlanks)) return false;
			if (skipBlanks) SkipBackBlanks();
			while(!IsBOS() && IsPrevDigit()) SkipBackChar();
			return true;
		}
		private bool parseMidFromTo()
		{
			// The cursor must sit on the to-number, just after the dash. The code then steps back
			// over the dash and the from-digits, and reads both numbers going forward.
			if(!IsNextDigit(true)) return false;
			using(PositionKeeper pk = new PositionKeeper(this))
            {
				try
				{
					if (!SkipBackChar('-') ) return false;
					if (!skipBackDigits(true)) return false;
					myFrom = int.Parse(GetNumToken());
					SkipChar('-');
					myTo = int.Parse(GetNumToken());
					// KeepPosition is reached only when both numbers parsed. A failed check or an
					// overflowing int.Parse returns false instead.
					pk.KeepPosition();
					return true;
                }
				catch { return false; }
            }
		}
		private bool parseMidExcg()
		{
			if(!IsNextAlpha(true)) return false;
			myExchange = GetNameToken();
			return true;
		}

		//
		// main parsing workhorse, see grammar description at the end of the method
		//
		private bool parseInput()
		{
			LiteralSet sessions = new LiteralSet(new string[]{"=1", "=2"});

			SetPos(0);

            // new style spread instrument of form *Root 1-2
            SkipChar('*');

            // old style spread instrument of form Root*1-2
            myIsSpreadCurve = SkipChar('*', false, false);

            // A null result means no root ending in a dash was found. The whole remaining text is
            // then the root, and there is no range.
            string dirtyRoot = GetUpToDelimiter('-', true);
			if (dirtyRoot == null)
			{
				myRoot = GetRemainingContent(true).TrimEnd(null);
				// Example: "CL =2" gives session "=2" and root "CL".
				if (myRoot.EndsWith("=1") || myRoot.EndsWith("=2"))
				{
					mySession = myRoot.Substring(myRoot.Length - 2);
					myRoot = myRoot.Substring(0, myRoot.Length - 2).TrimEnd(null);
				}
				myExchange = null;
				myFrom = myTo = 0;
				return true;
			}
			// Root-EXCH form: after the exchange come an optional session, a number token, a dash
			// and the from-to pair, which must consume all input.
			if (parseMidExcg())
			{
				myRoot = dirtyRoot;
                if (IsEOS())
                {
                    myFrom = myTo = 0;
                    return true;
                }
                if (IsNextLiteralFromSet(sessions))
                {
                    mySession = GetLiteralFromSet(sessions);
                }
                if (!SkipNumToken()) return false;
                if (!SkipChar('-')) return false;
				if (!parseMidFromTo()) return false;
				return IsEOS();
            }
            // In the form without an exchange, the dash ends the root text. The from-number digits
            // were read into dirtyRoot too, so they are trimmed off. Example: "ES 1-5" gives root
            // "ES", from 1 and to 5.
            if (parseMidFromTo())
            {
                myRoot = dirtyRoot.TrimEnd(new char[] {'0','1','2','3','4','5','6','7','8','9'}).TrimEnd(null);
                if (myRoot.EndsWith("=1") || myRoot.EndsWith("=2"))
                {
                    mySession = myRoot.Substring(myRoot.Length - 2);
                    myRoot = myRoot.Substring(0, myRoot.Length - 2).TrimEnd(null);
                }
                return IsEOS();
			}
			return false;

/*
The input is inspected backwards, and this is the grammar:

input 		:=		[* /ROOT-(EXCH)(=SESS)[[/N1-N2] or [MONTH_CHAR/YEAR_DIGITS]]

*/
        }
    }
}
