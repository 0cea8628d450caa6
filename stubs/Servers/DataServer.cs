// Part of the stand-in servers (stubs/Servers): stands in for the FS kit's market-data server, the
// TCP server that the Quantum kit's ServerConnection and QuantumAuthenticationHandler talk to. It signs users
// in against MarketData.txt and answers quote (record) subscriptions, bar, tick and bid and ask
// requests, news (services, stories, story texts and fixed pages) and keep-alive checks from the
// data it holds; it grants no enablements.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandInServers
{
	/// <summary>
	/// Every message, both ways, is a 4-byte big-endian length and a body; numbers in a body are
	/// little-endian and strings are a 4-byte length and their bytes. The client says hello, gets a
	/// 16-byte salt, sends its credentials (user name and MD5(salt + MD5(password))) and gets one
	/// status byte. After that each request is (sequence, flag, command) with a command such as
	/// "jmaf?s=IBM&amp;a=d&amp;t=20", and each answer is 0xFF, the request's sequence and the reply.
	/// The server also sends the time (update code 5) every few seconds.
	/// </summary>
	public class DataServer : IDisposable
	{
		private const byte ANSWER = 0xFF;
		private const byte TIME_UPDATE = 5;
		private const int SECONDS_BETWEEN_TIME_UPDATES = 5;
		private const int MDS_UNDEFINED = -2147483647;

		private readonly MarketData myData;
		private readonly TcpListener myListener;
		private readonly List<Connection> myConnections = new List<Connection>();
		private readonly Timer myTimeTimer;

		public DataServer(MarketData data, IPAddress address, int port)
		{
			myData = data;
			myListener = new TcpListener(address, port);
			myListener.Start();
			myListener.BeginAcceptTcpClient(OnAccept, null);
			myTimeTimer = new Timer(OnTimeTimer, null, SECONDS_BETWEEN_TIME_UPDATES * 1000, SECONDS_BETWEEN_TIME_UPDATES * 1000);
		}

		public int Port
		{
			get { return ((IPEndPoint)myListener.LocalEndpoint).Port; }
		}

		public void Dispose()
		{
			myTimeTimer.Dispose();
			myListener.Stop();
			lock (myConnections)
			{
				foreach (Connection c in myConnections)
					c.Close();
				myConnections.Clear();
			}
		}

		private void OnAccept(IAsyncResult result)
		{
			TcpClient client;
			try
			{
				client = myListener.EndAcceptTcpClient(result);
				myListener.BeginAcceptTcpClient(OnAccept, null);
			}
			catch (Exception)
			{
				// The listener was stopped.
				return;
			}
			Connection connection = new Connection(this, client);
			lock (myConnections)
				myConnections.Add(connection);
			Thread thread = new Thread(connection.Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		private void OnTimeTimer(object state)
		{
			Connection[] connections;
			lock (myConnections)
				connections = myConnections.ToArray();
			foreach (Connection c in connections)
				c.SendTime();
		}

		private void Remove(Connection connection)
		{
			lock (myConnections)
				myConnections.Remove(connection);
		}

		/// <summary>
		/// One signed-in (or signing-in) client.
		/// </summary>
		private class Connection
		{
			private readonly DataServer myServer;
			private readonly TcpClient myClient;
			private readonly Stream myStream;
			/// <summary>
			/// Time updates start with the first command, so that a client which only signs in and
			/// asks for its enablements gets nothing it does not expect.
			/// </summary>
			private bool amIStreaming;

			public Connection(DataServer server, TcpClient client)
			{
				myServer = server;
				myClient = client;
				myStream = client.GetStream();
			}

			public void Close()
			{
				myClient.Close();
			}

			public void Serve()
			{
				try
				{
					if (SignIn())
					{
						while (true)
							Dispatch(ReadMessage());
					}
				}
				catch (Exception e)
				{
					if (!(e is IOException || e is ObjectDisposedException))
						Trace.WriteLine("Data server: " + e);
				}
				finally
				{
					myServer.Remove(this);
					myClient.Close();
				}
			}

			#region Sign-in

			private bool SignIn()
			{
				BinaryReader hello = new BinaryReader(new MemoryStream(ReadMessage()));
				if (hello.ReadInt32() != 3)
					return false;

				byte[] salt = new byte[16];
				new Random().NextBytes(salt);
				Send(salt);

				BinaryReader credentials = new BinaryReader(new MemoryStream(ReadMessage()));
				credentials.ReadByte();                         // force the log-in
				credentials.ReadBytes(40);                      // session id
				string user = Encoding.UTF8.GetString(credentials.ReadBytes(credentials.ReadInt32()));
				string hash = Convert.ToBase64String(credentials.ReadBytes(16));

				MarketData.Account account = myServer.myData.SignIn(user, hash,
					password => Convert.ToBase64String(MarketData.MD5(salt.Concat(MarketData.MD5(Encoding.ASCII.GetBytes(password))).ToArray())));
				// 0 signed in, 1 user name and password do not match.
				Send(new byte[] { (byte)(account != null ? 0 : 1) });
				return account != null;
			}

			#endregion

			#region Requests

			private void Dispatch(byte[] message)
			{
				BinaryReader request = new BinaryReader(new MemoryStream(message));
				int sequence = request.ReadInt32();
				request.ReadInt32();                            // flag
				if (message.Length == 8)
				{
					// The sign-in's request for the enablements: none are granted.
					Answer(sequence, w => w.Write(0));
					return;
				}
				string command = Encoding.UTF8.GetString(request.ReadBytes(request.ReadInt32()));
				amIStreaming = true;

				if (!command.StartsWith("jmaf?"))
				{
					Trace.WriteLine("Data server: unknown command " + command);
					return;
				}
				string query = command.Substring(5);
				if (query.StartsWith("check&"))
				{
					// Keep-alive: protocol 9, the id it was sent and "done".
					Answer(sequence, w => { w.Write(9); WriteString(w, query.Substring(6)); w.Write(1); });
					return;
				}

				Dictionary<string, string> args = ParseArguments(query);
				if (args.ContainsKey("news"))
				{
					Answer(sequence, w => WriteNews(w, myServer.myData, args));
					return;
				}
				string name;
				if (!args.TryGetValue("s", out name))
				{
					Trace.WriteLine("Data server: no service for " + command);
					return;
				}
				MarketData.Symbol symbol = myServer.myData.Find(name);
				string aggregation;
				if (args.ContainsKey("u"))
					Answer(sequence, w => WriteUnsubscribe(w, symbol, name));
				else if (args.TryGetValue("a", out aggregation))
					Answer(sequence, w => WriteBars(w, symbol, name, aggregation, args));
				else
					Answer(sequence, w => WriteRecord(w, symbol, name));
			}

			/// <summary>
			/// "s=A\0026B&amp;a=d" gives s = "A&amp;B" and a = "d": reserved characters come as a
			/// backslash and four hex digits.
			/// </summary>
			private static Dictionary<string, string> ParseArguments(string query)
			{
				Dictionary<string, string> args = new Dictionary<string, string>();
				foreach (string pair in query.Split('&'))
				{
					int eq = pair.IndexOf('=');
					string value = eq < 0 ? "" : pair.Substring(eq + 1);
					StringBuilder decoded = new StringBuilder();
					for (int i = 0; i < value.Length; i++)
					{
						if (value[i] == '\\' && i + 4 < value.Length)
						{
							decoded.Append((char)int.Parse(value.Substring(i + 1, 4), NumberStyles.HexNumber));
							i += 4;
						}
						else
							decoded.Append(value[i]);
					}
					args[eq < 0 ? pair : pair.Substring(0, eq)] = decoded.ToString();
				}
				return args;
			}

			private static void WriteUnsubscribe(BinaryWriter w, MarketData.Symbol symbol, string name)
			{
				w.Write(1);
				if (symbol == null)
				{
					WriteString(w, "error");
					WriteString(w, "Unknown symbol " + name);
					return;
				}
				WriteString(w, symbol.Name);
				w.Write(1);
			}

			/// <summary>
			/// The reply to a record subscription: the symbol's names and price format, then its
			/// fields as one update (type, field number, value; 0xFF ends the list); an option's
			/// strike, put flag, underlyer and days to expiration among them.
			/// </summary>
			private static void WriteRecord(BinaryWriter w, MarketData.Symbol s, string name)
			{
				w.Write(3);
				if (s == null)
				{
					WriteString(w, "error");
					WriteString(w, "Unknown symbol " + name);
					return;
				}
				int strikeExponent;
				int strike = s.RawStrike(out strikeExponent);
				WriteString(w, QualifiedName(s));
				WriteString(w, s.Name);
				WriteString(w, s.Description);
				w.Write(s.Decimals);
				w.Write(0);                                     // offset from UTC, minutes
				WriteString(w, s.Expiration == DateTime.MinValue ? "" : s.Expiration.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
				w.Write(1);                                     // denominator
				w.Write(1);                                     // numerator
				w.Write(-s.Decimals);                           // exponent
				w.Write(strikeExponent);                        // strike scale
				w.Write(0);                                     // plain decimal prices
				w.Write(1);                                     // minimum move
				w.Write(0);                                     // rounding

				w.Write(3);
				WriteString(w, QualifiedName(s));
				MarketData.Bar day = s.Days.LastOrDefault();
				MarketData.Bar previous = s.Days.Count > 1 ? s.Days[s.Days.Count - 2] : null;
				MarketData.Bar minute = s.Minutes.LastOrDefault();
				if (day != null)
				{
					WriteInt(w, 0, minute != null ? minute.Close : day.Close);      // last
					WriteInt(w, 4, day.High);
					WriteInt(w, 5, day.Low);
					WriteInt(w, 14, day.Open);
					WriteInt(w, 23, day.Volume);
					if (day.OpenInterest != 0)
						WriteInt(w, 24, day.OpenInterest);
					WriteTime(w, 26, minute != null ? minute.Time.AddMinutes(1) : day.Time.AddMinutes(s.SessionClose));
					if (minute != null)
						WriteInt(w, 56, minute.Volume);                             // size of the last trade
				}
				if (previous != null)
				{
					WriteInt(w, 22, previous.Close);                                // previous settlement
					WriteInt(w, 53, previous.Open);
					WriteInt(w, 54, previous.High);
					WriteInt(w, 55, previous.Low);
				}
				WriteInt(w, 6, s.Bid);
				WriteInt(w, 38, s.BidSize);
				WriteInt(w, 10, s.Ask);
				WriteInt(w, 39, s.AskSize);
				if (s.Expiration != DateTime.MinValue)
					WriteTime(w, 25, s.Expiration);
				if (s.PutOrCall.Length > 0)
				{
					WriteInt(w, 200, strike);
					WriteInt(w, 215, s.PutOrCall == "P" ? 1 : 0);                   // option flags: put
					WriteText(w, 214, s.Underlyer);
					if (day != null)
					{
						// Days to expiration from the trading day, in calendar and in trading days.
						int days = Math.Max(0, (s.Expiration - day.Time).Days);
						WriteInt(w, 213, days);
						WriteInt(w, 212, Enumerable.Range(1, days).Count(d => day.Time.AddDays(d).DayOfWeek != DayOfWeek.Saturday
							&& day.Time.AddDays(d).DayOfWeek != DayOfWeek.Sunday));
					}
				}
				WriteText(w, 201, s.Root.Exchange);
				WriteText(w, 202, s.Description);
				WriteText(w, 204, s.Root.Name);
				WriteInt(w, 205, InstrumentTypeCode(s.Type));
				w.Write((byte)0xFF);

				w.Write(0);                                     // server offset
				w.Write(0);                                     // currency denominator
				w.Write(0);                                     // tick value
			}

			/// <summary>
			/// The server's own name of a symbol: its name, or for an option
			/// "ROOT'EXCHANGE'TYPE'YEAR'MONTH LETTER'NAME" of its expiration, which the kit reads the
			/// option's month and year from.
			/// </summary>
			private static string QualifiedName(MarketData.Symbol s)
			{
				if (s.PutOrCall.Length == 0)
					return s.Name;
				return string.Join("'", s.Root.Name, s.Root.Exchange, s.Type, s.Expiration.ToString("yyyyMMdd", CultureInfo.InvariantCulture), "FGHJKMNQUVXZ"[s.Expiration.Month - 1], s.Name);
			}

			private static int InstrumentTypeCode(string type)
			{
				switch (type)
				{
					case "index": return 0;
					case "index_option": return 1;
					case "future": return 2;
					case "future_option": return 3;
					case "equity": return 4;
					case "equity_option": return 5;
					case "spread": return 8;
					case "forex": return 14;
					default: return MDS_UNDEFINED;
				}
			}

			private static void WriteInt(BinaryWriter w, int field, int value)
			{
				w.Write((byte)1);                               // a new value
				w.Write(field);
				w.Write(value);
			}

			private static void WriteTime(BinaryWriter w, int field, DateTime utc)
			{
				w.Write((byte)1);
				w.Write(field);
				w.Write(Seconds(utc));
			}

			private static void WriteText(BinaryWriter w, int field, string value)
			{
				w.Write((byte)1);
				w.Write(field);
				WriteString(w, value);
			}

			/// <summary>
			/// Bars, ticks or bid and ask records: the symbol's names and price format, for bars the
			/// trading session and holidays (none), then the records, oldest first. "t=N" asks for the
			/// last N; "b=T" for those from T on, up to "e=T"; "e=T" alone with "t=N" for the last N
			/// before T. Times are "M/d/yyyy" or "M/d/yyyy:H:m:s".
			/// </summary>
			private static void WriteBars(BinaryWriter w, MarketData.Symbol s, string name, string aggregation, Dictionary<string, string> args)
			{
				w.Write(3);
				List<MarketData.Bar> bars = s == null ? null : MarketData.GetBars(s, aggregation);
				if (bars == null)
				{
					WriteString(w, "error");
					WriteString(w, s == null ? "Unknown symbol " + name : "Unknown aggregation " + aggregation);
					return;
				}

				IEnumerable<MarketData.Bar> selected = bars;
				string count, begin, end;
				args.TryGetValue("t", out count);
				if (args.TryGetValue("b", out begin))
				{
					DateTime from = ParseTime(begin);
					DateTime to = args.TryGetValue("e", out end) ? ParseTime(end) : DateTime.MaxValue;
					selected = bars.Where(b => b.Time >= from && b.Time <= to);
				}
				else if (args.TryGetValue("e", out end))
				{
					DateTime before = ParseTime(end);
					selected = bars.Where(b => b.Time < before);
				}
				List<MarketData.Bar> list = selected.ToList();
				if (count != null && begin == null)
				{
					int n = int.Parse(count, CultureInfo.InvariantCulture);
					if (n < list.Count)
						list = list.GetRange(list.Count - n, n);
				}

				WriteString(w, s.Name);
				WriteString(w, s.Name);
				WriteString(w, s.Description);
				w.Write(0);                                     // flags
				w.Write(0);                                     // offset from UTC, minutes
				WriteString(w, s.Expiration == DateTime.MinValue ? "" : s.Expiration.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
				w.Write(1);                                     // numerator
				w.Write(1);                                     // denominator
				w.Write(-s.Decimals);                           // exponent
				w.Write(-s.Decimals);                           // original exponent
				w.Write(0);                                     // plain decimal prices
				w.Write(1);                                     // display hint
				w.Write(0);

				char kind = aggregation[0];
				if (kind != 't' && kind != 'b')
				{
					w.Write(1);                                 // one session, Monday to Friday
					w.Write(62);
					w.Write(s.SessionOpen);
					w.Write(s.SessionClose);
					w.Write(0);                                 // years of holidays
				}
				w.Write(list.Count);
				foreach (MarketData.Bar b in list)
				{
					w.Write(Seconds(b.Time));
					if (kind == 't')
					{
						w.Write(b.Close);
						w.Write(b.Volume);
						continue;
					}
					if (kind == 'b')
					{
						w.Write(b.Close);
						w.Write(b.Flags);
						w.Write(b.Volume);
						continue;
					}
					w.Write(b.Open);
					w.Write(b.High);
					w.Write(b.Low);
					w.Write(b.Close);
					if (kind == 'i')
					{
						w.Write(b.Ticks);
						w.Write(b.Volume);
					}
					else
					{
						w.Write(b.Volume);
						w.Write(b.OpenInterest);
					}
				}
				w.Write(0);                                     // no last historic date
				w.Write(0);                                     // no bar of the day in progress
			}

			#region News

			/// <summary>
			/// "news&amp;t=i": the news fields, filter attributes, and services with their categories;
			/// "t=e&amp;f=[FILTER]": the stories that pass the filter, newest first, as an update of
			/// the filter's collection (CID); "t=d&amp;i=ID": a story's text (a fixed page's encoded);
			/// "t=n": a collection's updates on or off (no story comes later, so it is only confirmed).
			/// </summary>
			private static void WriteNews(BinaryWriter w, MarketData data, Dictionary<string, string> args)
			{
				switch (args["t"])
				{
					case "i":
						w.Write(3);
						WriteStrings(w, "DTM", "HDL", "SNM", "SRV", "NID", "CAT");
						WriteStrings(w, "SRV", "SRNM", "STR", "CAT", "SYM", "BTM", "ETM", "CNT");
						w.Write(2);
						WriteString(w, "SRCT");
						w.Write(data.NewsServices.Count);
						foreach (MarketData.NewsService service in data.NewsServices)
						{
							WriteString(w, service.Name);
							WriteString(w, service.Description);
							WriteStrings(w, data.Stories.Where(t => t.Service == service).Select(t => t.Category).Distinct().ToArray());
						}
						WriteString(w, "CAT");
						WriteStrings(w, data.Stories.Select(t => t.Category).Distinct().ToArray());
						break;
					case "e":
						Dictionary<string, string> filter = ParseNewsFilter(args["f"]);
						List<MarketData.Story> found = data.Stories.Where(t => PassesNewsFilter(t, filter)).OrderByDescending(t => t.Time).ToList();
						string count;
						if (filter.TryGetValue("CNT", out count) && int.Parse(count, CultureInfo.InvariantCulture) < found.Count)
							found = found.GetRange(0, int.Parse(count, CultureInfo.InvariantCulture));
						w.Write(4);
						w.Write(5);
						WriteString(w, filter["CID"]);
						w.Write(0);                                     // stories added
						w.Write(found.Count);
						foreach (MarketData.Story t in found)
						{
							w.Write(6);                                 // fields, each a name and a value
							foreach (string text in new string[] { "NID", t.Id.ToString(CultureInfo.InvariantCulture), "SRV", t.Service.Name,
								"SNM", t.Number.ToString(CultureInfo.InvariantCulture), "DTM", Seconds(t.Time).ToString(CultureInfo.InvariantCulture),
								"HDL", t.Headline, "CAT", t.Category })
								WriteString(w, text);
						}
						break;
					case "d":
						MarketData.Story story = data.Stories.FirstOrDefault(t => t.Id.ToString(CultureInfo.InvariantCulture) == args["i"]);
						w.Write(6);
						w.Write(7);
						WriteString(w, args["i"]);
						w.Write(0);
						w.Write(1);                                     // the whole text, at once
						WriteString(w, story == null ? "" : story.Service.HoldsPages ? EncodePage(story.Text) : story.Text);
						break;
					case "n":
						w.Write(5);
						WriteString(w, args.ContainsKey("c") ? args["c"] : ParseNewsFilter(args["f"])["CID"]);
						w.Write(1);                                     // done
						break;
				}
			}

			/// <summary>
			/// "[CID=7;SRV=MKT,WSN;STR={crude}AND{oil}]" gives CID = "7", SRV = "MKT,WSN" and
			/// STR = "{crude}AND{oil}".
			/// </summary>
			private static Dictionary<string, string> ParseNewsFilter(string filter)
			{
				return filter.Trim('[', ']').Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
					.ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1));
			}

			/// <summary>
			/// A fixed page passes only a filter that names its service.
			/// </summary>
			private static bool PassesNewsFilter(MarketData.Story t, Dictionary<string, string> filter)
			{
				string value;
				if (t.Service.HoldsPages && !filter.ContainsKey("SRV") && !filter.ContainsKey("SRNM"))
					return false;
				if (filter.TryGetValue("SRV", out value) && !value.Split(',').Contains(t.Service.Name))
					return false;
				if (filter.TryGetValue("SRNM", out value) && !value.Split(',').Contains(t.Service.Name + "#" + t.Number))
					return false;
				if (filter.TryGetValue("CAT", out value) && !value.Split(',').Contains(t.Category))
					return false;
				if (filter.TryGetValue("SYM", out value) && value.Length > 0 && !string.Equals(value, t.Symbol, StringComparison.OrdinalIgnoreCase))
					return false;
				if (filter.TryGetValue("BTM", out value) && Seconds(t.Time) < long.Parse(value, CultureInfo.InvariantCulture))
					return false;
				if (filter.TryGetValue("ETM", out value) && Seconds(t.Time) >= long.Parse(value, CultureInfo.InvariantCulture))
					return false;
				return !filter.TryGetValue("STR", out value) || Matches(t.Headline + " " + t.Text, value);
			}

			/// <summary>
			/// Whether the text holds the search: words in braces joined by AND, OR and NOT, read
			/// from the left ("{crude}AND{oil}NOT{gas}").
			/// </summary>
			private static bool Matches(string text, string search)
			{
				bool result = true;
				string join = "AND";
				foreach (string part in Regex.Split(search, @"(\{[^}]*\}|AND|OR|NOT)"))
				{
					if (part == "AND" || part == "OR" || part == "NOT")
						join = part;
					else if (part.StartsWith("{"))
					{
						bool found = text.IndexOf(part.Trim('{', '}').Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
						result = join == "OR" ? result || found : join == "NOT" ? result && !found : result && found;
						join = "AND";
					}
				}
				return result;
			}

			/// <summary>
			/// A fixed page as the fixed pages window reads it: the text's UTF-8 bytes deflated, in
			/// base64, in an EncodedFixedPage element.
			/// </summary>
			private static string EncodePage(string text)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				MemoryStream packed = new MemoryStream();
				using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress, true))
					deflate.Write(bytes, 0, bytes.Length);
				return "<EncodedFixedPage encoding=\"deflate-base64\">" + Convert.ToBase64String(packed.ToArray()) + "</EncodedFixedPage>";
			}

			/// <summary>
			/// A count and the strings.
			/// </summary>
			private static void WriteStrings(BinaryWriter w, params string[] strings)
			{
				w.Write(strings.Length);
				foreach (string s in strings)
					WriteString(w, s);
			}

			#endregion

			private static DateTime ParseTime(string s)
			{
				return DateTime.ParseExact(s, new string[] { "M/d/yyyy", "M/d/yyyy:H:m:s" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
			}

			#endregion

			#region Wire

			public void SendTime()
			{
				if (!amIStreaming)
					return;
				try
				{
					MemoryStream body = new MemoryStream();
					BinaryWriter w = new BinaryWriter(body);
					w.Write(TIME_UPDATE);
					w.Write(Seconds(DateTime.UtcNow));
					Send(body.ToArray());
				}
				catch (Exception)
				{
					// The reading thread sees the broken connection and ends it.
				}
			}

			private void Answer(int sequence, Action<BinaryWriter> reply)
			{
				MemoryStream body = new MemoryStream();
				BinaryWriter w = new BinaryWriter(body);
				w.Write(ANSWER);
				w.Write(sequence);
				reply(w);
				Send(body.ToArray());
			}

			private void Send(byte[] body)
			{
				byte[] message = new byte[4 + body.Length];
				message[0] = (byte)(body.Length >> 24);
				message[1] = (byte)(body.Length >> 16);
				message[2] = (byte)(body.Length >> 8);
				message[3] = (byte)body.Length;
				body.CopyTo(message, 4);
				lock (this)
				{
					myStream.Write(message, 0, message.Length);
					myStream.Flush();
				}
			}

			private byte[] ReadMessage()
			{
				byte[] header = ReadBytes(4);
				int length = header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3];
				if (length < 0 || length > 1024 * 1024)
					throw new IOException("Bad message length " + length);
				return ReadBytes(length);
			}

			private byte[] ReadBytes(int count)
			{
				byte[] bytes = new byte[count];
				for (int read = 0; read < count; )
				{
					int n = myStream.Read(bytes, read, count - read);
					if (n <= 0)
						throw new IOException("The client closed the connection");
					read += n;
				}
				return bytes;
			}

			private static void WriteString(BinaryWriter w, string s)
			{
				byte[] bytes = Encoding.ASCII.GetBytes(s);
				w.Write(bytes.Length);
				w.Write(bytes);
			}

			private static long Seconds(DateTime utc)
			{
				return (long)(utc - new DateTime(1970, 1, 1)).TotalSeconds;
			}

			#endregion
		}
	}
}
