using System;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace ArrayDataSource
{
  /// <summary>
  /// This class implements the iterator part of the abstraction for array time series.
  /// Navigation and field access are not supported by this implementation.
  /// </summary>
  class ArrayTimeSeriesIterator : MarshalByRefObject, TimeSeriesIterator
  {
    #region Construction and Destruction
    /// <summary>
    /// Constructs a new time series iterator.
    /// Sets the starting date and aggregation interval.
    /// </summary>
    /// <param name="arrayTimeSeries">The back reference to the current time series.</param>
    /// <param name="startDate">The start date.</param>
    /// <param name="aggregation">The desired aggregation interval.</param>
    public ArrayTimeSeriesIterator(
      ArrayTimeSeries arrayTimeSeries,
      DateTime startDate,
      Aggregation aggregation)
    {
      // The arguments are only stored; every navigation and read member throws
      // NotSupportedException, so callers must not iterate this type.
      this.arrayTimeSeries = arrayTimeSeries;
      this.startDate = startDate;
      this.aggregation = aggregation;
    }
    #endregion
    #region Implementation of TimeIterator
    #region Methods
    /// <summary>
    /// Moving forwards is not supported.
    /// </summary>
    /// <returns>Never returns.</returns>
    public bool Increment()
    {
      // Increment, Decrement, IsAtHead and Time all throw, so there is no position to read from.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Moving backwards is not supported.
    /// </summary>
    /// <returns>Never returns.</returns>
    public bool Decrement()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// IsAtHead is not supported.
    /// </summary>
    public bool IsAtHead()
    {
      throw new NotSupportedException();
    }
    #endregion
    #region Properties
    /// <summary>
    /// The time the iterator is at; not supported.
    /// </summary>
    public DateTime Time
    {
      get { throw new NotSupportedException(); }
    }
    /// <summary>
    /// Reading fields is not supported.
    /// </summary>
    /// <param name="field">The field to read.</param>
    /// <returns>Never returns.</returns>
    public object ReadField(TimeSeriesField field)
    {
      throw new NotSupportedException();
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

    /// <summary>
    /// Reading double fields is not supported.
    /// </summary>
    /// <param name="field">The field to read.</param>
    /// <returns>Never returns.</returns>
    public double ReadDoubleField(TimeSeriesField field)
    {
      throw new NotSupportedException();
    }
    #endregion
    /// <summary>
    /// Copying this iterator is not supported.
    /// </summary>
    /// <returns>Never returns.</returns>
    public TimeSeriesIterator MakeCopy()
    {
      // Copying throws as well, so an instance can only be created through
      // ArrayTimeSeries.GetSmallerOrEqualIterator.
      throw new NotSupportedException();
    }
    #endregion
    #region Data members
    private ArrayTimeSeries arrayTimeSeries;
    private DateTime startDate;
    private Aggregation aggregation;
    #endregion
  }
}
