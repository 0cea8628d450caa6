/*
 * Every lookup succeeds: whatever name and parameter types are asked for, the result wraps a
 * placeholder function that echoes them back. The placeholder reports Object as its return type
 * and throws NotSupportedException if called, so it suits lookups that never evaluate.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	public class AllFunctionsAreValidFunctionFinder : FunctionFinder
	{
		public FunctionSearchResult FindMatchingFunction(String name, Type[] parameterTypes)
		{
			return new FunctionFoundSearchResult(new MyFunction(name, parameterTypes));
		}
	
		public bool IsAggregationModifiable
		{get{return false;}}
		
		#region MyFunction
		private class MyFunction : Function
		{
			private readonly string myName;
			private readonly Type[] myParameterTypes;
			
			public MyFunction(string name, Type[] parameterTypes)
			{
				myName = name;
				myParameterTypes = parameterTypes;
			}
			
			public Type GetReturnType()
			{return typeof(System.Object);}
	
			public Type[] GetParameterTypes()
			{return myParameterTypes;}
	
			public object Call(object[] parameters)
			{throw new NotSupportedException();}
	
			public string GetName()
			{return myName;}

			/// <summary>
			/// One null entry per parameter, so the length always matches GetParameterTypes.
			/// </summary>
			public string[] GetParameterDiscriminators()
			{return new string[myParameterTypes.Length];}
		}
		#endregion
	}
}
