namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A new high or a new low of a row.
	/// </summary>
	public enum HighLow
	{
		High,
		Low
	}
}
