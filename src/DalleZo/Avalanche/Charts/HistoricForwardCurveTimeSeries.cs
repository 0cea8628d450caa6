/*
 * Builds a forward curve out of several underlying time series, each of which has an expiry date.
 * Each series becomes one point on the curve, placed at its expiry date and holding its Open,
 * High, Low and Close as read at or before one fixed time. The constructor sorts the series by
 * expiry and subscribes to their status and bar events. Those handlers re-read each series at the
 * fixed time into a shared FieldsArrays store, then raise curve-level events.
 * ForwardCurveTimeSeriesIterator walks the points that have data, reading the same arrays the
 * handlers keep updating, and ForwardCurveTimeIterator steps a simulated calendar iterator between
 * expiry dates.
 */
using System;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Welmenia.Charts;

using SP = DalleZo.Avalanche.TimeSeriesSuite.StandardFields;

namespace DalleZo.Avalanche.Charts
{
/// <summary>
/// Points are indexed in ascending expiry order, and myTimeSeriesArray, myExpDateArray,
/// mySymbolNames, myValuePresentArray and myFieldsArrays all share that index.
/// </summary>
public class HistoricForwardCurveTimeSeries: RefCountedImpl, TimeSeries, ForwardCurveTimeSeries
{
    public HistoricForwardCurveTimeSeries(TimeSeriesProperties timeSeriesProperties,
        DateTime atTime, IList timeSeriesList, IList expDateList, string descriptiveName, IList symbolNames)
    {
        // The three lists are parallel: entry i of each describes the same underlying series.
        Param.Check(timeSeriesList.Count == expDateList.Count);
        Param.Check(symbolNames.Count == timeSeriesList.Count);
        myAtTime = atTime;
        myTimeSeriesProperties = timeSeriesProperties;
        int n = timeSeriesList.Count;
    	myTimeSeriesArray = new TimeSeries[n];
        myExpDateArray = new DateTime[n];
        myValuePresentArray = new bool[n];
        myFieldsArrays = new FieldsArrays(n, ourFields);
        myDescriptiveName = descriptiveName;
        mySymbolNames = new string[n];
        for (int i = 0; i < n; i++)
        {
            myTimeSeriesArray[i] = (TimeSeries)timeSeriesList[i];
            myValuePresentArray[i] = false;
            myTimeSeriesArray[i].GetSmallerOrEqualIterator(myAtTime);
            myTimeSeriesArray[i].StatusChangedEvent += new StatusChanged(
                OnTimeSeriesStatusChangedEvent);
            myTimeSeriesArray[i].BarsInRangeChanged += new BarsInRangeChanged(
                OnTimeSeriesBarsInRangeChanged);
            mySymbolNames[i] = (string)symbolNames[i];
        }
        GetAggregation();
        // Insertion sort by expiry date, moving the series, its symbol name and its date together
        // so the arrays stay parallel; equal dates keep their input order. Flags and field values
        // need no moving, since they are still all false and NaN at this point.
        for (int i = 0; i < n; i++)
        {
            DateTime expDate = (DateTime)expDateList[i];
            TimeSeries ts = (TimeSeries)timeSeriesList[i];
            string symbolName = (string)symbolNames[i];
            int j = i - 1;
            while (j >= 0)
            {
                if (myExpDateArray[j].CompareTo(expDate) <= 0) break;
                myExpDateArray[j + 1] = myExpDateArray[j];
                myTimeSeriesArray[j + 1] = myTimeSeriesArray[j];
                mySymbolNames[j + 1] = mySymbolNames[j];
                j--;
            }
            // A date equal to its sorted predecessor is pushed 10 days later so two points do not
            // share a time, e.g. two series both expiring on 15 March end up at 15 March and 25
            // March.
            if (j >= 0 && myExpDateArray[j] == expDate) expDate = expDate.AddDays(10);
            myExpDateArray[j + 1] = expDate;
            myTimeSeriesArray[j + 1] = ts;
            mySymbolNames[j + 1] = symbolName;
        }
        // Runs the status handler once per series, so series that were already Ok before the
        // subscriptions above load their values and flags now.
        for (int i = 0; i < n; i++) OnTimeSeriesStatusChangedEvent(myTimeSeriesArray[i]);
    }
    /// <summary>
    /// Detaches both handlers from every series and drops one reference on each; the constructor
    /// itself adds none.
    /// </summary>
    protected override void dispose()
    {
        for (int i = 0; i < myTimeSeriesArray.Length; i++)
        {
            myTimeSeriesArray[i].StatusChangedEvent -= new StatusChanged(
                OnTimeSeriesStatusChangedEvent);
            myTimeSeriesArray[i].BarsInRangeChanged -= new BarsInRangeChanged(
                OnTimeSeriesBarsInRangeChanged);
            myTimeSeriesArray[i].DecrementRefCount();
        }
    }
    private void OnTimeSeriesBarsInRangeChanged(TimeSeries source, DateTime from,
        DateTime to, TimeSeriesField changedField)
    {
        // Only a change to All, or to one of the four curve fields, can alter the curve; changes
        // to other fields are ignored.
        if (changedField != StandardFields.All)
        {
            bool found = false;
            foreach (TimeSeriesField fld in ourFields)
            {
                if (fld.Equals(changedField))
                {
                    found = true;
                    break;
                }
            }
            if (!found) return;
        }

        // A change range that does not contain the fixed time cannot alter the bar read at that
        // time. DateTime.MaxValue reads the latest bar, so any change may affect it.
        if (!(myAtTime == DateTime.MaxValue
                || (from.CompareTo(myAtTime) <= 0 && myAtTime.CompareTo(to) <= 0))) return;
        TimeSeries ts = source;
        int i;
        for (i = 0; i < myTimeSeriesArray.Length; i++)
        {
            if (ts == myTimeSeriesArray[i]) break;
        }
        // Events from a series that is not part of this curve are dropped.
        if (i == myTimeSeriesArray.Length) return;
        ArrayList unequalFields = new ArrayList();
        TimeSeriesIterator tsIter = ts.GetSmallerOrEqualIterator(myAtTime);
        // There is no bar at or before the fixed time, so nothing is read and the stored values
        // stay as they are.
        if (tsIter.IsAtHead()) return;
        // Copies each field into the store and notes which ones differed. A stored NaN compares
        // unequal to everything, so the first read of a point always counts as a change.
        foreach (TimeSeriesField fld in ourFields)
        {
            double v = tsIter.ReadDoubleField(fld);
            double w = myFieldsArrays.GetValue(fld, i);
            if (v != w)
            {
                myFieldsArrays.SetValue(fld, i, v);
                if (!unequalFields.Contains(fld)) unequalFields.Add(fld);
            }
        }
        if (unequalFields.Count <= 0) return;
        if (BarsInRangeChanged == null) return;
        // The reported range runs from the neighbouring expiry before this point to the one after
        // it, e.g. for point 2 of 4 that is myExpDateArray[1] to myExpDateArray[3]. For the last
        // point the upper end is DateTime.MaxValue.
        DateTime f = (i > 1 ? myExpDateArray[i - 1] : DateTime.MinValue);
        DateTime t = (i < myTimeSeriesArray.Length - 1
            ? myExpDateArray[i + 1] : DateTime.MaxValue);
        BarsInRangeChanged(this, f, t, StandardFields.All);
    }
    /// <summary>
    /// Handles a status change of one underlying series; the constructor also calls it directly.
    /// </summary>
    private void OnTimeSeriesStatusChangedEvent(StatusSource source)
    {
        StatusCode oldStatusCode = this.StatusCode;
        bool recalc = false;
        if ((source.StatusCode == StatusCode.Ok))
        {
            TimeSeries ts = (TimeSeries)source;
            int i;
            for (i = 0; i < myTimeSeriesArray.Length; i++)
            {
                if (ts == myTimeSeriesArray[i])
                {
                    // The first Ok from a series adds a new point to the curve, which is a
                    // timeline change rather than a value change. The flag then stays true for the
                    // life of the object.
                    if (!myValuePresentArray[i])
                    {
                        myValuePresentArray[i] = true;
                        recalc = true;
                    }
                    ArrayList unequalFields = new ArrayList();
                    TimeSeriesIterator tsIter = ts.GetSmallerOrEqualIterator(myAtTime);
                    // Leaves the loop with the point marked present even when no bar exists at or
                    // before the fixed time, so its fields stay NaN.
                    if (tsIter.IsAtHead()) break;
                    foreach (TimeSeriesField fld in ourFields)
                    {
                        double v = tsIter.ReadDoubleField(fld);
                        double w = myFieldsArrays.GetValue(fld, i);
                        if (v != w)
                        {
                            myFieldsArrays.SetValue(fld, i, v);
                            if (!unequalFields.Contains(fld)) unequalFields.Add(fld);
                        }
                    }
                    // Values of a point that was already present changed, so a bar change over the
                    // full time range is reported.
                    if (!recalc && unequalFields.Count > 0 && BarsInRangeChanged != null)
                    {
                        BarsInRangeChanged(this, DateTime.MinValue, DateTime.MaxValue,
                            StandardFields.All);
                    }
                    break;
                }
            }
            // A newly present point changes the set of times the curve has, so the whole timeline
            // is announced instead of a bar change.
            if (recalc && TimelineChanged != null)
            {
                TimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
            }
        }
        // The status is recomputed from all sources on every call, whatever the source's new code,
        // and only an actual change is forwarded.
        myStatusCode = GetStatusCode();
        if ((myStatusCode != oldStatusCode) && (StatusChangedEvent != null))
        {
            StatusChangedEvent(this);
        }
    }
    public event BarsInRangeChanged BarsInRangeChanged;
    public event TimelineIdentityChanged TimelineIdentityChanged;
    public event TimelineChanged TimelineChanged;
    public event LastTimeChanged LastTimeChanged;
    public event FirstTimeChanged FirstTimeChanged;
    public TimeSeriesField[] Fields { get { return ourFields; } }
    public TimeSeriesField DefaultField { get { return StandardFields.Close; } }
    public event StatusChanged StatusChangedEvent;
    public event FieldsChanged FieldsChanged;
    public bool Expired { get { return true; } }
    public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
    {
        return ForwardCurveExtendedTimeSeriesInfoAtTimeFactory.Create(
            myDescriptiveName, mySymbolNames, myAtTime, myExpDateArray, d);
    }
    public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1,
        DateTime d, DateTime d2)
    {
        return ForwardCurveExtendedTimeSeriesInfoAtTimeFactory.Create(
            myDescriptiveName, mySymbolNames, myAtTime, myExpDateArray, d, d1, d2);
    }
    /// <summary>
    /// The iterator receives the live arrays, not copies, so values and flags loaded later show
    /// through an iterator already handed out. It starts at the last present point whose expiry is
    /// at or before d.
    /// </summary>
    public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
    {
        return new ForwardCurveTimeSeriesIterator(d, myExpDateArray, myFieldsArrays,
            myValuePresentArray);
    }
    public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
    {
        // Times come from a calendar built from the aggregation alone, not from the expiry dates.
        return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, GetAggregation());
    }
    public Aggregation GetAggregation()
    {
        return myTimeSeriesProperties.Aggregation;
    }
    public CanonicalSession[] GetSessions()
    {
        // The sessions of the first, earliest-expiring series stand for the whole curve; this
        // needs at least one series.
        return myTimeSeriesArray[0].GetSessions();
    }
    public object GetIdentity()
    {
        return this;
    }
    public DateTime LastTime
    {
        get
        {
            // With a single point the span is widened by a day on each side so FirstTime and
            // LastTime differ, e.g. one expiry on 10 June gives 9 June to 11 June. With more
            // points the span runs exactly from the first expiry to the last.
            return myExpDateArray[myExpDateArray.Length - 1]
                + (myExpDateArray.Length == 1
                   ? TimeSpan.FromDays(1) : TimeSpan.FromDays(0));
        }
    }
    public DateTime FirstTime
    {
        get
        {
            return myExpDateArray[0]
                - (myExpDateArray.Length == 1
                   ? TimeSpan.FromDays(1) : TimeSpan.FromDays(0));
        }
    }
    public bool HasFirstTime { get { return (myTimeSeriesProperties.Aggregation
        == Aggregation.Daily); } }
    public TimeSeriesDataInfo GetDataInfo()
    {
        // Uses a freshly computed status rather than the cached myStatusCode.
        return new TimeSeriesDataInfo(FirstTime, LastTime, GetStatusCode() == StatusCode.Ok);
    }
    public StatusCode StatusCode { get { return myStatusCode; } }
    /// <summary>
    /// Error from any source wins. Downloading counts only for a source that has never yet reported
    /// Ok, so a source that already has data and is downloading again leaves the curve Ok.
    /// </summary>
    private StatusCode GetStatusCode()
    {
        for (int i = 0; i < myTimeSeriesArray.Length; i++)
        {
            StatusSource n = myTimeSeriesArray[i];
            if (n.StatusCode == StatusCode.Error) return StatusCode.Error;
        }
        for (int i = 0; i < myTimeSeriesArray.Length; i++)
        {
            StatusSource n = myTimeSeriesArray[i];
            if (n.StatusCode == StatusCode.Downloading && myValuePresentArray[i] == false)
            {
                return StatusCode.Downloading;
            }
        }
        return StatusCode.Ok;
    }
    public StatusDescription StatusDescription
    {
        get
        {
            if (StatusCode == StatusCode.Ok) return myOkStatusDescription;
            if (StatusCode == StatusCode.Downloading)
            {
                return myDownloadingStatusDescription;
            }
            else return myErrorStatusDescription;
        }
    }
    private StatusDescription
        myOkStatusDescription = new SimpleStatusDescription("Ok");
    private StatusDescription
        myDownloadingStatusDescription = new SimpleStatusDescription("Downloading");
    private StatusDescription
        myErrorStatusDescription = new SimpleStatusDescription("Error");
    /// <summary>
    /// Stays Downloading until the constructor's status pass sets the real value.
    /// </summary>
    private StatusCode myStatusCode = StatusCode.Downloading;
    /// <summary>
    /// These four fields are what the curve carries; they are the keys of myFieldsArrays and the
    /// filter for bar-change events.
    /// </summary>
    internal static TimeSeriesField[] ourFields = new TimeSeriesField[] {
        SP.Open, SP.High, SP.Low, SP.Close };
    private TimeSeries[] myTimeSeriesArray;
    private DateTime[] myExpDateArray;
    private FieldsArrays myFieldsArrays;
    private bool[] myValuePresentArray;
    private string myDescriptiveName;
    private string[] mySymbolNames;
    private DateTime myAtTime;
    private TimeSeriesProperties myTimeSeriesProperties;
}

