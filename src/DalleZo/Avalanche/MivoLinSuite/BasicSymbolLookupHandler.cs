/*
 * Runs one symbol lookup and formats its outcome as pipe-separated text lines. The constructor
 * chains asynchronous queries: a facets query and an unfiltered initial query, both held in static
 * fields shared by every handler, build a cached filter tree once; then the handler turns its
 * filter keys into a query string and submits its own query. Paths that reach a result end in
 * myQuery_LookupComplete, which merges the reply's facet counts into the cached tree and raises
 * EvCompleted. Callers then read the state properties and append header, filter and result lines,
 * with matches from two local searches after the service rows.
 */
using System;
using System.Text;
using System.Threading;
using DalleZo.Utility;
using System.Collections.Generic;
using DalleZo.Avalanche;
using System.Linq;
using DalleZo.Avalanche.ExtDataKitSuite;
using System.Windows.Forms;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ESignalKitSuite;
using VoidFunction = DalleZo.Utility.VoidFunction;

namespace DalleZo.Avalanche.MivoLinSuite
{
    public class BasicSymbolLookupHandler : IDisposable
    {
        /// <summary>
        /// Signature for EvCompleted; the handler passes itself so one method can serve several
        /// handlers.
        /// </summary>
        public delegate void EvHandler(BasicSymbolLookupHandler src);

        /// <summary>
        /// Backing delegate for EvCompleted, read directly by myQuery_LookupComplete when raising
        /// the event.
        /// </summary>
        private EvHandler d;
        /// <summary>
        /// Add and remove swap the delegate lock-free: each pass builds the combined or reduced
        /// delegate from a snapshot and publishes it only if the field still holds that snapshot.
        /// </summary>
        public event EvHandler EvCompleted
		{
			add {
				EvHandler h = d;

				for(;;)
				{
					EvHandler h0 = h;
					EvHandler h1 = (EvHandler) Delegate.Combine(h0, value);
					// CompareExchange returns the value it found; if another thread changed the
					// field first, h is that newer value and the loop retries from it instead of
					// losing that thread's change.
					h = Interlocked.CompareExchange(ref d, h1, h0);
					if( h == h0)
						return;
				}
			}
			remove {
				EvHandler h = d;

				for(;;)
				{
					EvHandler h0 = h;
					EvHandler h1 = (EvHandler) Delegate.Remove(h0, value);
					// Same retry rule as add: a mismatch means a concurrent change, so the removal
					// is redone on the current delegate.
					h = Interlocked.CompareExchange(ref d, h1, h0);
					if( h == h0)
						return;
				}
			}
		}
        
        /// <summary>
        /// Static bootstrap state shared by all handlers: the pending or finished facets query and
        /// the unfiltered initial query whose groups seed the filter tree.
        /// </summary>
        private static SymbolLookupQuery ourInitialFacetsQuery = null;
        private static SymbolLookupQuery ourInitialQuery = null;
        /// <summary>
        /// The cached filter tree, kept as an ordered list for output and a map by key for lookups;
        /// GenerateReplyFilter can extend both when a reply has facet values the cache lacks.
        /// </summary>
        private static Dictionary<string, FilterItemInfo> ourExternalFiltersMap = new Dictionary<string, FilterItemInfo>();
        private static Dictionary<string, FilterItemInfo> ourInternalFiltersMap = new Dictionary<string, FilterItemInfo>();
        private static List<FilterItemInfo> ourExternalFilters = new List<FilterItemInfo>();
        /// <summary>
        /// The two local-source filters, keyed X.0 and X.1, which never go to the service.
        /// </summary>
        private static List<FilterItemInfo> ourInternalFilters = new List<FilterItemInfo>();

        private string myInputQuery;
        private string myInputFilter;
        private int myStart;
        private int myRows;
        private SymbolLookupQuery myQuery;
        private bool myIsCompleted;
        /// <summary>
        /// Filter lines for this reply, built by GenerateReplyFilter; null until the handler
        /// completes, so AddFilterLines needs completion first.
        /// </summary>
        private List<FilterItemInfo> myFilters;

        public bool IsInitialized
        {
            get { return myQuery != null; }
        }

        public bool IsCompleted
        {
            get { return myIsCompleted; }
        }

        /// <summary>
        /// With no service query (no F key in the filter), the handler counts as ready and its
        /// results come only from the local searches.
        /// </summary>
        public bool IsReady
        {
            get
            {
                if (!IsCompleted) return false;
                if (myQuery == null) return true;
                return myQuery.Results != null;
            }
        }

