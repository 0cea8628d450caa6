/*
 * Steps a date back and forth in fixed five-minute increments. MakeCopy returns a new iterator at
 * the current time, so moving the copy leaves the original where it was.
 */
using System;

using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite
{
	public class ErrorTimeSeriesTimeIterator: MarshalByRefObject, TimeIterator {
		DateTime myDate;
		public ErrorTimeSeriesTimeIterator(DateTime startDate) {
			myDate = startDate;
		}
		public void Increment() {
			myDate = myDate.AddMinutes(5);
		}
		public void Decrement() {
			myDate = myDate.AddMinutes(-5);
		}
		public DateTime Time {
			get {
				return myDate;
			}
		}
		public TimeIterator MakeCopy() {
			return new ErrorTimeSeriesTimeIterator(myDate);
		}
	}

}