/// <summary>
/// Iterates over curve points in expiry order, skipping points whose series has not yet reported
/// Ok; position -1 is the head, before any point.
/// </summary>
internal class ForwardCurveTimeSeriesIterator: TimeSeriesIterator
{
    internal ForwardCurveTimeSeriesIterator(DateTime d, DateTime[] expDatesArray,
        FieldsArrays fieldsArrays, bool[] valuePresentArray)
    {
        myExpDatesArray = expDatesArray;
        myFieldsArrays = fieldsArrays;
        myValuePresentArray = valuePresentArray;
        myLength = expDatesArray.Length;
        myPosition = myLength - 1;
        while (myPosition >= 0)
        {
            // Stops at the latest present point whose expiry is at or before d; if there is none,
            // the position ends at -1.
            if (valuePresentArray[myPosition] && myExpDatesArray[myPosition].CompareTo(d) <= 0) return;
            myPosition--;
        }
    }
    /// <summary>
    /// MakeCopy uses this to resume at a known position over the same shared arrays.
    /// </summary>
    internal ForwardCurveTimeSeriesIterator(int position, DateTime[] expDatesArray,
        FieldsArrays fieldsArrays, bool[] valuePresentArray)
    {
        myExpDatesArray = expDatesArray;
        myFieldsArrays = fieldsArrays;
        myValuePresentArray = valuePresentArray;
        myLength = expDatesArray.Length;
        myPosition = position;
    }
    public object ReadField(TimeSeriesField field)
    {
        // Only double reads are supported; this and the other non-double read methods fail the
        // parameter check.
        Param.Check(false);
        return null;
    }
    public double
    ReadDoubleField(TimeSeriesField field)
    {
        return myFieldsArrays.GetValue(field, myPosition);
    }
    public int
    ReadIntField(TimeSeriesField field)
    {
        Param.Check(false);
        return 0;
    }
    public long
    ReadLongField(TimeSeriesField field)
    {
        Param.Check(false);
        return 0;
    }
    /// <summary>
    /// Moves to the next present point; running off the end puts the position back on the last
    /// index. The result tells whether the position moved, e.g. with flags [true,false,true],
    /// position 0 lands on 2 and returns true, and from 2 it returns false.
    /// </summary>
    public bool Increment()
    {
        int oldPosition = myPosition;
        myPosition++;
        while (myPosition < myLength)
        {
            if (myValuePresentArray[myPosition]) break;
            myPosition++;
        }
        if (myPosition == myLength) myPosition--;
        return (myPosition != oldPosition);
    }
    /// <summary>
    /// From the head nothing moves. Otherwise it steps back to the previous present point, or to -1
    /// if there is none, and either counts as a move.
    /// </summary>
    public bool Decrement()
    {
        if (myPosition == -1) return false;
        int oldPosition = myPosition;
        myPosition--;
        while (myPosition >= 0)
        {
            if (myValuePresentArray[myPosition]) break;
            myPosition--;
        }
        return (myPosition != oldPosition);
    }
    public DateTime Time
    {
        get
        {
            // The head maps to DateTime.MinValue, and a position at or past the end, which only
            // the position constructor can set up, maps to DateTime.MaxValue.
            if (myPosition < 0) return DateTime.MinValue;
            if (myPosition >= myLength) return DateTime.MaxValue;
            return myExpDatesArray[myPosition];
        }
    }
    public TimeSeriesIterator MakeCopy()
    {
        return new ForwardCurveTimeSeriesIterator(myPosition, myExpDatesArray,
            myFieldsArrays, myValuePresentArray);
    }
    public bool IsAtHead() { return myPosition == -1; }
    private DateTime[] myExpDatesArray;
    private FieldsArrays myFieldsArrays;
    private bool[] myValuePresentArray;
    private int myLength;
    private int myPosition;
}

