/*
 * Mirrors an input time series into per-field double-ended array buffers, so studies can read its
 * bars by index, and keeps those buffers in step as the input reports changes. Setup walks from
 * the input's last bar back toward its head. It fills a shared Time buffer plus one typed buffer
 * for each double, int or long input field. Each input change event first updates the buffers, by
 * extending them forward or backward or by rebuilding them, and only then is re-raised from this
 * series. A buffer added through AddSeries that has no input field definition counts as a
 * calculated field: this class does not fill it, but CalculatedFieldsChanged reports the time
 * range its owner must recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DataInspection;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Utility;

namespace ArrayDataSource
{
   public class ArrayStudyTimeSeries : StudyTimeSeries, IDisposable, IDataInspection
   {
      /// <summary>
      /// Name of the series most recently registered through AddDefaultSeries.
      /// </summary>
      private string defaultField;
      /// <summary>
      /// Cached result of CalculatedFirstTime, valid while LastTime and DataLength match the two
      /// fields below.
      /// </summary>
      private DateTime myCalculatedFirstTime;

      /// <summary>
      /// Carries the names of the calculated fields whose bars changed and the time span of those
      /// bars.
      /// </summary>
      public delegate void CalculatedFieldsChangedDelegate(ArrayStudyTimeSeries source, List<string> changedFields, DateTime from, DateTime to);

      /// <summary>
      /// Values are DoubleEndedBuffer&lt;T&gt; of differing T, held as object and cast by the type
      /// in fieldDefinitions; an entry is null when CreateBufferForField met an unsupported type.
      /// </summary>
      private IDictionary<string, object> fieldSeries = new Dictionary<string, object>();
      /// <summary>
      /// Holds only fields copied from the input; a fieldSeries key other than Time with no entry
      /// here is treated as a calculated field.
      /// </summary>
      private IDictionary<string, TimeSeriesField> fieldDefinitions = new Dictionary<string, TimeSeriesField>();

      private TimeSeries inputTimeSeries;

      private DateTime myPreviousLastTime = DateTime.MinValue;
      /// <summary>
      /// Starts at -1, which DataLength never reaches, so the first read of CalculatedFirstTime
      /// always computes.
      /// </summary>
      private int myPreviousDataLength = -1;

      /// <summary>
      /// A single session running from Sunday to Saturday, from 0 to 24*60-1.
      /// </summary>
      private static readonly TradingSession[] ourDefaultTradingSessions = {new TradingSession(DayOfWeek.Sunday, DayOfWeek.Saturday, 0, 24 * 60 - 1),};

      private static readonly CanonicalSession[] ourDefaultCanonicalSessions =
         CanonicalSession.BreakDown(ourDefaultTradingSessions, new TimeSpan(0));

      /// <summary>
      /// Number of bars held; after each Append or Prepend it is reset to the Time buffer's size.
      /// </summary>
      private int dataLength;

      public ArrayStudyTimeSeries(TimeSeries input, StudyTimeSeriesDataSource dataSource) : base(input, dataSource)
      {
         Init(input);
      }

      public ArrayStudyTimeSeries(TimeSeries input, StudyTimeSeriesDataSource dataSource, TimeSeriesField defaultField) : base(input, dataSource, defaultField)
      {
         Init(input);
      }

      public void Refresh()
      {
         // Announces the whole held span for all fields, then the timeline as changed over all
         // time, so listeners reread without any data changing.
         OnBarsInRangeChanged(this, CalculatedFirstTime, LastTime, StandardFields.All);
         OnTimelineChanged(null, DateTime.MinValue, DateTime.MaxValue);
      }

      private void Init(TimeSeries input)
      {
         // Routes disposal through Cleanup, so the input subscription is dropped whether Dispose
         // or the ref-counted release runs.
         Disposed += ArrayStudyTimeSeries_Disposed;

         inputTimeSeries = input;
         input.BarsInRangeChanged += input_BarsInRangeChanged;

         // With no inner series anywhere in the proxy chain, no fields can be read, so only one
         // default Time slot is made; DataLength becomes 1 and no input fields exist.
         if (TimeSeriesHasNullInner(input))
         {
            //find something to use for recalcalculateds
            AddSeries("Time", new DateTime[1]);
         }
         else
         {
            // An empty Time buffer leaves dataLength at 0 until Append sets it from the buffer's
            // size.
            AddSeries("Time", new DateTime[0]);
            foreach (var tsField in input.Fields)
            {
               var typeds = CreateBufferForField(tsField);
               fieldSeries[tsField.Name] = typeds;
               fieldDefinitions[tsField.Name] = tsField;
            }

            Append(input.GetSmallerOrEqualIterator(input.LastTime));
         }
      }

      private void ArrayStudyTimeSeries_Disposed(RefCounted obj)
      {
         Cleanup();
      }

      public void Dispose()
      {
         Cleanup();
      }

      private void Cleanup()
      {
         // SynchronizeFields calls this before Init, and AddSeries rejects an existing Time key,
         // so the dictionaries must be emptied here.
         inputTimeSeries.BarsInRangeChanged -= input_BarsInRangeChanged;
         fieldDefinitions.Clear();
         fieldSeries.Clear();

         dataLength = 0;
      }

      public static bool TimeSeriesHasNullInner(TimeSeries input)
      {
         // Follows the inner-series chain: a null inner gives true, a proxy is followed, an
         // ArrayStudyTimeSeries is looked through to its own input, and anything else gives false.
         // A non-proxy input gives false at once.
         TimeSeriesProxy tsp = input as TimeSeriesProxy;
         while (tsp != null)
         {
            if (tsp.PeekInnerSeries() == null)
            {
               return true;
            }
            if (tsp.PeekInnerSeries() is TimeSeriesProxy)
            {
               tsp = tsp.PeekInnerSeries() as TimeSeriesProxy;
            }
            else
            {
               var asts = tsp.PeekInnerSeries() as ArrayStudyTimeSeries;
               if (asts != null)
               {
                  // If that input is not a proxy, tsp becomes null and the loop ends with false.
                  tsp = asts.inputTimeSeries as TimeSeriesProxy;
               }
               else
               {
                  return false;
               }
            }
         }
         return false;
      }

      private void input_BarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
      {
         // Buffers are updated before the event is re-raised, so handlers that read this series
         // see the new bars.
         UpdateFrom(source, from, to, changedField);
         OnBarsInRangeChanged(this, from, to, changedField);
      }

      private DateTime CalculateDateTime(DateTime start, int offset)
      {
         // Starts at the bar at or before start and steps back offset times; for example, offset 3
         // makes three Decrement calls.
         TimeIterator ti = GetSmallerOrEqualTimeIterator(start);
         while (offset-- > 0)
         {
            ti.Decrement();
         }
         return ti.Time;
      }

      public DateTime CalculatedFirstTime
      {
         get
         {
            // Recomputed only when LastTime or DataLength has changed; for example, after a
            // forward extension grows DataLength from 10 to 12, the next read steps back 12 bars
            // from the new LastTime.
            DateTime myLastTime = LastTime;
            if (myLastTime == myPreviousLastTime && DataLength == myPreviousDataLength)
            {
               return myCalculatedFirstTime;
            }

            myPreviousLastTime = myLastTime;
            myPreviousDataLength = DataLength;
            myCalculatedFirstTime = CalculateDateTime(LastTime, DataLength);
            return myCalculatedFirstTime;
         }
      }

      private void AssignFrom(TimeSeries source)
      { 
         // Clears only the typed input buffers and Time, leaving calculated-field buffers as they
         // are, then refills from the source's last bar backward.
         TimeSeriesIterator iter = source.GetSmallerOrEqualIterator(source.LastTime);
         foreach (string key in fieldDefinitions.Keys)
         {
            if (fieldDefinitions[key].FieldType.Equals(typeof (double)))
            {
               (fieldSeries[key] as DoubleEndedBuffer<double>).Clear();
            }
            if (fieldDefinitions[key].FieldType.Equals(typeof (int)))
            {
               (fieldSeries[key] as DoubleEndedBuffer<int>).Clear();
            }
            if (fieldDefinitions[key].FieldType.Equals(typeof (long)))
            {
               (fieldSeries[key] as DoubleEndedBuffer<long>).Clear();
            }
         }

         if (fieldSeries.ContainsKey("Time"))
         {
            (fieldSeries["Time"] as DoubleEndedBuffer<DateTime>).Clear();
         }


         Append(iter);
      }

      private void UpdateFrom(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
      {
         //first validate that we have all the fields needed
         SynchronizeFields(source);

         // A change that covers the whole held span is handled by a full refill rather than by
         // extending either end.
         if (from <= CalculatedFirstTime && to >= LastTime)
         {
            AssignFrom(source);
         }
         else
         {
            TimeSeriesIterator iter = source.GetSmallerOrEqualIterator(source.LastTime);
            // When the source reaches or passes our last time, passing the source's last time as
            // from makes UpdateRange take its forward branch.
            if (iter.Time >= LastTime)
            {
               UpdateRange(source, iter.Time, LastTime, changedField);
            }

            // Rewinds to the source's head and pairs its time with our oldest held time, so
            // UpdateRange takes older bars only when that head lies before CalculatedFirstTime.
            iter = source.GetSmallerOrEqualIterator(CalculatedFirstTime);
            while (iter.Decrement())
            {}
            UpdateRange(source, iter.Time, GetSeries<DateTime>("Time")[0], changedField);
         }
      }

      private void SynchronizeFields(TimeSeries source)
      {
         foreach (TimeSeriesField field in source.Fields)
         {
            // A field named ALL, in any case, is ignored; any other field missing from the
            // definitions triggers a full rebuild against the source, which becomes the new input.
            if (field.Name.ToUpper() != "ALL" && !fieldDefinitions.Keys.Contains(field.Name))
            {
               Cleanup();
               Init(source);
               return;
            }
         }
      }
      private void UpdateRange(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
      { 
         // Forward branch: from at or past LastTime means the source holds newer bars.
         if (from >= LastTime)
         {
            TimeSeriesIterator iter = source.GetSmallerOrEqualIterator(to);
            // Walks back to the newest bar held so only times later than it are taken.
            while (iter.Time > GetSeries<DateTime>("Time")[dataLength - 1] && iter.Decrement())
            { }
            // Prepend takes only the bars after the iterator's position.
            Prepend(iter);
         }
         else if (from < CalculatedFirstTime)
         {
            // Backward branch: walks from CalculatedFirstTime back until the time falls below to,
            // our oldest held time, or the head is reached. Append then takes bars from there back
            // toward the head.
            TimeSeriesIterator iter = source.GetSmallerOrEqualIterator(CalculatedFirstTime);
            while (!iter.IsAtHead() && iter.Time >= to)
            {
               iter.Decrement();
            }
            Append(iter);
         }
      }

      private void Prepend(TimeSeriesIterator iter)
      {
         List<DateTime> times = new List<DateTime>();
         // Works on a copy, so iter still marks the last held bar when the data methods read from
         // it.
         TimeSeriesIterator iterClone = iter.MakeCopy();
         while (iterClone.Increment())
         {
            times.Add(iterClone.Time);
         }
         // The buffers run oldest first, so the newer times go at the end.
         GetSeries<DateTime>("Time").Append(times.ToArray());

         List<string> changedFields = new List<string>();

         foreach (string key in fieldSeries.Keys)
         {
            // Calculated fields are not extended here; they are only named in the event.
            if (key != "Time")
            {
               if (fieldDefinitions.ContainsKey(key))
               {
                  if (fieldDefinitions[key].FieldType.Equals(typeof (double)))
                  {
                     PrependData<double>(key, iter, times.Count);
                  }
                  if (fieldDefinitions[key].FieldType.Equals(typeof (int)))
                  {
                     PrependData<int>(key, iter, times.Count);
                  }
                  if (fieldDefinitions[key].FieldType.Equals(typeof (long)))
                  {
                     PrependData<long>(key, iter, times.Count);
                  }
               }
               else
               {
                  changedFields.Add(key);
               }
            }
         }

         dataLength = GetSeries<DateTime>("Time").Size;

         if (changedFields.Count > 0)
         {
            // With no new bars, the iterator copy's final time is reported as a zero-width range.
            if (times.Count == 0)
            {
               OnCalculatedFieldsChanged(this, changedFields, iterClone.Time, iterClone.Time);
            }
            else
            {
               OnCalculatedFieldsChanged(this, changedFields, times[0], times[times.Count - 1]);
            }
         }
      }

      private void OnCalculatedFieldsChanged(ArrayStudyTimeSeries source, List<string> changedFields, DateTime from, DateTime to)
      {
         // Copying the delegate first keeps a handler removed between the check and the call from
         // causing a null invocation.
         CalculatedFieldsChangedDelegate t = CalculatedFieldsChanged;
         if (t != null)
         {
            t(source, changedFields, from, to);
         }
      }

      public event CalculatedFieldsChangedDelegate CalculatedFieldsChanged;

      private void PrependData<T>(string key, TimeSeriesIterator iter, int count)
      {
         TimeSeriesField tsField = fieldDefinitions[key];
         T[] data = new T[Math.Max(count, 1)];
         TimeSeriesIterator iterClone = iter.MakeCopy();
         // New bars are read from the bar after the iterator on, as Prepend took their times; with
         // no new bars the one slot gets the value at the iterator's bar.
         for (int i = 0; !iterClone.IsAtHead() && i < data.Length; i++)
         {
            if (count > 0)
            {
               iterClone.Increment();
            }
            // A null read leaves default(T), for example 0, in that slot.
            object temp = iterClone.ReadField(tsField);
            if (temp != null)
            {
               data[i] = (T) temp;
            }
         }

         if (count == 0)
         {
            // Zero new bars: overwrite the newest slot instead of inserting.
            GetSeries<T>(key).SetAt(GetSeries<T>(key).Size - 1, data[0]);
         }
         else
         {
            GetSeries<T>(key).Append(data);
         }
      }

      /// <summary>
      /// Collects times from the iterator back while not at the head, inserting each at the front
      /// so the list runs oldest first. For example, bars t3, t2, t1 are visited and give [t1, t2,
      /// t3], which goes before the held times.
      /// </summary>
      private void Append(TimeSeriesIterator iter)
      {
         List<DateTime> times = new List<DateTime>();
         TimeSeriesIterator iterClone = iter.MakeCopy();
         while (!iterClone.IsAtHead())
         {
            times.Insert(0, iterClone.Time);
            iterClone.Decrement();
         }
         GetSeries<DateTime>("Time").Prepend(times.ToArray());

         List<string> changedFields = new List<string>();

         foreach (string key in fieldSeries.Keys)
         {
            if (key != "Time")
            {
               if (fieldDefinitions.ContainsKey(key))
               {
                  if (fieldDefinitions[key].FieldType.Equals(typeof (double)))
                  {
                     AppendData<double>(key, iter, times.Count);
                  }
                  if (fieldDefinitions[key].FieldType.Equals(typeof (int)))
                  {
                     AppendData<int>(key, iter, times.Count);
                  }
                  if (fieldDefinitions[key].FieldType.Equals(typeof (long)))
                  {
                     AppendData<long>(key, iter, times.Count);
                  }
               }
               else
               {
                  changedFields.Add(key);
               }
            }
         }

         dataLength = GetSeries<DateTime>("Time").Size;

         // Unlike Prepend, no event is raised when no bars were taken.
         if (changedFields.Count > 0 && times.Count > 0)
         {
            OnCalculatedFieldsChanged(this, changedFields, times[0], times[times.Count - 1]);
         }
      }

      private void AppendData<T>(string key, TimeSeriesIterator iter, int count)
      {
         TimeSeriesField tsField = fieldDefinitions[key];
         // Fills the array from the back. With count 3, the iterator's bar goes to index 2, the
         // bar before it to 1, and the next to 0, matching the order of the Time buffer.
         T[] data = new T[count];
         TimeSeriesIterator iterClone = iter.MakeCopy();
         int counter = 0;
         while (!iterClone.IsAtHead() && counter < count)
         {
            object temp = iterClone.ReadField(tsField);
            if (temp != null)
            {
               data[count - counter - 1] = (T) temp;
            }
            counter++;
            iterClone.Decrement();
         }
         GetSeries<T>(key).Prepend(data);
      }

      /// <summary>
      /// Builds the Time buffer oldest first from the input; on the exception noted below the
      /// buffer is left empty.
      /// </summary>
      private void ExtractTimeArray(TimeSeries input)
      {
         List<DateTime> times = new List<DateTime>();

         try
         {
            TimeSeriesIterator iter = input.GetSmallerOrEqualIterator(input.LastTime);
            while (!iter.IsAtHead())
            {
               times.Insert(0, iter.Time);
               iter.Decrement();
            }
         }
         catch
         {
            // GetSmallerOrEqualIterator throws an exception if the data source is empty.
         }

         AddSeries<DateTime>("Time", times.ToArray());
      }

      private object CreateBufferForField(TimeSeriesField field)
      {
         // Field types other than double, int and long yield null; Init stores that null, and
         // every later type branch skips it.
         if (field.FieldType.Equals(typeof (double)))
         {
            return new DoubleEndedBuffer<double>();
         }
         if (field.FieldType.Equals(typeof (Int32)))
         {
            return new DoubleEndedBuffer<Int32>();
         }
         if (field.FieldType.Equals(typeof (Int64)))
         {
            return new DoubleEndedBuffer<Int64>();
         }

         return null;
      }

      public override TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
      {
         // The iterator reads this object's buffers with the current aggregation.
         return new ArrayStudyTimeSeriesIterator(this, d, GetAggregation());
      }

      public void AddSeries<T>(string fieldName, T[] series)
      {
         // A duplicate field name fails this check.
         Param.Check(!fieldSeries.ContainsKey(fieldName));

         fieldSeries[fieldName] = new DoubleEndedBuffer<T>(series);

         // Only the first series added sets the length, so calculated series added later leave it
         // unchanged.
         if (dataLength == 0)
         {
            dataLength = series.Length;
         }

         Param.Check(!seriesProviders.ContainsKey(fieldName));
      }

      public void AddDefaultSeries<T>(string fieldName, T[] series)
      {
         // Same as AddSeries, but the name is also recorded as the default field.
         AddSeries(fieldName, series);

         defaultField = fieldName;
      }

      public DoubleEndedBuffer<T> GetSeries<T>(string fieldName)
      {
         // Returns null when the name is absent or when the stored buffer's element type is not T,
         // because of the as cast.
         if (fieldSeries.ContainsKey(fieldName))
         {
            return fieldSeries[fieldName] as DoubleEndedBuffer<T>;
         }

         return null;
      }

      protected override void dispose()
      {
      }

      public int DataLength
      {
         get { return dataLength; }
      }

      private Dictionary<string, IDataProvider> seriesProviders = new Dictionary<string, IDataProvider>();
      private Dictionary<string, IDataEvents> seriesEvents = new Dictionary<string, IDataEvents>();

      /// <summary>
      /// Hands out the live dictionary, so changes made by callers show here.
      /// </summary>
      public IDictionary<string, IDataProvider> GetAvailableDataProviders()
      {
         return seriesProviders;
      }

      public IDictionary<string, IDataEvents> GetAvailableDataEvents()
      {
         return seriesEvents;
      }

      public IDictionary<string, IStatusEvents> GetAvailableStatusEvents()
      {
         throw new NotImplementedException();
      }

      public IDictionary<string, ILogEvents> GetAvailableLogEvents()
      {
         throw new NotImplementedException();
      }

      public event DataInspectionChanged DataInspectionChanged;
   }
}