        /// <summary>
        /// An error means a query ran but produced no Results; a handler with no query never
        /// reports one.
        /// </summary>
        public bool IsError
        {
            get
            {
                if (!IsCompleted) return false;
                if (myQuery == null) return false;
                return myQuery.Results == null;
            }
        }

        public string ErrorDesc
        {
            get
            {
                if (myQuery != null && myQuery.ErrorDesc != null) return myQuery.ErrorDesc;
                return "Error";
            }
        }

        /// <summary>
        /// TotalCount includes local matches, so the end is reached past both sources. Example:
        /// start 0, 50 rows, 45 found by the service and 3 local matches gives 50 &gt;= 48, true.
        /// </summary>
        public bool IsEndOfData
        {
            get { return RqStart + RqCount >= TotalCount; }
        }

        /// <summary>
        /// Groups and Results dereference myQuery, so they are only valid while IsInitialized is
        /// true.
        /// </summary>
        public SLGroup[] Groups
        {
            get { return myQuery.Groups; }
        }

        public SLResult[] Results
        {
            get { return myQuery.Results; }
        }

        public int RqStart
        {
            get
            {
                if (myQuery != null) return myQuery.StartRow;
                return 0;
            }
        }

        public int RqCount
        {
            get
            {
                if (myQuery != null) return myQuery.ReqRows;
                return 0;
            }
        }

        /// <summary>
        /// Adds the counts of the two local searches when their keys appear anywhere in the raw
        /// filter string; both searches run again on each read.
        /// </summary>
        public int TotalCount
        {
            get
            {
                int r = 0;
                if (myInputFilter.IndexOf("X.0") >= 0) r += ExtDataSymbolRepository.Instance.Search(myInputQuery).Count;
                if (myInputFilter.IndexOf("X.1") >= 0) r += MacroManager.Instance.Search(myInputQuery).Count;
                
                if (myQuery != null)
                    return myQuery.TotalFound + r;
                return r;
            }
        }

        /// <summary>
        /// The query text, the pipe-separated filter keys and the row window are kept so a later
        /// bootstrap stage can build the query from them.
        /// </summary>
        public BasicSymbolLookupHandler(string query, string filter, int start, int rows)
        {
            myInputQuery = query;
            myInputFilter = filter;
            myStart = start;
            myRows = rows;
            myIsCompleted = false;
            // Bootstrapping runs in stages. Without facets, this handler starts the facets query
            // or joins one in flight, and returns. Its own query runs once the filter tree is built.
            if (SymbolLookupQuery.Facets == null)
            {
                // The first handler to see no facets starts the shared facets query; later ones
                // only subscribe to it, so one request serves them all.
                if (ourInitialFacetsQuery == null)
                {
                    ourInitialFacetsQuery = new SymbolLookupQuery(true);
                    ourInitialFacetsQuery.LookupComplete += ourInitialFacetsQuery_LookupComplete;
                    ourInitialFacetsQuery.Submit();
                }
                else
                {
                    ourInitialFacetsQuery.LookupComplete += ourInitialFacetsQuery_LookupComplete;
                }
                return;
            }
            else if (ourExternalFilters.Count == 0)
            {
                // Facets exist but the filter tree is not built yet, so this handler waits for the
                // shared initial query.
                StartOrJoinInitialQuery();
                return;
            }
            else if (myInputQuery == "" && myInputFilter == "" && myRows == 0)
            {
                myQuery = ourInitialQuery;
                MessageQueuePoster.Post(new VoidFunction(myQuery_LookupComplete));
                return;
            }

            string queryFilter = GenerateFilterFromFilterKeys(myInputFilter);
            // Null means the filter keys contain no plain F, so no service query runs; completion
            // is still posted and the result holds only local matches.
            if (queryFilter == null)
            {
                MessageQueuePoster.Post(new VoidFunction(myQuery_LookupComplete));
                return;
            }

            //symbol lookup query
            myQuery = new SymbolLookupQuery(myInputQuery, queryFilter, myStart, myRows, false);
            myQuery.LookupComplete += myQuery_LookupComplete;
            myQuery.Submit();
        }

