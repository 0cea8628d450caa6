using System;
using System.Collections.Generic;

namespace DalleZo.Avalanche.Series
{
	/// <summary>
	/// Values of type T keyed by their time.
	/// </summary>
	public interface ITimeSeries<T> : IDictionary<DateTime, T>
	{
	}
}
