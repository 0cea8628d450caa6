using System.Reflection;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
	/// Contains the information provided by an expression that may
	/// or may not include vector indexing, used in the second and
	/// third compile phases to properly load vectors or access
	/// indices.
	/// </summary>
	public class FunctionCallOrIndexedAccessData {
		/// <summary>
		/// Used when IsFunctionCall is true.
		/// </summary>
		public MethodInfo MethodInfo;
		/// <summary>
		/// False means the expression is an indexed access into a vector rather than a call.
		/// </summary>
		public bool IsFunctionCall;
	}
}
