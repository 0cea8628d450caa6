/*
 * Resolves one macro name into live data for a kit and hands out reference-counted wrappers around
 * it: a record proxy, a format definition, a display name, a time zone offset and a collection of
 * time series. rebuild expands and converts the macro, then tries a record data source and falls
 * back to a daily chart data source; the getInner* methods read from whichever succeeded. Each
 * wrapper is created lazily and reused, so rebuild can swap its inner object for all holders. When
 * wrappers are disposed or the collection empties, ZeroRefCount fires once the summed count is
 * zero.
 */
using System;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite
{
	// an internal class
	//
	internal class SSInfoRecord : IDisposable
	{
		public SSInfoRecord(string macroName, Kit kit)
		{
			myKit = kit;
			myMacroName = macroName;
			rebuild();
		}

		#region IDisposable Members

		/// <summary>
		/// Handlers are detached before each DecrementRefCount, so a Disposed raised by that
		/// decrement does not re-enter the handlers below or fire ZeroRefCount again.
		/// </summary>
		public void Dispose()
		{
			if (myRecord != null)
			{
				myRecord.Disposed -= new RefCountedDisposed(myRecord_Disposed);
				myRecord.DecrementRefCount();
				myRecord = null;
			}

			if (myFormatDef != null)
			{
				myFormatDef.Disposed -= new RefCountedDisposed(myFormatDef_Disposed);
				myFormatDef.DecrementRefCount();
				myFormatDef = null;
			}

			if (myErgonomicName != null)
			{
				myErgonomicName.Disposed -= new RefCountedDisposed(myErgonomicName_Disposed);
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}

			if (myTimeZoneOffset != null)
			{
				myTimeZoneOffset.Disposed -= new RefCountedDisposed(myTimeZoneOffset_Disposed);
				myTimeZoneOffset.DecrementRefCount();
				myTimeZoneOffset = null;
			}

			if (myRecordDataSource != null)
			{
				myRecordDataSource.DecrementRefCount();
				myRecordDataSource = null;
			}

			if (myChartDataSource != null)
			{
				myChartDataSource.DecrementRefCount();
				myChartDataSource = null;
			}
		}

		#endregion

		public string MacroName
		{
			get { return myMacroName; }
		}

		public string ExpandedMacro
		{
			get { return myExpandedMacro; }
		}

		/// <summary>
		/// Failures from expanding or converting the macro escape the private rebuild before its
		/// try block, so here they only set the error state; the wrappers already handed out keep
		/// their previous inner objects.
		/// </summary>
		public void Rebuild()
		{
			try
			{
				rebuild();
			}
			catch (Exception ex)
			{
				myIsError = true;
				myErrorDescription = ex.Message;
			}
		}

		/// <summary>
		/// The first call wraps the inner record in an SSRecordProxy and releases the reference
		/// taken from getInnerRecord; later calls add a count to the same proxy, so callers share
		/// one object that rebuild can retarget.
		/// </summary>
		public Record GetRecord()
		{
			if (myRecord == null)
			{
				Record rec = getInnerRecord();
				myRecord = new SSRecordProxy(rec, this);
				rec.DecrementRefCount();

				myRecord.Disposed += new RefCountedDisposed(myRecord_Disposed);
			}
			else
				myRecord.IncrementRefCount();

			return myRecord;
		}

		public LiveFormatDef GetFormatDef()
		{
			if (myFormatDef == null)
			{
				LiveFormatDef lfd = getInnerFormatDef();
				myFormatDef = new LiveFormatDefPlaceholder(lfd);
				lfd.DecrementRefCount();

				myFormatDef.Disposed += new RefCountedDisposed(myFormatDef_Disposed);
			}
			else
				myFormatDef.IncrementRefCount();

			return myFormatDef;
		}

		public ErgonomicName GetErgonomicName()
		{
			if (myErgonomicName == null)
			{
				ErgonomicName en = getInnerErgonomicName();
				myErgonomicName = new ErgonomicNamePlaceholder(en);
				en.DecrementRefCount();

				myErgonomicName.Disposed += new RefCountedDisposed(myErgonomicName_Disposed);
			}
			else
				myErgonomicName.IncrementRefCount();

			return myErgonomicName;
		}

		public TimeZoneOffset GetTimeZoneOffset()
		{
			if (myTimeZoneOffset == null)
			{
				TimeZoneOffset tzo = getInnerTimeZoneOffset();
				myTimeZoneOffset = new TimeZoneOffsetPlaceholder(tzo);
				tzo.DecrementRefCount();

				myTimeZoneOffset.Disposed += new RefCountedDisposed(myTimeZoneOffset_Disposed);
			}
			else
				myTimeZoneOffset.IncrementRefCount();

			return myTimeZoneOffset;
		}

		/// <summary>
		/// The collection is created on first use and, while it exists, counts as one reference in
		/// RefCount; in the error state it builds error series carrying the failure message instead
		/// of evaluating the expression.
		/// </summary>
		public TimeSeries GetTimeSeries(TimeSeriesProperties tsProps)
		{
			if (myTsCollection == null)
			{
				myTsCollection = new TimeSeriesRecordCollection();
				myTsCollection.ZeroCount += new TimeSeriesRecordCollectionEvent(myTsCollection_ZeroCount);
			}

			if (!myIsError)
				return myTsCollection.Get(tsProps, myKit, myExpandedMacro);
			else
				return myTsCollection.GetError(tsProps, myExpandedMacro, myErrorDescription);
		}

		/// <summary>
		/// Sums the counts of the four wrappers plus one for a live time series collection; e.g. a
		/// record proxy held twice plus a collection gives 3.
		/// </summary>
		public int RefCount
		{
			get {
				return safeRefCount(myRecord) + safeRefCount(myFormatDef) + safeRefCount(myErgonomicName) +
					safeRefCount(myTimeZoneOffset) + ((myTsCollection == null) ? 0 : 1);
			}
		}

		internal event SSInfoRecordEvent ZeroRefCount;
		private void OnRefCountChanged()
		{
			if (ZeroRefCount != null && RefCount == 0)
				ZeroRefCount(this);
		}

		private int safeRefCount(RefCounted rc)
		{
			return (rc == null) ? 0 : rc.RefCount;
		}

		/// <summary>
		/// The error record takes precedence; with no error but no record data source (the chart
		/// fallback case), an empty record for the expression is returned.
		/// </summary>
		private Record getInnerRecord()
		{
			if (myIsError)
				return new ErrorRecord(myExpandedMacro, myErrorDescription);
			else if (myRecordDataSource != null)
				return myRecordDataSource.GetRecord();
			else
				return new EmptyRecord(myExpandedMacro);
		}

		private LiveFormatDef getInnerFormatDef()
		{
			if (myIsError)
				return new ErrorLiveFormatDef();
			else if (myRecordDataSource != null)
				return myRecordDataSource.GetFormatDef();
			else if (myChartDataSource != null)
				return myChartDataSource.GetFormatDef();
			else
				return new ErrorLiveFormatDef();
		}

		/// <summary>
		/// The expanded check comes first, so a name MacroManager knows always shows as its
		/// expansion in braces, e.g. "{X+Y}", even while in error.
		/// </summary>
		private ErgonomicName getInnerErgonomicName()
		{
			if (myIsExpanded)
				return new SimpleErgonomicName(myMacroName, "{" + myExpandedMacro + "}");
			else if (myIsError)
				return new SimpleErgonomicName(myMacroName, "{Error expanding " + myMacroName + "}");
			else if (myRecordDataSource != null)
				return myRecordDataSource.GetErgonomicName();
			else if (myChartDataSource != null)
				return myChartDataSource.GetErgonomicName();
			else
				return new SimpleErgonomicName(myMacroName, "Unknown error");
		}

		private TimeZoneOffset getInnerTimeZoneOffset()
		{
			if (myIsError)
				return new ErrorTimeZoneOffset();
			else if (myRecordDataSource != null)
				return myRecordDataSource.GetTimeZoneOffset();
			else if (myChartDataSource != null)
				return myChartDataSource.GetTimeZoneOffset();
			else
				return new ErrorTimeZoneOffset();
		}

		private void rebuild()
		{
			// An unknown name is used as the expression itself instead of being expanded.
			myIsExpanded = MacroManager.Instance.Contains(myMacroName);
			string macroExpansion =
				(myIsExpanded) ?
				ExpressionPreprocessor.Process(myMacroName, MacroManager.Instance, mySymbolValidityChecker) :
				// if it doesn't contain a macro
				myMacroName;

			string expr = ExpressionConverter.UpdateExpression(macroExpansion, myKit);
			// Skips work when the converted expression is unchanged and the last build succeeded;
			// on the first call myExpandedMacro is null, so a non-null expression is always built.
			if (myExpandedMacro == expr && !myIsError)
				return; // no need to rebuild

			myExpandedMacro = expr;

			if (myRecordDataSource != null)
			{
				myRecordDataSource.DecrementRefCount();
				myRecordDataSource = null;
			}

			if (myChartDataSource != null)
			{
				myChartDataSource.DecrementRefCount();
				myChartDataSource = null;
			}

			try
			{
				myRecordDataSource = RecordExpressionCreator.Create(myExpandedMacro, myKit, true);
				myIsError = false;
			}
			catch (Exception ex)
			{
				myIsError = true;
				myErrorDescription = ex.Message;

				// Expressions that do not build as records are retried as chart data with daily
				// aggregation; if that also fails, the first exception's message stays as the
				// error description.
				try
				{
					TimeSeriesProperties tsProp =
						new SimpleTimeSeriesProperties(Aggregation.Daily);
						
					FunctionCollection funcs = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, tsProp);

					myChartDataSource = ChartDataSourceCreator.Create(funcs, myExpandedMacro, myKit, tsProp, true);
					myIsError = false;
				}
				catch (Exception)
				{ }
			}
			finally
			{
				// Runs on success or failure so every wrapper already handed out is repointed at
				// the new inner object, and the reference from each getInner* call is released
				// once it has been set.
				if (myRecord != null)
				{
					Record rec = getInnerRecord();
					myRecord.SetRecord(rec);
					rec.DecrementRefCount();
				}

				if (myFormatDef != null)
				{
					LiveFormatDef lfd = getInnerFormatDef();
					myFormatDef.SetLiveFormatDef(lfd);
					lfd.DecrementRefCount();
				}

				if (myErgonomicName != null)
				{
					ErgonomicName en = getInnerErgonomicName();
					myErgonomicName.SetErgonomicName(en);
					en.DecrementRefCount();
				}

				if (myTimeZoneOffset != null)
				{
					TimeZoneOffset tzo = getInnerTimeZoneOffset();
					myTimeZoneOffset.SetTimeZoneOffset(tzo);
					tzo.DecrementRefCount();
				}


				if (myTsCollection != null)
				{
					if (!myIsError)
						myTsCollection.Rebuild(myKit, myExpandedMacro);
					else
						myTsCollection.RebuildError(myExpandedMacro, myErrorDescription);
				}
			}
		}

		/// <summary>
		/// Clears the field so the next GetRecord builds a fresh proxy, then checks whether the
		/// whole info record can be dropped.
		/// </summary>
		private void myRecord_Disposed(RefCounted obj)
		{
			myRecord.Disposed -= new RefCountedDisposed(myRecord_Disposed);
			myRecord = null;
			OnRefCountChanged();
		}

		private void myFormatDef_Disposed(RefCounted obj)
		{
			myFormatDef.Disposed -= new RefCountedDisposed(myFormatDef_Disposed);
			myFormatDef = null;
			OnRefCountChanged();
		}

		private void myErgonomicName_Disposed(RefCounted obj)
		{
			myErgonomicName.Disposed -= new RefCountedDisposed(myErgonomicName_Disposed);
			myErgonomicName = null;
			OnRefCountChanged();
		}

		private void myTimeZoneOffset_Disposed(RefCounted obj)
		{
			myTimeZoneOffset.Disposed -= new RefCountedDisposed(myTimeZoneOffset_Disposed);
			myTimeZoneOffset = null;
			OnRefCountChanged();
		}

		/// <summary>
		/// Raised when the last series is disposed; dropping the collection removes its one
		/// reference from RefCount.
		/// </summary>
		private void myTsCollection_ZeroCount(TimeSeriesRecordCollection source)
		{
			myTsCollection.ZeroCount -= new TimeSeriesRecordCollectionEvent(myTsCollection_ZeroCount);
			myTsCollection = null;
			OnRefCountChanged();
		}

		private TestSymbolWithAnalyticsValidityChecker mySymbolValidityChecker =
			new TestSymbolWithAnalyticsValidityChecker();

		private string myErrorDescription = "";

		private string myMacroName;
		private bool myIsExpanded;
		private string myExpandedMacro;

		private RecordDataSource myRecordDataSource;
		private ChartDataSource myChartDataSource;

		private RecordProxy myRecord;
		private LiveFormatDefPlaceholder myFormatDef;
		private ErgonomicNamePlaceholder myErgonomicName;
		private TimeZoneOffsetPlaceholder myTimeZoneOffset;

		private TimeSeriesRecordCollection myTsCollection;

		private Kit myKit;
		private bool myIsError;
	}
}
