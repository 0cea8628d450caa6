namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// The value a simulation chart plots on its Y axis.
	/// </summary>
	public enum EYAxisType
	{
		Theo,
		PL,
		Delta,
		Gamma,
		Theta,
		Vega,
		USD_Theo,
		USD_PL,
		USD_Theta,
		USD_Vega,
		CallImpVol,
		PutImpVol,
		ImpVol,
		History
	}
}
