using System;

namespace DalleZo.Utility
{
	/// <summary>
	/// Marks a member that checks its own parameters (through Param), so callers need not.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, Inherited = true)]
	public class ParametersCheckedAttribute : Attribute
	{
	}
}
