/*
 * Singleton that fetches symbol suggestions from a web lookup service and sends the user's choices
 * back as feedback. AddQuery and AddFeedback queue work, and a request starts only while
 * myExecutingOperation is null. OnDownloadDataCompleted retries, dequeues and starts the next
 * item. Parsed replies are cached per search type and keyword, up to MAX_AC_CACHE entries, and are
 * delivered through the AutoCompleteSearchDone event via MessageQueuePoster. The static
 * constructor reads the server address and API key from a symbollookup block in misc.tab, whose
 * folder comes from winros.ini.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Xml;

using DalleZo.Utility;

namespace DalleZo.Avalanche.SymbolChoice {
	public class SymbolsAutoComplete {
		/// <summary>
		/// Once an insert pushes the count past this cap, the oldest entry is evicted, so at most
		/// 50 results stay cached.
		/// </summary>
		private const int MAX_AC_CACHE = 50;

		/// <summary>
		/// Created on the first read of Instance.
		/// </summary>
		private static SymbolsAutoComplete ourInstance = null;
		public static SymbolsAutoComplete Instance {
			get {
				if (ourInstance == null) {
					ourInstance = new SymbolsAutoComplete();
				}

				return ourInstance;
			}
		}

		public delegate void AutoCompleteSearchDoneDelegate(string keyword, int searchType, AutoCompleteSymbol[] symbols);
		private AutoCompleteSearchDoneDelegate mySearchDone;
		public event AutoCompleteSearchDoneDelegate AutoCompleteSearchDone {
			add { mySearchDone += value; }
			remove { mySearchDone -= value; }
		}

		/// <summary>
		/// myQueriesMap finds cached results by Key, and myCachedQueries keeps the same results in
		/// insertion order for eviction. The pending lists are first-in first-out queues whose head
		/// is the item being sent.
		/// </summary>
		Dictionary<string, ACQuery> myQueriesMap = new Dictionary<string, ACQuery>();
		List<ACQuery> myPendingQueries = new List<ACQuery>();
		List<ACQuery> myCachedQueries = new List<ACQuery>();
		List<ACFeedback> myPendingFeedbacks = new List<ACFeedback>();

		internal class WinrosIniReader {
			[DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
			private static extern int GetPrivateProfileString(String lpAppName,	String lpKeyName, String lpDefault,
															  Byte[] returnedString, int nSize,	String lpFileName);
			public static string FilePath {
				get {
					return Read("FilePath");
				}
			}

			public static string Read(String key) {
				// winros.ini is read through kernel32, which only Windows has; elsewhere there is
				// no such file, so every key is missing.
				if (Environment.OSVersion.Platform != PlatformID.Win32NT)
					return "";
				// The buffer is a fixed 256 bytes, so longer values are cut off; zero bytes left
				// in the tail are stripped after decoding.
				Byte[] buffer = new Byte[256];
				// A bare file name such as winros.ini is looked up by Windows in the Windows
				// directory.
				GetPrivateProfileString("winros", key, "", buffer, buffer.Length, "winros.ini");
				string winros = Encoding.UTF8.GetString(buffer);
				return winros.Replace("\0", "").Trim();
			}
		}

		private ContextMenu myPopupMenu;

		/// <summary>
		/// Called by FireSearchTypeChanged after the menu changes the search type.
		/// </summary>
		public VoidFunction SearchTypeChanged;
		/// <summary>
		/// Holds the ACQuery or ACFeedback whose request is being sent, and is null when idle.
		/// </summary>
		object myExecutingOperation;
		/// <summary>
		/// Failure count for the item being sent. PostNewQuery and PostNewFeedback reset it; the
		/// retry calls PostQuery and PostFeedback do not.
		/// </summary>
		int myRetries;
		WebClient myWebClient;
		
		static string ourSearchServer = "http://lookup.example";
		static string ourApiKey = "";

		/// <summary>
		/// When winros.ini gives no FilePath, Path.Combine yields just misc.tab, resolved against
		/// the current directory. The scan collects lines from the first one starting with
		/// &lt;symbollookup up to &lt;/symbollookup&gt;, cutting text after #, then parses them as
		/// XML. A read error, missing file, unclosed block or bad XML leaves the defaults in place.
		/// </summary>
		static SymbolsAutoComplete() {
			FileInfo ini = new FileInfo(Path.Combine(WinrosIniReader.FilePath, "misc.tab"));

			if (ini.Exists) {
				string content = null;
				StreamReader reader = null;
				try {
					reader = new StreamReader(ini.FullName);
					content = reader.ReadToEnd();
				} catch {
				} finally {
					if (reader != null) reader.Close();
				}

				if (content == null) return;

				StringReader contentReader = new StringReader(content);
				string line = contentReader.ReadLine();
				StringBuilder sb = new StringBuilder();
				bool symbolLookup = false;
				while (line != null) {
					if (!symbolLookup) {
						if (line.Trim().ToLower().StartsWith("<symbollookup")) {
							// Text after # is cut on the opening line too, so an inline comment
							// does not end up in the XML.
							if (line.IndexOf("#") >= 0) line = line.Substring(0, line.IndexOf("#")).Trim();
							sb.Append(line);
							symbolLookup = true;
						}
					} else {
						if (line.IndexOf("#") >= 0) line = line.Substring(0, line.IndexOf("#")).Trim();
						if (line.Length > 0) sb.Append(line);

						// The closing tag must stand alone on its line after comment stripping. A
						// tag that shares a line is appended but ends nothing, which leaves the
						// block unclosed.
						if (line.Trim().ToLower() == "</symbollookup>") {
							symbolLookup = false;
							break;
						}
					}
					line = contentReader.ReadLine();
				}
				contentReader.Close();

				XmlDocument symbolLookupNode = null;
				// Only a block that was both opened and closed is parsed.
				if (sb.Length > 0 && !symbolLookup) {
					symbolLookupNode = new XmlDocument();
					try {
						symbolLookupNode.LoadXml(sb.ToString());
					} catch(Exception) {
						symbolLookupNode = null;
					}
				}
				if (symbolLookupNode == null) return;

				// The collected text begins with the symbollookup element, so FirstChild is that
				// element. Child names are matched ignoring case.
				XmlNode root = symbolLookupNode.FirstChild;
				foreach (XmlNode child in root.ChildNodes) {
					if (child.Name.ToLower() == "address") {
						ourSearchServer = child.InnerText;
					} else if (child.Name.ToLower() == "apikeyws") {
						ourApiKey = child.InnerText;
					}
				}
			}
		}

		public SymbolsAutoComplete() {}

		public int CurrentSearchMode {
			get { return SymbolChoiceDlg.AutoCompleteDefaults.SearchType; }
		}

		/// <summary>
		/// The menu is built once and reused, and its check marks are refreshed on each call from
		/// the current search type.
		/// </summary>
		public void InvokeAutoCompleteSettings(Control parent, Point position) {
			if (myPopupMenu == null) {
				EventHandler onMenuClick = new EventHandler(OnAutoCompleteSettingsMenuClick);
				
				myPopupMenu = new ContextMenu(new MenuItem[] {
					new MenuItem("&0 Recently Used Symbols", onMenuClick), new MenuItem("-"),
					new MenuItem("&1 Lookup: All", onMenuClick), new MenuItem("-"),
					new MenuItem("&2 Lookup: Futures", onMenuClick),
					new MenuItem("&3 Lookup: Index", onMenuClick), 
					new MenuItem("&4 Lookup: Stock", onMenuClick),
					new MenuItem("&5 Lookup: Fund", onMenuClick),
					new MenuItem("&6 Lookup: Forex", onMenuClick),
					new MenuItem("&7 Lookup: ETF", onMenuClick)
				});
			}
			
			// The digit after & in each caption is the search type, e.g. &4 Lookup: Stock gives 4.
			// Separators have the one-character text - and fail the length test.
			foreach (MenuItem item in myPopupMenu.MenuItems) {
				if (item.Text.Length > 1) {
					item.Checked = (int.Parse((item.Text).Substring(1, 1)) == SymbolChoiceDlg.AutoCompleteDefaults.SearchType);
				}
			}
			
			myPopupMenu.Show(parent, position);
		}

		internal void FireSearchTypeChanged() {
			if (SearchTypeChanged != null) SearchTypeChanged();
		}

		private void OnAutoCompleteSettingsMenuClick(object sender, EventArgs e) {
			MenuItem menuItem = sender as MenuItem;
			if (menuItem != null && menuItem.Text.Length > 1) {
				// Same caption parse as above; only an actual change fires SearchTypeChanged.
				int newType = int.Parse((menuItem.Text).Substring(1, 1));
				if (newType != SymbolChoiceDlg.AutoCompleteDefaults.SearchType) {
					SymbolChoiceDlg.AutoCompleteDefaults.SearchType = newType;

					FireSearchTypeChanged();
				}
			}
		}

		public void AddQuery(string keyword) {
			AddQuery(keyword, SymbolChoiceDlg.AutoCompleteDefaults.SearchType);
		}

		/// <summary>
		/// Keywords are trimmed and upper-cased, so abc and ABC share one key such as 4:ABC for
		/// search type 4. Empty keywords and cache hits are answered through MessageQueuePoster. A
		/// query already pending is dropped, since its reply will serve both callers.
		/// </summary>
		public void AddQuery(string keyword, int searchType) {
			if (keyword == null || keyword.Trim() == "") {
				MessageQueuePoster.Post(new VoidFunction(OnReturnEmptyResult));
				return;
			}
			keyword = keyword.Trim().ToUpperInvariant();
            string searchKey = searchType.ToString() + ":" + keyword;

            if (myQueriesMap.ContainsKey(searchKey)) {
				MessageQueuePoster.Post(new ReturnResultDelegate(OnReturnResult), myQueriesMap[searchKey]);
				return;
			}

			foreach(ACQuery query in myPendingQueries) {
				if (query.Key == searchKey) return;
			}

			ACQuery acq = new ACQuery(keyword, searchType); 
			myPendingQueries.Add(acq);

			// While another request is in flight the query only waits in the queue; completion
			// handling starts it later.
			if (myExecutingOperation == null) {
				PostNewQuery(myPendingQueries[0]);
			}
		}

		/// <summary>
		/// keyword must not be null, since Trim is called on it. Feedback is queued only when the
		/// keyword is cached under the current search type and chosen is among its symbols;
		/// otherwise it is dropped.
		/// </summary>
		public void AddFeedback(string keyword, string chosen) {
			keyword = keyword.Trim().ToUpperInvariant();
            int searchType = SymbolChoiceDlg.AutoCompleteDefaults.SearchType;
			string searchKey = searchType.ToString() + ":" + keyword;
			if (!myQueriesMap.ContainsKey(searchKey)) {
				return;
			}

			ACQuery query = myQueriesMap[searchKey];
			bool found = false;
			foreach (AutoCompleteSymbol symbol in query.Symbols) {
				if (symbol.SymbolName == chosen) {
					found = true;
					break;
				}
			}

			if (!found) return;

			ACFeedback feedback = new ACFeedback(keyword, chosen);
			myPendingFeedbacks.Add(feedback);

			if (myExecutingOperation == null) {
				PostNewFeedback(myPendingFeedbacks[0]);
			}
		}

		private void PostNewQuery(ACQuery query) {
			myRetries = 0;
			PostQuery(query);
		}

		/// <summary>
		/// Types 2 to 7 add a t parameter naming the instrument kind, and any other value sends the
		/// bare request. For example, type 4 with keyword IBM gives /suggest?s=IBM&amp;t=stock on
		/// the configured server.
		/// </summary>
		private void PostQuery(ACQuery query) {
			string instrType = "";
			if (query.SearchType > 1 && query.SearchType < 8) {
				switch(query.SearchType) {
					case 2: instrType = "future"; break;
					case 3: instrType = "index"; break;
					case 4: instrType = "stock"; break;
					case 5: instrType = "fund"; break;
					case 6: instrType = "forex"; break;
					case 7: instrType = "etf"; break;
				}
			}

			string address = ourSearchServer + "/suggest?s=" + Uri.EscapeDataString(query.Keyword);
			if (instrType != "") {
				address += "&t=" + instrType;
			}
			System.Diagnostics.Trace.WriteLine("Posting AC query for " + query.Keyword + " [" + instrType + "]");

			// Each request gets a new WebClient; the old one is unhooked first, so a late
			// completion from it cannot reach the handler.
			if (myWebClient != null) {
				myWebClient.DownloadDataCompleted -= OnDownloadDataCompleted;
				myWebClient.Dispose();
			}
			myWebClient = new WebClient();
			myWebClient.DownloadDataCompleted += OnDownloadDataCompleted;
			myExecutingOperation = query;
			// The Authorization header is added only when misc.tab supplied a non-blank API key.
			if (ourApiKey.Trim() != "") {
				myWebClient.Headers.Add(HttpRequestHeader.Authorization, "IDDS1 apikey=" + ourApiKey);
			}
			// The query travels as UserState and comes back in the completion handler.
			myWebClient.DownloadDataAsync(new Uri(address), query);
		}

		private void PostNewFeedback(ACFeedback feedback) {
			myRetries = 0;
			PostFeedback(feedback);
		}

		private void PostFeedback(ACFeedback feedback) {
			// Feedback shares the client handling and the completion handler with queries;
			// myExecutingOperation tells the handler which kind finished.
			string address = ourSearchServer + "/feedback?keyword=" + Uri.EscapeDataString(feedback.Searched) + "&selected=" + Uri.EscapeDataString(feedback.Chosen);
			System.Diagnostics.Trace.WriteLine("Posting AC feedback for " + feedback.Searched + ": " + feedback.Chosen);

			if (myWebClient != null) {
				myWebClient.DownloadDataCompleted -= OnDownloadDataCompleted;
				myWebClient.Dispose();
			}
			myWebClient = new WebClient();
			myWebClient.DownloadDataCompleted += OnDownloadDataCompleted;
			myExecutingOperation = feedback;
			if (ourApiKey.Trim() != "") {
				myWebClient.Headers.Add(HttpRequestHeader.Authorization, "IDDS1 apikey=" + ourApiKey);
			}
			myWebClient.DownloadDataAsync(new Uri(address), feedback);
		}

		/// <summary>
		/// Branches on the kind of item that was sent. Each branch treats an error or an empty body
		/// as a failure, retries it, and after three attempts drops the head item and moves on.
		/// </summary>
		private void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e) {
			if (e.Cancelled) return;
			if (myExecutingOperation is ACFeedback) {
				if (e.Error != null || e.Result.Length == 0) {
					System.Diagnostics.Trace.WriteLine("SAC: Error sending feedback");
					if (e.Error != null && e.Error is WebException) {
						WebExceptionStatus status = ((WebException)e.Error).Status;
						System.Diagnostics.Trace.WriteLine("SAC: WebException, status = " + status.ToString());
						// Protocol errors set the count to 3, so the increment below gives up at
						// once. Other failures are retried, giving three attempts in all: the
						// counts run 1, 2, then 3, which gives up.
						if (status == WebExceptionStatus.ProtocolError || status == WebExceptionStatus.ServerProtocolViolation) {
							myRetries = 3;
						}
					}
					if (++myRetries >= 3) {
						System.Diagnostics.Trace.WriteLine("SAC: Giving up sending feedback");
						myPendingFeedbacks.RemoveAt(0);
						myExecutingOperation = null;
						// After giving up, queued feedback is started before queued queries.
						if (myPendingFeedbacks.Count > 0) {
							PostNewFeedback(myPendingFeedbacks[0]);
						} else if (myPendingQueries.Count > 0) {
							PostNewQuery(myPendingQueries[0]);
						}
					} else {
						PostFeedback(myPendingFeedbacks[0]);
					}
					return;
				}

				myExecutingOperation = null;
				myPendingFeedbacks.RemoveAt(0);
				if (myPendingFeedbacks.Count > 0) {
					PostNewFeedback(myPendingFeedbacks[0]);
				} else if (myPendingQueries.Count > 0) {
					PostNewQuery(myPendingQueries[0]);
				}
			} else {
				if (e.Error != null || e.Result.Length == 0) {
					System.Diagnostics.Trace.WriteLine("SAC: Error getting data");
					if (e.Error != null && e.Error is WebException) {
						WebExceptionStatus status = ((WebException)e.Error).Status;
						System.Diagnostics.Trace.WriteLine("SAC: WebException, status = " + status.ToString());
						if (status == WebExceptionStatus.ProtocolError || status == WebExceptionStatus.ServerProtocolViolation) {
							myRetries = 3;
						}
					}
					if (++myRetries >= 3) {
						System.Diagnostics.Trace.WriteLine("SAC: Giving up getting data");
						myPendingQueries.RemoveAt(0);
						myExecutingOperation = null;
						if (myPendingFeedbacks.Count > 0) {
							PostNewFeedback(myPendingFeedbacks[0]);
						} else if (myPendingQueries.Count > 0) {
							PostNewQuery(myPendingQueries[0]);
						}
					} else {
						PostQuery(myPendingQueries[0]);
					}
					return;
				}

				// UserState is the ACQuery passed to DownloadDataAsync, which is the head of the
				// pending queue.
				ACQuery acq = e.UserState as ACQuery;

				// The reply must be a JSON object with a results array whose entries carry t, d
				// and e. Entries missing any of these are skipped. Any other shape, including a
				// non-object entry, throws into the retry path below.
				string result = Encoding.ASCII.GetString(e.Result);
				try {
					object obj = fastJSON.JSON.Instance.Parse(result);
					var dict = obj as Dictionary<string, object>;
					if (dict == null) throw new Exception();
					if (!dict.ContainsKey("results")) throw new Exception();
					var list = dict["results"] as ArrayList;
					if (list == null) throw new Exception();

					List<AutoCompleteSymbol> symbols = new List<AutoCompleteSymbol>();
					foreach (Dictionary<string, object> symData in list) {
						if (symData == null || !symData.ContainsKey("t") || !symData.ContainsKey("d") || !symData.ContainsKey("e")) continue;
						AutoCompleteSymbol sym = new AutoCompleteSymbol(symData["t"] as string, symData["d"] as string, symData["e"] as string);
						symbols.Add(sym);
					}

					acq.Symbols = symbols.ToArray();
				} catch (Exception) {
					System.Diagnostics.Trace.WriteLine("SAC: Error parsing reply");
					if (++myRetries >= 3) {
						System.Diagnostics.Trace.WriteLine("SAC: Giving up getting data");
						myPendingQueries.RemoveAt(0);
						myExecutingOperation = null;
						if (myPendingFeedbacks.Count > 0) {
							PostNewFeedback(myPendingFeedbacks[0]);
						} else if (myPendingQueries.Count > 0) {
							PostNewQuery(myPendingQueries[0]);
						}
					} else {
						PostQuery(myPendingQueries[0]);
					}
					return;
				}

				// On success the query leaves the pending queue and enters the cache before its
				// result is posted.
				myExecutingOperation = null;
				myPendingQueries.RemoveAt(0);

				myCachedQueries.Add(acq);
				myQueriesMap[acq.Key] = acq;
				MessageQueuePoster.Post(new ReturnResultDelegate(OnReturnResult), acq);

				// Eviction follows insertion order: the 51st insert removes the oldest key from
				// both the map and the list.
				if (myCachedQueries.Count > MAX_AC_CACHE) {
					myQueriesMap.Remove(myCachedQueries[0].Key);
					myCachedQueries.RemoveAt(0);
				}

				// Starts the next queued query with a fresh retry count.
				if (myPendingQueries.Count > 0) {
					PostNewQuery(myPendingQueries[0]);
				}
			}
		}

		/// <summary>
		/// The empty answer carries an empty keyword, the current search type and no symbols, since
		/// ACQuery starts with an empty array.
		/// </summary>
		private void OnReturnEmptyResult() {
			OnReturnResult(new ACQuery("", SymbolChoiceDlg.AutoCompleteDefaults.SearchType));
		}

		private delegate void ReturnResultDelegate(ACQuery query);
		/// <summary>
		/// Symbols is an empty array when the reply had no usable entries or the keyword was empty.
		/// </summary>
		private void OnReturnResult(ACQuery query) {
			if (mySearchDone != null) mySearchDone(query.Keyword, query.SearchType, query.Symbols);
		}
	}

	/// <summary>
	/// One suggestion request and, once answered, its symbols. Key has the form searchType:keyword
	/// and must match the key built by AddQuery and AddFeedback.
	/// </summary>
	class ACQuery {
		string myKeyword;
		int mySearchType;

		AutoCompleteSymbol[] mySymbols = new AutoCompleteSymbol[0];

		public ACQuery(string keyword, int searchType) {
			myKeyword = keyword;
			mySearchType = searchType;
		}

		public string Key {
			get {
                return mySearchType.ToString() + ":" + myKeyword;
			}
		}

		public string Keyword {
			get { return myKeyword; }
		}

		public int SearchType {
			get { return mySearchType; }
		}

		public AutoCompleteSymbol[] Symbols {
			get {
				return mySymbols;
			}

			set {
				mySymbols = value;
			}
		}
	}

	/// <summary>
	/// A keyword and the symbol chosen for it, waiting to be sent to the feedback endpoint.
	/// </summary>
	class ACFeedback {
		string mySearched;
		string myChosen;

		public ACFeedback(string searched, string chosen) {
			mySearched = searched;
			myChosen = chosen;
		}

		public string Searched {
			get { return mySearched; }
		}

		public string Chosen {
			get { return myChosen; }
		}
	}
}
