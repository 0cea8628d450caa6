using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace ArrayDataSource
{
  /// <summary>
  /// Represents our concrete dataseries type.
  /// </summary>
  public class ArrayTimeSeries : RefCountedStatusSource,
    TimeSeries
  {
    #region Public definitions

    /// <summary>
    /// Adds a specific field series to the field series list.
    /// </summary>
    /// <typeparam name="T">The type of the series.</typeparam>
    /// <param name="fieldName">The field name.</param>
    /// <param name="series">The actual series of values.</param>
    public void AddSeries<T>(string fieldName, T[] series)
    {
      // All series must share one length; the first non-empty series fixes it. An empty first
      // series leaves the length at 0, so the next series of any length is accepted.
      if (this.dataLength != 0 && series.Length != this.dataLength) {
        throw new ArgumentException("Series length not consistent with existing data");
      }

      // Re-adding an existing name replaces its buffer, and the length check still applies.
      this.fieldSeries[fieldName] = new DoubleEndedBuffer<T>(series);
      if (this.dataLength == 0) {
        // dataLength is set only once, so later series can never change it.
        this.dataLength = series.Length;
      }
    }

    /// <summary>
    /// Adds a special field which will represent the default field in the result chart.
    /// </summary>
    /// <typeparam name="T">The type of the series.</typeparam>
    /// <param name="fieldName">The field name.</param>
    /// <param name="series">The actual series of values.</param>
    public void AddDefaultSeries<T>(string fieldName, T[] series)
    {
      AddSeries(fieldName, series);
      // The field is recorded only after AddSeries succeeds, so a rejected series never becomes
      // the default.
      this.defaultField = fieldName;
    }

    #endregion
    #region Construction and Destruction

    /// <summary>
    /// Constructor for the time series
    /// </summary>
    /// <param name="symbolName">The symbol name of the series.</param>
    /// <param name="tsProps">The time properties of the series.</param>
    public ArrayTimeSeries(SymbolName symbolName, TimeSeriesProperties tsProps)
    {
      this.symbolName = symbolName;
      this.tsProps = tsProps;
      UpdateStatus(StatusCode.kStatusUndefined);
    }

    /// <summary>
    /// Getter for a field series. 
    /// Casting operation is not checked!
    /// </summary>
    /// <typeparam name="T">The type of the series.</typeparam>
    /// <param name="fieldName">The name of the series.</param>
    /// <returns>The series as a dynamic buffer.</returns>
    internal DoubleEndedBuffer<T> GetSeries<T>(string fieldName)
    {
      object series;
      // A missing or null name yields null rather than throwing.
      if (fieldName == null || !this.fieldSeries.TryGetValue(fieldName, out series))
        return null;

      // A stored buffer of another element type also yields null, because as does not throw.
      return series as DoubleEndedBuffer<T>;
    }

    /// <summary>
    /// Updates the internal status of the time series.
    /// </summary>
    /// <param name="statusCode">The new status code.</param>
    private void UpdateStatus(StatusCode statusCode)
    {
      SetStatus(statusCode, new SimpleStatusDescription(statusCode));
    }

    #endregion
    #region Implementation of TimeSeries
    #region Events
    /// <summary>
    /// This event is fired if the number of bars in range changed.
    /// A change in the number of bars in range means the lower limit of the time series range was changed.
    /// </summary>
    public event BarsInRangeChanged BarsInRangeChanged;

    /// <summary>
    /// This event is fired if the Fields changed.
    /// </summary>
    public event FieldsChanged FieldsChanged;

    /// <summary>
    /// This event is fired if the first time is changed.
    /// A change in the first time means the lower limit of the time series range was changed.
    /// </summary>
    public event FirstTimeChanged FirstTimeChanged;

    /// <summary>
    /// This event is fired if the last time changed.
    /// A change in the last time means the upper limit of the time series was changed ie more time shampling was added.
    /// </summary>
    public event LastTimeChanged LastTimeChanged;

    /// <summary>
    /// General timeline changed events.
    /// </summary>
    public event TimelineChanged TimelineChanged;

    /// <summary>
    /// The identity of the timeline was changed.
    /// </summary>
    public event TimelineIdentityChanged TimelineIdentityChanged;
    #endregion
    #region Methods

    /// <summary>
    /// Gets an iterator for a given start date
    /// </summary>
    /// <param name="startDate">The start date node</param>
    /// <returns>An iterator for the start date.</returns>
    public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime startDate)
    {
      // The iterator returned here throws on every use; the start date and aggregation are only
      // stored.
      return new ArrayTimeSeriesIterator(this, startDate, tsProps.Aggregation);
    }

    /// <summary>
    /// Getter for the aggregation property.
    /// </summary>
    public Aggregation GetAggregation()
    {
      return tsProps.Aggregation;
    }

    /// <summary>
    /// Returns session information.
    /// </summary>
    /// <returns>The default sessions covering the whole week.</returns>
    public CanonicalSession[] GetSessions()
    {
      return ourDefaultCanonicalSessions;
    }

    /// <summary>
    /// Generating a TimeIterator is not supported by this series.
    /// </summary>
    /// <param name="d">The requested start time.</param>
    /// <returns>Never returns.</returns>
    public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
    {
      // The study iterator constructor calls this on its series, so only series that support it
      // can be walked.
      throw new NotSupportedException();
    }
    #endregion
    #region Properties

    /// <summary>
    /// Indicates if the series is expired.
    /// </summary>
    public bool Expired
    {
      // Always true, so the series is treated as history with no current bar.
      get { return true; } // to mark it as history (no current bar...)
    }

    /// <summary>
    /// Indicates if the series has a valid start time.
    /// </summary>
    public bool HasFirstTime
    {
      // Always false, so callers must not read FirstTime, which throws.
      get { return false; } // only supporting empty start if history (not live or partial live)
    }

    /// <summary>
    /// Property giving the first time in the time series; not supported.
    /// </summary>
    public DateTime FirstTime
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Property giving the last time (not neccessarily a bar) in the time series.
    /// Currently only static data is implemented so we just fob-off leaving it referring to 
    /// the proverbial "infinitely far in the future" (historical series semantics).
    /// </summary>
    public DateTime LastTime
    {
      // Returns the undefined-time marker, meaning an open end, rather than a real time.
      get { return Value.UndefinedDateTime; }
    }
    #endregion
    #endregion
    #region Implementation of Timeline
    #region Properties
    /// <summary>
    /// Returns the default field to build the chart, typically the close.
    /// Can be undefined if the timeline is depiced or constructed on the fly.
    /// 
    /// THIS PROPERTY IS NOT PART OF THE TIMELINE!
    /// It is here since the timeline is not used by any clients (with exception of Charts)
    /// that do not already know which timeline they want to use. This means that the
    /// timeline can know what the defaultfield would be. 
    /// Use only in connection with chart creation. The timeline notion is kept to be 
    /// able to go to studies later on.
    /// </summary>
    public TimeSeriesField DefaultField
    {
      get
      {
        // Throws if no default field was added, because a null key cannot be looked up; the field
        // type is the buffer's element type T.
        return new TimeSeriesField(this.defaultField, this.fieldSeries[this.defaultField].GetType().GetGenericArguments()[0]);
      }
    }
    #endregion
    #region Methods
    /// <summary>
    /// Generates a unique identity that peers can cache and compare
    /// with an I/O to a remote peer.
    /// </summary>
    /// <returns>An identity unique beyond all doubt.</returns>
    public object GetIdentity()
    {
      // we require singleton semantics - it's the same timeline 
      return this;
    }
    #endregion
    #endregion
    #region Implementation of FieldCollection
    /// <summary>
    /// All field in the timeline.
    /// </summary>
    public TimeSeriesField[] Fields
    {
      get 
      {
        // We use the entity key and value types to build fields.
        return this.fieldSeries.Select(item => new TimeSeriesField(item.Key, item.Value.GetType().GetGenericArguments()[0])).ToArray();
      }
    }
    #endregion
    #region Implmenetation of IDataInspectable
    /// <summary>
    /// The number of values in each data series.
    /// </summary>
    public int DataLength
    {
      get { return this.dataLength; }
    }

    /// <summary>
    /// Here we built a dataitem with information about our data.
    /// </summary>
    /// <returns>The data information.</returns>
    public TimeSeriesDataInfo GetDataInfo()
    {
      return new TimeSeriesDataInfo
      {
        FirstBarTime = this.HasFirstTime ? this.FirstTime : Value.UndefinedDateTime,
        LastBarTime = this.LastTime,
        IsExhausted = false
      };
    }
    #endregion
    #region Overridden methods

    /// <summary>
    /// Perform proper cleanup.
    /// </summary>
    protected override void dispose()
    {
    }
    #endregion
    #region Data members
    
    // our dictionary of data series.
    IDictionary<string, object> fieldSeries = new Dictionary<string, object>();
    
    // the data length of our array timeline series.
    private int dataLength;

    /// <summary>
    /// The name of the default data series.
    /// </summary>
    private string defaultField;

    // our hardcoded session holder, we allow all days of the week around the clock.
    static readonly TradingSession[] ourDefaultTradingSessions = { new TradingSession(System.DayOfWeek.Sunday, System.DayOfWeek.Saturday, 0, 1439) };
    /// <summary>
    /// One session from Sunday to Saturday, minutes 0 to 1439, covers the whole week around the
    /// clock.
    /// </summary>
    static readonly CanonicalSession[] ourDefaultCanonicalSessions = CanonicalSession.BreakDown(ourDefaultTradingSessions, new TimeSpan(0));

    private SymbolName symbolName;
    private TimeSeriesProperties tsProps;
    #endregion
  }
}