        /// <summary>
        /// Each subscribed handler unsubscribes itself; on success the static query is kept, so
        /// later handlers see facets already present and skip this stage.
        /// </summary>
        void ourInitialFacetsQuery_LookupComplete()
        {
            if (ourInitialFacetsQuery == null) return;
            ourInitialFacetsQuery.LookupComplete -= ourInitialFacetsQuery_LookupComplete;

            // If the facets fetch failed, the chain stops here and the initial query is never
            // started. A later handler fetches the facets again.
            if (SymbolLookupQuery.Facets == null) { ourInitialFacetsQuery = null; return; }

            StartOrJoinInitialQuery();
        }

        /// <summary>
        /// Starts the initial query, or joins the one already in flight. This handler's own query
        /// runs from ourInitialQuery_LookupComplete.
        /// </summary>
        void StartOrJoinInitialQuery()
        {
            if (ourInitialQuery == null)
            {
                ourInitialQuery = new SymbolLookupQuery("", "", 0, 0, true);
                ourInitialQuery.LookupComplete += ourInitialQuery_LookupComplete;
                ourInitialQuery.Submit();
            }
            else
            {
                ourInitialQuery.LookupComplete += ourInitialQuery_LookupComplete;
            }
        }

        /// <summary>
        /// Runs for every handler waiting on the initial query. If the reply has no Groups, the
        /// shared query is dropped so a later handler retries, and this handler is left without
        /// completing or raising EvCompleted.
        /// </summary>
        void ourInitialQuery_LookupComplete()
        {
            if (ourInitialQuery == null) return;
            ourInitialQuery.LookupComplete -= ourInitialQuery_LookupComplete;
            if (ourInitialQuery.Groups == null) { ourInitialQuery = null; return; }

            // The tree is built by the first waiting handler only; the rest reuse it.
            if (ourExternalFilters.Count == 0)
            {
                GenerateExternalFilters(ourInitialQuery);
                GenerateInternalFilters(ourInitialQuery);
            }

            if (myInputQuery == "" && myInputFilter == "" && myRows == 0)
            {
                myQuery = ourInitialQuery;
                MessageQueuePoster.Post(new VoidFunction(myQuery_LookupComplete));
                return;
            }

            string filter = GenerateFilterFromFilterKeys(myInputFilter);
            if (filter == null)
            {
                MessageQueuePoster.Post(new VoidFunction(myQuery_LookupComplete));
                return;
            }

            //symbol lookup query
            myQuery = new SymbolLookupQuery(myInputQuery, filter, myStart, myRows, false);
            myQuery.LookupComplete += myQuery_LookupComplete;
            myQuery.Submit();
        }

        /// <summary>
        /// Collects codes depth-first: all nested groups' codes before this group's own exchanges.
        /// Duplicates are kept.
        /// </summary>
        List<string> ExchangeCodesForExchangeGroup(SLExchangeManager.SLExchangeGroup grp)
        {
            List<string> res = new List<string>();
            foreach (var g in grp.EntitledExchangeGroups)
            {
                res.AddRange(ExchangeCodesForExchangeGroup(g));
            }
            foreach (var x in grp.EntitledExchanges)
            {
                res.AddRange(x.EntitledCodes);
            }
            return res;
        }

        List<string> ExchangeCodesForExchange(SLExchangeManager.SLExchange xchg)
        {
            return new List<string>(xchg.EntitledCodes);
        }

