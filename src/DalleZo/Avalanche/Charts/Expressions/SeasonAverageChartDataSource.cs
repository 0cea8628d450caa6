/*
 * Plots the average of a group of contract symbols for one root, year and season, which a symbols
 * resolver finds. The constructor subscribes to the resolver's status and symbol events. Each time
 * the resolver reports a normal status or new symbols, InitializeDataSource builds an expression
 * text such as "=(A + B) / 2", compiles it with ChartDataSourceCreator and swaps the resulting
 * series into a proxy series that callers hold. When expired contracts are included, a helper
 * record over the expired symbols supplies its LAST value, and the expression is rebuilt later
 * through the message queue. The proxy reports this source's status until a real series replaces
 * its empty placeholder, and dispose releases the reference-counted members.
 */
using System;
using System.Collections;
using System.Globalization;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.RecordSuite;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;

namespace DalleZo.Avalanche.Charts.Expressions
{
	public class SeasonAverageChartDataSource : RefCountedStatusSource, ChartDataSource
	{
		private KitSupport.Kit myKit;
		private TimeSeriesProperties myTimeSeriesProperties;
		/// <summary>
		/// Upper-cased with the invariant culture and passed through SymbolName.Decoded before the
		/// resolver sees it.
		/// </summary>
		private string myRoot;
		private int myYear;
		private ESeason mySeason;
		private bool myUseExpired;

		/// <summary>
		/// Owned by this source; its events drive every rebuild, and dispose unsubscribes and
		/// releases it.
		/// </summary>
		private SeasonAverageSymbolsResolver myResolver;

		/// <summary>
		/// Created lazily and kept across rebuilds, so references already handed out by
		/// GetTimeSeries stay valid while only its inner series changes.
		/// </summary>
		private SeasonAverageTimeSeriesProxy myTimeSeries;

		/// <summary>
		/// Replaced on each rebuild; the previous one is released first.
		/// </summary>
		private ChartDataSource myExpressionDataSource;
		/// <summary>
		/// Set only on the path that includes expired symbols.
		/// </summary>
		private SeasonAverageHelperRecord myHelperRecord;

		private SimpleErgonomicName myErgonomicName;
		private ExtendedTimeSeriesInfoAtTime myExtendedTSInfo;

		public SeasonAverageChartDataSource(
			KitSupport.Kit kit,
			TimeSeriesProperties timeSeriesProperties,
			string root,
			int year,
			ESeason season,
			bool useExpired)
			: base(StatusCode.Resolving, new SimpleStatusDescription("Resolving"))
		{
			myKit = kit;
			myTimeSeriesProperties = timeSeriesProperties;
			myRoot = new SymbolName(root.ToUpper(CultureInfo.InvariantCulture)).Decoded;
			myYear = year;
			mySeason = season;
			myUseExpired = useExpired;

			// Handlers are attached before the status check below, so a status change after that
			// check still reaches this instance.
			myResolver = new SeasonAverageSymbolsResolver(myKit, myRoot, myYear, mySeason);
			myResolver.StatusChangedEvent += new StatusChanged(OnResolverStatusChanged);
			myResolver.SymbolsChanged += new SeasonAverageSymbolsResolver.SymbolsChangedDelegate(OnResolverSymbolsChanged);

			if (myResolver.StatusCode == StatusCode.Normal)
			{
				// This means that the resolution of symbols happened immediately.
				InitializeDataSource();
			}
		}

		/// <summary>
		/// Each call returns a new one-element array, so callers cannot alter a shared copy.
		/// </summary>
		public TimeSeriesField[ ] Fields
		{
			get
			{
				return new TimeSeriesField[ ]
					{
						StandardFields.Close,
					};
			}
		}

		public TimeSeriesField DefaultField
		{
			get
			{
				return StandardFields.Close;
			}
		}

