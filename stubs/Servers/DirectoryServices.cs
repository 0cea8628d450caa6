// Part of the stand-in servers (stubs/Servers): stands in for the FS kit's XML-RPC directory
// services that the XML-RPC proxies call (symbol search by text, category details and forex search,
// flash instrument search, option chains, exact-symbol checks, user rights, TIP number, data
// server look-up and time), answering from MarketData.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace StandInServers
{
	/// <summary>
	/// The directory methods. Each takes the user name and the password hash (hex of
	/// MD5(16 zero bytes + MD5(password))) first and refuses a bad pair with an "error:" string;
	/// a query is "fs " and the text. Symbol searches answer an XML list of items in a string.
	/// </summary>
	public class DirectoryServices
	{
		private const string BAD_CREDENTIALS = "error: bad user name or password";

		private readonly MarketData myData;
		private readonly Dictionary<string, string[]> myServers;

		/// <param name="servers">Each service of the setting file with its address and port.</param>
		public DirectoryServices(MarketData data, Dictionary<string, string[]> servers)
		{
			myData = data;
			myServers = servers;
		}

		public Dictionary<string, Func<object[], object>> Methods
		{
			get
			{
				Dictionary<string, Func<object[], object>> methods = new Dictionary<string, Func<object[], object>>();
				methods["Avalanche.getDataServer"] = GetDataServer;
				methods["query_category_items_by_symbolsearchtext"] = p => Checked(p, QueryCategory);
				methods["query_category_items_details"] = p => Checked(p, QueryDetails);
				methods["query_forex_symbol_search"] = p => Checked(p, QueryForex);
				methods["query_flash"] = p => SignedIn(p) ? QueryFlash(p) : new object[] { BAD_CREDENTIALS };
				methods["query_option_chain"] = p => Checked(p, QueryOptionChain);
				methods["is_exact_symbol"] = p => Checked(p, IsExactSymbol);
				methods["query_user_rights_info"] = p => Checked(p, QueryUserRights);
				methods["query_tip_number"] = p => Checked(p, QueryTipNumber);
				methods["query_time"] = p => new long[] { (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds };
				return methods;
			}
		}

		#region Credentials

		private bool SignedIn(object[] p)
		{
			return myData.SignIn((string)p[0], (string)p[1], PasswordHash) != null;
		}

		private object Checked(object[] p, Func<object[], string[]> method)
		{
			return SignedIn(p) ? method(p) : new string[] { BAD_CREDENTIALS };
		}

		private static string PasswordHash(string password)
		{
			byte[] hash = MarketData.MD5(new byte[16].Concat(MarketData.MD5(Encoding.UTF8.GetBytes(password))).ToArray());
			return string.Concat(hash.Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// The query text without its "fs " service prefix.
		/// </summary>
		private static string Query(object query)
		{
			string q = ((string)query).Trim();
			return (q.StartsWith("fs ", StringComparison.OrdinalIgnoreCase) ? q.Substring(3) : q).Trim().ToUpperInvariant();
		}

		#endregion

		/// <summary>
		/// (service, user, plain password): the service's address, port, the user and the service;
		/// four empty strings for a bad user name or password.
		/// </summary>
		private object GetDataServer(object[] p)
		{
			string[] server;
			if (!myServers.TryGetValue((string)p[0], out server))
				throw new FormatException();
			if (myData.SignIn((string)p[1], (string)p[2], password => password) == null)
				return new string[] { "", "", "", "" };
			return new string[] { server[0], server[1], (string)p[1], (string)p[0] };
		}

		#region Symbol searches

		private static string RootQuid(MarketData.Root r)
		{
			return r.Name + ":" + r.Type;
		}

		private string SymbolQuid(MarketData.Symbol s)
		{
			return "Q" + myData.Symbols.IndexOf(s);
		}

		private IEnumerable<MarketData.Symbol> SymbolsOf(MarketData.Root r)
		{
			return myData.Symbols.Where(s => s.Root == r);
		}

		/// <summary>
		/// (..., "fs TEXT", "by_id" or "by_description"): the categories (roots) whose name or a
		/// symbol's name starts with the text, or whose description holds it. A category matches
		/// exactly when its root and one of its symbols are both named as the text, for QueryDetails
		/// then keeps only the symbols named as the root.
		/// </summary>
		private string[] QueryCategory(object[] p)
		{
			string text = Query(p[3]);
			bool byDescription = (string)p[4] == "by_description";
			return Items(myData.Roots.Where(r => r.Type != "forex" && (byDescription
					? r.Description.ToUpperInvariant().Contains(text)
					: r.Name.StartsWith(text) || SymbolsOf(r).Any(s => s.Name.ToUpperInvariant().StartsWith(text))))
				.Select(r => new string[] { "quid", RootQuid(r), "desc", r.Description, "symbol", r.Name, "exchange", r.Exchange,
					"type", r.Type, "source", r.Exchange, "match", r.Name == text && SymbolsOf(r).Any(s => s.Name == text) ? "1" : "0" }));
		}

		/// <summary>
		/// (..., "fs TYPE,QUID;", "unexpired" or "all", exact match, query number): the symbols of
		/// the category. A symbol matches exactly when it is named as its root.
		/// </summary>
		private string[] QueryDetails(object[] p)
		{
			bool unexpiredOnly = (string)p[4] == "unexpired";
			bool exactOnly = Convert.ToInt32(p[5]) != 0;
			List<string[]> items = new List<string[]>();
			foreach (string category in Query(p[3]).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string quid = category.Substring(category.IndexOf(',') + 1).Trim();
				MarketData.Root root = myData.Roots.FirstOrDefault(r => RootQuid(r).ToUpperInvariant() == quid);
				if (root == null)
					return new string[] { "error: unknown category " + quid };
				foreach (MarketData.Symbol s in SymbolsOf(root))
				{
					bool match = s.Name == root.Name;
					if ((unexpiredOnly && s.IsExpiredAt(DateTime.UtcNow)) || (exactOnly && !match))
						continue;
					items.Add(new string[] { "quid", SymbolQuid(s), "symbol", s.Name, "exchange", root.Exchange, "desc", s.Description,
						"type", s.Type, "source", root.Exchange, "forward", "", "match", match ? "1" : "0" });
				}
			}
			return Items(items);
		}

		/// <summary>
		/// (..., "fs FX TEXT"): the forex categories whose name starts with TEXT; (..., "fs QUID
		/// details"): the forex symbols of that category.
		/// </summary>
		private string[] QueryForex(object[] p)
		{
			string[] words = Query(p[3]).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			IEnumerable<MarketData.Root> forex = myData.Roots.Where(r => r.Type == "forex");
			if (words.Length == 2 && words[1] == "DETAILS")
			{
				MarketData.Root root = forex.FirstOrDefault(r => RootQuid(r).ToUpperInvariant() == words[0]);
				if (root == null)
					return new string[] { "error: unknown category " + words[0] };
				return Items(SymbolsOf(root).Select(s => new string[] { "quid", SymbolQuid(s), "symbol", s.Name, "contributor", root.Exchange,
					"currency", s.Name.Length == 6 ? s.Name.Substring(0, 3) + "/" + s.Name.Substring(3) : s.Name, "delivery", "SPOT",
					"source", root.Exchange, "match", "1" }));
			}
			string text = string.Join(" ", words);
			text = (text.StartsWith("FX") ? text.Substring(2) : text).Trim();
			return Items(forex.Where(r => r.Name.StartsWith(text)).Select(r => new string[] { "quid", RootQuid(r), "symbol", r.Name,
				"exchange", r.Exchange, "description", r.Description, "type", r.Type, "source", r.Exchange, "match", r.Name == text ? "1" : "0" }));
		}

		/// <summary>
		/// (..., "fs ROOT or SYMBOL", "ErgonomicSymbol Quid UnderlyerQuid"): for each instrument of
		/// that root or name (and the underlyers of its options) the asked attributes. A quid is
		/// "ID TYPE ROOT", for an option followed by 'P' or 'C', the whole-number strike, month and year.
		/// </summary>
		private object QueryFlash(object[] p)
		{
			string text = Query(p[3]);
			List<MarketData.Symbol> found = myData.Symbols.Where(s => s.Root.Name == text || s.Name.ToUpperInvariant() == text).ToList();
			foreach (MarketData.Symbol option in found.ToArray())
			{
				MarketData.Symbol underlyer = myData.Find(option.Underlyer);
				if (underlyer != null && !found.Contains(underlyer))
					found.Add(underlyer);
			}
			string[] attributes = ((string)p[4]).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			return found.Select(s => (object)attributes.Select(a => (object)FlashAttribute(s, a)).ToArray()).ToArray();
		}

		private string FlashAttribute(MarketData.Symbol s, string attribute)
		{
			switch (attribute)
			{
				case "ErgonomicSymbol":
					return s.Name;
				case "Quid":
					string quid = SymbolQuid(s) + " " + s.Type + " " + s.Root.Name;
					if (s.PutOrCall.Length > 0)
					{
						int exponent;
						quid += " '" + s.PutOrCall + "' " + s.RawStrike(out exponent) + " " + s.Expiration.Month + " " + s.Expiration.Year;
					}
					return quid;
				case "UnderlyerQuid":
					MarketData.Symbol underlyer = myData.Find(s.Underlyer);
					return underlyer == null ? "" : FlashAttribute(underlyer, "Quid");
				default:
					return "";
			}
		}

		/// <summary>
		/// (..., "fs UNDERLYER or ROOT"): the options on that underlyer, or of that root. An item's
		/// quid is "ID.TYPE.ROOT.C (or P).YEAR.MONTH" of its expiration.
		/// </summary>
		private string[] QueryOptionChain(object[] p)
		{
			string text = Query(p[3]);
			List<MarketData.Symbol> options = myData.Symbols.Where(s => s.PutOrCall.Length > 0
				&& (s.Underlyer.ToUpperInvariant() == text || s.Root.Name == text)).ToList();
			if (options.Count == 0)
				return new string[] { "error: no options for " + text };
			return new string[] { Xml(w =>
			{
				w.WriteStartElement("option-chain");
				w.WriteStartElement("underlyer");
				w.WriteAttributeString("symbol", myData.Find(text) != null ? myData.Find(text).Name : options[0].Underlyer);
				w.WriteEndElement();
				w.WriteStartElement("items");
				foreach (MarketData.Symbol o in options)
				{
					w.WriteStartElement("item");
					w.WriteAttributeString("option-symbol", o.Name);
					w.WriteAttributeString("strike-value", (o.Strike / Math.Pow(10, o.Decimals)).ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("quid", string.Join(".", SymbolQuid(o), o.Type, o.Root.Name, o.PutOrCall, o.Expiration.Year, o.Expiration.Month));
					w.WriteEndElement();
				}
				w.WriteEndElement();
				w.WriteEndElement();
			}) };
		}

		/// <summary>
		/// (..., symbol, symbol ...): one letter a symbol, F found, E expired, U unknown; "%ROOT"
		/// asks for a root.
		/// </summary>
		private string[] IsExactSymbol(object[] p)
		{
			StringBuilder answer = new StringBuilder();
			foreach (string symbol in p.Skip(3).Cast<string>())
			{
				if (symbol.StartsWith("%"))
				{
					answer.Append(myData.Roots.Any(r => string.Equals(r.Name, symbol.Substring(1).Trim(), StringComparison.OrdinalIgnoreCase)) ? 'F' : 'U');
					continue;
				}
				MarketData.Symbol s = myData.Find(symbol);
				answer.Append(s == null ? 'U' : s.IsExpiredAt(DateTime.UtcNow) ? 'E' : 'F');
			}
			return new string[] { answer.ToString() };
		}

		#endregion

		#region User rights

		/// <summary>
		/// (..., "fs CATEGORY"): the user's rights in a category; only "exchanges" has entries,
		/// none of them subscribed. (..., "fs roots EXCHANGE"): the roots of that exchange.
		/// </summary>
		private string[] QueryUserRights(object[] p)
		{
			string text = Query(p[3]);
			if (text.StartsWith("ROOTS "))
			{
				string exchange = text.Substring(6).Trim();
				return Items(myData.Roots.Where(r => r.Exchange == exchange).Select(r => new string[] { "quid", RootQuid(r), "id", r.Name,
					"description", r.Description, "type", r.Type, "source", r.Exchange }));
			}
			if (text != "EXCHANGES")
				return Items(new string[0][]);
			return Items(myData.Roots.Select(r => r.Exchange).Distinct().Select(e => new string[] { "id", e, "description", e, "enablement", "0" }));
		}

		/// <summary>
		/// (..., user name): the account number.
		/// </summary>
		private string[] QueryTipNumber(object[] p)
		{
			MarketData.Account account = myData.FindAccount((string)p[3]);
			return new string[] { account != null ? account.Number : "error: unknown user" };
		}

		#endregion

		#region XML

		/// <summary>
		/// &lt;items&gt; with one &lt;item&gt; a list of attribute names and values.
		/// </summary>
		private static string[] Items(IEnumerable<string[]> items)
		{
			return new string[] { Xml(w =>
			{
				w.WriteStartElement("items");
				foreach (string[] attributes in items)
				{
					w.WriteStartElement("item");
					for (int i = 0; i < attributes.Length; i += 2)
						w.WriteAttributeString(attributes[i], attributes[i + 1]);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}) };
		}

		private static string Xml(Action<XmlWriter> write)
		{
			StringBuilder text = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
				write(w);
			return text.ToString();
		}

		#endregion
	}
}
