using System;

namespace DalleZo.Utility
{
	/// <summary>
	/// Source-code annotations, written as SC.Name on the members they mark.
	/// </summary>
	public static class SC
	{
		/// <summary>
		/// Same mark as DalleZo.Utility.ParametersCheckedAttribute.
		/// </summary>
		[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, Inherited = true)]
		public class ParametersCheckedAttribute : DalleZo.Utility.ParametersCheckedAttribute
		{
		}
	}
}