		protected override void dispose()
		{
			if (myResolver != null)
			{
				// Handlers are removed before the count is dropped, so later resolver events no
				// longer call into this instance.
				myResolver.StatusChangedEvent -= new StatusChanged(OnResolverStatusChanged);
				myResolver.SymbolsChanged -= new SeasonAverageSymbolsResolver.SymbolsChangedDelegate(OnResolverSymbolsChanged);
				myResolver.DecrementRefCount();
				myResolver = null;
			}

			if (myErgonomicName != null)
			{
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}

			if (myTimeSeries != null)
			{
				myTimeSeries.DecrementRefCount();
				myTimeSeries = null;
			}

			if (myExpressionDataSource != null)
			{
				myExpressionDataSource.DecrementRefCount();
				myExpressionDataSource = null;
			}

			if (myHelperRecord != null)
			{
				myHelperRecord.DecrementRefCount();
				myHelperRecord = null;
			}
		}

		public string GetName(KindOfName kind)
		{
			return ("SACDS");
		}

		/// <summary>
		/// Called from the constructor and from both resolver handlers. The guard below turns it
		/// into a no-op for any status other than Normal, including failures that
		/// OnResolverStatusChanged passes in.
		/// </summary>
		private void InitializeDataSource()
		{
			if (myResolver.StatusCode != StatusCode.Normal)
				return;

			// Extended info:
			myExtendedTSInfo = new SeasonAverageExtendedTimeSeriesInfoAtTime(
				SeasonAverageSymbolsResolver.SeasonToFunctionName(mySeason, myUseExpired)
				+ "("
				+ myRoot
				+ ", "
				+ myYear.ToString()
				+ ")",
				myUseExpired ? myResolver.ExpiredMYs : new string[0],
				myResolver.ActiveMYs
			);

			// Expired path: no expression source is built here. The series comes from
			// RecreateExpressionDataSource once the helper record reports LAST.
			if (myUseExpired && myResolver.ExpiredSymbols.Length > 0)
			{
				if (myResolver.ExpiredSymbols.Length > 0)
				{
					// A previous helper record is unsubscribed and released before it is replaced,
					// so old symbol lists stop posting rebuilds.
					if (myHelperRecord != null)
					{
						myHelperRecord.FieldsChangedEvent -= new FieldsChangedDelegate(OnHelperRecordFieldsChanged);
						myHelperRecord.DecrementRefCount();
					}
					myHelperRecord = new SeasonAverageHelperRecord(myKit, myResolver.ExpiredSymbols);
					myHelperRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnHelperRecordFieldsChanged);
					// If the record is already normal, the handler runs at once with all its
					// fields, because no change event may follow.
					if (myHelperRecord.StatusCode == StatusCode.Normal)
						OnHelperRecordFieldsChanged(myHelperRecord, myHelperRecord.GetFields());
				}

				// Display text only. With expired X, Y and active Z it becomes "(X + Y + Z) / 3".
				string someStringCode = "(";
				if (myResolver.ExpiredSymbols.Length > 0)
				{
					for (int i = 0; i < myResolver.ExpiredSymbols.Length - 1; ++i)
						someStringCode += myResolver.ExpiredSymbols[i] + " + ";

					someStringCode += myResolver.ExpiredSymbols[myResolver.ExpiredSymbols.Length - 1];
				}

				if (myResolver.ActiveSymbols.Length > 0)
				{
					// The text starts as the single character "(", so a length above 2 means
					// expired symbols were written and a separator is needed.
					if (someStringCode.Length > 2) someStringCode += " + ";

					for (int i = 0; i < myResolver.ActiveSymbols.Length - 1; ++i)
						someStringCode += myResolver.ActiveSymbols[i] + " + ";

					someStringCode += myResolver.ActiveSymbols[myResolver.ActiveSymbols.Length - 1];
				}

				someStringCode += ") / " + (myResolver.ExpiredSymbols.Length + myResolver.ActiveSymbols.Length).ToString();

				if (myErgonomicName == null) myErgonomicName = new SimpleErgonomicName("", "");
				myErgonomicName.SetNames(
					SeasonAverageSymbolsResolver.SeasonToFunctionName(mySeason, myUseExpired)
					+ "("
					+ myRoot
					+ ", "
					+ myYear.ToString()
					+ ")",
					someStringCode);

				return;
			}

