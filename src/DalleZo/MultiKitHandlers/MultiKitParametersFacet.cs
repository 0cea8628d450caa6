/*
 * Answers KitParametersFacet calls made against a group of kits by dispatching on the reflected
 * member name. The getters and the two factory methods take their result from the first kit in the
 * array that implements the facet, while setting KitParameters writes the value to every such kit.
 * An unmatched name, or no kit with the facet, yields null.
 */
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Summary description for MultiKitParametersFacet.
	/// </summary>
	[MultiFacetHandlerClassAttribute(typeof(KitParametersFacet))]
	public class MultiKitParametersFacet
	{
		public MultiKitParametersFacet()
		{}


		[MultiFacetHandlerMethodAttribute(typeof(KitParametersFacet))]
		public static object MultiKitParametersFacetHandler(
			Kit[] kits,
			System.Reflection.MethodInfo method,
			object[] parameters)
		{
			// Property accessors arrive under their reflected names, so get_KitParameters is the
			// KitParameters getter and set_KitParameters is its setter.
			if (method.Name == "get_KitParameters")
			{
				foreach(Kit kit in kits)
				{
					if (kit is KitParametersFacet)
						return ((KitParametersFacet) kit).KitParameters;
				}
			}
			else if (method.Name == "set_KitParameters")
			{
				// Unlike the getters, this loop does not stop at the first matching kit.
				foreach(Kit kit in kits)
				{
					if (kit is KitParametersFacet)
						((KitParametersFacet) kit).KitParameters = parameters[0] as KitParameters;
				}
			}
			else if (method.Name == "get_Username")
			{
				foreach(Kit kit in kits)
				{
					if (kit is KitParametersFacet)
						return ((KitParametersFacet) kit).Username;
				}
			}
			else if (method.Name == "get_Password")
			{
				foreach(Kit kit in kits)
				{
					if (kit is KitParametersFacet)
						return ((KitParametersFacet) kit).Password;
				}
			}
			else if (method.Name == "GetEditor")
			{
				foreach(Kit kit in kits)
				{
					if (kit is KitParametersFacet)
						return ((KitParametersFacet) kit).GetEditor( parameters[0] as KitParameters);
				}
			}
			else if (method.Name == "GetParametersTester")
			{
				foreach(Kit kit in kits)
				{
					if (kit is KitParametersFacet)
						return ((KitParametersFacet) kit).GetParametersTester();
				}
			}
			
			return null;
		}
		
		
	}
}
