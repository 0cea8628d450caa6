/*
 * Serializes a cyclic two-object graph with CleanXmlFormatter, reads it back with a second
 * formatter, and checks field values, the cycle, and which NonSerialized fields survive.
 */
using System;
using System.IO;
using DalleZo.Serialization.CleanXml;
using Xunit;

namespace Avalanche.Tests
{
	public class CleanXmlFormatterTests
	{
		/// <summary>
		/// The fields cover text, an array, a reference back into the graph, and two NonSerialized
		/// ints, one of which also carries CleanXmlSerializable.
		/// </summary>
		[Serializable]
		private class Leg
		{
			public string Symbol;
			public double[] Prices;
			public Leg Partner;
			[NonSerialized] public int Transient;
			[NonSerialized, CleanXmlSerializable] public int Kept;
		}

		[Fact]
		public void ObjectGraphRoundTripsWithSharedReferencesAndFieldRules()
		{
			// The symbol holds XML-special characters, and Transient and Kept get non-zero values
			// so the assertions below can tell a restored value from the default.
			Leg a = new Leg { Symbol = "IBM <&>", Prices = new double[] { 1.5, -2.25 }, Transient = 7, Kept = 9 };
			Leg b = new Leg { Symbol = "", Partner = a };
			// The two legs now point at each other, so Assert.Same below only passes if the cycle
			// comes back as one instance, not as copies.
			a.Partner = b;

			MemoryStream stream = new MemoryStream();
			new CleanXmlFormatter().Serialize(stream, a);
			// A fresh formatter reads a copy of the bytes, so nothing held by the writing
			// formatter can help the read.
			Leg back = (Leg) new CleanXmlFormatter().Deserialize(new MemoryStream(stream.ToArray()));

			Assert.Equal("IBM <&>", back.Symbol);
			Assert.Equal(new double[] { 1.5, -2.25 }, back.Prices);
			Assert.Equal("", back.Partner.Symbol);
			Assert.Null(back.Partner.Prices);
			Assert.Same(back, back.Partner.Partner);
			// Plain NonSerialized drops the value to 0, while CleanXmlSerializable keeps Kept at 9
			// despite NonSerialized.
			Assert.Equal(0, back.Transient);
			Assert.Equal(9, back.Kept);
		}
	}
}
