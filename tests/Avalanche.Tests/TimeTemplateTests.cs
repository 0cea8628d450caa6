using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using Xunit;

namespace Avalanche.Tests
{
	public class TimeTemplateTests
	{
		[Fact]
		public void TimeTemplatePicksTheEntryOfAnAggregation()
		{
			TimeTemplate template = new TimeTemplate("Day Session");
			TimeTemplateEntry defaultEntry = new TimeTemplateEntry(0, 5, false, 570, 960, false, EAutoSessions.EASNone);
			TimeTemplateEntry fiveMinutes = new TimeTemplateEntry(5, 200, true, 510, 975, false, EAutoSessions.EASNone);
			TimeTemplateEntry daily = new TimeTemplateEntry(-1, 365, false, 0, 0, false, EAutoSessions.EASAllData);
			template.Entries.Add(defaultEntry);
			template.Entries.Add(fiveMinutes);
			template.Entries.Add(daily);

			Assert.Same(fiveMinutes, template.GetEntryForAggregation(Aggregation.Intraday5min));
			Assert.Same(defaultEntry, template.GetEntryForAggregation(Aggregation.Intraday15min));
			Assert.Same(daily, template.GetEntryForAggregation(Aggregation.Daily));
			// Without an own entry, only intraday aggregations fall back to the default entry.
			Assert.Null(template.GetEntryForAggregation(Aggregation.Weekly));
			Assert.Null(template.GetEntryForAggregation(Aggregation.Tick));

			Assert.Equal("[5 Days, 9:30-16:00]", defaultEntry.ToString());
			Assert.Equal("[200 Bars, 8:30-16:15]", fiveMinutes.ToString());
			Assert.Equal("[365 Days]", daily.ToString());

			TimeTemplate copy = template.Clone();
			Assert.True(copy.IsEqual(template));
			copy.Entries.RemoveAt(1);
			Assert.False(copy.IsEqual(template));
		}
	}
}
