using System;

namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// Marks a one-parameter method as a conversion the parser may apply to an argument without an
	/// explicit call in the formula.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class ImplicitConversionAttribute : Attribute
	{
	}
}
