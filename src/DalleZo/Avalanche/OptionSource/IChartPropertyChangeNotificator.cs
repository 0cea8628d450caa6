namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Chart settings that tell when one of their properties changed.
	/// </summary>
	public interface IChartPropertyChangeNotificator
	{
	}
}
