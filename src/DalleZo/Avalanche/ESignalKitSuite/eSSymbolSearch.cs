/*
 * Builds query URLs for the symbol search server, downloads each reply with HttpDownloader, and
 * turns lines that pass IsValidCreationString into eSSSResultItem objects. The first reply line
 * carries the record count after '='. One SearchItems overload fetches everything, with a single
 * follow-up request when fewer items arrived than declared. The other fetches one page and keeps
 * the total in a ref argument across calls. SearchGroups filters, sorts and groups the full
 * result.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;



namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// This is the search mechanism based on parsing the server reply
	/// From this eSignalHistorySymbolSearcher only these methods are (have to be) called:
	/// SearchGroups()
	/// SearchFutures() and SearchFutures_Simple()
	/// Other methods in this class are for internal calls only
	/// </summary>
	internal class eSSymbolSearch
	{
		/// <summary>
		/// This is the row count asked for in the first request of the full search.
		/// </summary>
		const int INIT_REC_COUNT = 10000;


		private static void DbgPrintRequest( string rq )
		{
		}


		#region Compose request

		/// <summary>
		/// The URL has the form Url?Param=escaped&amp;Offset=n&amp;Rows=m. An empty name or "(All)"
		/// omits the Exchange filter, and InstrumentType is added only when the name matches a
		/// known type.
		/// </summary>
		private static string composeRqString(eSSearchBy searchBy, string searchString, string exchangeName, string instrumentTypeName, int offset, int recs)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(searchBy.Url);
			sb.Append("?");
			sb.Append(searchBy.ParamName + "=" + Uri.EscapeDataString(searchString) );
			sb.Append("&Offset=" + offset);
			sb.Append("&Rows=" + recs);

			if (exchangeName != null && exchangeName.Length > 0 && exchangeName != "(All)")
			{
				sb.Append("&Exchange=" + exchangeName);
			}

			eSInstrumentType ptt = eSInstrumentType.FindByName(instrumentTypeName);
			if (ptt != null)
			{
				sb.Append("&InstrumentType=" + ptt.Code);
			}

			return sb.ToString();
		}


		/// <summary>
		/// The codes are joined with commas, and an empty array omits the Exchange filter.
		/// </summary>
		private static string composeRqString(eSSearchBy searchBy, string searchString, string[] exchangeCodes, string instrumentTypeName, int offset, int recs)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(searchBy.Url);
			sb.Append("?");
			sb.Append(searchBy.ParamName + "=" + Uri.EscapeDataString(searchString) );
			sb.Append("&Offset=" + offset);
			sb.Append("&Rows=" + recs);

			if (exchangeCodes.Length > 0)
			{
				sb.Append("&Exchange=" + string.Join(",", exchangeCodes));
			}

			eSInstrumentType ptt = eSInstrumentType.FindByName(instrumentTypeName);
			if (ptt != null)
			{
				sb.Append("&InstrumentType=" + ptt.Code);
			}

			return sb.ToString();
		}


		/// <summary>
		/// "count=127" gives 127. A null line, a blank line, a missing '=' or a non-numeric tail
		/// returns false with a message.
		/// </summary>
		private static bool procFirstRpLine(string firstLine, out int nRecs, out string errMsg)
		{
			nRecs = 0;
			errMsg = "";
			if (firstLine == null)
			{
				errMsg = "First line of reply is empty";
				return false;
			}

			if (firstLine.Trim().Length == 0)
			{
				errMsg = "No records";
				return false;
			}

			int n = firstLine.IndexOf("=");
			if (n < 0)
			{
				errMsg = "'=' not found in:" + firstLine;
				return false;
			}
			string ns = firstLine.Substring(n + 1);
			try
			{
				nRecs = int.Parse(ns.Trim());
				return true;
			}
			catch (Exception e)
			{
				errMsg = e.Message;
				return false;
			}
        }
		#endregion


		#region Search low level items
		public static bool SearchItems(
			eSSearchBy searchBy,
			string searchString,
			string exchangeName,
			string instrumentTypeName,
			out eSSSResultItem[] result,
			out string errMsg)
		{
            result = null;

			string rq = composeRqString(searchBy, searchString, exchangeName, instrumentTypeName, 0, INIT_REC_COUNT);
			DbgPrintRequest(rq);

			// Download response
			string resp;
			if (! HttpDownloader.SyncDownloadText(rq, out resp, out errMsg))
				return false;

			StringReader r = new StringReader(resp);
			string cl = r.ReadLine();	// 1st line e.g "count=127"
			int nRecs;
			if (! procFirstRpLine(cl, out nRecs, out errMsg)) return false;

			ArrayList al = new ArrayList();
			string line;
			while ((line = r.ReadLine()) != null)
			{
                if (eSSSResultItem.IsValidCreationString(line))
					al.Add(new eSSSResultItem(line, searchString));
			}
			r.Close();


			// Try to get what is left if server sends less records than it declared
			if (nRecs > al.Count)
			{
				string rq2 = composeRqString(searchBy, searchString, exchangeName, instrumentTypeName, al.Count, nRecs-al.Count);
				DbgPrintRequest(rq2);
 
				if (! HttpDownloader.SyncDownloadText(rq2, out resp, out errMsg))
					return false;

				r = new StringReader(resp);
				while ((line = r.ReadLine()) != null)
				{
                    if (eSSSResultItem.IsValidCreationString(line))
						al.Add(new eSSSResultItem(line, searchString));
				}
				r.Close();
			}

			result = (eSSSResultItem[])(al.ToArray(typeof(eSSSResultItem)));

			return true;
		}


		public static bool SearchItems(
			eSSearchBy searchBy,
			string searchString,
			string[] exchangeCodes,
			string instrumentTypeName,
			int startRec,
			int numRecs,
			ref int totalNumRecs,
			out eSSSResultItem[] result,
			out string errMsg)
		{
			// When startRec is 0, the count line is read and stored in totalNumRecs. Later pages
			// have no count line read, and the given total is left unchanged.
			result = null;

			int nRecs;
			if (startRec == 0)
			{
				totalNumRecs = 0;
			}
			else
			{
				nRecs = totalNumRecs;
			}

			string rq = composeRqString(searchBy, searchString, exchangeCodes, instrumentTypeName, startRec, numRecs);
			DbgPrintRequest(rq);

			// Download response
			string resp;
			if (!HttpDownloader.SyncDownloadText(rq, out resp, out errMsg))
				return false;

			StringReader r = new StringReader(resp);
			if (startRec == 0)
			{
				string cl = r.ReadLine();	// 1st line e.g "count=127"
				if (!procFirstRpLine(cl, out nRecs, out errMsg)) return false;
				totalNumRecs = nRecs;
			}

			ArrayList al = new ArrayList();
			string line;
			while ((line = r.ReadLine()) != null)
			{
				if (eSSSResultItem.IsValidCreationString(line))
					al.Add(new eSSSResultItem(line, searchString));
			}
			r.Close();


			result = (eSSSResultItem[])(al.ToArray(typeof(eSSSResultItem)));

			return true;
		}

		#endregion

        
		#region Search result items (with sorting, groupping etc)

		/// <summary>
		/// This is a MAIN search method for eSignalHistorySymbolSearcher
		/// </summary>
		public static bool SearchGroups(
			eSSearchBy searchBy,
			string searchString,
			string exchangeName,
			bool literalExchangeSearch,
            string instrumentTypeName,
			out eSSSResultItemGroup[] result,
			out string errMsg, XSSExchange exchange, bool hideSessions)
		{
			// The symbol string is used for symbol searches and the name string for company
			// searches. A "*" symbol search without literal exchange search becomes a general
			// search driven by the exchange filters in CreateGroups.
			eSSSResultItem[] items;


			if (! SearchItems(searchBy, searchString,
					exchangeName, instrumentTypeName,
					out items, out errMsg))
			{
				result = null;
				return false;
			}


			string symSg = (searchBy == eSSearchBy.SymbolName) ? searchString : null;
			// for futures that have wildcards look up the roots
			if (symSg == "*" && !literalExchangeSearch)
			{
				symSg = null;
			}
			string nameSg = (searchBy == eSSearchBy.CompanyName) ? searchString : null;

            if (hideSessions)
            {
                var al = new ArrayList();
                foreach (var i in items)
                {
                    if (i.Symbol.EndsWith("=1") || i.Symbol.EndsWith("=2")) continue;
                    al.Add(i);
                }
                items = (eSSSResultItem[])(al.ToArray(typeof(eSSSResultItem)));
            }


			// Futures and future options come first, ordered by CompareSymbolNames. All other
			// items compare equal, and Array.Sort is not stable, so their incoming order is not
			// kept.
			Array.Sort(items, new ResultItemsComparer());
			result = eSSSResultItemGroup.CreateGroups(exchange, symSg, nameSg, items);

			return true;
		}


		// Searches futures by the given root with " *" appended
		public static bool SearchFutures_Simple(string symbolRoot, out eSSSResultItem[] result, out string errMsg)
		{
			// Root "AB" becomes the query "AB *", limited to futures on any exchange.
			return SearchItems(eSSearchBy.SymbolName, symbolRoot + " *",
				null, eSInstrumentType.Future.Name,
				out result, out errMsg);
		}
		
		public static bool SearchFutures(string symbolRoot, out eSSSResultItem[] result, out string errMsg)
		{
			// quick fix for e-mini and other spreads with '-'
			int n = symbolRoot.IndexOf('-');
			if( n < 0 ) n = symbolRoot.IndexOf('=');

			if( n < 0 ) return SearchFutures_Simple(symbolRoot, out result, out errMsg);

			string symbolName = symbolRoot.Substring(0, n).Trim();
			string suffix = symbolRoot.Substring(n);

            return SearchItems(eSSearchBy.SymbolName, symbolName + " *" + suffix,
				null, eSInstrumentType.Future.Name,
				out result, out errMsg);
		}
		#endregion


		#region Comparer

		private class ResultItemsComparer : IComparer
		{
			public int Compare(object x, object y) 
			{
				eSSSResultItem item1 = x as eSSSResultItem;
				eSSSResultItem item2 = y as eSSSResultItem;

				bool isFuture1 = item1.InstrumentType == eSInstrumentType.Future.Code || item1.InstrumentType == eSInstrumentType.FutureOption.Code;
				bool isFuture2 = item2.InstrumentType == eSInstrumentType.Future.Code || item2.InstrumentType == eSInstrumentType.FutureOption.Code;

				if (!isFuture1 && !isFuture2) return 0;
				if (isFuture1 && !isFuture2) return -1;
				// When both items are futures, execution reaches the symbol-name comparison below.
				if (!isFuture1)
					if (isFuture2) return 1;

				return ESSSymbolSegmenter.CompareSymbolNames(item1.Symbol, item2.Symbol);
			}
		}

		#endregion
	}
}
