using System;
using LorleZo;
using Xunit;

namespace Avalanche.Tests
{
	public class LengthAlignerTests
	{
		private class Item : IAlignableLength
		{
			public Item(int minimal, int optimal, bool limited)
			{
				MinimalLength = minimal;
				OptimalLength = optimal;
				IsLimited = limited;
				Length = optimal;
			}

			public int Position { get; set; }
			public int Length { get; set; }
			public int MinimalLength { get; private set; }
			public int OptimalLength { get; private set; }
			public bool IsLimited { get; private set; }
			public event EventHandler AlignDefinitionChanged { add { } remove { } }
		}

		[Fact]
		public void FitsItemsBetweenTheirMinimalAndOptimalLengthsAndAligns()
		{
			Item a = new Item(10, 50, true);
			Item b = new Item(20, 40, true);
			LengthAligner aligner = new LengthAligner(200);
			aligner.AutoFit = true;
			aligner.Add(a);
			aligner.Add(b);

			// Room to spare: limited items stay optimal and lie from the start.
			Assert.Equal(new[] { 50, 40 }, new[] { a.Length, b.Length });
			Assert.Equal(new[] { 0, 50 }, new[] { a.Position, b.Position });
			Assert.True(aligner.IsLimited);

			aligner.Alignment = EAlignment.Far;
			Assert.Equal(new[] { 110, 160 }, new[] { a.Position, b.Position });
			aligner.Alignment = EAlignment.Center;
			Assert.Equal(55, a.Position);

			// Too short: each item gives up room between its optimal and minimal lengths.
			aligner.Length = 60;
			Assert.Equal(60, a.Length + b.Length);
			Assert.InRange(a.Length, 10, 50);
			Assert.InRange(b.Length, 20, 40);
			Assert.Equal(new[] { 0, a.Length }, new[] { a.Position, b.Position });
			Assert.True(aligner.FitToLength());

			// Shorter than the minimal lengths: every item is at its minimum and the fit fails.
			aligner.Length = 20;
			Assert.Equal(new[] { 10, 20 }, new[] { a.Length, b.Length });
			Assert.False(aligner.FitToLength());

			// An unlimited item takes the room past the optimal lengths.
			Item grow = new Item(5, 30, false);
			aligner.Length = 200;
			aligner.Add(grow);
			Assert.False(aligner.IsLimited);
			Assert.Equal(new[] { 50, 40, 110 }, new[] { a.Length, b.Length, grow.Length });
			Assert.Same(grow, aligner.ItemAtPosition(150));
		}

		[Fact]
		public void ItemsMoveToTheRequestedIndexAndKeepTheAlignerLength()
		{
			Item a = new Item(10, 50, false);
			Item b = new Item(10, 50, false);
			Item c = new Item(10, 50, false);
			LengthAligner aligner = new LengthAligner(150);
			aligner.AutoFit = true;
			aligner.Add(a);
			aligner.Add(b);
			aligner.Add(c);

			Assert.True(aligner.MoveBy(a, 1));
			Assert.Equal(new[] { 1, 0, 2 }, new[] { aligner.IndexOf(a), aligner.IndexOf(b), aligner.IndexOf(c) });

			// The last item has no following items to take its growth, so it keeps its length.
			Assert.True(aligner.SetLength(c, 80));
			Assert.Equal(new[] { 50, 50, 50 }, new[] { a.Length, b.Length, c.Length });

			// Justify over the gaps of an aligner whose last item was removed.
			aligner.Alignment = EAlignment.Justify;
			aligner.Remove(a);
			aligner.Remove(b);
			aligner.Remove(c);
			Assert.Equal(0, aligner.Count);
		}
	}
}
