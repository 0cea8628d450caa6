/*
 * Builds one dynamic proxy that presents a set of kits as a single object implementing every
 * interface any of them implements, plus IKitCollection. Init records which interfaces each kit
 * has and which are implemented by exactly one kit, then creates the proxy.
 * DynamicProxyTargetHandler routes each call to a static facet handler, to the single implementing
 * kit, or to the first kit holding the interface. Facet handlers live in classes marked with
 * MultiFacetHandlerClassAttribute; they are found through the reflection cache and validated in
 * GetInterfaceHandlers. One shared instance is reused, so each Init replaces the previous kits and
 * proxy.
 */
using System;
using System.Collections;
using System.Reflection;

using DalleZo.Utility;
using DalleZo.Utility.ReflectionCache;
using global::DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche {
	#region Attributes

	/// <summary>
	/// Marks a class that supplies combined handlers for the listed interfaces;
	/// GetInterfaceHandlers requires exactly one handler method for each of them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MultiFacetHandlerClassAttribute : Attribute {
		private Type[] myInterfaces;

		public MultiFacetHandlerClassAttribute(Type iface) {
			myInterfaces = new Type[] { iface };
		}
		public MultiFacetHandlerClassAttribute(Type[] ifaces) {
			myInterfaces = ifaces;
		}
		public Type[] Interfaces {
			get { return myInterfaces; }
		}
	}

	/// <summary>
	/// Marks a static method as the handler for one interface. The method must take Kit[],
	/// MethodInfo and object[], and its interface must be listed on the class attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class MultiFacetHandlerMethodAttribute : Attribute {
		private Type myInterface;

		public MultiFacetHandlerMethodAttribute(Type iface) {
			myInterface = iface;
		}
		public Type Interface {
			get { return myInterface; }
		}
	}
	#endregion


	public class MultiKitCreator : IReflectionCacheUser {
		#region Construction

		private static MultiKitCreator ourInstance; //to be nullified upon closing

		#endregion

		#region Properties

		public static MultiKitCreator Instance {
			get {
				if (ourInstance == null) {
					ourInstance = new MultiKitCreator();
				}
				return ourInstance;
			}
		}

		#endregion

		#region Static

		/// <summary>
		/// Reinitialises the shared instance with these kits and returns a new proxy. A proxy
		/// returned earlier still calls into the same instance, so it too now sees the new kits.
		/// </summary>
		public static object Create(Kit[] kits) {
			if (ourInstance == null) {
				ourInstance = new MultiKitCreator();
			}
			ourInstance.Init(kits);
			return ourInstance.Proxy;
		}

		/// <summary>
		/// Creates a kit from factory, that contains all the kits from the factory
		/// and satisfies all requests - as much as possible. 
		/// Tries to instantiate only kits that we are entitled.
		/// </summary>
		/// <param name="factory"></param>
		/// <returns></returns>
		public Kit CreateFromFactory(KitFactory factory) {
			string[] definedKits = factory.DefinedKitIDs;
			ArrayList kits = new ArrayList();
			foreach (string kitID in definedKits) {
				// Don't instantiate MK itself
				if (kitID != "MK"){
					// Don't instantiate FS kit if it isn't allowed
					if (kitID != "FS" || EnablementsHandler.Instance.AllowQuantumKit){
						// Initialize other kits
						kits.Add(factory.CreateKit(kitID));
					}
				}
			}
			ourInstance.Init((Kit[])kits.ToArray(typeof (Kit)));
			return ourInstance.Proxy as Kit;
		}

		/// <summary>
		/// Return a proxy object.
		/// The created multikit implements all interfaces implemented by ANY of the
		/// supplied kits. Methods defined by IKitCollection are implemented by the multikit itself.
		/// Calls to all other interfaces are delegated to one of the supplied kits.
		/// </summary>
		public object Proxy {
			get { return myProxy; }
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes every held kit and empties all tables; after that, proxy calls other than
		/// Dispose return null because no kits remain.
		/// </summary>
		public void Dispose() {
			foreach (Kit kit in myKits) {
				kit.Dispose();
			}
			myKits = new Kit[0];
			myKitsInterfaces = new Hashtable[0];
			myInterfaceHandlers.Clear();
			myOnceImplementedInterfaces.Clear();
		}

		#endregion

		#region Implementation
		private object myProxy;
		private Kit[] myKits = new Kit[0];
		private Hashtable[] myKitsInterfaces = new Hashtable[0];
		private Hashtable myInterfaceHandlers = new Hashtable();
		private Hashtable myOnceImplementedInterfaces = new Hashtable();
		#endregion

		#region Private

		/// <summary>
		/// Facet handlers are reloaded on every call before the kits are recorded.
		/// </summary>
		private void Init(Kit[] kits) {
			GetInterfaceHandlers();
			myOnceImplementedInterfaces.Clear();
			myKits = new Kit[kits.Length];
			kits.CopyTo(myKits, 0);
			myKitsInterfaces = new Hashtable[kits.Length];
			for (int i = 0; i < kits.Length; i++) {
				myKitsInterfaces[i] = new Hashtable();
			}
			// it's perhaps better to create once a class for these kits, but this should 
			// do just fine.
			ArrayList types = new ArrayList();
			// Kit A with I1 and I2 and kit B with I2 and I3 give proxy types I1, I2 and I3. I1
			// maps to A and I3 to B as once-implemented, while I2 is removed on its second
			// sighting and falls back to the first kit holding it, A.
			for (int i = 0; i < kits.Length; i++) {
				myKitsInterfaces[i] = new Hashtable();
				Type[] thisKitsInterfaces = kits[i].GetType().GetInterfaces();
				foreach (Type iface in thisKitsInterfaces) {
					if (!types.Contains(iface)) {
						types.Add(iface);
						myOnceImplementedInterfaces.Add(iface, kits[i]);
					}
					else {
						myOnceImplementedInterfaces.Remove(iface);
					}
					myKitsInterfaces[i].Add(iface, null);
				}
			}

			types.Add(typeof (IKitCollection));

			// The type list holds each distinct interface once, with IKitCollection appended so
			// the proxy can be cast to it.
			myProxy = DynamicProxy.Create(new DynamicProxyTarget(DynamicProxyTargetHandler), (Type[])types.ToArray(typeof (Type)));
		}

		/// <summary>
		/// The order of checks decides the target. IDisposable always disposes the multikit itself,
		/// an empty kit set yields null, and a registered facet handler wins over the kits. After
		/// that comes the single implementer, then the lowest-indexed kit whose table holds the
		/// declaring type.
		/// </summary>
		private object DynamicProxyTargetHandler(object proxy, MethodInfo method, object[] parameters) {
			Type declaringType = method.DeclaringType;
			if (declaringType == typeof (IDisposable)) {
				Dispose();
				return null;
			}

			if (myKits.Length == 0) {
				return null;
			}

			if (myInterfaceHandlers.Contains(declaringType)) {
				// Handlers are static, so the invoke target is null; each receives every kit along
				// with the called method and its arguments.
				return ((MethodInfo) myInterfaceHandlers[declaringType]).Invoke(null, new object[] { myKits, method, parameters });
			}

			if (myOnceImplementedInterfaces.Contains(declaringType)) {
				return method.Invoke((Kit) myOnceImplementedInterfaces[declaringType], parameters);
			}
			else {
				if (myKitsInterfaces[0].Contains(declaringType)) {
					return method.Invoke(myKits[0], parameters);
				}
				// a little bit slow but we need the return value
				int i = 1;
				while (i < myKitsInterfaces.Length && !myKitsInterfaces[i].Contains(declaringType)) {
					++i;
				}
				return method.Invoke(myKits[i], parameters);
			}
		}


		// IReflectionCacheUser 
		public RCItemInfo[] RCEnumerate() {
			ArrayList al = new ArrayList();
			Assembly[] arr = ReflectionCache.Instance.GetLocalAssemblies();
			foreach (Assembly asm in arr) {
				Type[] ts = asm.GetTypes();
				foreach (Type t in ts) {
					object[] attrs = t.GetCustomAttributes(typeof (MultiFacetHandlerClassAttribute), false);
					if (attrs.Length == 1) {
						al.Add(new RCItemInfo(t));
					}
				}
			}
			return (RCItemInfo[]) al.ToArray(typeof (RCItemInfo));
		}

		public string RCClassName {
			get { return "MultiKitCreator"; }
		}

		/// <summary>
		/// Rebuilds the interface-to-method table from the cached handler classes. It rejects a
		/// handler for an undeclared interface, a second handler for the same interface, a wrong
		/// signature, and any declared interface left without a handler.
		/// </summary>
		private void GetInterfaceHandlers() {
			myInterfaceHandlers.Clear();
			RCItemInfo[] items = ReflectionCache.Instance.GetRCItems(this);
			foreach (RCItemInfo item in items) {
				Type type = item.CreateType();
				MultiFacetHandlerClassAttribute cAttr = type.GetCustomAttributes(typeof (MultiFacetHandlerClassAttribute), false)[0] as MultiFacetHandlerClassAttribute;
				ArrayList ifaces = new ArrayList(cAttr.Interfaces);
				const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
				MethodInfo[] methods = type.GetMethods(BF);
				foreach (MethodInfo method in methods) {
					object[] attrs = method.GetCustomAttributes(typeof (MultiFacetHandlerMethodAttribute), false);
					if (attrs.Length == 1) {
						MultiFacetHandlerMethodAttribute method_attr = attrs[0] as MultiFacetHandlerMethodAttribute;
						Param.Check(ifaces.Contains(method_attr.Interface), "Facet handler for " + method_attr.Interface.ToString() + " not declared in class " + type.ToString());
						if (myInterfaceHandlers.Contains(method_attr.Interface)) {
							Param.Check(false, "Facet handler for " + method_attr.Interface.ToString() + " is already defined in " + ((MethodInfo) myInterfaceHandlers[method_attr.Interface]).DeclaringType + ":" + ((MethodInfo) myInterfaceHandlers[method_attr.Interface]).Name);
						}
						ParameterInfo[] pars = method.GetParameters();
						Param.Check(pars.Length == 3, "Wrong number of parameters in " + type.ToString() + ":" + method.Name);
						Param.Check(pars[0].ParameterType == typeof (Kit[])
							&& pars[1].ParameterType == typeof (MethodInfo)
							&& pars[2].ParameterType == typeof (Object[]), "Parameters for " + type.ToString() + ":" + method.Name + "should be Kit[], MethodInfo, object[]");

						// Removing each handled interface leaves only the declared but unhandled
						// ones for the check below.
						ifaces.Remove(method_attr.Interface);
						myInterfaceHandlers[method_attr.Interface] = method;
					}
				}
				foreach (Type eltType in ifaces) {
					Param.Check(false, "Facet " + eltType.ToString() + " declared in class but no handler provided");
				}
			}
		}
		#endregion
	}
}
