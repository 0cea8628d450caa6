namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// How a tool takes its value at the mouse: the values the series define there, or the nearest discrete point of a series.
	/// </summary>
	public enum EDataInfoValueEvaluation
	{
		DefinedValues,
		DiscreteValues
	}
}
