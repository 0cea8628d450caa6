/*
 * Steps through the union of the time points of several child iterators. It keeps one composite
 * time and moves each child past it in either direction.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite {
	public class CompositeTimeIterator: TimeIterator {
		private readonly TimeIterator[] myIterators;
		private DateTime myTime;

		public CompositeTimeIterator(TimeIterator[] iterators) {
			Param.check(iterators != null);
			Param.check(iterators.Length > 0);
			for (int i = 0; i < iterators.Length; i++) {
				Param.check(iterators[i] != null);
			}

			myIterators = iterators;
			// Starts at the latest child time. For example, children at 9:00 and 9:05 give 9:05.
			myTime = iterators[0].Time;
			for (int iterIdx = 1; iterIdx < myIterators.Length; iterIdx++) {
				DateTime time = myIterators[iterIdx].Time;
				if (time > myTime) {
					myTime = time;
				}
			}
		}
		public void Increment() {
			for (int iterIdx = 0; iterIdx < myIterators.Length; iterIdx++) {
				DateTime time = myIterators[iterIdx].Time;
				// Each child advances until it is strictly after the current time, and then the
				// new time is the earliest child time. For example, with A at 9:10 and B at 9:07
				// after advancing, the result is 9:07. On the next call A is already past 9:07 and
				// is not moved.
				while (time <= myTime) {
					myIterators[iterIdx].Increment();
					time = myIterators[iterIdx].Time;
				}
			}

			myTime = myIterators[0].Time;
			for (int iterIdx = 1; iterIdx < myIterators.Length; iterIdx++) {
				DateTime time = myIterators[iterIdx].Time;
				if (time < myTime) {
					myTime = time;
				}
			}
		}
		public void Decrement() {
			for (int iterIdx = 0; iterIdx < myIterators.Length; iterIdx++) {
				DateTime time = myIterators[iterIdx].Time;
				// Mirrors Increment: each child steps back until it is strictly before the current
				// time, then the latest child time is taken.
				while (time >= myTime) {
					myIterators[iterIdx].Decrement();
					time = myIterators[iterIdx].Time;
				}
			}

			myTime = myIterators[0].Time;
			for (int iterIdx = 1; iterIdx < myIterators.Length; iterIdx++) {
				DateTime time = myIterators[iterIdx].Time;
				if (time > myTime) {
					myTime = time;
				}
			}
		}
		public DateTime Time { get { return myTime; } }
		public TimeIterator MakeCopy() {
			TimeIterator[] its = new TimeIterator[myIterators.Length];
			for (int i = 0; i < myIterators.Length; i++) {
				its[i] = myIterators[i].MakeCopy();
			}
			CompositeTimeIterator copy = new CompositeTimeIterator(its);
			// The constructor would reset the time to the latest child time. The current time is
			// copied over it so that the copy matches the original after any increments.
			copy.myTime = myTime;
			return copy;
		}
	}
}
