namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// What the simulation table reaches its owner through.
	/// </summary>
	public interface ISimulationTableContext
	{
	}
}
