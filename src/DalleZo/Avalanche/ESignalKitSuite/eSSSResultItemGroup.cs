/*
 * Groups a flat list of search result items. CreateGroups chooses a grouping key by search kind
 * (symbol, name, or a general search filtered by exchange) and sorts the keys. It then orders the
 * items inside each group and derives each group's common root, description and type. The
 * constructor marks a group as an exact match when any item is one. For type "H" it also numbers
 * forward contracts and copies forward names onto the "=1"/"=2" session variants.
 */
using System;
using System.Collections;
using DalleZo.Utility;


namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// A group of result items having same symbol root, instrument type and exchange
	/// </summary>
	public class eSSSResultItemGroup
	{
		public readonly string Root;
		public readonly string Exchange;
		public readonly string Description;
		public readonly string Type;
		public readonly string TypeChar;
		public readonly string Source;
		public readonly eSSSResultItem[] Items;
		public readonly bool IsExactMatch;



		public eSSSResultItemGroup(string root, string exCode, string desc, string type, string typeChar,
							    eSSSResultItem[] items)
		{
			this.Root = root;
			this.Exchange = exCode;
			this.Description = desc;
			this.Type = type;
			this.TypeChar = typeChar;
			this.Source = "eSignal";
			this.Items = items;

			var exc = false;
			foreach(var item in items)
			{
				if (item.IsExactMatch)
				{
					exc = true;
					break;
				}
			}

			this.IsExactMatch = exc;

			// Numbering restarts at 1 whenever FuturesSymbolRoot changes, and only items with a
			// positive FuturesMonth take a number. Roots A, A, B therefore get 1, 2, 1. Items with
			// '#' after the first character are skipped, and session variants are only counted.
			if (this.TypeChar == "H")
			{
				int fc = 1;
				string futRoot = "";
				int numSess = 0;
				foreach(var item in items) 
				{
					if (item.Symbol.EndsWith("#F") || item.Symbol.IndexOf("#") > 0) continue;
					if (item.Symbol.EndsWith("=1"))
					{
						numSess++;
						continue;
					}
					if (item.Symbol.EndsWith("=2"))
					{
						numSess++;
						continue;
					}
					if (item.FuturesSymbolRoot != futRoot)
					{
						fc = 1;
						futRoot = item.FuturesSymbolRoot;
					}
					if (item.FuturesMonth > 0)
						item.SetForward(fc++);
				}

				// For each "X=1" or "X=2" item, the first item whose symbol is exactly "X"
				// supplies its forward. The forward is decoded, given the same two-character
				// suffix, normalized and forced onto the session item. A main item with an empty
				// forward leaves the session item unchanged.
				if (numSess > 0)
				{
					foreach(var item in items) 
					{
						string symb = item.Symbol;
						if (symb.EndsWith("=1") || symb.EndsWith("=2"))
						{
							string mainSym = symb.Substring(0, symb.Length - 2);
							foreach(var foundItem in items) 
							{
								if (foundItem.Symbol == mainSym)
								{
									if (foundItem.Forward.Length <= 0) break;
									string ff = SymbolNameEncoder.Normalize( SymbolNameEncoder.Decode( foundItem.Forward ) + symb.Substring(symb.Length - 2) );
									item.ForceForward(ff);
									break;
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// These keys, type and exchange, are used for symbol searches and for non-future items in
		/// name searches.
		/// </summary>
		private static string createGroupKey(eSSSResultItem item)
		{
            return item.InstrumentType + "|" + item.Exchange;
		}


		private static string createSymbolGroupKey(eSSSResultItem item)
		{
            return item.SymbolRoot + "|" + item.InstrumentType + "|" + item.Exchange;
		}


		/// <summary>
		/// Because keys are sorted as strings, future items grouped under this key come out ordered
		/// by exchange first.
		/// </summary>
		private static string createExchangeSymbolGroupKey(eSSSResultItem item)
		{
			return item.Exchange + "|" + item.SymbolRoot + "|" + item.InstrumentType;
		}


		/// <summary>
		/// Returns the length of the common prefix, so "ESH" and "ESM" give 2.
		/// </summary>
		private static int matchLength(string s1, string s2)
		{
			int tlen = Math.Min(s1.Length, s2.Length);
			for (int i = 0; i < tlen; i++)
			{
				if (s1[i] != s2[i])
					return i;
			}

			return tlen;
		}


		/// <summary>
		/// With two or more items, the result is the shortest prefix that every root shares with
		/// the first root, cut from the first item's Symbol. Roots "AB" and "ABC" give the first
		/// two characters. With no shared prefix, the search string is returned, or "" when there
		/// is none.
		/// </summary>
		private static string extractCommonRoot(string srchSym, string srchName, eSSSResultItem[] items)
		{
			if (items.Length == 0) return "";
			if (items.Length == 1) return items[0].SymbolRoot;

			int lm = int.MaxValue;
			for(int i=1; i<items.Length; i++) 
			{
				lm = Math.Min(lm, matchLength(items[0].SymbolRoot, items[i].SymbolRoot));
			}

			if (lm > 0)
			{
				return items[0].Symbol.Substring(0, lm);
			}

			if (srchSym != null) return srchSym;
			return "";
		}


		/// <summary>
		/// Returns the first non-empty name of a regular item. Names of session, volume (#V) and
		/// open-interest (#OI) items serve only as a fallback when no regular item has a name.
		/// </summary>
		private static string extractName(eSSSResultItem[] items)
		{
			string candidate = "";
			foreach(eSSSResultItem item in items) 
			{
				string name = item.Name.Trim();
				if (name.Length == 0) continue;
				string symb = item.Symbol;
				if (symb.EndsWith("=1") || symb.EndsWith("=2") || symb.IndexOf("#V") >= 0 || symb.IndexOf("#OI") >= 0)
				{
					if (candidate.Length == 0)
						candidate = name;

					continue;
				}

				return name;
			}

			return candidate;
		}


		private static string extractCommonName(string srchSym, string srchName, eSSSResultItem[] items)
		{
			return extractName(items);
		}


		/// <summary>
		/// A list whose first item is a spread is sorted with SpreadSortComparer. Then regular
		/// items are moved ahead of #V items, which are moved ahead of #OI items, keeping their
		/// order within each kind. When there are no #V or #OI items, the list is left as it is.
		/// </summary>
		private static void sortGroupItems(ArrayList list)
		{
			ArrayList regItems = new ArrayList();
			ArrayList volItems = new ArrayList();
			ArrayList intItems = new ArrayList();

			// try for spreads
			if (list.Count > 0)
			{
				if (((eSSSResultItem)list[0]).InstrumentType == eSInstrumentType.Spread.Code)
				{
					list.Sort(new SpreadSortComparer());
				}
			}


			foreach(eSSSResultItem i in list)
			{
				if (i.Symbol.EndsWith("#V"))
				{
					volItems.Add(i);
				}
				else if (i.Symbol.EndsWith("#OI"))
				{
					intItems.Add(i);
				}
				else
				{
					regItems.Add(i);
				}
			}

			if (volItems.Count == 0 && intItems.Count == 0) return;

			list.Clear();
			list.AddRange(regItems);
			list.AddRange(volItems);
			list.AddRange(intItems);
		}


		/// <summary>
		/// The exchange argument is used only when both search strings are null. In that case,
		/// items whose exchange is not listed are dropped, and on a filtered exchange only roots
		/// named in its filter are kept. A key exists only once an item has been added under it, so
		/// every group has at least one item for gritems[0].
		/// </summary>
		public static eSSSResultItemGroup[] CreateGroups(XSSExchange exchange, string srchSym, string srchName, eSSSResultItem[] items)
		{

			Hashtable groupTable = new Hashtable();

			// Create GROUPS for a symbol search type
			if (srchSym != null)
			{
				foreach (eSSSResultItem item in items)
				{
					string key = createGroupKey(item);
					ArrayList gr = groupTable[key] as ArrayList;
					if (gr == null)
					{
						gr = new ArrayList();
						groupTable[key] = gr;
					}
					gr.Add(item);
				}
			}
				// Create GROUPS for a name search type
			else if (srchName != null)
			{
				foreach (eSSSResultItem item in items)
				{
					string key;
					if ((item.InstrumentType == eSInstrumentType.Future.Code ||
						 item.InstrumentType == eSInstrumentType.FutureOption.Code) && (item.SymbolRoot != null) && (item.SymbolRoot != ""))
						key = createExchangeSymbolGroupKey(item);
					else
						key = createGroupKey(item);

					ArrayList gr = groupTable[key] as ArrayList;
					if (gr == null)
					{
						gr = new ArrayList();
						groupTable[key] = gr;
					}
					gr.Add(item);
				}
			}
			// Create GROUPS based on exchange filters (General Search)
			else
			{
				foreach (eSSSResultItem item in items)
				{
					if (exchange.Exchanges.ContainsKey(item.Exchange))
					{
						XSSExchangeInfo ex = exchange.Exchanges[item.Exchange] as XSSExchangeInfo;
						if (ex.HasFilter)
						{
							bool found = false;
							foreach (XSSREInfo fi in ex.FilterInfo)
							{
								if (fi.Root == item.SymbolRoot)
								{
									found = true;
									break;
								}
							}
							if (!found) continue;
						}

						string key = createSymbolGroupKey(item);
						ArrayList gr = groupTable[key] as ArrayList;
						if (gr == null)
						{
							gr = new ArrayList();
							groupTable[key] = gr;
						}
						gr.Add(item);
					}

				}
			}


			// Sorting the keys makes the group order independent of Hashtable order.
			ArrayList keys = new ArrayList(groupTable.Keys);
			keys.Sort();

			ArrayList groups = new ArrayList();
			foreach (string key in keys)
			{
				ArrayList gr = (ArrayList)(groupTable[key]);

				sortGroupItems(gr);
				eSSSResultItem[] gritems = (eSSSResultItem[])(gr.ToArray(typeof(eSSSResultItem)));
				string commonRoot = extractCommonRoot(srchSym, srchName, gritems);
				string exCode = gritems[0].Exchange;
				string descr = extractCommonName(srchSym, srchName, gritems);
				eSInstrumentType ptt = eSInstrumentType.FindByCode(gritems[0].InstrumentType);
				// An unknown type code is kept as its own code with "(?)" appended, for example
				// "Q(?)".
				string tpstring = ptt != null ? ptt.Name : (gritems[0].InstrumentType + "(?)");

				eSSSResultItemGroup g = new eSSSResultItemGroup(commonRoot, exCode, descr, tpstring, ptt != null ? ptt.Code : gritems[0].InstrumentType, gritems);
				groups.Add(g);
			}

			return (eSSSResultItemGroup[])(groups.ToArray(typeof(eSSSResultItemGroup)));
		}

		/// <summary>
		/// Orders spread items by year*100+month of the item (July 2017 gives 201707), then by the
		/// number of ':'-separated legs. Spreads whose second leg starts with the item's root come
		/// first, followed by the first-leg text and each leg's parsed expiration, with the symbol
		/// text as the final tie-break.
		/// </summary>
		private class SpreadSortComparer : IComparer
		{
			public int Compare( object o1, object o2 )
			{
				eSSSResultItem item1 = o1 as eSSSResultItem;
				eSSSResultItem item2 = o2 as eSSSResultItem;

				// Make sure comparison is done first by year, then by dash (GSLFN17-FDAFZ17 < GSLFN18-FDAFZ18)
				if (item1.FuturesYear * 100 + item1.FuturesMonth != item2.FuturesYear * 100 + item2.FuturesMonth) return item1.FuturesYear * 100 + item1.FuturesMonth - item2.FuturesYear * 100 - item2.FuturesMonth;

				char[] spaceColon = new char[] { ':'};

				string sym1 = item1.Symbol;
				string bs1 = "";
				// The text from the last '-' is split off and re-attached to each rebuilt leg, so
				// ESSSymbolSegmenter can read it as that leg's exchange code.
				int n = sym1.LastIndexOf("-");
				if (n > 0)
				{
					bs1 = sym1.Substring(n);
					sym1 = sym1.Substring(0, n);
				}

				string sym2 = item2.Symbol;
				string bs2 = "";
				n = sym2.LastIndexOf("-");
				if (n > 0)
				{
					bs2 = sym2.Substring(n);
					sym2 = sym2.Substring(0, n);
				}

				string[] segs1 = sym1.Split(spaceColon);
				string[] segs2 = sym2.Split(spaceColon);

				if (segs1.Length != segs2.Length) return segs1.Length - segs2.Length;
				if (segs1.Length < 2 || segs2.Length < 2) return String.Compare(segs1[0], segs2[0]);
    			
				bool f1 = segs1[1].StartsWith(item1.SymbolRoot);
				bool f2 = segs2[1].StartsWith(item2.SymbolRoot);
				if (f1 != f2)
				{
					if (!f1) return 1;
					return -1;
				}

				if (!f1) return String.Compare(segs1[1], segs2[1]);

				if (segs1[0] != segs2[0]) return String.Compare(segs1[0], segs2[0]);


				// A space is inserted after the root so the segmenter finds the month and year in
				// the rest of the leg.
				ESSSymbolSegmenter leg1 = new ESSSymbolSegmenter(item1.SymbolRoot + " " + segs1[1].Substring(item1.SymbolRoot.Length) + bs1);
				ESSSymbolSegmenter leg2 = new ESSSymbolSegmenter(item2.SymbolRoot + " " + segs2[1].Substring(item2.SymbolRoot.Length) + bs2);
				if (leg1.ExpYear*100 + leg1.ExpMonth != leg2.ExpYear*100 + leg2.ExpMonth) return (leg1.ExpYear*100 + leg1.ExpMonth) - (leg2.ExpYear*100 + leg2.ExpMonth);

				if (segs1.Length > 2)
				{
					leg1 = new ESSSymbolSegmenter(item1.SymbolRoot + " " + segs1[2].Substring(item1.SymbolRoot.Length) + bs1);
					leg2 = new ESSSymbolSegmenter(item2.SymbolRoot + " " + segs2[2].Substring(item2.SymbolRoot.Length) + bs2);
					if (leg1.ExpYear*100 + leg1.ExpMonth != leg2.ExpYear*100 + leg2.ExpMonth) return (leg1.ExpYear*100 + leg1.ExpMonth) - (leg2.ExpYear*100 + leg2.ExpMonth);
				}

				if (segs1.Length > 3)
				{
					leg1 = new ESSSymbolSegmenter(item1.SymbolRoot + " " + segs1[3].Substring(item1.SymbolRoot.Length) + bs1);
					leg2 = new ESSSymbolSegmenter(item2.SymbolRoot + " " + segs2[3].Substring(item2.SymbolRoot.Length) + bs2);
					if (leg1.ExpYear*100 + leg1.ExpMonth != leg2.ExpYear*100 + leg2.ExpMonth) return (leg1.ExpYear*100 + leg1.ExpMonth) - (leg2.ExpYear*100 + leg2.ExpMonth);
				}

				return String.Compare(sym1, sym2);
			}
		}		
	}
}
