namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A chart object the user cannot delete, such as the zero line.
	/// </summary>
	public interface IPermanentObject
	{
	}
}
