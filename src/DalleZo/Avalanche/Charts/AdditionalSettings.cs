namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Settings of a plot beyond its style, colour and width, such as the dot size of a dot plot.
	/// The name is the key under which AdditionalSettingsCatalogue finds the type when reading.
	/// </summary>
	public interface AdditionalSettings
	{
		string GetName();
	}
}