        /// <summary>
        /// Turns filter keys into query parameters. Keys group by their four-character prefix, e.g.
        /// "F|F.Ty.0|F.Ty.2" gives prefix F.Ty with two entries whose Tag strings are joined and
        /// escaped into &amp;filter.&lt;facet&gt;=a%2Cb, the facet being the one whose first two
        /// letters match "ty".
        /// </summary>
        private string GenerateFilterFromFilterKeys(string sfilter)
        {
            Dictionary<string, List<FilterItemInfo>> filters = new Dictionary<string, List<FilterItemInfo>>();

            string[] parts = sfilter.Split('|');
            // A plain F part means the service feed is selected; without it, null tells the caller
            // to skip the service query.
            if (Array.IndexOf(parts, "F") < 0) return null;

            foreach (string fk in parts)
            {
                if (fk == "" || !fk.StartsWith("F.")) continue;
                // Only keys in the cached tree count; keys unknown there are ignored silently.
                if (!ourExternalFiltersMap.ContainsKey(fk)) continue;

                // Every key under the exchange tree, however deep (F.Ex.0.3), shares the prefix
                // F.Ex, so all chosen exchanges end up in one parameter.
                string prefix = fk.Substring(0, 4);
                if (!filters.ContainsKey(prefix)) filters[prefix] = new List<FilterItemInfo>();
                filters[prefix].Add(ourExternalFiltersMap[fk]);
            }

            string filter = "";
            foreach (var kvp in filters)
            {
                if (kvp.Key == "F.Ex")
                {
                    List<string> exchangeCodes = new List<string>();
                    foreach (var filterInfo in kvp.Value)
                    {
                        // Facet headers such as F.Ex carry no Tag, so selecting a header alone
                        // adds no codes.
                        if (filterInfo.Tag == null) continue;

                        if (filterInfo.Tag is SLExchangeManager.SLExchangeGroup)
                        {
                            exchangeCodes.AddRange(ExchangeCodesForExchangeGroup(filterInfo.Tag as SLExchangeManager.SLExchangeGroup));
                        }
                        else if (filterInfo.Tag is SLExchangeManager.SLExchange)
                        {
                            exchangeCodes.AddRange(ExchangeCodesForExchange(filterInfo.Tag as SLExchangeManager.SLExchange));
                        }
                    }
                    if (exchangeCodes.Count > 0)
                    {
                        filter += "&filter.exchange=" + Uri.EscapeDataString(string.Join(",", exchangeCodes));
                    }
                }
                else    
                {
                    List<string> codes = new List<string>();
                    foreach (var filterInfo in kvp.Value)
                    {
                        if (filterInfo.Tag == null || !(filterInfo.Tag is string)) continue;

                        codes.Add(filterInfo.Tag as string);
                    }

                    if (codes.Count > 0)
                    {
                        filter += "&filter.";
                        // The match is case-insensitive against the facet's first two letters,
                        // mirroring how keys are built from group names in
                        // GenerateFilterItemInfosFromReply.
                        foreach (string facetName in SymbolLookupQuery.Facets)
                        {
                            if (kvp.Key.ToLowerInvariant() == "f." + facetName.ToLowerInvariant().Substring(0, 2))
                            {
                                filter += facetName + "=" + Uri.EscapeDataString(string.Join(",", codes));
                                break;
                            }
                        }
                    }
                }
            }
            return filter;
        }

        /// <summary>
        /// Builds a preorder list: the group, then each nested group with its subtree, then its
        /// exchanges. One counter numbers both kinds, so groups take the lower indices: a group
        /// keyed F.Ex.0 with two subgroups and one exchange gives F.Ex.0.0, F.Ex.0.1 and F.Ex.0.2
        /// for the exchange.
        /// </summary>
        List<FilterItemInfo> GenerateFilterItemInfosForExchange(FilterItemInfo parent, SLExchangeManager.SLExchangeGroup group, string key, int level, bool includeHits)
        {
            List<FilterItemInfo> res = new List<FilterItemInfo>();
            FilterItemInfo info = new FilterItemInfo(parent, key, group.Name, group, includeHits ? group.ResCount.ToString() : "");
            res.Add(info);
            int childIndex = 0;
            foreach (var cgrp in group.ExchangeGroups)
            {
                res.AddRange(GenerateFilterItemInfosForExchange(info, cgrp, key + "." + (childIndex++), level + 1, includeHits));
            }
            foreach (var xchg in group.Exchanges)
            {
                var child = new FilterItemInfo(info, key + "." + (childIndex++), xchg.Name, xchg, (includeHits ? xchg.ResCount.ToString() : ""));
                res.Add(child);
            }
            return res;
        }

