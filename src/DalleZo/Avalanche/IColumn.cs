namespace DalleZo.Avalanche
{
	/// <summary>
	/// A column of a configurable column set: the field it shows and the name in its header.
	/// </summary>
	public interface IColumn
	{
		string FieldName { get; set; }

		string ColumnName { get; set; }
	}
}
