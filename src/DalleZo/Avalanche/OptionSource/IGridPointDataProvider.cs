using System;
using System.Collections;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Provides the point data sources of the simulation table, as rows and columns of text.
	/// </summary>
	public interface IGridPointDataProvider : IPointDataProvider, IDisposable
	{
		int ColCount { get; }
		int RowCount { get; }
		string GetCellFormatted(int rowIndex, int colIndex);
		string GetHeader(int colIndex);
		event DalleZo.Utility.VoidFunction OnHeaderChanged;
	}
}
