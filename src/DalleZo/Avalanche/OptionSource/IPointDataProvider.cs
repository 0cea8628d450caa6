using System;
using System.Collections;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Provides the point data sources of an option source simulation.
	/// </summary>
	public interface IPointDataProvider
	{
		IPointDataSource [] GetPointDataSources();
		event DalleZo.Utility.VoidFunction OnNewDataSourceEvent;
		event OnRemoveDataSourceHandler OnRemoveDataSourceEvent;
		ValueFormatter XValueFormatter { get; }
		ValueFormatter YValueFormatter { get; }
	}
}
