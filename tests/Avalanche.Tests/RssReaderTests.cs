using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RssReader;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class RssReaderTests
	{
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

			Assert.Equal(new DateTime(2010, 6, 5, 13, 30, 0), root.channel.items[0].calcTimeStamp().ToUniversalTime());
			Assert.Equal(new DateTime(2010, 6, 7, 14, 15, 0), root.channel.items[1].calcTimeStamp().ToUniversalTime());
			Assert.Equal(Value.UndefinedDateTime, root.channel.items[2].calcTimeStamp());

			Assert.Equal(new DateTime(2002, 9, 7, 0, 0, 1), DateTimeExt.Parse("2002-09-07T00:00:01Z").ToUniversalTime());
			Assert.Equal(new DateTime(2002, 9, 7, 5, 0, 1), DateTimeExt.Parse("Sat, 07 Sep 2002 00:00:01 EST").ToUniversalTime());
			Assert.Throws<FormatException>(() => DateTimeExt.Parse("soon"));
		}
	}
}
