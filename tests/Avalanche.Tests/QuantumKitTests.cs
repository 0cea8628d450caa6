using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.QuantumKitSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class QuantumKitTests
	{
		// The server side of the FS data protocol on 127.0.0.1: every message is a 4-byte
		// big-endian length and a body. It answers the hello with a salt, signs the user in, then
		// answers each bar request ("jmaf?...") with the reply the test queued for it.
		private class DataServer : IDisposable
		{
			private readonly TcpListener myListener = new TcpListener(IPAddress.Loopback, 0);
			private readonly Thread myThread;
			public readonly List<string> Commands = new List<string>();
			public readonly Queue<byte[]> Replies = new Queue<byte[]>();

			public DataServer()
			{
				myListener.Start();
				myThread = new Thread(Serve);
				myThread.IsBackground = true;
				myThread.Start();
			}

			public int Port
			{
				get { return ((IPEndPoint)myListener.LocalEndpoint).Port; }
			}

			private static byte[] ReadMessage(Stream s)
			{
				byte[] header = ReadBytes(s, 4);
				return ReadBytes(s, header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3]);
			}

			private static byte[] ReadBytes(Stream s, int count)
			{
				byte[] bytes = new byte[count];
				for (int read = 0; read < count; )
				{
					int n = s.Read(bytes, read, count - read);
					if (n <= 0)
						throw new IOException("closed");
					read += n;
				}
				return bytes;
			}

			public static void WriteMessage(Stream s, byte[] body)
			{
				s.Write(new byte[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length }, 0, 4);
				s.Write(body, 0, body.Length);
				s.Flush();
			}

			private void Serve()
			{
				try
				{
					using (TcpClient client = myListener.AcceptTcpClient())
					{
						NetworkStream s = client.GetStream();
						ReadMessage(s);                                   // hello
						WriteMessage(s, new byte[16]);                    // salt
						ReadMessage(s);                                   // credentials
						WriteMessage(s, new byte[] { 0 });                // signed in
						while (true)
						{
							BinaryReader request = new BinaryReader(new MemoryStream(ReadMessage(s)));
							int sequence = request.ReadInt32();
							request.ReadInt32();
							string command = Encoding.UTF8.GetString(request.ReadBytes(request.ReadInt32()));
							byte[] reply;
							lock (this)
							{
								Commands.Add(command);
								if (!command.StartsWith("jmaf?") || Replies.Count == 0)
									continue;
								reply = Replies.Dequeue();
							}
							// A keep-alive answer comes first and must be skipped by the client.
							WriteMessage(s, Answer(0xABCDEF, new byte[3]));
							WriteMessage(s, Answer(sequence, reply));
						}
					}
				}
				catch (Exception)
				{
				}
			}

			private static byte[] Answer(int sequence, byte[] payload)
			{
				MemoryStream body = new MemoryStream();
				BinaryWriter w = new BinaryWriter(body);
				w.Write((byte)0xFF);
				w.Write(sequence);
				w.Write(payload);
				return body.ToArray();
			}

			public void Dispose()
			{
				myListener.Stop();
			}
		}

		private static void WriteString(BinaryWriter w, string s)
		{
			w.Write(s.Length);
			w.Write(Encoding.ASCII.GetBytes(s));
		}

		// A bar reply: status, symbol and price format, no regions or holidays, then the bars.
		private static byte[] DailyBars(params int[][] bars)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(3);                                   // protocol version
			WriteString(w, "ok");
			WriteString(w, "");
			WriteString(w, "CL F9");
			w.Write(0);                                   // perspective
			w.Write(-300);                                // time zone offset, minutes
			WriteString(w, "");
			w.Write(1); w.Write(1); w.Write(-2);          // numerator, denominator, exponent
			w.Write(0); w.Write(1); w.Write(2);           // price byte, decimal mode, display hint
			w.Write(0);
			w.Write(0);                                   // regions
			w.Write(0);                                   // holiday years
			w.Write(bars.Length);
			foreach (int[] bar in bars)
			{
				w.Write((long)bar[0] * 86400);            // day, in seconds since 1970
				for (int i = 1; i < 7; i++)
					w.Write(bar[i]);                      // open, high, low, close, volume, open interest
			}
			w.Write(0);
			w.Write(0);
			return body.ToArray();
		}

		private static byte[] ErrorReply(string message)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(3);
			WriteString(w, "error");
			WriteString(w, message);
			return body.ToArray();
		}

		[Fact]
		public void BarsAreRequestedAndReadBackOverTheServerProtocol()
		{
			MessageQueuePoster.Init();
			using (DataServer server = new DataServer())
			{
				QuantumKit kit = new QuantumKit("127.0.0.1", server.Port, "user", "secret");
				try
				{
					StandInFsKit.PumpUntil(() => kit.IsConnected());
					Assert.Equal(EConnectionStatus.Connected, kit.ConnectionStatus);

					lock (server)
					{
						server.Replies.Enqueue(DailyBars(new int[] { 14000, 7000, 7100, 6950, 7012, 1200, 300 },
							new int[] { 14001, 7012, 7050, 6900, 6988, 900, 310 }));
						server.Replies.Enqueue(ErrorReply("No such symbol"));
					}
					TimeSeriesSnapshot bars = kit.GetTail(new SymbolName("CL"), new Aggregation(AggregationType.Daily), 2);
					StandInFsKit.PumpUntil(() => bars.StatusCode != StatusCode.Downloading);

					Assert.Equal(StatusCode.Ok, bars.StatusCode);
					Assert.Equal(2, bars.Count);
					Assert.Equal(new DateTime(2008, 5, 1), bars.ReadField(0, StandardSnapshotFields.Date));
					Assert.Equal(70.12, (double)bars.ReadField(0, StandardSnapshotFields.Close), 6);
					Assert.Equal(69.0, (double)bars.ReadField(1, StandardSnapshotFields.Low), 6);
					Assert.Equal(900, bars.ReadField(1, StandardSnapshotFields.Volume));
					Assert.Equal(310, bars.ReadField(1, StandardSnapshotFields.OpenInt));

					// A symbol with a reserved character is escaped in the request; an error reply
					// fails the snapshot and leaves it empty.
					TimeSeriesSnapshot missing = kit.GetTail(new SymbolName("A&B"), new Aggregation(AggregationType.Weekly), 5);
					StandInFsKit.PumpUntil(() => missing.StatusCode != StatusCode.Downloading);
					Assert.Equal(StatusCode.Error, missing.StatusCode);
					Assert.Equal(0, missing.Count);

					lock (server)
					{
						Assert.Contains("jmaf?s=CL&a=d&t=2", server.Commands);
						Assert.Contains("jmaf?s=A\\0026B&a=w&t=5", server.Commands);
					}
				}
				finally
				{
					kit.Dispose();
				}
			}
		}

		// A merged history chunk drops the stored bars it overlaps from the front, one at a time
		// (RemoveBarsRange(0, 1)) until none is left in the overlap, so the last one goes too.
		[Fact]
		public void TheLastStoredTickBateOrBarIsRemoved()
		{
			TickCollection ticks = new TickCollection(4);
			ticks.InsertTicksFront(new Tick[1]);
			ticks.RemoveTicksRange(0, 1);
			BateCollection bates = new BateCollection(4);
			bates.InsertBatesFront(new BATE[1]);
			bates.RemoveBatesRange(0, 1);
			OHLCVOiCollection bars = new OHLCVOiCollection(4);
			bars.InsertOHLCVOisFront(new OHLCVOi[1]);
			bars.RemoveOHLCVOisRange(0, 1);

			Assert.Equal(new[] { 0, 0, 0 }, new[] { ticks.Length, bates.Length, bars.Length });
		}
	}
}