        /// <summary>
        /// Returns one list per known facet, placed at that facet's position in the features array;
        /// a facet with no group in the reply leaves a null slot that callers skip. Slot 0 starts
        /// with the root F entry.
        /// </summary>
        List<FilterItemInfo>[] GenerateFilterItemInfosFromReply(SymbolLookupQuery query, bool includeHits = true)
        {
            if (query == null || query.Groups == null) return new List<FilterItemInfo>[0];

            List<string> rootchildren = new List<string>();
            rootchildren.Add("feedroot");
            rootchildren.Add("Exchange");
            foreach (var facetName in SymbolLookupQuery.Facets)
            {
                if (facetName.ToLowerInvariant() == "exchange") continue;
                // Facet names are normalized to an initial capital ("TYPE" becomes "Type") to
                // match group names from the service.
                rootchildren.Add(facetName[0].ToString().ToUpperInvariant() + facetName.Substring(1).ToLowerInvariant());
            }

            var features = rootchildren.ToArray();
            List<FilterItemInfo>[] flinfos = new List<FilterItemInfo>[1 + features.Length];
            FilterItemInfo flinfo = new FilterItemInfo(null, "F", "Feed", null, "");
            flinfos[0] = new List<FilterItemInfo>();
            flinfos[0].Add(flinfo);
            foreach (var grp in query.Groups)
            {
                var n = Array.IndexOf(features, grp.Name);
                if (n < 0) continue;
                List<FilterItemInfo> vals = new List<FilterItemInfo>();
                flinfos[n] = vals;
                if (grp.Name == "Exchange")
                {
                    // The reply's flat exchange codes and hit strings are turned into a group
                    // hierarchy; the header's hits are the sum of the top-level groups' counts.
                    SLExchangeManager.SLExchangeGroup[] exchangegroups = SLExchangeManager.Instance.GetGroupsForExchangeCodes(grp.Subgroups, grp.Hits);
                    string ekey = "F.Ex";
                    int ulevel = 0;
                    FilterItemInfo upinfo = new FilterItemInfo(flinfo, ekey, FilterItemInfo.DisplayNameForFacet(grp.Name), null, "");
                    vals.Add(upinfo);
                    int childIndex = 0;
                    int hitsCount = 0;
                    foreach (var expg in exchangegroups)
                    {
                        vals.AddRange(GenerateFilterItemInfosForExchange(upinfo, expg, ekey + "." + (childIndex++), ulevel + 1, includeHits));
                        if (includeHits) hitsCount += expg.ResCount;
                    }
                    if (includeHits) upinfo.Hits = hitsCount.ToString();
                }
                else 
                {
                    // Keys use the first two letters of the group name, e.g. Type gives F.Ty with
                    // children F.Ty.0, F.Ty.1 in subgroup order.
                    string fkey = "F." + grp.Name.Substring(0, 2);
                    FilterItemInfo upinfo = new FilterItemInfo(flinfo, fkey, FilterItemInfo.DisplayNameForFacet(grp.Name), null, "");
                    vals.Add(upinfo);
                    int hitsCount = 0;
                    for (int i = 0; i < grp.Subgroups.Length; ++i)
                    {
                        vals.Add(new FilterItemInfo(upinfo, fkey + "." + i, grp.Subgroups[i], grp.Subgroups[i], includeHits ? grp.Hits[i] : ""));
                        // Blank hit strings are skipped in the header sum; any other value must
                        // parse as an integer.
                        if (includeHits && grp.Hits[i] != "") hitsCount += int.Parse(grp.Hits[i]);
                    }
                    if (includeHits) upinfo.Hits = hitsCount.ToString();
                }
            }
            if (includeHits) flinfo.Hits = query.TotalFound.ToString();
            return flinfos;
        }

        /// <summary>
        /// Rebuilds the cached tree from the initial reply without hit counts, so cached entries
        /// carry blank Hits.
        /// </summary>
        private void GenerateExternalFilters(SymbolLookupQuery query)
        {
            if (query.Groups == null) return;

            ourExternalFilters.Clear();
            ourExternalFiltersMap.Clear();

            List<FilterItemInfo>[] flinfos = GenerateFilterItemInfosFromReply(query, false);
            foreach (var flinfolist in flinfos)
            {
                if (flinfolist == null) continue;
                foreach (var flinfo in flinfolist)
                {
                    ourExternalFiltersMap[flinfo.Key] = flinfo;
                }
                ourExternalFilters.AddRange(flinfolist);
            }
        }

        /// <summary>
        /// The two local sources are fixed entries, independent of the reply.
        /// </summary>
        private void GenerateInternalFilters(SymbolLookupQuery query)
        {
            ourInternalFilters.Clear();
            ourInternalFiltersMap.Clear();
            ourInternalFilters.Add(new FilterItemInfo(null, "X.0", "External Data", null, ""));
            ourInternalFilters.Add(new FilterItemInfo(null, "X.1", "Expression Shortcuts", null, ""));
            ourInternalFiltersMap["X.0"] = ourInternalFilters[0];
            ourInternalFiltersMap["X.1"] = ourInternalFilters[1];
        }

        /// <summary>
        /// Unsubscribes before aborting so an abort cannot run the completion path on a disposed
        /// handler.
        /// </summary>
        public void Dispose()
        {
            myIsCompleted = false;
            if (myQuery != null)
            {
                myQuery.LookupComplete -= myQuery_LookupComplete;
                myQuery.Abort();
                myQuery = null;
            }
        }

