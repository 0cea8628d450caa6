/*
 * Holds one chain entry: symbols, underlying, expiration as yyyyMMdd text with a minute offset
 * from UTC, put and call flags, strike, and month and year parts. Compare orders entries by
 * symbol, year, month and strike, with puts before calls. The expiration is also exposed as a date
 * and as an end-of-day UTC time, which the filter and the auto-refresh timer read.
 */
using System;
using System.Text;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	public partial class ESignalChainItemInternal {
		
		private string mySymbol;
		private string myOptionSymbol;
		private string myUnderlying;
		private string myONNProduct;
		private string myExpirationDateString;
		private string myExchangeCodes;
		private bool myIsPut;
		private bool myIsCall;
		private double myStrikePrice;
		private int myYear;
		private int myMonth;
		private char myMonthChar;
		private string myMY;
		private int myStrikeInt;
		private int myMinutesFromUtc;
		
		
		/// <summary>
		/// Copies every field; the strings are shared, which is harmless because strings are
		/// immutable.
		/// </summary>
		public ESignalChainItemInternal(ESignalChainItemInternal other)
		{
				mySymbol = other.mySymbol;
				myOptionSymbol = other.myOptionSymbol;
				myUnderlying = other.myUnderlying;
				myONNProduct = other.myONNProduct;
				myExpirationDateString = other.myExpirationDateString;
				myExchangeCodes = other.myExchangeCodes;
				myIsPut = other.myIsPut;
				myIsCall = other.myIsCall;
				myStrikePrice = other.myStrikePrice;
				myYear = other.myYear;
				myMonth = other.myMonth;
				myMonthChar = other.myMonthChar;
				myMY = other.myMY;
				myStrikeInt = other.myStrikeInt;
				myMinutesFromUtc = other.myMinutesFromUtc;
		}
		public string Symbol { get { return mySymbol; } }
		public string OptionSymbol { get { return myOptionSymbol; } }
		public string Underlying { get { return myUnderlying; } }
		public string ONNProduct { get { return myONNProduct; } }
		public string ExpirationDateString { get { return myExpirationDateString; } }
		/// <summary>
		/// Only the length is checked, so eight characters that are not a valid date still count as
		/// defined while ExpirationDate returns Undefined.
		/// </summary>
		public bool IsExpirationDateDefined { get {
			string dateString = myExpirationDateString;
			if (dateString == null)
				return false;
			return dateString.Length == 8;
		}}
		public string ExchangeCodes { get { return myExchangeCodes; } }
		public bool IsPut { get { return myIsPut; } }
		public bool IsCall { get { return myIsCall; } }
		public double StrikePrice { get { return myStrikePrice; } }
		public int Year { get { return myYear; } }
		public int Month { get { return myMonth; } }
		public char MonthChar { get { return myMonthChar; } }
		public string MY { get { return myMY; } }
		public int StrikeInt { get { return myStrikeInt; } }
		public int MinutesFromUtc { get { return myMinutesFromUtc; } }
		
		public string GetFormattedRec()
		{
			return formatRec();
		}
		
		public bool IsValidOption()
		{
			// The expiration counts as valid whenever its text is non-null, a looser test than
			// IsExpirationDateDefined; the underlying must be non-empty.
			return !double.IsNaN(myStrikePrice) && Math.Abs(myStrikeInt) <= 1e20 && isOptionExpirationDateValid() && isOptionUnderlyingValid();
		}
		
		public static string GetFormattedCaption()
		{
			return formatCaption();
		}
		
		/// <summary>
		/// string.Compare uses the current culture. When the call flags differ a call sorts after a
		/// put: call against put returns 1 and put against call returns -1. An item with neither
		/// flag set sorts as a put.
		/// </summary>
		public static int Compare(ESignalChainItemInternal item1, ESignalChainItemInternal item2)
		{
			int cmp = 0;
			string s2 = item2.mySymbol;
			cmp = string.Compare(item1.mySymbol, s2);
			if (cmp != 0)
				return cmp;
			cmp = item1.myYear - item2.myYear;
			if (cmp != 0)
				return cmp;
			cmp = item1.myMonth - item2.myMonth;
			if (cmp != 0)
				return cmp;
			cmp = item1.myStrikeInt - item2.myStrikeInt;
			if (cmp != 0)
				return cmp;
			bool b1 = item1.myIsCall;
			bool b2 = item2.myIsCall;
			if (b1 != b2) // not equal, CALL and PUT to the end
			{
				int ret = 1;
				if (!b1)
					ret = -ret;
				return ret;
			}
			return 0;
		}
		
		/// <summary>
		/// The month character is the first character of the segmenter's MonthChar, or '\0' when
		/// that is missing. int.Parse throws FormatException on a non-numeric strike.
		/// </summary>
		private unsafe void extractMYS(string name, int* year, int* month, char* monthChar, int* strikeInt)
		{
			ESSSymbolSegmenter product = new ESSSymbolSegmenter(name);
			char n;
			if (product.MonthChar != null && product.MonthChar.Length > 0)
				n = product.MonthChar[0];
			else
				n = '\0';
			int m;
			if (product.StrikeInt != null)
				m = int.Parse(product.StrikeInt);
			else
				m = 0;
			*year = product.ExpYear;
			*month = product.ExpMonth;
			*monthChar = n;
			*strikeInt = m;
		}
		
		/// <summary>
		/// Column widths 14, 10, 10, 10 and 20 match formatRec, so the caption lines up with the
		/// records.
		/// </summary>
		private static string formatCaption()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(formatStr("Symbol", 14));
			sb.Append(formatStr("Under", 10));
			sb.Append(formatStr("ONNProd", 10));
			sb.Append(formatStr("Exp", 10));
			sb.Append(formatStr("ExCodes", 20));
			return sb.ToString();
		}
		
		private string formatRec()
		{
			StringBuilder sb = new StringBuilder();
			string xname = myOptionSymbol;
			sb.Append(formatStr(xname, 14));
			xname = myUnderlying;
			sb.Append(formatStr(xname, 10));
			xname = myONNProduct;
			sb.Append(formatStr(xname, 10));
			xname = myExpirationDateString;
			sb.Append(formatStr(xname, 10));
			xname = myExchangeCodes;
			sb.Append(formatStr(xname, 20));
			return sb.ToString();
		}
		
		/// <summary>
		/// Null prints as "&lt;null&gt;", longer text is cut to the width and shorter text is
		/// right-aligned; for example, "ABC" at width 5 gives "  ABC".
		/// </summary>
		private static string formatStr(string s, int length)
		{
			if (s == null) {
				s = "<null>";
			}
			int l = s.Length;
			if (l == length)
				return s;
			if (l > length)
				return s.Substring(0, length);
			return s.PadLeft(length);
		}
		
		private bool isOptionExpirationDateValid()
		{
			if (myExpirationDateString != null)
				return true;
			return false;
		}
		
		private bool isOptionUnderlyingValid()
		{
			return !string.IsNullOrEmpty(myUnderlying);
		}

		/// <summary>
		/// The eight-character expiration date (yyyyMMdd); undefined when it is not given.
		/// </summary>
		public DalleZo.Utility.Date ExpirationDate
		{
			get
			{
				DateTime d;
				if (IsExpirationDateDefined && DateTime.TryParseExact(myExpirationDateString, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d))
					return DalleZo.Utility.Date.From(d);
				return DalleZo.Utility.Date.Undefined;
			}
		}

		/// <summary>
		/// The end of the expiration day at the exchange, as UTC time.
		/// </summary>
		public DateTime ExpirationUtcTime
		{
			// For example, with myMinutesFromUtc of -300 the result is 05:00 on the day after the
			// expiration date.
			get { return ExpirationDate.ToDateTime().AddDays(1).AddMinutes(-myMinutesFromUtc); }
		}

		private bool isOptionStrikeValid()
		{
			if (double.IsNaN(myStrikePrice))
				return false;
			if (Math.Abs(myStrikeInt) > 1e20)
				return false;
			return true;
		}
	}
}
