/*
 * Checks when the Time and Sales window hands its type filter to the server. CreateServerFilter is
 * a private static method of TimeAndSalesForm, reached by reflection. It returns TradesOnlyFilter,
 * QuotesOnlyFilter or null, and with null the filtering stays on the client.
 */
using System;
using System.Reflection;
using DalleZo.Avalanche.TimeAndSales;
using DalleZo.Avalanche.TimeSeriesSuite;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class TimeAndSalesTests
	{
		private static TimeSeriesFilter serverFilter(STimeAndSalesFilterData filter)
		{
			// The lookup depends on the exact name and on static non-public binding. After a
			// rename create is null and Invoke throws NullReferenceException.
			MethodInfo create = typeof(TimeAndSalesForm).GetMethod("CreateServerFilter", BindingFlags.Static | BindingFlags.NonPublic);
			return (TimeSeriesFilter)create.Invoke(null, new object[] { filter });
		}

		[Fact]
		public void TypeFiltersGoToTheServerOnlyWhenTheyKeepTradesOrQuotesAlone()
		{
			STimeAndSalesFilterData filter = STimeAndSalesFilterData.CreateDefault();
			Assert.False(filter.IsActive);
			// The default filter is inactive, so nothing is sent to the server.
			Assert.Null(serverFilter(filter));

			filter.FilterByType = true;
			filter.FilterByTypeBid = false;
			filter.FilterByTypeAsk = false;
			Assert.True(filter.IsActive);
			// This compares references: the shared static filter object itself is expected.
			Assert.True(TimeSeriesFilter.TradesOnlyFilter == serverFilter(filter));

			filter.FilterByTypeTrade = false;
			filter.FilterByTypeBid = true;
			filter.FilterByTypeAsk = true;
			Assert.True(TimeSeriesFilter.QuotesOnlyFilter == serverFilter(filter));

			// A mixed choice is filtered on the client, and highlighting needs every row.
			filter.FilterByTypeAsk = false;
			Assert.Null(serverFilter(filter));
			filter.FilterByTypeTrade = true;
			filter.FilterByTypeBid = false;
			filter.ShowAllData = true;
			Assert.Null(serverFilter(filter));

			Assert.False(new STimeAndSalesFilterData().IsActive);
			STimeAndSalesFilterData bySize = new STimeAndSalesFilterData();
			bySize.FilterBySize = true;
			// Filtering by size alone makes the filter active.
			Assert.True(bySize.IsActive);
		}
	}
}
