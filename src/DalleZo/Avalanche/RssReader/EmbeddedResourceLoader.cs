/*
 * Reads resources embedded in the assembly that declares EmbeddedResourceLoader, naming each by
 * the namespace prefix plus a file name, and can return one as text. The assembly is found on
 * first use and kept for later calls.
 */
using System.Reflection;
using System.IO;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Summary description for EmbeddedResourceLoader.
	/// </summary>
	internal class EmbeddedResourceLoader
	{
		private static Assembly thisAssembly = null;
		private static string assemblyDefaultNamespace = "DalleZo.Avalanche.RssReader";

		#region Constructor
		public EmbeddedResourceLoader()
		{
		}
		#endregion

		#region GetEmbeddedResourceStream
		internal static Stream GetEmbeddedResourceStream(string fileName)
		{
			if (thisAssembly == null)
			{
				thisAssembly = Assembly.GetAssembly(typeof(EmbeddedResourceLoader));
			}
			// For example, "RssTest.xml" is looked up as
			// "DalleZo.Avalanche.RssReader.RssTest.xml".
			return thisAssembly.GetManifestResourceStream(assemblyDefaultNamespace + "." + fileName);
		}
		#endregion

		#region LoadText
		internal static string LoadText(string fileName)
		{
			Stream s = GetEmbeddedResourceStream(fileName);
			// A name with no matching resource gives null instead of throwing.
			if (s == null) return null;
			StreamReader rd = new StreamReader(s);
			string x = rd.ReadToEnd();
			rd.Close();
			s.Close();
			return x;
		}
		#endregion


		#region LoadRssTestXml
		/// <summary>
		/// Returns the contents of the embedded RssTest.xml file (for test purposes).
		/// </summary>
		internal static string LoadRssTestXml()
		{
			return LoadText("RssTest.xml");
		}
		#endregion

	}
}
