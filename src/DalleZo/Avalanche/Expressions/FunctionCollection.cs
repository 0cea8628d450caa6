using System;
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// The set of functions and implicit conversions an expression is read against. A lookup
	/// takes the functions of that name (in any letter case) with as many parameters as there are
	/// arguments and weighs each argument: the same type costs 0, a derived type 1, a conversion
	/// to exactly the parameter type 2 and a conversion to a derived type 3. A conversion applies
	/// only when the parameter's discriminator is empty or equals the converter's. The cheapest
	/// function wins; functions that tie give MultipleFunctionsFoundSearchResult. Of converters
	/// that tie, the one added first is used, so the order of Add calls matters.
	/// </summary>
	public class FunctionCollection : FunctionFinder
	{
		private readonly ArrayList myFunctions = new ArrayList();
		private readonly ArrayList myConverters = new ArrayList();
		private bool myIsAggregationModifiable;

		public FunctionCollection()
		{
		}

		/// <summary>
		/// Starts with the functions and conversions of other; IsAggregationModifiable is not
		/// copied.
		/// </summary>
		public FunctionCollection(FunctionCollection other)
		{
			Add(other);
		}

		public void Add(Function f)
		{
			Param.NotNull(f);
			if (!myFunctions.Contains(f))
				myFunctions.Add(f);
		}

		public void Add(ImplicitTypeCoverter converter)
		{
			Param.NotNull(converter);
			if (!myConverters.Contains(converter))
				myConverters.Add(converter);
		}

		public void Add(FunctionCollection other)
		{
			Param.NotNull(other);
			foreach (Function f in other.myFunctions)
				Add(f);
			foreach (ImplicitTypeCoverter c in other.myConverters)
				Add(c);
		}

		/// <summary>
		/// Whether aggregation modifiers such as DAILY(...) may swap this collection for one of
		/// another aggregation.
		/// </summary>
		public bool IsAggregationModifiable
		{
			get{return myIsAggregationModifiable;}
			set{myIsAggregationModifiable = value;}
		}

		#region FunctionFinder
		public FunctionSearchResult FindMatchingFunction(string name, Type[] parameterTypes)
		{
			Param.NotNull(name, parameterTypes);

			int bestCost = Int32.MaxValue;
			ArrayList best = new ArrayList();
			foreach (Function f in myFunctions)
			{
				if (String.Compare(f.GetName(), name, StringComparison.InvariantCultureIgnoreCase) != 0)
					continue;
				Type[] types = f.GetParameterTypes();
				if (types.Length != parameterTypes.Length)
					continue;

				string[] discriminators = f.GetParameterDiscriminators();
				ImplicitTypeCoverter[] converters = new ImplicitTypeCoverter[types.Length];
				bool needsConversion = false;
				int cost = 0;
				for (int i = 0; i < types.Length && cost >= 0; i++)
				{
					string discriminator = (discriminators != null && i < discriminators.Length) ? discriminators[i] : null;
					int c = argumentCost(parameterTypes[i], types[i], discriminator, out converters[i]);
					cost = c < 0 ? -1 : cost + c;
					needsConversion |= converters[i] != null;
				}
				if (cost < 0 || cost > bestCost)
					continue;

				Function found = needsConversion ? new FunctionWithImplicitConversionsShim(f, converters) : f;
				if (found.GetParameterTypes().Length > 0 && found.GetParameterTypes()[types.Length - 1].IsArray)
					found = new VariableArgumentsShim(found);
				if (cost < bestCost)
				{
					bestCost = cost;
					best.Clear();
				}
				best.Add(found);
			}

			if (best.Count == 0)
				return new FunctionNotFoundSearchResult();
			if (best.Count == 1)
				return new FunctionFoundSearchResult((Function)best[0]);
			return new MultipleFunctionsFoundSearchResult((Function[])best.ToArray(typeof(Function)));
		}
		#endregion

		/// <summary>
		/// The cost of passing an argument of type argument for parameter, or -1 when it cannot be
		/// passed; converter is set when a conversion is needed.
		/// </summary>
		private int argumentCost(Type argument, Type parameter, string discriminator, out ImplicitTypeCoverter converter)
		{
			converter = null;
			if (argument == parameter)
				return 0;
			if (parameter.IsAssignableFrom(argument))
				return 1;

			int bestCost = -1;
			foreach (ImplicitTypeCoverter c in myConverters)
			{
				if (discriminator != null && discriminator != c.GetDiscriminator())
					continue;
				if (!c.GetSourceType().IsAssignableFrom(argument) || !parameter.IsAssignableFrom(c.GetTargetType()))
					continue;
				int cost = c.GetTargetType() == parameter ? 2 : 3;
				if (bestCost < 0 || cost < bestCost)
				{
					bestCost = cost;
					converter = c;
				}
			}
			return bestCost;
		}

		/// <summary>
		/// Lets a function whose last parameter is an array be called with that array's elements
		/// one by one, as the parser does after matching f(a, b, c) to f(T[]).
		/// </summary>
		private class VariableArgumentsShim : Function
		{
			private readonly Function myInner;

			public VariableArgumentsShim(Function inner)
			{
				myInner = inner;
			}

			public Type GetReturnType()
			{return myInner.GetReturnType();}

			public Type[] GetParameterTypes()
			{return myInner.GetParameterTypes();}

			public string GetName()
			{return myInner.GetName();}

			public string[] GetParameterDiscriminators()
			{return myInner.GetParameterDiscriminators();}

			public object Call(object[] parameters)
			{
				Type[] types = myInner.GetParameterTypes();
				int last = types.Length - 1;
				if (parameters.Length == types.Length && (parameters[last] == null || types[last].IsInstanceOfType(parameters[last])))
					return myInner.Call(parameters);

				Param.Check(parameters.Length >= last);
				Array packed = Array.CreateInstance(types[last].GetElementType(), parameters.Length - last);
				Array.Copy(parameters, last, packed, 0, packed.Length);
				object[] args = new object[types.Length];
				Array.Copy(parameters, args, last);
				args[last] = packed;
				return myInner.Call(args);
			}
		}
	}
}
