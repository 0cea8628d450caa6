using System;

namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// Marks a method that takes a FunctionFinder (and optionally an int) and returns the finder to
	/// use inside its parentheses, such as DAILY(...).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class AggregationModifierAttribute : Attribute
	{
	}
}
