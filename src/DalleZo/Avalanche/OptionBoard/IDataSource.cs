namespace DalleZo.Avalanche.OptionBoard
{
	/// <summary>
	/// A data source of the option board (a strike row or the underlyer) that registers with its
	/// OBDataSource, which disposes it with the board.
	/// </summary>
	public interface IDataSource
	{
	}
}
