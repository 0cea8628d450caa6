using System.Reflection;
using System.Resources;

namespace DalleZo.Avalanche.MarketDepth
{
	/// <summary>
	/// Reads the market depth plug-in's texts from its string table, Strings.resx, embedded as
	/// DalleZo.Avalanche.MarketDepth.Strings.resources.
	/// </summary>
	public class ResourceLoader
	{
		private static ResourceManager ourResources = new ResourceManager("DalleZo.Avalanche.MarketDepth.Strings", Assembly.GetExecutingAssembly());

		public static string GetString(string name)
		{
			return ourResources.GetString(name);
		}
	}
}
