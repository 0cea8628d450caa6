/*
 * Result for an ambiguous lookup, holding every matching function; Param.ArrayNotNull checks the
 * array.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	public sealed class MultipleFunctionsFoundSearchResult : FunctionSearchResult
	{
		public readonly Function[] Functions;

		public MultipleFunctionsFoundSearchResult(Function[] f)
		{
			Param.ArrayNotNull(f);
			
			Functions = f;
		}
	}
}
