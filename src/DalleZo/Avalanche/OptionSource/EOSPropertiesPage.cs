namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// The page the option source properties dialog opens on.
	/// </summary>
	public enum EOSPropertiesPage
	{
		PositionPage,
		CalculationProperies,
		PriceSensitivity,
		SimulationGrid,
		SimulationChart
	}
}
