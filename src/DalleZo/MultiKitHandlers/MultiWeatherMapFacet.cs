/*
 * Forwards any IWeatherMapFacet call made on a group of kits by invoking the reflected method,
 * with its original arguments, on the first kit in the array that implements the interface; if no
 * kit does, the result is null.
 */
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.WeatherMapSuite;
using DalleZo.Utility;


namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Summary description for MultiWeatherMapFacet.
	/// </summary>
	[MultiFacetHandlerClassAttribute(typeof(IWeatherMapFacet))]
	public class MultiWeatherMapFacet
	{
		public MultiWeatherMapFacet()
		{}

		// Weather Map Chart stuff
		[MultiFacetHandlerMethodAttribute(typeof(IWeatherMapFacet))]
		public static object MultiWeatherMapFacetHandler(
			Kit[] kits,
			System.Reflection.MethodInfo method,
			object[] parameters)
		{
			foreach(Kit kit in kits)
			{
				if (kit is IWeatherMapFacet)
					return method.Invoke(kit, parameters);
			}
			return null;
		}
	}
}
