namespace AvalancheUI
{
	/// <summary>
	/// Names the program shares with its installation: the registry key under which it keeps its
	/// machine and user settings.
	/// </summary>
	public class ApplicationMainBase
	{
		public const string RegistryKeyName = "Software\\DalleZo\\Workstation";
	}
}
