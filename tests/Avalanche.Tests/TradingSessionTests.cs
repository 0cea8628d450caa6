/*
 * Tests TradingSession, whose open and close are minutes from midnight. A close earlier than the
 * open makes each session run into the next day, so a session from Sunday to Thursday ends on
 * Friday.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using Xunit;

namespace Avalanche.Tests
{
	public class TradingSessionTests
	{
		[Fact]
		public void OvernightTradingSessionRunsIntoTheNextDay()
		{
			// Sunday to Thursday evenings at 18:00, each until 17:00 of the next day.
			TradingSession overnight = new TradingSession(DayOfWeek.Sunday, DayOfWeek.Thursday, 18 * 60, 17 * 60);
			// The session runs 1080 to 1020 + 1440 minutes, which is 1380 minutes, or 23 hours.
			Assert.Equal(23 * 60, overnight.LengthInMinutes);
			// Five sessions, opening Sunday through Thursday.
			Assert.Equal(5, overnight.NumberOfTradingDays);

			Assert.True(overnight.Matches((int)DayOfWeek.Sunday, 19 * 60));
			Assert.True(overnight.Matches((int)DayOfWeek.Monday, 10 * 60));
			Assert.True(overnight.Matches((int)DayOfWeek.Friday, 16 * 60 + 59));
			// The close is excluded: 16:59 matches, 17:00 does not.
			Assert.False(overnight.Matches((int)DayOfWeek.Friday, 17 * 60));
			Assert.False(overnight.Matches((int)DayOfWeek.Friday, 19 * 60));
			// 17:30 falls in the hour between the close and the evening reopening.
			Assert.False(overnight.Matches((int)DayOfWeek.Monday, 17 * 60 + 30));
			Assert.False(overnight.Matches((int)DayOfWeek.Sunday, 10 * 60));
			// MatchesExtended still accepts Friday 17:30, after the last close.
			Assert.True(overnight.MatchesExtended((int)DayOfWeek.Friday, 17 * 60 + 30));

			TradingSession dayMonToFri = new TradingSession(DayOfWeek.Monday, DayOfWeek.Friday, 8 * 60 + 30, 15 * 60 + 15);
			TradingSession saturday = new TradingSession(DayOfWeek.Saturday, DayOfWeek.Saturday, 9 * 60, 10 * 60);
			Assert.True(overnight.Overlaps(dayMonToFri));
			// Saturday lies outside every overnight session, since the last one ends Friday at
			// 17:00.
			Assert.False(overnight.Overlaps(saturday));
			Assert.False(dayMonToFri.Overlaps(saturday));
		}
	}
}