        public void AddHeaderLines(StringBuilder sb)
        {
            sb.Append("HDR|Symbol|Type|Exchange|Name\n");
        }

        /// <summary>
        /// Line format F|key|level|name|hits; blank hits print as 0.
        /// </summary>
        public void AddFilterLines(StringBuilder sb)
        {
            foreach (var flinfo in myFilters)
            {
                sb.Append("F").Append("|" + flinfo.Key).Append("|" + flinfo.Level).Append("|" + flinfo.DisplayName).Append("|" + (flinfo.Hits == "" ? "0" : flinfo.Hits)).Append("\n");
            }
        }

        /// <summary>
        /// Rows are numbered from the query's Offset so numbering continues across pages, and local
        /// matches keep counting from where the service rows stop.
        /// </summary>
        public void AddResultLines(StringBuilder sb)
        {
            int i = 0;
            if (myQuery != null)
            {
                foreach (var symres in myQuery.Results)
                {
                    sb.Append(myQuery.Offset + (i++)).Append("|" + symres.Symbol).Append("|" + symres.SymType).Append("|" + symres.Exchange).Append("|" + symres.Name).Append("\n");
                }

                // Local matches follow the last service row, so they are appended only once the
                // service data is exhausted, and "*" then ends the data.
                if (myQuery.Offset + i < myQuery.TotalFound)
                {
                    return;
                }
            }

            if (myInputFilter.IndexOf("X.0") >= 0)
            {
                var lxdl = ExtDataSymbolRepository.Instance.Search(myInputQuery);
                foreach (var ed in lxdl)
                {
                    sb.Append((myQuery == null ? 0 : myQuery.Offset) + (i++)).Append("|" + ed.DisplayName).Append("|ExtData").Append("|" + ed.Category).Append("|" + ed.Description).Append("\n");
                }
            }
            if (myInputFilter.IndexOf("X.1") >= 0)
            {
                var lmrl = MacroManager.Instance.Search(myInputQuery);
                foreach (var mr in lmrl)
                {
                    sb.Append((myQuery == null ? 0 : myQuery.Offset) + (i++)).Append("|" + mr.Name).Append("|Shortcut").Append("|" + mr.Category).Append("|" + mr.Description).Append("\n");
                }
            }
            // The end marker is written only after a service query; a local-only result ends
            // without it.
            if (myQuery != null) sb.Append("*\n");
        }

        /// <summary>
        /// Same format as AddFilterLines without the hits column, listing the cached tree and then
        /// the local sources.
        /// </summary>
        public void AddInitialFilterLines(StringBuilder sb)
        {
            foreach (var flinfo in ourExternalFilters)
            {
                sb.Append("F").Append("|" + flinfo.Key).Append("|" + flinfo.Level).Append("|" + flinfo.DisplayName).Append("\n");
            }

            foreach (var flinfo in ourInternalFilters)
            {
                sb.Append("F").Append("|" + flinfo.Key).Append("|" + flinfo.Level).Append("|" + flinfo.DisplayName).Append("\n");
            }
        }

        /// <summary>
        /// Headers are keys with exactly two parts (F.Ty); each sort covers only the entries
        /// between one header and the next, so facets never mix.
        /// </summary>
        private void SortExternalFilters()
        {
            List<int> groupit = new List<int>();
            for (int i = 0; i < ourExternalFilters.Count; ++i)
            {
                if (ourExternalFilters[i].Key.Split('.').Length != 2) continue;
                groupit.Add(i);
            }

            for (int i = 0; i < groupit.Count; ++i)
            {
                int spos = groupit[i] + 1;
                int epos = i < groupit.Count - 1 ? groupit[i + 1] : ourExternalFilters.Count;
                switch (ourExternalFilters[groupit[i]].Key)
                {
                    // The exchange subtree keeps its built preorder; sorting it would separate
                    // nested entries from their parent groups.
                    case "F.Ex":
                        break;
                    case "F.Ty":
                        ourExternalFilters.Sort(spos, epos - spos, new TypeComparer());
                        break;
                    case "F.Mo":
                        ourExternalFilters.Sort(spos, epos - spos, new MonthComparer());
                        break;
                    default:
                        ourExternalFilters.Sort(spos, epos - spos, new StringComparer());
                        break;
                }
            }
        }

