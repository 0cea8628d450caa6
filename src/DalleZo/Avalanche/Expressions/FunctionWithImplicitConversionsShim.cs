/*
 * Adapts a function so callers may pass arguments of other types. Each non-null converter turns an
 * argument from its source type into what the inner function takes, while a null converter passes
 * the argument unchanged. Parameter types are reported as the converters' source types, and every
 * other query goes straight to the inner function.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	public class FunctionWithImplicitConversionsShim : Function
	{
		private Function myInnerFunction;
		private ImplicitTypeCoverter[] myConverters;
	
		public FunctionWithImplicitConversionsShim(Function f, ImplicitTypeCoverter[] converters)
		{
			Param.NotNull(f, converters);
			Param.Check(f.GetParameterTypes().Length == converters.Length);
			
			myInnerFunction = f;
			myConverters = converters;
		}
		
		#region ImplementFunction
		public Type GetReturnType()
		{return myInnerFunction.GetReturnType();}

		public Type[] GetParameterTypes()
		{
			Type[] ta = myInnerFunction.GetParameterTypes();
			for ( int i=0; i<ta.Length; i++ )
			{
				if ( myConverters[i] != null )
					ta[i] = myConverters[i].GetSourceType();
			}
			return ta;
		}

		public object Call(object[] parameters)
		{
			Param.Check(parameters.Length == myConverters.Length);
			
			for ( int i=0; i<parameters.Length; i++ )
			{
				// Converted values are written back into the caller's array before the inner call.
				if ( myConverters[i] != null )
					parameters[i] = myConverters[i].Convert(parameters[i]);
			}
			return myInnerFunction.Call(parameters);
		}

		public string GetName()
		{
			return myInnerFunction.GetName();
		}

		public string[] GetParameterDiscriminators()
		{return myInnerFunction.GetParameterDiscriminators();}
		#endregion
	}
}
