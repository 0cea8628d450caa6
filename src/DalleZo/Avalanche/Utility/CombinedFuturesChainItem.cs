using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche;
using System.Collections.Specialized;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Utility {
	/// <summary>
	/// Represents a line of a futures chain where actual futures with the same
	/// year and month from different exchanges are combined
	/// </summary>
	public class CombinedFuturesChainItem {
		#region static
		/// <summary>
		/// One shared stateless comparer, sorting items by IntKey, so earlier year/month comes
		/// first.
		/// </summary>
		private static Comparer ourComparer=new Comparer();
		class Comparer:System.Collections.IComparer {
			public int Compare(object x, object y) {
				// Subtraction cannot overflow for keys built as year*100+month; a null or foreign
				// object throws.
				return (x as CombinedFuturesChainItem).IntKey-(y as CombinedFuturesChainItem).IntKey;
				}
			}
		#endregion

		/// <summary>
		/// Creates a new CombinedFuturesChainItem instance
		/// </summary>
		/// <param name="intKey"></param>
		public CombinedFuturesChainItem(int intKey) {
			// Only month and year are kept; IntKey is rebuilt from them.
			extractMonthYearFromIntKey(intKey, out myYear, out myMonth);
			}

		/// <summary>
		/// Adds a line (item)
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool AddItem(IFuturesChainItem item) {
			string root=ExtractRoot(item);
			if(root==null) {
				return false;
				}
			// A second item with the same root overwrites the first, so each root holds exactly
			// one symbol.
			myRootToSymbol[root]=adjustSymbolName(item.Symbol);
			return true;
			}

		/// <summary>
		/// Converts futures symbol name to a futue option chain full consract name
		/// </summary>
		/// <param name="sym"></param>
		/// <returns></returns>
		private string adjustSymbolName(string sym) {
			// The normalized symbol gets the "ES@" prefix; SymbolNameForRoot returns it in that
			// form.
			return "ES@"+SymbolNameEncoder.Normalize(sym);
			}

		/// <summary>
		/// The number of roots for this month/year
		/// </summary>
		public int RootCount { get { return myRootToSymbol.Count; } }

		/// <summary>
		/// Tests if a specified root exosts
		/// </summary>
		/// <param name="root"></param>
		/// <returns></returns>
		public bool ContainsRoot(string root) { return myRootToSymbol.ContainsKey(root); }

		/// <summary>
		/// Gets the symbol name for a given root (CL in lower case for instance)
		/// </summary>
		/// <param name="root"></param>
		/// <returns></returns>
		public string SymbolNameForRoot(string root) { return myRootToSymbol[root]; }

		/// <summary>
		/// Cotract month
		/// </summary>
		public int Month { get { return myMonth; } }
		int myMonth;

		/// <summary>
		/// Contract year
		/// </summary>
		public int Year { get { return myYear; } }
		int myYear;

		/// <summary>
		/// Contract octage for sorting
		/// </summary>
		public int IntKey { get { return generateIntKey(myYear, myMonth); } }

		/// <summary>
		/// Gets month and year from an item name
		/// </summary>
		/// <param name="item"></param>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <returns></returns>
		public static bool ExtractMY(IFuturesChainItem item, out int year, out int month) {
			string underlyingSymbol;
			string underlyingProductCode;
			string productCode;
			string contractCode;
			string pcUnderlyingCode;
			string pcExchangeName;
			int contrMonth;
			int contrYear;
			// month and year are set even when parsing fails; callers must check the result.
			bool result=DalleZo.Utility.CommonSymbolNameSegmenter.ProcessSymbolName(
				item.Symbol, out underlyingSymbol, out underlyingProductCode, out productCode,
				out contractCode, out pcUnderlyingCode, out pcExchangeName,
				out contrMonth, out contrYear);

			month=contrMonth;
			year=contrYear;
			return result;
			}

		/// <summary>
		/// Extracts the root from an item name
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static string ExtractRoot(IFuturesChainItem item) {
			string underlyingSymbol;
			string underlyingProductCode;
			string productCode;
			string contractCode;
			string pcUnderlyingCode;
			string pcExchangeName;
			int contrMonth;
			int contrYear;
			bool result=DalleZo.Utility.CommonSymbolNameSegmenter.ProcessSymbolName(
				item.Symbol, out underlyingSymbol, out underlyingProductCode, out productCode,
				out contractCode, out pcUnderlyingCode, out pcExchangeName,
				out contrMonth, out contrYear);
			if(!result) {
				return null;
				}
			// The underlying symbol from the segmenter serves as the root key.
			return underlyingSymbol;
			}

		/// <summary>
		/// Extracts the intKey from an item name
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static int ExtractIntKey(IFuturesChainItem item) {
			int month, year;
			if(!ExtractMY(item, out year, out month)) {
				// 0 marks an unparsed item; as a key it decodes to year 0, month 0.
				return 0;
				}
			return generateIntKey(year, month);
			}

		/// <summary>
		/// Assembles intKey
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <returns></returns>
		private static int generateIntKey(int year, int month) {
			// Example: year 2024, month 3 gives 202403; months 1-12 keep keys in date order.
			return year*100+month;
			}

		/// <summary>
		/// Disassembles intKey
		/// </summary>
		/// <param name="intKey"></param>
		/// <param name="year"></param>
		/// <param name="month"></param>
		private static void extractMonthYearFromIntKey(int intKey, out int year, out int month) {
			// Inverse of generateIntKey: 202403 gives month 3 and year 2024.
			month=intKey%100;
			year=(intKey/100);
			}

		/// <summary>
		/// Gets the comparer
		/// </summary>
		/// <returns></returns>
		public static System.Collections.IComparer GetComparer() {
			return ourComparer;
			}

		/// <summary>
		/// root->symbol hash
		/// </summary>
		StringDictionary myRootToSymbol=new StringDictionary();
		}
	}
