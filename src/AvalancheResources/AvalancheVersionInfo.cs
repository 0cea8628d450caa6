using System.IO;

namespace AvalancheResources
{
	/// <summary>
	/// Class to read version information.
	/// </summary>
	public class AvalancheVersionInfo
	{
		/// <summary>
		/// Get the build information as string.
		/// </summary>
		public static string VersionString
		{
			get
			{
				// Only the first line of the resource is returned; a resource with no lines gives
				// null.
				StreamReader aReader = new StreamReader(
					EmbeddedResourceLoader.GetEmbeddedResourceStream(@"version.dat"));
				string aVersionString = aReader.ReadLine();
				aReader.Close();
				return aVersionString;
			}
		}
	}
}
