namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Kinds of flash quotes grid rows; the value is used as the row index when a row's kit is
	/// looked up only to measure it.
	/// </summary>
	public enum RowType
	{
		Data = 0
	}
}
