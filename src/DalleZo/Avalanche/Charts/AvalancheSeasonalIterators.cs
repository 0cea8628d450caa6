/*
 * Two wrappers decorate a TimeSeriesIterator and pass Increment, Decrement and IsAtHead straight
 * through to it. RestrictedIterator keeps the underlying times, but each read returns a
 * missing-value marker when the current time lies outside a month window of one season.
 * SeasonalIterator leaves reads alone and instead shifts the reported Time by a day offset chosen
 * by month. MakeCopy in both copies the inner iterator and rewraps it with the same settings, so a
 * copy moves independently of the original.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts {

    internal class RestrictedIterator: MarshalByRefObject, TimeSeriesIterator
	{
		public RestrictedIterator(TimeSeriesIterator input, int season, int monthFrom, int monthTo)
		{
			Param.NotNull(input);

			myInput = input;
			mySeason = season;
			myMonthFrom = monthFrom;
			myMonthTo = monthTo;
		}

		/// <summary>
		/// A date counts as before the window if its year is earlier than the season, or it is in
		/// the season year but before monthFrom.
		/// </summary>
		private bool IsBeforeRestrictedPeriod(DateTime d) {
			if (d.Year < mySeason)
				return true;

			if (d.Year == mySeason && d.Month < myMonthFrom)
				return true;

			return false;
		}

		private bool IsAfterRestrictedPeriod(DateTime d) {
			// When the window crosses the year end (season 2020, monthFrom 11, monthTo 3), it ends
			// in the following year, so j is 1 and dates after March 2021 fall outside; otherwise
			// it ends in the season year.
			int j = (myMonthFrom > myMonthTo) ? 1 : 0;
			if (d.Year > mySeason + j)
				return true;

			if (d.Year == mySeason + j && d.Month > myMonthTo)
				return true;

			return false;
		}

		/// <summary>
		/// Returning null gives the remoting lease no expiry, so a remote proxy of this object
		/// stays usable.
		/// </summary>
		public override object InitializeLifetimeService() { return null; }

		public bool Increment() {
			return myInput.Increment();
		}

		public bool Decrement() {
			return myInput.Decrement();
		}

		public bool IsAtHead() {
			return myInput.IsAtHead();
		}

		public DateTime Time {
			get {
				return myInput.Time;
			}
		}

		public object ReadField(TimeSeriesField field) {
			DateTime d = myInput.Time;
			// Outside the window the readers yield null, Int32.MinValue, Int64.MinValue or NaN,
			// while Time and navigation still expose every point.
			if (IsBeforeRestrictedPeriod(d) || IsAfterRestrictedPeriod(d))
				return null;

			return myInput.ReadField(field);
		}

		public int ReadIntField(TimeSeriesField field) {
			DateTime d = myInput.Time;
			if (IsBeforeRestrictedPeriod(d) || IsAfterRestrictedPeriod(d))
				return Int32.MinValue;

			return myInput.ReadIntField(field);
		}

		public long ReadLongField(TimeSeriesField field) {
			DateTime d = myInput.Time;
			if (IsBeforeRestrictedPeriod(d) || IsAfterRestrictedPeriod(d))
				return Int64.MinValue;

			return myInput.ReadLongField(field);
		}

		public double ReadDoubleField(TimeSeriesField field) {
			DateTime d = myInput.Time;
			if (IsBeforeRestrictedPeriod(d) || IsAfterRestrictedPeriod(d))
				return Double.NaN;

			return myInput.ReadDoubleField(field);
		}

		public TimeSeriesIterator MakeCopy() {
			return new RestrictedIterator(myInput.MakeCopy(), mySeason, myMonthFrom, myMonthTo);
		}

		private readonly TimeSeriesIterator myInput;
		private readonly int mySeason;
		private readonly int myMonthFrom;
		private readonly int myMonthTo;
	}

    internal class SeasonalIterator : MarshalByRefObject, TimeSeriesIterator
	{
		public SeasonalIterator(TimeSeriesIterator input, int offsetInDays, int offsetInDaysAfterFebruary)
		{
			Param.NotNull(input);

			myInput = input;
			myOffsetInDays = offsetInDays;
			myOffsetInDaysAfterFebruary = offsetInDaysAfterFebruary;
		}

		public override object InitializeLifetimeService() { return null; }

		public bool Increment() {
			return myInput.Increment();
		}

		public bool Decrement() {
			return myInput.Decrement();
		}

		public bool IsAtHead() {
			return myInput.IsAtHead();
		}

		public DateTime Time {
			get {
				DateTime d = myInput.Time;
				// January and February take myOffsetInDays and later months the other offset; with
				// offsets 10 and 5, 2021-02-25 reports 2021-03-07 and 2021-03-01 reports
				// 2021-03-06.
				int offset = (d.Month <= 2) ? myOffsetInDays : myOffsetInDaysAfterFebruary;
				return d.Add(TimeSpan.FromDays(offset));
			}
		}

		public object ReadField(TimeSeriesField field) {
			return myInput.ReadField(field);
		}

		public int ReadIntField(TimeSeriesField field) {
			return myInput.ReadIntField(field);
		}

		public long ReadLongField(TimeSeriesField field) {
			return myInput.ReadLongField(field);
		}

		public double ReadDoubleField(TimeSeriesField field) {
			return myInput.ReadDoubleField(field);
		}

		public TimeSeriesIterator MakeCopy() {
			return new SeasonalIterator(myInput.MakeCopy(), myOffsetInDays, myOffsetInDaysAfterFebruary);
		}

		private readonly TimeSeriesIterator myInput;
		private readonly int myOffsetInDays;
		private readonly int myOffsetInDaysAfterFebruary;
	}
}
