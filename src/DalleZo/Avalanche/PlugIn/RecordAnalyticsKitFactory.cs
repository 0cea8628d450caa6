/*
 * Wraps a base kit in a runtime proxy that answers record lookups, the field list and
 * symbol-validity checks from the RecordAnalyticsManager singleton, and forwards every other call
 * to the base kit. Create stores the base kit in a static field, and the proxy's single handler
 * reads that field on each call, so a later Create also redirects proxies made earlier. The
 * handler picks a target by matching each method's name, return type and parameter types. Before
 * forwarding a call, it rewrites any SymbolName argument so the base kit sees the symbol with its
 * analytics part removed.
 */
using System;
using System.Collections;
using System.Reflection;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.PlugIn
{
	public class RecordAnalyticsKitFactory
	{
		static RecordAnalyticsKitFactory()
		{}
		
		/// <summary>
		/// The base kit must be stored before the proxy is built, because GetDynamicProxyInterfaces
		/// reads its interface list from ourBaseKit.
		/// </summary>
		internal static Kit Create(Kit baseKit)
		{
			ourBaseKit = baseKit;	
			return (CreateDynamicProxy() as Kit);
		}

		private static object CreateDynamicProxy()
		{
			Type[] types = GetDynamicProxyInterfaces();
			return DynamicProxy.Create(new DynamicProxyTarget(MyDynamicProxyMethodCall), types);
		}
		
		private static Type[] GetDynamicProxyInterfaces()
		{
			Type[] baseType = ourBaseKit.GetType().GetInterfaces();
			ArrayList types = new ArrayList(baseType);
			// DomObject is added only when the base kit does not already implement it, so the
			// interface list holds no duplicate.
			if (!types.Contains(typeof(DomObject)))
			{
				types.Add(typeof(DomObject));
			}
			
			return (Type[])types.ToArray(typeof(Type));
		}
		
		/// <summary>
		/// Accepts both GetRecordFor(SymbolName) and GetRecordFor(SymbolName, bool); any other
		/// arity or parameter type falls through to the base kit.
		/// </summary>
		private static bool IsGetRecordForMethod(MethodInfo method)
		{
			if (method.Name != "GetRecordFor")
			{
				return false;
			}
			
			if (method.ReturnType != typeof(DalleZo.Avalanche.RecordSuite.Record))
			{
				return false;
			}
			
			ParameterInfo[] paramInfo = method.GetParameters();
			if (paramInfo.Length != 1 && paramInfo.Length != 2)
			{
				return false;
			}

			if (paramInfo[0].ParameterType != typeof(SymbolName))
			{
				return false;
			}
			
			// This next field is optional, not present when you call the single-parameter overload
			if (paramInfo.Length == 2 && paramInfo[1].ParameterType != typeof(bool))
			{
				return false;
			}

			return true;
		}
		
		private static bool IsGetFieldsMethod(MethodInfo method)
		{
			if (method.Name != "GetFields")
			{
				return false;
			}
			
			if (method.ReturnType != typeof(RecordField[]))
			{
				return false;
			}
			
			ParameterInfo[] paramInfo = method.GetParameters();
			if (paramInfo.Length != 0)
			{
				return false;
			}

			return true;
		}
		
		private static bool IsIsValidSymbolMethod(MethodInfo method)
		{
			if (method.Name != "IsValidSymbol")
			{
				return false;
			}
			
			if (method.ReturnType != typeof(bool))
			{
				return false;
			}
			
			ParameterInfo[] paramInfo = method.GetParameters();
			if (paramInfo.Length != 1)
			{
				return false;
			}

			if (paramInfo[0].ParameterType != typeof(string))
			{
				return false;
			}
			
			return true;
		}
		
		private static bool IsIsValidSymbolBeginningMethod(MethodInfo method)
		{
			if (method.Name != "IsValidSymbolBeginning")
			{
				return false;
			}
			
			if (method.ReturnType != typeof(bool))
			{
				return false;
			}
			
			ParameterInfo[] paramInfo = method.GetParameters();
			if (paramInfo.Length != 1)
			{
				return false;
			}

			if (paramInfo[0].ParameterType != typeof(string))
			{
				return false;
			}
			
			return true;
		}
		
		private static void ModifySymbolNames(object[] parameters)
		{
			// Modify the symbol name, if there is one
			for (int i = 0; i < parameters.Length; ++i)
			{
				// The exact-type test passes null arguments and subclasses of SymbolName through
				// unchanged. Matches are replaced in the caller's own array, so the forwarded
				// Invoke sees the stripped names.
				if (parameters[i] != null && parameters[i].GetType() == typeof(SymbolName))
				{
					SymbolName sym = (SymbolName) parameters[i];
					string symbol = AnalyticsSignatureParser.StripAnalyticsFromSymbolName(sym.Value);
					parameters[i] = new SymbolName(symbol);
				}
			}
		}
		
		private static object MyDynamicProxyMethodCall(object proxy, MethodInfo method, object[] parameters)
		{
			if (IsGetRecordForMethod(method))
			{
				return method.Invoke(RecordAnalyticsManager.Instance, parameters);
			}

			if (IsGetFieldsMethod(method))
			{
				return method.Invoke(RecordAnalyticsManager.Instance, parameters);
			}
			
			if (IsIsValidSymbolMethod(method))
			{
				return method.Invoke(RecordAnalyticsManager.Instance, parameters);
			}
		
			if (IsIsValidSymbolBeginningMethod(method))
			{
				return method.Invoke(RecordAnalyticsManager.Instance, parameters);
			}

			// Reached only for calls not claimed above, so the manager receives SymbolNames
			// untouched while the base kit receives them stripped.
			ModifySymbolNames(parameters);

			return method.Invoke(ourBaseKit, parameters);
		}
	
	// Member variables
	
		private static Kit ourBaseKit;
	}
}
