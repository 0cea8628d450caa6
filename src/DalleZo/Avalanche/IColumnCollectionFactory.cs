using System.Collections.Generic;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Supplies the built-in column sets of a window kind: the sets offered by default, the
	/// columns that are always present and all the columns a user may choose from.
	/// </summary>
	public interface IColumnCollectionFactory<TColumn>
		where TColumn : IColumn, new()
	{
		IList<ColumnCollection<TColumn>> CreateCollections();

		string DefaultCollectionName { get; }

		ColumnCollection<TColumn> CreateFixedCollection();

		ColumnCollection<TColumn> CreateFullPresentableCollection();
	}
}
