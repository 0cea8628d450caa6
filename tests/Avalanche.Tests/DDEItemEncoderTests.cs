using DalleZo.Avalanche;
using Xunit;

namespace Avalanche.Tests
{
	public class DDEItemEncoderTests
	{
		[Fact]
		public void LinksCopiedForDdeFitBetweenQuotesAndDecodeToTheSameLink()
		{
			string link = "fld:'ES #F' LAST 10%";
			string encoded = DDEItemEncoder.Encode(link);
			Assert.DoesNotContain("'", encoded);
			Assert.Equal("fld:%27ES #F%27 LAST 10%25", encoded);
			Assert.Equal(link, DDEItemEncoder.Decode(encoded));
			// A percent sign not followed by two hex digits is kept.
			Assert.Equal("5% up", DDEItemEncoder.Decode("5% up"));
		}
	}
}
