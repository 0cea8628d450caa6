/*
 * DateTime-keyed series kept sorted by SortedList, holding one value per timestamp.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Series
{
	public class TTimeSeries<T> : SortedList<DateTime, T>, ITimeSeries<T>
	{
	}
}
