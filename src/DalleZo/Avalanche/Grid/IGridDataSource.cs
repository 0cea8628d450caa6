namespace DalleZo.Avalanche.Grid
{
	/// <summary>
	/// Marks an object meant to be handed to GridControl.DataSource. The grid takes each role it
	/// needs (row, cell, context menu, in-place edit ...) from the object's other interfaces.
	/// </summary>
	public interface IGridDataSource
	{
	}
}