			// Without expired contracts, only one group is averaged. When no active symbols exist,
			// the expired ones are used. With both arrays empty there is nothing to average.
			if (myResolver.ActiveSymbols.Length == 0 && myResolver.ExpiredSymbols.Length == 0)
				return;

			// Active symbols win when any exist. Active A, B gives "=(A + B) / 2"; only expired X
			// gives "=(X) / 1".
			string expression = "=(";
			if (myResolver.ActiveSymbols.Length == 0)
			{
				for (int i = 0; i < myResolver.ExpiredSymbols.Length - 1; ++i)
					expression = expression + myResolver.ExpiredSymbols[i] + " + ";

				expression = expression
					+ myResolver.ExpiredSymbols[myResolver.ExpiredSymbols.Length - 1]
					+ ")"
					+ " / "
					+ myResolver.ExpiredSymbols.Length.ToString();
			}
			else
			{
				for (int i = 0; i < myResolver.ActiveSymbols.Length - 1; ++i)
					expression = expression + myResolver.ActiveSymbols[i] + " + ";

				expression = expression
					+ myResolver.ActiveSymbols[myResolver.ActiveSymbols.Length - 1]
					+ ")"
					+ " / "
					+ myResolver.ActiveSymbols.Length.ToString();
			}

			FunctionCollection exprFunctions = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, myTimeSeriesProperties);

			// The expression source stays owned here and is released in dispose or when replaced. The series
			// obtained from it is handed to the proxy, which holds its own reference.
			if (myExpressionDataSource != null)
				myExpressionDataSource.DecrementRefCount();
			myExpressionDataSource = ChartDataSourceCreator.Create(exprFunctions, expression, myKit, myTimeSeriesProperties, true);
			TimeSeries ts = myExpressionDataSource.GetTimeSeries();

			// Creates the proxy only if no caller has asked for the series yet.
			if (myTimeSeries == null)
				myTimeSeries = new SeasonAverageTimeSeriesProxy(this, myKit, myTimeSeriesProperties);

			myTimeSeries.SetInnerTimeSeries(ts);
			ts.DecrementRefCount();


