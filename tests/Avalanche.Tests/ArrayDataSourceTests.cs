using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArrayDataSource;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using StandInServers;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	[Collection("Stand-in FS kit")]
	public class ArrayDataSourceTests
	{
		private readonly StandInFsKit myKit;

		public ArrayDataSourceTests(StandInFsKit kit)
		{
			myKit = kit;
		}

		[Fact]
		public void AStudySeriesHoldsTheInputBarsWithItsComputedValuesOnTheLatest()
		{
			// A study on IBM's days made the way the implied volatility study makes its own.
			SimpleTimeSeriesProperties daily = new SimpleTimeSeriesProperties(Aggregation.Daily);
			SymbolChartDataSource ibm = new SymbolChartDataSource(new SymbolName("IBM"), daily, myKit.Kit);
			TimeSeries input = ibm.GetTimeSeries();
			StandInFsKit.PumpUntil(() => input.StatusCode == StatusCode.Ok && !input.GetSmallerOrEqualIterator(input.LastTime).IsAtHead());
			Hashtable parameters = new Hashtable();
			parameters["Input"] = ibm;
			StudyTemplate5 template = global::Avalanche.Application.Charts.ChartsTemplate.StudyTemplates.Cast<StudyTemplate5>().First();
			ArrayStudyChartDataSource study = new ArrayStudyChartDataSource(template, parameters, myKit.Kit, daily);
			ArrayStudyTimeSeries series = (ArrayStudyTimeSeries)study.GetInnerTimeSeries();
			series.AddDefaultSeries<double>("PLOT", new double[] { double.NaN });
			series.GetSeries<double>("PLOT").Assign(new DoubleEndedBuffer<double>(new double[] { 0.21, 0.22, 0.23 }));

			// One row a day, newest first, with the input's values; the three computed values
			// belong to the last three days.
			MarketData.Symbol symbol = myKit.Data.Find("IBM");
			List<MarketData.Bar> days = symbol.Days;
			TimeSeriesField plot = new TimeSeriesField("PLOT", typeof(double));
			TimeSeriesIterator it = series.GetSmallerOrEqualIterator(series.LastTime);
			DoubleEndedBuffer<int> volumes = series.GetSeries<int>(StandardFields.Volume.Name);
			for (int i = days.Count - 1; i >= 0; i--, it.Decrement())
			{
				Assert.False(it.IsAtHead());
				Assert.Equal(days[i].Time, it.Time);
				Assert.Equal(days[i].Close / Math.Pow(10, symbol.Decimals), it.ReadDoubleField(StandardFields.Close), 6);
				Assert.Equal(days[i].Volume, volumes[i]);
				if (i >= days.Count - 3)
					Assert.Equal(0.23 - (days.Count - 1 - i) / 100.0, it.ReadDoubleField(plot), 6);
			}
			Assert.True(it.IsAtHead());
			Assert.Equal(days.Count, series.DataLength);

			// Held without the first four days, the series puts them in front when the input tells
			// of them, as a series does that the input gave older bars to after it was made.
			DoubleEndedBuffer<DateTime> times = series.GetSeries<DateTime>("Time");
			DoubleEndedBuffer<double> closes = series.GetSeries<double>(StandardFields.Close.Name);
			void Drop<T>(DoubleEndedBuffer<T> b, int start, int n) { if (b != null) b.Assign(new DoubleEndedBuffer<T>(b.GetValues(start, n))); }
			void Keep(int start, int n)
			{
				Drop(times, start, n);
				foreach (TimeSeriesField field in input.Fields)
				{
					Drop(series.GetSeries<double>(field.Name), start, n);
					Drop(series.GetSeries<int>(field.Name), start, n);
				}
				typeof(ArrayStudyTimeSeries).GetField("dataLength", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(series, n);
			}
			void Tell(int from, int to) => typeof(ArrayStudyTimeSeries).GetMethod("input_BarsInRangeChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(series, new object[] { input, days[from].Time, days[to].Time, StandardFields.All });
			void Check(params int[] bars)
			{
				Assert.Equal(days.Select(d => d.Time), times.GetAllValues());
				foreach (int i in bars)
				{
					Assert.Equal(days[i].Close / Math.Pow(10, symbol.Decimals), closes[i], 6);
					Assert.Equal(days[i].Volume, volumes[i]);
				}
			}
			Keep(4, days.Count - 4);
			Tell(0, 3);
			Check(0, 1, 2, 3, 4);

			// A revised newest bar, then two new bars, that the input tells of (as a live tick does)
			// go to the newest end, and the oldest bar keeps its values.
			int last = days.Count - 1;
			closes.SetAt(last, 0);
			volumes.SetAt(last, 0);
			Tell(last, last);
			Check(0, last);
			Keep(0, days.Count - 2);
			Tell(last - 1, last);
			Check(0, last - 2, last - 1, last);
			study.DecrementRefCount();
			input.DecrementRefCount();
		}

		[Fact]
		public void TheColumnBufferGrowsAtBothEndsAcrossItsBlocks()
		{
			// Blocks of 16 values: 20 first values take two, appending and prepending add more.
			DoubleEndedBuffer<int> buffer = new DoubleEndedBuffer<int>(Enumerable.Range(0, 20).ToArray());
			buffer.Append(Enumerable.Range(20, 13).ToArray());
			buffer.Prepend(Enumerable.Range(-17, 17).ToArray());
			buffer.Prepend(Enumerable.Range(-33, 16).ToArray());
			Assert.Equal(66, buffer.Size);
			Assert.Equal(Enumerable.Range(-33, 66), Enumerable.Range(0, 66).Select(i => buffer[i]));
			Assert.Equal(Enumerable.Range(-33, 66), buffer.GetAllValues());
			Assert.Equal(Enumerable.Range(-15, 30), buffer.GetValues(18, 30));
			// Outside the values a read gives the default.
			Assert.Equal(0, buffer[-1] + buffer[66]);

			// A copy keeps its values when the original is written to.
			DoubleEndedBuffer<int> copy = new DoubleEndedBuffer<int>();
			copy.Assign(buffer);
			buffer.SetAt(0, 100);
			buffer.SetAt(65, 200);
			Assert.Equal(new int[] { 100, 200 }, new int[] { buffer[0], buffer[65] });
			Assert.Equal(new int[] { -33, 32 }, new int[] { copy[0], copy[65] });
		}
	}
}
