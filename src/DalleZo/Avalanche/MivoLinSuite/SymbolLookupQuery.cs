/*
 * Runs symbol lookups and facet discovery against a remote search service over HTTP POST, and
 * turns the JSON replies into groups of facet counts and a list of matching symbols. A static
 * constructor first reads the server address and API key from an XML block in a local table file.
 * That block sets the shared URLs every query instance starts from. A facet query fills the shared
 * facet list and rebuilds the search path from it. Main queries build their URL from that path and
 * read their reply groups in facet order, so the facet query has to finish first; Submit starts
 * the asynchronous request, and the completion handler parses the reply, resubmits on failure up
 * to three attempts in all, and raises LookupComplete once it has a result or gives up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Collections;
using System.Xml;
using System.IO;
using System.Linq;
using DalleZo.Avalanche.ESignalKitSuite;

namespace DalleZo.Avalanche.MivoLinSuite
{
	//*****************************************************************************
	public class SLResult
	//*****************************************************************************
	{
		/// <summary>
		/// One matched symbol, built only by the reply parser. Symbol comes from the entry's t key,
		/// and the parser passes an empty string for any of type, exchange or name that the entry
		/// lacks.
		/// </summary>
		public readonly string Symbol;
		public readonly string SymType;
		public readonly string Exchange;
		public readonly string Name;

		//*****************************************************************************
		public SLResult(string symbol, string symType, string exchange, string name)
		//*****************************************************************************
		{
			Symbol = symbol;
			SymType = symType;
			Exchange = exchange;
			Name = name;
		}
	}

	//*****************************************************************************
	internal class SymbolLookupQuery
	//*****************************************************************************
	{
		/// <summary>
		/// Set from a main-query reply only, so it stays null for a facet query and until a reply
		/// has been parsed.
		/// </summary>
		private SLGroup[] myGroups;
		/// <summary>
		/// Set to null when the handler gives up, so callers reading it after LookupComplete must
		/// treat null as the failure signal.
		/// </summary>
		private SLResult[] myResults;
		private string myQuery;
		private string myFilter;
		private string myErrorDesc;

		/// <summary>
		/// StartRow and ReqRows hold what was asked for. TotalFound, Offset and ResSize are filled
		/// from the numFound, offset and size values of the reply.
		/// </summary>
		private int myStartRow;
		private int myRequestedRows;
		private int myTotalFound;
		private int myOffset;
		private int myResSize;

		private string myQueryURL;
		private bool myFacetQuery;
		/// <summary>
		/// When true, the group sorts skip the hit-count comparison, so entries are ordered by key
		/// alone.
		/// </summary>
		private bool myInitialQuery;
		private WebClient myWebClient;
		/// <summary>
		/// Counts failed attempts of both kinds, network and parse; reaching three stops
		/// resubmission. Only the constructors set it to zero.
		/// </summary>
		private int myRetries;

		/// <summary>
		/// Shared by every instance. The static constructor may replace the server and key, and a
		/// facet reply replaces the search path and URL, so only instances constructed afterwards
		/// pick up the new values.
		/// </summary>
		private static string ourSearchServer = "http://lookup.quotes.example";
		private static string ourApiKey = "";
		private static string ourSearchPath = "/search?group=type&group=exchange&group=classification&group=root&group=market";
		private static string ourFacetsPath = "/facets";
		private static string ourSearchURL = ourSearchServer + ourSearchPath;
		private static string ourFacetsURL = ourSearchServer + ourFacetsPath;
		/// <summary>
		/// Null until a facet reply is parsed. The main-query parser walks this list to decide
		/// which reply groups to keep and in what order.
		/// </summary>
		private static string[] ourFacets = null;

		//*****************************************************************************
		static SymbolLookupQuery()
		//*****************************************************************************
		{
			// Looks for misc.tab in the directory given by WinrosIniReader.FilePath. Without the
			// file, the defaults above stay in place.
			FileInfo fi = new FileInfo(Path.Combine(WinrosIniReader.FilePath, "misc.tab"));
			if (fi.Exists)
			{
				string s = null;
				StreamReader sr = null;

				try
				{
					sr = new StreamReader(fi.FullName);
					s = sr.ReadToEnd();
				}
				catch
				{

				}
				finally
				{
					if (sr != null) sr.Close();
				}

				// A failed read leaves s null, and the defaults are kept.
				if (s == null) return;

				StringReader strr = new StringReader(s);
				string line = strr.ReadLine();

				StringBuilder sb = new StringBuilder();
				bool foundStart = false;

				// Collects the lines from the one starting with <symbollookup up to the closing
				// tag. It drops anything after a # on each line and joins the lines without
				// separators into one XML string.
				while (line != null)
				{
					if (!foundStart)
					{
						if (line.Trim().ToLower().StartsWith("<symbollookup"))
						{
							if (line.IndexOf("#") >= 0) line = line.Substring(0, line.IndexOf("#")).Trim();
							sb.Append(line);
							foundStart = true;
						}
					}
					else
					{
						if (line.IndexOf("#") >= 0) line = line.Substring(0, line.IndexOf("#")).Trim();
						// Lines that become empty after the # text is removed are not appended.
						if (line.Length > 0) sb.Append(line);
						if (line.Trim().ToLower() == "</symbollookup>")
						{
							foundStart = false;
							break;
						}
					}

					line = strr.ReadLine();
				}

				strr.Close();

				XmlDocument doc = null;

				// foundStart is still true when the closing tag never appeared, and then the
				// partial text is not parsed. Malformed XML also leaves doc null, which keeps the
				// defaults.
				if (sb.Length > 0 && !foundStart)
				{
					doc = new XmlDocument();

					try
					{
						doc.LoadXml(sb.ToString());
					}
					catch (Exception)
					{
						doc = null;
					}
				}

				if (doc == null) return;

				// Only direct children of the first node are read. An address child replaces the
				// server and rebuilds both URLs on the default paths, and an apikeyws child sets
				// the key that Submit sends. Other children are ignored, and a repeated child
				// overwrites the earlier one.
				XmlNode root = doc.FirstChild;
				foreach (XmlNode n in root.ChildNodes)
				{
					if (n.Name.ToLower() == "address")
					{
						ourSearchServer = n.InnerText;
						ourSearchURL = ourSearchServer + ourSearchPath;
						ourFacetsURL = ourSearchServer + ourFacetsPath;
					}
					else if (n.Name.ToLower() == "apikeyws")
					{
						ourApiKey = n.InnerText;
					}
				}
			}
		}

		//*****************************************************************************
		public event LookupCompleteDelegateInternal LookupComplete;
		//*****************************************************************************

		#region Property definitions
		//*****************************************************************************
		public SLGroup[] Groups { get { return myGroups; } }
		public SLResult[] Results { get { return myResults; } }
		public static string[] Facets { get { return ourFacets; } }
		public int ReqRows { get { return myRequestedRows; } }
		public int StartRow { get { return myStartRow; } }
		public int ResSize { get { return myResSize; } }
		public int Offset { get { return myOffset; } }
		public int TotalFound { get { return myTotalFound; } }
		public string ErrorDesc { get { return myErrorDesc; } }
		//*****************************************************************************
		#endregion

		//*****************************************************************************
		// Constructor for main query
		public SymbolLookupQuery(string query, string filter, int start, int rows, bool isInitial = false)
		//*****************************************************************************
		{
			// The query is trimmed before escaping. The URL is fixed here from the shared search
			// URL, so a facet reply that arrives later does not change it. For start 20 and rows
			// 10 the URL ends with &start=20&rows=10.
			myQuery = query.Trim();
			myFilter = filter;
			myStartRow = start;
			myRequestedRows = rows;

			myQueryURL = ourSearchURL + "&s=" + Uri.EscapeDataString(myQuery) + "&start=" + 
				start.ToString() + "&rows=" + rows.ToString();

			myRetries = 0;
			myFacetQuery = false;
			myInitialQuery = isInitial;
		}

		//*****************************************************************************
		// Constructor for facet query
		public SymbolLookupQuery(bool facetQuery)
		//*****************************************************************************
		{
			DalleZo.Utility.Param.Check(facetQuery);

			myFacetQuery = true;
			myInitialQuery = false;
			myQueryURL = ourFacetsURL;
			myRetries = 0;

			myFilter = null;
			// -1 marks that paging does not apply to a facet query.
			myStartRow = myRequestedRows = -1;
		}

		//*****************************************************************************
		public void Submit()
		//*****************************************************************************
		{
			// Disposing the previous client lets Submit serve as the retry path too: each attempt
			// gets a fresh WebClient with its own completion subscription.
			if (myWebClient != null)
			{
				myWebClient.Dispose();
				myWebClient = null;
			}

			Trace.WriteLine("SL Query: " + myQueryURL.ToString());
			myWebClient = new WebClient();
			myWebClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded; charset=UTF-8";
			myWebClient.UploadDataCompleted += new UploadDataCompletedEventHandler(OnUploadDataCompleted);
			// The Authorization header is added only when a non-blank key was configured.
			if (ourApiKey.Trim() != "") myWebClient.Headers[HttpRequestHeader.Authorization] = "IDDS1 apikey=" + ourApiKey;

			// if URL has a question mark, transfer everything after that in the POST request
			int qindex = myQueryURL.IndexOf("?");
			// When the URL has a ?, everything after it moves into the POST body and the request
			// goes to the bare path. For a query string group=type&s=abc and filter exchange=X,
			// the body is group=type&s=abc&exchange=X. A filter that already starts with & is
			// appended as is.
			if (qindex < 0)
			{
				// Without a query string, as with the facet URL, the body is the filter with any
				// leading & removed, or empty when there is no filter.
				myWebClient.UploadDataAsync(new Uri(myQueryURL), "POST",
				Encoding.UTF8.GetBytes(String.IsNullOrEmpty(myFilter) ? "" : myFilter.StartsWith("&") ? myFilter.Substring(1) : myFilter));
				/*Do not pass filter in the URL, use POST to send it, per the new server spec*/
			}
			else
			{
				string s = myQueryURL.Substring(qindex + 1) + (String.IsNullOrEmpty(myFilter) ? "" : myFilter.StartsWith("&") ? myFilter : "&" + myFilter);
				myWebClient.UploadDataAsync(new Uri(myQueryURL.Substring(0, qindex)), "POST", Encoding.UTF8.GetBytes(s));
			}
		}

		//*****************************************************************************
		public void Abort()
		//*****************************************************************************
		{
			if (myWebClient != null)
			{
				// The completion handler then sees Cancelled and returns at once, so
				// LookupComplete is not raised for an aborted request.
				myWebClient.CancelAsync();
			}
		}

		//*****************************************************************************
		private void OnUploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
		//*****************************************************************************
		{
			if (e.Cancelled) return;
			// Cleared on each completed attempt, so a message from an earlier attempt does not
			// outlive a later success.
			myErrorDesc = null;

			// An empty body is treated the same as a network error.
			if (e.Error != null || e.Result.Length == 0) {
				Trace.WriteLine("SLQ: Error getting data: " + e.Error);
				if (e.Error is WebException) {
					WebExceptionStatus status = ((WebException)e.Error).Status;
					Trace.WriteLine("SLQ Error: WebException, status = " + status.ToString());
					// Protocol errors and server protocol violations are not retried. Setting the
					// count to 100 makes the increment below reach 101, past the limit of three.
					// Only ProtocolError gets the user-facing message; a violation falls back to
					// the exception's message.
					if (status == WebExceptionStatus.ProtocolError || status == WebExceptionStatus.ServerProtocolViolation) {
						if (status == WebExceptionStatus.ProtocolError) myErrorDesc = "Too many items selected, please refine your search criteria";
						myRetries = 100; // force to give up, not try more
					}
				}
				// Other failures are retried. Starting from 0, the first and second failures
				// resubmit, and the third gives up, clears the results and raises LookupComplete
				// with ErrorDesc set.
				if (++myRetries >= 3) {
					Trace.WriteLine("SLQ: Giving up getting data");
					if (myErrorDesc == null) myErrorDesc = e.Error != null ? e.Error.Message : "No data received";
					myWebClient.Dispose();
					myWebClient = null;
					myResults = null;
					if (LookupComplete != null) {
						LookupComplete();
					}
					return;
				}
				else {
					Submit();
				}
				return;
			}

			// The reply is decoded as ASCII before JSON parsing. Any failure from here on,
			// including a missing key or a value of the wrong type, lands in the catch block and
			// counts as an attempt.
			string s = Encoding.ASCII.GetString(e.Result);

			try
			{
				object po = fastJSON.JSON.Instance.Parse(s);

				Dictionary<string, object> pd = po as Dictionary<string, object>;
				if (pd == null) throw new Exception();

				// A facet reply keeps the facet names in order without duplicates and stores them
				// in the shared list. It then rebuilds the shared search path, so later main
				// queries ask the server to group by those facets.
				if (myFacetQuery)
				{
					if (!pd.ContainsKey("facets")) throw new Exception();

					List<string> fl = new List<string>();
					ArrayList fo = pd["facets"] as ArrayList;

					foreach (string fs in fo)
					{
						if (!fl.Contains(fs)) fl.Add(fs);
					}

					ourFacets = fl.ToArray();

					// For facets type and exchange, the path becomes
					// /search?group=type&group=exchange.
					ourSearchPath = "/search?group=" + String.Join("&group=", ourFacets);
					ourSearchURL = ourSearchServer + ourSearchPath;

					if (LookupComplete != null) LookupComplete();
					return;
				}

				if (!pd.ContainsKey("numFound") || !pd.ContainsKey("offset") ||
					!pd.ContainsKey("size") || !pd.ContainsKey("groups") ||
					!pd.ContainsKey("results")) throw new Exception();

				// These counts must arrive as JSON strings. Any other type gives null from the
				// cast, and int.Parse then throws, which is handled as a parse failure.
				string s1 = pd["numFound"] as string;
				string s2 = pd["offset"] as string;
				string s3 = pd["size"] as string;

				myTotalFound = int.Parse(s1);
				myOffset = int.Parse(s2);
				myResSize = int.Parse(s3);

				List<SLGroup> sgl = new List<SLGroup>();
				Dictionary<string, object> gl = pd["groups"] as Dictionary<string, object>;
				if (gl == null) throw new Exception();

				// Groups come out in facet order, not reply order. A reply group whose name is not
				// in the facet list is dropped.
				foreach (string group in ourFacets)
				{
					if (gl.ContainsKey(group))
					{
						// The title is the first letter upper-cased and the rest lower-cased, so
						// TYPE becomes Type.
						string gtitle = group[0].ToString().ToUpperInvariant() + group.Substring(1).ToLowerInvariant();
						Dictionary<string, object> tl = (Dictionary<string, object>)gl[group];
						List<KeyValuePair<string, object>> hitlist = tl.ToList();

						// Each sort puts higher hit counts first by comparing second against
						// first. Ties are broken by month order, type weight or plain key order,
						// and exchange keeps the order the reply gave.
						switch (group.ToLowerInvariant()) {
							case "month":
								// Special handling for Month - Jan, Feb ..., with initial query added to the top
								hitlist.Sort(delegate(KeyValuePair<string, object> first, KeyValuePair<string, object> second) {
									int cres = myInitialQuery ? 0 : CompareHits(second.Value, first.Value);
									if (cres != 0) return cres;
									return CompareMonths(first.Key, second.Key);
								});
								break;
							case "type":
								// Special handling for Type - by type weight, with initial query added to the top
								hitlist.Sort(delegate(KeyValuePair<string, object> first, KeyValuePair<string, object> second) {
									int cres = myInitialQuery ? 0 : CompareHits(second.Value, first.Value);
									if (cres != 0) return cres;
									return CompareTypes(first.Key, second.Key);
								});
								break;
							case "exchange":
								break;
							default:
								hitlist.Sort(delegate(KeyValuePair<string, object> first, KeyValuePair<string, object> second) {
									int cres = myInitialQuery ? 0 : CompareHits(second.Value, first.Value);
									if (cres != 0) return cres;
									return first.Key.CompareTo(second.Key);
								});
								break;
						}

						// Keys and hit counts become parallel arrays, both in sorted order.
						sgl.Add(new SLGroup(gtitle, hitlist.Select(i => i.Key).ToArray(), hitlist.Select(i => i.Value.ToString()).ToArray()));
					}
				}

				myGroups = sgl.ToArray();

				ArrayList rl = pd["results"] as ArrayList;
				if (rl == null) throw new Exception();

				List<SLResult> reslist = new List<SLResult>();

				// Entries without a t key are skipped.
				foreach (Dictionary<string, object> ro in rl)
				{
					if (ro.ContainsKey("t")) {
						string name = ro.ContainsKey("d") ? ro["d"].ToString() : "";
						string exchg = ro.ContainsKey("e") ? ro["e"].ToString() : "";
						string type = ro.ContainsKey("type") ? ro["type"].ToString() : "";

						reslist.Add(new SLResult(ro["t"].ToString(), type, exchg, name));
					}
				}

				myResults = reslist.ToArray();
			}
			catch (Exception)
			{
				Trace.WriteLine("SAC: Error parsing reply");
				// Parse failures share the retry count with network failures. On giving up,
				// ErrorDesc stays null because it was cleared at the start, so callers see null
				// results with no message.
				if (++myRetries >= 3) {
					Trace.WriteLine("SAC: Giving up getting data");
					myWebClient.Dispose();
					myWebClient = null;
					myResults = null;
					if (LookupComplete != null) {
						LookupComplete();
					}
				}
				else {
					Submit();
				}
				return;
			}

			// Reached only after a main-query reply parsed fully; facet replies raise the event
			// inside the try and return.
			if (LookupComplete != null)
				LookupComplete();
		}

		//*****************************************************************************
		private void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		//*****************************************************************************
		{
			// Parses and retries like OnUploadDataCompleted, with two differences. Every network
			// error, protocol errors included, gets up to three attempts, and ErrorDesc is not
			// cleared before handling.
			if (e.Cancelled) return;

			if (e.Error != null || e.Result.Length == 0)
			{
				Trace.WriteLine("SLQ: Error getting data");
				if (++myRetries >= 3)
				{
					Trace.WriteLine("SLQ: Giving up getting data");
					myErrorDesc = e.Error != null ? e.Error.Message : "No data received";
					myWebClient.Dispose();
					myWebClient = null;
					myResults = null;
					if (LookupComplete != null) LookupComplete();
				}
				else
				{
					Submit();
				}

				return;
			}

			string s = Encoding.ASCII.GetString(e.Result);

			try
			{
				object po = fastJSON.JSON.Instance.Parse(s);

				Dictionary<string, object> pd = po as Dictionary<string, object>;
				if (pd == null) throw new Exception();

				if (myFacetQuery)
				{
					if (!pd.ContainsKey("facets")) throw new Exception();

					List<string> fl = new List<string>();
					ArrayList fo = pd["facets"] as ArrayList;

					foreach (string fs in fo)
					{
						if (!fl.Contains(fs)) fl.Add(fs);
					}

					ourFacets = fl.ToArray();

					ourSearchPath = "/search?group=" + String.Join("&group=", ourFacets);
					ourSearchURL = ourSearchServer + ourSearchPath;

					if (LookupComplete != null) LookupComplete();
					return;
				}

				if (!pd.ContainsKey("numFound") || !pd.ContainsKey("offset") ||
					!pd.ContainsKey("size") || !pd.ContainsKey("groups") ||
					!pd.ContainsKey("results")) throw new Exception();

				string s1 = pd["numFound"] as string;
				string s2 = pd["offset"] as string;
				string s3 = pd["size"] as string;

				myTotalFound = int.Parse(s1);
				myOffset = int.Parse(s2);
				myResSize = int.Parse(s3);

				List<SLGroup> sgl = new List<SLGroup>();
				Dictionary<string, object> gl = pd["groups"] as Dictionary<string, object>;
				if (gl == null) throw new Exception();

				foreach (string group in ourFacets)
				{
					if (gl.ContainsKey(group))
					{
						string gtitle = group[0].ToString().ToUpperInvariant() + group.Substring(1).ToLowerInvariant();
						Dictionary<string, object> tl = (Dictionary<string, object>)gl[group];
						List<KeyValuePair<string, object>> hitlist = tl.ToList();

						switch (group.ToLowerInvariant())
						{
							case "month":
								// Special handling for Month - Jan, Feb ..., with initial query added to the top
								hitlist.Sort(
									(first, second) => {
										int cres = myInitialQuery ? 0 : CompareHits(second.Value, first.Value);
										if (cres != 0) return cres;
										return CompareMonths(first.Key, second.Key);
									}
								);
								break;
							case "type":
								// Special handling for Type - by type weight, with initial query added to the top
								hitlist.Sort(
									(first, second) => {
										int cres = myInitialQuery ? 0 : CompareHits(second.Value, first.Value);
										if (cres != 0) return cres;
										return CompareTypes(first.Key, second.Key);
									}
								);
								break;
							case "exchange":
								break;
							default:
								hitlist.Sort(
									(first, second) => {
										int cres = myInitialQuery ? 0 : CompareHits(second.Value, first.Value);
										if (cres != 0) return cres;
										return first.Key.CompareTo(second.Key);
									}
								);
								break;
						}

						sgl.Add(new SLGroup(gtitle, hitlist.Select(i => i.Key).ToArray(), 
							hitlist.Select(i => i.Value.ToString()).ToArray() ));
					}
				}

				myGroups = sgl.ToArray();

				ArrayList rl = pd["results"] as ArrayList;
				if (rl == null) throw new Exception();

				List<SLResult> reslist = new List<SLResult>();

				foreach (Dictionary<string, object> ro in rl)
				{
					if (ro.ContainsKey("t"))
					{
						string name = ro.ContainsKey("d") ? ro["d"].ToString() : "";
						string exchg = ro.ContainsKey("e") ? ro["e"].ToString() : "";
						string type = ro.ContainsKey("type") ? ro["type"].ToString() : "";

						reslist.Add(new SLResult(ro["t"].ToString(), type, exchg, name));
					}
				}

				myResults = reslist.ToArray();
			}
			catch (Exception)
			{
				Trace.WriteLine("SAC: Error parsing reply");
				if (++myRetries >= 3)
				{
					Trace.WriteLine("SAC: Giving up getting data");
					myWebClient.Dispose();
					myWebClient = null;
					myResults = null;
					if (LookupComplete != null) LookupComplete();
				}
				else
				{
					Submit();
				}

				return;
			}

			if (LookupComplete != null)
				LookupComplete();
		}

		//*****************************************************************************
		private int CompareHits(object h1, object h2)
		//*****************************************************************************
		{
			// Values that do not parse as integers count as 0. Callers pass the second item first
			// to get descending order: hits of 5 and 12 give 12 - 5 = 7, placing the 12-hit entry
			// first.
			int i1 = 0, i2 = 0;
			int.TryParse(h1.ToString().Trim(), out i1);
			int.TryParse(h2.ToString().Trim(), out i2);

			return i1 - i2;
		}

		//*****************************************************************************
		private int CompareMonths(string m1, string m2)
		//*****************************************************************************
		{
			// Compares the first three letters after trimming and lower-casing, so March and mar
			// rank alike. A key not in the list gets index -1 and sorts before jan. Feb against
			// Jan gives 1 - 0 = 1, so Jan comes first.
			string[] months = { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

			return Array.IndexOf(months, m1.Trim().ToLowerInvariant().Substring(0, 3)) -
				Array.IndexOf(months, m2.Trim().ToLowerInvariant().Substring(0, 3));
		}

		//*****************************************************************************
		private int CompareTypes(string t1, string t2)
		//*****************************************************************************
		{
			// future option is listed before future because the test is StartsWith and the loop
			// stops at the first match. Its weight of 1 still ranks it after plain future at 0.
			// Unlisted types keep weight 100 and sort last; Index against Forex gives 4 - 5 = -1,
			// so Index comes first.
			string[] types = { "future option", "future", "cash energy", "spread", "index", "forex" };
			int[] typeWeights = { 1, 0, 2, 3, 4, 5 };

			int weight1 = 100, weight2 = 100;

			for( int i=0; i<types.Length; i++ )
			{
				if( t1.Trim().ToLowerInvariant().StartsWith( types[i] ) )
				{
					weight1 = typeWeights[i];
					break;
				}
			}

			for( int i=0; i<types.Length; i++ )
			{
				if( t2.Trim().ToLowerInvariant().StartsWith( types[i] ) )
				{
					weight2 = typeWeights[i];
					break;
				}
			}

			return weight1 - weight2;
		}

		//*****************************************************************************
		public string Query { get { return myQuery; } }
		//*****************************************************************************

		//*****************************************************************************
		public string Filter { get { return myFilter; } }
		//*****************************************************************************
	}
}
