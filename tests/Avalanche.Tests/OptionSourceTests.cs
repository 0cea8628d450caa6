using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.OptionSource;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// A test kit that also answers option chain searches and option chains, the way a kit with
	/// options hands them to the option source: the hits are the options added for the root.
	/// </summary>
	internal class OptionTestKit : FuturesTestKit, OptionChainSearchFacet, IOptionChainFacet
	{
		private class Option : SearchedOption, IOptionChainItem
		{
			public string Symbol { get; set; }
			public string Underlying { get; set; }
			public string MY { get { return "Z9"; } }
			public double StrikePrice { get; set; }
			public bool IsPut { get; set; }
			public bool IsCall { get { return !IsPut; } }
		}

		private class Search : RefCountedStatusSource, LiveOptionChainSearch, IOptionChain
		{
			private readonly Option[] myHits;
			private readonly string myUnderlyer;

			public Search(string underlyer, Option[] hits)
				: base(hits == null ? StatusCode.Error : StatusCode.Ok, new SimpleStatusDescription(hits == null ? "No such root" : "Ok"))
			{
				myUnderlyer = underlyer;
				myHits = hits ?? new Option[0];
			}

			protected override void dispose() { }
			public SearchedOption[] Hits { get { return myHits; } }
			public string UnderlyerSymbol { get { return myUnderlyer; } }
			public void CancelSearch() { }

			public int Count { get { return myHits.Length; } }
			public IOptionChainItem this[int index] { get { return myHits[index]; } }
			public bool IsReady { get { return true; } }
			public bool IsError { get { return false; } }
			public event EventHandler StatusChanged { add { } remove { } }
			public void Dispose() { }
		}

		private readonly Dictionary<string, List<Option>> myOptions = new Dictionary<string, List<Option>>();

		/// <summary>
		/// Adds an option of the root's futures underlyer, quoted at the given premium.
		/// </summary>
		public Quote AddOption(string root, double strike, bool isPut, double premium)
		{
			string symbol = root + (isPut ? " P" : " C") + strike;
			if (!myOptions.ContainsKey(root))
				myOptions[root] = new List<Option>();
			myOptions[root].Add(new Option { Symbol = symbol, Underlying = root, StrikePrice = strike, IsPut = isPut });
			return Add(symbol).Set(StandardRecordFields.TYPE, InstrumentType.FUTUREOPTION).Set(StandardRecordFields.IS_PUT, isPut)
				.Set(StandardRecordFields.STRIKE, new Price(strike)).Set(StandardRecordFields.MARKET, new Price(premium))
				.Set(StandardRecordFields.DTE, 90).Set(StandardRecordFields.IS_DTE_USES_TRDAYS, false).Set(StandardRecordFields.IS_YIELD_BASED, false);
		}

		/// <summary>
		/// A root whose search finds nothing.
		/// </summary>
		public void AddEmptyRoot(string root)
		{
			myOptions[root] = new List<Option>();
		}

		public LiveOptionChainSearch GetOptionChainSearchFor(string query)
		{
			List<Option> options;
			return new Search(query, myOptions.TryGetValue(query, out options) ? options.ToArray() : null);
		}

		public IOptionChain GetOptionChainFor(string root)
		{
			List<Option> options;
			return new Search(root, myOptions.TryGetValue(root, out options) ? options.ToArray() : new Option[0]);
		}
	}

	[Collection("MessageQueuePoster")]
	public class OptionSourceTests
	{
		/// <summary>
		/// A futures XYZ at 100 with calls and puts struck from 80 to 120; the 105 call is quoted at
		/// its price for 25% volatility (90 days, 5%), and the 95 put likewise.
		/// </summary>
		private static OptionTestKit NewKit()
		{
			MessageQueuePoster.Init();
			OptionTestKit kit = new OptionTestKit();
			kit.Add("XYZ").Set(StandardRecordFields.TYPE, InstrumentType.FUTURE).Set(StandardRecordFields.RECENT, new Price(100))
				.Set(StandardRecordFields.MARKET, new Price(100)).Set(StandardRecordFields.DTE, 90).Set(StandardRecordFields.IS_DTE_USES_TRDAYS, false);
			kit.AddChain("XYZ");
			for (int strike = 80; strike <= 120; strike += 5)
			{
				kit.AddOption("XYZ", strike, false, strike == 105 ? 2.923 : 1);
				kit.AddOption("XYZ", strike, true, strike == 95 ? 2.6977 : 1);
			}
			return kit;
		}

		/// <summary>
		/// Opens an option source window and sets its search query, as the menu of another window
		/// does; returns once the search has finished.
		/// </summary>
		private static IOSRecordSet Open(FuturesTestKit kit, string query, out OSForm form)
		{
			form = (OSForm)OSFormTemplate.Instance.NewForm(kit);
			new OnSetSymbol(query).Do(form);
			IOSRecordSet set = ((OSDataSource)form.ActiveDataSource).RecordSet;
			StandInFsKit.PumpUntil(() => set.IsError || set.IsReady && set.AllOptions != null);
			return set;
		}

		[Fact]
		public void TheWindowListsTheChainAroundTheUnderlyerWithImpliedVolatilityAndGreeks()
		{
			OSForm form;
			IOSRecordSet set = Open(NewKit(), "XYZ", out form);
			try
			{
				Assert.Equal("XYZ", set.FirstUnderlier.Symbol);
				// Out of the money around 100: puts below, calls above.
				string[] shown = set.AllOptions.Select(o => o.Symbol).ToArray();
				Assert.Contains("XYZ P95", shown);
				Assert.Contains("XYZ C105", shown);
				Assert.DoesNotContain("XYZ C95", shown);
				Assert.DoesNotContain("XYZ P105", shown);
				Assert.All(set.AllOptions, o => Assert.True(o.IsPutOption ? o.UserStrike.AsDouble < 100 : o.UserStrike.AsDouble > 100));

				OSOptionRecord call = set.AllOptions.First(o => o.Symbol == "XYZ C105");
				Assert.InRange(call.Volatility.DoubleValue, 0.245, 0.255);
				Assert.InRange(call.Delta.DoubleValue, 0.3, 0.5);
				OSOptionRecord put = set.AllOptions.First(o => o.Symbol == "XYZ P95");
				Assert.InRange(put.Volatility.DoubleValue, 0.245, 0.255);
				Assert.InRange(put.Delta.DoubleValue, -0.5, -0.2);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void PositionsEnteredOnTheLinesAreSummedOnTheTotalLine()
		{
			OSForm form;
			IOSRecordSet set = Open(NewKit(), "XYZ", out form);
			try
			{
				OSOptionRecord call = set.AllOptions.First(o => o.Symbol == "XYZ C105");
				OSOptionRecord put = set.AllOptions.First(o => o.Symbol == "XYZ P95");
				Assert.True(call.UpdateFormattedFieldValue(OSFields.Qty, "-3"));
				Assert.True(put.UpdateFormattedFieldValue(OSFields.Qty, "2"));
				Assert.True(set.FirstUnderlier.UpdateFormattedFieldValue(OSFields.Qty, "1"));
				// Bought at the market, a position starts with no profit; the call was sold at 2.
				Assert.Equal(0, put.TotalProfit.AsDouble, 6);
				Assert.True(call.UpdateFormattedFieldValue(OSFields.Price, "2.00"));

				OSTotalRecord total = set.TotalRecord;
				Assert.Equal(0, total.TotalQuantity);
				Assert.Equal(6, total.TotalAbsQuantity);
				Assert.Equal(-3 * call.Delta.DoubleValue + 2 * put.Delta.DoubleValue + 1, total.Delta.DoubleValue, 6);
				Assert.Equal(-3 * (2.923 - 2), total.TotalProfit.AsDouble, 3);
				Assert.False(set.IsZeroQuantity);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ASearchThatCannotBeShownSaysWhy()
		{
			OptionTestKit kit = NewKit();
			kit.AddEmptyRoot("EMPTY");
			kit.AddChain("EMPTY");
			kit.AddChain("NOPE");
			kit.AddOption("BAD", 100, false, 1);
			kit.AddChain("BAD");
			FuturesTestKit plain = new FuturesTestKit();
			var cases = new[]
			{
				Tuple.Create((FuturesTestKit)kit, "NOPE", "No such root"),
				Tuple.Create((FuturesTestKit)kit, "EMPTY", "Query yielded no result"),
				Tuple.Create((FuturesTestKit)kit, "BAD", "Error downloading underlying instrument"),
				Tuple.Create(plain, "XYZ", "Option Chain Search not supported"),
			};
			foreach (var c in cases)
			{
				OSForm form;
				IOSRecordSet set = Open(c.Item1, c.Item2, out form);
				try
				{
					Assert.True(set.IsError, c.Item2);
					Assert.Equal(c.Item3, set.ErrorText);
					Assert.Null(set.TotalRecord);
				}
				finally
				{
					form.Dispose();
				}
			}
		}
	}
}
