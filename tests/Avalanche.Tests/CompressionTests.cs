/*
 * Round-trips text and raw bytes through the Compression helpers. It checks the zip container they
 * produce and how they handle null and empty input.
 */
using System.Text;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class CompressionTests
	{
		[Fact]
		public void StringsAndBytesSurviveTheZipRoundTrip()
		{
			// The phrase mixes ASCII with two- and three-byte UTF-8 characters and is repeated 200
			// times, so the packed output should be smaller than the UTF-8 byte count.
			string text = new StringBuilder().Insert(0, "Bid 101'16 \u00e9\u20ac \u65e5; ", 200).ToString();
			byte[] packed = Compression.CompressString(text);
			Assert.True(packed.Length < Encoding.UTF8.GetByteCount(text));
			// A zip container: local file header signature "PK\x03\x04".
			Assert.Equal(new byte[] { 0x50, 0x4B, 0x03, 0x04 }, new byte[] { packed[0], packed[1], packed[2], packed[3] });
			Assert.Equal(text, Compression.DecompressString(packed));

			// Null maps to null in both directions. An empty string packs to an empty array, and
			// an empty array unpacks to "".
			Assert.Null(Compression.CompressString(null));
			Assert.Null(Compression.DecompressString(null));
			Assert.Empty(Compression.CompressString(""));
			Assert.Equal("", Compression.DecompressString(new byte[0]));

			// The bytes include 0 and 255 and a run of zeros, so nothing may be treated as text or
			// trimmed.
			byte[] data = new byte[] { 0, 255, 1, 254, 0, 0, 7 };
			Assert.Equal(data, Compression.Decompress(Compression.Compress(data)));
		}
	}
}