        /// <summary>
        /// Same segment sort as SortExternalFilters, applied to this reply's lines; it runs before
        /// X.0 and X.1 are appended, so they stay last.
        /// </summary>
        private void SortReplyFilters()
        {
            List<int> groupit = new List<int>();
            for (int i = 0; i < myFilters.Count; ++i)
            {
                if (myFilters[i].Key.Split('.').Length != 2) continue;
                groupit.Add(i);
            }

            for (int i = 0; i < groupit.Count; ++i)
            {
                int spos = groupit[i] + 1;
                int epos = i < groupit.Count - 1 ? groupit[i + 1] : myFilters.Count;
                switch (myFilters[groupit[i]].Key)
                {
                    case "F.Ex":
                        break;
                    case "F.Ty":
                        myFilters.Sort(spos, epos - spos, new TypeComparer());
                        break;
                    case "F.Mo":
                        myFilters.Sort(spos, epos - spos, new MonthComparer());
                        break;
                    default:
                        myFilters.Sort(spos, epos - spos, new StringComparer());
                        break;
                }
            }
        }

        /// <summary>
        /// Merges this reply into the cached tree. Reply keys are positional per query, so entries
        /// are matched by FullName and take the cached Key, keeping keys stable across queries.
        /// Cached entries missing from the reply appear with blank hits.
        /// </summary>
        private void GenerateReplyFilter()
        {
            myFilters = new List<FilterItemInfo>();
            List<FilterItemInfo>[] flinfos = GenerateFilterItemInfosFromReply(myQuery);
            Dictionary<string, FilterItemInfo> infoMap = new Dictionary<string, FilterItemInfo>();

            foreach (var flinfolist in flinfos)
            {
                if (flinfolist == null) continue;
                foreach (var flinfo in flinfolist)
                {
                    infoMap[flinfo.FullName] = flinfo;
                }
            }

            myFilters.Clear();

            foreach (var flinfo in ourExternalFilters)
            {
                if (infoMap.ContainsKey(flinfo.FullName))
                {
                    var flinfo2 = infoMap[flinfo.FullName];
                    flinfo2.Key = flinfo.Key;
                    myFilters.Add(flinfo2);
                    infoMap.Remove(flinfo.FullName);
                }
                else
                {
                    myFilters.Add(flinfo);
                }
            }

            bool modified = false;
            // Reply entries left over are values the cache lacks. Each one takes the first free
            // index under its parent prefix; e.g. reply key F.Ty.3 with F.Ty.0 to F.Ty.4 cached
            // becomes F.Ty.5.
            foreach (var flinfo in infoMap.Values)
            {
                string[] parts = flinfo.Key.Split('.');
                string[] parts2 = new string[parts.Length - 1];
                Array.Copy(parts, parts2, parts2.Length);
                string srchprefix = String.Join(".", parts2) + ".";
                int serial;
                for (serial = 0; ourExternalFiltersMap.ContainsKey(srchprefix + serial); ++serial) ;

                // With no sibling at index 0 under that prefix, there is no slot to attach to and
                // the entry is dropped.
                if (serial != 0)
                {
                    string fatherkey = srchprefix + (serial - 1);
                    string extendedkey = srchprefix + serial;

                    flinfo.Key = extendedkey;
                    var fatherflinfo = ourExternalFiltersMap[fatherkey];
                    if (fatherflinfo != null)
                    {
                        int fatherpos = ourExternalFilters.IndexOf(fatherflinfo);
                        var newchildinfo = flinfo.Clone();
                        newchildinfo.Hits = "";
                        // A blank-hit clone goes into the shared tree right after the previous
                        // sibling, so later handlers can select it; the reply copy, with its hits,
                        // is put right after its parent header in this reply's list.
                        ourExternalFilters.Insert(fatherpos + 1, newchildinfo);
                        ourExternalFiltersMap.Add(extendedkey, newchildinfo);
                        modified = true;

                        string prnt = srchprefix.Substring(0, srchprefix.Length - 1);
                        int j;
                        for (j = 0; j < myFilters.Count && myFilters[j].Key != prnt; ++j) ;
                        if (j != myFilters.Count)
                        {
                            myFilters.Insert(j + 1, flinfo);
                        }
                    }
                }
            }
            SortReplyFilters();
            // Insertions change the shared tree's order, so it is re-sorted only when one
            // happened.
            if (modified) SortExternalFilters();

            // A selected local source gets a fresh entry with its live match count; otherwise the
            // cached entry is shown with blank hits.
            if (myInputFilter.IndexOf("X.0") >= 0)
            {
                myFilters.Add(new FilterItemInfo(null, "X.0", "External Data", null, ExtDataSymbolRepository.Instance.Search(myInputQuery).Count.ToString()));
            }
            else
            {
                myFilters.Add(ourInternalFilters[0]);
            }

            if (myInputFilter.IndexOf("X.1") >= 0)
            {
                myFilters.Add(new FilterItemInfo(null, "X.1", "Expression Shortcuts", null, MacroManager.Instance.Search(myInputQuery).Count.ToString()));
            }
            else
            {
                myFilters.Add(ourInternalFilters[1]);
            }
        }

