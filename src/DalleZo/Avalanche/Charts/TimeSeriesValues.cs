/*
 * Declares a read-only indexed series of time and value pairs.
 */
using System;
namespace DalleZo.Avalanche.Charts
{
  public struct TimeSeriesValuesCacheItem
  {
    public DateTime Time;
    public double Value;
  }

  public interface TimeSeriesValues
  {
    int Count { get; }
    /// <summary>
    /// Returns the struct by value, so changing fields on the result changes only that copy.
    /// </summary>
    TimeSeriesValuesCacheItem this[int index] { get; }
  }
}
