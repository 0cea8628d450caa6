using System;
using System.Collections.Generic;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DetailedQuotes
{
	/// <summary>
	/// Everything a detailed quotes window shows for one symbol or record expression: its live
	/// record, price format, display name and time zone, and its time series for the chart. It
	/// holds one reference to each until Dispose and relays their changes.
	/// </summary>
	public class SymbolPackage : IDisposable
	{
		private SymbolName mySymbolName;
		private RecordDataSource myRecordSource;
		private Record myRecord;
		private LiveFormatDef myFormatDef;
		private ErgonomicName myErgonomicName;
		private TimeZoneOffset myTimeZoneOffset;
		private TimeSeries myTimeSeries;

		public event NameChangedDelegate NameChanged;
		public event FieldsChangedDelegate RecordFieldsChangedEvent;
		public event StatusChangedDelegate RecordStatusChangedEvent;
		public event StatusChangedDelegate TimeSeriesStatusChangedEvent;
		public event EventHandler TimeSeriesDataChangedEvent;

		/// <summary>
		/// The package of symbol, or null when the symbol is not a valid symbol or record
		/// expression for kit.
		/// </summary>
		public static SymbolPackage CreateSymbolPackage(Kit kit, SymbolName symbol, TimeSeriesProperties timeSeriesProperties, FunctionCollection functions)
		{
			RecordDataSource source;
			try
			{
				source = RecordExpressionCreator.Create(symbol.ToString(), kit, functions, true);
			}
			catch (Exception)
			{
				return null;
			}
			if (source == null)
				return null;
			return new SymbolPackage(kit, symbol, source, timeSeriesProperties);
		}

		private SymbolPackage(Kit kit, SymbolName symbol, RecordDataSource source, TimeSeriesProperties timeSeriesProperties)
		{
			mySymbolName = symbol;
			myRecordSource = source;
			myRecord = source.GetRecord();
			myFormatDef = source.GetFormatDef();
			myErgonomicName = source.GetErgonomicName();
			myTimeZoneOffset = source.GetTimeZoneOffset();
			TimeSeriesFacet timeSeriesFacet = kit as TimeSeriesFacet;
			if (timeSeriesFacet != null && timeSeriesProperties != null)
			{
				try
				{
					myTimeSeries = timeSeriesFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);
				}
				catch (Exception)
				{
					myTimeSeries = null;
				}
			}

			myRecord.FieldsChangedEvent += OnFieldsChanged;
			myRecord.StatusChangedEvent += OnRecordStatusChanged;
			myErgonomicName.ErgonomicNameChanged += OnErgonomicNameChanged;
			if (myTimeSeries != null)
			{
				myTimeSeries.StatusChangedEvent += OnTimeSeriesStatusChanged;
				myTimeSeries.BarsInRangeChanged += OnBarsInRangeChanged;
			}
		}

		public void Dispose()
		{
			if (myTimeSeries != null)
			{
				myTimeSeries.StatusChangedEvent -= OnTimeSeriesStatusChanged;
				myTimeSeries.BarsInRangeChanged -= OnBarsInRangeChanged;
				myTimeSeries.DecrementRefCount();
				myTimeSeries = null;
			}
			if (myErgonomicName != null)
			{
				myErgonomicName.ErgonomicNameChanged -= OnErgonomicNameChanged;
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}
			if (myRecord != null)
			{
				myRecord.FieldsChangedEvent -= OnFieldsChanged;
				myRecord.StatusChangedEvent -= OnRecordStatusChanged;
				myRecord.DecrementRefCount();
				myRecord = null;
			}
			if (myFormatDef != null)
			{
				myFormatDef.DecrementRefCount();
				myFormatDef = null;
			}
			if (myTimeZoneOffset != null)
			{
				myTimeZoneOffset.DecrementRefCount();
				myTimeZoneOffset = null;
			}
			if (myRecordSource != null)
			{
				myRecordSource.DecrementRefCount();
				myRecordSource = null;
			}
		}

		public override string ToString()
		{
			return mySymbolName.ToString();
		}

		public string ErgonomicName
		{
			get { return myErgonomicName.LongName; }
		}

		public string ShortErgonomicName
		{
			get { return myErgonomicName.ShortName; }
		}

		public TimeZoneOffset TimeZoneOffset
		{
			get { return myTimeZoneOffset; }
		}

		/// <summary>
		/// The value of field in the live record; null for an unknown field.
		/// </summary>
		public object ReadField(RecordField field)
		{
			return field == null ? null : myRecord.ReadField(field);
		}

		public string Format(Price price)
		{
			return myFormatDef.FormatDef.Format(price);
		}

		public string Format(TGreek greek)
		{
			return myFormatDef.FormatDef.Format(greek);
		}

		public string Format(TCurrency currency)
		{
			return myFormatDef.FormatDef.Format(currency);
		}

		/// <summary>
		/// The closes of the last barCount bars, oldest first; fewer when the series is shorter.
		/// </summary>
		public IEnumerable<double> GetPrices(int barCount)
		{
			List<double> prices = new List<double>();
			if (myTimeSeries == null || barCount <= 0)
				return prices;
			TimeSeriesIterator it;
			try
			{
				it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
			}
			catch (Exception)
			{
				return prices;
			}
			// The iterator is at the series' head, where no field reads, while the bars load and
			// once it has stepped back past the first bar.
			if (it == null || it.IsAtHead())
				return prices;
			do
			{
				double close = it.ReadDoubleField(StandardFields.Close);
				if (Value.IsDefined(close))
					prices.Add(close);
			}
			while (prices.Count < barCount && it.Decrement() && !it.IsAtHead());
			prices.Reverse();
			return prices;
		}

		private void OnFieldsChanged(Record record, RecordField[] changedFields)
		{
			if (RecordFieldsChangedEvent != null)
				RecordFieldsChangedEvent(record, changedFields);
		}

		private void OnRecordStatusChanged(StatusSource source)
		{
			if (RecordStatusChangedEvent != null)
				RecordStatusChangedEvent(source.StatusCode, source.StatusDescription != null ? source.StatusDescription.ToString() : "");
		}

		private void OnTimeSeriesStatusChanged(StatusSource source)
		{
			if (TimeSeriesStatusChangedEvent != null)
				TimeSeriesStatusChangedEvent(source.StatusCode, source.StatusDescription != null ? source.StatusDescription.ToString() : "");
		}

		private void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
		{
			if (TimeSeriesDataChangedEvent != null)
				TimeSeriesDataChangedEvent(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises NameChanged for the name as it is now: a name that the kit knew before this
		/// package was made, say from another window, reports no change.
		/// </summary>
		public void ReportName()
		{
			OnErgonomicNameChanged(myErgonomicName);
		}

		private void OnErgonomicNameChanged(ErgonomicName name)
		{
			if (NameChanged != null)
				NameChanged(name);
		}
	}
}
