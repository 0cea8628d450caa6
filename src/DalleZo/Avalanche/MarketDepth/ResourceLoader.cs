using System.Reflection;
using System.Resources;

namespace DalleZo.Avalanche.MarketDepth
{
	/// <summary>
	/// Reads the market depth plug-in's texts from its string table, ResourceLoader.resx, which the
	/// build embeds as DalleZo.Avalanche.MarketDepth.ResourceLoader.resources.
	/// </summary>
	public class ResourceLoader
	{
		private static ResourceManager ourResources = new ResourceManager(typeof(ResourceLoader).FullName, Assembly.GetExecutingAssembly());

		public static string GetString(string name)
		{
			return ourResources.GetString(name);
		}
	}
}
