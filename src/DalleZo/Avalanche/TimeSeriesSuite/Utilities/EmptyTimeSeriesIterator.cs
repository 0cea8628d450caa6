/*
 * Provides an iterator over a series with no bars, shared through Instance.
 */
using System;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Utilities
{
  public class EmptyTimeSeriesIterator: MarshalByRefObject, TimeSeriesIterator
  {
    public static readonly TimeSeriesIterator Instance = new EmptyTimeSeriesIterator();
    #region TimeSeriesIterator Members

    /// <summary>
    /// Neither direction ever moves, so the iterator stays at head with Time MinValue.
    /// </summary>
    public bool Increment()
    {
      return false;
    }

    /// <summary>
    /// Null keeps remoting from expiring it.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return (null);
    }

    public bool Decrement()
    {
      return false;
    }

    public bool IsAtHead()
    {
      return true;
    }

    public DateTime Time
    {
      get { return DateTime.MinValue; }
    }

    /// <summary>
    /// No read is valid here; each reader fails Param.Check, then returns a sentinel.
    /// </summary>
    public object ReadField(TimeSeriesField field)
    {
      Param.Check(false);
      return null;
    }

    public int ReadIntField(TimeSeriesField field)
    {
      Param.Check(false);
      return int.MinValue;
    }

    public long ReadLongField(TimeSeriesField field)
    {
      Param.Check(false);
      return long.MinValue;
    }

    public double ReadDoubleField(TimeSeriesField field)
    {
      Param.Check(false);
      return double.NaN;
    }

    /// <summary>
    /// It holds no state, so the single instance serves as its own copy.
    /// </summary>
    public TimeSeriesIterator MakeCopy()
    {
      return (this);
    }


    #endregion
  }
}
