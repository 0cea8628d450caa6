/*
 * Result holding the single function a lookup found. Param.NotNull rejects a null function.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	public sealed class FunctionFoundSearchResult : FunctionSearchResult
	{
		public readonly Function Function;

		public FunctionFoundSearchResult(Function f)
		{
			Param.NotNull(f);

			Function = f;
		}
	}
}
