// Part of the stand-in servers (stubs/Servers), which stand in for the FS kit's market-data server,
// its XML-RPC directory services and the entitlement server: the data they all serve, read from
// MarketData.txt (accounts, search roots, symbols, bid and ask, daily and one-minute bars).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StandInServers
{
	/// <summary>
	/// The accounts, symbols and bars the servers answer from. Prices are kept as whole numbers of
	/// the symbol's smallest unit (10^-Decimals), the way the data server sends them.
	/// </summary>
	public class MarketData
	{
		#region Records

		public class Account
		{
			public string Name;
			public string Password;
			public string Number;
		}

		/// <summary>
		/// A search category: the symbols of one root and one type.
		/// </summary>
		public class Root
		{
			public string Name;
			public string Type;
			public string Exchange;
			public string Description;
		}

		public class Bar
		{
			public DateTime Time;
			public int Open;
			public int High;
			public int Low;
			public int Close;
			public int Volume;
			public int OpenInterest;
			public int Ticks;
		}

		public class Symbol
		{
			public string Name;
			public string Type;
			public Root Root;
			public string Description;
			public int Decimals;
			/// <summary>Minutes after midnight, UTC, Monday to Friday.</summary>
			public int SessionOpen;
			public int SessionClose;
			/// <summary>DateTime.MinValue when the symbol does not expire.</summary>
			public DateTime Expiration = DateTime.MinValue;
			public string Underlyer = "";
			public string PutOrCall = "";
			public int Strike;
			public int Bid;
			public int BidSize;
			public int Ask;
			public int AskSize;
			public readonly List<Bar> Days = new List<Bar>();
			public readonly List<Bar> Minutes = new List<Bar>();

			/// <summary>
			/// The strike as a whole number and the power of ten it counts: 60.00 gives 60 and 0,
			/// 60.50 gives 605 and -1.
			/// </summary>
			public int RawStrike(out int exponent)
			{
				int strike = Strike;
				for (exponent = -Decimals; exponent < 0 && strike % 10 == 0; exponent++)
					strike /= 10;
				return strike;
			}

			public bool IsExpiredAt(DateTime utc)
			{
				return Expiration != DateTime.MinValue && utc.Date > Expiration;
			}
		}

		#endregion

		private readonly List<Account> myAccounts = new List<Account>();
		private readonly List<Root> myRoots = new List<Root>();
		private readonly List<Symbol> mySymbols = new List<Symbol>();

		/// <summary>
		/// The folder of the servers' assembly (where it was loaded from, not a shadow copy).
		/// </summary>
		public static string Folder
		{
			get { return Path.GetDirectoryName(new Uri(typeof(MarketData).Assembly.CodeBase).LocalPath); }
		}

		/// <summary>
		/// MarketData.txt beside the servers' assembly.
		/// </summary>
		public static string DefaultPath
		{
			get { return Path.Combine(Folder, "MarketData.txt"); }
		}

		public static MarketData Load(string path)
		{
			MarketData data = new MarketData();
			int lineNumber = 0;
			foreach (string line in File.ReadAllLines(path))
			{
				lineNumber++;
				if (line.Trim().Length == 0 || line.StartsWith("#"))
					continue;
				string[] f = line.Split(',');
				try
				{
					data.Add(f);
				}
				catch (Exception e)
				{
					throw new InvalidDataException(path + ", line " + lineNumber + ": " + e.Message);
				}
			}
			foreach (Symbol s in data.mySymbols)
			{
				s.Days.Sort((a, b) => a.Time.CompareTo(b.Time));
				s.Minutes.Sort((a, b) => a.Time.CompareTo(b.Time));
			}
			return data;
		}

		private void Add(string[] f)
		{
			switch (f[0])
			{
				case "user":
					myAccounts.Add(new Account { Name = f[1], Password = f[2], Number = f[3] });
					break;
				case "root":
					myRoots.Add(new Root { Name = f[1], Type = f[2], Exchange = f[3], Description = f[4] });
					break;
				case "symbol":
					Symbol s = new Symbol { Name = f[1], Type = f[2], Description = f[4], Decimals = Int(f[5]), SessionOpen = Int(f[6]), SessionClose = Int(f[7]) };
					s.Root = myRoots.First(r => r.Name == f[3] && r.Type == f[2]);
					if (f[8].Length > 0)
						s.Expiration = Day(f[8]);
					s.Underlyer = f[9];
					s.PutOrCall = f[10];
					if (f[11].Length > 0)
						s.Strike = Price(f[11], s.Decimals);
					mySymbols.Add(s);
					break;
				case "quote":
					Symbol q = Known(f[1]);
					q.Bid = Price(f[2], q.Decimals);
					q.BidSize = Int(f[3]);
					q.Ask = Price(f[4], q.Decimals);
					q.AskSize = Int(f[5]);
					break;
				case "day":
					Symbol d = Known(f[1]);
					d.Days.Add(new Bar { Time = Day(f[2]), Open = Price(f[3], d.Decimals), High = Price(f[4], d.Decimals), Low = Price(f[5], d.Decimals), Close = Price(f[6], d.Decimals), Volume = Int(f[7]), OpenInterest = Int(f[8]) });
					break;
				case "minute":
					Symbol m = Known(f[1]);
					m.Minutes.Add(new Bar { Time = DateTime.ParseExact(f[2], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), Open = Price(f[3], m.Decimals), High = Price(f[4], m.Decimals), Low = Price(f[5], m.Decimals), Close = Price(f[6], m.Decimals), Volume = Int(f[7]), Ticks = Int(f[8]) });
					break;
				default:
					throw new InvalidDataException("unknown record " + f[0]);
			}
		}

		private Symbol Known(string name)
		{
			Symbol s = Find(name);
			if (s == null)
				throw new InvalidDataException("no symbol record for " + name);
			return s;
		}

		private static int Int(string s)
		{
			return int.Parse(s, CultureInfo.InvariantCulture);
		}

		private static DateTime Day(string s)
		{
			return DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// "65.00" with 2 decimals gives 6500.
		/// </summary>
		public static int Price(string s, int decimals)
		{
			return (int)Math.Round(decimal.Parse(s, CultureInfo.InvariantCulture) * (decimal)Math.Pow(10, decimals));
		}

		#region Look-ups

		public IList<Symbol> Symbols
		{
			get { return mySymbols; }
		}

		public IList<Root> Roots
		{
			get { return myRoots; }
		}

		/// <summary>
		/// The symbol of that name; a calendar spread "CLH27:CLM27" of two known futures is made
		/// from its legs (see Spread).
		/// </summary>
		public Symbol Find(string name)
		{
			int colon = name.IndexOf(':');
			if (colon > 0)
				return Spread(name, Find(name.Substring(0, colon)), Find(name.Substring(colon + 1)));
			return mySymbols.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The first leg less the second: its bid is the first bid less the second ask, its ask the
		/// first ask less the second bid, and its daily bars, on the days both legs have one, open
		/// and close at the differences of theirs (high and low the larger and smaller of these).
		/// Null unless both legs are known.
		/// </summary>
		private static Symbol Spread(string name, Symbol a, Symbol b)
		{
			if (a == null || b == null)
				return null;
			Symbol s = new Symbol { Name = name.ToUpperInvariant(), Type = "spread", Root = a.Root, Description = a.Description + " - " + b.Description,
				Decimals = a.Decimals, SessionOpen = a.SessionOpen, SessionClose = a.SessionClose, Expiration = a.Expiration,
				Bid = a.Bid - b.Ask, BidSize = Math.Min(a.BidSize, b.AskSize), Ask = a.Ask - b.Bid, AskSize = Math.Min(a.AskSize, b.BidSize) };
			foreach (Bar x in a.Days)
			{
				Bar y = b.Days.FirstOrDefault(d => d.Time == x.Time);
				if (y != null)
					s.Days.Add(new Bar { Time = x.Time, Open = x.Open - y.Open, Close = x.Close - y.Close, High = Math.Max(x.Open - y.Open, x.Close - y.Close), Low = Math.Min(x.Open - y.Open, x.Close - y.Close) });
			}
			return s;
		}

		public Account FindAccount(string name)
		{
			return myAccounts.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The account whose password hashes, by the given function, to the given hash; null when
		/// the user is unknown or the hash differs.
		/// </summary>
		public Account SignIn(string name, string hash, Func<string, string> hasher)
		{
			Account a = FindAccount(name);
			return a != null && hasher(a.Password) == hash ? a : null;
		}

		public static byte[] MD5(byte[] bytes)
		{
			using (MD5 md5 = System.Security.Cryptography.MD5.Create())
				return md5.ComputeHash(bytes);
		}

		public static string MD5Base64(string text)
		{
			return Convert.ToBase64String(MD5(Encoding.ASCII.GetBytes(text)));
		}

		#endregion

		#region Bars

		/// <summary>
		/// The symbol's bars in the aggregation the data server's requests name: "d" daily, "w"
		/// weekly (dated on the week's Friday), "m" monthly (dated on the 1st), "iN" N-minute bars
		/// (dated at their start, counted from the session's open), "t" ticks (one a minute bar, at
		/// its close), "b" bid and ask records (none are held). Null for any other name.
		/// </summary>
		public static List<Bar> GetBars(Symbol s, string aggregation)
		{
			switch (aggregation.Length > 0 ? aggregation[0] : ' ')
			{
				case 'd':
					return s.Days;
				case 'w':
					return Group(s.Days, t => t.AddDays(DayOfWeek.Friday - t.DayOfWeek), false);
				case 'm':
					return Group(s.Days, t => new DateTime(t.Year, t.Month, 1), false);
				case 'i':
					int minutes;
					if (!int.TryParse(aggregation.Substring(1), out minutes) || minutes < 1)
						return null;
					return Group(s.Minutes, t => IntradayBarStart(s, t, minutes), true);
				case 't':
					return s.Minutes.Select(m => new Bar { Time = m.Time.AddSeconds(59), Close = m.Close, Volume = m.Volume }).ToList();
				case 'b':
					return new List<Bar>();
				default:
					return null;
			}
		}

		private static DateTime IntradayBarStart(Symbol s, DateTime t, int minutes)
		{
			int minute = (int)t.TimeOfDay.TotalMinutes;
			int from = minute >= s.SessionOpen ? s.SessionOpen : 0;
			return t.Date.AddMinutes(from + (minute - from) / minutes * minutes);
		}

		private static List<Bar> Group(List<Bar> bars, Func<DateTime, DateTime> key, bool intraday)
		{
			List<Bar> result = new List<Bar>();
			foreach (Bar b in bars)
			{
				DateTime time = key(b.Time);
				Bar last = result.Count > 0 ? result[result.Count - 1] : null;
				if (last == null || last.Time != time)
				{
					result.Add(new Bar { Time = time, Open = b.Open, High = b.High, Low = b.Low, Close = b.Close, Volume = b.Volume, OpenInterest = b.OpenInterest, Ticks = b.Ticks });
					continue;
				}
				last.High = Math.Max(last.High, b.High);
				last.Low = Math.Min(last.Low, b.Low);
				last.Close = b.Close;
				last.Volume += b.Volume;
				last.Ticks += b.Ticks;
				if (!intraday)
					last.OpenInterest = b.OpenInterest;
			}
			return result;
		}

		#endregion
	}
}