        /// <summary>
        /// Runs from the query's completion or from a posted call; filters are built before
        /// IsCompleted is set, so subscribers see a finished state.
        /// </summary>
        void myQuery_LookupComplete()
        {
            GenerateReplyFilter();

            myIsCompleted = true;
            if (d != null) d(this);
        }

        class MyFilterInfoComparer
        {
            /// <summary>
            /// Orders by descending hit count, reading blank or non-numeric Hits as 0. Example: x
            /// "12" and y "30" gives 18, so y sorts first.
            /// </summary>
            protected int CompareHits(FilterItemInfo x, FilterItemInfo y)
            {
                int xhits;
                if (x.Hits.Trim() == "")
                {
                    xhits = 0;
                }
                else if (!int.TryParse(x.Hits, out xhits))
                {
                    xhits = 0;
                }
                int yhits;
                if (y.Hits.Trim() == "")
                {
                    yhits = 0;
                }
                else if (!int.TryParse(y.Hits, out yhits))
                {
                    yhits = 0;
                }

                return yhits - xhits;
            }
        }

        /// <summary>
        /// Ties on hits fall back to a fixed type ranking; "future option" is tested before
        /// "future" because both share that prefix.
        /// </summary>
        class TypeComparer : MyFilterInfoComparer, IComparer<FilterItemInfo>
        {
            public int Compare(FilterItemInfo x, FilterItemInfo y)
            {
                if (CompareHits(x, y) != 0) return CompareHits(x, y);

                return CalcItemPosition(x.Name) - CalcItemPosition(y.Name);
            }

            int CalcItemPosition(string fltname)
            {
                if (fltname.ToLowerInvariant().StartsWith("future option")) return 1;
                if (fltname.ToLowerInvariant().StartsWith("future")) return 0;
                if (fltname.ToLowerInvariant().StartsWith("cash energy")) return 2;
                if (fltname.ToLowerInvariant().StartsWith("spread")) return 3;
                if (fltname.ToLowerInvariant().StartsWith("index")) return 4;
                if (fltname.ToLowerInvariant().StartsWith("forex")) return 5;
                return 6;
            }
        }
        class MonthComparer : MyFilterInfoComparer, IComparer<FilterItemInfo>
        {
            public int Compare(FilterItemInfo x, FilterItemInfo y)
            {
                if (CompareHits(x, y) != 0) return CompareHits(x, y);

                return CalcItemPosition(x.Name) - CalcItemPosition(y.Name);
            }

            /// <summary>
            /// Ranks by the first three letters as a month index; a name that matches no month gets
            /// -1 and so sorts ahead of January among equal hits.
            /// </summary>
            int CalcItemPosition(string fltname)
            {
                List<string> months = new List<string>();
                months.AddRange(new string[] { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" });
                return months.IndexOf(fltname.ToLowerInvariant().Trim().Substring(0, 3));
            }
        }

        /// <summary>
        /// Inside this handler the name resolves to this nested class rather than
        /// System.StringComparer; ties on hits fall back to culture-sensitive name order.
        /// </summary>
        class StringComparer : MyFilterInfoComparer, IComparer<FilterItemInfo>
        {
            public int Compare(FilterItemInfo x, FilterItemInfo y)
            {
                if (CompareHits(x, y) != 0) return CompareHits(x, y);

                return string.Compare(x.Name, y.Name);
            }
        }

        /// <summary>
        /// Orders by hit count alone, descending.
        /// </summary>
        class HitsComparer : MyFilterInfoComparer, IComparer<FilterItemInfo>
        {
            public int Compare(FilterItemInfo x, FilterItemInfo y)
            {
                return CompareHits(x, y);
            }
        }
    }
}
