using System.IO;
using System.Reflection;

namespace AvalancheResources
{
	/// <summary>
	/// This class provides external XML files as embedded resources.
	/// </summary>
	public class AvalancheXMLs
	{
		/// <summary>
		/// Gets the eSignal's news categories as resource stream.
		/// </summary>
		public static Stream ESignalNewsCategories
		{
			// Each read opens a new stream, which the caller owns and must dispose.
			get { return EmbeddedResourceLoader.GetEmbeddedResourceStream(@"XMLs.NewsCategories.xml"); }
		}

 		/// <summary>
		/// Gets the eSignal's exchanges for symbol search plugin as a resource stream.
		/// </summary>
		public static Stream ESignalSymbolsByExchange
		{
			get { return EmbeddedResourceLoader.GetEmbeddedResourceStream(@"XMLs.SymbolSearchExchanges.xml"); }
		}

		/// <summary>
		/// Gets symbol fields info XML as a resource stream.
		/// </summary>
		public static Stream FieldInfo
		{
			get { return EmbeddedResourceLoader.GetEmbeddedResourceStream(@"XMLs.FieldInfo.xml"); }
		}

		public static Stream CCSData
		{
			get { return EmbeddedResourceLoader.GetEmbeddedResourceStream(@"XMLs.ccs.xml"); }
		}
	}
}
