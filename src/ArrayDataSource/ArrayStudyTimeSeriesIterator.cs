using System;
using DalleZo.Avalanche.TimeSeriesSuite;


namespace ArrayDataSource
{
  /// <summary>
  /// This class implements the iterator part of the abstraction. The implementation
  /// just provides access to an array internal time series implementation via an 
  /// abstract index.
  /// </summary>
  public class ArrayStudyTimeSeriesIterator : MarshalByRefObject, TimeSeriesIterator
  {
    #region Construction and Destruction
    /// <summary>
    /// Constructs a new time series iterator.
    /// Sets the starting date and aggregation interval.
    /// </summary>
    /// <param name="arrayTimeSeries">The back reference to the current time series.</param>
    /// <param name="startDate">The start date.</param>
    /// <param name="aggregation">The desired aggregation interval.</param>
    public ArrayStudyTimeSeriesIterator(
      ArrayStudyTimeSeries arrayTimeSeries,
      DateTime startDate,
      Aggregation aggregation)
    {
      // The iterator keeps only a back reference; every read goes through the series, so later
      // appends or prepends are visible to iterators already created.
      this.arrayTimeSeries = arrayTimeSeries;
      this.startDate = startDate;
      this.aggregation = aggregation;

      // initialise the current index to point to the last time in the series
      TimeIterator timeIt = arrayTimeSeries.GetSmallerOrEqualTimeIterator(arrayTimeSeries.LastTime);
      // The index starts at the last datum and is walked back in step with the time iterator, so
      // both stay aligned by position.
      index = arrayTimeSeries.DataLength-1;

      // advance the iterator back to our starting point.
      try
      {
        // Each step moves the time iterator and the index together; the index cannot go below -1,
        // the head position.
        while(timeIt.Time > startDate)
        {
          timeIt.Decrement();
          // The return value is ignored, so once the index reaches -1 the loop keeps moving only
          // the time iterator until it stops or throws.
          Decrement();
        }
      }
      catch(Exception) {} // in case manipulating the iterator went wrong (maybe we hit the front...)
    }

    /// <summary>
    /// Constructs a new iterator from another iterator.
    /// </summary>
    /// <param name="other">The iterator that will be used as a start value for the construcion.</param>
    public ArrayStudyTimeSeriesIterator(ArrayStudyTimeSeriesIterator other)
    {
      arrayTimeSeries = other.arrayTimeSeries;
      startDate = other.startDate;
      aggregation = other.aggregation;
      // Copies the position only; the series is shared, so copies read the same underlying data.
      index = other.index;
    }
    #endregion
    #region Implementation of TimeIterator
    #region Methods
    /// <summary>
    /// Moves the internal index backwards to the previous time.
    /// </summary>
    /// <returns>true if the iterator has a valid position false otherwise</returns>
    public bool Decrement()
    {
      // Decrement may stop at -1 (the head), one before the first datum, but never below it.
      if(!isValidIndex(index-1))
        return false;

      index--;
      return true;
    }

    /// <summary>
    /// Check if moving the index to the given index is a valid operation.
    /// </summary>
    /// <param name="newIndex">The index to check.</param>
    /// <returns>true if the index is the head position or points to a valid datum.</returns>
    private bool isValidIndex(int newIndex)
    {
      // -1 is accepted as the head position, so stepping back off the first datum is legal and
      // IsAtHead then reports true.
      return newIndex == -1 || isValidDataIndex(newIndex);
    }

    /// <summary>
    /// Evaluate if a given index is valid with respect to the time series data.
    /// </summary>
    /// <param name="newIndex">The index to the data series to evaluate.</param>
    /// <returns>true if newIndex points to a valid datum, false otherwise</returns>
    private bool isValidDataIndex(int newIndex)
    {
      return (0 <= newIndex && newIndex < DataLength);
    }

    /// <summary>
    /// The length of the underlying data series.
    /// </summary>
    private int DataLength
    {
      get { return this.arrayTimeSeries.DataLength; }
    }

    /// <summary>
    /// Moves the internal index forwards to the next time.
    /// </summary>
    /// <returns>true if the iterator has a valid position false otherwise</returns>
    public bool Increment()
    {
      // Incrementing past the last datum is refused, so the index never exceeds DataLength - 1.
      if(!isValidIndex(index+1))
        return false;

      index++;
      return true;
    }

    /// <summary>
    /// IsAtHead.
    /// </summary>
    public bool IsAtHead()
    {
      return index == -1;
    }

    /// <summary>
    /// Creates an iterator which has the same position as this one.
    /// </summary>
    /// <returns>the new iterator</returns>
    public TimeSeriesIterator MakeCopy()
    {
      return new ArrayStudyTimeSeriesIterator(this);
    }

    /// <summary>
    /// Reads a given field with the current iterator.
    /// </summary>
    /// <param name="field">The field to read.</param>
    /// <returns>the field value, or 0 if the field has no double series.</returns>
    public double ReadDoubleField(TimeSeriesField field)
    {
      // A field whose buffer holds another element type also yields null here and reads as 0.
      DoubleEndedBuffer<double> series = this.arrayTimeSeries.GetSeries<double>(field.Name);
      if(series == null)
        return 0;

      // calculate the index offset between our index and the underlying query basis.
      int offset = this.arrayTimeSeries.DataLength - series.Size;

      // dereference the buffer to retrieve the actual value
      return series[index - offset];
    }

    /// <summary>
    /// Returns the object stored at a given field.
    /// </summary>
    /// <param name="field">See ReadDoubleField</param>
    /// <returns>See ReadDoubleField</returns>
    public object ReadField(TimeSeriesField field)
    {
      // Every field is read as a double, so non-double series always come back as boxed 0.
      return ReadDoubleField(field);
    }

    /// <summary>
    /// Reading int fields is not supported.
    /// </summary>
    /// <param name="field">The field to read.</param>
    /// <returns>Never returns.</returns>
    public int ReadIntField(TimeSeriesField field)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Reading long fields is not supported.
    /// </summary>
    /// <param name="field">The field to read.</param>
    /// <returns>Never returns.</returns>
    public long ReadLongField(TimeSeriesField field)
    {
      throw new NotSupportedException();
    }
    #endregion
    #region Properties
    /// <summary>
    /// The time the iterator is at.
    /// </summary>
    public DateTime Time
    {
      get
      {
        // Without a "Time" series every position reports DateTime.MinValue; at the head (-1) the
        // buffer also returns the default value.
        return this.arrayTimeSeries.GetSeries<DateTime>("Time") != null
          ? this.arrayTimeSeries.GetSeries<DateTime>("Time").GetValue(index)
          : DateTime.MinValue;
      }
    }
    #endregion
    #endregion
    #region Data members
    private ArrayStudyTimeSeries arrayTimeSeries;
    private DateTime startDate;
    private Aggregation aggregation;
    /// <summary>
    /// The constructors always overwrite this initial value.
    /// </summary>
    private int index = 0;
    #endregion
  }
}
