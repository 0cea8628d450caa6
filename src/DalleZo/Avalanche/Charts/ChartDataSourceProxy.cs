using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// The identity of a chart data source. Layer objects hand it out instead of their data source,
	/// so that whoever refers to an object by its identity keeps following it when the identity is
	/// passed on to another object (SetTo). The series, format, name and time zone it hands out are
	/// proxies that switch along with the inner source.
	/// </summary>
	[Serializable]
	public class ChartDataSourceProxy : RefCountedImpl, ChartDataSource, FieldCollection, IDeserializationCallback, IDisposable
	{
		/// <summary>
		/// Leaves the proxy empty until SetTo binds it.
		/// </summary>
		public ChartDataSourceProxy()
		{
		}

		public ChartDataSourceProxy(ChartDataSource dataSource)
		{
			Param.NotNull(dataSource);
			SetTo(dataSource);
		}

		#region Implementation of ChartDataSource

		public string GetName(KindOfName kind)
		{
			return myInner != null ? myInner.GetName(kind) : string.Empty;
		}

		public bool IsAggregationSpecific()
		{
			return myInner != null && myInner.IsAggregationSpecific();
		}

		public bool IsWithDefaultField()
		{
			return myInner != null && myInner.IsWithDefaultField();
		}

		public bool DependsOn(ChartDataSource chartDataSource)
		{
			return chartDataSource == this || (myInner != null && myInner.DependsOn(chartDataSource));
		}

		public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
		{
			return myInner != null ? myInner.GetExtendedTimeSeriesInfoAtTime(d) : null;
		}

		public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
		{
			return myInner != null ? myInner.GetExtendedTimeSeriesInfoAtTime(d1, d, d2) : null;
		}

		public bool TimeSeriesHasFirstTime
		{
			get { return myInner != null && myInner.TimeSeriesHasFirstTime; }
		}

		public TimeSeries GetTimeSeries()
		{
			(myTimeSeries ??= new TimeSeriesProxy()).IncrementRefCount();
			return myTimeSeries;
		}

		public LiveFormatDef GetFormatDef()
		{
			(myFormatDef ??= new LiveFormatDefPlaceholder()).IncrementRefCount();
			return myFormatDef;
		}

		public ErgonomicName GetErgonomicName()
		{
			(myErgonomicName ??= new ErgonomicNamePlaceholder()).IncrementRefCount();
			return myErgonomicName;
		}

		public TimeZoneOffset GetTimeZoneOffset()
		{
			(myTimeZoneOffset ??= new TimeZoneOffsetPlaceholder()).IncrementRefCount();
			return myTimeZoneOffset;
		}

		public TimeSeriesField[] Fields
		{
			get { return myInner != null ? myInner.Fields : new TimeSeriesField[0]; }
		}

		public TimeSeriesField DefaultField
		{
			get { return myInner != null ? myInner.DefaultField : TimeSeriesField.None; }
		}

		#endregion

		/// <summary>
		/// The source this identity stands for, with a reference for the caller to release; null
		/// while the proxy is empty.
		/// </summary>
		public ChartDataSource GetInner()
		{
			if (myInner != null)
				myInner.IncrementRefCount();
			return myInner;
		}

		/// <summary>
		/// Rebinds the identity to another source. The proxy takes its own reference on the new
		/// source and releases the old one; what it handed out before follows the new source.
		/// </summary>
		public void SetTo(ChartDataSource dataSource)
		{
			Param.NotNull(dataSource);

			dataSource.IncrementRefCount();
			TimeSeries newTimeSeries = dataSource.GetTimeSeries();
			LiveFormatDef newFormatDef = dataSource.GetFormatDef();
			ErgonomicName newErgonomicName = dataSource.GetErgonomicName();
			TimeZoneOffset newTimeZoneOffset = dataSource.GetTimeZoneOffset();

			// Released only after the new parts were fetched, so rebinding to the current source works.
			if (myInner != null)
				myInner.DecrementRefCount();
			myInner = dataSource;

			myTimeSeries.SetInnerTimeSeries(newTimeSeries);
			myFormatDef.SetLiveFormatDef(newFormatDef);
			myErgonomicName.SetErgonomicName(newErgonomicName);
			myTimeZoneOffset.SetTimeZoneOffset(newTimeZoneOffset);

			newTimeSeries.DecrementRefCount();
			newFormatDef.DecrementRefCount();
			newErgonomicName.DecrementRefCount();
			newTimeZoneOffset.DecrementRefCount();
		}

		/// <summary>
		/// Releases the reference held by the caller, so a proxy taken with GetImbuedIdentity can
		/// be used in a using block.
		/// </summary>
		public void Dispose()
		{
			DecrementRefCount();
		}

		protected override void dispose()
		{
			if (myInner != null)
			{
				myInner.DecrementRefCount();
				myInner = null;
			}
			myTimeSeries.DecrementRefCount();
			myFormatDef.DecrementRefCount();
			myErgonomicName.DecrementRefCount();
			myTimeZoneOffset.DecrementRefCount();
		}

		/// <summary>
		/// Only the inner source is serialized; the proxies handed out are made when first asked for,
		/// so that sources finished before this one can take them, and follow the inner source.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			myTimeSeries ??= new TimeSeriesProxy();
			myFormatDef ??= new LiveFormatDefPlaceholder();
			myErgonomicName ??= new ErgonomicNamePlaceholder();
			myTimeZoneOffset ??= new TimeZoneOffsetPlaceholder();
			if (myInner != null)
			{
				ChartDataSource dataSource = myInner;
				myInner = null;
				SetTo(dataSource);
			}
		}

		private ChartDataSource myInner;
		[NonSerialized] private TimeSeriesProxy myTimeSeries = new TimeSeriesProxy();
		[NonSerialized] private LiveFormatDefPlaceholder myFormatDef = new LiveFormatDefPlaceholder();
		[NonSerialized] private ErgonomicNamePlaceholder myErgonomicName = new ErgonomicNamePlaceholder();
		[NonSerialized] private TimeZoneOffsetPlaceholder myTimeZoneOffset = new TimeZoneOffsetPlaceholder();
	}
}
