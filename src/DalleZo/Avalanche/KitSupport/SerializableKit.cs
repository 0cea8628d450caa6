/*
 * Wraps a Kit in a dynamic proxy that implements SerializableKitInterface plus every interface of
 * the wrapped object's type. Calls go through an ObjectHijacker built over a static registry that
 * maps MethodInfo objects to replacement implementations. The static constructor registers the
 * UnderlyingKit getter, so the proxy answers that property with the real object.
 */
using System;
using System.Reflection;
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.KitSupport
{
	#region imlementation of registering of ProxyMethods(Static Delegate to Hashtable)

	public class SerializableKitProxyMethodRegistry
	{
        /// <summary>
        /// All hijackers share this map. Adds lock on SyncRoot, and Hashtable.Add throws if the
        /// same MethodInfo is registered twice.
        /// </summary>
        private static Hashtable ourMap = new Hashtable();

		public static void AddMethod(MethodInfo m, HijackedMethodImplementation impl)
		{
            lock (ourMap.SyncRoot)
            {
                ourMap.Add(m, impl);
            }
		}

		internal static IDictionary GetMap()
		{
			return ourMap;
		}
	}
	#endregion

	public class SerializableKit
	{
		static SerializableKit()
		{
			SerializableKitProxyMethodRegistry.AddMethod(
				typeof(SerializableKitInterface).GetProperty("UnderlyingKit").GetGetMethod(),
				new HijackedMethodImplementation(GetUnderlyingKit));
		}
  		
		public static Kit Create(Kit underlyingKit)
		{
			ObjectHijacker hijacker = new ObjectHijacker(underlyingKit, SerializableKitProxyMethodRegistry.GetMap());

			Type[] kitInterfaces = underlyingKit.GetType().GetInterfaces();
			Type[] proxiedKitInterfaces = new Type[kitInterfaces.Length + 1];
			Array.Copy(kitInterfaces, 0, proxiedKitInterfaces, 1, kitInterfaces.Length);
			// SerializableKitInterface goes in slot 0; the Array.Copy above shifted the kit's own
			// interfaces one slot right to make room.
			proxiedKitInterfaces[0] = (typeof(SerializableKitInterface));
			Object proxiedKit = DynamicProxy.Create(hijacker.Target, proxiedKitInterfaces);
			return (Kit)proxiedKit;
		}

		/// <summary>
		/// Ignores the proxy and the parameters and returns the real object the hijacker passes in.
		/// </summary>
		private static object GetUnderlyingKit(object realObject, object proxy, object[] parameters)
		{
			return realObject;
		}
	}
}
