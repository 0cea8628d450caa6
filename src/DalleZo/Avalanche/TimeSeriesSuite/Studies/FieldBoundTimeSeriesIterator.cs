/*
 * Pairs one time series iterator with one field so callers can read that field's value at the
 * iterator's current position, through an object that can be used across remoting boundaries.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies {
	public class FieldBoundTimeSeriesIterator: MarshalByRefObject
	{
		TimeSeriesIterator myIterator;
		TimeSeriesField myField;

		public FieldBoundTimeSeriesIterator(TimeSeriesIterator it, TimeSeriesField fld) {
			myIterator = it;
			myField = fld;
		}

		/// <summary>
		/// Returning null gives the object no lease, so remoting does not expire it while proxies
		/// still refer to it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool IsAtHead() {
			return myIterator.IsAtHead();
		}

		public double ReadDoubleField() {
			// At the head there is no value to read, so NaN is returned instead.
			if (!myIterator.IsAtHead()) 
				return myIterator.ReadDoubleField(myField);
			
			return double.NaN;
		}

		public TimeSeriesField Field {
			get {
				return myField;
			}
		}

		public static bool operator ==(FieldBoundTimeSeriesIterator i1, FieldBoundTimeSeriesIterator i2) {
			// The iterators are compared by reference, so two wrappers are equal only when they
			// share the same iterator instance and their fields compare equal.
			return (object) i1.myIterator == (object) i2.myIterator && i1.myField == i2.myField;
		}

		public static bool operator !=(FieldBoundTimeSeriesIterator i1, FieldBoundTimeSeriesIterator i2) {
			return !(i1==i2);
		}


		/// <summary>
		/// The bound field is kept; only the source being read is swapped.
		/// </summary>
		public void ReplaceInputIterator(TimeSeriesIterator newIterator) {
			myIterator = newIterator;
		}

	}
}
