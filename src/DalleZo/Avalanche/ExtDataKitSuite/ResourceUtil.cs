using System.Drawing;
using System.Resources;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Reads images out of resource managers.
	/// </summary>
	public static class ResourceUtil
	{
		/// <summary>
		/// The icon of that name, or null when the resources or the icon are missing, so that the
		/// form keeps its default icon.
		/// </summary>
		public static Icon GetIcon(ResourceManager resources, string name)
		{
			try
			{
				return resources.GetObject(name) as Icon;
			}
			catch (MissingManifestResourceException)
			{
				return null;
			}
		}
	}
}
