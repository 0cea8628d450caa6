namespace DalleZo.Avalanche
{
	/// <summary>
	/// The text that goes with a status code; ToString gives the text to show.
	/// </summary>
	public interface StatusDescription
	{
	}
}
