/*
 * Splits a symbol string into a root, month letter, year digits, call/put letter with strike
 * digits, and a dash-prefixed exchange code, reading left to right with a Parser. Parsing stops at
 * the first segment that does not fit. Fields for later segments stay null, and the unread text
 * goes to Remaining. The computed properties turn the month letter and year digits into calendar
 * numbers. The static helpers build a segmenter for each string so that symbols can be compared,
 * matched or reduced to their root.
 */
using System;

using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	class ESSSymbolSegmenter
	{
		private string myRoot;
		private string myMonthChar;
		private string myYearChar;
		private string myCallPutChar;
		private string myStrikeInt;
		private string myExchangeCode;
		private string myRemaining;

		/// <summary>
		/// The letter order fixes the month number: index plus one, so F is 1 and Z is 12. ExpMonth
		/// repeats this string, so both must change together.
		/// </summary>
		private static CharacterSet ourMonthCodes;
		private static CharacterSet ourPutCall;
		private static LiteralSet ourRootExtLitSet;


		static ESSSymbolSegmenter()
		{
			ourMonthCodes = new CharacterSet("FGHJKMNQUVXZ");
			ourPutCall = new CharacterSet("PC");
			ourRootExtLitSet = new LiteralSet(false);
			ourRootExtLitSet.Add("A0");
		}


		public ESSSymbolSegmenter(string sym)
		{
			myRoot = null;
			myMonthChar = null;
			myYearChar = null;
			myCallPutChar = null;
			myStrikeInt = null;
			myExchangeCode = null;
			myRemaining = null;

			// Symbols ending in -ICE, -SGX or -EEX, in any case, carry the year digits before the
			// month letter, and the branch at the month/year step follows that.
			bool insv = sym.Length > 4 && (sym.ToUpper().EndsWith("-ICE") || sym.ToUpper().EndsWith("-SGX") || sym.ToUpper().EndsWith("-EEX"));

			Parser p = new Parser(sym);

			// A null result means there is no space. The whole text is then the root, and every
			// other field stays null.
			myRoot = p.GetUpToDelimiter(' ', false);
			if (myRoot == null)
			{
				myRoot = p.GetRemainingContent(false);
				return;
			}

			// An "A0" literal right after the space is treated as part of the root and rejoined
			// with a single space.
			if (p.IsNextLiteralFromSet(ourRootExtLitSet, false))
			{
				string ext = p.GetLiteralFromSet(ourRootExtLitSet, false);
				myRoot = myRoot + " " + ext;
			}

			if (!insv)
			{
				if (! p.IsNextCharFromSet(ourMonthCodes, false))
				{
					myRemaining = p.GetRemainingContent(false);
					return;
				}
				myMonthChar = p.GetLiteral(1,false);

				if (!p.IsNextDigit(false))
				{
					myRemaining = p.GetRemainingContent(false);
					return;
				}
				myYearChar = p.GetNumToken(false);
			}
			else
			{
				if (!p.IsNextDigit(false))
				{
					myRemaining = p.GetRemainingContent(false);
					return;
				}
				myYearChar = p.GetNumToken(false);
				
				if (! p.IsNextCharFromSet(ourMonthCodes, false))
				{
					myRemaining = p.GetRemainingContent(false);
					return;
				}
				myMonthChar = p.GetLiteral(1,false);
			}

			// The call/put letter is optional. When it is present, the digits that follow it are
			// taken as the strike.
			if (p.IsNextCharFromSet(ourPutCall, false))
			{
				myCallPutChar = p.GetLiteral(1, false);
				myStrikeInt = p.GetNumToken(false);
			}

			// This runs even when no call/put letter was found. The parser position is restored if
			// no exchange token follows the dash.
			myExchangeCode = GetExchangeCode(p);

			myRemaining = p.GetRemainingContent(false);
		}


		/// <summary>
		/// The exchange code is appended with a dash, so root "AB" with code "XY" gives "AB-XY".
		/// Comparisons and matches therefore treat the same root on different exchanges as
		/// different.
		/// </summary>
		public string Root
		{
			get
			{
				if (myRoot == null) return null;
				if (myExchangeCode == null) return myRoot;
				return myRoot + "-" + myExchangeCode;
			}
		}
		public string MonthChar
		{
			get { return myMonthChar; }
		}
		public string YearChar
		{
			get { return myYearChar; }
		}
		public string CallPutChar
		{
			get { return myCallPutChar; }
		}
		public string StrikeInt
		{
			get { return myStrikeInt; }
		}
		public string ExchangeCode
		{
			get { return myExchangeCode; }
		}
		public string Remaining
		{
			get { return myRemaining; }
		}

 
		// Dynamic properties:
		public int ExpYear // Exp Year as int 2005 2015 2011 etc
		{
			get 
			{
				// ExpYear is -1 when no year digits were parsed. CompareSymbolNames and IsExpired
				// rely on that value.
				if (myYearChar == null)
					return -1;

				if (myYearChar.Length == 4)
					return Int32.Parse(myYearChar);

				// A one-digit year is read within the current decade, or the next one if it is already
				// past. In 2024, "5" gives 2025 and "3" gives 2033. Only the last digit of the
				// year is used as the pivot.
				DateTime t = DateTime.UtcNow;
				int y = t.Year;
				int yTail = y%10;
				int yPref = y-yTail;

				int f = Int32.Parse(myYearChar);
				// A two-digit year is read within the current century.
				if (myYearChar.Length == 2) return y - y%100 + f;
				// Year text of any length other than two or four falls through to this decade
				// rule.
				int yFut = (f >= yTail) ? f : f+10;

				return yPref+yFut;
			}
		}

		public int ExpMonth // 1-12; Jan ... Dec
		{
			get
			{
				// ExpMonth is -1 when there is no month letter or when the letter is not one of
				// the twelve codes.
				if (myMonthChar == null || myMonthChar.Length == 0) return -1;

				int idx = "FGHJKMNQUVXZ".IndexOf(myMonthChar);
				if (idx < 0) return -1;


				return idx+1;
			}
		}


		/// <summary>
		/// True when the symbol has this symbol's root and, where this symbol gives them, its
		/// expiration month and year and its call or put letter.
		/// </summary>
		public bool IsMatch(string symbol, int month, int year)
		{
			// Only the root and the call/put letter are taken from the parsed symbol. The month
			// and year tests compare this instance's own values with the month and year arguments,
			// and each test is skipped when this instance lacks that field.
			ESSSymbolSegmenter other = new ESSSymbolSegmenter(symbol);
			if (other.Root != Root) return false;
			if (myMonthChar != null && ExpMonth != month) return false;
			if (myYearChar != null && ExpYear != year) return false;
			if (myCallPutChar != null && other.CallPutChar != myCallPutChar) return false;
			return true;
		}

		public bool IsExpired
		 {
			get
			{
				DateTime now = DateTime.UtcNow;
				int thisYear = now.Year;
				int expYear = this.ExpYear;
				// A symbol with no year has ExpYear -1, so it falls into the later-year branch and
				// counts as expired.
				if (thisYear < expYear) return false;
				if (thisYear > expYear) return true;

				// now.Month and this.ExpMonth must belong to the same year
				int thisMonth = DateTime.UtcNow.Month;
				int expMonth = this.ExpMonth;

				return (thisMonth > expMonth);
			}
		}


		// 0 if s1 == s2; positive if s1 > s2; negative if s1 < s2
		public static int CompareSymbolNames(string s1, string s2)
		{
			// Ordering is by root, numeric year, month letter (alphabetical order matches calendar
			// order here), strike text, call/put letter, and finally the whole string. The strike
			// is compared as text, so "95" sorts after "100". A missing segment sorts before a
			// present one.
			ESSSymbolSegmenter f1 = new ESSSymbolSegmenter(s1);
			ESSSymbolSegmenter f2 = new ESSSymbolSegmenter(s2);

			int c;
			c = SafeCompareSegment(f1.Root, f2.Root);
			if (c != 0) return c;

			c = f1.ExpYear - f2.ExpYear;
			if (c != 0) return c;

			c = SafeCompareSegment(f1.MonthChar, f2.MonthChar);
			if (c != 0) return c;


			c = SafeCompareSegment(f1.StrikeInt, f2.StrikeInt);
			if (c != 0) return c;

			c = SafeCompareSegment(f1.CallPutChar, f2.CallPutChar);
			if (c != 0) return c;

            return String.Compare(s1, s2);
		}


		public static string ExtractRoot(string sym)
		{
			ESSSymbolSegmenter seg = new ESSSymbolSegmenter(sym);
			
			return seg.Root;
		}


		private static string GetExchangeCode(Parser p)
		{
			// The token after '-' becomes the code. Otherwise the position is rewound so Remaining
			// still holds the unread text.
			if (p.IsEOS()) return null;
			int curPos = p.GetPos();

			//spvix-es-zpa08
			if (p.SkipChar('-', false, false))
			{
				string tsUpper = p.GetCSymToken( false );
				if (tsUpper != null) return tsUpper;
			}

			p.SetPos(curPos);
			return null;
		}


		#region Safe comparison stuff

		/// <summary>
		/// Null sorts before any string, and two nulls are equal.
		/// </summary>
		private static int SafeCompareSegment(string s1, string s2)
		{
			if (s1 == null && s2 == null) return 0;
			if (s1 == null) return -1;
			if (s2 == null) return 1;

			return s1.CompareTo(s2);
		}
		
		#endregion
	}
}
