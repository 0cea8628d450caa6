/*
 * Contract for a named, typed field of a series.
 */
using System;

namespace DalleZo.Avalanche.Series
{
	public interface ISeriesField
	{
		string Name {get;}
		Type Type {get;}
	}
}
