/*
 * Checks the RSS reader from three sides. RssParser turns a fixed RSS 2.0 string into an SRssRoot
 * whose items carry a key and a parsed publication time. HttpDownloader is driven against a
 * short-lived local HttpListener that serves that same string. RssCategorySet is checked for what
 * happens to a name after a rename. FEED is shared by the parser test and the server thread, so
 * changing its items changes what both tests see.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RssReader;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class RssReaderTests
	{
		/// <summary>
		/// Three items, each for one case: one with a link and a GMT time, one with a guid and a
		/// numeric offset with a two-digit year, and one whose date cannot be parsed.
		/// </summary>
		private const string FEED =
			"<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Markets</title><link>http://127.0.0.1/</link>" +
			"<description>Wire</description>" +
			"<item><title>Corn up</title><link>http://127.0.0.1/1</link><pubDate>Sat, 05 Jun 2010 13:30:00 GMT</pubDate></item>" +
			"<item><title>Wheat down</title><guid>w-2</guid><pubDate>7 Jun 10 09:15 -0500</pubDate></item>" +
			"<item><title>Soy</title><pubDate>not a date</pubDate></item>" +
			"</channel></rss>";

		[Fact]
		public void FeedsParseIntoChannelItemsAndTimestamps()
		{
			SRssRoot root = new RssParser().ParseXml(FEED);
			Assert.Equal("2.0", root.version);
			Assert.Equal("Markets", root.channel.title);
			Assert.Equal(3, root.channel.items.Count);
			Assert.Equal("Corn up", root.channel.items[0].title);
			// Without a guid the link keys the item.
			Assert.Equal("http://127.0.0.1/1", root.channel.items[0].guidExt);
			Assert.Equal("w-2", root.channel.items[1].guidExt);

			// A GMT time is already universal, so 13:30 stays 13:30 after ToUniversalTime.
			Assert.Equal(new DateTime(2010, 6, 5, 13, 30, 0), root.channel.items[0].calcTimeStamp().ToUniversalTime());
			// The -0500 offset is added back, so 09:15 plus five hours gives 14:15 UTC, and the
			// two-digit year is read as the full year expected.
			Assert.Equal(new DateTime(2010, 6, 7, 14, 15, 0), root.channel.items[1].calcTimeStamp().ToUniversalTime());
			// An unparsable pubDate gives Value.UndefinedDateTime instead of throwing.
			Assert.Equal(Value.UndefinedDateTime, root.channel.items[2].calcTimeStamp());

			Assert.Equal(new DateTime(2002, 9, 7, 0, 0, 1), DateTimeExt.Parse("2002-09-07T00:00:01Z").ToUniversalTime());
			// EST is read as five hours behind UTC, so 00:00:01 becomes 05:00:01.
			Assert.Equal(new DateTime(2002, 9, 7, 5, 0, 1), DateTimeExt.Parse("Sat, 07 Sep 2002 00:00:01 EST").ToUniversalTime());
			// Unlike calcTimeStamp, DateTimeExt.Parse throws FormatException on text that is no
			// date.
			Assert.Throws<FormatException>(() => DateTimeExt.Parse("soon"));
		}

		[Fact]
		public void AFeedHandlerThatThrowsLeavesTheDownloaderFreeToRefreshAndClose()
		{
			// Port 0 lets the system pick a free port, and the probe is stopped at once so
			// HttpListener can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/feed";
			probe.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url + "/");
			listener.Start();
			Thread server = new Thread(delegate()
			{
				byte[] body = Encoding.UTF8.GetBytes(FEED);
				// The loop serves requests until the listener closes. GetContext then throws,
				// which returns from the thread.
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); } catch (Exception) { return; }
					ctx.Response.ContentLength64 = body.Length;
					// A HEAD request gets the Content-Length with no body.
					if (ctx.Request.HttpMethod != "HEAD")
						ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				}
			});
			// A background thread blocked in GetContext cannot keep the test process alive.
			server.IsBackground = true;
			server.Start();
			try
			{
				HttpDownloader downloader = new HttpDownloader(url + "/", null);
				int calls = 0;
				// The first listener to hear of the download fails, as a closed window would.
				downloader.StatusChangedEvent += delegate
				{
					if (Interlocked.Increment(ref calls) == 1)
						throw new ObjectDisposedException("RssForm");
				};
				// Polls at most 200 times with 50 ms sleeps, about ten seconds, until a second
				// event shows the downloader kept working after its first handler threw.
				for (int i = 0; i < 200 && calls < 2; i++)
				{
					downloader.Refresh();
					Thread.Sleep(50);
				}
				Assert.Equal(2, calls);
				// Dispose runs on its own thread, so a hang fails the Join after ten seconds
				// instead of blocking the test run.
				Thread closing = new Thread(downloader.Dispose);
				closing.IsBackground = true;
				closing.Start();
				Assert.True(closing.Join(10000), "Dispose did not return");
			}
			finally
			{
				listener.Close();
			}
		}

		[Fact]
		public void ARenamedCategoryGivesUpItsOldName()
		{
			// Edit Category: Metals becomes Energy, then a new category is named Metals.
			RssCategorySet categories = new RssCategorySet();
			// AddNew returns the id, and Update finds the category by that id.
			int id = categories.AddNew(new RssCategory(0, "Metals", ""));
			categories.Update(new RssCategory(id, "Energy", ""));
			// After the rename the old name finds nothing, which is what lets a new category take
			// it.
			Assert.Null(categories["Metals"]);
			categories.AddNew(new RssCategory(0, "Metals", ""));
			Assert.Equal(new[] { "Energy", "Metals" }, categories.GetCategoryNames(false, false));
		}
	}
}
