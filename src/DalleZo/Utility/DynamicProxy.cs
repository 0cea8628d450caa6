/*
 * Generates at run time a class that implements a given set of interfaces by forwarding every
 * method to a DynamicProxyTarget. Create looks the interface set up in a static repository, emits
 * a new type in its own dynamic assembly on a miss, then constructs an instance around the target.
 * Each generated method boxes its arguments into an object array, calls the target's Invoke with
 * the proxy, the interface method and the array, and converts what comes back to the declared
 * return type.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;
using System.Threading;

namespace DalleZo.Utility
{
	public class DynamicProxy
	{
		static private DynamicProxyTypeRepository ourTypeRepository = new DynamicProxyTypeRepository();
		
		static private Type[] GetParameterTypes(ParameterInfo[] par)
		{
			Type[] result = new Type[par.Length];
			for (int c = 0; c < result.Length; c++)
				result[c] = par[c].ParameterType;
			return result;
		}

		static private Type CreateType(Type[] interfaces)
		{
			Param.ArrayNotNull(interfaces);
			for (int i = 0; i < interfaces.Length; i++)
				if (!interfaces[i].IsInterface)
					throw new ArgumentException("DynamicProxy.CreateType: one of the parameters is not an interface");

			// The GUID in the name makes each generated assembly distinct; Run access keeps it in
			// memory only.
			Guid randomAssemblyName = Guid.NewGuid();
			AssemblyName an = new AssemblyName ();
			an.Name = "tempfile" + randomAssemblyName;
			AssemblyBuilder ab = Thread.GetDomain().DefineDynamicAssembly (an, AssemblyBuilderAccess.Run);
			ModuleBuilder mb = ab.DefineDynamicModule ("TheOnlyModule");
			TypeBuilder tb = mb.DefineType ("GeneratedDynamicProxy", TypeAttributes.Public | TypeAttributes.Sealed, typeof(object), interfaces);
			FieldBuilder fb = tb.DefineField ("myTarget", typeof(DynamicProxyTarget), FieldAttributes.Private);
			ConstructorBuilder cob = tb.DefineConstructor (MethodAttributes.Public,CallingConventions.Standard,new Type[] {typeof(DynamicProxyTarget)});
			ILGenerator gen = cob.GetILGenerator ();
			// Constructor body: call object's constructor, then store the single argument in
			// myTarget.
			gen.Emit(OpCodes.Ldarg_0);
			gen.Emit(OpCodes.Call,typeof(object).GetConstructor(new Type[]{}));
			gen.Emit(OpCodes.Ldarg_0);
			gen.Emit(OpCodes.Ldarg_1);
			gen.Emit(OpCodes.Stfld,fb);
			gen.Emit(OpCodes.Ret);


			for (int itf = 0; itf < interfaces.Length ; itf++)
			{
				MethodInfo[] methods = interfaces[itf].GetMethods ();
				
				MethodBuilder[] mbs = new MethodBuilder[ methods.Length ];
				for ( int m = 0; m < methods.Length ; m++ )
				{
					MethodInfo current = methods[m];
					Type[] parameters = GetParameterTypes (current.GetParameters ());
				
					// Public, virtual and final with a matching name and signature, so it
					// implicitly implements the interface method.
					MethodBuilder realMethod = tb.DefineMethod (current.Name, MethodAttributes.Virtual | MethodAttributes.Public | MethodAttributes.Final, current.CallingConvention, current.ReturnType, parameters);
					mbs[m] = realMethod;
					ILGenerator mbgen = realMethod.GetILGenerator ();
					// Value-type arguments are boxed, others stored as is; argument c+1 is read
					// because slot 0 holds the proxy itself.
					LocalBuilder lb = mbgen.DeclareLocal(typeof(object[]));
					mbgen.Emit(OpCodes.Ldc_I4,parameters.Length);
					mbgen.Emit(OpCodes.Newarr,typeof(object));
					mbgen.Emit(OpCodes.Stloc,lb);
					for (int c = 0; c < parameters.Length; c++) 
					{
						Type currentItem = parameters[c];
						mbgen.Emit(OpCodes.Ldloc,lb);
						mbgen.Emit(OpCodes.Ldc_I4,c);
						mbgen.Emit(OpCodes.Ldarg,(short)(c+1));
						if (currentItem.IsValueType)
							mbgen.Emit(OpCodes.Box,currentItem);
						mbgen.Emit(OpCodes.Stelem_Ref);
					}
					// The stack becomes target, proxy, the interface method resolved from its
					// token, and the argument array, then Invoke is called on the target.
					mbgen.Emit(OpCodes.Ldarg_0);
					mbgen.Emit(OpCodes.Ldfld,fb);
					mbgen.Emit(OpCodes.Ldarg_0);
					mbgen.Emit(OpCodes.Ldtoken,current);
					mbgen.Emit(OpCodes.Call, typeof(System.Reflection.MethodBase).GetMethod("GetMethodFromHandle", new Type[] { typeof(RuntimeMethodHandle) }));
					mbgen.Emit(OpCodes.Ldloc,lb);
					mbgen.Emit(OpCodes.Callvirt, typeof(DynamicProxyTarget).GetMethod("Invoke"));
					// Void methods drop Invoke's result, object returns pass through, value types
					// are unboxed and copied out, and other reference types are cast.
					if (current.ReturnType != typeof(void))
					{
						if (current.ReturnType != typeof(object))
						{
							if (current.ReturnType.IsValueType)
							{
								mbgen.Emit(OpCodes.Unbox,current.ReturnType);
								mbgen.Emit(OpCodes.Ldobj,current.ReturnType);
							}
							else
							{
								mbgen.Emit(OpCodes.Castclass,current.ReturnType);
							}
						}
					}
					else
					{
						mbgen.Emit(OpCodes.Pop);
					}
					mbgen.Emit(OpCodes.Ret);	
				}

				// Create the properties.
				foreach ( PropertyInfo pi in interfaces[itf].GetProperties ())
				{
					PropertyBuilder pb = tb.DefineProperty(pi.Name,pi.Attributes,pi.PropertyType,new Type[]{pi.PropertyType});
				}
				
				// Create the events.
				foreach (EventInfo ei in interfaces[itf].GetEvents ())
				{
					EventBuilder eb = tb.DefineEvent(ei.Name,ei.Attributes,ei.EventHandlerType);
					// Event add and remove accessors are among the methods just implemented, so
					// each is found by comparing against the interface's methods and wired to its
					// builder.
					for (int c = 0; c < mbs.Length; c++)
					{
						if (methods[c] == ei.GetAddMethod())
							eb.SetAddOnMethod(mbs[c]);
						if (methods[c] == ei.GetRemoveMethod())
							eb.SetRemoveOnMethod(mbs[c]);
					}
				}
				
				
			}

			return tb.CreateType ();
		}
		
		static private Type FindType(Type[] interfaces)
		{
			return ourTypeRepository.Find(interfaces);
		}

		static private Type FindOrCreateType(Type[] interfaces)
		{
			// A miss emits and stores a type, so later calls with the same interface set, in any
			// order, reuse it.
			Type current = FindType(interfaces);
			if (current == null)
			{
				current = CreateType(interfaces);
				ourTypeRepository.Add(current);
			}
			
			return current;
		}
		
		static public object Create(DynamicProxyTarget target, Type[] interfaces)
		{
			Type result = FindOrCreateType(interfaces);
			ConstructorInfo ci = result.GetConstructor(new Type[]{typeof(DynamicProxyTarget)});
			return ci.Invoke(new object[]{target});
		}
	}
	
	internal class DynamicProxyTypeRepository : CollectionBase
	{
		public void Add(Type t)
		{
			this.List.Add(t);
		}

		/// <summary>
		/// Matches when the interface sets are equal regardless of order. The interfaces that the
		/// given ones inherit are not counted unless they are given too.
		/// </summary>
		public bool IsMatch(Type[] interfaces, Type t)
		{
			// Example: querying {IB}, where IB inherits IA, against a type reporting IA and IB
			// removes IA, leaving just IB, so it matches; querying {IC} leaves two entries and
			// fails on the count.
			ArrayList types = new ArrayList(t.GetInterfaces());
			foreach(Type item in interfaces)
				foreach(Type inherited in item.GetInterfaces())
					if (Array.IndexOf(interfaces, inherited) < 0)
						types.Remove(inherited);
			if (types.Count != interfaces.Length)
				return false;
			foreach(Type item in interfaces)
				if (!types.Contains(item))
					return false;
			return true;
		}
		
		public Type Find(Type[] interfaces)
		{
			foreach(object obj in this.List)
			{
				Type current = obj as Type;
				if (IsMatch(interfaces, current))
					return current;
			}
			return null;
		}

	}
}