/// <summary>
/// Wraps a calendar iterator built for an aggregation, so that forward steps inside the expiry
/// range jump from one expiry date to the next.
/// </summary>
internal class ForwardCurveTimeIterator: TimeIterator
{
    internal ForwardCurveTimeIterator(DateTime d, DateTime[] expDatesArray,
        Aggregation ag)
    {
        myExpDatesArray = expDatesArray;
        myFirstDateTime = expDatesArray[0];
        myLastDateTime = expDatesArray[expDatesArray.Length - 1];
        myInnerTimeIterator = SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, ag);
        Decrement();
        Increment();
    }
    internal ForwardCurveTimeIterator(DateTime[] expDatesArray,
        TimeIterator innerTimeIterator)
    {
        myExpDatesArray = expDatesArray;
        myFirstDateTime = expDatesArray[0];
        myLastDateTime = expDatesArray[expDatesArray.Length - 1];
        // The inner iterator is copied so the new iterator moves independently of the one it came
        // from.
        myInnerTimeIterator = innerTimeIterator.MakeCopy();
    }
    /// <summary>
    /// Returns -1 before the first expiry, Length after the last, and otherwise the index of the
    /// latest expiry at or before dt; e.g. with expiries 10 Jan and 10 Feb, 20 Jan gives 0. The
    /// search relies on the dates being sorted.
    /// </summary>
    private int FindPosition(DateTime dt)
    {
        if (DateTime.Compare(dt, myFirstDateTime) < 0) return -1;
        if (DateTime.Compare(dt, myLastDateTime) > 0) return myExpDatesArray.Length;
        for (int i = myExpDatesArray.Length - 1; i >= 0; i--)
        {
            if (DateTime.Compare(myExpDatesArray[i], dt) <= 0) return i;
        }
        Param.Check(false);
        return -1;
    }
    /// <summary>
    /// Inside the range, steps the inner iterator until its time reaches the next expiry, e.g. a
    /// daily iterator at 15 Jan with expiries 10 Jan and 10 Feb advances to 10 Feb. Outside the
    /// range, or on the last expiry, it takes one plain step.
    /// </summary>
    public void Increment()
    {
        int i = FindPosition(Time);
        if (i >= myExpDatesArray.Length)
        {
            myInnerTimeIterator.Increment();
            return;
        }
        if (i < 0)
        {
            myInnerTimeIterator.Increment();
            return;
        }
        int j = i + 1;
        if (j < myExpDatesArray.Length)
        {
            while (DateTime.Compare(Time, myExpDatesArray[j]) < 0)
            {
                myInnerTimeIterator.Increment();
            }
            return;
        }
        myInnerTimeIterator.Increment();
    }
    /// <summary>
    /// Since FindPosition returns at most Length, one of the two checks below always applies, and
    /// each moves the inner iterator back by one plain step.
    /// </summary>
    public void Decrement()
    {
        int i = FindPosition(Time);
        if (i < myExpDatesArray.Length)
        {
            myInnerTimeIterator.Decrement();
            return;
        }
        if (i >= myExpDatesArray.Length)
        {
            myInnerTimeIterator.Decrement();
            return;
        }
        int j = i - 1;
        if (j >= 0)
        {
            while (DateTime.Compare(Time, myExpDatesArray[j]) > 0)
            {
                myInnerTimeIterator.Decrement();
            }
            return;
        }
        myInnerTimeIterator.Increment();
    }
    public DateTime Time { get { return myInnerTimeIterator.Time; } }
    public TimeIterator MakeCopy()
    {

        return new ForwardCurveTimeIterator(myExpDatesArray, myInnerTimeIterator);
    }
    DateTime[] myExpDatesArray;
    DateTime myFirstDateTime;
    DateTime myLastDateTime;
    TimeIterator myInnerTimeIterator;
}

/// <summary>
/// Holds one double array per field, each of length n and indexed by curve point; NaN marks a value
/// that has never been loaded.
/// </summary>
internal class FieldsArrays
{
    public FieldsArrays(int n, TimeSeriesField[] fields)
    {
        myFieldsToValueArrayMap = new Hashtable();
        foreach (TimeSeriesField fld in fields)
        {
            double[] q = new double[n];
            myFieldsToValueArrayMap[fld] = q;
            for (int i = 0; i < n; i++) q[i] = double.NaN;
        }
    }
    public double GetValue(TimeSeriesField fld, int i)
    {
        // A field not given to the constructor yields null from the Hashtable, so the indexing
        // throws a NullReferenceException.
        double[] q = (double[])myFieldsToValueArrayMap[fld];
        return q[i];
    }
    public void SetValue(TimeSeriesField fld, int i, double v)
    {
        double[] q = (double[])myFieldsToValueArrayMap[fld];
        q[i] = v;
    }
    Hashtable myFieldsToValueArrayMap;
}
}