			// The display name and the expression are stored as the name pair shown for this
			// source.
			if (myErgonomicName == null) myErgonomicName = new SimpleErgonomicName("", "");
			myErgonomicName.SetNames(
				SeasonAverageSymbolsResolver.SeasonToFunctionName(mySeason, myUseExpired)
				+ "("
				+ myRoot
				+ ", "
				+ myYear.ToString()
				+ ")",
				expression);
		}

		/// <summary>
		/// Reacts only when LAST is among the changed fields, and defers the rebuild to the message
		/// queue instead of running it inside the record's event.
		/// </summary>
		private void OnHelperRecordFieldsChanged(Record record, RecordField[ ] changedFields)
		{
			if (Array.IndexOf(changedFields, StandardRecordFields.LAST) >= 0)
			{
				MessageQueuePoster.Post(new VoidFunction(this.RecreateExpressionDataSource));
			}
		}

		/// <summary>
		/// Returns quietly if the helper record was never created.
		/// </summary>
		private void RecreateExpressionDataSource()
		{
			if (myHelperRecord == null)
				return;

			if (myExpressionDataSource != null)
				myExpressionDataSource.DecrementRefCount();

			// The price is formatted with the invariant culture, so the decimal point is "."
			// whatever the user's locale.
			string expression = "=(" + ((double)(Price)myHelperRecord.ReadField(StandardRecordFields.LAST)).ToString(CultureInfo.InvariantCulture);

			if (myResolver.ActiveSymbols.Length > 0)
			{
				for (int i = 0; i < myResolver.ActiveSymbols.Length; ++i)
					expression += " + " + myResolver.ActiveSymbols[i];
			}

			// The divisor counts both groups. LAST 12.5, active A and B, and three expired symbols
			// give "=(12.5 + A + B) / 5".
			expression += ") / " + (myResolver.ExpiredSymbols.Length + myResolver.ActiveSymbols.Length).ToString();

			FunctionCollection exprFunctions = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, myTimeSeriesProperties);

			myExpressionDataSource = ChartDataSourceCreator.Create(exprFunctions, expression, myKit, myTimeSeriesProperties, true);
			TimeSeries ts = myExpressionDataSource.GetTimeSeries();

			if (myTimeSeries == null)
				myTimeSeries = new SeasonAverageTimeSeriesProxy(this, myKit, myTimeSeriesProperties);

			// As in InitializeDataSource, the proxy keeps the series and the local reference is
			// dropped.
			myTimeSeries.SetInnerTimeSeries(ts);
			ts.DecrementRefCount();
		}

		private void OnResolverStatusChanged(StatusSource source)
		{
			// Pending is passed on as the status. Any other status, including partial failure, is
			// passed on after the rebuild, which a normal status makes with the resolved symbols.
			if (myResolver.StatusCode == StatusCode.Pending)
			{
				// Only the status changes here; the current series is left in place.
				SetStatus(StatusCode.Pending, myResolver.StatusDescription);
			}
			else
			{
				// For now - no difference between aggregate exception and 
				// some failures of symbol resulutions: plot as much as you can
				InitializeDataSource();
				// Status is set after the rebuild, so listeners reacting to it see the new series.
				SetStatus(myResolver.StatusCode, myResolver.StatusDescription);
			}
		}

		private void OnResolverSymbolsChanged()
		{
			// if symbols have been added by possible expiration/futurization - reinitialize - new elements of avg-group also changed
			InitializeDataSource();
		}

		public bool IsAggregationSpecific()
		{
			return false;
		}

		public bool IsWithDefaultField()
		{
			return true;
		}

		public bool DependsOn(ChartDataSource chartDataSource)
		{
			//SeasonAvg resolves to a calculated expression from lots of symbols anyway...
			return false;
		}

		/// <summary>
		/// The same info object is returned for every time.
		/// </summary>
		public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
		{
			return (myExtendedTSInfo);
		}
		public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
		{
			return (myExtendedTSInfo);
		}

		public bool TimeSeriesHasFirstTime { get { return (false); } }

		/// <summary>
		/// Each call adds a reference that the caller must release. Before symbols resolve, the
		/// proxy wraps an empty series and takes its status from this source.
		/// </summary>
		public TimeSeries GetTimeSeries()
		{
			if (myTimeSeries == null)
				myTimeSeries = new SeasonAverageTimeSeriesProxy(this, myKit, myTimeSeriesProperties);

			myTimeSeries.IncrementRefCount();

			return myTimeSeries;
		}

		public LiveFormatDef GetFormatDef()
		{
			return myResolver.GetFormatDef();
		}

		/// <summary>
		/// If no rebuild has set names yet, both names are the function-call text, such as the
		/// season name with "(ROOT, 2020)". Each call adds a reference for the caller.
		/// </summary>
		public ErgonomicName GetErgonomicName()
		{
			if (myErgonomicName == null)
				myErgonomicName = new SimpleErgonomicName(
				SeasonAverageSymbolsResolver.SeasonToFunctionName(mySeason, myUseExpired)
				+ "("
				+ myRoot
				+ ", "
				+ myYear.ToString()
				+ ")",
				SeasonAverageSymbolsResolver.SeasonToFunctionName(mySeason, myUseExpired)
				+ "("
				+ myRoot
				+ ", "
				+ myYear.ToString()
				+ ")",
				StatusCode.Normal);

			myErgonomicName.IncrementRefCount();
			return myErgonomicName;
		}

		public TimeZoneOffset GetTimeZoneOffset()
		{
			return myResolver.GetTimeZoneOffset();
		}
	}

	/// <summary>
	/// Holds a display name and two label arrays for tooltips. AddSuffix, AddPrefix and Apply throw
	/// NotSupportedException.
	/// </summary>
	public class SeasonAverageExtendedTimeSeriesInfoAtTime : ExtendedTimeSeriesInfoAtTime
	{
		public readonly string myName;
		public readonly string[] myExpiredSymbolsMYs;
		public readonly string[] myActiveSymbolsMYs;

		public SeasonAverageExtendedTimeSeriesInfoAtTime(
			string name,
			string[] expiredSymbolsMYs,
			string[] activeSymbolsMYs)
		{
			myName = name;
			myExpiredSymbolsMYs = expiredSymbolsMYs;
			myActiveSymbolsMYs = activeSymbolsMYs;
		}

		public bool HasTimeToTakeValuesFromOverride
		{
			get
			{
				return (false);
			}
		}

		public DateTime TimeToTakeValuesFromOverride
		{
			get
			{
				return (DateTime.MinValue);
			}
		}

		public ExtendedTimeSeriesInfoAtTime AddSuffix(string s)
		{
			throw new NotSupportedException();
		}

		public ExtendedTimeSeriesInfoAtTime AddPrefix(string s)
		{
			throw new NotSupportedException();
		}
		public ExtendedTimeSeriesInfoAtTime Apply(char oper, ExtendedTimeSeriesInfoAtTime other)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Rows in order: the name with the value, expired labels if any, active labels if any, and
		/// a count row.
		/// </summary>
		public DataPointInfo[ ] ToDataPointInfoArray(string val, System.Drawing.Color color)
		{
			ArrayList result = new ArrayList();

			result.Add(new DataPointInfo(myName, val, color));

			if (myExpiredSymbolsMYs.Length > 0)
				if (myExpiredSymbolsMYs.Length < 7) // Symbol+10 chars=MONT8 SOYF10
				{
					string expired = "";
					for (int j = 0; j < myExpiredSymbolsMYs.Length; j++)
						expired += myExpiredSymbolsMYs[j] + " ";
					result.Add(new DataPointInfo("Expired:", expired, color));
				}
				else
				{
					string expired = myExpiredSymbolsMYs[0] + " Thru " + myExpiredSymbolsMYs[myExpiredSymbolsMYs.Length - 1];
					result.Add(new DataPointInfo("Expired:", expired, color));
				}
			if (this.myActiveSymbolsMYs.Length > 0)
			{
				string active = "";
				for (int j = 0; j < myActiveSymbolsMYs.Length; j++)
					active += myActiveSymbolsMYs[j] + " ";
				result.Add(new DataPointInfo("Active:", active, color));
			}
			// Three expired and two active labels give "5 Symbol Strip".
			result.Add(new DataPointInfo((myExpiredSymbolsMYs.Length + myActiveSymbolsMYs.Length).ToString() + " Symbol Strip", "", color));
			return (DataPointInfo[ ])result.ToArray(typeof(DataPointInfo));
		}

		/// <summary>
		/// The field and header flag are ignored; the output is the same as the two-argument
		/// overload.
		/// </summary>
		public DataPointInfo[ ] ToDataPointInfoArray(TimeSeriesField fld, string val, System.Drawing.Color color, bool withHeader)
		{
			return this.ToDataPointInfoArray(val, color);
		}
	}

	/// <summary>
	/// Proxy that stays the same object while the parent swaps the series inside it.
	/// </summary>
	class SeasonAverageTimeSeriesProxy : TimeSeriesProxy
	{
		private SeasonAverageChartDataSource myParentDS;

		public SeasonAverageTimeSeriesProxy(
			SeasonAverageChartDataSource parentDS,
			KitSupport.Kit kit,
			TimeSeriesProperties timeSeriesProperties)
		{
			myParentDS = parentDS;

			// Starts on an empty series, so it can be handed out before any symbols resolve.
			TimeSeries ts = new EmptyTimeSeries(kit, timeSeriesProperties);
			this.SetInnerTimeSeries(ts);
			ts.DecrementRefCount();
		}

		/// <summary>
		/// While the placeholder is inside, the parent's status, such as Resolving or Pending, is
		/// reported. After a swap, the real series' status is reported.
		/// </summary>
		public override StatusCode StatusCode
		{
			get
			{
				if (this.InnerSeries is EmptyTimeSeries)
				{
					return (myParentDS.StatusCode);
				}
				else
				{
					return (this.InnerSeries.StatusCode);
				}
			}
		}

		public override StatusDescription StatusDescription
		{
			get
			{
				if (this.InnerSeries is EmptyTimeSeries)
				{
					return (myParentDS.StatusDescription);
				}
				else
				{
					return (this.InnerSeries.StatusDescription);
				}
			}
		}
	}
}
