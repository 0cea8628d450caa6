using System;
using DalleZo.Avalanche.Alerts;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class AlertsTests
	{
		[Fact]
		public void TimeAlertsFireOnTheirMinuteAndWeekdayAlertsSkipWeekendsAndPastTimes()
		{
			using (TimerHandler timer = new TimerHandler())
			{
				int fired = 0;
				timer.FireTimerEvent = delegate(object o) { fired++; };

				DateTime now = DateTime.Now;
				DateTime thisMinute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
				timer.AddEvent(thisMinute.AddMinutes(-1), "past");
				timer.AddEvent(thisMinute.AddMinutes(5), "future");
				Assert.Equal(0, fired);
				// An alert set for the minute under way fires at once instead of waiting a day.
				if (DateTime.Now.Minute == thisMinute.Minute)
				{
					timer.AddEvent(thisMinute, "now");
					Assert.Equal(1, fired);
				}
			}

			AlertTimeEntry entry = new AlertTimeEntry();
			entry.Weekdays = true;
			entry.Time = DateTime.Now.AddMinutes(-30);
			entry.AdjustWeekdaysDate();
			Assert.NotEqual(DayOfWeek.Saturday, entry.Date.DayOfWeek);
			Assert.NotEqual(DayOfWeek.Sunday, entry.Date.DayOfWeek);
			// Half an hour ago has passed today, so the next firing is on a later day.
			Assert.True(entry.Date > DateTime.Today || entry.Time.TimeOfDay < TimeSpan.FromMinutes(30));
			Assert.True(entry.Date.AddHours(entry.Time.Hour).AddMinutes(entry.Time.Minute) >= DateTime.Now.AddMinutes(-1));

			AlertTimeEntry once = new AlertTimeEntry();
			once.Date = new DateTime(2010, 6, 5);
			once.AdjustWeekdaysDate();
			Assert.Equal(new DateTime(2010, 6, 5), once.Date);
		}
	}
}
