/*
 * Routes calls that arrive through a dynamic proxy to a wrapped real object, letting chosen
 * methods be replaced. The proxy is given Target. For each call, it looks up the called MethodInfo
 * in the map and either runs the registered replacement or invokes the method on the real object
 * by reflection.
 */
using System.Reflection;
using System.Collections;

namespace DalleZo.Utility {
	public class ObjectHijacker {

		public readonly DynamicProxyTarget Target;

		private IDictionary myMap;
		private object myRealObject;

		public ObjectHijacker(object realObject) {
			myRealObject = realObject;
			Target=new DynamicProxyTarget(MyDynamicProxyTarget);
			myMap=new Hashtable();
		}

		public ObjectHijacker(object realObject,IDictionary hijackedMethods) {
			myRealObject = realObject;
			Target=new DynamicProxyTarget(MyDynamicProxyTarget);
			myMap=hijackedMethods;
		}


		public void AddMethod(MethodInfo m,HijackedMethodImplementation impl) {
			// A method already in the map makes Add throw rather than replace it.
			myMap.Add(m,impl);
		}

		private object MyDynamicProxyTarget(object proxy,MethodInfo method,object[] parameters) {
			// A missing key yields null here, which selects the pass-through branch.
			object v=myMap[method];
			if(v!=null) {
				HijackedMethodImplementation hijack=(HijackedMethodImplementation)v;
				return hijack(myRealObject,proxy,parameters);
			} else {
				return method.Invoke(myRealObject,parameters);
			}
		}
	}
}
