using System;
using System.Reflection;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	/// <summary>
	/// Provides a method call descriptor for a manually defined
	/// function. Contains the .Net method info, the name of
	/// the function, the function's return type and its 
	/// parameter list.
	/// </summary>
	public class MethodDescriptor {
		public readonly MethodInfo MethodInfo;
		public readonly string Name;
		public readonly Type ReturnType;
		/// <summary>
		/// For VectorFunction-returning methods registered by hand, this array already starts with
		/// the hidden ArrayList.
		/// </summary>
		public readonly Type[] ParameterTypes;

		/// <summary>
		/// The arrays are stored by reference, so a caller that changes its array later changes
		/// this descriptor too.
		/// </summary>
		public MethodDescriptor(MethodInfo mi, string name, Type returnType, Type[] parameterTypes) {
			MethodInfo = mi;
			Name = name;
			ReturnType = returnType;
			ParameterTypes = parameterTypes;
		}
	}
}
