/*
 * Tests WorkdayCheckerImpl, a calendar of working weekdays plus added holidays. It also tests
 * WorkdayCheckerImplProxy, which shares one checker per symbol among its holders and forgets it
 * once the last holder disposes.
 */
using System;
using DalleZo.Avalanche;
using Date = DalleZo.Utility.Date;
using Xunit;

namespace Avalanche.Tests
{
	public class WorkdayCheckerTests
	{
		[Fact]
		public void WorkdaysSkipWeekendsAndHolidaysAndAreSharedPerSymbol()
		{
			// With this calendar, Saturday and Sunday are not working days.
			WorkdayCheckerImpl calendar = new WorkdayCheckerImpl(true);
			calendar.AddHoliday(2024, 12, 25);

			Assert.True(calendar.IsWorkingDay(new Date(2024, 12, 24)));
			Assert.False(calendar.IsWorkingDay(new Date(2024, 12, 25)));
			Assert.False(calendar.IsWorkingDay(new Date(2024, 12, 28)));
			Assert.False(calendar.IsWorkingDay(new Date(2024, 12, 29)));
			// IsWorkingDayOfWeek looks only at the weekday, so a holiday on a weekday still
			// counts.
			Assert.True(calendar.IsWorkingDayOfWeek(new Date(2024, 12, 25)));
			// Monday to the next Monday: Mon, Tue, Thu and Fri; the later day is not counted.
			Assert.Equal(4, calendar.NumberOfWorkingDaysBetween(new Date(2024, 12, 23), new Date(2024, 12, 30)));
			// Swapping the two dates gives the same count, negated.
			Assert.Equal(-4, calendar.NumberOfWorkingDaysBetween(new Date(2024, 12, 30), new Date(2024, 12, 23)));
			Assert.Equal(0, calendar.NumberOfWorkingDaysBetween(new Date(2024, 12, 23), new Date(2024, 12, 23)));

			calendar.SetAllWorkingWeekDays();
			Assert.True(calendar.IsWorkingDay(new Date(2024, 12, 29)));
			calendar.SetStandardWorkingWeekDays();

			// A kit creates the checker of a symbol once; later requests reuse it until the last
			// holder lets go.
			SymbolName symbol = new SymbolName("WDTEST " + Guid.NewGuid().ToString("N"));
			Assert.Null(WorkdayCheckerImplProxy.Reuse(symbol));
			IWorkdayChecker first = WorkdayCheckerImplProxy.Create(symbol, calendar);
			// Reuse hands out another holder of the checker that Create made, so it answers with
			// the same holidays.
			IWorkdayChecker second = WorkdayCheckerImplProxy.Reuse(symbol);
			Assert.NotNull(second);
			Assert.False(second.IsWorkingDay(new Date(2024, 12, 25)));
			Assert.Equal(4, second.NumberOfWorkingDaysBetween(new Date(2024, 12, 23), new Date(2024, 12, 30)));
			IWorkdayChecker third = WorkdayCheckerImplProxy.Reuse(symbol);
			first.Dispose();
			second.Dispose();
			// third still works after first and second are disposed, because it is still a holder.
			Assert.NotNull(third);
			Assert.True(third.IsWorkingDay(new Date(2024, 12, 24)));
			third.Dispose();
			// Once the last holder disposes, the symbol has no checker left.
			Assert.Null(WorkdayCheckerImplProxy.Reuse(symbol));
		}
	}
}
