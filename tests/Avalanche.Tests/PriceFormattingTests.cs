/*
 * Tests how a price format definition turns prices into text and back, rounds them and values a
 * tick, for decimal prices, fractions of a point and fractions of those fractions, each test
 * building its definitions with FormatDefinition.Create.
 */
using DalleZo.Avalanche;
using Xunit;

namespace Avalanche.Tests
{
	public class PriceFormattingTests
	{
		[Fact]
		public void FormatDefinitionWritesAndReadsDecimalPrices()
		{
			// The display format is a static setting, so each test sets it first rather than
			// depend on what another test left.
			FormatDefinition.ValueDisplayFormat = ValueDisplayFormat.Pretty;
			FormatDefinition def = FormatDefinition.Create(2, 1, 1);

			Assert.True(def.IsDecimal);
			Assert.Equal(100, def.TicksPerPoint);
			Assert.Equal("1234.57", def.Format(1234.567, ValueDisplayFormat.Pretty));
			// Classic writes the price as whole ticks: 1234.567 at 100 ticks a point is 123456.7,
			// rounded to 123457.
			Assert.Equal("123457", def.Format(1234.567, ValueDisplayFormat.Classic));
			Assert.Equal("-12.30", def.Format(-12.3, ValueDisplayFormat.Decimal));
			Assert.Equal("", def.Format(Price.UNDEFINED, ValueDisplayFormat.Pretty));
			Assert.Equal(1234.57, (double)def.ParsePrice("1234.57"), 6);
			// Text that does not parse gives an undefined price rather than an exception.
			Assert.True(def.ParsePrice("12x4").IsUndefined());
			Assert.Equal(1234.57, def.Round(1234.567), 6);
		}

		[Fact]
		public void FormatDefinitionWritesAndReadsFractionalPrices()
		{
			FormatDefinition.ValueDisplayFormat = ValueDisplayFormat.Pretty;

			// One fraction: 32nds.
			FormatDefinition thirtySeconds = FormatDefinition.Create(0, 32, 1);
			Assert.False(thirtySeconds.IsDecimal);
			// 101.5 is 101 and 16/32, so the 32nds appear after the apostrophe, padded to two
			// digits as in -0'08.
			Assert.Equal("101'16", thirtySeconds.Format(101.5, ValueDisplayFormat.Pretty));
			Assert.Equal("10116", thirtySeconds.Format(101.5, ValueDisplayFormat.Classic));
			Assert.Equal("-0'08", thirtySeconds.Format(-0.25, ValueDisplayFormat.Pretty));
			Assert.Equal(101.5, (double)thirtySeconds.ParsePrice("101'16"), 6);
			Assert.Equal(101.5, (double)thirtySeconds.ParsePrice("10116"), 6);

			// Two fractions: quarters of 32nds, plain and as treasury notes.
			FormatDefinition quarters = FormatDefinition.Create(0, 32, 4);
			Assert.Equal(128, quarters.TicksPerPoint);
			// 16.5/32 is 16 32nds and two quarters of a 32nd, written as the trailing 2; the
			// treasury-note form writes that half as "+".
			Assert.Equal("101'16.2", quarters.Format(101 + 16.5 / 32, ValueDisplayFormat.Pretty));
			Assert.Equal("101162", quarters.Format(101 + 16.5 / 32, ValueDisplayFormat.Classic));
			Assert.Equal(101 + 16.5 / 32, (double)quarters.ParsePrice("101'16.2"), 6);
			Assert.Equal(101.5, (double)quarters.ParsePrice("101'16"), 6);
			FormatDefinition notes = FormatDefinition.Create(0, 32, 4, 1, false, true);
			Assert.Equal("101 16+", notes.Format(101 + 16.5 / 32, ValueDisplayFormat.Pretty));
			Assert.Equal("101 16", notes.Format(101.5, ValueDisplayFormat.Pretty));

			// Truncated tenths of 32nds snap the last digit to 0, 2, 5 or 7.
			FormatDefinition truncated = FormatDefinition.Create(PriceFormatType.Truncated, 0, 32, 10, 1);
			Assert.True(truncated.IsTruncatedPrice);
			// 0.25 and 0.75 of a 32nd become the digits 2 and 7.
			Assert.Equal("101'16.2", truncated.Format(101 + 16.25 / 32, ValueDisplayFormat.Pretty));
			Assert.Equal("101'16.7", truncated.Format(101 + 16.75 / 32, ValueDisplayFormat.Pretty));
		}

		[Fact]
		public void ATickIsWorthItsShareOfAPoint()
		{
			// One dollar a point: a hundredth of a dollar a tick in cents, 1/128 in quarters of 32nds.
			Assert.Equal(0.01, FormatDefinition.Create(2, 1, 1).DollarsPerTick, 6);
			// 32 × 4 = 128 ticks a point, so a dollar a point gives 1/128 of a dollar a tick.
			Assert.Equal(1.0 / 128, FormatDefinition.Create(0, 32, 4).DollarsPerTick, 6);
		}
	}
}
