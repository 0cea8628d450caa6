/*
 * Forwards each IConnectionStatus call to a single MFMultiConnectionStatus.
 */
using System;
using System.Reflection;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.MultiKitHandlers
{
	[MultiFacetHandlerClass(typeof(IConnectionStatus))]
	public class MultiConnectionStatus
	{
		private static MFMultiConnectionStatus ourMCSInstance = null;

        [MultiFacetHandlerMethod(typeof(IConnectionStatus))]
        public static Object MultiConnectionStatusHandler(Kit[] kits, MethodInfo method, Object[] parameters)
		{
			// The instance is built from the kits of the first call and reused for every later
			// call, whatever kits those calls pass.
			if (ourMCSInstance == null)
			{
				ourMCSInstance = new MFMultiConnectionStatus(kits);
			}
			return  method.Invoke(ourMCSInstance, parameters);
		}
	}
}
