using System;

namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// Gives a reflected method the name it has in formulas, so operators such as "+" and several
	/// overloads can share one name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class OverrideFunctionNameAttribute : Attribute
	{
		public readonly string Name;

		public OverrideFunctionNameAttribute(string name)
		{
			Name = name;
		}
	}
}
