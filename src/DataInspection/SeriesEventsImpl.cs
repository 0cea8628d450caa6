using System;

namespace DataInspection
{
	/// <summary>
	/// Data events of one series field of type T: a value changed at an index or at a time, or a
	/// range of older values came in front of the series.
	/// </summary>
	public class SeriesEventsImpl<T> : IDataEvents
	{
		public delegate void IndexedValueChangedHandler(int index, T value);
		public delegate void TimeIndexedValueChangedHandler(DateTime time, T value);
		public delegate void RangePrependedHandler(T[] values);

		public event IndexedValueChangedHandler IndexedValueChanged;
		public event TimeIndexedValueChangedHandler TimeIndexedValueChanged;
		public event RangePrependedHandler RangePrepended;

		public void RaiseIndexedValueChanged(int index, T value)
		{
			if (IndexedValueChanged != null)
				IndexedValueChanged(index, value);
		}

		public void RaiseTimeIndexedValueChanged(DateTime time, T value)
		{
			if (TimeIndexedValueChanged != null)
				TimeIndexedValueChanged(time, value);
		}

		public void RaiseRangePrepended(T[] values)
		{
			if (RangePrepended != null)
				RangePrepended(values);
		}
	}
}
